using System;

namespace NationalInstruments.InstrumentFramework.Scope.Measurement
{
    /// <summary>
    /// Exposes an API for the computed measurements and data of a waveform.
    /// </summary>
    public interface IWaveformMeasurements
    {
        /// <summary>
        /// Gets the length of the waveform.
        /// </summary>
        /// <value>The length of the waveform.</value>
        int WaveformLength { get; }

        /// <summary>
        /// Gets the <see cref="System.Double"/> with the specified measurement type.
        /// </summary>
        /// <param name="measurementType">Type of the measurement.</param>
        double this[ScopeMeasurementType measurementType] { get; }

        /// <summary>
        /// Gets the measurement type.
        /// </summary>
        /// <param name="measurementType">Type of the measurement.</param>
        double GetMeasurementType(ScopeMeasurementType measurementType);

        /// <summary>
        /// Sets the cross-point measurement second channel data.
        /// </summary>
        /// <param name="secondChannelWaveformData">The second channel waveform data.</param>
        void SetCrossPointMeasurementSecondChannelData(double[] secondChannelWaveformData);

        /// <summary>
        /// Sets the delta time measurement second channel data.
        /// </summary>
        /// <param name="secondChannelWaveformData">The second channel waveform data.</param>
        void SetDeltaTimeMeasurementSecondChannelData(double[] secondChannelWaveformData);

        /// <summary>
        /// Sets the hold time measurement second channel data.
        /// </summary>
        /// <param name="secondChannelWaveformData">The second channel waveform data.</param>
        void SetHoldTimeMeasurementSecondChannelData(double[] secondChannelWaveformData);

        /// <summary>
        /// Sets the setup time measurement second channel data.
        /// </summary>
        /// <param name="secondChannelWaveformData">The second channel waveform data.</param>
        void SetSetupTimeMeasurementSecondChannelData(double[] secondChannelWaveformData);
    }
}
