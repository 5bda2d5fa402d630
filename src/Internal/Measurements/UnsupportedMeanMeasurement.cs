/*
 * Placeholder mean measurement whose Mean always reads NaN, for waveforms without a mean.
 */
using NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements;

namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements
{
    internal sealed class UnsupportedMeanMeasurement : IMeanMeasurement
    {
        public double Mean => double.NaN;
    }
}
