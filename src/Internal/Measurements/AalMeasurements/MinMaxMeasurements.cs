using NationalInstruments.InstrumentFramework.Scope.Measurement;

namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements
{
    /// <summary>
    /// The MinMax Measurement Entity is the data type which contains the information related to  Maximum and Minimum Measurements.
    /// </summary>
    internal sealed class MinMaxMeasurements
    {
        /// <summary>
        /// Constructor for MinMax objects.
        /// </summary>
        /// <param name="waveForm"></param> Input waveform
        public MinMaxMeasurements(double[] waveForm)
        {
            // Minimum and maximum come from one library call over the whole waveform and are fixed
            // at construction.
            SfpAalMeasurements.ComputeMinMaxMeasurements(waveForm, out var minimum, out var maximum);
            Minimum = minimum;
            Maximum = maximum;
        }

        public double Minimum { get; }

        public double Maximum { get; }
    }
}
