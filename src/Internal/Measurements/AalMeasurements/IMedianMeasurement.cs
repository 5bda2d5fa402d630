/*
 * Exposes a single read-only double holding a median value.
 */
namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements
{
    internal interface IMedianMeasurement
    {
        double Median { get; }
    }
}
