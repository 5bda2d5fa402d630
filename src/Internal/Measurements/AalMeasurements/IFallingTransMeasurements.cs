/*
 * Groups fall rate, fall time, negative overshoot and negative undershoot as read-only doubles.
 */
namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements
{
    internal interface IFallingTransMeasurements
    {
        double FallRate { get; }
        double FallTime { get; }
        double NegativeOvershoot { get; }
        double NegativeUndershoot { get; }
    }
}
