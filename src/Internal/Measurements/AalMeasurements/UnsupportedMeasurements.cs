namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements
{
    /// <inheritdoc cref="IRisingPulseMeasurements"/>
    public sealed class UnsupportedRisingPulseMeasurements : IRisingPulseMeasurements
    {
        /// <inheritdoc cref="IRisingPulseMeasurements.Frequency"/>
        public double Frequency => double.NaN;

        /// <inheritdoc cref="IRisingPulseMeasurements.Period"/>
        public double Period => double.NaN;

        /// <inheritdoc cref="IRisingPulseMeasurements.PositiveDutyCycle"/>
        public double PositiveDutyCycle => double.NaN;

        /// <inheritdoc cref="IRisingPulseMeasurements.PositivePulseWidth"/>
        public double PositivePulseWidth => double.NaN;
    }

    /// <inheritdoc cref="ISingleToneMeasurements"/>
    internal sealed class UnsupportedSingleToneMeasurements : ISingleToneMeasurements
    {
        /// <inheritdoc cref="ISingleToneMeasurements.FftAmplitude"/>
        public double FftAmplitude => double.NaN;

        /// <inheritdoc cref="ISingleToneMeasurements.FftFrequency"/>
        public double FftFrequency => double.NaN;

        /// <inheritdoc cref="ISingleToneMeasurements.FftPhase"/>
        public double FftPhase => double.NaN;
    }
}
