namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// Defines the interface for interpolation strategy adopted for an acquisition.
    /// </summary>
    internal interface IInterpolationStrategy
    {
        /// <summary>
        /// Gets the maximum number of samples that can be present in the end condition.
        /// </summary>
        int MaximumSamplesInEndCondition { get; }

        /// <summary>
        /// Interpolates and generates arrays with interpolated values given a number of samples.
        /// </summary>
        /// <param name="data">Waveform attribute that holds the raw data.</param>
        /// <param name="interpolationInformation">Interpolation configuration.</param>
        /// <param name="interpolatedData">Interpolated output.</param>
        /// <param name="samplesInEndCondition">Number of samples in the end condition.</param>
        /// <returns>Indicates the size of the interpolated data generated.</returns>
        int Interpolate(IRelativeWaveformAttribute<double> data, InterpolationInformation interpolationInformation, out double[] interpolatedData, out int samplesInEndCondition);

        /// <summary>
        /// Performs linear interpolation of raw data to fill the RIS spaces.
        /// </summary>
        /// <param name="data">Waveform attribute that holds the raw data(w).</param>
        /// <param name="interpolationInformation">Interpolation configuration that holds the number of RIS sweeps and interpolation factor.</param>
        /// <param name="stride">Reduction factor.</param>
        /// <param name="interpolatedData">Interpolated output.</param>
        /// <returns>Number of samples interpolated.</returns>
        int LinearInterpolate(IRelativeWaveformAttribute<double> data, InterpolationInformation interpolationInformation, int stride, out double[] interpolatedData);

        /// <summary>
        /// Apply downsampling if required.
        /// </summary>
        /// <param name="data">Waveform attribute that holds the raw data(w).</param>
        /// <param name="interpolationInformation">Interpolation configuration that holds the number of RIS sweeps and interpolation factor.</param>
        /// <param name="newSize">New size of the waveform after interpolation.</param>
        /// <param name="stride">Reduction factor.</param>
        /// <param name="interpolatedData">Interpolated output.</param>
        void Downsample(IRelativeWaveformAttribute<double> data, InterpolationInformation interpolationInformation, long newSize, int stride, out double[] interpolatedData);
    }
}
