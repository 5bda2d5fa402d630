/*
 * Groups frequency, period, positive duty cycle and positive pulse width as read-only doubles with
 * no setters.
 */
namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements
{
    internal interface IRisingPulseMeasurements
    {
        double Frequency { get; }
        double Period { get; }
        double PositiveDutyCycle { get; }
        double PositivePulseWidth { get; }
    }
}
