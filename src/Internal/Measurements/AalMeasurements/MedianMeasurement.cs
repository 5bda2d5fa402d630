namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements
{
    /// <summary>
    /// The Median Measurement Entity is the data type which contains the information related to Median Measurement.
    /// </summary>
    internal sealed class MedianMeasurement : IMedianMeasurement
    {
        /// <summary>
        /// Constructor for Median Measurement Entity
        /// </summary>
        /// <param name="waveform"></param> Input waveform
        public MedianMeasurement(double[] waveform)
        {
            // The value is computed once at construction; later reads return the stored result.
            SfpAalMeasurements.ComputeMedian(waveform, out var median);
            Median = median;
        }

        /// <summary>
        /// Gets Median measurement value calculated from waveform.
        /// </summary>
        public double Median { get; }
    }
}
