/*
 * Exposes a single read-only double holding a mean value.
 */
namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements
{
    internal interface IMeanMeasurement
    {
        double Mean { get; }
    }
}
