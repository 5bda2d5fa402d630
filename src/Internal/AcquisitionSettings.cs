/*
 * Holds the scope's acquisition attributes, built through AttributeFactory in the constructor:
 * sampling mode, acquisition mode, averaging, RIS averages and the read-only coerced twins. It
 * answers framework queries about which attributes are synchronized and which changes clear the
 * channels, the persistence or the averaging. It also exchanges configuration with a JSON
 * container through a lexicon. The sampling-mode choices depend on RIS support and on whether a
 * channel is expanded; the constructor creates both sampling attributes, and
 * OnChannelsAddedOrRemoved later changes their choices in place on the same objects. Configure
 * resets the modes after a default or auto setup.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Converters;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    internal sealed class AcquisitionSettings : IConfigurationExchange
                                              , IProvideAttributesCausingPersistenceClear
                                              , IProvideAttributesCausingAveragingReset
    {
        public const int NoAveraging = 1;
        public const int DefaultAveraging = 16;

        /// <summary>
        /// Default for AveragingCount; 16 is one of the entries in the averaging list below.
        /// </summary>
        public const int DefaultAveragingMode = 16;
        public const SamplingMode DefaultSamplingMode = NationalInstruments.InstrumentFramework.Scope.SamplingMode.Realtime;
        /// <summary>
        /// Starting value for RISAverages, inside its 1 to 65535 range; the interval below is its
        /// step.
        /// </summary>
        public const long DefaultRISNumberOfAverages = 4;
        private const long RISNumberOfAveragesInterval = 1;

        /// <summary>
        /// Averaging choices are powers of two from 2 to 4096, twelve values in all.
        /// </summary>
        private static readonly IList<int> _orderedAveragingCountValues = new List<int>
        {
            2, 4, 8, 16, 32, 64, 128, 256, 512, 1024, 2048, 4096
        };

        /// <summary>
        /// Full set of acquisition modes. The constructor's filter removes entries from this set,
        /// and the result decides the fallback default when Sample is filtered out.
        /// </summary>
        private static readonly IDictionary<AcquisitionMode, string> _acquisitionModeSupportedEnumValuePairs = new Dictionary<AcquisitionMode, string>
        {
            { NationalInstruments.InstrumentFramework.Scope.AcquisitionMode.Sample, Resources.Strings.Sample },
            { NationalInstruments.InstrumentFramework.Scope.AcquisitionMode.PeakDetect, Resources.Strings.PeakDetect },
            { NationalInstruments.InstrumentFramework.Scope.AcquisitionMode.Averaging, Resources.Strings.Averaging }
        };

        /// <summary>
        /// Holds only AcquisitionMode; ShouldClearChannels checks changes against it.
        /// </summary>
        private readonly IEnumerable<IAttribute> _attributesCausingToClearChannels;

        /// <summary>
        /// Both lists start empty and are filled on the first call to their Collect method; each
        /// then holds the same eight attributes.
        /// </summary>
        private readonly IList<IAttribute> _attributesCausingPersistenceClear = new List<IAttribute>();
        private readonly IList<IAttribute> _attributesCausingAveragingReset = new List<IAttribute>();
        /// <summary>
        /// Sample when it survives the filter, otherwise the first enumerated supported mode;
        /// Configure uses it to reset AcquisitionMode.
        /// </summary>
        private readonly AcquisitionMode _defaultAcquisitionMode;

        /// <summary>
        /// Passing a null filter keeps all three acquisition modes.
        /// </summary>
        public AcquisitionSettings(bool supportsRandomInterleavedSamplingMode) :
            this(supportsRandomInterleavedSamplingMode, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AcquisitionSettings"/> class.
        /// </summary>
        /// <param name="supportsRandomInterleavedSamplingMode">The value indicating whether RIS sampling mode is supported.</param>
        /// <param name="acquisitionModesToFilter">The values indicating which AcquisitionModes to filter from the supported AcquisitionMode built from the full AcquisitionMode list.</param>
        public AcquisitionSettings(bool supportsRandomInterleavedSamplingMode, IEnumerable<AcquisitionMode> acquisitionModesToFilter)
        {
            // Initialize Sampling Mode Attributes
            CreateOrUpdateSamplingModeAttributes(false, supportsRandomInterleavedSamplingMode);

            // Choices are the twelve powers of two, keyed by value and labelled with the number's
            // text, with 16 as the default.
            AveragingCount = AttributeFactory.CreateEnumAttribute(
                AttributeAccessBehavior.MonitorModeReadOnly,
                UpdateBehavior.HardwareMediatedWriteOnly,
                new HelpSource("Scope.AcquisitionSettings.AveragingCount"),
                CreateAveragingModeSupportedEnumValuePairs(),
                DefaultAveragingMode);

            // Integer attribute ranging from 0 to 65535 with a starting value of 1.
            NumberOfAverages = AttributeFactory.CreateIntegerAttribute(
                AttributeAccessBehavior.AlwaysReadWrite,
                UpdateBehavior.SoftwareImmediate,
                new HelpSource("Scope.AcquisitionSettings.NumberOfAverages"),
                UnitsFactory.CreateMetricUnits(Units.None),
                0,
                65535,
                1);

            ResetNumberOfAverages = AttributeFactory.CreateBooleanAttribute(
                AttributeAccessBehavior.AlwaysReadWrite,
                UpdateBehavior.SoftwareImmediate,
                new HelpSource("Scope.AcquisitionSettings.ResetNumberOfAverages"),
                false);

            // Initialize Acquisition Mode Attributes
            IDictionary<AcquisitionMode, string> supportedAcquisitionModes = GetSupportedAcquisitionModes(acquisitionModesToFilter);

            // Default mode is sample mode, if sample is not supported the first AcquisitionMode will be the default mode.
            _defaultAcquisitionMode = supportedAcquisitionModes.ContainsKey(NationalInstruments.InstrumentFramework.Scope.AcquisitionMode.Sample) ?
                                      NationalInstruments.InstrumentFramework.Scope.AcquisitionMode.Sample :
                                      supportedAcquisitionModes.First().Key;

            // AcquisitionMode and its read-only coerced twin share the same supported-mode
            // dictionary and default.
            AcquisitionMode = AttributeFactory.CreateEnumAttribute(
                AttributeAccessBehavior.MonitorModeReadOnly,
                UpdateBehavior.HardwareMediatedWriteOnly,
                new HelpSource("Scope.AcquisitionSettings.AcquisitionMode"),
                supportedAcquisitionModes,
                _defaultAcquisitionMode);

            CoercedAcquisitionMode = AttributeFactory.CreateEnumAttribute(
                AttributeAccessBehavior.AlwaysReadOnly,
                UpdateBehavior.SoftwareImmediate,
                new HelpSource("Scope.AcquisitionSettings.CoercedAcquisitionMode"),
                supportedAcquisitionModes,
                _defaultAcquisitionMode);

            // Initialize RIS Averages Attribute
            RISAverages = AttributeFactory.CreateIntegerAttribute(
                        AttributeAccessBehavior.MonitorModeReadOnly,
                        UpdateBehavior.HardwareMediatedWriteOnly,
                        new HelpSource("Scope.AcquisitionSettings.RISAverages"),
                        UnitsFactory.CreateMetricUnits(Units.None),
                        1,
                        65535,
                        DefaultRISNumberOfAverages,
                        RISNumberOfAveragesInterval);

            // Store the Attributes that will result in a clear of the Channels when updated.
            _attributesCausingToClearChannels = new List<IAttribute>
            {
                AcquisitionMode
            };
        }

        public IEnumAttribute<int> AveragingCount { get; }

        public IIntegerAttribute NumberOfAverages { get; }

        public IBooleanAttribute ResetNumberOfAverages { get; }

        /// <summary>
        /// The setter is private because CreateOrUpdateSamplingModeAttributes assigns it, first
        /// from the constructor.
        /// </summary>
        public IEnumAttribute<SamplingMode> SamplingMode { get; private set; }
        /// <summary>
        /// Reflects the current choices, so it is false while a channel is expanded, even when the
        /// hardware supports RIS.
        /// </summary>
        public bool SupportsRIS => SamplingMode.SupportedEnumValueInformationPairs.ContainsKey(NationalInstruments.InstrumentFramework.Scope.SamplingMode.RandomInterleavedSampling);
        public IEnumAttribute<SamplingMode> CoercedSamplingMode { get; private set; }
        public IIntegerAttribute RISAverages { get; }

        public IEnumAttribute<AcquisitionMode> AcquisitionMode { get; }

        /// <summary>
        /// Gets the coerced AcquisitionMode attribute.
        /// </summary>
        public IEnumAttribute<AcquisitionMode> CoercedAcquisitionMode { get; }

        /// <summary>
        /// Returns a new list on each call, holding all eight attributes.
        /// </summary>
        public IEnumerable<IAttribute> CollectSynchronizedAttributes()
        {
            return new List<IAttribute>
            {
                AveragingCount,
                NumberOfAverages,
                ResetNumberOfAverages,
                SamplingMode,
                CoercedSamplingMode,
                RISAverages,
                AcquisitionMode,
                CoercedAcquisitionMode
            };
        }

        /// <summary>
        /// Returns true when one of the changed attributes makes the fetched waveforms invalid, so
        /// the channels are to be cleared.
        /// </summary>
        public bool ShouldClearChannels(IEnumerable<IAttribute> changedDriverAttributes)
        {
            // True only when AcquisitionMode is among the changes. Example: a change set of
            // {SamplingMode, AveragingCount} returns false.
            return _attributesCausingToClearChannels.Any(attribute => changedDriverAttributes.Contains(attribute));
        }

        /// <summary>
        /// Configures the attributes.
        /// </summary>
        /// <param name="useDefaultValues">Whether all attributes are set to their default values.</param>
        /// <param name="handleAutoSetup">Whether the sampling and acquisition modes are reset after an auto setup.</param>
        public void Configure(bool useDefaultValues, bool handleAutoSetup)
        {
            // If default values are required, the attributes are set to their default values.
            if (useDefaultValues)
            {
                // A default setup resets both modes and RIS averages, but leaves AveragingCount
                // and NumberOfAverages untouched.
                SamplingMode.CurrentValue = DefaultSamplingMode;
                AcquisitionMode.CurrentValue = _defaultAcquisitionMode;

                RISAverages.CurrentValue = DefaultRISNumberOfAverages;
            }
            else
            {
                // An auto setup resets only the two modes; with both flags false, nothing changes.
                if (handleAutoSetup)
                {
                    SamplingMode.CurrentValue = DefaultSamplingMode;

                    AcquisitionMode.CurrentValue = _defaultAcquisitionMode;
                }
            }
        }

        public void ExchangeConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
            // The lexicon must be a ConfigurationLexicon; any other implementation makes this cast
            // throw InvalidCastException.
            var configurationLexicon = (ConfigurationLexicon)lexicon;

            // Exchange order is sampling mode, RIS averages and then acquisition mode. The switch
            // below runs after the acquisition-mode exchange, so it sees whatever value that
            // exchange left.
            lexicon.ExchangeConfiguration(container, configurationLexicon.AcquisitionSettingsSamplingMode, SamplingMode, export);
            lexicon.ExchangeConfiguration(container, configurationLexicon.AcquisitionSettingsRISAverages, RISAverages, export);
            lexicon.ExchangeConfiguration(container, configurationLexicon.AcquisitionSettingsAcquisitionMode, AcquisitionMode, export);

            // Acquisition mode specific attributes
            switch (AcquisitionMode.CurrentValue)
            {
                case NationalInstruments.InstrumentFramework.Scope.AcquisitionMode.Averaging:
                    // AveragingCount is exchanged only in Averaging mode; in Sample or PeakDetect
                    // it is neither written nor read.
                    lexicon.ExchangeConfiguration(container, configurationLexicon.AcquisitionSettingsAveragingMode, AveragingCount, export);
                    break;
            }
        }

        public IEnumerable<IAttribute> CollectAttributesCausingPersistenceClear()
        {
            // Filled on the first call; later calls return the same list instance.
            if (!_attributesCausingPersistenceClear.Any())
            {
                _attributesCausingPersistenceClear.AddRange(new List<IAttribute>
                {
                    SamplingMode,
                    CoercedSamplingMode,
                    AveragingCount,
                    NumberOfAverages,
                    ResetNumberOfAverages,
                    AcquisitionMode,
                    CoercedAcquisitionMode,
                    RISAverages
                });
            }

            return _attributesCausingPersistenceClear;
        }

        public IEnumerable<IAttribute> CollectAttributesCausingAveragingReset()
        {
            // Holds the same eight attributes as the persistence-clear list.
            if (!_attributesCausingAveragingReset.Any())
            {
                _attributesCausingAveragingReset.AddRange(new List<IAttribute>
                {
                    SamplingMode,
                    CoercedSamplingMode,
                    AveragingCount,
                    NumberOfAverages,
                    ResetNumberOfAverages,
                    AcquisitionMode,
                    CoercedAcquisitionMode,
                    RISAverages
                });
            }

            return _attributesCausingAveragingReset;
        }

        /// <summary>
        /// An expanded channel removes RIS from the sampling choices; collapsing it restores RIS
        /// when supported.
        /// </summary>
        public void OnChannelsAddedOrRemoved(bool channelExpanded, bool supportsRandomInterleavedSamplingMode)
        {
            CreateOrUpdateSamplingModeAttributes(channelExpanded, supportsRandomInterleavedSamplingMode);
        }

        private static IDictionary<int, string> CreateAveragingModeSupportedEnumValuePairs()
        {
            // Averaging mode dropdown values are generated as string-equivalent discrete integral values starting at 2.
            var supportedAveragingValuesPairs = new Dictionary<int, string>();
            foreach (int averagingValue in _orderedAveragingCountValues)
            {
                // The values in the source list are distinct, so Add never meets a duplicate key.
                supportedAveragingValuesPairs.Add(averagingValue, $"{averagingValue}");
            }

            return supportedAveragingValuesPairs;
        }

        private void CreateOrUpdateSamplingModeAttributes(bool channelExpanded, bool supportsRandomInterleavedSamplingMode)
        {
            // Realtime is always offered.
            var supportedPairs = new Dictionary<SamplingMode, string>
            {
                { NationalInstruments.InstrumentFramework.Scope.SamplingMode.Realtime, Resources.Strings.RealTime }
            };

            // RIS is added only when it is supported and no channel is expanded. Example:
            // supported but expanded leaves Realtime alone.
            if (!channelExpanded && supportsRandomInterleavedSamplingMode)
            {
                supportedPairs.Add(NationalInstruments.InstrumentFramework.Scope.SamplingMode.RandomInterleavedSampling, Resources.Strings.RIS);
            }

            // Only the constructor's call finds both attributes null. Later calls update them in
            // place, so references already handed out by the Collect methods stay the same
            // objects.
            if (SamplingMode == null || CoercedSamplingMode == null)
            {
                SamplingMode = AttributeFactory.CreateEnumAttribute(
                    AttributeAccessBehavior.MonitorModeReadOnly,
                    UpdateBehavior.HardwareMediatedWriteOnly,
                    new HelpSource("Scope.AcquisitionSettings.SamplingMode"),
                    supportedPairs,
                    NationalInstruments.InstrumentFramework.Scope.SamplingMode.Realtime);

                CoercedSamplingMode = AttributeFactory.CreateEnumAttribute(
                    AttributeAccessBehavior.AlwaysReadOnly,
                    UpdateBehavior.SoftwareImmediate,
                    new HelpSource("Scope.AcquisitionSettings.CoercedSamplingMode"),
                    supportedPairs,
                    NationalInstruments.InstrumentFramework.Scope.SamplingMode.Realtime);
            }
            else
            {
                var currentSamplingModeValue = SamplingMode.CurrentValue;
                // Example: the current value is RIS and a channel becomes expanded, so RIS is no
                // longer offered and the value falls back to Realtime.
                if (!supportedPairs.ContainsKey(currentSamplingModeValue))
                {
                    currentSamplingModeValue = NationalInstruments.InstrumentFramework.Scope.SamplingMode.Realtime;
                }

                SamplingMode.UpdateSupportedEnumValuePairsAndValue(supportedPairs, currentSamplingModeValue);
                // The coerced twin gets the same choices and value.
                CoercedSamplingMode.UpdateSupportedEnumValuePairsAndValue(supportedPairs, currentSamplingModeValue);
            }
        }

        /// <summary>
        /// Creates supported AcquisitionMode list from the full AcquisitionMode list.
        /// </summary>
        /// <param name="acquisitionModesToFilter">The values representing the AcquisitionMode to filter from the supported AcquisitionMode list.</param>
        private IDictionary<AcquisitionMode, string> GetSupportedAcquisitionModes(IEnumerable<AcquisitionMode> acquisitionModesToFilter)
        {
            // A null filter is treated as an empty one, so nothing is removed.
            if (acquisitionModesToFilter == null)
            {
                acquisitionModesToFilter = Enumerable.Empty<AcquisitionMode>();
            }

            var filteredAcquisitionModes = new Dictionary<AcquisitionMode, string>();
            foreach (var pair in _acquisitionModeSupportedEnumValuePairs)
            {
                if (!acquisitionModesToFilter.Contains(pair.Key))
                {
                    filteredAcquisitionModes.Add(pair.Key, pair.Value);
                }
            }

            // An empty result is only logged and still returned; the constructor's First() call on
            // it then throws InvalidOperationException.
            if (filteredAcquisitionModes.Count == 0)
            {
                const string message = "All AcquisitionMode values were filtered from the supported AcquisitionMode, there needs to be at least one supported mode";
                Log.ReportError(0u, message);
            }

            return filteredAcquisitionModes;
        }
    }
}
