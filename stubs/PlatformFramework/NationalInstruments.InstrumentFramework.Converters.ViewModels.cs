// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Converters namespace (display part):
// graph display settings (persistence), display container attributes, and the instrument view / z-order contracts.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Converters
{
    /// <summary>The view the instrument view model creates for its visualization.</summary>
    public interface IInstrumentView
    {
        IInstrumentViewModel InstrumentViewModel { get; }
    }

    /// <summary>Something drawn in a stacking order (higher on top).</summary>
    public interface IZIndexProvider
    {
        IIntegerAttribute ZIndex { get; }
    }

    /// <summary>Display settings of a graph: its persistence mode and the flag toggled to clear the kept traces.</summary>
    public interface IGraphDisplaySettings : IConfigurationExchange
    {
        IEnumAttribute<PersistenceMode> DisplayPersistenceMode { get; }

        IBooleanAttribute ClearPersistenceFlag { get; }

        void ToggleClearPersistenceFlag();

        IEnumerable<IAttribute> CollectSynchronizedAttributes();

        ViewModelAttributeListCreatorDelegate CreateAttributeListCreatorDelegateForGraphDisplaySettings(
            IInstrument instrument,
            CustomVisualFactory clearDisplayButtonFactory,
            CustomVisualFactory clearPersistenceButtonFactory);
    }

    public class GraphDisplaySettings : IGraphDisplaySettings
    {
        private const string PersistenceModeKey = "Persistence Mode";

        /// <summary>Fade length, in seconds, of each persistence mode (Off keeps nothing, Infinite never fades).</summary>
        public static readonly IDriverValueConverter<PersistenceMode, double> PersistenceModeConverter =
            DriverValueConverterFactory.Create(new Dictionary<PersistenceMode, double>
            {
                { PersistenceMode.Off, 0d },
                { PersistenceMode.Normal, 1d },
                { PersistenceMode.Infinite, double.PositiveInfinity },
            });

        public GraphDisplaySettings()
        {
            DisplayPersistenceMode = AttributeFactory.CreateEnumAttribute(
                AttributeAccessBehavior.AlwaysReadWrite,
                UpdateBehavior.Unsynchronized,
                new HelpSource("GraphDisplaySettings.PersistenceMode"),
                new Dictionary<PersistenceMode, string>
                {
                    { PersistenceMode.Off, "Off" },
                    { PersistenceMode.Normal, "Normal" },
                    { PersistenceMode.Infinite, "Infinite" },
                },
                PersistenceMode.Off);
            ClearPersistenceFlag = AttributeFactory.CreateBooleanAttribute(
                AttributeAccessBehavior.AlwaysReadWrite,
                UpdateBehavior.Unsynchronized,
                new HelpSource("GraphDisplaySettings.ClearPersistence"),
                false);
        }

        public IEnumAttribute<PersistenceMode> DisplayPersistenceMode { get; }

        public IBooleanAttribute ClearPersistenceFlag { get; }

        public void ToggleClearPersistenceFlag()
        {
            ClearPersistenceFlag.CurrentValue = !ClearPersistenceFlag.CurrentValue;
        }

        public IEnumerable<IAttribute> CollectSynchronizedAttributes()
        {
            return new IAttribute[] { DisplayPersistenceMode, ClearPersistenceFlag };
        }

        public ViewModelAttributeListCreatorDelegate CreateAttributeListCreatorDelegateForGraphDisplaySettings(
            IInstrument instrument,
            CustomVisualFactory clearDisplayButtonFactory,
            CustomVisualFactory clearPersistenceButtonFactory)
        {
            return () =>
            {
                var builder = new TierTwoViewModelAttributeBuilder(instrument);
                using (builder.AddGroup("Display"))
                {
                    builder.AddItem(DisplayPersistenceMode.CreateEnumViewModelAttribute(builder.AttributeUpdater, builder.Parent, "Persistence"));
                    if (clearDisplayButtonFactory != null)
                    {
                        builder.AddCustomItem(clearDisplayButtonFactory);
                    }

                    if (clearPersistenceButtonFactory != null)
                    {
                        builder.AddCustomItem(clearPersistenceButtonFactory);
                    }
                }

                return builder.ViewModelAttributes;
            };
        }

        public void ExchangeConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
            lexicon.ExchangeConfiguration(container, PersistenceModeKey, DisplayPersistenceMode, export);
        }
    }

    /// <summary>The display settings of an instrument that has none.</summary>
    public class EmptyDisplaySettings : IConfigurationExchange
    {
        public IEnumerable<IAttribute> CollectSynchronizedAttributes()
        {
            return Enumerable.Empty<IAttribute>();
        }

        public void ExchangeConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
        }
    }

    /// <summary>
    /// A collapsible display container of the instrument panel: its height and whether its content is collapsed.
    /// </summary>
    public class DisplayContainerAttributes : IConfigurationExchange
    {
        /// <summary>Height of a container's title bar, all that shows of it when collapsed.</summary>
        public const double CollapsedHeight = 24d;

        private const string HeightKey = "Height";
        private const string IsContentCollapsedKey = "Is Content Collapsed";

        public DisplayContainerAttributes(double defaultHeight)
        {
            Height = AttributeFactory.CreateDoubleAttribute(
                AttributeAccessBehavior.AlwaysReadWrite,
                UpdateBehavior.Unsynchronized,
                new HelpSource("DisplayContainer.Height"),
                UnitsFactory.CreateMetricUnits(Units.None),
                0d,
                double.PositiveInfinity,
                defaultHeight);
            IsContentCollapsed = AttributeFactory.CreateBooleanAttribute(
                AttributeAccessBehavior.AlwaysReadWrite,
                UpdateBehavior.Unsynchronized,
                new HelpSource("DisplayContainer.IsContentCollapsed"),
                false);
        }

        public IDoubleAttribute Height { get; }

        public IBooleanAttribute IsContentCollapsed { get; }

        /// <summary>The title bar height when collapsed, else the given minimum height of the content.</summary>
        public double GetMinimumHeight(int minimumContentHeight)
        {
            return IsContentCollapsed.CurrentValue ? CollapsedHeight : minimumContentHeight;
        }

        public IEnumerable<IAttribute> CollectSynchronizedAttributes()
        {
            return new IAttribute[] { Height, IsContentCollapsed };
        }

        public void ExchangeConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
            lexicon.ExchangeConfiguration(container, HeightKey, Height, export);
            lexicon.ExchangeConfiguration(container, IsContentCollapsedKey, IsContentCollapsed, export);
        }
    }
}
