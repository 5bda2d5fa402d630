// Stand-in for the host framework's acquisition mode of waveform data (namespace NationalInstruments.InstrumentFramework.Scope), taken and returned by the host's waveform attributes.
namespace NationalInstruments.InstrumentFramework.Scope
{
    /// <summary>How the device acquires each record.</summary>
    public enum AcquisitionMode
    {
        /// <summary>
        /// Sample, PeakDetect and Averaging are the modes the user picks; the last member is only
        /// reported by drivers whose waveforms come from an IQ acquisition.
        /// </summary>
        Sample = 0,
        PeakDetect = 1,
        Averaging = 2,
        Nifc4X6xIq_WaveformByPowerSpectrum = 3
    }
}
