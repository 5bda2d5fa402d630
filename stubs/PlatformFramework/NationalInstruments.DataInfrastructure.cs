// Stand-in for the host framework's NationalInstruments.DataInfrastructure namespace: pooled data buffers and the
// data requirements a plot renderer states (which dimensions it reads, no culling or decimation).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace NationalInstruments.DataInfrastructure
{
    /// <summary>A read-only run of values handed to renderers; disposing it hands it back to its pool.</summary>
    public sealed class Buffer<T> : ReadOnlyCollection<T>, IDisposable
    {
        private readonly Action<Buffer<T>> _release;

        public Buffer(IList<T> values)
            : this(values, null)
        {
        }

        internal Buffer(IList<T> values, Action<Buffer<T>> release)
            : base(values)
        {
            _release = release;
        }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            IsDisposed = true;
            _release?.Invoke(this);
        }
    }

    public enum DataCulling
    {
        None,
    }

    public enum DataDecimation
    {
        None,
    }

    /// <summary>Where a renderer's dimension takes its values from.</summary>
    public enum DataDimensionSource
    {
        IndexData,
        SampleData,
    }

    /// <summary>Which axis scale maps a dimension to the plot area.</summary>
    public enum DataDimensionScale
    {
        IndependentScale,
        DependentScale,
    }

    public sealed class DataDimension
    {
        public DataDimension(DataDimensionSource source, DataDimensionScale scale)
        {
            Source = source;
            Scale = scale;
        }

        public DataDimensionSource Source { get; }

        public DataDimensionScale Scale { get; }
    }

    /// <summary>What a plot renderer needs from the graph's data: culling, decimation and the dimensions, in order.</summary>
    public sealed class DataRequirements
    {
        public DataRequirements(DataCulling culling, DataDecimation decimation, params DataDimension[] dimensions)
        {
            Verifier.VerifyArgumentIsNotNull(dimensions, nameof(dimensions));
            Culling = culling;
            Decimation = decimation;
            Dimensions = Array.AsReadOnly((DataDimension[])dimensions.Clone());
        }

        public DataCulling Culling { get; }

        public DataDecimation Decimation { get; }

        public IReadOnlyList<DataDimension> Dimensions { get; }
    }
}
