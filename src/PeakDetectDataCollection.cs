/*
 * Stores peak-detect samples as minimum/maximum pairs and converts to and from a flat array in
 * which each pair takes two consecutive values, minimum first. A collection is either sized up
 * front and filled through Add, or built from a flat list. GetRawData flattens it back into that
 * array form.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.InstrumentFramework.Scope;

public sealed class PeakDetectDataCollection : IWaveformData
{
    public const int PointsPerPeakDetectSample = 2;
    private int _index = 0;
    private readonly PeakDetectData[] _peakDetectDataCollection = Array.Empty<PeakDetectData>();

    public PeakDetectDataCollection(int size)
    {
        // Slots start null. Add fills them in order from index 0, and the indexer setter does not
        // move Add's position.
        Array.Resize(ref _peakDetectDataCollection, size);
    }

    public PeakDetectDataCollection(IList<double> data)
    {
        Verifier.VerifyArgumentIsNotNull(data, nameof(data));

        // Integer division drops an unpaired trailing value; 5 inputs give 2 pairs, built from
        // indices 0-1 and 2-3.
        var collectionLength = data.Count / PointsPerPeakDetectSample;
        Array.Resize(ref _peakDetectDataCollection, collectionLength);
        for (int i = 0; i < collectionLength; i++)
        {
            var dataIndex = i * PointsPerPeakDetectSample;
            var peakDetectData = new PeakDetectData(data[dataIndex], data[dataIndex + 1]);
            Add(peakDetectData);
        }
    }

    public int Length => _peakDetectDataCollection.Length;
    public PeakDetectData this[int i]
    {
        get
        {
            return _peakDetectDataCollection[i];
        }
        set
        {
            _peakDetectDataCollection[i] = value;
        }
    }

    public static PeakDetectData? GetPeakDetectDataAtIndex(IList<double> waveform, int dataIndex)
    {
        // An odd index belongs to the pair that starts one before it, so index 5 maps to 4 and 5,
        // and index 4 also maps to 4 and 5. Indices outside the waveform, including negative ones,
        // give null.
        var lowIndex = (dataIndex % PointsPerPeakDetectSample == 0) ? dataIndex : dataIndex - 1;
        var highIndex = lowIndex + 1;

        if (lowIndex >= 0 && highIndex < waveform.Count)
        {
            return new PeakDetectData(waveform[lowIndex], waveform[highIndex]);
        }
        return null;
    }

    public void Add(PeakDetectData peakDetectData)
    {
        Verifier.VerifyArgumentIsNotNull(peakDetectData, nameof(peakDetectData));

        // Writing past the size given at construction throws IndexOutOfRangeException.
        _peakDetectDataCollection[_index++] = peakDetectData;
    }

    public double ConvertSampleIntervalToModelFormat(double driverSampleInterval)
    {
        // Driver gives sample interval representing the full signal chain.
        // Peak Detect divides the interval by two to display two bars for every minimum and maximum in the waveform graph.
        return driverSampleInterval / PointsPerPeakDetectSample;
    }

    public double[] GetRawData()
    {
        var rawData = new double[_peakDetectDataCollection.Length * PointsPerPeakDetectSample];
        var index = 0;
        for (var i = 0; i < _peakDetectDataCollection.Length; i++)
        {
            var peakDetectData = this[i];
            rawData[index++] = peakDetectData.Minimum;
            rawData[index++] = peakDetectData.Maximum;
        }

        return rawData;
    }
}
