namespace NationalInstruments.InstrumentFramework.Scope
{
    /// <summary>
    /// Represents a waveform acquired from the device.
    /// </summary>
    public interface IFetchedWaveform
    {
        /// <summary>
        /// Gets the acquisition mode.
        /// </summary>
        AcquisitionMode AcquisitionMode { get; }

        /// <summary>
        /// Gets the acquired waveform data.
        /// </summary>
        IWaveformData Waveform { get; }

        /// <summary>Gets the absolute time of the initial waveform sample in seconds.</summary>
        double AbsoluteTimeOfFirstSampleInSeconds { get; }

        /// <summary>
        /// Gets the time offset from reference position point to the initial waveform sample in seconds.
        /// </summary>
        double ReferencePositionToFirstSampleInSeconds { get; }

        /// <summary>
        /// Gets the time offset from trigger to the initial waveform sample in seconds.
        /// </summary>
        double TriggerPositionToFirstSampleInSeconds { get; }

        /// <summary>
        /// Gets the time spacing in seconds between two consecutive samples of the waveform.
        /// </summary>
        public double SampleIntervalInSeconds { get; }
    }
}
