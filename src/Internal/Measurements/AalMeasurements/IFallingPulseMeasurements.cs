/*
 * Exposes negative duty cycle and negative pulse width as read-only doubles.
 */
namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements
{
    internal interface IFallingPulseMeasurements
    {
        double NegativeDutyCycle { get; }
        double NegativePulseWidth { get; }
    }
}
