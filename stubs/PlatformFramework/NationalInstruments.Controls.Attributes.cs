// Stand-in for the host framework's NationalInstruments.Controls namespace: ranges, attribute control kinds, the settings-panel builder and validation results.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Plugin;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Shell;

namespace NationalInstruments.Controls
{
    /// <summary>
    /// Stands in for shared control types: a comparable range that checks its bounds and maps
    /// values to fractions of its span, a success-or-message validation result, and a
    /// settings-panel builder whose blocks, rows and sections each open a group in a tree until
    /// disposed, with items landing in whichever group is open.
    /// </summary>
    public enum BooleanControlType
    {
        CheckBox,
        ToggleSwitch
    }

    /// <summary>How an axis adjusts its range to the data; None keeps the range it is given.</summary>
    public enum RangeAdjuster
    {
        None
    }

    /// <summary>Shows a boolean attribute as an enum offering only <see cref="Value"/> (the other choice is not offered).</summary>
    public sealed class EnumViewModelAttributeStrategyForBooleanAttribute
    {
        public EnumViewModelAttributeStrategyForBooleanAttribute(IBooleanAttribute attribute, bool value)
        {
            Attribute = attribute;
            Value = value;
        }

        public IBooleanAttribute Attribute { get; }

        public bool Value { get; }
    }

    public interface IDoubleViewModelAttributeFactory
    {
        IDoubleViewModelAttribute CreateDoubleViewModelAttribute(IAttributeUpdateStrategy attributeUpdater);
    }

    /// <summary>Actions run when model attributes change (registered by an instrument view model).</summary>
    public interface IModelAttributeActionList
    {
        IEnumerable<IAttribute> Attributes { get; }

        void Add(IAttribute attribute, Action action);

        void Add<TProperty>(IAttribute attribute, Expression<Func<TProperty>> property);

        void Add(IViewModelAttribute viewModelAttribute, Action action);

        void Add<TProperty>(IViewModelAttribute viewModelAttribute, Expression<Func<TProperty>> property);

        void InvokeActions(IEnumerable<IAttribute> changedAttributes);
    }

    /// <summary>A minimum and maximum; values are coerced into it.</summary>
    public class Range<T> : IRange
        where T : IComparable<T>
    {
        public Range(T minimum, T maximum)
        {
            if (minimum.CompareTo(maximum) > 0)
            {
                throw new ArgumentException($"Range minimum {minimum} is above maximum {maximum}.");
            }

            Minimum = minimum;
            Maximum = maximum;
        }

        public T Minimum { get; }

        public T Maximum { get; }

        public MetricUnits Units { get; set; }

        double IRange.Minimum => GetMin();

        double IRange.Maximum => GetMax();

        public double GetMin() => ToDouble(Minimum);

        public double GetMax() => ToDouble(Maximum);

        public double GetSpan() => GetMax() - GetMin();

        public double GetMidpoint() => (GetMin() + GetMax()) / 2.0;

        public bool IsInsideRange(double value) => value >= GetMin() && value <= GetMax();

        public double CoerceWithinRange(double value) => Math.Min(GetMax(), Math.Max(GetMin(), value));

        public double GetFractionAcrossRange(double value)
        {
            double span = GetSpan();
            return span == 0 ? 0 : (value - GetMin()) / span;
        }

        public double GetRangeValueAtFraction(double fraction) => GetMin() + (fraction * GetSpan());

        public bool Contains(T value) => value.CompareTo(Minimum) >= 0 && value.CompareTo(Maximum) <= 0;

        public override bool Equals(object obj) => obj is Range<T> other && Minimum.CompareTo(other.Minimum) == 0 && Maximum.CompareTo(other.Maximum) == 0;

        public override int GetHashCode() => HashCode.Combine(Minimum, Maximum);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "[{0}, {1}]", Minimum, Maximum);

        private static double ToDouble(T value) => Convert.ToDouble(value, CultureInfo.InvariantCulture);
    }

    /// <summary>The outcome of a check: <see cref="Success"/> or a failure with a message.</summary>
    public sealed class ValidationResult
    {
        public ValidationResult(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        private ValidationResult()
        {
        }

        public static ValidationResult Success { get; } = new ValidationResult();

        public bool IsValid => ErrorMessage == null;

        public string ErrorMessage { get; }

        public override string ToString() => IsValid ? "Success" : ErrorMessage;
    }

    /// <summary>Collects the settings panel's view-model attributes: blocks, rows and sections become groups holding what is added while they are open.</summary>
    public class SettingsPanelViewModelAttributeBuilder : ISettingsPanelViewModelAttributeBuilder
    {
        private readonly ViewModelAttributeTree _tree;

        public SettingsPanelViewModelAttributeBuilder(IAttributeUpdateStrategy attributeUpdater)
        {
            _tree = new ViewModelAttributeTree(attributeUpdater);
        }

        public IAttributeUpdateStrategy AttributeUpdater => _tree.AttributeUpdater;

        public IGroupViewModelAttribute Parent => _tree.Current;

        public IEnumerable<IViewModelAttribute> ViewModelAttributes => _tree.TopLevel;

        public IDisposable AddBlock(bool showBlockSeparator, string color, ContextMenuService contextMenuService)
        {
            return _tree.Open("Block", color, null, null);
        }

        public IDisposable AddRow() => _tree.Open("Row", string.Empty, null, null);

        public IDisposable AddRow(SettingsPanelRowLayoutInformation layoutInformation) => _tree.Open("Row", string.Empty, layoutInformation, null);

        public IDisposable AddRow(SettingsPanelRowLayoutInformation layoutInformation, ISettingsPanelGroupTierTwoInformation tierTwoInformation)
        {
            return _tree.Open("Row", string.Empty, layoutInformation, tierTwoInformation);
        }

        public IDisposable AddSection(string label, CustomVisualFactory headerFactory) => _tree.Open("Section", label, headerFactory, null);

        public IDisposable AddSection(string label, ISettingsPanelGroupTierTwoInformation tierTwoInformation, CustomVisualFactory headerFactory)
        {
            return _tree.Open("Section", label, headerFactory, tierTwoInformation);
        }

        /// <summary>A row holding only a view the caller creates.</summary>
        public void AddCustomRow(CustomVisualFactory visualFactory)
        {
            using (AddRow())
            {
                AddCustomItem(visualFactory);
            }
        }

        public void AddItem(IViewModelAttribute viewModelAttribute) => _tree.Add(viewModelAttribute);

        public void AddCustomItem(VisualFactory visualFactory) => _tree.Add(new CustomVisualViewModelAttribute(visualFactory, _tree.Current, AttributeUpdater));

        public void AddCustomItem(CustomVisualFactory visualFactory) => _tree.Add(new CustomVisualViewModelAttribute(visualFactory, _tree.Current, AttributeUpdater));
    }
}
