/*
 * Maps scope panels, commands, channel and math channel properties, acquisition, timing and
 * trigger timing fields, measurement settings and individual measurements to fixed dotted strings.
 * Every value begins with Scope.; panel and command keys use two segments, while per-setting keys
 * insert an area segment such as Channel, MathChannel, Timing or Measurement. The class holds only
 * compile-time constants, so it has no state and no call order. No two constants share a value, so
 * each constant names a distinct key, and changing a value makes it a different key to anything
 * that compares it.
 */
namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>Holds the help strings for the help service.</summary>
    internal static class HelpIdentifier
    {
        /// <summary>
        /// Panel keys such as this one, TriggerSettings, FFTChannelSettings and MathChannelSettings
        /// are two-segment strings whose last segment is the constant name verbatim.
        /// </summary>
        public const string HorizontalSettings = "Scope.HorizontalSettings";

        // Acquisition identifiers
        public const string TriggerSettings = "Scope.TriggerSettings";

        // FFT Channel identifiers
        public const string FFTChannelSettings = "Scope.FFTChannelSettings";

        // MathChannel identifiers
        public const string MathChannelSettings = "Scope.MathChannelSettings";

        // Scope Visa Control Identifiers
        public const string Run = "Scope.Run";

        /// <summary>
        /// Command keys from RunSingle through ClearDisplay follow the same two-segment pattern,
        /// with the constant name copied unchanged after Scope.
        /// </summary>
        public const string RunSingle = "Scope.RunSingle";
        public const string SetupActions = "Scope.SetupActions";
        public const string AddMathChannel = "Scope.AddMathChannel";
        public const string AddFFTChannel = "Scope.AddFFTChannel";
        public const string GraphConfiguration = "Scope.GraphConfiguration";
        public const string ClearDisplay = "Scope.ClearDisplay";

        // GraphConfigurationViewModel identifiers
        public const string AxisConfiguration = "Scope.AxisConfiguration";

        public const string XAxisConfiguration = "Scope.XAxisConfiguration";
        public const string YAxisConfiguration = "Scope.YAxisConfiguration";
        public const string ZoomToFit = "Scope.ZoomToFit";
        /// <summary>
        /// SelectedChannel and SelectedFFTChannel differ from SelectedChannelName and
        /// SelectedFFTChannelName further down only by the Name suffix, so swapping one for the
        /// other selects a different key.
        /// </summary>
        public const string SelectedChannel = "Scope.SelectedChannel";
        public const string SelectedFFTChannel = "Scope.SelectedFFTChannel";

        // Measurement Statistics Control Identifiers
        public const string MeasurementStatisticsConfiguration = "Scope.MeasurementStatisticsConfiguration";
        /// <summary>
        /// The statistics keys have no dot after Measurement, so they sit outside the
        /// Scope.Measurement. area that the individual measurement keys use. A plain prefix test on
        /// Scope.Measurement would still match them, while a test on Scope.Measurement. with the
        /// dot would not.
        /// </summary>
        public const string MeasurementStatisticsSettings = "Scope.MeasurementStatisticsSettings";
        public const string ResetMeasurementStatistics = "Scope.ResetMeasurementStatistics";
        public const string MeasurementTableOptions = "Scope.MeasurementTableOptions";

        // Acquisition Settings Identifier
        public const string SamplingMode = "Scope.AcquisitionSettings.SamplingMode";

        /// <summary>
        /// Desired and coerced forms of a setting get separate keys, as with SamplingMode and
        /// CoercedSamplingMode here and AcquisitionMode and CoercedAcquisitionMode below.
        /// </summary>
        public const string CoercedSamplingMode = "Scope.AcquisitionSettings.CoercedSamplingMode";
        public const string AveragingCount = "Scope.AcquisitionSettings.AveragingCount";
        public const string NumberOfAverages = "Scope.AcquisitionSettings.NumberOfAverages";
        public const string ResetNumberOfAverages = "Scope.AcquisitionSettings.ResetNumberOfAverages";
        /// <summary>
        /// Inside this class the simple names AcquisitionMode, SamplingMode, InputImpedance and
        /// Gating resolve to these string constants rather than to the same-named enums in the
        /// Scope namespace, so code added here that needs those enums must qualify them.
        /// </summary>
        public const string AcquisitionMode = "Scope.AcquisitionSettings.AcquisitionMode";
        public const string CoercedAcquisitionMode = "Scope.AcquisitionSettings.CoercedAcquisitionMode";
        public const string RISAverages = "Scope.AcquisitionSettings.RISAverages";

        // Channel Settings Identifier
        public const string Bandwidth = "Scope.Channel.Bandwidth";

        public const string BandwidthIndicator = "Scope.Channel.BandwidthIndicator";
        public const string DisplayMode = "Scope.Channel.DisplayMode";
        public const string InputImpedance = "Scope.Channel.InputImpedance";
        public const string SelectedProbeAttenuation = "Scope.Channel.SelectedProbeAttenuation";
        public const string CustomProbeAttenuation = "Scope.Channel.CustomProbeAttenuation";
        public const string VerticalCoupling = "Scope.Channel.VerticalCoupling";
        public const string VerticalOffset = "Scope.Channel.VerticalOffset";
        public const string VerticalPosition = "Scope.Channel.VerticalPosition";
        public const string VoltsPerDiv = "Scope.Channel.VoltsPerDiv";
        public const string VerticalRange = "Scope.Channel.VerticalRange";
        public const string RawData = "Scope.Channel.RawData";
        /// <summary>
        /// Waveform, RawData and ThumbnailWaveform have twins under Scope.MathChannel. below; only
        /// the area segment tells a physical channel key from its math channel counterpart.
        /// </summary>
        public const string Waveform = "Scope.Channel.Waveform";
        public const string ThumbnailWaveform = "Scope.Channel.ThumbnailWaveform";
        public const string DisplayColor = "Scope.Channel.DisplayColor";
        /// <summary>
        /// The value is Scope.Channel.ZIndex: the Channel part of the constant name becomes the
        /// area segment, making this the only key in this block whose last segment differs from its
        /// constant name.
        /// </summary>
        public const string ChannelZIndex = "Scope.Channel.ZIndex";

        // Math Index Identifiers
        public const string MathIndex = "Scope.MathIndex";

        // Timing Settings Identifiers
        public const string DefaultConfiguration = "Scope.DefaultConfiguration";

        /// <summary>
        /// AutoSetup through EnableProbeCompensation use the two-segment Scope.Name form; keys
        /// under the Scope.Timing. area begin at DataDisplay.
        /// </summary>
        public const string AutoSetup = "Scope.AutoSetup";
        public const string FetchCompleted = "Scope.FetchCompleted";
        public const string SelectedChannelName = "Scope.SelectedChannelName";
        public const string SelectedFFTChannelName = "Scope.SelectedFFTChannelName";
        public const string CoercedInterpolationMode = "Scope.CoercedInterpolationMode";
        /// <summary>
        /// Together with CoercedInterpolationMode, this follows the desired and coerced pair
        /// pattern of the acquisition keys.
        /// </summary>
        public const string DesiredInterpolationMode = "Scope.DesiredInterpolationMode";
        public const string ResetAllStatisticsFlag = "Scope.ResetAllStatisticsFlag";

        public const string EnableProbeCompensation = "Scope.EnableProbeCompensation";

        // MathChannel Identifiers
        public const string MathChannelSourceA = "Scope.MathChannel.SourceA";

        public const string MathChannelSourceB = "Scope.MathChannel.SourceB";
        public const string MathChannelVerticalRange = "Scope.MathChannel.VerticalRange";
        public const string MathChannelVerticalPosition = "Scope.MathChannel.VerticalPosition";
        public const string MathChannelVerticalOffset = "Scope.MathChannel.VerticalOffset";
        public const string MathChannelVoltsPerDiv = "Scope.MathChannel.VoltsPerDiv";
        public const string MathChannelDisplayMode = "Scope.MathChannel.DisplayMode";
        public const string MathChannelRawData = "Scope.MathChannel.RawData";
        public const string MathChannelWaveform = "Scope.MathChannel.Waveform";
        public const string MathChannelThumbnailWaveform = "Scope.MathChannel.ThumbnailWaveform";

        /// <summary>
        /// The math channel tier one indicator key shares the Scope.MathChannel. area with the math
        /// channel data and scale keys above it.
        /// </summary>
        public const string MathChannelTierOneIndicator = "Scope.MathChannel.TierOneIndicator";

        // FFT Channel Identifiers
        public const string FFTChannelSource = "Scope.FFTChannel.Source";

        // Measurement Settings Identifiers
        public const string HighReferenceLevel = "Scope.MeasurementSettings.HighReferenceLevel";

        public const string MidReferenceLevel = "Scope.MeasurementSettings.MidReferenceLevel";
        public const string LowReferenceLevel = "Scope.MeasurementSettings.LowReferenceLevel";
        public const string HighLowMethod = "Scope.MeasurementSettings.HighLowMethod";
        public const string Gating = "Scope.MeasurementSettings.Gating";
        /// <summary>
        /// The custom gating positions extend Scope.MeasurementSettings.Gating with two more
        /// segments, so that value is both a key of its own and a prefix of these two; a prefix
        /// match on Gating also catches them.
        /// </summary>
        public const string CustomGatingPosition1 = "Scope.MeasurementSettings.Gating.Custom.Position1";
        public const string CustomGatingPosition2 = "Scope.MeasurementSettings.Gating.Custom.Position2";
        public const string ReferenceLevelUnit = "Scope.MeasurementSettings.ReferenceLevelUnit";
        public const string ResetToDefaults = "Scope.MeasurementSettings.ResetToDefaults";
        public const string RemoveAll = "Scope.MeasurementSettings.RemoveAll";

        // Timing Identifiers
        public const string DataDisplay = "Scope.Timing.DataDisplay";

        public const string MainGraphHorizontalDivisions = "Scope.Timing.MainGraphHorizontalDivisions";
        public const string MainGraphCenterTime = "Scope.Timing.MainGraphCenterTime";
        public const string MainGraphTimeSpan = "Scope.Timing.MainGraphTimeSpan";
        public const string FetchedAcquisitionTime = "Scope.Timing.FetchedAcquisitionTime";
        public const string PixelsPerDivision = "Scope.Timing.PixelsPerDivision";
        public const string ThumbnailWidthInPixels = "Scope.Timing.ThumbnailWidthInPixels";
        public const string TimePerDiv = "Scope.Timing.TimePerDiv";
        public const string SampleRate = "Scope.Timing.SampleRate";
        public const string RecordLength = "Scope.Timing.RecordLength";
        public const string ExternalReferenceClockSource = "Scope.Timing.ExternalReferenceClockSource";

        // Manual Timing Identifiers
        public const string TimingSettingsManualOverride = "Scope.ManualTimingSettings.ManualOverride";

        /// <summary>
        /// The three UseManual keys share the ManualTimingSettings area with
        /// TimingSettingsManualOverride, whose value ends in ManualOverride rather than its
        /// constant name.
        /// </summary>
        public const string UseManualSampleRate = "Scope.ManualTimingSettings.UseManualSampleRate";
        public const string UseManualRecordLength = "Scope.ManualTimingSettings.UseManualRecordLength";
        public const string UseManualRBW = "Scope.ManualTimingSettings.UseManualRBW";

        // Trigger Timing Identifiers
        public const string DelayMode = "Scope.TriggerTiming.DelayMode";

        /// <summary>
        /// Trigger timing keys live under Scope.TriggerTiming., apart from the Scope.Trigger. and
        /// Scope.Triggers. keys of the trigger subsystem's own identifier class.
        /// </summary>
        public const string TriggerTime = "Scope.TriggerTiming.TriggerTime";
        public const string TriggerDelayTime = "Scope.TriggerTiming.TriggerDelayTime";
        public const string TriggerPercentage = "Scope.TriggerTiming.TriggerPercentage";
        public const string ActualReferencePosition = "Scope.TriggerTiming.ActualReferencePosition";

        // Measurement Identifiers
        public const string MeasurementAmplitude = "Scope.Measurement.Amplitude";

        public const string MeasurementPeakToPeak = "Scope.Measurement.PeakToPeak";
        public const string MeasurementHigh = "Scope.Measurement.High";
        public const string MeasurementLow = "Scope.Measurement.Low";
        public const string MeasurementMaximum = "Scope.Measurement.Maximum";
        public const string MeasurementMinimum = "Scope.Measurement.Minimum";
        public const string MeasurementHighRef = "Scope.Measurement.HighRef";
        public const string MeasurementMidRef = "Scope.Measurement.MidRef";
        public const string MeasurementLowRef = "Scope.Measurement.LowRef";
        public const string MeasurementPositiveUndershoot = "Scope.Measurement.PositiveUndershoot";
        public const string MeasurementNegativeUndershoot = "Scope.Measurement.NegativeUndershoot";
        public const string MeasurementPositiveOvershoot = "Scope.Measurement.PositiveOvershoot";
        public const string MeasurementNegativeOvershoot = "Scope.Measurement.NegativeOvershoot";
        /// <summary>
        /// A measurement key cannot be built from every ScopeMeasurementType name by concatenation.
        /// Rms becomes RMS here, CrossPointVoltage becomes CrosspointVoltage, VHigh and VLow become
        /// High and Low, and HighReference becomes HighRef.
        /// </summary>
        public const string MeasurementRms = "Scope.Measurement.RMS";
        public const string MeasurementMean = "Scope.Measurement.Mean";
        public const string MeasurementMedian = "Scope.Measurement.Median";
        public const string MeasurementCycleRms = "Scope.Measurement.CycleRMS";
        public const string MeasurementCycleMean = "Scope.Measurement.CycleMean";
        public const string MeasurementPeriod = "Scope.Measurement.Period";
        public const string MeasurementFrequency = "Scope.Measurement.Frequency";
        public const string MeasurementPositiveDutyCycle = "Scope.Measurement.PositiveDutyCycle";
        public const string MeasurementNegativeDutyCycle = "Scope.Measurement.NegativeDutyCycle";
        public const string MeasurementPositivePulseWidth = "Scope.Measurement.PositivePulseWidth";
        public const string MeasurementNegativePulseWidth = "Scope.Measurement.NegativePulseWidth";
        public const string MeasurementRiseTime = "Scope.Measurement.RiseTime";
        public const string MeasurementFallTime = "Scope.Measurement.FallTime";
        public const string MeasurementRiseRate = "Scope.Measurement.RiseRate";
        public const string MeasurementFallRate = "Scope.Measurement.FallRate";
        public const string MeasurementDeltaTime = "Scope.Measurement.DeltaTime";
        public const string MeasurementSetupTime = "Scope.Measurement.SetupTime";
        public const string MeasurementHoldTime = "Scope.Measurement.HoldTime";
        /// <summary>
        /// CrosspointTime has no member of the same name in ScopeMeasurementType.
        /// </summary>
        public const string MeasurementCrosspointTime = "Scope.Measurement.CrosspointTime";
        public const string MeasurementCrosspointVoltage = "Scope.Measurement.CrosspointVoltage";
        public const string MeasurementFFTHighestToneFrequency = "Scope.Measurement.FFTHighestToneFrequency";
        public const string MeasurementFFTHighestToneAmplitude = "Scope.Measurement.FFTHighestToneAmplitude";
        /// <summary>
        /// Like CrosspointTime, OtherChannelName has no ScopeMeasurementType member of similar
        /// name.
        /// </summary>
        public const string MeasurementOtherChannelName = "Scope.Measurement.OtherChannelName";
    }
}
