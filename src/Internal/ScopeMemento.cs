using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Converters;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// Specifies if gating applies to the portion of the signal that is displayed on screen or the whole record.
    /// </summary>
    internal enum Gating
    {
        /// <summary>
        /// Indicates the gate applies only to the signal on the screen.
        /// </summary>
        Screen,

        /// <summary>
        /// Indicates the gate applies to the full record.
        /// </summary>
        Record,
    }

    /// <summary>
    /// Specifies the algorithm used to calculate the high and low references.
    /// </summary>    
    internal enum HighLowMethod
    {
        /// <summary>
        /// Indicates you want to automatically calculate the high and low level
        /// using the max and min values.
        /// </summary>
        AutoSelect,

        /// <summary>
        /// Indicates you want to calculate the high and low level using
        /// a histogram.
        /// </summary>
        Histogram,

        /// <summary>
        /// Indicates you want to calculate the high and low level looking for
        /// peaks.
        /// </summary>
        Peak
    }

    /// <summary>
    /// Interface used to query settings that are necessary for resolving references.
    /// </summary>
    internal interface IQueryTriggerSettings
    {
        /// <summary>
        /// Gets the active trigger type.
        /// </summary>
        TriggerType ActiveTriggerType { get; }
    }

    /// <summary>
    /// Specifies the units of the measurement reference levels.
    /// </summary>
    internal enum ReferenceLevelUnit
    {
        /// <summary>
        /// Indicates that the measurement is to be done in units of percentages
        /// of the high and low level.
        /// </summary>
        Percentage,

        /// <summary>
        /// The unit of the measurement levels is volts.
        /// </summary>
        Volts,
    }

    /// <summary>
    /// Specifies the current run mode.
    /// </summary>
    internal enum RunMode
    {
        /// <summary>
        /// The instrument is running.
        /// </summary>
        Running,

        /// <summary>
        /// The instrument is waiting to complete a single acquisition.
        /// </summary>
        WaitingOnSingle,
    }

    /// <summary>
    /// Scope Measurement Type.
    /// </summary>
    internal enum ScopeMeasurementType
    {
        /// <summary>
        /// The measurement is Period.
        /// </summary>
        Period,

        /// <summary>
        /// The measurement is Frequency.
        /// </summary>
        Frequency,

        /// <summary>
        /// The measurement is Positive Pulse Width.
        /// </summary>
        PositivePulseWidth,

        /// <summary>
        /// The measurement is Negative Pulse Width.
        /// </summary>
        NegativePulseWidth,

        /// <summary>
        /// The measurement is Positive DutyCycle.
        /// </summary>
        PositiveDutyCycle,

        /// <summary>
        /// The measurement is Negative DutyCycle.
        /// </summary>
        NegativeDutyCycle,

        /// <summary>
        /// The measurement is Rise Time.
        /// </summary>
        RiseTime,

        /// <summary>
        /// The measurement is Fall Time.
        /// </summary>
        FallTime,

        /// <summary>
        /// The measurement is Rise Rate.
        /// </summary>
        RiseRate,

        /// <summary>
        /// The measurement is Fall Rate.
        /// </summary>
        FallRate,

        /// <summary>
        /// The measurement is VHigh.
        /// </summary>
        VHigh,

        /// <summary>
        /// The measurement is VLow.
        /// </summary>
        VLow,

        /// <summary>
        /// The measurement is Amplitude.
        /// </summary>
        Amplitude,

        /// <summary>
        /// The measurement is Maximum.
        /// </summary>
        Maximum,

        /// <summary>
        /// The measurement is Minimum.
        /// </summary>
        Minimum,

        /// <summary>
        /// The measurement is PeakToPeak.
        /// </summary>
        PeakToPeak,

        /// <summary>
        /// The measurement is Positive Undershoot.
        /// </summary>
        PositiveUndershoot,

        /// <summary>
        /// The measurement is Negative Undershoot.
        /// </summary>
        NegativeUndershoot,

        /// <summary>
        /// The measurement is Positive Overshoot.
        /// </summary>
        PositiveOvershoot,

        /// <summary>
        /// The measurement is Negative Overshoot.
        /// </summary>
        NegativeOvershoot,

        /// <summary>
        /// The measurement is RMS.
        /// </summary>
        Rms,

        /// <summary>
        /// The measurement is Mean.
        /// </summary>
        Mean,

        /// <summary>
        /// The measurement is Median.
        /// </summary>
        Median,

        /// <summary>
        /// The measurement is Cycle RMS.
        /// </summary>
        CycleRms,

        /// <summary>
        /// The measurement is Cycle Mean.
        /// </summary>
        CycleMean,

        /// <summary>
        /// The measurement is Low Reference.
        /// </summary>
        LowReference,

        /// <summary>
        /// The measurement is Mid Reference.
        /// </summary>
        MidReference,

        /// <summary>
        /// The measurement is High Reference.
        /// </summary>
        HighReference,

        /// <summary>
        /// The measurement is Delta Time.
        /// </summary>
        DeltaTime,

        /// <summary>
        /// The measurement is Setup Time.
        /// </summary>
        SetupTime,

        /// <summary>
        /// The measurement is Hold Time.
        /// </summary>
        HoldTime,

        /// <summary>
        /// The measurement is Cross Point Voltage.
        /// </summary>
        CrossPointVoltage,
        
        /// <summary>
        /// The measurement is FFT Highest Tone Frequency.
        /// </summary>
        FFTHighestToneFrequency,

        /// <summary>
        /// The measurement is FFT Highest Tone Amplitude.
        /// </summary>
        FFTHighestToneAmplitude,
    }

    /// <summary>
    /// Specifies the trigger mode.
    /// </summary>
    internal enum TriggerMode
    {
        /// <summary>
        /// Indicates auto trigger mode.
        /// </summary>
        Auto,

        /// <summary>
        /// Indicates normal trigger mode.
        /// </summary>
        Normal,
    }
}
