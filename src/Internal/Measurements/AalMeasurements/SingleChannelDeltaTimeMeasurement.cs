/*
 * Delta-time result for a lone channel; its difference is set to NaN and nothing here recomputes
 * it.
 */
namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements
{
    internal sealed class SingleChannelDeltaTimeMeasurement : DeltaTimeMeasurement
    {
        public SingleChannelDeltaTimeMeasurement()
        {
            DeltaTimeDiff = double.NaN;
        }
    }
}
