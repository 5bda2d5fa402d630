/*
 * Placeholder falling-pulse measurements: negative duty cycle and negative pulse width both report
 * NaN on every read.
 */
using NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements;

namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements
{
    internal sealed class UnsupportedFallingPulseMeasurements : IFallingPulseMeasurements
    {
        public double NegativeDutyCycle => double.NaN;

        public double NegativePulseWidth => double.NaN;
    }
}
