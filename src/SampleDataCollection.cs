/*
 * Wraps a plain sample array as waveform data: the sample interval passes through unchanged, and
 * GetRawData returns the same array it was given, not a copy.
 */
namespace NationalInstruments.InstrumentFramework.Scope;

public sealed class SampleDataCollection : IWaveformData
{
    private readonly double[] _waveformData;

    public SampleDataCollection(double[] data)
    {
        Verifier.VerifyArgumentIsNotNull(data, nameof(data));

        _waveformData = data;
    }

    public int Length => _waveformData.Length;

    public double ConvertSampleIntervalToModelFormat(double driverSampleInterval)
    {
        return driverSampleInterval;
    }

    public double[] GetRawData()
    {
        return _waveformData;
    }
}
