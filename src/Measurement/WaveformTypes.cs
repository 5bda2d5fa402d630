namespace NationalInstruments.InstrumentFramework.Scope.Measurement
{
    /// <summary>
    /// <para>Specifies the acquisition mode of the waveform.</para>
    /// </summary>
    /// <remarks>
    /// <para>For additional information, refer to Acquisition Modes.</para>
    /// </remarks>
    public enum WaveformTypes
    {
        /// <summary>
        /// <para>Specifies single point per sample.</para>
        /// </summary>
        SampleMode = 0,

        /// <summary>
        /// <para>Specifies the range of the signal by alternately acquiring the maximum and minimum values for each pixel column.</para>
        /// </summary>
        PeakDetectMode = 1,

        /// <summary>
        /// <para>Specifies the frequency spectrum of the signal.</para>
        /// </summary>
        FFTMode = 2
    }
}
