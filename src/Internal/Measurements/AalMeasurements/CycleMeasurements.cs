using NationalInstruments.InstrumentFramework.Scope.Measurement;

namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements
{
    /// <summary>
    /// The Cycle Measurement Entity is the data type which contains the information related to Cycle Mean and Cycle RMS Measurements.
    /// </summary>
    internal sealed class CycleMeasurements : ICycleMeasurements
    {
        /// <summary>
        /// Constructor for Cycle Measurement Entity
        /// </summary>
        /// <param name="waveform"></param> Input waveform
        /// <param name="settings"></param> Input settings
        public CycleMeasurements(double[] waveform, IMeasurementSettings settings, double startTime, double sampleInterval)
        {
            // Mean and RMS are computed together in one call, using the timing of the samples as
            // well as the settings.
            SfpAalMeasurements.ComputeCycleMeasurements(waveform, settings, startTime, sampleInterval,
                out var cycleMean, out var cycleRms);
            CycleMean = cycleMean;
            CycleRms = cycleRms;
        }

        /// <summary>
        /// Gets cycle mean measurement value calculated from waveform.
        /// </summary>
        public double CycleMean { get; }

        /// <summary>
        /// Gets cycle RMS measurement value calculated from waveform.
        /// </summary>
        public double CycleRms { get; }
    }
}
