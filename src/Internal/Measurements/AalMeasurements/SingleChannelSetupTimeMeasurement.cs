/*
 * Setup-time result used when no second channel is given; SetupTime is fixed at NaN.
 */
namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements
{
    internal sealed class SingleChannelSetupTimeMeasurement : SetupTimeMeasurement
    {
        public SingleChannelSetupTimeMeasurement()
        {
            SetupTime = double.NaN;
        }
    }
}
