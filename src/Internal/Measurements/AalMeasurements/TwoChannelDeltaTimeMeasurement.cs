/*
 * Measures the time between matching edges on two channels. The same edge search, with the same
 * settings and edge values, runs on each waveform. The delta is the second channel's edge time
 * minus the first's, or NaN when either edge time is NaN.
 */
namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements
{
    internal sealed class TwoChannelDeltaTimeMeasurement : DeltaTimeMeasurement
    {
        public TwoChannelDeltaTimeMeasurement(double[] waveform, double[] otherWaveform, Scope.Measurement.IMeasurementSettings settings, double startTime, double sampleInterval, int firstEdgeValue, int secondEdgeValue)
        {
            // From the edge-time results, only the fourth output, the edge time relative to the
            // reference, is kept for the first channel.
            SfpAalMeasurements.ComputeEdgeTimeMeasurements(
                waveform, 
                settings, 
                startTime, 
                sampleInterval, 
                firstEdgeValue, 
                secondEdgeValue, 
                out _, 
                out _, 
                out _, 
                out double firstEdgeTimeToRef, 
                out _);

            var earlySignalTime = firstEdgeTimeToRef;

            // Reusing identical settings and edge values keeps the two edge times comparable, so
            // the difference reflects only the channel offset.
            SfpAalMeasurements.ComputeEdgeTimeMeasurements(
                otherWaveform, 
                settings, 
                startTime, 
                sampleInterval, 
                firstEdgeValue, 
                secondEdgeValue, 
                out _, 
                out _, 
                out _, 
                out double secondEdgeTimeToRef, 
                out _);

            var lateSignalTime = secondEdgeTimeToRef;

            double deltaTimeDiff;
            // double.NaN.Equals returns true for a NaN argument, unlike ==, which is never true
            // for NaN; so this branch runs only when both times are real numbers.
            if (!double.NaN.Equals(lateSignalTime) && !double.NaN.Equals(earlySignalTime))
            {
                // For example, 1.0e-6 and 1.5e-6 give 0.5e-6, and the result is negative when the
                // other channel's edge comes first.
                deltaTimeDiff = lateSignalTime - earlySignalTime;
            }
            else
            {
                deltaTimeDiff = double.NaN;
            }

            DeltaTimeDiff = deltaTimeDiff;
        }
    }
}
