/*
 * Computes setup time between two channels as the late signal time minus the early signal time
 * reported by the setup-time computation, or NaN when either time is NaN.
 */
namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements
{
    internal sealed class TwoChannelSetupTimeMeasurement : SetupTimeMeasurement
    {
        public TwoChannelSetupTimeMeasurement(double[] waveform, double[] otherWaveform, Scope.Measurement.IMeasurementSettings settings, double startTime, double sampleInterval)
        {
            // Only the last two outputs, the early and late signal times, are used.
            SfpAalMeasurements.ComputeSetupTimeMeasurements(
                waveform, 
                otherWaveform, 
                settings, 
                startTime, 
                sampleInterval,
                out _,
                out _,
                out double earlySignalTime,
                out double lateSignalTime);

            double setupTime;
            // A NaN time on either side means no usable edge was found, and the setup time becomes
            // NaN.
            if (!double.NaN.Equals(lateSignalTime) && !double.NaN.Equals(earlySignalTime))
            {
                // For example, an early time of 2e-9 and a late time of 5e-9 give a setup time of
                // 3e-9.
                setupTime = lateSignalTime - earlySignalTime;
            }
            else
            {
                setupTime = double.NaN;
            }

            SetupTime = setupTime;
        }
    }
}
