/*
 * Derives hold time by running the setup-time measurement with the two channels swapped and
 * reusing its result.
 */
namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements
{
    internal sealed class TwoChannelHoldTimeMeasurement : HoldTimeMeasurement
    {
        public TwoChannelHoldTimeMeasurement(double[] waveform, double[] otherWaveform, Scope.Measurement.IMeasurementSettings settings, double startTime, double sampleInterval)
        {
            // otherWaveform is passed first, so the setup-time measurement runs with this
            // channel's roles reversed.
            var twoChannelSetupTimeMeasurement = 
                new TwoChannelSetupTimeMeasurement(otherWaveform, waveform, settings, startTime, sampleInterval);

            HoldTime = twoChannelSetupTimeMeasurement.SetupTime;
        }
    }
}
