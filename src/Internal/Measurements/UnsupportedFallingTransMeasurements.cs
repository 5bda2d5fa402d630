/*
 * Placeholder falling-transition measurements: fall rate, fall time, negative overshoot and
 * negative undershoot each report NaN, so callers see "no value" rather than an error.
 */
using NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements;

namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements
{
    internal sealed class UnsupportedFallingTransMeasurements : IFallingTransMeasurements
    {
        public double FallRate => double.NaN;

        public double FallTime => double.NaN;

        public double NegativeOvershoot => double.NaN;

        public double NegativeUndershoot => double.NaN;
    }
}
