namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements
{
    /// <summary>
    /// The Mean Measurement Entity is the data type which contains the information related to Mean Measurement.
    /// </summary>
    internal sealed class MeanMeasurement : IMeanMeasurement
    {
        /// <summary>
        /// Constructor for Mean Measurement Entity
        /// </summary>
        /// <param name="waveform"></param> Input waveform
        public MeanMeasurement(double[] waveform)
        {
            // The value is computed once at construction; later reads return the stored result.
            SfpAalMeasurements.ComputeMean(waveform, out var mean);
            Mean = mean;
        }

        /// <summary>
        /// Gets Mean measurement value calculated from waveform.
        /// </summary>
        public double Mean { get; }
    }
}
