using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.Semiconductor.Specifications;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// One measurement of a channel (e.g. frequency): its name and display settings, its statistics
    /// and, for a two-channel measurement, the name of the other channel.
    /// </summary>
    internal sealed class Measurement : IConfigurationExchange
    {
        private readonly AdvancedMeasurementSettingsInformation _advancedMeasurementSettingsInformation;

        public Measurement(string name, string iconKey, MetricUnits units, DoubleFormattingMode formattingMode, int numberOfDigits, string helpId, AdvancedMeasurementSettingsInformation advancedMeasurementSettingsInformation = null)
        {
            Name = name;
            Units = units;
            _advancedMeasurementSettingsInformation = advancedMeasurementSettingsInformation;
            Statistics = new MeasurementStatistics(helpId);
            OtherChannelName = AttributeFactory.CreateStringAttribute(
                AttributeAccessBehavior.AlwaysReadWrite,
                UpdateBehavior.CommitMeasurements,
                new HelpSource("Scope.Measurement.OtherChannelName"),
                advancedMeasurementSettingsInformation?.DefaultOtherChannelName ?? string.Empty);
        }

        private Measurement(Measurement clone)
        {
            Name = clone.Name;
            Units = clone.Units;
            _advancedMeasurementSettingsInformation = clone._advancedMeasurementSettingsInformation;
            Statistics = clone.Statistics.Duplicate();
            OtherChannelName = clone.OtherChannelName.Duplicate();
        }

        public string Name { get; }

        /// <summary>Gets the units of the measured values.</summary>
        public MetricUnits Units { get; private set; }

        public MeasurementStatistics Statistics { get; }

        /// <summary>Gets whether the measurement is taken against a second channel (delta, setup and hold time, crosspoint).</summary>
        public bool ShowOtherChannelSettings =>
            _advancedMeasurementSettingsInformation != null && _advancedMeasurementSettingsInformation.OtherChannelType != OtherChannelType.None;

        /// <summary>Gets the name of the second channel of a two-channel measurement (empty for the others).</summary>
        public IStringAttribute OtherChannelName { get; }

        /// <summary>Choosing another second channel restarts the statistics of a two-channel measurement.</summary>
        public IEnumerable<IAttribute> GetAttributesCausingStatisticsReset()
        {
            return ShowOtherChannelSettings ? new IAttribute[] { OtherChannelName } : Enumerable.Empty<IAttribute>();
        }

        public IEnumerable<IAttribute> CollectSynchronizedMeasurementAttributes()
        {
            return new IAttribute[] { OtherChannelName };
        }

        public Measurement Duplicate()
        {
            return new Measurement(this);
        }

        /// <summary>Sets new units, e.g. when the units of an FFT channel change.</summary>
        public void UpdateUnits(MetricUnits units)
        {
            Units = units;
        }

        public void ExchangeConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
            var scopeLexicon = (ConfigurationLexicon)lexicon;
            lexicon.ExchangeConfiguration(container, scopeLexicon.MeasurementEnabled, Statistics.Enabled, export);
            if (ShowOtherChannelSettings)
            {
                lexicon.ExchangeConfiguration(container, scopeLexicon.MeasurementOtherChannelName, OtherChannelName, export);
            }
        }
    }
}
