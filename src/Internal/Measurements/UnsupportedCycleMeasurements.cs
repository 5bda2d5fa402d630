/*
 * Placeholder cycle measurements for waveforms that lack them: both the cycle mean and the cycle
 * RMS report NaN.
 */
using NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements;

namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements
{
    internal sealed class UnsupportedCycleMeasurements : ICycleMeasurements
    {
        public double CycleMean => double.NaN;

        public double CycleRms => double.NaN;
    }
}
