/*
 * Exposes the FFT amplitude, frequency and phase of a tone as read-only doubles.
 */
namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements
{
    internal interface ISingleToneMeasurements
    {
        double FftAmplitude { get; }
        double FftFrequency { get; }
        double FftPhase { get; }
    }
}
