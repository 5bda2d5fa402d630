namespace NationalInstruments.InstrumentFramework.Scope
{
    /// <summary>
    /// Represents the waveform of recorded signal data.
    /// </summary>
    public interface IWaveformData
    {
        /// <summary>Gets the number of valid data elements in the waveform.</summary>
        int Length { get; }

        /// <summary>Transforms the time spacing in seconds between two consecutive samples of the waveform.</summary>
        double ConvertSampleIntervalToModelFormat(double driverSampleInterval);

        /// <summary>
        /// Converts the waveform data to a form that can be scaled.
        ///
        /// Returns a waveform or null if alwaysReadCompleteData is not set and IWaveformData does not contain unscaled data.
        /// </summary>
        double[] GetRawData();
    }
}
