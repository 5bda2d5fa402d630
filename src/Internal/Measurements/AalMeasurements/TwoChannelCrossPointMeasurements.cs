/*
 * Computes the voltage and time at which two sampled waveforms cross, using a shared start time
 * and sample interval, and stores them only when the computation flags the cross point as valid.
 */
namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements
{
    internal sealed class TwoChannelCrossPointMeasurements : CrossPointMeasurements
    {
        public TwoChannelCrossPointMeasurements(double[] waveform, double[] otherWaveform, double startTime, double sampleInterval)
        {
            SfpAalMeasurements.ComputeCrossPointMeasurement(
            waveform,
            otherWaveform,
            startTime,
            sampleInterval,
            out double crossPointVoltageTime,
            out double crossPointVoltageVoltage,
            out int isValidCrossPoint);

            // A flag of exactly 1 marks a valid crossing; any other value leaves both cross-point
            // properties unassigned by this constructor.
            if (isValidCrossPoint == 1)
            {
                CrossPointVoltageTime = crossPointVoltageTime;
                CrossPointVoltageVoltage = crossPointVoltageVoltage;
            }
        }
    }
}
