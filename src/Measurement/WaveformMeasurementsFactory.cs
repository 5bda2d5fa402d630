using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Scope.Internal.Measurements;

namespace NationalInstruments.InstrumentFramework.Scope.Measurement
{
    /// <summary>
    /// Provides a factory class for generating the appropriate <see cref="IWaveformMeasurements"/> implementation for the provided waveform data.
    /// </summary>
    public sealed class WaveformMeasurementsFactory
    {
        /// <summary>
        /// Returns an <see cref="IWaveformMeasurements"/> implementation for the provided waveform data.
        /// </summary>
        /// <param name="waveformType">Specifies the type of spectral response data.</param>
        /// <param name="waveformData">The waveform data to process.</param>
        /// <param name="settings">Provides information about the channel settings.</param>
        /// <param name="waveformStartTime">The time value for the start of the returned waveform data.</param>
        /// <param name="sampleInterval">The time interval between samples.</param>
        /// <returns>Returns a waveform definition</returns>
        public static IWaveformMeasurements GetWaveformMeasurements(WaveformTypes waveformType, double[] waveformData, IMeasurementSettings settings, double waveformStartTime, double sampleInterval)
        {
            // Each waveform type maps to its own measurement class; FFT takes the settings as its
            // last argument, unlike the other two.
            switch (waveformType)
            {
                case WaveformTypes.PeakDetectMode:
                    return new PeakDetectModeWaveformMeasurements(waveformData, settings, waveformStartTime, sampleInterval);
                case WaveformTypes.SampleMode:
                    return new SampleModeWaveformMeasurements(waveformData, settings, waveformStartTime, sampleInterval);
                case WaveformTypes.FFTMode:
                    return new FFTWaveformMeasurements(waveformData, waveformStartTime, sampleInterval, settings);
                // An unlisted waveform type is logged and yields null rather than throwing, so
                // callers must check the result for null before measuring.
                default:
                    Log.ReportError(0u, $"Unexpected {nameof(WaveformTypes)} member {waveformType}");
                    return null;
            }
        }
    }
}
