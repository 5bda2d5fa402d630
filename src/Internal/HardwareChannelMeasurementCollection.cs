/*
 * Keeps one Measurement per scope measurement type for a hardware channel and feeds them from
 * waveform samples on each update. Update picks the samples by gating mode (the on-screen time
 * range, the whole record, or a custom range placed relative to the record's centre) and builds an
 * IWaveformMeasurements from them. It hands a named, enabled other channel's samples of equal
 * length to the two-channel measurements, then pushes every computed value into the matching
 * Measurement's statistics. The dictionary owns the Measurement objects, and the Measurements list
 * exposes those same objects in a fixed display order. Units, enabled flags and duplication all
 * act on these shared objects.
 */
namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using NationalInstruments.InstrumentFramework.Converters;
    using NationalInstruments.InstrumentFramework.Scope.Measurement;
    using NationalInstruments.InstrumentFramework.Scope.Resources;
    using NationalInstruments.InstrumentFramework.TimeDomain;
    using NationalInstruments.Semiconductor.Specifications;
    using NationalInstruments.SystemDesigner.UnitsConversion;

    /// <summary>
    /// Holds measurement state for one channel. The dictionary and the ordered list must always
    /// refer to the same Measurement instances, so anything that replaces an entry in one must
    /// rebuild the other.
    /// </summary>
    internal sealed class HardwareChannelMeasurementCollection : BaseMeasurementCollection
    {
        /// <summary>
        /// Time, voltage and frequency readouts use metric (prefixed) formatting, while percent
        /// readouts use default precision.
        /// </summary>
        private const DoubleFormattingMode _secondsFormattingMode = DoubleFormattingMode.Metric;
        private const DoubleFormattingMode _voltsFormattingMode = DoubleFormattingMode.Metric;
        private const DoubleFormattingMode _hertzFormattingMode = DoubleFormattingMode.Metric;
        private const DoubleFormattingMode _percentFormattingMode = DoubleFormattingMode.DefaultPrecision;

        /// <summary>
        /// Digit counts passed to each Measurement alongside its formatting mode: six for seconds,
        /// volts and hertz, two for percent.
        /// </summary>
        private const int SecondsNumberOfDigits = 6;
        private const int VoltsNumberOfDigits = 6;
        private const int HertzNumberOfDigits = 6;
        private const int PercentNumberOfDigits = 2;
        private const int FirstEdgeInWfmValue = 1;
        private const int SecondEdgeInWfmForTwoChMeasurementValue = 0;

        /// <summary>
        /// Types whose units follow the channel's units; UpdateUnits rebuilds exactly these, plus
        /// RiseRate and FallRate separately. Percent, seconds and hertz types are absent because
        /// their units are fixed when the dictionary is built.
        /// </summary>
        private static readonly List<ScopeMeasurementType> _measurementsWithVoltageUnits =
            new List<ScopeMeasurementType>
                {
                    ScopeMeasurementType.Amplitude,
                    ScopeMeasurementType.PeakToPeak,
                    ScopeMeasurementType.VHigh,
                    ScopeMeasurementType.VLow,
                    ScopeMeasurementType.Maximum,
                    ScopeMeasurementType.Minimum,
                    ScopeMeasurementType.HighReference,
                    ScopeMeasurementType.MidReference,
                    ScopeMeasurementType.LowReference,
                    ScopeMeasurementType.Rms,
                    ScopeMeasurementType.Mean,
                    ScopeMeasurementType.Median,
                    ScopeMeasurementType.CycleRms,
                    ScopeMeasurementType.CycleMean,
                    ScopeMeasurementType.CrossPointVoltage,
                    ScopeMeasurementType.FFTHighestToneAmplitude
                };

        /// <summary>
        /// Types that can take a second channel's samples in Update. CrossPointVoltage is also in
        /// the voltage-units list, so it changes units with the channel and also uses another
        /// channel.
        /// </summary>
        private static readonly List<ScopeMeasurementType> _twoChannelMeasurements =
            new List<ScopeMeasurementType>
                {
                    ScopeMeasurementType.DeltaTime,
                    ScopeMeasurementType.SetupTime,
                    ScopeMeasurementType.HoldTime,
                    ScopeMeasurementType.CrossPointVoltage
                };

        /// <summary>
        /// Display order, and the set of types EnableDefaultMeasurements touches. It names the same
        /// 34 types as CreateMeasurementDictionary, each once; a type listed here but missing from
        /// the dictionary makes CreateMeasurementList throw KeyNotFoundException. Being an instance
        /// field initializer, it is set before either constructor body runs.
        /// </summary>
        private readonly List<ScopeMeasurementType> _measurementOrdering = new List<ScopeMeasurementType>
        {
            ScopeMeasurementType.Amplitude,
            ScopeMeasurementType.PeakToPeak,
            ScopeMeasurementType.VHigh,
            ScopeMeasurementType.VLow,
            ScopeMeasurementType.Maximum,
            ScopeMeasurementType.Minimum,
            ScopeMeasurementType.HighReference,
            ScopeMeasurementType.MidReference,
            ScopeMeasurementType.LowReference,
            ScopeMeasurementType.PositiveUndershoot,
            ScopeMeasurementType.NegativeUndershoot,
            ScopeMeasurementType.PositiveOvershoot,
            ScopeMeasurementType.NegativeOvershoot,
            ScopeMeasurementType.Rms,
            ScopeMeasurementType.Mean,
            ScopeMeasurementType.Median,
            ScopeMeasurementType.CycleRms,
            ScopeMeasurementType.CycleMean,
            ScopeMeasurementType.CrossPointVoltage,
            ScopeMeasurementType.Period,
            ScopeMeasurementType.Frequency,
            ScopeMeasurementType.PositiveDutyCycle,
            ScopeMeasurementType.NegativeDutyCycle,
            ScopeMeasurementType.PositivePulseWidth,
            ScopeMeasurementType.NegativePulseWidth,
            ScopeMeasurementType.RiseTime,
            ScopeMeasurementType.FallTime,
            ScopeMeasurementType.DeltaTime,
            ScopeMeasurementType.SetupTime,
            ScopeMeasurementType.HoldTime,
            ScopeMeasurementType.RiseRate,
            ScopeMeasurementType.FallRate,
            ScopeMeasurementType.FFTHighestToneFrequency,
            ScopeMeasurementType.FFTHighestToneAmplitude
        };

        /// <summary>
        /// Owner of the Measurement objects, keyed by type. Update writes statistics through it,
        /// and the cloning constructor copies it entry by entry.
        /// </summary>
        private readonly IDictionary<ScopeMeasurementType, Measurement> _measurementForMeasurementType;
        /// <summary>
        /// The same Measurement objects as the dictionary, in _measurementOrdering order; built
        /// once per instance and never rebuilt.
        /// </summary>
        private readonly IList<Measurement> _measurements;
        private readonly MeasurementSettings _measurementSettings;
        /// <summary>
        /// Last samples fetched from a second channel. It starts empty, is overwritten for each
        /// two-channel type handled in Update, and otherwise keeps its value between calls.
        /// </summary>
        private double[] _otherChannelData = new double[0];

        /// <summary>
        /// Builds the dictionary before the list because CreateMeasurementList reads the
        /// dictionary. With enableStartupMeasurements set, only Frequency and Amplitude are
        /// switched on; nothing else is switched off here.
        /// </summary>
        public HardwareChannelMeasurementCollection(
            MeasurementSettings measurementSettings,
            Units units,
            bool enableStartupMeasurements,
            string defaultOtherChannelName)
        {
            this._measurementForMeasurementType = CreateMeasurementDictionary(units, defaultOtherChannelName);
            this._measurements = this.CreateMeasurementList();
            this._measurementSettings = measurementSettings;
            if (enableStartupMeasurements)
            {
                this._measurementForMeasurementType[ScopeMeasurementType.Frequency].Statistics.Enabled.CurrentValue = true;
                this._measurementForMeasurementType[ScopeMeasurementType.Amplitude].Statistics.Enabled.CurrentValue = true;
            }
        }

        /// <summary>
        /// Gives the copy its own entries by calling Duplicate on each Measurement instead of
        /// sharing references, then builds a fresh ordered list over those copies. The
        /// MeasurementSettings object is shared with the source rather than copied.
        /// _otherChannelData starts empty again.
        /// </summary>
        private HardwareChannelMeasurementCollection(
            HardwareChannelMeasurementCollection clone,
            bool enableStartupMeasurements)
        {
            this._measurementForMeasurementType = new Dictionary<ScopeMeasurementType, Measurement>();
            foreach (var key in clone._measurementForMeasurementType.Keys)
            {
                this._measurementForMeasurementType.Add(key, clone._measurementForMeasurementType[key].Duplicate());
            }

            this._measurements = this.CreateMeasurementList();
            this._measurementSettings = clone._measurementSettings;
            if (enableStartupMeasurements)
            {
                this._measurementForMeasurementType[ScopeMeasurementType.Frequency].Statistics.Enabled.CurrentValue = true;
                this._measurementForMeasurementType[ScopeMeasurementType.Amplitude].Statistics.Enabled.CurrentValue = true;
            }
        }
        
        /// <summary>
        /// Exposes the ordered list; its items are the same objects Update writes statistics into.
        /// </summary>
        public override IList<Measurement> Measurements => this._measurements;

        /// <summary>
        /// Builds a new dictionary on every get, filtered to the two-channel types, whose values
        /// are the shared Measurement objects. Update reads it once for the loop and once more per
        /// iteration to fetch the other channel's name.
        /// </summary>
        private IDictionary<ScopeMeasurementType, Measurement> MeasurementForTwoChannelMeasurementType
        {
            get
            {
                return this._measurementForMeasurementType.
                    Where(item => _twoChannelMeasurements.Contains(item.Key)).
                    ToDictionary(dict => dict.Key, dict => dict.Value);
            }
        }

        /// <summary>
        /// Recomputes every measurement from current waveform data. measurementTimeRange is used as
        /// absolute time for Screen gating and as an offset from the record's centre for Custom
        /// gating; Record gating ignores it for this channel.
        /// </summary>
        public void Update(
            IRelativeWaveformAttribute<double> recordWaveform,
            IRelativeWaveformAttribute<double> mainGraphWaveform,
            IRange measurementTimeRange,
            IEnumerable<ITimeDomainChannel> otherChannels)
        {
            double[] dataForMeasurement;
            double sampleInterval;
            double startTime;
            // Screen cuts the main-graph waveform to the range. Record takes the whole record
            // uncut. Custom cuts the record to the shifted range and raises or clears the
            // gating-position notifications. An unknown gating value returns before any statistics
            // change.
            Gating gating = this._measurementSettings.Gating.CurrentValue;
            switch (gating)
            {
                case Gating.Screen:
                    dataForMeasurement = this.GetWaveformDataInRange(mainGraphWaveform, measurementTimeRange);
                    sampleInterval = mainGraphWaveform.CurrentValue.SampleInterval;
                    startTime = mainGraphWaveform.CurrentValue.StartTime;
                    break;
                case Gating.Record:
                    RelativeWaveform<double> recordRelativeWaveform = recordWaveform.CurrentValue;
                    dataForMeasurement = recordRelativeWaveform.GetData();
                    sampleInterval = recordRelativeWaveform.SampleInterval;
                    startTime = recordRelativeWaveform.StartTime;
                    break;
                case Gating.Custom:
                    dataForMeasurement = this.GetWaveformDataInRange(
                        recordWaveform,
                        this.GetWaveformTimeRangeFromCustomGatedTimeRange(measurementTimeRange, recordWaveform.CurrentValue),
                        true);
                    sampleInterval = recordWaveform.CurrentValue.SampleInterval;
                    startTime = recordWaveform.CurrentValue.StartTime;
                    break;
                default:
                    return;
            }

            // With no samples in range, statistics keep their previous values instead of being fed
            // from an empty array.
            if (dataForMeasurement.Length == 0)
            {
                return;
            }

            // The acquisition mode always comes from the main-graph waveform, even when the
            // samples come from the record under Record or Custom gating.
            var allMeasurements = this.GetWaveformMeasurements(
                dataForMeasurement,
                startTime,
                sampleInterval,
                mainGraphWaveform.AcquisitionMode);

            // For each two-channel type, looks up the channel named by its OtherChannelName with
            // an exact, case-sensitive string match, taking the first match. An empty name, no
            // match or a disabled channel means no second-channel data is set for that type.
            foreach (var measurement in this.MeasurementForTwoChannelMeasurementType)
            {
                var otherChannelName = this.MeasurementForTwoChannelMeasurementType[measurement.Key].OtherChannelName.CurrentValue;
                if (!string.IsNullOrEmpty(otherChannelName))
                {
                    var secondChannel = otherChannels
                        .Where(ch => ch.Name.CurrentValue.Equals(otherChannelName))
                        .FirstOrDefault();

                    if (secondChannel != null)
                    {
                        if (secondChannel.Enabled.CurrentValue)
                        {
                            // The other channel is sliced the same way as this one: Screen uses
                            // its displayed waveform, while Record and Custom use its raw record
                            // data.
                            gating = this._measurementSettings.Gating.CurrentValue;
                            switch (gating)
                            {
                                case Gating.Screen:
                                    this._otherChannelData = this.GetWaveformDataInRange(secondChannel.Waveform, measurementTimeRange);
                                    break;
                                case Gating.Record:
                                    this._otherChannelData = secondChannel.RawData.CurrentValue.GetData();
                                    break;
                                case Gating.Custom:
                                    this._otherChannelData = this.GetWaveformDataInRange(
                                        secondChannel.RawData,
                                        this.GetWaveformTimeRangeFromCustomGatedTimeRange(
                                            measurementTimeRange,
                                            secondChannel.RawData.CurrentValue),
                                        true);
                                    break;
                                default:
                                    return;
                            }

                            // Second-channel data is passed only when its sample count equals the
                            // one measured here. For example, 1000 samples here and 998 there
                            // means the second channel is skipped for that type, while
                            // _otherChannelData still holds the 998 samples.
                            if (allMeasurements.WaveformLength == this._otherChannelData.Length)
                            {
                                switch (measurement.Key)
                                {
                                    case ScopeMeasurementType.DeltaTime:
                                        allMeasurements.SetDeltaTimeMeasurementSecondChannelData(this._otherChannelData);
                                        break;
                                    case ScopeMeasurementType.SetupTime:
                                        allMeasurements.SetSetupTimeMeasurementSecondChannelData(this._otherChannelData);
                                        break;
                                    case ScopeMeasurementType.HoldTime:
                                        allMeasurements.SetHoldTimeMeasurementSecondChannelData(this._otherChannelData);
                                        break;
                                    case ScopeMeasurementType.CrossPointVoltage:
                                        allMeasurements.SetCrossPointMeasurementSecondChannelData(this._otherChannelData);
                                        break;
                                }
                            }
                        }
                    }
                }
            }

            foreach (var measurementType in this._measurementForMeasurementType.Keys)
            {
                // Every type gets a value from the indexer, whether or not its Enabled flag is
                // set; this method does not filter on Enabled.
                this._measurementForMeasurementType[measurementType].Statistics.UpdateWithValue(allMeasurements[measurementType]);
            }
        }

        /// <summary>
        /// Returns a separate collection through the cloning constructor; see it for what is shared
        /// and what is duplicated.
        /// </summary>
        public HardwareChannelMeasurementCollection Duplicate(bool enableStartupMeasurements)
        {
            return new HardwareChannelMeasurementCollection(this, enableStartupMeasurements);
        }

        /// <summary>
        /// Unlike the constructors, this sets every type explicitly, so it also switches off
        /// anything enabled earlier. Iterating _measurementOrdering covers every dictionary key.
        /// </summary>
        public void EnableDefaultMeasurements(bool enableStartupMeasurements)
        {
            foreach (var measurementType in this._measurementOrdering)
            {
                // For startup measurements, only enable Amplitude and Frequency.
                // Otherwise, disable all measurements.
                var enableMeasurementType = enableStartupMeasurements &&
                    (measurementType == ScopeMeasurementType.Amplitude ||
                    measurementType == ScopeMeasurementType.Frequency);

                this._measurementForMeasurementType[measurementType].Statistics.Enabled.CurrentValue = enableMeasurementType;
            }
        }

        /// <summary>
        /// Only voltage-like types and the two rate types follow the new units; time, frequency and
        /// percent types keep the units set at construction. A new units object is created for each
        /// measurement.
        /// </summary>
        public void UpdateUnits(Units units)
        {
            foreach (var measurementType in _measurementsWithVoltageUnits)
            {
                this._measurementForMeasurementType[measurementType].UpdateUnits(UnitsFactory.CreateMetricUnits(units));
            }

            // Rates are rebuilt from the new channel units together with Units.Second, using the
            // same call the dictionary uses at construction.
            this._measurementForMeasurementType[ScopeMeasurementType.RiseRate].UpdateUnits(
                UnitsFactory.CreateMetricUnits(units, Units.Second, true));

            this._measurementForMeasurementType[ScopeMeasurementType.FallRate].UpdateUnits(
                UnitsFactory.CreateMetricUnits(units, Units.Second, true));
        }

        /// <summary>
        /// Static, so it can run before any instance field is assigned. Each entry gets a display
        /// string, icon key, units, formatting mode, digit count and an identifier string. Only the
        /// four two-channel types receive settings information.
        /// </summary>
        private static IDictionary<ScopeMeasurementType, Measurement> CreateMeasurementDictionary(
            Units units,
            string defaultOtherChannelName)
        {
            // DeltaTime and CrossPointVoltage are given this one instance with
            // OtherChannelType.Default. SetupTime and HoldTime share the Clock instance below.
            // Both start with defaultOtherChannelName.
            var deltaTimeMeasurementSettingsInformation = new AdvancedMeasurementSettingsInformation(
                OtherChannelType.Default,
                defaultOtherChannelName);
            var clock2chMeasurementSettingsInformation = new AdvancedMeasurementSettingsInformation(
                OtherChannelType.Clock,
                defaultOtherChannelName);

            return new Dictionary<ScopeMeasurementType, Measurement>
            {
                { ScopeMeasurementType.Period, new Measurement(Strings.Period, "PeriodIcon", UnitsFactory.CreateMetricUnits(Units.Second), _secondsFormattingMode, SecondsNumberOfDigits, "Scope.Measurement.Period") },
                { ScopeMeasurementType.Frequency, new Measurement(Strings.Frequency, "FrequencyIcon", UnitsFactory.CreateMetricUnits(Units.Hertz), _hertzFormattingMode, HertzNumberOfDigits, "Scope.Measurement.Frequency") },
                { ScopeMeasurementType.PositivePulseWidth, new Measurement(Strings.PositivePulseWidth, "PositivePulseWidthIcon", UnitsFactory.CreateMetricUnits(Units.Second), _secondsFormattingMode, SecondsNumberOfDigits, "Scope.Measurement.PositivePulseWidth") },
                { ScopeMeasurementType.NegativePulseWidth, new Measurement(Strings.NegativePulseWidth, "NegativePulseWidthIcon", UnitsFactory.CreateMetricUnits(Units.Second), _secondsFormattingMode, SecondsNumberOfDigits, "Scope.Measurement.NegativePulseWidth") },
                { ScopeMeasurementType.PositiveDutyCycle, new Measurement(Strings.PositiveDutyCycle, "PositiveDutyCycleIcon", UnitsFactory.CreateMetricUnits(Units.Percent), _percentFormattingMode, PercentNumberOfDigits, "Scope.Measurement.PositiveDutyCycle") },
                { ScopeMeasurementType.NegativeDutyCycle, new Measurement(Strings.NegativeDutyCycle, "NegativeDutyCycleIcon", UnitsFactory.CreateMetricUnits(Units.Percent), _percentFormattingMode, PercentNumberOfDigits, "Scope.Measurement.NegativeDutyCycle") },
                { ScopeMeasurementType.RiseTime, new Measurement(Strings.RiseTime, "RiseTimeIcon", UnitsFactory.CreateMetricUnits(Units.Second), _secondsFormattingMode, SecondsNumberOfDigits, "Scope.Measurement.RiseTime") },
                { ScopeMeasurementType.FallTime, new Measurement(Strings.FallTime, "FallTimeIcon", UnitsFactory.CreateMetricUnits(Units.Second), _secondsFormattingMode, SecondsNumberOfDigits, "Scope.Measurement.FallTime") },
                { ScopeMeasurementType.RiseRate, new Measurement(Strings.RiseRate, "RiseRateIcon", UnitsFactory.CreateMetricUnits(units, Units.Second, true), _voltsFormattingMode, VoltsNumberOfDigits, "Scope.Measurement.RiseRate") },
                { ScopeMeasurementType.FallRate, new Measurement(Strings.FallRate, "FallRateIcon", UnitsFactory.CreateMetricUnits(units, Units.Second, true), _voltsFormattingMode, VoltsNumberOfDigits, "Scope.Measurement.FallRate") },
                { ScopeMeasurementType.VHigh, new Measurement(Strings.HighMeasurement, "HighIcon", UnitsFactory.CreateMetricUnits(units), _voltsFormattingMode, VoltsNumberOfDigits, "Scope.Measurement.High") },
                { ScopeMeasurementType.VLow, new Measurement(Strings.LowMeasurement, "LowIcon", UnitsFactory.CreateMetricUnits(units), _voltsFormattingMode, VoltsNumberOfDigits, "Scope.Measurement.Low") },
                { ScopeMeasurementType.Amplitude, new Measurement(Strings.Amplitude, "AmplitudeIcon", UnitsFactory.CreateMetricUnits(units), _voltsFormattingMode, VoltsNumberOfDigits, "Scope.Measurement.Amplitude") },
                { ScopeMeasurementType.Maximum, new Measurement(Strings.MaximumMeasurement, "MaximumIcon",UnitsFactory.CreateMetricUnits(units), _voltsFormattingMode, VoltsNumberOfDigits, "Scope.Measurement.Maximum") },
                { ScopeMeasurementType.Minimum, new Measurement(Strings.MinimumMeasurement, "MinimumIcon", UnitsFactory.CreateMetricUnits(units), _voltsFormattingMode, VoltsNumberOfDigits, "Scope.Measurement.Minimum") },
                { ScopeMeasurementType.PeakToPeak, new Measurement(Strings.PeakToPeak, "PeakToPeakIcon", UnitsFactory.CreateMetricUnits(units), _voltsFormattingMode, VoltsNumberOfDigits, "Scope.Measurement.PeakToPeak") },
                { ScopeMeasurementType.PositiveUndershoot, new Measurement(Strings.PositiveUndershoot, "PositiveUndershootIcon", UnitsFactory.CreateMetricUnits(Units.Percent), _percentFormattingMode, PercentNumberOfDigits, "Scope.Measurement.PositiveUndershoot") },
                { ScopeMeasurementType.NegativeUndershoot, new Measurement(Strings.NegativeUndershoot, "NegativeUndershootIcon", UnitsFactory.CreateMetricUnits(Units.Percent), _percentFormattingMode, PercentNumberOfDigits, "Scope.Measurement.NegativeUndershoot") },
                { ScopeMeasurementType.PositiveOvershoot, new Measurement(Strings.PositiveOvershoot, "PositiveOvershootIcon", UnitsFactory.CreateMetricUnits(Units.Percent), _percentFormattingMode, PercentNumberOfDigits, "Scope.Measurement.PositiveOvershoot") },
                { ScopeMeasurementType.NegativeOvershoot, new Measurement(Strings.NegativeOvershoot, "NegativeOvershootIcon", UnitsFactory.CreateMetricUnits(Units.Percent), _percentFormattingMode, PercentNumberOfDigits, "Scope.Measurement.NegativeOvershoot") },
                { ScopeMeasurementType.Rms, new Measurement(Strings.RMS, "RMSIcon",  UnitsFactory.CreateMetricUnits(units), _voltsFormattingMode, VoltsNumberOfDigits, "Scope.Measurement.RMS") },
                { ScopeMeasurementType.Mean, new Measurement(Strings.MeanMeasurement, "MeanIcon",  UnitsFactory.CreateMetricUnits(units), _voltsFormattingMode, VoltsNumberOfDigits, "Scope.Measurement.Mean") },
                { ScopeMeasurementType.Median, new Measurement(Strings.Median, "MedianIcon",  UnitsFactory.CreateMetricUnits(units), _voltsFormattingMode, VoltsNumberOfDigits, "Scope.Measurement.Median") },
                { ScopeMeasurementType.CycleRms, new Measurement(Strings.CycleRMS, "CycleRMSIcon", UnitsFactory.CreateMetricUnits(units), _voltsFormattingMode, VoltsNumberOfDigits, "Scope.Measurement.CycleRMS") },
                { ScopeMeasurementType.CycleMean, new Measurement(Strings.CycleMean, "CycleMeanIcon", UnitsFactory.CreateMetricUnits(units), _voltsFormattingMode, VoltsNumberOfDigits, "Scope.Measurement.CycleMean") },
                { ScopeMeasurementType.LowReference, new Measurement(Strings.LowRefVolts, "LowReferenceVoltsIcon", UnitsFactory.CreateMetricUnits(units), _voltsFormattingMode, VoltsNumberOfDigits, "Scope.Measurement.LowRef") },
                { ScopeMeasurementType.MidReference, new Measurement(Strings.MidRefVolts, "MidReferenceVoltsIcon",UnitsFactory.CreateMetricUnits(units), _voltsFormattingMode, VoltsNumberOfDigits, "Scope.Measurement.MidRef") },
                { ScopeMeasurementType.HighReference, new Measurement(Strings.HighRefVolts, "HighReferenceVoltsIcon", UnitsFactory.CreateMetricUnits(units), _voltsFormattingMode, VoltsNumberOfDigits, "Scope.Measurement.HighRef") },
                { ScopeMeasurementType.DeltaTime, new Measurement(Strings.DeltaTime, "DeltaTimeIcon", UnitsFactory.CreateMetricUnits(Units.Second), _secondsFormattingMode, SecondsNumberOfDigits, "Scope.Measurement.DeltaTime", deltaTimeMeasurementSettingsInformation) },
                { ScopeMeasurementType.SetupTime, new Measurement(Strings.SetupTime, "SetupTimeIcon", UnitsFactory.CreateMetricUnits(Units.Second), _secondsFormattingMode, SecondsNumberOfDigits, "Scope.Measurement.SetupTime", clock2chMeasurementSettingsInformation) },
                { ScopeMeasurementType.HoldTime, new Measurement(Strings.HoldTime, "HoldTimeIcon", UnitsFactory.CreateMetricUnits(Units.Second), _secondsFormattingMode, SecondsNumberOfDigits, "Scope.Measurement.HoldTime", clock2chMeasurementSettingsInformation) },
                { ScopeMeasurementType.CrossPointVoltage, new Measurement(Strings.CrosspointVoltage, "CrosspointVoltageIcon", UnitsFactory.CreateMetricUnits(units), _voltsFormattingMode, VoltsNumberOfDigits, "Scope.Measurement.CrosspointVoltage", deltaTimeMeasurementSettingsInformation) },
                { ScopeMeasurementType.FFTHighestToneFrequency, new Measurement(Strings.FFTHighestToneFrequency, "FFTHighestToneFrequencyIcon", UnitsFactory.CreateMetricUnits(Units.Hertz), _hertzFormattingMode, HertzNumberOfDigits, "Scope.Measurement.FFTHighestToneFrequency") },
                { ScopeMeasurementType.FFTHighestToneAmplitude, new Measurement(Strings.FFTHighestToneAmplitude, "FFTHighestToneAmplitudeIcon", UnitsFactory.CreateMetricUnits(units), _voltsFormattingMode, VoltsNumberOfDigits, "Scope.Measurement.FFTHighestToneAmplitude") },
            };
        }

        /// <summary>
        /// Maps a time range onto sample indices and returns the samples between them. The start
        /// index rounds up and the end index rounds down, both measured from StartTimeWithOffset.
        /// For example, a 10-sample waveform starting at 0 with a 1 ms interval and a range of 2.5
        /// ms to 7.1 ms gives start ceil(2.5)=3 and end floor(7.1)=7, so samples 3 through 7 are
        /// returned.
        /// </summary>
        private double[] GetWaveformDataInRange(
            IRelativeWaveformAttribute<double> waveformAttribute,
            IRange measurementTimeRange,
            bool reportOutOfRangeWarning = false)
        {
            NationalInstruments.Verifier.VerifyArgumentIsNotNull(waveformAttribute, nameof(waveformAttribute));
            NationalInstruments.Verifier.VerifyArgumentIsNotNull(measurementTimeRange, nameof(measurementTimeRange));

            // Peak-detect data is handled as pairs, so a single sample is too short and the index
            // bounds are aligned to pair boundaries below.
            bool isPeakDetectMode = waveformAttribute.AcquisitionMode == AcquisitionMode.PeakDetect;

            RelativeWaveform<double> waveform = waveformAttribute.CurrentValue;
            double[] waveformData = waveform.GetData();

            int minLength = waveformAttribute.AcquisitionMode == AcquisitionMode.PeakDetect ? 2 : 1;
            if (waveformData.Length < minLength)
            {
                return new double[0];
            }

            // Only Custom gating asks for the out-of-range notifications; Screen gating calls
            // without them.
            if (reportOutOfRangeWarning)
            {
                this.ValidateMeasurementTimeRange(measurementTimeRange, waveform, waveformData);
            }

            int lastValidIndexInWfm = waveformData.Length - 1;
            int waveformStartIndex = (int)Math.Ceiling(
                (measurementTimeRange.Minimum - waveform.StartTimeWithOffset) / waveform.SampleInterval);
            if (isPeakDetectMode)
            {
                // need to make sure the waveform indices are even number, for the use of MIN_MAX start and end.
                waveformStartIndex = Utilities.CoerceToMultipleOfDivisor(waveformStartIndex, 2, false);
            }

            // Clamping keeps the start inside the array, so a range entirely past the end still
            // yields the last sample rather than nothing.
            waveformStartIndex = MathUtility.CoerceIntoRange(0, lastValidIndexInWfm, waveformStartIndex);

            int waveformEndIndex = (int)Math.Floor(
                (measurementTimeRange.Maximum - waveform.StartTimeWithOffset) / waveform.SampleInterval);
            // The end index is clamped to at least the start index, so the slice holds at least
            // one sample.
            waveformEndIndex = MathUtility.CoerceIntoRange(waveformStartIndex, lastValidIndexInWfm, waveformEndIndex);
            if (isPeakDetectMode)
            {
                // Need to make sure the waveform indices are even number, for the use of MIN_MAX start and end.
                waveformEndIndex = Utilities.CoerceToMultipleOfDivisor(waveformEndIndex, 2, false) + 1;

                // Make sure the endindex is valid after aligning to MIN_MAX pair.
                if (waveformEndIndex > lastValidIndexInWfm)
                {
                    waveformEndIndex -= 2;
                }

                if (waveformEndIndex < waveformStartIndex)
                {
                    waveformEndIndex = waveformStartIndex;
                }
            }

            int waveformLength = waveformEndIndex - waveformStartIndex + 1;

            // if the entire waveform is valid in the visible time region, return the original waveform
            // otherwise create a custom waveform from the copy of the valid region.
            double[] waveformInVisibleTimeRegion;
            // When the slice covers the whole waveform, the array from GetData is returned as is,
            // without copying.
            if (waveformLength == waveformData.Length)
            {
                waveformInVisibleTimeRegion = waveformData;
            }
            else if (waveformLength == 0)
            {
                waveformInVisibleTimeRegion = new double[0];
            }
            else
            {
                waveformInVisibleTimeRegion = new double[waveformLength];
                // A partial slice is copied into a new array of exactly waveformLength samples.
                Array.Copy(waveformData, waveformStartIndex, waveformInVisibleTimeRegion, 0, waveformLength);
            }

            return waveformInVisibleTimeRegion;
        }

        /// <summary>
        /// Checks each bound separately and sets or clears its own notification. The upper limit is
        /// the time of the last sample; for example, 10 samples at 1 ms from 0 end at 9 ms, so a
        /// range maximum of 9.5 ms raises the greater-than-maximum notification.
        /// </summary>
        private void ValidateMeasurementTimeRange(IRange measurementTimeRange, RelativeWaveform<double> waveform, double[] waveformData)
        {
            if (measurementTimeRange.Minimum < waveform.StartTimeWithOffset)
            {
                this._measurementSettings.NotifyGatingPositionLessThanMinimum();
            }
            else
            {
                this._measurementSettings.ClearGatingPositionLessThanMinimumNotification();
            }

            if (measurementTimeRange.Maximum >
                waveform.StartTimeWithOffset + waveform.SampleInterval * (waveformData.Length - 1))
            {
                this._measurementSettings.NotifyGatingPositionGreaterThanMaximum();
            }
            else
            {
                this._measurementSettings.ClearGatingPositionGreaterThanMaximumNotification();
            }
        }

        /// <summary>
        /// Needs _measurementForMeasurementType assigned first; both constructors do that before
        /// calling it.
        /// </summary>
        private IList<Measurement> CreateMeasurementList()
        {
            var measurements = new List<Measurement>();
            foreach (var type in this._measurementOrdering)
            {
                measurements.Add(this._measurementForMeasurementType[type]);
            }

            return measurements;
        }

        /// <summary>
        /// Only PeakDetect selects the peak-detect measurement type; every other acquisition mode
        /// is measured as sample mode. Both paths receive the same settings, start time and
        /// interval.
        /// </summary>
        private IWaveformMeasurements GetWaveformMeasurements(double[] dataForMeasurement, double startTime, double sampleInterval, AcquisitionMode acquisitionMode)
        {
            return acquisitionMode == AcquisitionMode.PeakDetect
                ? WaveformMeasurementsFactory.GetWaveformMeasurements(WaveformTypes.PeakDetectMode, dataForMeasurement, this._measurementSettings, startTime, sampleInterval)
                : WaveformMeasurementsFactory.GetWaveformMeasurements(WaveformTypes.SampleMode, dataForMeasurement, this._measurementSettings, startTime, sampleInterval);
        }

        /// <summary>
        /// Treats the custom range as an offset from the time of the waveform's middle sample. For
        /// example, a start of 0, 1001 samples and a 1 µs interval give a centre of 500 µs, so a
        /// custom range of -100 µs to 100 µs becomes 400 µs to 600 µs. The units are carried over
        /// unchanged.
        /// </summary>
        private IRange GetWaveformTimeRangeFromCustomGatedTimeRange(IRange customGatedTimeRange, RelativeWaveform<double> waveform)
        {
            double offsetForWaveformCenter = waveform.StartTimeWithOffset + ((waveform.SampleCount - 1) * waveform.SampleInterval) / 2.0;
            return RangeFactory.CreateDoubleRange(
                customGatedTimeRange.Minimum + offsetForWaveformCenter,
                customGatedTimeRange.Maximum + offsetForWaveformCenter,
                customGatedTimeRange.Units);
        }
    }
}
