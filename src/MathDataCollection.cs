/*
 * Combines two sample arrays element by element into one waveform using a chosen arithmetic
 * operation. Both arrays are held by reference, and GetRawData recomputes every value on each
 * call, so later changes to either source show up in the next result.
 */
using System;
using System.Linq;

namespace NationalInstruments.InstrumentFramework.Scope;

public class MathDataCollection : IWaveformData
{
    private readonly double[] _waveformSourceA;
    private readonly double[] _waveformSourceB;
    private readonly MathOperation _operation;
    private readonly Lazy<int> _length;

    public MathDataCollection(double[] waveformSourceA, double[] waveformSourceB, MathOperation operation)
    {
        Verifier.VerifyArgumentIsNotNull(waveformSourceA, nameof(waveformSourceA));
        Verifier.VerifyArgumentIsNotNull(waveformSourceB, nameof(waveformSourceB));

        _waveformSourceA = waveformSourceA;
        _waveformSourceB = waveformSourceB;
        _operation = operation;
        // Evaluated once, on first read, as the shorter of the two input lengths. With inputs of 5
        // and 3 samples the length is 3, so the last two samples of the longer array are never
        // used.
        _length = new(() => Math.Min(_waveformSourceA.Length, _waveformSourceB.Length));
    }

    public int Length { get => _length.Value; }

    public double ConvertSampleIntervalToModelFormat(double driverSampleInterval)
    {
        return driverSampleInterval;
    }

    public double[] GetRawData()
    {
        var rawData = new double[Length];
        for (var i = 0; i < Length; i++)
        {
            rawData[i] = Calculate(_waveformSourceA[i], _waveformSourceB[i]);
        }

        return rawData;
    }

    private double Calculate(double val1, double val2)
    {
        switch (_operation)
        {
            case MathOperation.Add:
                return val1 + val2;
            case MathOperation.Subtract:
                return val1 - val2;
            case MathOperation.Multiply:
                return val1 * val2;
            // This is plain double arithmetic, so a zero divisor yields infinity or NaN rather
            // than an exception.
            case MathOperation.Divide:
                return val1 / val2;
            case MathOperation.AddOverTwo:
                return (val1 + val2) / (double)2;
            case MathOperation.SubtractOverTwo:
                return (val1 - val2) / (double)2;
            default:
                return val1 + val2;
        }
    }
}
