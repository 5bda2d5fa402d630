/*
 * Models one oscilloscope hardware channel. It holds the channel's vertical settings as attributes
 * (volts per division, range, offset, coupling, impedance, bandwidth and probe attenuation),
 * writes them to the driver in ConfigureChannel and ConfigureDefaults, and reads them back in
 * QueryConfiguration. Fetched data lands in RawData, and UpdateWaveform slices or interpolates it
 * into Waveform and averages it there; measurements and value lookups read from both.
 * Volts-per-division and range choices come from the device's default or queried ranges scaled by
 * probe attenuation, and _currentProbeAttenuation records the attenuation the current settings are
 * scaled by, so a new attenuation can rescale them. Other methods build settings-panel view
 * models, list the attributes that clear persistence or reset averaging, and import or export
 * configuration.
 */
using Newtonsoft.Json.Linq;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.Controls.Numerics;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Controls.Menu;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Essentials;
using NationalInstruments.InstrumentFramework.InterfaceUtilities;
using NationalInstruments.Scripting;
using NationalInstruments.Semiconductor.Specifications;
using NationalInstruments.Shell;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Res = NationalInstruments.InstrumentFramework.Scope.Resources.Strings;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// Represents a scope hardware channel.
    /// </summary>
    [Extension(Type = typeof(IScopeChannel))]
    internal sealed class Channel : HardwareChannel<IDriverOperations, IDeviceCapabilities>, IScopeChannel, ITimeDomainChannel, IProvideAttributesCausingPersistenceClear, IProvideAttributesCausingAveragingReset
    {
        #region Private Members

        /// <summary>
        /// Key used in SelectedProbeAttenuation for the "Custom" entry. While it is selected, the
        /// real factor lives only in ProbeAttenuation, and ConfigureChannel does not copy the
        /// sentinel into ProbeAttenuation.
        /// </summary>
        private const double CustomProbeAttenuationSentinelValue = -1.0;
        private const double DefaultProbeAttenuation = 1;
        /// <summary>
        /// Bounds of the ProbeAttenuation double attribute, which keep factors entered through it
        /// above zero.
        /// </summary>
        private const double MinimumProbeAttenuation = 1E-100;
        private const double MaximumProbeAttenuation = 1E+100;
        /// <summary>
        /// Channel index 0 is the startup channel: it is enabled and gets default measurements, and
        /// every other channel starts disabled.
        /// </summary>
        private const int DefaultStartupChannelIndex = 0;
        private const double DefaultVerticalOffset = 0.0;
        /// <summary>
        /// A bandwidth of 0.0 means automatic. If the device default equals it, the read-only
        /// BandwidthIndicator replaces the Bandwidth list, and the constructor marks whichever of
        /// the two is unused as not available. It is also the indicator's minimum and initial
        /// value.
        /// </summary>
        private const double AutomaticBandwidth = 0.0;
        /// <summary>
        /// 1-2-5 series of volts-per-division steps at 1x attenuation. GetSupportedVoltsPerDiv
        /// multiplies each entry by the probe attenuation and keeps a window bounded by the device
        /// minimum and the last range.
        /// </summary>
        private static readonly IList<double> _possibleVoltsPerDivision = new List<double>
        {
            0.0001, 0.0002, 0.0005, 0.001, 0.002, 0.005, 0.01, 0.02, 0.05, 0.1, 0.2, 0.5, 1,
            2, 5, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000, 20000
        };
        /// <summary>
        /// Fixed choices offered by SelectedProbeAttenuation; GetProbeAttenuationPairs appends the
        /// custom sentinel after them.
        /// </summary>
        private static readonly IList<double> _supportedProbeAttenuationOptions = new List<double>
        {
            1, 10, 100, 1000
        };

        /// <summary>
        /// Two display modes with fixed labels; the constructor starts DisplayMode at
        /// default(DisplayMode).
        /// </summary>
        private static readonly IDictionary<DisplayMode, string> _supportedDisplayModeEnumValuePairs = new Dictionary<DisplayMode, string>
        {
            { Internal.DisplayMode.ConnectedLines, "Lines" },
            { Internal.DisplayMode.Points, "Points" },
        };
        /// <summary>
        /// These two lists are filled on the first call to CollectAttributesCausingPersistenceClear
        /// and CollectAttributesCausingAveragingReset. Every later call returns the same list.
        /// </summary>
        private readonly IList<IAttribute> _attributesCausingPersistenceClear = new List<IAttribute>();
        private readonly IList<IAttribute> _attributesCausingAveragingReset = new List<IAttribute>();

        /// <summary>
        /// Capabilities from the construction parameters; clones take the same reference.
        /// </summary>
        private readonly IDeviceCapabilities _deviceCapabilities;
        // We need to cache the ranges, voltages, and voltages per division that should be available 
        // with no probe attenuation or wavelet noise reduction connected in order to restore them later
        // The other choices are to assume that the user did not change any settings for the channel unrelated
        // to the probe attenuation and wavelet noise reduction at the time when the configuration is loaded
        // and we can just get the current value of the attribute default choices and update them with the new
        // value of probe attenuation and wavelet noise reduction at that time.
        private readonly IList<IVerticalRange> _defaultSupportedRanges;
        /// <summary>
        /// Range chosen by GetDefaultRange from the default ranges. ConfigureDefaults restores it,
        /// and its MaximumVerticalOffset sets the constructor's offset bounds.
        /// </summary>
        private readonly IVerticalRange _defaultRange;
        /// <summary>
        /// Largest 1x volts-per-division step that fits _defaultRange, as computed by
        /// ConvertRangeToVoltsPerDiv.
        /// </summary>
        private readonly double _defaultVoltsPerDiv;
        private readonly InputImpedance _defaultImpedance;
        /// <summary>
        /// Device default bandwidth. ConfigureDefaults passes it to ConfigureVertical even when it
        /// equals AutomaticBandwidth.
        /// </summary>
        private readonly double _defaultBandwidth;
        private readonly ChannelCoupling _defaultCoupling;
        private readonly bool _isDefaultStartupChannel;
        /// <summary>
        /// Fixed at construction. It chooses between the Bandwidth list and BandwidthIndicator in
        /// the constructor, QueryConfiguration, the tier-two list, the tier-one indicators and the
        /// export rows.
        /// </summary>
        private readonly bool _automaticBandwidth;

        /// <summary>
        /// Probe attenuation that the current YUnitsPerDiv and VerticalOffset values are scaled by.
        /// ConfigureChannel divides by it to get back to 1x before multiplying by the new
        /// ProbeAttenuation, and reads it without changing it. ConfigureDefaults,
        /// QueryConfiguration, UpdateVoltsPerDivisionForMonitorMode and configuration import set
        /// it, so after a user edit it differs from ProbeAttenuation until one of those runs.
        /// </summary>
        private double _currentProbeAttenuation;

        private readonly HardwareChannelMeasurementCollection _measurements;
        /// <summary>
        /// Data-display mode shared with timing settings; GetValueAtTime falls back to RawData only
        /// when it is not OnDemand. Clones take it from the target memento, not from the source
        /// channel.
        /// </summary>
        private readonly IEnumAttribute<DataDisplayMode> _dataDisplayMode;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds every attribute from the device's default vertical capabilities at 1x
        /// attenuation. The defaults cached here (range, volts per division, impedance, bandwidth
        /// and coupling) are what ConfigureDefaults later restores.
        /// </summary>
        public Channel(HardwareChannelConstructorParameters<IDeviceCapabilities> parameters, IEnumerable<string> sourcesInUse, MeasurementSettings measurementSettings, IEnumAttribute<DataDisplayMode> dataDisplayMode, int chosenSite)
            : base(parameters)
        {
            _deviceCapabilities = parameters.Capabilities;

            // Created first; ShouldConsiderSource returns false while Source is still null.
            Source = CreateSourceAttribute(parameters.Source, UpdateBehavior.SingleSession);

            ChannelNumber = parameters.ChannelIndex.ToString();

            UpdateSourceAttribute();

            PinSiteConfiguration = new PinSiteConfiguration(this, PinMapService, chosenSite);
            OnPinSiteAwarePreferencesChanged(this);
            OnSiteFilterSettingsChanged(this, chosenSite);

            // The flag decides the default measurements below and the initial Enabled value.
            _isDefaultStartupChannel = parameters.ChannelIndex == DefaultStartupChannelIndex;
            _measurements = new HardwareChannelMeasurementCollection(measurementSettings, Units.Volts, _isDefaultStartupChannel, Name.CurrentValue);
            _dataDisplayMode = dataDisplayMode;

            _defaultSupportedRanges = _deviceCapabilities.DefaultVerticalCapabilities.Ranges;
            // Takes the first default range whose maximum reaches 2.5, or else the last range.
            _defaultRange = GetDefaultRange(_defaultSupportedRanges);

            // Steps at 1x attenuation, used to derive the default step and YUnitsPerDiv's initial
            // choices.
            IList<double> supportedVoltsPerDiv = GetSupportedVoltsPerDiv(_deviceCapabilities, _defaultSupportedRanges, DefaultProbeAttenuation);
            _defaultVoltsPerDiv = ConvertRangeToVoltsPerDiv(_defaultRange, supportedVoltsPerDiv);

            IList<InputImpedance> supportedImpedances = _deviceCapabilities.DefaultVerticalCapabilities.InputImpedances;
            _defaultImpedance = _deviceCapabilities.DefaultVerticalCapabilities.DefaultInputImpedance;

            IList<double> supportedBandwidths = _deviceCapabilities.DefaultVerticalCapabilities.Bandwidths;
            _defaultBandwidth = _deviceCapabilities.DefaultVerticalCapabilities.DefaultBandwidth;
            // Equals compares against the exact marker 0.0; any nonzero default selects the manual
            // Bandwidth list.
            _automaticBandwidth = _defaultBandwidth.Equals(AutomaticBandwidth);

            IList<ChannelCoupling> supportedCouplings = _deviceCapabilities.DefaultVerticalCapabilities.VerticalCouplings;
            // DC is preferred when supported, otherwise the first supported coupling is used. An
            // empty coupling list makes First throw.
            _defaultCoupling = supportedCouplings.Contains(ChannelCoupling.DC) ? ChannelCoupling.DC : supportedCouplings.First();

            Bandwidth = AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.MonitorModeReadOnly, UpdateBehavior.SingleSession, new HelpSource("Scope.Channel.Bandwidth"), GetSupportedBandwidthPairs(supportedBandwidths), _defaultBandwidth);
            BandwidthIndicator = AttributeFactory.CreateDoubleAttribute(AttributeAccessBehavior.AlwaysReadOnly, UpdateBehavior.SingleSession, new HelpSource("Scope.Channel.BandwidthIndicator"), UnitsFactory.CreateMetricUnits(Units.Hertz), AutomaticBandwidth, Double.PositiveInfinity, AutomaticBandwidth);
            // Exactly one of Bandwidth and BandwidthIndicator stays available, following
            // _automaticBandwidth.
            if (_automaticBandwidth)
            {
                Bandwidth.MarkNotAvailable();
            }
            else
            {
                BandwidthIndicator.MarkNotAvailable();
            }
            DisplayMode = AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.MonitorModeReadOnly, UpdateBehavior.AllSessions, new HelpSource("Scope.Channel.DisplayMode"), _supportedDisplayModeEnumValuePairs, default(DisplayMode));
            InputImpedance = AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.MonitorModeReadOnly, UpdateBehavior.SingleSession, new HelpSource("Scope.Channel.InputImpedance"), GetSupportedInputImpedancePairs(supportedImpedances), _defaultImpedance);

            DoubleValueFormatter probeFormatter = NumericValueFormatterFactory.CreateSignificantDigitsDoubleValueFormatter(
                UnitsFactory.CreateMetricUnits(Units.NoUnits), 4, false);

            // SelectedProbeAttenuation starts at 1 and ProbeAttenuation takes it as its initial
            // value, so both agree and _currentProbeAttenuation starts at 1 too.
            SelectedProbeAttenuation = AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.MonitorModeReadOnly, UpdateBehavior.SingleSession, new HelpSource("Scope.Channel.SelectedProbeAttenuation"), GetProbeAttenuationPairs(_supportedProbeAttenuationOptions), DefaultProbeAttenuation);
            ProbeAttenuation = AttributeFactory.CreateDoubleAttribute(AttributeAccessBehavior.MonitorModeReadOnly, UpdateBehavior.SingleSession, new HelpSource("Scope.Channel.CustomProbeAttenuation"), minimum: MinimumProbeAttenuation, maximum: MaximumProbeAttenuation, initialValue: SelectedProbeAttenuation.CurrentValue, formatter: probeFormatter);
            _currentProbeAttenuation = ProbeAttenuation.CurrentValue;

            VerticalCoupling = AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.MonitorModeReadOnly, UpdateBehavior.SingleSession, new HelpSource("Scope.Channel.VerticalCoupling"), GetSupportedVerticalCouplingPairs(supportedCouplings), _defaultCoupling);

            DoubleValueFormatter formatter = NumericValueFormatterFactory.CreateSignificantDigitsDoubleValueFormatter(UnitsFactory.CreateMetricUnits(Units.Volts, Constants.SupportedPrefixesForVoltageAttributes.ToArray()), 5);
            // Offset bounds are symmetric around zero and come from the default range;
            // UpdateVerticalOffset later resets them from whichever range is in effect.
            VerticalOffset = AttributeFactory.CreateDoubleCoercibleAttribute(AttributeAccessBehavior.MonitorModeReadOnly, UpdateBehavior.SingleSession, new HelpSource("Scope.Channel.VerticalOffset"), minimum: (-_defaultRange.MaximumVerticalOffset), maximum: _defaultRange.MaximumVerticalOffset, initialValue: DefaultVerticalOffset, formatter: formatter);
            // A range that allows no offset leaves only zero, so the attribute becomes read-only,
            // as UpdateVerticalOffset also does.
            if (VerticalOffset.Maximum == 0)
            {
                VerticalOffset.MarkReadOnly();
            }
            // Position is in normalized full-scale units within plus or minus 10000;
            // ResetVerticalPosition restores the initial value.
            VerticalPosition = AttributeFactory.CreateDoubleCoercibleAttribute(AttributeAccessBehavior.InactiveSessionReadOnly, UpdateBehavior.AllSessions, new HelpSource("Scope.Channel.VerticalPosition"), minimum: -10000.0, maximum: 10000.0, timeout: 0.05, initialValue: Constants.DefaultVerticalPosition, formatter: NumericValueFormatterFactory.CreateDigitsOfPrecisionDoubleValueFormatter(UnitsFactory.CreateMetricUnits(Units.NormalizedFullScale), 3));

            //volts/div
            YUnitsPerDiv = AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.InactiveSessionReadOnly, UpdateBehavior.SingleSession, new HelpSource("Scope.Channel.VoltsPerDiv"), GetSupportedVoltsPerDivPairs(supportedVoltsPerDiv), _defaultVoltsPerDiv);
            // Choices start as the unscaled default ranges. ConfigureDefaults resets them, and
            // QueryConfiguration, ConfigureChannel and import replace them with
            // attenuation-adjusted ranges.
            VerticalRange = AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.InactiveSessionReadOnly, UpdateBehavior.SingleSession, new HelpSource("Scope.Channel.VerticalRange"), GetSupportedVerticalRangePairs(_defaultSupportedRanges), _defaultRange);
            RawData = AttributeFactory.CreateDoubleRelativeWaveformAttribute(AttributeAccessBehavior.AlwaysReadOnly, UpdateBehavior.SingleSession, new HelpSource("Scope.Channel.RawData"));
            Waveform = AttributeFactory.CreateDoubleRelativeWaveformAttribute(AttributeAccessBehavior.AlwaysReadOnly, UpdateBehavior.SingleSession, new HelpSource("Scope.Channel.Waveform"));
            ThumbnailWaveform = AttributeFactory.CreateDoubleRelativeWaveformAttribute(AttributeAccessBehavior.AlwaysReadOnly, UpdateBehavior.SingleSession, new HelpSource("Scope.Channel.ThumbnailWaveform"));
            // Created from PlotColor before PlotColor is set for this channel index. The
            // DisplayColor getter rewrites the value on every read, so this initial string does
            // not last.
            _displayColor = AttributeFactory.CreateStringAttribute(AttributeAccessBehavior.MonitorModeReadOnly, UpdateBehavior.AllSessions, new HelpSource("Scope.Channel.DisplayColor"), PlotColor.CurrentValue);
            // Plot colors are assigned by channel index, so each channel gets the color for its
            // position.
            PlotColor.CurrentValue = Controls.PlotColors.GetPlotColorStringForIndex(parameters.ChannelIndex);
            Enabled.CurrentValue = _isDefaultStartupChannel;
            ZIndex = ZIndexUtility.CreateZIndexAttribute("Scope.Channel.ZIndex");
        }

        /// <summary>
        /// Copy constructor used by Duplicate. It shares the cached defaults and capabilities,
        /// duplicates each attribute through its own Duplicate, and takes the data display mode
        /// from the target collection, which must be an InstrumentMemento or the cast throws
        /// InvalidCastException.
        /// </summary>
        public Channel(Channel clone, IChannelCollection channelCollection) : base(clone, channelCollection)
        {
            InstrumentMemento memento = (InstrumentMemento)channelCollection;
            _dataDisplayMode = memento.Timing.DataDisplay;

            // A new list, so the clone does not share the source's list object.
            _defaultSupportedRanges = new List<IVerticalRange>(clone._defaultSupportedRanges);
            _currentProbeAttenuation = clone._currentProbeAttenuation;

            _defaultRange = clone._defaultRange;
            _defaultVoltsPerDiv = clone._defaultVoltsPerDiv;
            _defaultImpedance = clone._defaultImpedance;
            _defaultBandwidth = clone._defaultBandwidth;
            _defaultCoupling = clone._defaultCoupling;
            _isDefaultStartupChannel = clone._isDefaultStartupChannel;
            _deviceCapabilities = clone._deviceCapabilities;
            _automaticBandwidth = clone._automaticBandwidth;
            ChannelNumber = clone.ChannelNumber;
            ConfigurationChannelNumber = clone.ConfigurationChannelNumber;
            
            Bandwidth = clone.Bandwidth.Duplicate();
            BandwidthIndicator = clone.BandwidthIndicator.Duplicate();
            DisplayMode = clone.DisplayMode.Duplicate();
            InputImpedance = clone.InputImpedance.Duplicate();
            SelectedProbeAttenuation = clone.SelectedProbeAttenuation.Duplicate();
            ProbeAttenuation = clone.ProbeAttenuation.Duplicate();
            Source = clone.Source.Duplicate();
            VerticalCoupling = clone.VerticalCoupling.Duplicate();
            VerticalOffset = clone.VerticalOffset.Duplicate();
            VerticalPosition = clone.VerticalPosition.Duplicate();
            YUnitsPerDiv = clone.YUnitsPerDiv.Duplicate();
            VerticalRange = clone.VerticalRange.Duplicate();
            RawData = clone.RawData.Duplicate();
            Waveform = clone.Waveform.Duplicate();
            ThumbnailWaveform = clone.ThumbnailWaveform.Duplicate();

            // Uses this clone's startup flag, which is copied above; moving this line before that
            // copy would pass false.
            _measurements = clone._measurements.Duplicate(_isDefaultStartupChannel);
            _displayColor = clone._displayColor.Duplicate();
            PinSiteConfiguration = clone.PinSiteConfiguration.Duplicate();
            ZIndex = clone.ZIndex.Duplicate();
        }
        #endregion
        
        public override IEnumAttribute<string> ActiveFunction { get; protected set; }
        
        public IEnumAttribute<double> Bandwidth { get; }

        public IDoubleAttribute BandwidthIndicator { get; }

        public IEnumAttribute<DisplayMode> DisplayMode { get; }
      
        public string ChannelNumber { get; }
       
        /// <summary>
        /// Identifier passed to every driver call for this channel; unlike ChannelNumber it can be
        /// set after construction.
        /// </summary>
        public string ConfigurationChannelNumber { get; set; }

        /// <summary>
        /// Midpoint of the displayed waveform's minimum and maximum; see GetFiftyPercent.
        /// </summary>
        public double FiftyPercent => GetFiftyPercent();

        public IEnumAttribute<InputImpedance> InputImpedance { get; }

        public BaseMeasurementCollection MeasurementCollection
        {
            get { return _measurements; }
        }

        /// <summary>
        /// Choice list of 1, 10, 100 and 1000 plus the custom sentinel. It holds the sentinel, not
        /// a factor, when a custom attenuation is in use.
        /// </summary>
        public IEnumAttribute<double> SelectedProbeAttenuation { get; }

        /// <summary>
        /// The only attribute on this class that stores a probe attenuation value.
        /// </summary>
        public IDoubleAttribute ProbeAttenuation { get; }

        public override IEnumAttribute<string> Source { get; protected set; }

        public IDoubleAttribute VerticalPosition { get; }

        public IEnumAttribute<ChannelCoupling> VerticalCoupling { get; }

        public IDoubleAttribute VerticalOffset { get; }

        public IEnumAttribute<double> YUnitsPerDiv { get; }

        public IEnumAttribute<IVerticalRange> VerticalRange { get; }
	
        /// <summary>
        /// Full span of the current range: a range from -5 V to 5 V gives 10 V.
        /// </summary>
        public double VerticalRangeValue => VerticalRange.CurrentValue.MaximumValue - VerticalRange.CurrentValue.MinimumValue;
   
        public IDoubleRelativeWaveformAttribute RawData { get; }

        public IDoubleRelativeWaveformAttribute Waveform { get; }

        public IDoubleRelativeWaveformAttribute ThumbnailWaveform { get; }
     
        public IIntegerAttribute ZIndex { get; }

        private IStringAttribute _displayColor;

        /// <summary>
        /// Reading DisplayColor refreshes its value: the plot color when enabled, otherwise a fixed
        /// color string. Code that reads _displayColor directly gets whatever the last getter call
        /// stored.
        /// </summary>
        public IStringAttribute DisplayColor
        {
            get
            {
                _displayColor.CurrentValue = (Enabled.CurrentValue) ?
                                                        PlotColor.CurrentValue
                                                      : "#00FFFFFF";
                return _displayColor;
            }
            private set
            {
                _displayColor = value;
            }
        }

        /// <summary>
        /// Matches a source name only when Source exists and its current value equals that name
        /// exactly.
        /// </summary>
        protected override System.Predicate<string> ShouldConsiderSource => source => Source != null && Source.CurrentValue.Equals(source);

        /// <summary>
        /// Queries the available sources once from the memento and applies the same set to each
        /// channel.
        /// </summary>
        public static void UpdateEachChannelsAvailableSources(IEnumerable<Channel> channels, InstrumentMemento instrumentMemento)
        {
            var availableSources = instrumentMemento.GetAvailableSources();
            channels.ForEach(channel =>
                {
                    channel.UpdateAvailableSources(availableSources);
                });
        }

        //Hardware operations
        public void ConfigureDefaults(IDriverOperations driverOperations)
        {
            // Restores the cached 1x defaults: measurements and statistics, volts-per-division and
            // range choices, offset and probe attenuation. It then writes the same defaults to the
            // driver and resets the vertical position.
            _measurements.EnableDefaultMeasurements(_isDefaultStartupChannel);
            ResetChannelStatistics();

            //On the Alias tier 1 formatter, TS only shows the alias for a channel if it is edited.  
            //When a driver channel is edited, the channel display name is changed to match the edit,
            //such as for MSO, MSO device designer and others where only editing of the alias is preferred.
            //Introducing for scope for consistency.
            if (!PinMapService.FileIsValid)
            {
                // Without a valid pin map file, the alias is set to the channel name.
                Alias.CurrentValue = Name.CurrentValue;
            }

            // With some devices, it can get into a situation where we need different voltage ranges to support different probe attenuations,
            // so we need to know all the supported voltage ranges even if one of the probe attenuations coming up is not supported.  
            // We can then use the most restrictive range in order to figure out what the range for a specific probe attenuation should be.
            // In that sense, we're starting with the default supported ranges which is what we know we can support under the default probe attenuation.  
            // Then from there we can figure out more specifically by adjusting this list.
            IList<double> supportedVoltsPerDiv = GetSupportedVoltsPerDiv(_deviceCapabilities, _defaultSupportedRanges, DefaultProbeAttenuation);
            // Both choice lists are rebuilt from the unscaled default ranges because probe
            // attenuation goes back to 1 just below.
            YUnitsPerDiv.UpdateSupportedEnumValuePairsAndValue(GetSupportedVoltsPerDivPairs(supportedVoltsPerDiv), _defaultVoltsPerDiv);
            VerticalRange.UpdateSupportedEnumValuePairsAndValue(GetSupportedVerticalRangePairs(_defaultSupportedRanges), _defaultRange);

            VerticalOffset.CurrentValue = DefaultVerticalOffset;
            SelectedProbeAttenuation.CurrentValue = DefaultProbeAttenuation;
            ProbeAttenuation.CurrentValue = DefaultProbeAttenuation;
            // Kept equal to ProbeAttenuation so the next ConfigureChannel does not rescale volts
            // per division or offset.
            _currentProbeAttenuation = DefaultProbeAttenuation;

            // The driver gets the cached defaults directly rather than the attribute values, with
            // Enabled true only for the startup channel.
            driverOperations.ConfigureVertical(ConfigurationChannelNumber, _defaultImpedance, _defaultBandwidth, _defaultRange, DefaultVerticalOffset, _defaultCoupling, DefaultProbeAttenuation, _isDefaultStartupChannel);

            ResetVerticalPosition();
        }

        /// <summary>
        /// Reads the channel's vertical settings and capabilities from the driver and queues
        /// attribute updates on attributeSetter, while _currentProbeAttenuation is set at once.
        /// Volts per division is rescaled to the driver's attenuation, or on auto setup it is
        /// derived from the driver's range.
        /// </summary>
        public void QueryConfiguration(IDriverOperations driverOperations, BatchedAttributeSetter attributeSetter, bool isAutoSetup)
        {
            bool isChannelEnabled;
            IVerticalRange currentRange;
            double currentVerticalOffset;
            ChannelCoupling currentVerticalCoupling;
            InputImpedance impedance;
            double bandwidth;
            double currentProbeAttenuation;

            driverOperations.QueryVertical(ConfigurationChannelNumber, out impedance, out bandwidth, out currentRange, out currentVerticalOffset, out currentVerticalCoupling, out currentProbeAttenuation, out isChannelEnabled);
            attributeSetter.AddSetter(isChannelEnabled, Enabled);
            attributeSetter.AddAction(() => _measurements.ToggleStatisticsAvailability(isChannelEnabled));
            IVerticalCapabilities currentVerticalCapabilities = driverOperations.QueryVerticalCapabilities(ConfigurationChannelNumber);

            // Ranges and steps are scaled by the attenuation the driver reports, not by the
            // attribute value.
            IList<IVerticalRange> currentSupportedRanges = GetRangesAdjustedForAttenuation(currentVerticalCapabilities.Ranges, currentProbeAttenuation);
            IList<double> supportedVoltsPerDiv = GetSupportedVoltsPerDiv(_deviceCapabilities, currentSupportedRanges, currentProbeAttenuation);

            double newVoltsPerDiv = YUnitsPerDiv.CurrentValue;
            if (isAutoSetup)
            {
                attributeSetter.AddAction(ResetVerticalPosition);  // auto setup resets vertical position
                // Auto setup takes the largest supported step that fits the range the driver
                // chose.
                newVoltsPerDiv = ConvertRangeToVoltsPerDiv(currentRange, supportedVoltsPerDiv);
            }
            else
            {
                // Rescales the displayed step from the old attenuation to the new one: 0.5 V/div
                // at 1x becomes 5 V/div when the driver reports 10x. A result above the largest
                // supported step is clamped to that step.
                newVoltsPerDiv /= _currentProbeAttenuation;
                newVoltsPerDiv *= currentProbeAttenuation;
                //if due to probe attenuation the volts per division is supposed to be bigger than the max amount supported with probe attenuation, it will use the max option available.
                if (newVoltsPerDiv > supportedVoltsPerDiv.Last())
                    newVoltsPerDiv = supportedVoltsPerDiv.Last();
            }

            attributeSetter.AddAction(() => YUnitsPerDiv.UpdateSupportedEnumValuePairsAndValue(GetSupportedVoltsPerDivPairs(supportedVoltsPerDiv), newVoltsPerDiv));
            // A custom selection stays custom. Otherwise the selection follows the driver's factor
            // when it is a listed option, and switches to the custom sentinel when it is not, so
            // that ProbeAttenuation carries the value.
            if (SelectedProbeAttenuation.CurrentValue != CustomProbeAttenuationSentinelValue)
            {
                double probeAttenuation;
                if (SelectedProbeAttenuation.SupportedEnumValueInformationPairs.ContainsKey(currentProbeAttenuation))
                {
                    probeAttenuation = currentProbeAttenuation;
                }
                else
                {
                    probeAttenuation = CustomProbeAttenuationSentinelValue;
                }
                attributeSetter.AddSetter(probeAttenuation, SelectedProbeAttenuation);
            }
            attributeSetter.AddAction(() => VerticalRange.UpdateSupportedEnumValuePairsAndValue(GetSupportedVerticalRangePairs(currentSupportedRanges), currentRange));

            // Set directly rather than queued; the queued lambdas above have already captured
            // their values, and later ConfigureChannel calls use it as the old attenuation.
            _currentProbeAttenuation = currentProbeAttenuation;
            attributeSetter.AddSetter(currentProbeAttenuation, ProbeAttenuation);

            // Resets the offset limits from the driver's range, then coerces the driver's offset
            // into them.
            attributeSetter.AddAction(() => UpdateVerticalOffset(currentVerticalOffset, currentRange));

            attributeSetter.AddAction(() => VerticalCoupling.UpdateSupportedEnumValuePairsAndValue(GetSupportedVerticalCouplingPairs(currentVerticalCapabilities.VerticalCouplings), currentVerticalCoupling));
            attributeSetter.AddAction(() => InputImpedance.UpdateSupportedEnumValuePairsAndValue(GetSupportedInputImpedancePairs(currentVerticalCapabilities.InputImpedances), impedance));
            // In automatic mode the driver's bandwidth goes to the indicator; otherwise the
            // Bandwidth choice list is rebuilt from the current capabilities.
            if (_automaticBandwidth)
            {
                attributeSetter.AddSetter(bandwidth, BandwidthIndicator);
            }
            else
            {
                attributeSetter.AddAction(() => Bandwidth.UpdateSupportedEnumValuePairsAndValue(GetSupportedBandwidthPairs(currentVerticalCapabilities.Bandwidths), bandwidth));
            }

            // The offset increment is one twentieth of the volts per division read when the action
            // runs: 1 V/div gives 0.05 V.
            attributeSetter.AddAction(() => VerticalOffset.Interval = YUnitsPerDiv.CurrentValue / 20.0);
        }
        
        //Public Methods

        public void UpdateHardwareWaveform(IFetchedWaveform fetchedWaveform, double triggerTime)
        {
            Verifier.VerifyArgumentIsNotNull(fetchedWaveform, "fetchedWaveform");
            // The running average in RawData survives only when RawData is averaged, the new fetch
            // is in Averaging mode, and the fetch's sample interval in model format equals the
            // stored one. In every other case the average is reset before the new data is written.
            if (RawData.IsAveraged && fetchedWaveform.AcquisitionMode != AcquisitionMode.Averaging)
            {
                RawData.ResetAverage();
            }
            IWaveformData waveform = fetchedWaveform.Waveform;
            double sampleIntervalInModelFormat = waveform.ConvertSampleIntervalToModelFormat(fetchedWaveform.SampleIntervalInSeconds);
            double sampleIntervalDelta = sampleIntervalInModelFormat - RawData.CurrentValue.SampleInterval;
            if (!RawData.IsAveraged || sampleIntervalDelta != 0.0)
            {
                RawData.ResetAverage();
            }

            RawData.UpdateWaveform(fetchedWaveform.TriggerPositionToFirstSampleInSeconds, triggerTime, sampleIntervalInModelFormat, fetchedWaveform.AcquisitionMode, waveform.GetRawData());
        }
        public void UpdateThumbnailWaveform(IFetchedWaveform thumbnailWaveform, double triggerTime)
        {
            // Thumbnail data is written without any averaging reset.
            Verifier.VerifyArgumentIsNotNull(thumbnailWaveform, "thumbnailWaveform");

            IWaveformData waveform = thumbnailWaveform.Waveform;
            ThumbnailWaveform.UpdateWaveform(thumbnailWaveform.TriggerPositionToFirstSampleInSeconds, triggerTime, waveform.ConvertSampleIntervalToModelFormat(thumbnailWaveform.SampleIntervalInSeconds), thumbnailWaveform.AcquisitionMode, waveform.GetRawData());
        }
        public void UpdateMeasurements(IRange measurementTimeRange, bool updateStatistics, IEnumerable<ITimeDomainChannel> otherChannels)
        {
            // Measurements change only when statistics are to be updated; otherwise the call does
            // nothing.
            if (updateStatistics)
            {
                _measurements.Update(RawData, Waveform, measurementTimeRange, otherChannels);
            }
        }

        /// <summary>
        /// Clears all three waveforms and the measurement values; statistics are reset separately
        /// by ResetChannelStatistics.
        /// </summary>
        public void ClearWaveformAndMeasurements()
        {
            RawData.ClearWaveform();
            Waveform.ClearWaveform();
            ThumbnailWaveform.ClearWaveform();
            _measurements.ClearValues();
        }

        public void ResetChannelStatistics()
        {
            _measurements.ResetStatistics();
        }

        /// <summary>
        /// Applies the same trigger-position offset to all three waveforms so they stay aligned in
        /// time.
        /// </summary>
        public void UpdateTriggerPositionOffset(double triggerPositionOffset)
        {
            RawData.UpdateTimeOffset(triggerPositionOffset);
            Waveform.UpdateTimeOffset(triggerPositionOffset);
            ThumbnailWaveform.UpdateTimeOffset(triggerPositionOffset);
        }
        /// <summary>
        /// Builds the tier-two list: name, status, volts per division and coupling, then probe
        /// attenuation, then bandwidth, impedance, offset, position and range. The view-model
        /// attributes are created when this method runs, and the returned delegate only groups them
        /// under the source name read at call time.
        /// </summary>
        public ViewModelAttributeListCreatorDelegate CreateAttributeListCreatorDelegate(IInstrument instrument)
        {
            IViewModelAttribute bandwidthConfigurationAttribute;
            // Automatic bandwidth is shown read-only through the indicator.
            if (_automaticBandwidth)
            {
                bandwidthConfigurationAttribute = BandwidthIndicator.CreateReadOnlyDoubleViewModelAttribute(instrument, null, Res.Bandwidth);
            }
            else
            {
                bandwidthConfigurationAttribute = Bandwidth.CreateEnumViewModelAttribute(instrument, null, Res.Bandwidth, EnumControlType.ComboBox);
            }

            List<IViewModelAttribute> attributesBeforeProbeAttenuation = new List<IViewModelAttribute>
            {
                Alias.CreateStringViewModelAttribute(instrument, null, Res.Name, CanApplyAlias, StringControlType.TextBox),
                Enabled.CreateEnumViewModelAttribute(instrument, null, Res.Status, EnumControlType.ComboBox),
                YUnitsPerDiv.CreateEnumViewModelAttribute(instrument, null, Res.VoltsPerDiv, EnumControlType.ComboBox),
                VerticalCoupling.CreateEnumViewModelAttribute(instrument, null, Res.Coupling, EnumControlType.ComboBox),
            };

            List<IViewModelAttribute> probeAttenuationAttributes = new List<IViewModelAttribute>();
            // Monitor mode shows the numeric attenuation directly. Otherwise the option list
            // appears, plus the numeric box only if the custom sentinel is selected when this
            // method runs.
            if (instrument.Memento.MonitorMode.CurrentValue.IsMonitorMode(instrument.Memento.DebugStatus.CurrentValue))
            {
                 probeAttenuationAttributes.Add(ProbeAttenuation.CreateDoubleViewModelAttribute(instrument, null, Res.ProbeAttenuation, NumericTextBoxInteractionModes.AutoIncrementAndText));
            }
            else
            {
                probeAttenuationAttributes.Add(SelectedProbeAttenuation.CreateEnumViewModelAttribute(instrument, null, Res.ProbeAttenuation, EnumControlType.ComboBox));
                if (SelectedProbeAttenuation.CurrentValue == CustomProbeAttenuationSentinelValue)
                {
                    probeAttenuationAttributes.Add(ProbeAttenuation.CreateDoubleViewModelAttribute(instrument, null, Res.CustomProbeAttenuation, NumericTextBoxInteractionModes.AutoIncrementAndText));
                }
            }
            
            List<IViewModelAttribute> attributesAfterProbeAttenuation = new List<IViewModelAttribute>()
            {
                bandwidthConfigurationAttribute,
                InputImpedance.CreateEnumViewModelAttribute(instrument, null, Res.InputImpedance, EnumControlType.ComboBox),
                VerticalOffset.CreateDoubleViewModelAttribute(instrument, null, Res.VerticalOffset, NumericTextBoxInteractionModes.AutoIncrementAndText),
                VerticalPosition.CreateDoubleViewModelAttribute(instrument, null, Res.VerticalPosition, NumericTextBoxInteractionModes.AutoIncrementAndText),
                VerticalRange.CreateReadOnlyEnumViewModelAttribute(instrument, null, Res.VerticalRange)
            };

            return () =>
            {
                var builder = new TierTwoViewModelAttributeBuilder(instrument);
                using (builder.AddGroup(Source.CurrentValueAsString))
                {
                    foreach (var attribute in attributesBeforeProbeAttenuation.Concat(probeAttenuationAttributes).Concat(attributesAfterProbeAttenuation))
                    {
                        builder.AddItem(attribute);
                    }
                }
                return builder.ViewModelAttributes;
            };
        }

        /// <summary>
        /// The tier-two measurements list holds only the custom view from the given factory.
        /// </summary>
        public ViewModelAttributeListCreatorDelegate CreateAttributeListCreatorDelegateForMeasurements(InstrumentViewModel instrumentViewModel, VisualFactory measurementsConfigurationViewFactory)
        {
            return () =>
            {
                var builder = new TierTwoViewModelAttributeBuilder(instrumentViewModel.Instrument);
                builder.AddCustomItem(measurementsConfigurationViewFactory);
                return builder.ViewModelAttributes;
            };
        }

        /// <summary>
        /// Adds one block per channel, colored with DisplayColor. A disabled channel shows only its
        /// header row; an enabled one also gets a row for volts per division and position, and a
        /// four-column read-only row for coupling, probe, bandwidth and input.
        /// </summary>
        public void CreateSettingsPanelViewModelAttributesForChannel(ISettingsPanelViewModelAttributeBuilder builder, bool showBlockSeparator, VisualFactory voltsPerDivViewFactory, VisualFactory tierOneIndicatorViewFactory, ContextMenuService contextMenuService)
        {
            // Header layout differs for enabled and disabled channels.
            var channelHeaderLayout = Enabled.CurrentValue ? ScopeSettingsPanelRowTemplates.ScopeChannelHeaderRowLayoutInformation : ScopeSettingsPanelRowTemplates.ScopeInactiveChannelHeaderRowLayoutInformation;
            
            using (builder.AddBlock(showBlockSeparator, DisplayColor.CurrentValue, contextMenuService))
            {
                var tierTwoInformation = SettingsPanelGroupTierTwoInformationFactory.CreateSettingsPanelTierTwoInformation(Constants.ChannelSettingsTierTwoWindowIdentifier, Name.CurrentValue, new HelpSource("ChannelSettings"));

                //Header Row
                using (builder.AddRow(channelHeaderLayout, tierTwoInformation))
                {
                    builder.AddItem(DisplayColor.CreateReadOnlyColorViewModelAttribute(builder.AttributeUpdater, builder.Parent, String.Empty, ChannelNumber, isTier3: false, isCommandContext: true));
                    AddChannelNameToTier1SettingsPanel(builder);
                    builder.AddItem(Enabled.CreateBooleanViewModelAttribute(builder.AttributeUpdater, builder.Parent, String.Empty, BooleanControlType.ToggleSwitch));
                }

                //If the channel is disabled don't show other tier 1 rows.
                if (!Enabled.CurrentValue)
                {
                    return;
                }
                using (builder.AddRow(ScopeSettingsPanelRowTemplates.ScopeChannelConfigurationRowLayoutInformation))
                {
                    builder.AddCustomItem(voltsPerDivViewFactory);
                    builder.AddItem(VerticalPosition.CreateDoubleViewModelAttribute(builder.AttributeUpdater, builder.Parent, Res.VerticalPositionShort, NumericTextBoxInteractionModes.AutoIncrementAndText));
                }

                //Configuration Row
                var rowLayout = ScopeSettingsPanelRowTemplates.ScopeChannelConfigurationRowLayoutInformationFourColumns;

                using (builder.AddRow(rowLayout))
                {
                    builder.AddItem(VerticalCoupling.CreateReadOnlyEnumViewModelAttribute(builder.AttributeUpdater, builder.Parent, Res.Coupling));
                    builder.AddItem(ProbeAttenuation.CreateReadOnlyDoubleViewModelAttribute(builder.AttributeUpdater, builder.Parent, Res.Probe));
                    builder.AddItem(Bandwidth.CreateReadOnlyEnumViewModelAttribute(builder.AttributeUpdater, builder.Parent, Res.Bandwidth));
                    builder.AddItem(InputImpedance.CreateReadOnlyEnumViewModelAttribute(builder.AttributeUpdater, builder.Parent, Res.Input));
                }
            }
        }

        /// <summary>
        /// The bandwidth entry follows _automaticBandwidth, as in the tier-two list.
        /// </summary>
        public IEnumerable<IAttribute> GetTierOneIndicatorAttributes()
        {
            IAttribute bandwidthIndicatorAttribute = _automaticBandwidth ? (IAttribute)BandwidthIndicator : Bandwidth;
            List<IAttribute> tierOneIndicatorAttributes = new List<IAttribute>
            {
                VerticalCoupling, bandwidthIndicatorAttribute, InputImpedance, ProbeAttenuation
            };
            return tierOneIndicatorAttributes;
        }

        /// <summary>
        /// SelectedProbeAttenuation is listed because selecting custom adds an entry to the
        /// tier-two list; the pin-site attributes are added below.
        /// </summary>
        public override IEnumerable<IAttribute> GetChannelAttributesCausingLayoutChange()
        {
            var layoutChangingAttributes = new List<IAttribute>
            {
                Source, Enabled, Alias, SelectedProbeAttenuation
            };
            layoutChangingAttributes.AddRange(PinSiteConfiguration.GetAttributesCausingLayoutChange());
            return layoutChangingAttributes;
        }

        /// <summary>
        /// Assistance with finding the attributes that, if changed, cause the persisted display
        /// of this hardware channel's waveform to clear.
        /// </summary>
        /// <returns>The attributes that cause the persisted display of this hardware channel to clear.</returns>
        public IEnumerable<IAttribute> CollectAttributesCausingPersistenceClear()
        {
            // Empty only before the first call, so the list is built once and then reused.
            if (!_attributesCausingPersistenceClear.Any())
            {
                _attributesCausingPersistenceClear.AddRange(new List<IAttribute>
                {
                    Enabled, PlotVisible, Bandwidth, BandwidthIndicator, DisplayMode, InputImpedance, SelectedProbeAttenuation, ProbeAttenuation, VerticalCoupling, VerticalOffset, VerticalPosition, YUnitsPerDiv
                });
            }

            return _attributesCausingPersistenceClear;
        }

        /// <summary>
        /// Assistance with finding the attributes that, if changed, cause the averaging in this hardware
        /// channel's waveform to reset.  Primarily there are probe attenuation attributes in here.
        /// </summary>
        /// <returns>The attributes that cause the averaging on the waveform in this hardware channel to reset.</returns>
        public IEnumerable<IAttribute> CollectAttributesCausingAveragingReset()
        {
            // Built the same way. This set leaves out PlotVisible, DisplayMode and
            // VerticalPosition, which clear persistence but do not reset averaging.
            if (!_attributesCausingAveragingReset.Any())
            {
                _attributesCausingAveragingReset.AddRange(new List<IAttribute>
                {
                    Enabled, Bandwidth, BandwidthIndicator, InputImpedance, SelectedProbeAttenuation, ProbeAttenuation, VerticalCoupling, VerticalOffset, YUnitsPerDiv
                });
            }

            return _attributesCausingAveragingReset;
        }

        /// <summary>
        /// Returns NaN for a disabled channel. Otherwise it reads the displayed Waveform first; if
        /// that gives NaN, it reads RawData, unless the display mode is OnDemand, in which case it
        /// returns NaN.
        /// </summary>
        public double GetValueAtTime(double secondsSinceTriggerPosition, Units yAxisUnits)
        {
            if (!Enabled.CurrentValue)
                return Double.NaN;

            double result = Utilities.GetVoltageAtTimeForWaveform(Waveform, secondsSinceTriggerPosition);
            if (!Double.IsNaN(result))
                return result;
            if (_dataDisplayMode.CurrentValue != DataDisplayMode.OnDemand)
                return Utilities.GetVoltageAtTimeForWaveform(RawData, secondsSinceTriggerPosition);
            return Double.NaN;
        }

        /// <summary>
        /// Goes through the copy constructor, so channelCollection must be an InstrumentMemento.
        /// </summary>
        public override IChannel Duplicate(IChannelCollection channelCollection)
        {
            return new Channel(this, channelCollection);
        }

        /// <summary>
        /// Collects all of the attributes we would like to export to TestStand.
        /// </summary>
        /// <returns>The channel attributes that we would like to export to TestStand</returns>
        public override IEnumerable<IAttributeDisplayInformation> CollectAttributesForTestStandExport()
        {
            // Rows in export order: name, status, coupling, probe selection, the custom factor
            // only when custom is selected, bandwidth from the indicator or the list, then
            // impedance, offset and range.
            var source = Source.CurrentValue;
            var collectedAttributeDisplayInformation = new List<IAttributeDisplayInformation>
            { 
                AttributeDisplayInformationFactory.CreateChannelAttributeDisplayInformation(Alias.CurrentValue, NationalInstruments.InstrumentFramework.Resources.Strings.Name, source),
                AttributeDisplayInformationFactory.CreateChannelAttributeDisplayInformation(Enabled.CurrentValueAsString, Res.Status, source),
                AttributeDisplayInformationFactory.CreateChannelAttributeDisplayInformation(VerticalCoupling.CurrentValueAsString, Res.Coupling, source),
            };
            collectedAttributeDisplayInformation.Add(AttributeDisplayInformationFactory.CreateChannelAttributeDisplayInformation(SelectedProbeAttenuation.CurrentValueAsString, Res.ProbeAttenuation, source));
            if (SelectedProbeAttenuation.CurrentValue == CustomProbeAttenuationSentinelValue)
            {
                collectedAttributeDisplayInformation.Add(AttributeDisplayInformationFactory.CreateChannelAttributeDisplayInformation(ProbeAttenuation.FormattedValueWithUnits, Res.CustomProbeAttenuation, source));
            }

            if (_automaticBandwidth)
            {
                collectedAttributeDisplayInformation.Add(AttributeDisplayInformationFactory.CreateChannelAttributeDisplayInformation(BandwidthIndicator.FormattedValueWithUnits, Res.Bandwidth, source));
            }
            else
            {
                collectedAttributeDisplayInformation.Add(AttributeDisplayInformationFactory.CreateChannelAttributeDisplayInformation(Bandwidth.CurrentValueAsString, Res.Bandwidth, source));
            }

            collectedAttributeDisplayInformation.AddRange(
                new[]
                {
                    AttributeDisplayInformationFactory.CreateChannelAttributeDisplayInformation(InputImpedance.CurrentValueAsString, Res.InputImpedance, source),
                    AttributeDisplayInformationFactory.CreateChannelAttributeDisplayInformation(VerticalOffset.FormattedValueWithUnits, Res.VerticalOffset, source),
                    AttributeDisplayInformationFactory.CreateChannelAttributeDisplayInformation(VerticalRange.CurrentValueAsString, Res.VerticalRange, source),
                });

            return collectedAttributeDisplayInformation;
        }

        public override bool MatchesPinMapConnection(IConnection connection)
        {
            // Also requires the connection's instrument type to equal "NIScopeInstrument",
            // ignoring case.
            return base.MatchesPinMapConnection(connection) 
                && connection.Instrument.InstrumentType.Equals("NIScopeInstrument", System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Resets averaging in the raw and displayed waveforms but not in the thumbnail.
        /// </summary>
        public void ResetAverage()
        {
           RawData.ResetAverage();
           Waveform.ResetAverage();
        }

        #region Monitor Mode

        /// <summary>
        /// Monitor mode only reads the hardware. It takes the driver's range and attenuation,
        /// rebuilds the volts-per-division choices from fresh capabilities scaled by that
        /// attenuation, picks the largest step that fits the range, and stores the attenuation in
        /// both ProbeAttenuation and _currentProbeAttenuation. SelectedProbeAttenuation and
        /// VerticalRange are left as they are.
        /// </summary>
        public void UpdateVoltsPerDivisionForMonitorMode(IDriverOperations driverOperations)
        {
            IVerticalRange range;
            InputImpedance impedance;
            double bandwidth;
            double verticalOffset;
            ChannelCoupling coupling;
            double probeAttenuation;
            bool isChannelActive;

            driverOperations.QueryVertical(ConfigurationChannelNumber, out impedance, out bandwidth, out range, out verticalOffset, out coupling, out probeAttenuation, out isChannelActive);

            var verticalCapabilities = driverOperations.QueryVerticalCapabilities(ConfigurationChannelNumber);
            var supportedVoltsPerDiv = GetSupportedVoltsPerDiv(verticalCapabilities, probeAttenuation);

            var voltsPerDiv = ConvertRangeToVoltsPerDiv(range, supportedVoltsPerDiv);
            YUnitsPerDiv.UpdateSupportedEnumValuePairsAndValue(GetSupportedVoltsPerDivPairs(supportedVoltsPerDiv), voltsPerDiv);
            ProbeAttenuation.CurrentValue = _currentProbeAttenuation = probeAttenuation;
        }

        #endregion

        /// <summary>
        /// Picks the largest currently offered step that fits the current range, keeping the same
        /// list of choices.
        /// </summary>
        public void UpdateVoltsPerDivisionForZoomToFit()
        {
            var supportedVoltsPerDiv = YUnitsPerDiv.SupportedEnumValueInformationPairs.Select(kvp => kvp.Key);
            var voltsPerDiv = ConvertRangeToVoltsPerDiv(VerticalRange.CurrentValue, supportedVoltsPerDiv);

            YUnitsPerDiv.UpdateSupportedEnumValuePairsAndValue(GetSupportedVoltsPerDivPairs(supportedVoltsPerDiv), voltsPerDiv);
        }

        /// <summary>
        /// Fills Waveform from RawData according to the interpolation mode: None copies the visible
        /// slice, On runs the helper's strategy, and any other mode yields no samples.
        /// </summary>
        public void UpdateWaveform(InterpolationInformation interpolationInformation, InterpolationHelper interpolationHelper, int averagingCount)
        {
            var interpolationMode = interpolationInformation.Mode;
            double[] interpolatedData;

            if (interpolationMode == InterpolationMode.None)
            {
                var numberOfSamplesToInterpolate = interpolationInformation.NumberOfSamplesForInterpolation;
                // The copy length is clamped to the raw samples left after the start index, so
                // the copy stays within the data.
                numberOfSamplesToInterpolate = MathUtility.CoerceIntoRange(0, Math.Max(0, RawData.CurrentValue.SampleCount - interpolationInformation.VisibleGraphRangeStartIndex), numberOfSamplesToInterpolate);

                // With 1000 raw samples, a start index of 990 and 50 requested, the clamp gives 10
                // samples; a start index at or past the end gives an empty array.
                interpolatedData = new double[numberOfSamplesToInterpolate];
                Array.Copy(
                    RawData.CurrentValue.GetData(),
                    interpolationInformation.VisibleGraphRangeStartIndex,
                    interpolatedData, 0, numberOfSamplesToInterpolate);
            }
            else if (interpolationMode == InterpolationMode.On)
            {
                int firstDataIndex;
                interpolationHelper.InterpolationStrategy.Interpolate(RawData, interpolationInformation,
                    out interpolatedData, out firstDataIndex);
            }
            else
            {
                interpolatedData = new double[0];
            }

            // Computed before Waveform is overwritten, because it compares the new start with the
            // previous waveform's start time.
            var currentDataToAveragedDataSkew = CalculateCurrentDataToAveragedDataSkew(this.Waveform, interpolationInformation.RangeStartInSeconds);

            Waveform.UpdateWaveform(interpolationInformation.RangeStartInSeconds, RawData.CurrentValue.TimeOffset,
                interpolationInformation.SampleInterval, RawData.AcquisitionMode, interpolatedData);

            // Averaging runs only in Averaging mode with a count other than 1, shifted by the skew
            // computed above.
            AverageData(this.Waveform.AcquisitionMode, averagingCount, this.Waveform, currentDataToAveragedDataSkew);
        }
        
        protected override IEnumerable<string> GetSupportedSources() => DeviceCapabilities.Sources;

        /// <summary>
        /// A change in the discovered channels reapplies the pin-site preferences.
        /// </summary>
        protected override void OnDiscoveredChannelsChanged()
        {
            this.OnPinSiteAwarePreferencesChanged(this);
        }

        /// <summary>
        /// Writes the channel's vertical settings to the driver. Statistics reset when volts per
        /// division or offset changed in the driver, and a listed probe selection is copied into
        /// ProbeAttenuation. Ranges come from the capabilities for the chosen impedance and
        /// coupling, scaled by that attenuation, and volts per division and offset are rescaled
        /// from _currentProbeAttenuation to ProbeAttenuation before the range is chosen and the
        /// offset coerced.
        /// </summary>
        protected override void ConfigureChannel(IDriverOperations driverOperations, SourceSearchNotificationHandler handler, IUpdateInformation updateInformation, SessionType preferredSessionType)
        {
            //if a driver attribute we are using to determine whether we have to reset statistics is in the list of 
            //driver attributes that changed, reset statistics.
            if (AttributesCausingChannelStatisticsReset().Any(attribute => updateInformation.ChangedDriverAttributes.Contains(attribute)))
            {
                ResetChannelStatistics();
            }

            // A custom selection leaves ProbeAttenuation as entered; any listed option overwrites
            // it.
            if (SelectedProbeAttenuation.CurrentValue != CustomProbeAttenuationSentinelValue)
            {
                ProbeAttenuation.CurrentValue = SelectedProbeAttenuation.CurrentValue;
            }
            IVerticalCapabilities currentVerticalCapabilities = driverOperations.GetVerticalCapabilitiesForConfiguration(InputImpedance.CurrentValue, VerticalCoupling.CurrentValue);
            IList<IVerticalRange> availableRanges = GetRangesAdjustedForAttenuation(currentVerticalCapabilities.Ranges, ProbeAttenuation.CurrentValue);

            //When selecting a probe attenuation other than 1x, the vertical range read back from the driver will be 
            //probe attenuation times what they're actually expecting to see.  They may not be able to select a range that is available
            //with an attenuation of 1x if the attenuation they choose gives a new range that's bigger and if that's the case, we are
            //stuck in a loop of having to select a range we don't technically support, probably not the end of the world
            //but we can avoid the issue by read the volts per div range back from the driver and divide it by the new probe attenuation
            //and pass that to the driver instead during configuration.
            double voltsPerDiv = YUnitsPerDiv.CurrentValue / _currentProbeAttenuation;

            //once we've successfully translated back to the default probe attenuation, then we multiply the value back to what we are setting
            //so that the driver reports back to us what it is expecting
            voltsPerDiv *= ProbeAttenuation.CurrentValue;
            // Example: 0.5 V/div at an old 1x and a new 10x gives 5 V/div, and the first range
            // whose span divided by the division count is at least 5 is chosen. If none fits, the
            // last range is used.
            IVerticalRange range = ConvertVoltsPerDivToRange(_deviceCapabilities, voltsPerDiv, availableRanges);
            VerticalRange.UpdateSupportedEnumValuePairsAndValue(GetSupportedVerticalRangePairs(availableRanges), range);
           
            // The compound assignment also writes the 1x value back into VerticalOffset before
            // UpdateVerticalOffset sets the rescaled one. For example, 0.2 V moved from 1x to 10x
            // ends as 2 V, coerced into the new range's offset limits.
            double voltageOffset = VerticalOffset.CurrentValue /= _currentProbeAttenuation;

            //once we've successfully translated back to the default probe attenuation, then we multiply the value back to what we are setting
            //so that the driver reports back to us what it is expecting
            voltageOffset *= ProbeAttenuation.CurrentValue;

            UpdateVerticalOffset(voltageOffset, range);

            // Every value is read from the attributes after the updates above, so the driver gets
            // the chosen range and the coerced offset.
            driverOperations.ConfigureVertical(ConfigurationChannelNumber, InputImpedance.CurrentValue, Bandwidth.CurrentValue, VerticalRange.CurrentValue, VerticalOffset.CurrentValue, VerticalCoupling.CurrentValue, ProbeAttenuation.CurrentValue, Enabled.CurrentValue);
        }

        /// <summary>
        /// Attributes kept in sync across sessions, plus those of the measurement collection.
        /// </summary>
        protected override IEnumerable<IAttribute> CollectSynchronizedHardwareChannelAttributes()
        {
            List<IAttribute> attributes = new List<IAttribute>
            {
                Bandwidth, BandwidthIndicator, DisplayMode, InputImpedance, SelectedProbeAttenuation, ProbeAttenuation, VerticalCoupling, VerticalOffset, VerticalPosition, YUnitsPerDiv, VerticalRange, RawData, Waveform, ThumbnailWaveform, ZIndex
            };
            attributes.AddRange(_measurements.CollectSynchronizedMeasurementAttributes());
            return attributes;
        }

        /// <summary>
        /// Import and export use the same order. On import, probe attenuation is read before volts
        /// per division, so the choice list is rebuilt at the imported attenuation, with its
        /// largest step as a placeholder value, before YUnitsPerDiv is read. The range is then
        /// derived from the imported step.
        /// </summary>
        protected override void ExchangeHardwareChannelConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
            var scopeLexicon = (ConfigurationLexicon)lexicon;
            lexicon.ExchangeConfiguration(container, scopeLexicon.VerticalOffset, VerticalOffset, export);
            lexicon.ExchangeConfiguration(container, scopeLexicon.VerticalPosition, VerticalPosition, export);
            lexicon.ExchangeConfiguration(container, scopeLexicon.VerticalCoupling, VerticalCoupling, export);
            lexicon.ExchangeConfiguration(container, scopeLexicon.InputImpedance, InputImpedance, export);
            lexicon.ExchangeConfiguration(container, scopeLexicon.Bandwidth, Bandwidth, export);
            lexicon.ExchangeConfiguration(container, scopeLexicon.SelectedProbeAttenuation, SelectedProbeAttenuation, export);
            lexicon.ExchangeConfiguration(container, scopeLexicon.ProbeAttenuation, ProbeAttenuation, export);
            lexicon.ExchangeConfiguration(container, scopeLexicon.ChannelZIndex, ZIndex, export);
            IList<IVerticalRange> availableRanges = new List<IVerticalRange>();
            if (!export)
            {
                // The imported attenuation becomes the baseline for later rescaling, so the
                // imported volts per division is treated as already scaled by it.
                _currentProbeAttenuation = ProbeAttenuation.CurrentValue;
                availableRanges.AddRange(GetRangesAdjustedForAttenuation(_defaultSupportedRanges, ProbeAttenuation.CurrentValue));
                IList<double> supportedVoltsPerDiv = GetSupportedVoltsPerDiv(_deviceCapabilities, availableRanges, ProbeAttenuation.CurrentValue);
                YUnitsPerDiv.UpdateSupportedEnumValuePairsAndValue(GetSupportedVoltsPerDivPairs(supportedVoltsPerDiv), supportedVoltsPerDiv.Last());
            }
            lexicon.ExchangeConfiguration(container, scopeLexicon.VoltsPerDiv, YUnitsPerDiv, export);

            if (!export)
            {
                VerticalRange.UpdateSupportedEnumValuePairsAndValue(GetSupportedVerticalRangePairs(availableRanges), ConvertVoltsPerDivToRange(_deviceCapabilities, YUnitsPerDiv.CurrentValue, availableRanges));
            }

            lexicon.ExchangeConfiguration(container, scopeLexicon.Measurements, MeasurementCollection, export);
        }

        /// <summary>
        /// Accumulates data within the averaged waveform, including interpolated data if that is turned on.
        /// </summary>
        private static void AverageData(AcquisitionMode acquisitionMode, int averagingCount, IDoubleRelativeWaveformAttribute data, int currentDataToAveragedDataSkew)
        {
            // A count of 1 or a non-averaging mode leaves the data as written.
            if (acquisitionMode == AcquisitionMode.Averaging && averagingCount != 1)
            {
                data.Average(averagingCount, currentDataToAveragedDataSkew);
            }
        }

        /// <summary>
        /// An averaged waveform can suffer from not having the same number of samples as the current data set,
        /// especially as a user switches the stop button on and off during a waiting trigger.  If they only have
        /// 5 points averaged and they fetch 10 more points, the average will be too long, because the first 10 points
        /// will count for 1.5 samples, instead of just 1.  
        /// This method attempts to find that discrepancy so
        /// that we can adjust for divide by zero later when we average with averagingCount in mind, because when they
        /// fetch for the first time, we already are starting at a skew of 5.
        /// </summary>
        private static int CalculateCurrentDataToAveragedDataSkew(IDoubleRelativeWaveformAttribute averagedWaveform, double currentDataOffset)
        {
            // The skew is the new start minus the averaged start, in samples, rounded half away
            // from zero. For example, an averaged start of 0, a new start of 5 µs and an interval
            // of 1 µs give 5, and 2.5 samples give 3. With no average in place it is 0.
            if (averagedWaveform.IsAveraged)
            {
                var waveformToBeAveraged = averagedWaveform.CurrentValue;
                return (int)Math.Round(((currentDataOffset - waveformToBeAveraged.StartTime) / waveformToBeAveraged.SampleInterval), MidpointRounding.AwayFromZero);
            }

            return 0;
        }

        /// <summary>
        /// Each supported impedance must be one of the two mapped values, or the lookup throws
        /// KeyNotFoundException; a duplicate in the input makes Add throw ArgumentException.
        /// </summary>
        private static Dictionary<InputImpedance, string> GetSupportedInputImpedancePairs(IList<InputImpedance> supportedImpedances)
        {
            Dictionary<InputImpedance, string> impedancePairs = new Dictionary<InputImpedance, string>();
            var defaultImpedancePairs = new Dictionary<InputImpedance, string>
                {
                    {Scope.InputImpedance.Plus50Ohms, Res.Plus50Ohms},
                    {Scope.InputImpedance.Plus1MOhm, Res.Plus1MOhm}
                };

            foreach (var supportedImpedance in supportedImpedances)
                impedancePairs.Add(supportedImpedance, defaultImpedancePairs[supportedImpedance]);
            return impedancePairs;
        }

        /// <summary>
        /// Labels each bandwidth in hertz using the current UI culture; a duplicate value makes Add
        /// throw.
        /// </summary>
        private static Dictionary<double, string> GetSupportedBandwidthPairs(IList<double> supportedBandwidths)
        {
            var bandwidthFormatter = new DoubleValueFormatter(DoubleFormattingMode.RejectInlineEditing, unit: UnitsFactory.CreateMetricUnits(Units.Hertz));
            Dictionary<double, string> bandwidthPairs = new Dictionary<double, string>();
            foreach (var supportedBandwidth in supportedBandwidths)
                bandwidthPairs.Add(supportedBandwidth, bandwidthFormatter.FormatValueWithUnit(supportedBandwidth, new ValuePresenterArgs(null, CultureInfo.CurrentUICulture)));
            return bandwidthPairs;
        }

        /// <summary>
        /// Same pattern as impedance: only AC, DC and Ground have labels, and any other coupling
        /// throws on lookup.
        /// </summary>
        private static Dictionary<ChannelCoupling, string> GetSupportedVerticalCouplingPairs(IList<ChannelCoupling> supportedCouplings)
        {
            Dictionary<ChannelCoupling, string> couplingPairs = new Dictionary<ChannelCoupling, string>();
            var defaultCouplingPairs = new Dictionary<ChannelCoupling, string>
                {
                    { ChannelCoupling.AC, Res.AC },
                    { ChannelCoupling.DC, Res.DC },
                    { ChannelCoupling.Ground, Res.Ground }
                };
            foreach (var supportedCoupling in supportedCouplings)
                couplingPairs.Add(supportedCoupling, defaultCouplingPairs[supportedCoupling]);
            return couplingPairs;
        }

        /// <summary>
        /// Keeps scaled steps strictly above the device minimum times the attenuation and at most
        /// twice the last range's volts per division, and adds the step just below that window when
        /// there is one. Example at 10x with a minimum of 0.001: the lower bound is 0.01, the first
        /// step kept is 0.02, and 0.01 is added before it; if the last range allows 5 V/div, steps
        /// up to 10 are kept. An empty supportedRanges makes Last throw.
        /// </summary>
        private static IList<double> GetSupportedVoltsPerDiv(IDeviceCapabilities capabilities, IList<IVerticalRange> supportedRanges, double probeAttenuation)
        {
            double minVoltsPerDivMinVerticalRangeAdjusted = capabilities.DefaultVerticalCapabilities.MinimumVoltsPerDiv * probeAttenuation;
            double maxVoltsPerDivMaxVerticalRangeAdjusted = MaxVoltsPerDiv(supportedRanges.Last()) * 2.0;
            IList<double> supportedVoltsPerDiv = new List<double>();
            for (int i = 0; i < _possibleVoltsPerDivision.Count; i++)
            {
                double voltsPerDiv = _possibleVoltsPerDivision[i] * probeAttenuation;
                if (voltsPerDiv > minVoltsPerDivMinVerticalRangeAdjusted && voltsPerDiv <= maxVoltsPerDivMaxVerticalRangeAdjusted)
                {
                    // Runs once, for the first step inside the window, and only when an earlier
                    // step exists.
                    if (i > 0 && supportedVoltsPerDiv.Count == 0)
                    {
                        supportedVoltsPerDiv.Add(_possibleVoltsPerDivision[i - 1] * probeAttenuation);
                    }
                    supportedVoltsPerDiv.Add(voltsPerDiv);
                }
            }
            return supportedVoltsPerDiv;
        }

        /// <summary>
        /// Values that are zero or negative are left out of the choices.
        /// </summary>
        private static IDictionary<double, string> GetSupportedVoltsPerDivPairs(IEnumerable<double> supportedVoltsPerDiv)
        {
            var voltageFormatter = new DoubleValueFormatter(DoubleFormattingMode.RejectInlineEditing, unit: UnitsFactory.CreateMetricUnits(Units.Volts));
            Dictionary<double, string> voltsPerDivPairs = new Dictionary<double, string>();
            foreach (var voltsPerDiv in supportedVoltsPerDiv)
            {
                if (voltsPerDiv > 0.0)
                {
                    voltsPerDivPairs.Add(voltsPerDiv, voltageFormatter.FormatValueWithUnit(voltsPerDiv, new ValuePresenterArgs(null, CultureInfo.CurrentUICulture)));
                }
            }
            return voltsPerDivPairs;
        }

        /// <summary>
        /// Labels each range by its span in volts rather than by its limits, so ranges with equal
        /// spans get the same label.
        /// </summary>
        private static IDictionary<IVerticalRange, string> GetSupportedVerticalRangePairs(IList<IVerticalRange> supportedVerticalRanges)
        {
            var voltageFormatter = new DoubleValueFormatter(DoubleFormattingMode.RejectInlineEditing, unit: UnitsFactory.CreateMetricUnits(Units.Volts));
            Dictionary<IVerticalRange, string> verticalRangePairs = new Dictionary<IVerticalRange, string>();
            foreach (var supportedRange in supportedVerticalRanges)
            {
                verticalRangePairs.Add(supportedRange, voltageFormatter.FormatValueWithUnit(supportedRange.MaximumValue - supportedRange.MinimumValue, new ValuePresenterArgs(null, CultureInfo.CurrentUICulture)));
            }

            return verticalRangePairs;
        }

        /// <summary>
        /// Options are labeled with zero digits of precision, and the custom sentinel is added last
        /// with the Custom label.
        /// </summary>
        private static IDictionary<double, string> GetProbeAttenuationPairs(IList<double> probeAttenuationOptions)
        {
            DoubleValueFormatter attenuationFormatter = NumericValueFormatterFactory.CreateDigitsOfPrecisionDoubleValueFormatter(UnitsFactory.CreateMetricUnits(Units.NoUnits), 0);
            Dictionary<double, string> probePairs = new Dictionary<double, string>();
            foreach (double option in probeAttenuationOptions)
            {
                probePairs.Add(option, attenuationFormatter.FormatValueWithUnit(option, new ValuePresenterArgs(null, CultureInfo.CurrentUICulture)));
            }
            probePairs.Add(CustomProbeAttenuationSentinelValue, Res.Custom);
            return probePairs;
        }

        /// <summary>
        /// Returns the first range in list order whose maximum is at least 2.5, or else the last
        /// range; empty input makes Last throw.
        /// </summary>
        private static IVerticalRange GetDefaultRange(IList<IVerticalRange> supportedRanges)
        {            
            foreach (var range in supportedRanges)
            {
                if (range.MaximumValue >= 2.5)
                {
                    return range;
                }
            }
            return supportedRanges.Last();
        }

        /// <summary>
        /// A disabled channel reports 0. Example: a minimum of -1 V and a maximum of 3 V give 1 V.
        /// </summary>
        private double GetFiftyPercent()
        {
            double fiftyPercent = 0.0;
            if (!Enabled.CurrentValue)
            {
                return fiftyPercent;
            }
            double maximumVoltage, minimumVoltage;
            SfpAalMeasurements.ComputeMinMaxMeasurements(Waveform.CurrentValue.GetData(), out minimumVoltage, out maximumVoltage);
            fiftyPercent = (minimumVoltage + maximumVoltage) / 2.0;
            return fiftyPercent;
        }

        /// <summary>
        /// Volts per division a range can show: its span divided by the number of vertical
        /// divisions.
        /// </summary>
        private static double MaxVoltsPerDiv(IVerticalRange range)
        {
            return (range.MaximumValue - range.MinimumValue) / Constants.TimeDomainVerticalDivisions;
        }

        /// <summary>
        /// Returns the first range in list order that can show voltsPerDiv, so the order of the
        /// list decides which fitting range is chosen.
        /// </summary>
        private static IVerticalRange ConvertVoltsPerDivToRange(IDeviceCapabilities deviceCapabilities, double voltsPerDiv, IList<IVerticalRange> supportedRanges)
        {
            foreach (var range in supportedRanges)
            {
                if (voltsPerDiv <= MaxVoltsPerDiv(range))
                {
                    return range;
                }
            }

            // in case the volts per div is something arbitrary like the result when we're adjusting 
            // attributes for monitor mode
            return supportedRanges.Last();
        }

        /// <summary>
        /// Sorts the steps and returns the largest one not above the range's volts per division; if
        /// every step is larger, Last throws InvalidOperationException.
        /// </summary>
        private static double ConvertRangeToVoltsPerDiv(IVerticalRange range, IEnumerable<double> supportedVoltsPerDiv)
        {
            double maximumVoltsPerDiv = MaxVoltsPerDiv(range);
            return supportedVoltsPerDiv.OrderBy(value => value).Last(value => value <= maximumVoltsPerDiv);
        }

        /// <summary>
        /// Replaces each range with its attenuation-adjusted form and keeps the order.
        /// </summary>
        private static IList<IVerticalRange> GetRangesAdjustedForAttenuation(IEnumerable<IVerticalRange> rangesBeforeAdjustment, double probeAttenuation)
        {
            var rangesAfterAdjustment = new List<IVerticalRange>();
            foreach (var range in rangesBeforeAdjustment)
            {
                rangesAfterAdjustment.Add(range.AdjustedForAttenuation(probeAttenuation));
            }

            return rangesAfterAdjustment;
        }

        private void ResetVerticalPosition()
        {   
          VerticalPosition.CurrentValue = Constants.DefaultVerticalPosition;
        }

        /// <summary>
        /// Sets symmetric limits from the range and coerces the offset into them. The attribute
        /// becomes read-only when the range allows no offset and read-write otherwise.
        /// </summary>
        private void UpdateVerticalOffset(double verticalOffset, IVerticalRange verticalRange)
        {
            VerticalOffset.UpdateRange(-verticalRange.MaximumVerticalOffset, verticalRange.MaximumVerticalOffset, UnitsFactory.CreateMetricUnits(Units.Volts));
            VerticalOffset.CoerceAndUpdateValue(verticalOffset);
            if (VerticalOffset.Maximum == 0.0)
            {
                VerticalOffset.MarkReadOnly();
            }
            else
            {
                VerticalOffset.UpdateReadWriteAccess();
            }
        }

        private void UpdateAvailableSources(IEnumerable<string> availableSources)
        {
            // We cannot just assign Source.CurrentValue to the source because there may not be a 
            // channel available at the source.  If there is not a channel at the source when we transition
            // from an enabled state to a disabled state we need to invoke a rename to go back to channel 0.
            string intendedSource = !Enabled.CurrentValue && !availableSources.Contains(Source.CurrentValue)
                ? availableSources.First()
                : Source.CurrentValue;
            // The sorted set always includes the intended source, even when an enabled channel
            // keeps a source that is no longer available, and the dictionary maps each name to
            // itself. A disabled channel whose source is not listed, given an empty
            // availableSources, makes First throw.
            var sortedSourceSet = new SortedSet<string>() { intendedSource };
            sortedSourceSet.UnionWith(availableSources);
            Dictionary<string, string> availableSourcePairs = sortedSourceSet.ToDictionary(source => source, source => source);

            Source.UpdateSupportedEnumValuePairsAndValue(availableSourcePairs, intendedSource);
        }

        protected override bool PreventRenamesWhenPidsAreDifferent => true;

        protected override bool UpdateSourceDropDownOnForceRename => false;

        protected override bool AllowAutomaticSourceSwitchWhenSourceUnsupported => true;

        /// <summary>
        /// A driver-side change to either of these resets statistics in ConfigureChannel.
        /// </summary>
        private IEnumerable<IAttribute> AttributesCausingChannelStatisticsReset()
        {
            return new IAttribute[] { YUnitsPerDiv, VerticalOffset };
        }

        /// <summary>
        /// Scales the queried capability ranges by the attenuation, then builds the steps from them
        /// with the static overload.
        /// </summary>
        private IEnumerable<double> GetSupportedVoltsPerDiv(IVerticalCapabilities currentVerticalCapabilities, double probeAttenuation)
        {
            IList<IVerticalRange> currentSupportedRanges = GetRangesAdjustedForAttenuation(currentVerticalCapabilities.Ranges, probeAttenuation);
            return GetSupportedVoltsPerDiv(_deviceCapabilities, currentSupportedRanges, probeAttenuation);
        }
    }
}
