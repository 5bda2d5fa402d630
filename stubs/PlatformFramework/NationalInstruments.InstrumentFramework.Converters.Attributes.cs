// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Converters namespace: enum value information, access modifiers and the tier-two builder interface.
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.TestStand.InstrumentControl;

namespace NationalInstruments.InstrumentFramework.Converters
{
    /// <summary>Conditions that make an attribute read-only for the user while they hold.</summary>
    public enum AttributeAccessModifier
    {
        /// <summary>The session is not the active one: attributes not always read-write are read-only.</summary>
        InactiveSession,
        /// <summary>The instrument monitors an external session: attributes with monitor-mode read-only access are read-only.</summary>
        MonitorMode
    }

    /// <summary>How one supported value of an enum attribute is shown.</summary>
    public interface IEnumValueInformation
    {
        string ValueAsString { get; }

        /// <summary>Whether the value can be chosen.</summary>
        bool Enabled { get; }

        /// <summary>Whether the value is left out of the offered list.</summary>
        bool Hidden { get; }

        AttributeStateNotification State { get; }
    }

    public sealed class EnumValueInformation : IEnumValueInformation
    {
        public EnumValueInformation()
        {
        }

        public EnumValueInformation(string valueAsString)
        {
            ValueAsString = valueAsString;
        }

        public string ValueAsString { get; set; }

        public bool Enabled { get; set; } = true;

        public bool Hidden { get; set; }

        public AttributeStateNotification State { get; set; }

        public override string ToString() => ValueAsString;
    }

    /// <summary>Conversions to the supported-value dictionaries of enum attributes.</summary>
    public static class EnumAttribute<T>
    {
        public static IDictionary<T, IEnumValueInformation> ConvertEnumStringPairsToInformationPairs(IDictionary<T, string> pairs)
        {
            var result = new Dictionary<T, IEnumValueInformation>();
            if (pairs != null)
            {
                foreach (var pair in pairs)
                {
                    result.Add(pair.Key, new EnumValueInformation(pair.Value));
                }
            }

            return result;
        }

        /// <summary>Each value shown as its own text (or as <paramref name="toString"/> gives it).</summary>
        public static IDictionary<T, IEnumValueInformation> ConvertEnumStringsToInformationPairs(IEnumerable<T> values, Func<T, string> toString = null)
        {
            var result = new Dictionary<T, IEnumValueInformation>();
            foreach (var value in values ?? Enumerable.Empty<T>())
            {
                if (!result.ContainsKey(value))
                {
                    result.Add(value, new EnumValueInformation(toString != null ? toString(value) : value?.ToString()));
                }
            }

            return result;
        }
    }

    /// <summary>Creates attributes backed by driver properties; the plug-in only passes it through.</summary>
    public interface IDriverAttributeFactory
    {
    }

    /// <summary>Collects the view-model attributes of a tier-two (detail) panel.</summary>
    public interface ITierTwoViewModelAttributeBuilder
    {
        IAttributeUpdateStrategy AttributeUpdater { get; }

        IGroupViewModelAttribute Parent { get; }

        IEnumerable<IViewModelAttribute> ViewModelAttributes { get; }

        void AddItem(IViewModelAttribute viewModelAttribute);
    }
}
