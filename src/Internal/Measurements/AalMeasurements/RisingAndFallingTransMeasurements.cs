using NationalInstruments.InstrumentFramework.Scope.Measurement;

namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements
{
    internal sealed class RisingTransMeasurements : TransMeasurements
    {
        /// <summary>
        /// Polarity 1 selects the rising-transition computation. Rise rate and rise time are the
        /// shared slope and duration under that polarity.
        /// </summary>
        public RisingTransMeasurements(double[] waveform,
                                       IMeasurementSettings settings,
                                       double startTime,
                                       double sampleInterval)
            : base(waveform, settings, startTime, sampleInterval, SfpAalMeasurements.AALRisingPolarity)
        {
        }

        /// <summary>
        /// Gets RiseRate of the waveform.
        /// </summary>
        public double RiseRate => Slope;

        /// <summary>
        /// Gets RiseTime of the waveform.
        /// </summary>
        public double RiseTime => TransDuration;

        /// <summary>
        /// Gets LowRefVal of the waveform.
        /// </summary>
        public new double LowRefVal => base.LowRefVal;

        /// <summary>
        /// Gets MidRefVal of the waveform.
        /// </summary>
        public new double MidRefVal => base.MidRefVal;

        /// <summary>
        /// Gets HighRefVal of the waveform.
        /// </summary>
        public new double HighRefVal => base.HighRefVal;

        /// <summary>
        /// Gets PositivePreshoot of the waveform.
        /// </summary>
        public double PositivePreshoot => PreOverShoot;

        /// <summary>
        /// Gets PositiveOvershoot of the waveform.
        /// </summary>
        public double PositiveOvershoot => OverShoot;
    }

    /// <summary>
    /// The Falling Transition Measurement Entity is the data type which contains the information related to Falling Transition Measurements.
    /// </summary>
    internal sealed class FallingTransMeasurements : TransMeasurements, IFallingTransMeasurements
    {
        /// <summary>
        /// Constructor for Falling Transition Measurement Entity.
        /// </summary>
        /// <param name="waveform"></param> Input waveform
        /// <param name="settings"></param> Input settings
        public FallingTransMeasurements(double[] waveform, 
                                        IMeasurementSettings settings,
                                        double startTime,
                                        double sampleInterval)
            : base(waveform, settings, startTime, sampleInterval, SfpAalMeasurements.AALFallingPolarity)
        {

        }

        /// <summary>
        /// Gets the FallRate of the waveform. 
        /// </summary>
        public double FallRate => Slope;

        /// <summary>
        /// Gets the FallTime of the waveform.
        /// </summary>
        public double FallTime => TransDuration;

        /// <summary>
        /// Gets the NegativeUndershoot of the waveform.
        /// </summary>
        public double NegativeUndershoot => PreUnderShoot;

        /// <summary>
        /// Gets the NegativeOvershoot of the waveform.
        /// </summary>
        public double NegativeOvershoot => UnderShoot;
    }
}
