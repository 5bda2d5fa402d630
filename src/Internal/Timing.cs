/*
 * Keeps an oscilloscope's horizontal timing state (time per division, sample rate, record length,
 * graph center and span, reference clock source and trigger timing) as attributes, and turns user
 * choices into driver timing settings. Configure is the main path. It resolves the sampling and
 * acquisition modes, picks a sample rate and record length from whichever of sample rate, record
 * length and RBW the user set by hand, narrows the enabled time-per-division list to match, and
 * sends the result to the driver. Query and OnNewAcquisitionFetched read the driver's actual
 * values back through a BatchedAttributeSetter. The remaining methods expose attribute groups to
 * the persistence, averaging, statistics, layout and settings-panel code, and build the view
 * models. Capability-derived limits, the current driver acquisition mode and the sample-rate
 * maxima are shared fields that later calculations read, so UpdateSampleRateLimits and the
 * acquisition-mode coercion must run before any sample-rate coercion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Newtonsoft.Json.Linq;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Numerics;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.Controls.Shell;
using Log = NationalInstruments.Core.Log;
using Resources = NationalInstruments.InstrumentFramework.Scope.Resources;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Controls;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Scope.Triggers;
using NationalInstruments.Semiconductor.Specifications;
using NationalInstruments.Shell;
using NationalInstruments.InstrumentFramework.Scope.Triggers.Internal;
using static NationalInstruments.InstrumentFramework.Scope.ScopeResources;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// Exposes the timing attributes and related methods.
    /// </summary>
    sealed internal partial class Timing : IConfigurationExchange, IProvideAttributesCausingPersistenceClear, IProvideAttributesCausingAveragingReset
    {
        // The minimum possible divisions.
        public const double MinimumDivisions = 1;
        // The maximum possible divisions.
        const double MaximumDivisions = double.MaxValue;
        // The default divisions.
        const double DefaultDivisions = 10;

        // The number of significant digits to display for time per division values.
        const int TimePerDivSignificantDigits = 5;
        // The number of significant digits to display for sample rate values.
        const int SampleRateSignificantDigits = 5;

        // The default time per division in seconds.
        const TimePerDivision DefaultTimePerDiv = TimePerDivision.Plus20us;

        // The maximum time per division in seconds that is always possible to set.
        const TimePerDivision MaximumPossibleTimePerDiv = TimePerDivision.Plus5s;

        /// <summary>
        /// Divided by the maximum bandwidth and by the high-sample-rate divisor in
        /// GetMinimumTimePerDiv to give the smallest time per division offered; with 100 MHz
        /// bandwidth and a divisor of 1 the floor is 1.75 ns, so 2 ns is the smallest listed value.
        /// </summary>
        const double MinTimePerDivFactor = 0.175;

        /// <summary>
        /// Upper bound, in seconds, on the zoomed acquisition time that GetDesiredAcquisitionTime
        /// asks for; it never cuts the time below one full graph width.
        /// </summary>
        const double DesiredAcquisitionTimeMaxSeconds = 0.1;

        /// <summary>
        /// Factor by which GetDesiredAcquisitionTime makes the acquisition longer than the visible
        /// graph time, until the 0.1 s cap is reached.
        /// </summary>
        const double DesiredZoomFactor = 16;

        // Constant values used for setting the record length. Longer record lengths result in poor performance and are, therefore, not allowed.
        const long MaximumRecordLengthForAutomaticConfigurations = 100000;
        /// <summary>
        /// Record-length cap for manual settings when data is not shown live;
        /// MaximumCurrentManualRecordLength picks between this and the live cap below.
        /// </summary>
        const long MaximumRecordLengthForManualConfigurationsWithoutLiveData = 10000000;
        /// <summary>
        /// Record-length cap for manual settings while DataDisplay is Live, ten times smaller than
        /// the non-live cap.
        /// </summary>
        const long MaximumRecordLengthForManualConfigurationsWithLiveData = 1000000;
        // A record length of 0 leads to invalid values, so 1 is used.
        const long MinimumRecordLength = 1;

        // The minimum allowed timePerDiv value depends on the current sampleRate and the current timebase divisor, which is at least 2 for peakDetect scenarios.
        // A resolution of at least 100 samples per graph division is used for peak detect scenarios.
        const double MinimumPeakDetectTimebaseDivisor = 2.0;
        /// <summary>
        /// Together with MinimumPeakDetectTimebaseDivisor this sets MinimumTimePerDivForPeakDetect:
        /// 100 samples at half the maximum allowed rate must fit in one division.
        /// </summary>
        const int MinimumSamplesPerDivisionForPeakDetect = 100;

        /// <summary>
        /// Default channel list used whenever sample-rate limits are computed without a real
        /// channel selection (defaults, monitor mode, capability setup).
        /// </summary>
        const string Channel0Number = "0";

        // See comment on TimeOrigin enum.
        const TimeOrigin ScopeTimeOrigin = TimeOrigin.FirstSampleToTrigger;

        #region Private members

        /// <summary>
        /// Maps each time-per-division enum member to seconds; its values are the candidate list
        /// that GetSupportedTimePerDivDictionary filters, and its lookups give the default (20 µs)
        /// and the upper limit (5 s).
        /// </summary>
        private static readonly IReadOnlyDictionary<TimePerDivision, double> _timeForTimePerDivisionEnum = new Dictionary<TimePerDivision, double>()
        {
            { TimePerDivision.Plus10s, 10 },
            { TimePerDivision.Plus5s, 5 },
            { TimePerDivision.Plus2s, 2 },
            { TimePerDivision.Plus1s, 1 },
            { TimePerDivision.Plus500ms, 500e-3 },
            { TimePerDivision.Plus200ms, 200e-3 },
            { TimePerDivision.Plus100ms, 100e-3 },
            { TimePerDivision.Plus50ms, 50e-3 },
            { TimePerDivision.Plus20ms, 20e-3 },
            { TimePerDivision.Plus10ms, 10e-3 },
            { TimePerDivision.Plus5ms, 5e-3 },
            { TimePerDivision.Plus2ms, 2e-3 },
            { TimePerDivision.Plus1ms, 1e-3 },
            { TimePerDivision.Plus500us, 500e-6 },
            { TimePerDivision.Plus200us, 200e-6 },
            { TimePerDivision.Plus100us, 100e-6 },
            { TimePerDivision.Plus50us, 50e-6 },
            { TimePerDivision.Plus20us, 20e-6 },
            { TimePerDivision.Plus10us, 10e-6 },
            { TimePerDivision.Plus5us, 5e-6 },
            { TimePerDivision.Plus2us, 2e-6 },
            { TimePerDivision.Plus1us, 1e-6 },
            { TimePerDivision.Plus500ns, 500e-9 },
            { TimePerDivision.Plus200ns, 200e-9 },
            { TimePerDivision.Plus100ns, 100e-9 },
            { TimePerDivision.Plus50ns, 50e-9 },
            { TimePerDivision.Plus20ns, 20e-9 },
            { TimePerDivision.Plus10ns, 10e-9 },
            { TimePerDivision.Plus5ns, 5e-9 },
            { TimePerDivision.Plus2ns, 2e-9 },
            { TimePerDivision.Plus1ns, 1e-9 },
            { TimePerDivision.Plus500ps, 500e-12 },
            { TimePerDivision.Plus200ps, 200e-12 },
            { TimePerDivision.Plus100ps, 100e-12 },
            { TimePerDivision.Plus50ps, 50e-12 },
            { TimePerDivision.Plus20ps, 20e-12 },
            { TimePerDivision.Plus10ps, 10e-12 },
            { TimePerDivision.Plus5ps, 5e-12 },
            { TimePerDivision.Plus2ps, 2e-12 },
            { TimePerDivision.Plus1ps, 1e-12 }
        };

        /// <summary>
        /// Source selected on defaults and when the current source is no longer offered; it is also
        /// the single entry GetExternalReferenceClockSourcePairs returns when the device lists no
        /// inputs.
        /// </summary>
        private static readonly string _defaultExternalReferenceClockSource = Resources.Strings.NoSource;

        /// <summary>
        /// Shared acquisition state: its sampling mode, acquisition mode, RIS averages and coerced
        /// modes are read and written here as well as by their owner.
        /// </summary>
        private readonly AcquisitionSettings _acquisitionSettings;
        private readonly TriggerSettings _triggerSettings;

        /// <summary>
        /// Filled lazily on the first CollectAttributesCausingPersistenceClear call and then
        /// returned unchanged.
        /// </summary>
        private readonly IList<IAttribute> _attributesCausingPersistenceClear = new List<IAttribute>();
        /// <summary>
        /// Filled lazily on the first CollectAttributesCausingAveragingReset call and then returned
        /// unchanged.
        /// </summary>
        private readonly IList<IAttribute> _attributesCausingAveragingReset = new List<IAttribute>();
        /// <summary>
        /// A change to any of these in Configure clears ForceConstantSampleRateAndRecordLength so
        /// that timing is recomputed.
        /// </summary>
        private readonly IEnumerable<IAttribute> _attributesCausingAcquisitionSettingsChange;

        /// <summary>
        /// Acquisition mode actually sent to the driver, which may be Sample when PeakDetect was
        /// asked for; GetCoercedSampleRate reads it, so Configure sets it before calling any of the
        /// Configure* helpers.
        /// </summary>
        private AcquisitionMode _driverAcquisitionMode;

        /// <summary>
        /// Set by CreateCapabilitiesDependentAttributes; most rate, time-per-division and
        /// clock-source calculations read it, so it must be set before they run.
        /// </summary>
        private ITimingCapabilities _timingCapabilities;

        private string _modelName;
        /// <summary>
        /// Maximum possible bandwidth from the device's default vertical capabilities; it sets the
        /// smallest offered time per division.
        /// </summary>
        private double _maxBandwidth;

        /// <summary>
        /// True while the monitor-mode record-length warning may still be shown;
        /// ShouldAddRecordLengthWarning clears and re-arms it.
        /// </summary>
        private bool _showRecordLengthWarningForMonitorMode = true;
        /// <summary>
        /// Unbounded range (0 to +∞) used whenever no RBW is set manually.
        /// </summary>
        private static readonly IRange _defaultRBWRange = CreateRBWRange(0.0, double.PositiveInfinity);
        #endregion

        public IManualTimingSettings ManualTimingSettings { get; } = new ManualTimingSettings();

        /// <summary>
        /// Allowed RBW range for the current manual settings; Configure replaces it on every
        /// recompute that is not frozen.
        /// </summary>
        public IRange RBWRange { get; private set; } = _defaultRBWRange;

        /// <summary>
        /// Attribute creation order matters: CreateCapabilitiesDependentAttributes reads
        /// MainGraphHorizontalDivisions to build the time-per-division list, and the
        /// acquisition-change array below captures TimePerDiv and SampleRate, which exist only
        /// after that call.
        /// </summary>
        public Timing(IDeviceCapabilities deviceCapabilities, AcquisitionSettings acquisitionSettings, TriggerSettings triggerSettings)
        {
            _acquisitionSettings = acquisitionSettings;
            _triggerSettings = triggerSettings;

            // Selects live or on-demand display; its value also picks between the two manual
            // record-length caps.
            DataDisplay = AttributeFactory.CreateEnumAttribute(
                AttributeAccessBehavior.InactiveSessionReadOnly,
                UpdateBehavior.RequiresUpdateAndPropertyChanged,
                new HelpSource("Scope.Timing.DataDisplay"),
                CreateDataDisplayModeEnumValueDictionary(),
                DataDisplayMode.Live);

            // Number of horizontal graph divisions; read-only and refreshed from hardware, with 10
            // as the default.
            MainGraphHorizontalDivisions = AttributeFactory.CreateDoubleAttribute(
                AttributeAccessBehavior.AlwaysReadOnly,
                UpdateBehavior.RequiresUpdateFromHardware,
                new HelpSource("Scope.Timing.MainGraphHorizontalDivisions"),
                UnitsFactory.CreateMetricUnits(Units.Time),
                MinimumDivisions,
                MaximumDivisions,
                DefaultDivisions);

            // Center of the visible time window relative to the trigger; coercible, and its range
            // is later set to ±half the fetched acquisition time.
            MainGraphCenterTime = AttributeFactory.CreateDoubleCoercibleAttribute(
                AttributeAccessBehavior.AlwaysReadWrite,
                UpdateBehavior.RequiresUpdateAndPropertyChanged,
                new HelpSource("Scope.Timing.MainGraphCenterTime"),
                UnitsFactory.CreateMetricUnits(Units.TimeOffset),
                double.NegativeInfinity,
                double.PositiveInfinity,
                0);

            // Visible graph width in seconds; UpdateMainGraphTimeSpan keeps it equal to divisions
            // times time per division.
            MainGraphTimeSpan = AttributeFactory.CreateDoubleAttribute(
                AttributeAccessBehavior.AlwaysReadWrite,
                UpdateBehavior.RequiresUpdateAndPropertyChanged,
                new HelpSource("Scope.Timing.MainGraphTimeSpan"),
                UnitsFactory.CreateMetricUnits(Units.TimeOffset),
                double.NegativeInfinity,
                double.PositiveInfinity,
                0);

            RecordLength = CreateRecordLengthAttribute();

            // Duration of the last fetched record (record length / sample rate); it bounds the
            // center time and is passed to TriggerTiming.
            FetchedAcquisitionTime = AttributeFactory.CreateDoubleAttribute(
                AttributeAccessBehavior.AlwaysReadOnly,
                UpdateBehavior.RequiresUpdateAndPropertyChanged,
                new HelpSource("Scope.Timing.FetchedAcquisitionTime"),
                UnitsFactory.CreateMetricUnits(Units.TimeOffset),
                0,
                double.PositiveInfinity,
                0);

            PixelsPerDivision = AttributeFactory.CreateIntegerAttribute(
                AttributeAccessBehavior.AlwaysReadOnly,
                UpdateBehavior.RequiresUpdateFromHardware,
                new HelpSource("Scope.Timing.PixelsPerDivision"),
                UnitsFactory.CreateMetricUnits(Units.None),
                1,
                long.MaxValue,
                1);

            ThumbnailWidthInPixels = AttributeFactory.CreateIntegerAttribute(
                AttributeAccessBehavior.AlwaysReadOnly,
                UpdateBehavior.RequiresUpdateAndPropertyChanged,
                new HelpSource("Scope.Timing.ThumbnailWidthInPixels"),
                UnitsFactory.CreateIntegerUnits(Units.PixelCount),
                1,
                long.MaxValue,
                1);

            // Creates SampleRate, TimePerDiv and ExternalReferenceClockSource, which are still
            // null at this point, and sets the capability fields.
            CreateCapabilitiesDependentAttributes(deviceCapabilities);

            _attributesCausingAcquisitionSettingsChange = new IAttribute[]
            {
                TimePerDiv,
                MainGraphHorizontalDivisions,
                ManualTimingSettings.ManualOverride,
                SampleRate,
                RecordLength,
                _acquisitionSettings.AcquisitionMode,
                _acquisitionSettings.SamplingMode,
                _acquisitionSettings.RISAverages
            };

            // Trigger timing starts with the largest always-settable time per division (5 s) and
            // the default 10 divisions.
            TriggerTiming = new TriggerTiming(_timeForTimePerDivisionEnum[MaximumPossibleTimePerDiv], DefaultDivisions);
        }

        public IDoubleAttribute MainGraphHorizontalDivisions { get; }

        // AttributeAccessBehavior.InactiveSessionReadOnly, UpdateBehavior.RequiresUpdateFromHardware
        public IEnumAttribute<double> TimePerDiv { get; private set; }

        // AttributeAccessBehavior.MonitorModeReadOnly, UpdateBehavior.RequiresUpdateFromHardware
        public IEnumAttribute<string> ExternalReferenceClockSource { get; set; }

        // AttributeAccessBehavior.InactiveSessionReadOnly, UpdateBehavior.RequiresUpdateFromHardware
        public IDoubleAttribute SampleRate { get; private set; }

        // AttributeAccessBehavior.MonitorModeReadOnly, UpdateBehavior.RequiresUpdateFromHardware
        public IIntegerAttribute RecordLength { get; }

        public IEnumAttribute<DataDisplayMode> DataDisplay { get; }
        public IDoubleAttribute MainGraphCenterTime { get; }
        public IDoubleAttribute MainGraphTimeSpan { get; }
        public IDoubleAttribute FetchedAcquisitionTime { get; }

        /// <summary>
        /// A new snapshot is built on each read, so later attribute changes do not alter an
        /// instance already handed out.
        /// </summary>
        public TimingInformation TimingInformation => new TimingInformation(
            TriggerTiming.TriggerTime.CurrentValue,
            MainGraphCenterTime.CurrentValue,
            TimePerDiv.CurrentValue,
            FetchedAcquisitionTime.CurrentValue,
            ScopeTimeOrigin);

        public IIntegerAttribute PixelsPerDivision { get; }
        public IIntegerAttribute ThumbnailWidthInPixels { get; }

        public TriggerTiming TriggerTiming { get; }

        #region Public Properties

        /// <summary>
        /// Window centered on MainGraphCenterTime with MainGraphTimeSpan width; for example center
        /// 1 ms and span 200 µs give 0.9 ms to 1.1 ms.
        /// </summary>
        public IRange MainGraphTimeRange
        {
            get
            {
                double minimum = MainGraphCenterTime.CurrentValue - (MainGraphTimeSpan.CurrentValue / 2);
                double maximum = MainGraphCenterTime.CurrentValue + (MainGraphTimeSpan.CurrentValue / 2);

                return RangeFactory.CreateDoubleRange(minimum, maximum, UnitsFactory.CreateMetricUnits(Units.TimeOffset), null);
            }
        }

        /// <summary>
        /// Fastest real-time rate for the current channel selection; set by UpdateSampleRateLimits
        /// and used to decide whether the driver can run in Realtime mode.
        /// </summary>
        public double MaximumRealtimeSampleRate { get; private set; }
        /// <summary>
        /// Fastest rate for the current sampling mode (equal to the real-time maximum in Realtime
        /// mode); every sample-rate coercion clamps to it.
        /// </summary>
        public double MaximumAllowedSampleRate { get; private set; }

        public bool IsAcquisitionMultiRecord { get; private set; }
        /// <summary>
        /// When true, Configure keeps the present sample rate and record length and sends nothing
        /// to the driver; it is reset on defaults, on auto setup, and when any acquisition-relevant
        /// attribute or the RBW changes.
        /// </summary>
        public bool ForceConstantSampleRateAndRecordLength { private get; set; }

        #endregion

        #region Private Properties

        // maximum real-time sample rate * smallest maximum timebase divisor / largest maximum timebase divisor
        private double MinimumAllowedSampleRate => ((double)_timingCapabilities.MaximumRealTimeSampleRate * _timingCapabilities.MinimumTimebaseDivisor) / _timingCapabilities.MaximumTimebaseDivisor;

        /// <summary>
        /// Half of the maximum allowed rate, truncated to whole hertz; peak detect needs a timebase
        /// divisor of at least 2.
        /// </summary>
        private ulong MaximumSampleRateDuringPeakDetect => (ulong)(MaximumAllowedSampleRate / MinimumPeakDetectTimebaseDivisor);
        /// <summary>
        /// Live display allows 1,000,000 samples and on-demand display 10,000,000.
        /// </summary>
        private long MaximumCurrentManualRecordLength => DataDisplay.CurrentValue == DataDisplayMode.Live ? MaximumRecordLengthForManualConfigurationsWithLiveData : MaximumRecordLengthForManualConfigurationsWithoutLiveData;
        /// <summary>
        /// Smallest time per division at which PeakDetect is kept: 100 samples at the peak-detect
        /// maximum rate, rounded up to an offered value. For example, with a 1 GS/s maximum the
        /// peak-detect rate is 500 MS/s, 100 / 500e6 = 200 ns, and 200 ns is offered.
        /// </summary>
        private double MinimumTimePerDivForPeakDetect
        {
            get
            {
                double minSecondsPerPoint = ((double)MinimumSamplesPerDivisionForPeakDetect) / MaximumSampleRateDuringPeakDetect;
                return GetCoercedUpTimePerDiv(minSecondsPerPoint);
            }
        }
        #endregion

        /// <summary>
        /// Reads the driver's actual timing back into attributes. Most updates are queued on
        /// attributeSetter rather than applied at once, while sampleRate and recordLength are
        /// returned directly for the caller.
        /// </summary>
        public void Query(
            IDriverOperations driverOperations,
            BatchedAttributeSetter attributeSetter,
            InstrumentMemento memento,
            IInstrumentNotificationCollection notificationCollection,
            out double sampleRate,
            out long recordLength)
        {
            driverOperations.QueryTiming(out double desiredPreTriggerSeconds, out double actualSampleRate, out int numPostTriggerSamples, out int actualRecordLength, out AcquisitionMode acquisitionMode, out SamplingMode samplingMode);

            if (_acquisitionSettings.SupportsRIS)
            {
                // RIS averages are queried only when the acquisition settings support RIS.
                driverOperations.QueryRIS(out long risAverages);
                attributeSetter.AddSetter(risAverages, _acquisitionSettings.RISAverages, performChangeCheck: true);
            }

            // Coerced modes take the driver's actual values; a change check avoids needless
            // notifications.
            attributeSetter.AddSetter(samplingMode, _acquisitionSettings.CoercedSamplingMode, performChangeCheck: true);
            attributeSetter.AddSetter(acquisitionMode, _acquisitionSettings.CoercedAcquisitionMode, performChangeCheck: true);

            // In monitor mode the desired sampling mode also follows the driver, and the limits
            // are recomputed for channel 0 alone because no user channel selection applies.
            if (memento.MonitorMode.CurrentValue.IsMonitorMode(memento.DebugStatus.CurrentValue))
            {
                attributeSetter.AddSetter(samplingMode, _acquisitionSettings.SamplingMode);
                var supportedChannelArrays = new List<string[]>() { new string[] { Channel0Number } };
                UpdateSampleRateLimits(samplingMode, supportedChannelArrays);
            }

            sampleRate = actualSampleRate;
            // The lambda reads SampleRate.Minimum and MaximumAllowedSampleRate when the action
            // runs, so it uses the limits just set above.
            attributeSetter.AddAction(() => SampleRate.UpdateRangeAndValue(actualSampleRate, SampleRate.Minimum, MaximumAllowedSampleRate, SampleRate.Units));
            SetSampleRateInterval(attributeSetter, SampleRate.CurrentValue);

            bool sessionIsMonitorMode = memento.MonitorMode.CurrentValue.IsMonitorMode(memento.DebugStatus.CurrentValue);
            recordLength = actualRecordLength;
            // The monitor-mode flag is captured now, and the warning is raised at most once until
            // the record length drops back to the cached-sample limit or the session leaves
            // monitor mode.
            attributeSetter.AddAction(() =>
            {
                RecordLength.CurrentValue = actualRecordLength;
                if (ShouldAddRecordLengthWarning(sessionIsMonitorMode, RecordLength.CurrentValue))
                {
                    _showRecordLengthWarningForMonitorMode = false;
                    INotification recordLengthWarning = NotificationFactory.AnnounceFromWarning(
                        Resources.Strings.RecordLengthWarningTitle,
                        string.Format(Resources.Strings.RecordLengthWarningMessageFormat, TimingUtility.MaximumCachedSamplesForMonitorMode),
                        notificationCollection,
                        NotificationIdentifier.RecordLengthOutOfRange);
                    notificationCollection.Add(recordLengthWarning);
                }
            });
            // Runs after the queued value assignment above, so the interval reflects the new
            // record length.
            attributeSetter.AddAction(() => RecordLength.UpdateIntervalBasedOnCurrentValue());

            // The source list is refreshed before the query, so an expanded-channel session marks
            // the source unavailable and skips the query.
            CreateOrUpdateExternalReferenceClockSource(memento.IsChannelExpanded);
            QueryExternalReferenceClockSource(driverOperations, attributeSetter);
            IsAcquisitionMultiRecord = driverOperations.QueryIsAcquisitionMultiRecord();

            // Queued so the span is recomputed from whatever time per division the batch ends
            // with.
            attributeSetter.AddAction(UpdateMainGraphTimeSpan);

            // Trigger timing reads its part, bounded by the previous fetched acquisition time.
            TriggerTiming.Query(driverOperations, attributeSetter, FetchedAcquisitionTime.CurrentValue);
        }

        // Configure attributes and related methods
        public void Configure(
            IDriverOperations driverOperations,
            BatchedAttributeSetter attributeSetter,
            IFrequencyDomainGraphSettings frequencyDomainGraphSettings,
            IEnumerable<string[]> enabledChannelNumbers,
            IEnumerable<IAttribute> changedDriverAttributes,
            bool channelExpanded,
            bool useDefaultValues,
            bool handleAutoSetup,
            out bool sampleRateChanged)
        {
            // Defaults always configure as if only channel 0 were enabled.
            if (useDefaultValues)
            {
                enabledChannelNumbers = new List<string[]> { new string[] { Channel0Number } };
            }

            // Acquisition settings are configured first because the sampling and acquisition modes
            // read below come from them.
            _acquisitionSettings.Configure(useDefaultValues, handleAutoSetup);

            // Defaults and auto setup both recentre the graph, clear the constant-rate flag and
            // drop all manual modes; defaults also reset time per division, display mode and clock
            // source, while auto setup derives time per division from the driver.
            if (useDefaultValues)
            {
                TimePerDiv.CurrentValue = _timeForTimePerDivisionEnum[DefaultTimePerDiv];
                MainGraphCenterTime.CurrentValue = 0;
                DataDisplay.CurrentValue = DataDisplayMode.Live;
                ForceConstantSampleRateAndRecordLength = false;
                ManualTimingSettings.ResetAllManualModes();
                if (ExternalReferenceClockSource.Available)
                {
                    ExternalReferenceClockSource.CurrentValue = _defaultExternalReferenceClockSource;
                }
            }
            else if (handleAutoSetup)
            {
                HandleAutoSetup(driverOperations, attributeSetter);
                MainGraphCenterTime.CurrentValue = 0;
                ForceConstantSampleRateAndRecordLength = false;
                ManualTimingSettings.ResetAllManualModes();
            }

            // Receives the changed attributes and runs before the manual flags are read below.
            ManualTimingSettings.Configure(changedDriverAttributes);

            var samplingModeToConfigure = CoerceSamplingMode(_triggerSettings, channelExpanded, _acquisitionSettings.SamplingMode.CurrentValue);

            // Must precede CoerceAcquisitionMode and the Configure* helpers, because
            // MinimumTimePerDivForPeakDetect and GetCoercedSampleRate read the maxima set here.
            UpdateSampleRateLimits(samplingModeToConfigure, enabledChannelNumbers);

            // Stored in the field so GetCoercedSampleRate lowers the rate ceiling when PeakDetect
            // is really in effect.
            _driverAcquisitionMode = CoerceAcquisitionMode(_acquisitionSettings.AcquisitionMode.CurrentValue, TimePerDiv.CurrentValue, MinimumTimePerDivForPeakDetect);

            var rbwIsChanged = changedDriverAttributes.Contains(frequencyDomainGraphSettings.RBW);
            // A frozen configuration thaws when the RBW or any attribute in
            // _attributesCausingAcquisitionSettingsChange changed in this batch.
            if (ForceConstantSampleRateAndRecordLength && (rbwIsChanged || changedDriverAttributes.Intersect(_attributesCausingAcquisitionSettingsChange).Any()))
            {
                ForceConstantSampleRateAndRecordLength = false;
            }

            var desiredAcquisitionTime = GetDesiredAcquisitionTime();
            double desiredActualTimeRBW = 0.0;
            IRange newRBWRange = _defaultRBWRange;
            if (!ForceConstantSampleRateAndRecordLength)
            {
                var manualOverride = ManualTimingSettings.ManualOverride.CurrentValue;
                var manualSampleRate = ManualTimingSettings.UseManualSampleRate.CurrentValue;
                var manualRecordLength = ManualTimingSettings.UseManualRecordLength.CurrentValue;
                var manualRBW = ManualTimingSettings.UseManualRBW.CurrentValue;

                // Because && binds tighter than ||, this logs when, without manual override, two
                // or more of sample rate, record length and RBW are manual, or when manual
                // override is combined with manual RBW; the code below still proceeds.
                if (!manualOverride &&
                    ((manualSampleRate && manualRecordLength) ||
                     (manualRecordLength && manualRBW) ||
                     (manualRBW && manualSampleRate)) ||
                    (manualOverride && manualRBW))
                {
                    Log.ReportErrorInternal(0u, $"Disallowed state: manualOverride={manualOverride}, manualSampleRate={manualSampleRate}, manualRecordLength={manualRecordLength}, manualRBW={manualRBW}");
                }

                double desiredActualSampleRateHz;
                long desiredActualRecordLength;

                // Branch order decides precedence: the sample-rate-and-record-length pair is
                // checked first (it also covers all three manual, where the RBW only gets a
                // range), and the last else is reached only when RBW alone is manual.
                if (!manualSampleRate && !manualRecordLength && !manualRBW)
                {
                    // Zero attribute
                    ConfigureAutomaticTimingSettings(samplingModeToConfigure, desiredAcquisitionTime, channelExpanded, out desiredActualSampleRateHz, out desiredActualRecordLength);
                }
                else if (manualSampleRate && manualRecordLength)
                {
                    // Two attributes
                    ConfigureManualSampleRateAndRecordLengthTimingSettings(samplingModeToConfigure, channelExpanded, out desiredActualSampleRateHz, out desiredActualRecordLength);
                    // and RBW
                    if (manualRBW)
                    {
                        // The lower RBW bound is the sample rate divided by the larger of the
                        // record-length cap and the chosen record length; at 1 MS/s with a live
                        // cap of 1,000,000 this gives 1 Hz up to 1 MHz.
                        newRBWRange = CreateRBWRange(desiredActualSampleRateHz / Math.Max(MaximumCurrentManualRecordLength, desiredActualRecordLength), desiredActualSampleRateHz);
                    }
                }
                else if (manualSampleRate && manualRBW)
                {
                    // Two attributes
                    ConfigureManualSampleRateAndRbwTimingSettings(samplingModeToConfigure, frequencyDomainGraphSettings, channelExpanded, out desiredActualSampleRateHz, out desiredActualRecordLength, out newRBWRange);
                }
                else if (manualRecordLength && manualRBW)
                {
                    // Two attributes
                    ConfigureManualRecordLengthAndRbwTimingSettings(samplingModeToConfigure, frequencyDomainGraphSettings, channelExpanded, out desiredActualSampleRateHz, out desiredActualRecordLength, out newRBWRange);
                }
                // One attribute
                else if (manualSampleRate)
                {
                    ConfigureManualSampleRateTimingSettings(samplingModeToConfigure, desiredAcquisitionTime, channelExpanded, out desiredActualSampleRateHz, out desiredActualRecordLength);
                }
                else if (manualRecordLength)
                {
                    ConfigureManualRecordLengthTimingSettings(samplingModeToConfigure, desiredAcquisitionTime, channelExpanded, out desiredActualSampleRateHz, out desiredActualRecordLength);
                }
                else
                {
                    ConfigureManualRBWTimingSettings(samplingModeToConfigure, frequencyDomainGraphSettings.RBW.CurrentValue, channelExpanded, out desiredActualSampleRateHz, out desiredActualRecordLength, out newRBWRange);
                }

                RBWRange = newRBWRange;

                // The helpers can produce 0 (for instance from a zero-clamped ceiling), which is
                // logged and raised to 1.
                if (desiredActualRecordLength < MinimumRecordLength)
                {
                    Log.ReportErrorInternal(0u, $"Should not have a record length less than MinimumRecordLength ({MinimumRecordLength}).");
                    desiredActualRecordLength = MinimumRecordLength;
                }

                // Recompute some stuff based on the actual values
                UpdateMainGraphTimeSpan();
                // Exact floating-point comparison against the attribute's value before the driver
                // is configured.
                sampleRateChanged = !(desiredActualSampleRateHz == SampleRate.CurrentValue);

                // Rates the real-time path can reach are always sent as Realtime, even if RIS or
                // interleaving was requested.
                if (desiredActualSampleRateHz <= MaximumRealtimeSampleRate)
                {
                    samplingModeToConfigure = SamplingMode.Realtime;
                }

                driverOperations.ConfigureTiming(
                    desiredActualSampleRateHz,
                    (int)desiredActualRecordLength,
                    _driverAcquisitionMode,
                    samplingModeToConfigure);

                if (_acquisitionSettings.SupportsRIS)
                {
                    driverOperations.ConfigureRIS(_acquisitionSettings.RISAverages.CurrentValue);
                }

                // Record duration in seconds, handed to TriggerTiming; for example 10,000 samples
                // at 1 MS/s give 10 ms.
                desiredActualTimeRBW = desiredActualRecordLength / desiredActualSampleRateHz;
            }
            else
            {
                // Frozen case: duration comes from the existing attribute values and the sample
                // rate is reported unchanged.
                desiredActualTimeRBW = RecordLength.CurrentValue / SampleRate.CurrentValue;
                sampleRateChanged = false;
            }

            // The reference clock is sent only when available, not in an expanded-channel session
            // and not during auto setup.
            if (ExternalReferenceClockSource.Available && !channelExpanded && !handleAutoSetup)
            {
                driverOperations.ConfigureReferenceClockSource(ExternalReferenceClockSource.CurrentValue);
            }

            TriggerTiming.Configure(driverOperations, changedDriverAttributes, useDefaultValues, handleAutoSetup, MainGraphCenterTime, TimePerDiv.CurrentValue, FetchedAcquisitionTime.CurrentValue, desiredActualTimeRBW);

            // Sample rate and record length are editable only while their manual flag is set;
            // otherwise they only show the computed values.
            if (ManualTimingSettings.UseManualSampleRate.CurrentValue)
            {
                SampleRate.UpdateReadWriteAccess();
            }
            else
            {
                SampleRate.MarkReadOnly();
            }

            if (ManualTimingSettings.UseManualRecordLength.CurrentValue)
            {
                RecordLength.UpdateReadWriteAccess();
            }
            else
            {
                RecordLength.MarkReadOnly();
            }
        }

        /// <summary>
        /// Passes immediate changes to trigger timing with the current center time and fetched
        /// acquisition time.
        /// </summary>
        public void UpdateImmediate(IEnumerable<IAttribute> changedDriverAttributes)
        {
            TriggerTiming.UpdateImmediate(MainGraphCenterTime, FetchedAcquisitionTime.CurrentValue, changedDriverAttributes);
        }

        /// <summary>
        /// One method handles both directions; the lexicon cast fails if a different lexicon type
        /// is passed.
        /// </summary>
        public void ExchangeConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
            ConfigurationLexicon scopelexicon = (ConfigurationLexicon)lexicon;

            lexicon.ExchangeConfiguration(container, scopelexicon.TimePerDiv, TimePerDiv, export);
            lexicon.ExchangeConfiguration(container, scopelexicon.DataDisplayMode, DataDisplay, export);
            lexicon.ExchangeConfiguration(container, scopelexicon.ManualSampleRate, SampleRate, export);
            lexicon.ExchangeConfiguration(container, scopelexicon.ManualRecordLength, RecordLength, export);
            lexicon.ExchangeConfiguration(container, scopelexicon.FetchedAcquisitionTime, FetchedAcquisitionTime, export);
            lexicon.ExchangeConfiguration(container, scopelexicon.MainGraphCenterTime, MainGraphCenterTime, export);
            lexicon.ExchangeConfiguration(container, scopelexicon.TriggerTiming, TriggerTiming, export);
            lexicon.ExchangeConfiguration(container, scopelexicon.ManualTimingSettings, ManualTimingSettings, export);

            // On import, ranges are fixed after FetchedAcquisitionTime, center time and trigger
            // timing are read, so the imported center is clamped to the imported record.
            if (!export)
            {
                UpdateRangesForImport(FetchedAcquisitionTime.CurrentValue);
            }

            // Exchanged last, after the range update.
            lexicon.ExchangeConfiguration(container, scopelexicon.ExternalReferenceClockSource, ExternalReferenceClockSource, export);
        }

        public IEnumerable<IAttribute> CollectAttributesCausingWaveformAndMeasurementsUpdate()
        {
            return new List<IAttribute>
            {
                MainGraphCenterTime,
                MainGraphTimeSpan,
                MainGraphHorizontalDivisions,
                FetchedAcquisitionTime,
                PixelsPerDivision,
                TimePerDiv,
                ExternalReferenceClockSource
            }.Concat(TriggerTiming.CollectAttributesCausingWaveformAndMeasurementsUpdate());
        }

        /// <summary>
        /// Own timing attributes followed by those of the manual settings and the trigger timing.
        /// </summary>
        public IEnumerable<IAttribute> CollectSynchronizedTimingAttributes()
        {
            var attributes = new List<IAttribute>
            {
                MainGraphHorizontalDivisions,
                TimePerDiv,
                SampleRate,
                RecordLength,
                PixelsPerDivision,
                ThumbnailWidthInPixels,
                MainGraphCenterTime,
                MainGraphTimeSpan,
                DataDisplay,
                FetchedAcquisitionTime,
                ExternalReferenceClockSource
            };
            attributes.AddRange(ManualTimingSettings.CollectSynchronizedTimingAttributes());
            attributes.AddRange(TriggerTiming.CollectSynchronizedTriggerTimingAttributes());

            return attributes;
        }

        /// <summary>
        /// Entries are added in display order; the clock source appears only when available, and
        /// the averaging number only when the sampling mode is RIS.
        /// </summary>
        public IEnumerable<IAttributeDisplayInformation> CollectAttributesForTestStandExport()
        {
            var items = new List<IAttributeDisplayInformation>()
            {
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(TriggerTiming.DelayMode.CurrentValueAsString, Resources.Strings.DelayMode),
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(TriggerTiming.ActiveHorizontalPosition.FormattedValueWithUnits, Resources.Strings.HorizontalPosition),
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(TriggerTiming.ActualReferencePosition.FormattedValueWithUnits, Resources.Strings.ReferencePosition)
            };

            if (ExternalReferenceClockSource.Available)
            {
                items.Add(AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(ExternalReferenceClockSource.CurrentValueAsString, Resources.Strings.ExternalReferenceClock));
            }

            items.Add(AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(_acquisitionSettings.SamplingMode.CurrentValueAsString, Resources.Strings.SamplingMethod));

            if (_acquisitionSettings.SamplingMode.CurrentValue == SamplingMode.RandomInterleavedSampling)
            {
                items.Add(AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(_acquisitionSettings.RISAverages.FormattedValueWithUnits, Resources.Strings.AveragingNumber));
            }

            items.AddRange(new[]
            {
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(ManualTimingSettings.UseManualSampleRate.CurrentValueAsString, Resources.Strings.SampleRateModeFullName),
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(SampleRate.FormattedValueWithUnits, Resources.Strings.SampleRate),
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(ManualTimingSettings.UseManualRecordLength.CurrentValueAsString, Resources.Strings.RecordLengthModeFullName),
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(RecordLength.FormattedValueWithUnits, Resources.Strings.RecordLength),
            });
            return items;
        }

        public void CreateSettingsPanelViewModelAttributes(
            ISettingsPanelViewModelAttributeBuilder builder,
            InstrumentMemento instrumentMemento,
            VisualFactory timePerDivViewFactory,
            VisualFactory tierOneIndicatorViewFactory)
        {
            // First row: the time-per-division control, then either a zoom-to-fit button (monitor
            // mode) or the horizontal-position editor.
            using (builder.AddRow(ScopeSettingsPanelRowTemplates.HorizontalConfigurationRowLayoutInformation))
            {
                builder.AddCustomItem(timePerDivViewFactory);

                if (instrumentMemento.MonitorMode.CurrentValue.IsMonitorMode(instrumentMemento.DebugStatus.CurrentValue))
                {
                    // The command queues the zoom on the instrument's update path; the cast
                    // assumes the builder's updater is the instrument.
                    RelayCommand zoomToFitCommand = new RelayCommand(
                        o =>
                        {
                            ((IInstrument)builder.AttributeUpdater).UpdateHardwareWithAction(
                                new UpdateAction(
                                    () => instrumentMemento.ZoomSettingsToFitRecord(),
                                    UpdateBehavior.RequiresUpdateAndPropertyChanged));
                        });

                    // A fresh button is created each time the factory runs, all sharing one
                    // command.
                    CustomVisualFactory zoomToFitButtonViewFactory = new CustomVisualFactory(
                        () =>
                        {
                            ShellButton zoomToFitButton = new ShellButton
                            {
                                Style = (Style)Instance["ZoomToFitSettingsPanelButtonStyle"]
                            };
                            zoomToFitButton.Command = zoomToFitCommand;
                            zoomToFitButton.SetHelpSourceId("Scope.ZoomToFit");
                            return zoomToFitButton;
                        });

                    builder.AddCustomItem(zoomToFitButtonViewFactory);
                }
                else
                {
                    builder.AddItem(CreateActiveHorizontalPositionViewModelAttribute(builder.AttributeUpdater, Resources.Strings.HorizontalPositionShort));
                }
            }

            // Second row: read-only sample rate, sampling method and acquisition mode.
            using (builder.AddRow(ScopeSettingsPanelRowTemplates.ScopeChannelConfigurationRowLayoutInformationFourColumns))
            {
                builder.AddItem(SampleRate.CreateReadOnlyDoubleViewModelAttribute(builder.AttributeUpdater, builder.Parent, Resources.Strings.SampleRate));
                builder.AddItem(_acquisitionSettings.SamplingMode.CreateReadOnlyEnumViewModelAttribute(builder.AttributeUpdater, builder.Parent, Resources.Strings.SamplingMethodShort));
                builder.AddItem(_acquisitionSettings.AcquisitionMode.CreateReadOnlyEnumViewModelAttribute(builder.AttributeUpdater, builder.Parent, Resources.Strings.AcquisitionMode));
            }
        }

        public IEnumerable<IAttribute> GetTierOneIndicatorAttributes()
        {
            return new List<IAttribute>
            {
                SampleRate,
                _acquisitionSettings.CoercedSamplingMode,
                _acquisitionSettings.CoercedAcquisitionMode
            };
        }

        /// <summary>
        /// Called from the constructor, where it creates SampleRate and TimePerDiv, and again for
        /// new capabilities, where it updates their ranges and keeps current values when still
        /// valid. The cast assumes the capabilities are CompositeDeviceCapabilities.
        /// </summary>
        public void CreateCapabilitiesDependentAttributes(IDeviceCapabilities deviceCapabilities)
        {
            _timingCapabilities = deviceCapabilities.TimingCapabilities;
            _modelName = ((CompositeDeviceCapabilities)deviceCapabilities).ModelName;
            // When the device supports RIS the maximum is computed for RIS, so the sample-rate
            // range covers the fastest mode the device offers.
            SamplingMode samplingMode = _timingCapabilities.SupportsRisSamplingMode ? SamplingMode.RandomInterleavedSampling : _acquisitionSettings.SamplingMode.CurrentValue;
            MaximumAllowedSampleRate = TimingUtility.GetMaximumSampleRate(_timingCapabilities, samplingMode, new List<string[]> { new string[] { Channel0Number } });

            if (SampleRate == null)
            {
                SampleRate = CreateSampleRateAttribute(MinimumAllowedSampleRate, MaximumAllowedSampleRate);
            }
            else
            {
                // Clamps the existing rate into the new bounds; for example 5 GS/s with a 2 GS/s
                // maximum becomes 2 GS/s.
                double desiredSampleRate = Math.Min(Math.Max(SampleRate.CurrentValue, MinimumAllowedSampleRate), MaximumAllowedSampleRate);
                SampleRate.UpdateRangeAndValue(desiredSampleRate, MinimumAllowedSampleRate, MaximumAllowedSampleRate, SampleRate.Units);
            }

            // An infinite graph time leaves every supported time per division enabled.
            var maxGraphTime = double.PositiveInfinity;
            _maxBandwidth = deviceCapabilities.DefaultVerticalCapabilities.MaximumPossibleBandwidth;
            var supportedTimePerDivs = GetSupportedTimePerDivDictionary(maxGraphTime, _maxBandwidth, MaximumAllowedSampleRate, _timingCapabilities.MaximumRealTimeSampleRate, MainGraphHorizontalDivisions.CurrentValue);
            if (TimePerDiv == null)
            {
                TimePerDiv = AttributeFactory.CreateEnumAttribute(
                       AttributeAccessBehavior.InactiveSessionReadOnly,
                       UpdateBehavior.RequiresUpdateFromHardware,
                       new HelpSource("Scope.Timing.TimePerDiv"),
                       supportedTimePerDivs,
                       _timeForTimePerDivisionEnum[DefaultTimePerDiv]);
            }
            else
            {
                // Keeps the current time per division only if it is still an exact key; otherwise
                // it falls back to 20 µs.
                double desiredTimePerDiv = supportedTimePerDivs.ContainsKey(TimePerDiv.CurrentValue) ? TimePerDiv.CurrentValue : _timeForTimePerDivisionEnum[DefaultTimePerDiv];
                TimePerDiv.UpdateSupportedEnumValueInformationPairsAndValue(supportedTimePerDivs, desiredTimePerDiv);
            }

            // The clock source list is rebuilt as if no channels were expanded; Query later
            // re-applies the session's expansion.
            CreateOrUpdateExternalReferenceClockSource(false);
        }

        /// <summary>
        /// The list is built each time the delegate runs, so monitor-mode and clock-source
        /// availability are checked at that moment.
        /// </summary>
        public ViewModelAttributeListCreatorDelegate CreateHorizontalAttributeListCreatorDelegate(IInstrument instrument)
        {
            return () =>
            {
                TierTwoViewModelAttributeBuilder builder = new TierTwoViewModelAttributeBuilder(instrument);

                builder.AddItem(DataDisplay.CreateEnumViewModelAttribute(instrument, null, Resources.Strings.DataDisplay));

                builder.AddItem(TimePerDiv.CreateEnumViewModelAttribute(builder.AttributeUpdater, null, Resources.Strings.TimePerDiv));
                builder.AddItem(TriggerTiming.DelayMode.CreateEnumViewModelAttribute(builder.AttributeUpdater, null, Resources.Strings.DelayMode));

                if (!instrument.Memento.MonitorMode.CurrentValue.IsMonitorMode(instrument.Memento.DebugStatus.CurrentValue))
                {
                    builder.AddItem(CreateActiveHorizontalPositionViewModelAttribute(builder.AttributeUpdater, Resources.Strings.HorizontalPosition));
                }

                builder.AddItem(TriggerTiming.ActualReferencePosition.CreateReadOnlyDoubleViewModelAttribute(builder.AttributeUpdater, null, Resources.Strings.ReferencePosition));

                if (ExternalReferenceClockSource.Available)
                {
                    builder.AddItem(ExternalReferenceClockSource.CreateEnumViewModelAttribute(builder.AttributeUpdater, null, Resources.Strings.ExternalReferenceClock));
                }

                return builder.ViewModelAttributes;
            };
        }

        /// <summary>
        /// Built on each call of the delegate, so entries follow the current sampling mode,
        /// acquisition mode and manual override.
        /// </summary>
        public ViewModelAttributeListCreatorDelegate CreateAcquisitionAttributeListCreatorDelegate(IInstrument instrument, VisualFactory averagingControlViewFactory)
        {
            return () =>
            {
                TierTwoViewModelAttributeBuilder builder = new TierTwoViewModelAttributeBuilder(instrument);
                IGroupViewModelAttribute grouping = null;

                builder.AddItem(_acquisitionSettings.SamplingMode.CreateEnumViewModelAttribute(builder.AttributeUpdater, grouping, Resources.Strings.SamplingMethod));
                // RIS averages are only listed while the sampling method is RIS.
                if (_acquisitionSettings.SamplingMode.CurrentValue == SamplingMode.RandomInterleavedSampling)
                {
                    builder.AddItem(_acquisitionSettings.RISAverages.CreateIntegerViewModelAttribute(builder.AttributeUpdater, grouping, Resources.Strings.AveragingNumber));
                }

                builder.AddItem(_acquisitionSettings.AcquisitionMode.CreateEnumViewModelAttribute(builder.AttributeUpdater, grouping, Resources.Strings.SampleMode));

                // In averaging mode, the averaging count and a custom averaging control are added
                // at automatic width.
                if (_acquisitionSettings.AcquisitionMode.CurrentValue == AcquisitionMode.Averaging)
                {
                    builder.AddItem(_acquisitionSettings.AveragingCount.CreateEnumViewModelAttribute(builder.AttributeUpdater, grouping, Resources.Strings.AveragingNumber));
                    GridLength autoGridLength = (GridLength)InstrumentPanelsResources.Instance["AutoGridLength"];
                    builder.AddCustomItem(averagingControlViewFactory, autoGridLength);
                }

                builder.AddItem(ManualTimingSettings.ManualOverride.CreateBooleanViewModelAttribute(builder.AttributeUpdater, grouping, Resources.Strings.ManualOverride));
                // The second items in each of the pairs below are only used when the first toggle is checked
                bool autoOff = !ManualTimingSettings.ManualOverride.CurrentValue;
                var sampleRateViewModel = SampleRate.CreateDoubleViewModelAttribute(builder.AttributeUpdater, grouping, Resources.Strings.SampleRate, NumericTextBoxInteractionModes.EditSendBackSelect);
                var recordLengthViewModel = RecordLength.CreateIntegerViewModelAttribute(builder.AttributeUpdater, grouping, Resources.Strings.RecordLength);
                // Without manual override, sample rate and record length are paired with their
                // manual toggles; with override both are shown as plain editable items.
                if (autoOff)
                {
                    builder.AddAutoInvertedBooleanCompositeItem(sampleRateViewModel, ManualTimingSettings.UseManualSampleRate);
                    builder.AddAutoInvertedBooleanCompositeItem(recordLengthViewModel, ManualTimingSettings.UseManualRecordLength);
                }
                else
                {
                    builder.AddItem(sampleRateViewModel);
                    builder.AddItem(recordLengthViewModel);
                }

                InstrumentMemento memento = (InstrumentMemento)instrument.Memento;
                builder.AddItem(memento.DesiredInterpolationMode.CreateEnumViewModelAttribute(instrument, grouping, Resources.Strings.Interpolation));
                // Shown next to the desired interpolation with an empty label, as its coerced
                // counterpart.
                builder.AddItem(memento.CoercedInterpolationMode.CreateReadOnlyEnumViewModelAttribute(instrument, grouping, ""));

                return builder.ViewModelAttributes;
            };
        }

        public IEnumerable<IAttribute> GetAttributesCausingLayoutChange()
        {
            return new List<IAttribute>
            {
                _acquisitionSettings.SamplingMode,
                _acquisitionSettings.CoercedSamplingMode,
                _acquisitionSettings.CoercedAcquisitionMode,
            }.Concat(ManualTimingSettings.GetAttributesCausingLayoutChange()).Concat(TriggerTiming.GetAttributesCausingLayoutChange());
        }

        public IEnumerable<IAttribute> GetAttributesCausingTimeAxisChange()
        {
            return new IAttribute[]
            {
                MainGraphHorizontalDivisions,
                TimePerDiv,
                MainGraphTimeSpan,
                MainGraphCenterTime,
                FetchedAcquisitionTime
            }.Concat(TriggerTiming.GetAttributesCausingTimeAxisChange());
        }

        /// <summary>
        /// Sample rate always resets statistics; with record gating, time per division and center
        /// time also do, since they change which samples the gate covers.
        /// </summary>
        public IEnumerable<IAttribute> GetAttributesCausingStatisticsReset(Gating currentGating)
        {
            var list = new List<IAttribute>() { SampleRate };

            if (currentGating == Gating.Record)
            {
                list.Add(TimePerDiv);
                list.Add(MainGraphCenterTime);
            }

            return list.Concat(TriggerTiming.GetAttributesCausingStatisticsReset(currentGating));
        }

        /// <summary>
        /// Built once and cached; TriggerTiming's attributes are appended after the timing set.
        /// </summary>
        public IEnumerable<IAttribute> CollectAttributesCausingPersistenceClear()
        {
            if (!_attributesCausingPersistenceClear.Any())
            {
                _attributesCausingPersistenceClear.AddRange(new List<IAttribute>()
                {
                    DataDisplay,
                    MainGraphHorizontalDivisions,
                    MainGraphCenterTime,
                    MainGraphTimeSpan,
                    TimePerDiv,
                    SampleRate,
                    RecordLength,
                    ExternalReferenceClockSource
                });
                _attributesCausingPersistenceClear.AddRange(TriggerTiming.CollectAttributesCausingPersistenceClear());
            }

            return _attributesCausingPersistenceClear;
        }

        /// <summary>
        /// The same set as the persistence clear, except DataDisplay, cached the same way.
        /// </summary>
        public IEnumerable<IAttribute> CollectAttributesCausingAveragingReset()
        {
            if (!_attributesCausingAveragingReset.Any())
            {
                _attributesCausingAveragingReset.AddRange(new List<IAttribute>()
                {
                    MainGraphHorizontalDivisions,
                    MainGraphCenterTime,
                    MainGraphTimeSpan,
                    TimePerDiv,
                    SampleRate,
                    RecordLength,
                    ExternalReferenceClockSource
                });
                _attributesCausingAveragingReset.AddRange(TriggerTiming.CollectAttributesCausingAveragingReset());
            }

            return _attributesCausingAveragingReset;
        }

        public IEnumerable<IAttribute> GetAttributesCausingTriggerPositionFormattedValueChange()
        {
            return TriggerTiming.GetAttributesCausingTriggerPositionFormattedValueChange();
        }

        /// <summary>
        /// Recomputes the record duration from the current record length and rate, lets trigger
        /// timing propose a new center, then clamps it to the record. For example 1,000 samples at
        /// 1 MS/s give 1 ms, and a proposed center of 0.8 ms becomes 0.5 ms.
        /// </summary>
        public void OnNewAcquisitionFetched(BatchedAttributeSetter attributeSetter, bool updateTriggerTimeUsingCachedWaveformInfo, double triggerPositionToFirstSampleInSeconds)
        {
            double fetchedAcquisitionTime = RecordLength.CurrentValue / SampleRate.CurrentValue;
            attributeSetter.AddSetter(fetchedAcquisitionTime, FetchedAcquisitionTime);

            double halfAcquisitionTime = fetchedAcquisitionTime / 2.0;

            double newMainGraphCenterTime;
            TriggerTiming.OnNewAcquisitionFetched(
                attributeSetter,
                updateTriggerTimeUsingCachedWaveformInfo,
                triggerPositionToFirstSampleInSeconds,
                halfAcquisitionTime,
                fetchedAcquisitionTime,
                MainGraphCenterTime.CurrentValue,
                out newMainGraphCenterTime);

            newMainGraphCenterTime = MathUtility.CoerceIntoRange(-halfAcquisitionTime, halfAcquisitionTime, newMainGraphCenterTime);
            // The center range is narrowed to ±half the record in the same queued action that sets
            // the value.
            attributeSetter.AddAction(() => MainGraphCenterTime.UpdateRangeAndValue(newMainGraphCenterTime, -halfAcquisitionTime, halfAcquisitionTime, MainGraphCenterTime.Units));
        }

        /// <summary>
        /// Monitor mode drops all manual timing, forces Sample acquisition and reopens the full
        /// time-per-division list.
        /// </summary>
        public void UpdateSettingsForMonitorMode()
        {
            ManualTimingSettings.ResetAllManualModes();
            _acquisitionSettings.AcquisitionMode.CurrentValue = AcquisitionMode.Sample;
            EnableAllTimePerDivValues();
        }

        public void UpdateSettingsForActiveMonitorMode(IDriverOperations driverOperations)
        {
            // Only the sample rate and the fourth value QueryTiming reports are used, to size the
            // time per division.
            driverOperations.QueryTiming(out double desiredPreTriggerSeconds, out double sampleRate, out int numPreTriggerSamples, out int numPostTriggerSamples, out AcquisitionMode acquisitionMode, out SamplingMode samplingMode);
            FitTimePerDivToRecord(sampleRate, numPostTriggerSamples);
        }

        // Forces the time per div to show the entire record with some small amount of border.
        // The trigger position and center time are reset for the user.  This will cause the
        // center time, trigger position, and time per div to all become inter-related.
        public void UpdateSettingsForZoomToFit()
        {
            // The record is fitted before trigger time and center are zeroed.
            FitTimePerDivToRecord(SampleRate.CurrentValue, RecordLength.CurrentValue);
            TriggerTiming.TriggerTime.CurrentValue = 0;
            MainGraphCenterTime.CurrentValue = 0;
        }

        public IEnumerable<IAttribute> GetAttributesRequiringMainGraphWaveformUpdate()
        {
            return new List<IAttribute>
            {
                MainGraphHorizontalDivisions,
                TimePerDiv,
                MainGraphCenterTime
            }.Concat(TriggerTiming.GetAttributesRequiringMainGraphWaveformUpdate());
        }

        #region Private Methods

        /// <summary>
        /// For example 0.175 / 100e6 = 1.75 ns, and a divisor of 2 halves it to 875 ps.
        /// </summary>
        private static double GetMinimumTimePerDiv(double maxBandwidth, double highSampleRateDivisor)
        {
            return (MinTimePerDivFactor / maxBandwidth) / highSampleRateDivisor;
        }

        /// <summary>
        /// The bounds are inclusive and widened by the tolerance check, so a value that misses a
        /// bound only through floating-point error still counts.
        /// </summary>
        private static bool IsInRange(double value, double minimum, double maximum)
        {
            return (minimum <= value && value <= maximum) || EqualityUtility.EqualWithinTolerance(minimum, value) || EqualityUtility.EqualWithinTolerance(maximum, value);
        }

        /// <summary>
        /// Lists the enum seconds from the bandwidth floor up to 5 s; each entry is enabled and
        /// visible only if a full graph of that size fits in maxGraphTime, and hidden otherwise.
        /// Keys are returned sorted ascending.
        /// </summary>
        private static IDictionary<double, IEnumValueInformation> GetSupportedTimePerDivDictionary(double maxGraphTime, double maxBandwidth, double currentMaxSampleRate, double maxRealTimeSampleRate, double horizontalDivisions)
        {
            // The ratio of the current maximum rate to the real-time maximum shrinks the floor
            // proportionally; with interleaving to twice the real-time rate the floor halves.
            double highSampleRateDivisor = currentMaxSampleRate / maxRealTimeSampleRate;
            double minimum = GetMinimumTimePerDiv(maxBandwidth, highSampleRateDivisor);
            double maximum = _timeForTimePerDivisionEnum[MaximumPossibleTimePerDiv];

            // Determine which values, if any, are supported.
            var supportedSeconds = _timeForTimePerDivisionEnum.Values.Where(value => IsInRange(value, minimum, maximum));
            var doubleFormatter = NumericValueFormatterFactory.CreateSignificantDigitsDoubleValueFormatter(UnitsFactory.CreateMetricUnits(Units.TimeOffset), TimePerDivSignificantDigits, false);

            // The main graph time has to be big enough to display one division, otherwise the time per div needs to be disabled.
            // That's because the main graph time is edited together with the time per div and therefore can never have a value smaller than time per div (see MainGraphTimeSpan attribute).
            double minimumMaxGraphTime = minimum * horizontalDivisions;
            // maxGraphTime is never below one graph at the computed floor, so a very small limit
            // does not disable every value at or near the floor.
            maxGraphTime = Math.Max(maxGraphTime, minimumMaxGraphTime);

            var timePerDivDictionary = supportedSeconds.ToDictionary(
                timePerDiv => timePerDiv,
                timePerDiv =>
                {
                    // For example, with 10 divisions and a 1 ms limit, 100 µs is enabled (1 ms)
                    // and 200 µs is hidden (2 ms).
                    bool enabled = (timePerDiv * horizontalDivisions) <= maxGraphTime;
                    return (IEnumValueInformation)new EnumValueInformation()
                    {
                        ValueAsString = doubleFormatter.FormatValueWithUnit(timePerDiv, new ValuePresenterArgs(null, CultureInfo.CurrentUICulture)),
                        Enabled = enabled,
                        Hidden = !enabled
                    };
                });

            return new SortedDictionary<double, IEnumValueInformation>(timePerDivDictionary);
        }

        /// <summary>
        /// Device sources map to themselves; with no sources the list holds only the no-source
        /// entry, matching the default value. Duplicate source names would make ToDictionary throw.
        /// </summary>
        private static IDictionary<string, IEnumValueInformation> GetExternalReferenceClockSourcePairs(IList<string> inputClockSourcesList)
        {
            if (inputClockSourcesList.Any())
            {
                return inputClockSourcesList.ToDictionary(
                    source => source,
                    source =>
                    {
                        return (IEnumValueInformation)new EnumValueInformation()
                        {
                            Enabled = true,
                            ValueAsString = source
                        };
                    });
            }

            return new Dictionary<string, IEnumValueInformation> { { Resources.Strings.NoSource, new EnumValueInformation() { Enabled = true, ValueAsString = Resources.Strings.NoSource } } };
        }

        /// <summary>
        /// Sorted by enum value, so display order follows the enum declaration order.
        /// </summary>
        private static IDictionary<DataDisplayMode, IEnumValueInformation> CreateDataDisplayModeEnumValueDictionary()
        {
            var enumValueInfos = new SortedDictionary<DataDisplayMode, IEnumValueInformation>
            {
                { DataDisplayMode.OnDemand, new EnumValueInformation() { Enabled = true, ValueAsString = Resources.Strings.OnDemand } },
                { DataDisplayMode.Live, new EnumValueInformation() { Enabled = true, ValueAsString = Resources.Strings.Live } }
            };

            return enumValueInfos;
        }

        /// <summary>
        /// Range 1 to int.MaxValue with default 1; read-only in monitor mode.
        /// </summary>
        private static IIntegerAttribute CreateRecordLengthAttribute()
        {
            return AttributeFactory.CreateIntegerAttribute(
                AttributeAccessBehavior.MonitorModeReadOnly,
                UpdateBehavior.RequiresUpdateFromHardware,
                new HelpSource("Scope.Timing.RecordLength"),
                UnitsFactory.CreateIntegerUnits(Units.DataPointCount),
                1,
                int.MaxValue,
                1);
        }

        private static IDoubleAttribute CreateSampleRateAttribute(double minimumSampleRate, double maximumSampleRate)
        {
            // Starts at the fastest allowed rate; Configure replaces it with the rate the timing
            // settings ask for.
            return AttributeFactory.CreateDoubleAttribute(
                AttributeAccessBehavior.MonitorModeReadOnly,
                UpdateBehavior.RequiresUpdateFromHardware,
                new HelpSource("Scope.Timing.SampleRate"),
                UnitsFactory.CreateMetricUnits(Units.Hertz, Constants.SupportedPrefixesForHertzAttributes.ToArray()),
                minimumSampleRate,
                maximumSampleRate,
                maximumSampleRate);
        }

        /// <summary>
        /// RIS is kept only when the trigger settings allow it and channels are not expanded;
        /// otherwise Realtime is used.
        /// </summary>
        private static SamplingMode CoerceSamplingMode(TriggerSettings triggers, bool channelExpanded, SamplingMode desiredSamplingMode)
        {
            if (!triggers.DoTriggerOptionsAllowForRIS || channelExpanded)
            {
                return SamplingMode.Realtime;
            }

            return desiredSamplingMode;
        }

        /// <summary>
        /// Examples with 10 divisions: 20 µs/div gives 200 µs, ×16 = 3.2 ms; 10 ms/div gives 100
        /// ms, ×16 is capped at 0.1 s; 1 s/div gives 10 s, which beats the cap, so 10 s.
        /// </summary>
        private static double GetDesiredAcquisitionTime(double timePerDiv, double mainGraphHorizontalDivisions)
        {
            // If the desired acquisition time is too long, we'll take a long time to fetch the record.
            var graphTime = timePerDiv * mainGraphHorizontalDivisions;
            return Math.Max(Math.Min(graphTime * DesiredZoomFactor, DesiredAcquisitionTimeMaxSeconds), graphTime);
        }

        private static IRange CreateRBWRange(double minimum, double maximum)
        {
            return RangeFactory.CreateDoubleRange(minimum, maximum, UnitsFactory.CreateMetricUnits(Units.Frequency), null);
        }

        /// <summary>
        /// PeakDetect falls back to Sample when time per division is below the peak-detect minimum,
        /// or when a manual sample rate is faster than half the allowed maximum; other modes pass
        /// through.
        /// </summary>
        private AcquisitionMode CoerceAcquisitionMode(AcquisitionMode desiredAcquisitionMode, double timePerDiv, double minimumTimePerDivForPeakDetect)
        {
            var needsToCoerce = (desiredAcquisitionMode == AcquisitionMode.PeakDetect) && ((timePerDiv < minimumTimePerDivForPeakDetect) || (ManualTimingSettings.UseManualSampleRate.CurrentValue && SampleRate.CurrentValue > MaximumSampleRateDuringPeakDetect));
            return needsToCoerce ? AcquisitionMode.Sample : desiredAcquisitionMode;
        }

        /// <summary>
        /// Automatic mode reopens the whole time-per-division list before computing the rate and
        /// length.
        /// </summary>
        private void ConfigureAutomaticTimingSettings(SamplingMode samplingMode, double desiredAcquisitionTime, bool channelExpanded, out double sampleRate, out long recordLength)
        {
            EnableAllTimePerDivValues();
            GetAutomaticTimingSettings(samplingMode, desiredAcquisitionTime, channelExpanded, out sampleRate, out recordLength);
        }

        /// <summary>
        /// Picks the fastest rate that fits 100,000 samples into the desired time, rounded up to a
        /// valid rate, and clamps the length. For example 3.2 ms allows 31.25 MS/s; if that becomes
        /// 33.3 MS/s the length 106,667 is clamped to 100,000.
        /// </summary>
        private void GetAutomaticTimingSettings(SamplingMode samplingMode, double desiredAcquisitionTime, bool channelExpanded, out double sampleRate, out long recordLength)
        {
            long maximumRecordLength = MaximumRecordLengthForAutomaticConfigurations;
            double maximumAllowedSampleRate = Math.Min((double)(maximumRecordLength) / desiredAcquisitionTime,
                MaximumAllowedSampleRate);
            sampleRate = GetCoercedSampleRate(samplingMode, maximumAllowedSampleRate, true, channelExpanded);
            recordLength = MathUtility.CoerceIntoRange(0L, maximumRecordLength, (long)Math.Ceiling(sampleRate * desiredAcquisitionTime));
        }

        /// <summary>
        /// Outside peak detect, the current rate is rounded down and the length is set to rate /
        /// RBW; for example 1 MS/s and 100 Hz give 10,000 samples (10 ms). The enabled
        /// time-per-division list and the RBW range follow from that.
        /// </summary>
        private void ConfigureManualRBWTimingSettings(SamplingMode samplingMode, double desiredRBW, bool channelExpanded, out double sampleRate, out long recordLength, out IRange rbwRange)
        {
            if (_acquisitionSettings.AcquisitionMode.CurrentValue == AcquisitionMode.PeakDetect)
            {
                ConfigureManualRBWTimingWithPeakDetectSettings(samplingMode, desiredRBW, channelExpanded, out sampleRate, out recordLength, out rbwRange);
            }
            else
            {
                sampleRate = GetCoercedSampleRate(samplingMode, SampleRate.CurrentValue, false, channelExpanded);
                recordLength = MathUtility.CoerceIntoRange(0L, MaximumCurrentManualRecordLength, (long)Math.Ceiling(sampleRate / desiredRBW));

                double timePerRecord = recordLength / sampleRate;
                UpdateTimePerDivValues(timePerRecord);

                rbwRange = CreateRBWRange(sampleRate / MaximumCurrentManualRecordLength, sampleRate);
            }
        }

        /// <summary>
        /// Keeps the manual rate (rounded up to a valid one), limits the time per division to what
        /// the record-length cap allows at that rate, and fills the desired time. For example 1
        /// MS/s with the live cap allows 1 s; a 3.2 ms desired time gives 3,200 samples.
        /// </summary>
        private void ConfigureManualSampleRateTimingSettings(SamplingMode samplingMode, double desiredAcquisitionTime, bool channelExpanded, out double sampleRate, out long recordLength)
        {
            // Zero attribute set that was previously initialized
            double desiredSampleRateHz = SampleRate.CurrentValue;
            // This coerces the desired sample rate into valid value - clearly indicates that the actual SR != desired SR
            sampleRate = GetCoercedSampleRate(samplingMode, desiredSampleRateHz, true, channelExpanded);

            // Automatic record length coercion, with or without waveform acquisition mode consideration
            long maximumRecordLength = MaximumCurrentManualRecordLength;
            // In PeakDetect the cap is reckoned at the maximum allowed rate, which gives a shorter
            // time limit than the chosen rate would.
            double maximumAllowedSampleRate = _acquisitionSettings.AcquisitionMode.CurrentValue == AcquisitionMode.PeakDetect ? MaximumAllowedSampleRate : sampleRate;
            double maximumTimePerRecord = maximumRecordLength / maximumAllowedSampleRate;

            UpdateTimePerDivValues(maximumTimePerRecord);

            // Time per record is capped by the maximum possible time per record
            desiredAcquisitionTime = Math.Min(desiredAcquisitionTime, maximumTimePerRecord);
            recordLength = (long)Math.Ceiling(desiredAcquisitionTime * sampleRate);
        }

        /// <summary>
        /// Keeps the manual record length and derives the rate from the desired time, rounded down;
        /// for example 10,000 samples over 3.2 ms ask for 3.125 MS/s.
        /// </summary>
        private void ConfigureManualRecordLengthTimingSettings(SamplingMode samplingMode, double desiredAcquisitionTime, bool channelExpanded, out double sampleRate, out long recordLength)
        {
            recordLength = GetManualRecordLengthForConfiguration();

            // Zero attribute set that was previously initialized
            double maximumSampleRate = _acquisitionSettings.AcquisitionMode.CurrentValue == AcquisitionMode.PeakDetect ? MaximumAllowedSampleRate : MinimumAllowedSampleRate;
            double maximumTimePerRecord = recordLength / maximumSampleRate;
            UpdateTimePerDivValues(maximumTimePerRecord);
            desiredAcquisitionTime = Math.Min(desiredAcquisitionTime, maximumTimePerRecord);

            // This coerces the desired sample rate into valid value - clearly indicates that the actual SR != desired SR
            double desiredSampleRateHz = recordLength / desiredAcquisitionTime;
            sampleRate = GetCoercedSampleRate(samplingMode, desiredSampleRateHz, false, channelExpanded);
        }

        /// <summary>
        /// Manual override lets the record length exceed the current manual cap; otherwise the cap
        /// for the display mode applies.
        /// </summary>
        private long GetManualRecordLengthForConfiguration()
        {
            if (ManualTimingSettings.ManualOverride.CurrentValue)
            {
                return RecordLength.CurrentValue;
            }

            return Math.Min(RecordLength.CurrentValue, MaximumCurrentManualRecordLength);
        }

        /// <summary>
        /// Uses the fastest allowed rate, rounded down, and sets the length to rate / RBW clamped
        /// to 1..cap and rounded up; the time limit is never below the current graph time, so the
        /// current time per division stays enabled.
        /// </summary>
        private void ConfigureManualRBWTimingWithPeakDetectSettings(SamplingMode samplingMode, double desiredRBW, bool channelExpanded, out double sampleRate, out long recordLength, out IRange rbwRange)
        {
            // Maximum possible sample rate up to the maximum allowed
            double maximumSampleRate = MaximumAllowedSampleRate;
            sampleRate = GetCoercedSampleRate(samplingMode, maximumSampleRate, false, channelExpanded);
            var recordLengthShouldMatchSampleRateForRbw = sampleRate / desiredRBW;

            // Automatic record length coercion
            recordLength = (long)Math.Ceiling(MathUtility.CoerceIntoRange(1.0,
                MaximumCurrentManualRecordLength, recordLengthShouldMatchSampleRateForRbw));
            double currentTimePerRecord = TimePerDiv.CurrentValue * MainGraphHorizontalDivisions.CurrentValue;
            var actualRecordLength = recordLength;

            double timePerRecord = Math.Max(actualRecordLength / sampleRate, currentTimePerRecord);
            UpdateTimePerDivValues(timePerRecord);

            // The RBW floor is the rate spread over the full record-length cap.
            rbwRange = CreateRBWRange(sampleRate / Math.Ceiling((double)MaximumCurrentManualRecordLength), sampleRate);
        }

        /// <summary>
        /// Both values are manual: the rate is rounded up to a valid one, the length comes from the
        /// cap rule, and their ratio limits the time per division.
        /// </summary>
        private void ConfigureManualSampleRateAndRecordLengthTimingSettings(SamplingMode samplingMode, bool channelExpanded, out double coercedSampleRate, out long recordLength)
        {
            // Zero attribute set that was previously initialized
            coercedSampleRate = GetCoercedSampleRate(samplingMode, SampleRate.CurrentValue, true, channelExpanded);
            recordLength = GetManualRecordLengthForConfiguration();
            double timePerRecord = recordLength / coercedSampleRate;
            UpdateTimePerDivValues(timePerRecord);
        }

        /// <summary>
        /// The length is rate / RBW; without override it is clamped to 1..cap, with override only
        /// to a minimum of 1. Peak detect keeps the current graph time enabled as in the other
        /// peak-detect helpers.
        /// </summary>
        private void ConfigureManualSampleRateAndRbwTimingSettings(SamplingMode samplingMode, IFrequencyDomainGraphSettings frequencyDomainGraphSettings, bool channelExpanded, out double coercedSampleRate, out long recordLength, out IRange newRBWRange)
        {
            // This coerces the desired sample rate into valid value - clearly indicates that the actual SR != desired SR
            coercedSampleRate = GetCoercedSampleRate(samplingMode, SampleRate.CurrentValue, true, channelExpanded);

            // Automatic record length coercion
            // Coercion between 1 and maximum record length, depending on rbw mode (manual or automatic)
            var recordLengthShouldMatchSampleRateForRBW = coercedSampleRate / frequencyDomainGraphSettings.RBW.CurrentValue;
            recordLength = ManualTimingSettings.ManualOverride.CurrentValue
                ? (long)Math.Ceiling(Math.Max(MinimumRecordLength, recordLengthShouldMatchSampleRateForRBW))
                : (long)Math.Ceiling(MathUtility.CoerceIntoRange(MinimumRecordLength,
                MaximumCurrentManualRecordLength, recordLengthShouldMatchSampleRateForRBW));

            if (_acquisitionSettings.AcquisitionMode.CurrentValue == AcquisitionMode.PeakDetect)
            {
                double currentTimePerRecord = TimePerDiv.CurrentValue * MainGraphHorizontalDivisions.CurrentValue;
                double timePerRecord = Math.Max(recordLength / coercedSampleRate, currentTimePerRecord);
                UpdateTimePerDivValues(timePerRecord);
            }
            else
            {
                double timePerRecord = recordLength / coercedSampleRate;
                UpdateTimePerDivValues(timePerRecord);
            }

            newRBWRange = CreateRBWRange(coercedSampleRate / Math.Max(MaximumCurrentManualRecordLength, recordLength), coercedSampleRate);
        }

        /// <summary>
        /// The record length is manual. In PeakDetect the rate is the fastest allowed; otherwise it
        /// is RBW × length rounded down, for example 100 Hz × 10,000 = 1 MS/s.
        /// </summary>
        private void ConfigureManualRecordLengthAndRbwTimingSettings(SamplingMode samplingMode, IFrequencyDomainGraphSettings frequencyDomainGraphSettings, bool channelExpanded, out double coercedSampleRate, out long recordLength, out IRange newRBWRange)
        {
            recordLength = GetManualRecordLengthForConfiguration();
            if (_acquisitionSettings.AcquisitionMode.CurrentValue == AcquisitionMode.PeakDetect)
            {
                // Based on the current timebase and the maximum possible sample rate
                coercedSampleRate = GetCoercedSampleRate(samplingMode, MaximumAllowedSampleRate, false, channelExpanded);
                double currentTimePerRecord = TimePerDiv.CurrentValue * MainGraphHorizontalDivisions.CurrentValue;

                double timePerRecord = Math.Max(recordLength / coercedSampleRate, currentTimePerRecord);
                UpdateTimePerDivValues(timePerRecord);
            }
            else
            {
                // Nominal mode
                double desiredSampleRateHz = frequencyDomainGraphSettings.RBW.CurrentValue * recordLength;
                coercedSampleRate = GetCoercedSampleRate(samplingMode, desiredSampleRateHz, false, channelExpanded);
                double timePerRecord = recordLength / coercedSampleRate;
                UpdateTimePerDivValues(timePerRecord);
            }

            newRBWRange = CreateRBWRange(coercedSampleRate / Math.Max(MaximumCurrentManualRecordLength, recordLength), coercedSampleRate);
        }

        private double GetDesiredAcquisitionTime()
        {
            return GetDesiredAcquisitionTime(TimePerDiv.CurrentValue, MainGraphHorizontalDivisions.CurrentValue);
        }

        /// <summary>
        /// Builds or refreshes the source list from the device, keeps the current source if it is
        /// still listed and falls back to the default otherwise. The attribute is marked available
        /// first, then hidden when no inputs exist or channels are expanded.
        /// </summary>
        private void CreateOrUpdateExternalReferenceClockSource(bool isSessionChannelExpanded)
        {
            IList<string> inputClockSourcesList = _timingCapabilities.ReferenceClockInputSources;
            var clockSourceDictionary = GetExternalReferenceClockSourcePairs(inputClockSourcesList);

            if (ExternalReferenceClockSource == null)
            {
                ExternalReferenceClockSource = AttributeFactory.CreateEnumAttribute(
                    AttributeAccessBehavior.MonitorModeReadOnly,
                    UpdateBehavior.RequiresUpdateFromHardware,
                    new HelpSource("Scope.Timing.ExternalReferenceClockSource"),
                    clockSourceDictionary,
                    _defaultExternalReferenceClockSource);
            }
            else
            {
                ExternalReferenceClockSource.MarkAvailable();
                if (clockSourceDictionary.ContainsKey(ExternalReferenceClockSource.CurrentValue))
                {
                    ExternalReferenceClockSource.UpdateSupportedEnumValueInformationPairs(clockSourceDictionary);
                }
                else
                {
                    ExternalReferenceClockSource.UpdateSupportedEnumValueInformationPairsAndValue(clockSourceDictionary, _defaultExternalReferenceClockSource);
                }
            }

            // Hide if there are no capabilities or a multi-channel config
            if (inputClockSourcesList.Count == 0 || isSessionChannelExpanded)
            {
                ExternalReferenceClockSource.MarkNotAvailable();
            }
        }

        /// <summary>
        /// Auto setup reads the driver's timing and clock source, then rounds the record duration
        /// per division up to an offered time per division.
        /// </summary>
        private void HandleAutoSetup(IDriverOperations driverOperations, BatchedAttributeSetter attributeSetter)
        {
            driverOperations.QueryTiming(out double preTriggerSeconds, out double sampleRate, out int numPreTriggerSamples, out int numPostTriggerSamples, out AcquisitionMode acquisitionMode, out SamplingMode samplingMode);

            QueryExternalReferenceClockSource(driverOperations, attributeSetter);

            // For example 1,000 samples at 1 MS/s over 10 divisions give 100 µs, an exact offered
            // value.
            double currentRecordTime = (numPostTriggerSamples / sampleRate) / MainGraphHorizontalDivisions.CurrentValue;
            CoerceUpTimePerDiv(currentRecordTime);
        }

        /// <summary>
        /// Skipped when the clock source is unavailable. A source missing from the list is added to
        /// a copy of the list, and the list update is queued before the value is set.
        /// </summary>
        private void QueryExternalReferenceClockSource(IDriverOperations driverOperations, BatchedAttributeSetter attributeSetter)
        {
            if (ExternalReferenceClockSource.Available)
            {
                string actualSource = driverOperations.QueryReferenceClockSource();

                // If the desired reference clock (or any action that affects the clock list) is configured before another action that
                // affects the clock list, then we get the situation where the desired is not found in the list.
                // We handle this situation here by adding the source reported by the driver to the list.
                if (!ExternalReferenceClockSource.SupportedEnumValueInformationPairs.ContainsKey(actualSource))
                {
                    var newSources = new Dictionary<string, IEnumValueInformation>(ExternalReferenceClockSource.SupportedEnumValueInformationPairs)
                    {
                        { actualSource, new EnumValueInformation() { Enabled = true, ValueAsString = actualSource } }
                    };
                    attributeSetter.AddAction(() => ExternalReferenceClockSource.UpdateSupportedEnumValueInformationPairs(newSources));
                }
                attributeSetter.AddSetter(actualSource, ExternalReferenceClockSource);
            }
        }

        /// <summary>
        /// Rounds down, so the graph is never wider than the record; for example 1,500 samples at 1
        /// MS/s over 10 divisions give 150 µs, which becomes 100 µs.
        /// </summary>
        private void FitTimePerDivToRecord(double sampleRate, long recordLength)
        {
            // Calculate the position with the right time per div
            var currentRecordTime = (recordLength / sampleRate) / MainGraphHorizontalDivisions.CurrentValue;
            TimePerDiv.CurrentValue = GetCoercedDownTimePerDiv(currentRecordTime);
        }

        /// <summary>
        /// Largest offered value at or below the target (within tolerance); below every value it
        /// returns the smallest.
        /// </summary>
        private double GetCoercedDownTimePerDiv(double desiredTimePerDiv)
        {
            var supportedTimePerDivs = TimePerDiv.SupportedEnumValueInformationPairs.Keys;
            var supportedTimePerDivsLessDesired = supportedTimePerDivs.Where(timePerDiv => timePerDiv <= desiredTimePerDiv || EqualityUtility.EqualWithinTolerance(timePerDiv, desiredTimePerDiv));
            if (supportedTimePerDivsLessDesired.Any())
            {
                return supportedTimePerDivsLessDesired.Max();
            }

            // If there is no value less than the desired, coerce to the smallest value
            return supportedTimePerDivs.Min();
        }

        /// <summary>
        /// Walks the offered values in ascending order and returns the first at or above the target
        /// (within tolerance); above every value it returns the largest.
        /// </summary>
        private double GetCoercedUpTimePerDiv(double desiredTimePerDiv)
        {
            var supportedTimePerDivs = TimePerDiv.SupportedEnumValueInformationPairs.Keys;
            foreach (var timePerDiv in supportedTimePerDivs.OrderBy(timePerDiv => timePerDiv))
            {
                if (timePerDiv >= desiredTimePerDiv || EqualityUtility.EqualWithinTolerance(timePerDiv, desiredTimePerDiv))
                {
                    return timePerDiv;
                }
            }

            // If there is no value greater than the desired, coerce to the largest value
            return supportedTimePerDivs.Max();
        }

        private void CoerceUpTimePerDiv(double desiredTimePerDiv)
        {
            TimePerDiv.CurrentValue = GetCoercedUpTimePerDiv(desiredTimePerDiv);
        }

        /// <summary>
        /// The interval is the step from the current rate to the next slower rate at one more
        /// timebase divisor. For example, a 100 MS/s timebase at 25 MS/s gives divisor 4 + 1 = 5,
        /// 20 MS/s, so a 5 MS/s step.
        /// </summary>
        private void SetSampleRateInterval(BatchedAttributeSetter attributeSetter, double sampleRate)
        {
            double maximumTimebaseRate = _timingCapabilities.MaximumRealTimeSampleRate * _timingCapabilities.MinimumTimebaseDivisor;
            double maximumTimebaseDivisor = maximumTimebaseRate / sampleRate + 1;
            double maximumTimebaseSampleRate = maximumTimebaseRate / maximumTimebaseDivisor;
            var interval = SampleRate.CurrentValue - maximumTimebaseSampleRate;
            attributeSetter.AddAction(() => SampleRate.Interval = interval);
        }

        /// <summary>
        /// Snaps a requested rate to one the hardware can produce, then clamps it to the allowed
        /// range, which is narrowed further in peak detect. coerceUp chooses between the nearest
        /// faster and the nearest slower valid rate.
        /// </summary>
        private double GetCoercedSampleRate(SamplingMode samplingMode, double uncoercedSampleRate, bool coerceUp, bool channelExpanded)
        {
            double maximumAllowedSampleRate = MaximumAllowedSampleRate;

            ulong maxRealTimeRate = _timingCapabilities.MaximumRealTimeSampleRate;

            // For listed models with expanded channels, the ceiling falls to the real-time rate.
            if (channelExpanded)
            {
                if (Constants.DevicesNotSupportingTISWithCXP.Contains(_modelName))
                {
                    maximumAllowedSampleRate = maxRealTimeRate;
                }
            }

            // get the closest possible sample rate
            double desiredSampleRate;
            if (uncoercedSampleRate > maxRealTimeRate)
            {
                if (samplingMode == SamplingMode.RandomInterleavedSampling && uncoercedSampleRate > MaximumRealtimeSampleRate)
                {
                    // RIS rates are whole multiples of the real-time maximum; at 1 GS/s a request
                    // for 2.5 GS/s gives 3 GS/s rounded up and 2 GS/s rounded down.
                    double interleavingFactor = uncoercedSampleRate / MaximumRealtimeSampleRate;
                    if (coerceUp)
                    {
                        desiredSampleRate = MaximumRealtimeSampleRate * Math.Ceiling(interleavingFactor);
                    }
                    else
                    {
                        desiredSampleRate = MaximumRealtimeSampleRate * Math.Floor(interleavingFactor);
                    }
                }
                else
                {
                    // Interleaved rates are taken from a sorted set made of the real-time rate,
                    // the single-channel TIS rate and every channel-arrangement rate; the set
                    // drops duplicates.
                    SortedSet<double> allowedValues = new() { maxRealTimeRate, _timingCapabilities.SingleChannelTISSampleRate };
                    var allChannelArrangementSampleRatesAscending = _timingCapabilities.TISSampleRatesForChannelsEnabled.Values;

                    foreach (var sr in allChannelArrangementSampleRatesAscending)
                    {
                        // duplicate sample rate values may exist, SortedSet will not allow them
                        allowedValues.Add(sr);
                    }

                    // Coerce up means no sample rate in the list exists that is less than the coerced up value.
                    if (coerceUp)
                    {
                        double maxSampleRate = allowedValues.Last();
                        desiredSampleRate = uncoercedSampleRate >= maxSampleRate ? maxSampleRate : allowedValues.First((value) => value >= uncoercedSampleRate);
                    }
                    else
                    {
                        // Never empty here: the request exceeds the real-time rate, which is in
                        // the set.
                        desiredSampleRate = allowedValues.Last((value) => value <= uncoercedSampleRate);
                    }
                }
            }
            else
            {
                // Realtime
                double maxTimebaseRate = maxRealTimeRate * _timingCapabilities.MinimumTimebaseDivisor;
                // Real-time rates are the timebase rate divided by a whole divisor. At 100 MS/s,
                // 30 MS/s gives 3.33; rounded up the rate is 33.3 MS/s (divisor 3), rounded down
                // 25 MS/s (divisor 4).
                double maxTimebaseDivisor = maxTimebaseRate / uncoercedSampleRate;
                if (coerceUp)
                {
                    desiredSampleRate = maxTimebaseRate / Math.Floor(maxTimebaseDivisor);
                }
                else
                {
                    desiredSampleRate = maxTimebaseRate / Math.Ceiling(maxTimebaseDivisor);
                }
            }

            // The maximum might be much smaller than this in peak detect
            if (_driverAcquisitionMode == AcquisitionMode.PeakDetect)
            {
                // Uses the mode actually configured, not the requested one.
                maximumAllowedSampleRate = Math.Min(maximumAllowedSampleRate, MaximumSampleRateDuringPeakDetect);
            }

            return MathUtility.CoerceIntoRange(MinimumAllowedSampleRate, maximumAllowedSampleRate, desiredSampleRate);
        }

        /// <summary>
        /// In PeakDetect the time per division is limited to what the manual record-length cap
        /// covers at the maximum rate; in other modes nothing is disabled.
        /// </summary>
        private void EnableAllTimePerDivValues()
        {
            // Sets the maximum graph time to use when computing which time range values are supported
            // In peak detect mode the time scale goes further, but it is actually a timebase divisor at that point
            double maxGraphTime = (_acquisitionSettings.AcquisitionMode.CurrentValue == AcquisitionMode.PeakDetect) ? MaximumCurrentManualRecordLength / MaximumAllowedSampleRate : double.PositiveInfinity;
            UpdateTimePerDivValues(maxGraphTime);
        }

        /// <summary>
        /// Rebuilds the offered list for a new graph-time limit and keeps the current time per
        /// division if it stays enabled, else moves to the nearest enabled value. Ties go to the
        /// smaller value because keys are ascending.
        /// </summary>
        private void UpdateTimePerDivValues(double maxGraphTime)
        {
            var supportedTimePerDivs = TimePerDiv.SupportedEnumValueInformationPairs;
            double previousTimePerDiv = TimePerDiv.CurrentValue;
            double horizontalDivisions = MainGraphHorizontalDivisions.CurrentValue;

            // The main graph time has to be big enough to display one division, otherwise the time per div needs to be disabled.
            // That's because the main graph time is edited together with the time per div and therefore can never have a value smaller than time per div (see MainGraphTimeSpan attribute).
            double minimumMaxGraphTime = supportedTimePerDivs.Keys.Min() * horizontalDivisions;
            // Raising the limit to the smallest current value times the divisions keeps that value
            // enabled if it is still in the rebuilt list.
            maxGraphTime = Math.Max(maxGraphTime, minimumMaxGraphTime);

            var newInfoDictionary = GetSupportedTimePerDivDictionary(maxGraphTime, _maxBandwidth, MaximumAllowedSampleRate, _timingCapabilities.MaximumRealTimeSampleRate, MainGraphHorizontalDivisions.CurrentValue);

            double desiredTimePerDiv;
            if (newInfoDictionary.TryGetValue(previousTimePerDiv, out IEnumValueInformation info) && info.Enabled)
            {
                desiredTimePerDiv = previousTimePerDiv;
            }
            else
            {
                var enabledValues = newInfoDictionary.Keys.Where(timePerDiv => newInfoDictionary[timePerDiv].Enabled);
                var minDistance = enabledValues.Min(n => Math.Abs(n - previousTimePerDiv));
                // For example, if 20 µs is disabled and the largest enabled value is 10 µs, 10 µs
                // is chosen.
                desiredTimePerDiv = enabledValues.First(n => Math.Abs(n - previousTimePerDiv) == minDistance);
            }

            TimePerDiv.UpdateSupportedEnumValueInformationPairsAndValue(newInfoDictionary, desiredTimePerDiv);
        }

        private void UpdateMainGraphTimeSpan()
        {
            // The MainGraphTimeSpan depends on the MainGraphHorizontalDivisions and the TimePerDivision Attribute
            MainGraphTimeSpan.CurrentValue = (MainGraphHorizontalDivisions.CurrentValue * TimePerDiv.CurrentValue);
        }

        /// <summary>
        /// Clamps the imported center to ±half the imported record and narrows its range, then lets
        /// trigger timing do the same with the clamped center.
        /// </summary>
        private void UpdateRangesForImport(double fetchedAcquisitionTime)
        {
            double halfAcquisitionTime = fetchedAcquisitionTime / 2.0;
            double newCenterTime = MathUtility.CoerceIntoRange(-halfAcquisitionTime, halfAcquisitionTime, MainGraphCenterTime.CurrentValue);
            MainGraphCenterTime.UpdateRangeAndValue(newCenterTime, -halfAcquisitionTime, halfAcquisitionTime, MainGraphCenterTime.Units);
            TriggerTiming.UpdateRangesForImport(fetchedAcquisitionTime, MainGraphCenterTime.CurrentValue);
        }

        private IDoubleViewModelAttribute CreateActiveHorizontalPositionViewModelAttribute(IAttributeUpdateStrategy attributeUpdater, string displayName)
        {
            return TriggerTiming.ActiveHorizontalPosition.CreateDoubleViewModelAttribute(attributeUpdater, null, displayName, NumericTextBoxInteractionModes.EditSendBackSelect);
        }

        /// <summary>
        /// The real-time maximum is always recomputed for the given channels; for non-Realtime
        /// modes the allowed maximum comes from that mode.
        /// </summary>
        private void UpdateSampleRateLimits(SamplingMode samplingMode, IEnumerable<string[]> enabledChannelNumbers)
        {
            Verifier.VerifyArgumentIsNotNull(enabledChannelNumbers, nameof(enabledChannelNumbers));
            MaximumRealtimeSampleRate = TimingUtility.GetMaximumSampleRate(_timingCapabilities, SamplingMode.Realtime, enabledChannelNumbers);

            if (samplingMode == SamplingMode.Realtime)
            {
                MaximumAllowedSampleRate = MaximumRealtimeSampleRate;
            }
            else
            {
                MaximumAllowedSampleRate = TimingUtility.GetMaximumSampleRate(_timingCapabilities, samplingMode, enabledChannelNumbers);
            }
        }

        // We only want to show the record length warning when it is first encountered as it could get annoying otherwise.
        // Users can choose to run with a huge record length in monitor mode so they may see the warning when first starting monitor mode then subsequently hit another (on their own).
        private bool ShouldAddRecordLengthWarning(bool sessionIsMonitorMode, long recordLength)
        {
            // Leaving monitor mode, or a record length at or below the cached-sample limit,
            // re-arms the warning; the caller disarms it after showing.
            bool shouldShowWarning = false;

            if (sessionIsMonitorMode)
            {
                shouldShowWarning = recordLength > TimingUtility.MaximumCachedSamplesForMonitorMode && _showRecordLengthWarningForMonitorMode;
                if (recordLength <= TimingUtility.MaximumCachedSamplesForMonitorMode)
                {
                    _showRecordLengthWarningForMonitorMode = true;
                }
            }
            else
            {
                _showRecordLengthWarningForMonitorMode = true;
            }

            return shouldShowWarning;
        }
        #endregion
    }
}
