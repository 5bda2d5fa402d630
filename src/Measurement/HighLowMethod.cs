namespace NationalInstruments.InstrumentFramework.Scope.Measurement
{
    /// <summary>
    /// <para>Specifies the method to use when calculating the <em>high</em> and <em>low</em> measurements.</para>
    /// </summary>
    /// <remarks>
    /// <para>For additional information, refer to Locating the Waveform High and Low Values.</para>
    /// </remarks>
    public enum HighLowMethod
    {
        /// <summary>
        /// Calculate the <c>High</c> and <c>Low</c> measurements based on the shape of the waveform.
        /// </summary>
        AutoSelect = 0,

        /// <summary>
        /// Calculates the <c>High</c> and <c>Low</c> measurements by calculating the averages of the top half and bottom half of the waveform, respectively.
        /// </summary>
        Histogram = 1,

        /// <summary>
        /// Assumes a two-level square wave, for example a sinusoidal waveform with no overshoot or undershoot.
        /// </summary>
        Peak = 2
    }
}
