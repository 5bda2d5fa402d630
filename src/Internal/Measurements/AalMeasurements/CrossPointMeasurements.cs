/*
 * Holds a cross-point time and voltage pair for subclasses to set; both start as NaN.
 */
namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements
{
    internal abstract class CrossPointMeasurements
    {
        public double CrossPointVoltageTime { get; protected set; } = double.NaN;

        public double CrossPointVoltageVoltage { get; protected set; } = double.NaN;
    }
}
