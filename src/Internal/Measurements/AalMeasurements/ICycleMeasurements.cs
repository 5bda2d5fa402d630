/*
 * Exposes a cycle mean and a cycle RMS as read-only doubles.
 */
namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements
{
    internal interface ICycleMeasurements
    {
        double CycleMean { get; }
        double CycleRms { get; }
    }
}
