// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Controls namespace: spectrum data.
using System;

namespace NationalInstruments.InstrumentFramework.Controls
{
    /// <summary>Values at equally spaced frequencies (also used for any evenly spaced data with a start and an increment).</summary>
    public class Spectrum<T>
    {
        private readonly T[] _data;

        public Spectrum(int length)
        {
            _data = new T[Math.Max(0, length)];
        }

        private Spectrum(T[] data)
        {
            _data = data;
        }

        /// <summary>Frequency of the first value.</summary>
        public double StartFrequency { get; set; }

        /// <summary>Spacing of the values.</summary>
        public double FrequencyIncrement { get; set; }

        public int SampleCount => _data.Length;

        public T this[int index]
        {
            get => _data[index];
            set => _data[index] = value;
        }

        public static Spectrum<T> FromArray1D(T[] data)
        {
            Verifier.VerifyArgumentIsNotNull(data, nameof(data));
            return new Spectrum<T>((T[])data.Clone());
        }

        /// <summary>A copy of the values.</summary>
        public T[] GetData()
        {
            return (T[])_data.Clone();
        }

        public Spectrum<T> Duplicate()
        {
            return new Spectrum<T>((T[])_data.Clone()) { StartFrequency = StartFrequency, FrequencyIncrement = FrequencyIncrement };
        }
    }
}
