using NationalInstruments.InstrumentFramework.Scope.Measurement;

namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements
{
    /// <summary>
    /// The State Measurement Entity is the data type which contains the information related to VHigh, VLow, Amplitude and PeakToPeak Measurements.
    /// </summary>
    internal sealed class StateMeasurements
    {
        /// <summary>
        /// Constructor for State Measurement Entity
        /// </summary>
        /// <param name="waveForm"></param> Input waveform
        /// <param name="settings"></param> Input settings
        public StateMeasurements(double[] waveForm, IMeasurementSettings settings, double maximum)
        {
            // The maximum is passed in by the caller rather than found here, so it must come from
            // the same waveform for the results to be consistent.
            SfpAalMeasurements.ComputeStateMeasurements(waveForm, settings, maximum,
                out var high, out var low, out var amplitude, out var peakToPeak);
            High = high;
            Low = low;
            Amplitude = amplitude;
            PeakToPeak = peakToPeak;
        }

        /// <summary>
        /// Gets high measurement value calculated from waveform.
        /// </summary>
        public double High { get; }

        /// <summary>
        /// Gets low measurement value calculated from waveform.
        /// </summary>
        public double Low { get; }

        /// <summary>
        /// Gets amplitude measurement value calculated from waveform.
        /// </summary>
        public double Amplitude { get; }

        /// <summary>
        /// Gets peak to peak measurement value calculated from waveform.
        /// </summary>
        public double PeakToPeak { get; }
    }
}
