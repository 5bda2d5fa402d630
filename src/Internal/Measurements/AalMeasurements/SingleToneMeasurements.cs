using NationalInstruments.InstrumentFramework.Scope.Measurement;
using System;

namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements
{
    /// <summary>
    /// The Single Tone Measurement Entity is the data type which contains the information related to Single Tone Measurements.
    /// </summary>
    internal sealed class SingleToneMeasurements : ISingleToneMeasurements
    {
        /// <summary>
        /// Constructor for Single Tone Measurement Entity
        /// </summary>
        /// <param name="waveform"></param> Input waveform
        /// <param name="sampleInterval"></param> The sampling interval
        public SingleToneMeasurements(double[] waveform, double sampleInterval)
        {
            // The sample interval sets the time scale used to report the dominant tone's
            // frequency.
            SfpAalMeasurements.ComputeSingleToneMeasurement(waveform, sampleInterval,
                out var fftFrequency, out var fftAmplitude, out var fftPhase);
            FftFrequency = fftFrequency;
            FftAmplitude = fftAmplitude;
            // Phase is stored alongside the other results even though the measurement table reads
            // only frequency and amplitude.
            FftPhase = fftPhase;
        }

        /// <summary>
        /// Gets FFTFrequency measurement value calculated from waveform.
        /// </summary>
        public double FftFrequency { get; }

        /// <summary>
        /// Gets FFTMagnitude measurement value calculated from waveform.
        /// </summary>
        public double FftAmplitude { get; }

        /// <summary>
        /// Gets FFTPhase measurement value calculated from waveform.
        /// </summary>
        public double FftPhase { get; }
    }
}
