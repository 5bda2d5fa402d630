/*
 * Hold-time result for a single channel; its HoldTime is set to NaN and never recomputed.
 */
namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements
{
    internal sealed class SingleChannelHoldTimeMeasurement : HoldTimeMeasurement
    {
        public SingleChannelHoldTimeMeasurement()
        {
            HoldTime = double.NaN;
        }
    }
}
