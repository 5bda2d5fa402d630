using NationalInstruments.InstrumentFramework.Scope.Measurement;

namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements
{
    internal abstract class PulseMeasurements
    {
        /// <summary>
        /// Holds the period, frequency, width and duty cycle for one pulse polarity. Derived
        /// classes expose them under polarity-specific names.
        /// </summary>
        public PulseMeasurements(double[] waveform,
                                 IMeasurementSettings settings,
                                 double startTime,
                                 double sampleInterval,
                                 int polarity)
        {
            // One call yields all four values. The polarity argument is 1 for the rising subclass
            // and 0 for the falling one.
            SfpAalMeasurements.ComputePulseMeasurements(waveform, settings, startTime, sampleInterval, polarity,
                                                        out var period, out var frequency, out var pulseWidth, out var dutyCycle);
            Period = period;
            Frequency = frequency;
            PulseWidth = pulseWidth;
            DutyCycle = dutyCycle;
        }

        protected double Period { get; }

        protected double Frequency { get; }

        protected double PulseWidth { get; }

        protected double DutyCycle { get; }
    }

    /// <summary>
    /// The Falling Pulse Measurement Entity is the data type which contains the information related to Falling Pulse Measurements.
    /// </summary>
    internal sealed class FallingPulseMeasurements : PulseMeasurements, IFallingPulseMeasurements
    {
        /// <summary>
        /// Polarity 0 selects the falling-pulse computation.
        /// </summary>
        public FallingPulseMeasurements(double[] waveform,
                                        IMeasurementSettings settings,
                                        double startTime,
                                        double sampleInterval)
            : base(waveform, settings, startTime, sampleInterval, SfpAalMeasurements.AALFallingPolarity)
        {
        }

        /// <summary>
        /// Negative width and duty cycle are the shared values computed with polarity 0.
        /// </summary>
        public double NegativePulseWidth => PulseWidth;

        public double NegativeDutyCycle => DutyCycle;
    }

    /// <summary> 
    /// The Rising Pulse Measurement Entity is the data type which contains the information related to Rising Pulse Measurements.
    /// </summary>
    internal sealed class RisingPulseMeasurements : PulseMeasurements, IRisingPulseMeasurements
    {
        /// <summary>
        /// Constructor of the rising pulse measurements entity
        /// </summary>
        /// <param name="waveform"></param> Input waveform
        /// <param name="settings"></param> Input settings
        public RisingPulseMeasurements(double[] waveform,
                                       IMeasurementSettings settings,
                                       double startTime,
                                       double sampleInterval)
            : base(waveform, settings, startTime, sampleInterval, SfpAalMeasurements.AALRisingPolarity)
        {
        }

        /// <summary>
        /// Gets the period measurement value calculated from waveform.
        /// </summary>
        public new double Period => base.Period;

        /// <summary>
        /// Gets the frequency measurement value calculated from waveform.
        /// </summary>
        public new double Frequency => base.Frequency;

        /// <summary>
        /// Gets the positive pulse width measurement value calculated from waveform.
        /// </summary>
        public double PositivePulseWidth => PulseWidth;

        /// <summary>
        /// Gets the positive duty cycle measurement value calculated from waveform.
        /// </summary>
        public double PositiveDutyCycle => DutyCycle;
        
    }
}
