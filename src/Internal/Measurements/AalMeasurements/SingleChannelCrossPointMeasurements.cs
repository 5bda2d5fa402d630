/*
 * Cross-point result that computes nothing, so both inherited values stay at NaN.
 */
namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements
{
    internal sealed class SingleChannelCrossPointMeasurements : CrossPointMeasurements
    {
    }
}
