using NationalInstruments.InstrumentFramework.Scope.Measurement;

namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements
{
    /// <summary>
    /// The Rms Measurement Entity is the data type which contains the information related to AC RMS Measurement.
    /// </summary>
    internal sealed class RmsMeasurement
    {
        /// <summary>
        /// Constructor for Rms Measurement Entity
        /// </summary>
        /// <param name="waveform"></param> Input waveform
        public RmsMeasurement(double[] waveform)
        {
            // The value is computed once at construction; later reads return the stored result.
            SfpAalMeasurements.ComputeRMS(waveform, out var rms);
            Rms = rms;
        }


        /// <summary>
        /// Gets RMS measurement value calculated from waveform.
        /// </summary>
        public double Rms { get;}
    }
}
