/*
 * Placeholder median measurement whose Median always reads NaN, for waveforms without a median.
 */
using NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements;

namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements
{
    internal sealed class UnsupportedMedianMeasurement : IMedianMeasurement
    {
        public double Median => double.NaN;
    }
}
