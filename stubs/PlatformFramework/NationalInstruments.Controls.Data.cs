// Stand-in for the host framework's NationalInstruments.Controls.Data namespace: the arguments a graph passes to a
// plot renderer, the options a renderer hands to its render target, and the buffer pool.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using NationalInstruments.Controls.Rendering;
using NationalInstruments.DataInfrastructure;

namespace NationalInstruments.Controls.Data
{
    /// <summary>The render paths a renderer can draw on.</summary>
    [Flags]
    public enum SupportedRenderModes
    {
        None = 0,
        Software = 1,
        ScreenHardware = 2,
        ImageHardware = 4,
        PixelResolution = 8,
    }

    /// <summary>The drawing settings a render target reads from its options.</summary>
    public enum RenderTargetOptionsProperty
    {
        StrokeThickness,
        StrokeColor,
        StrokeBrush,
        FillColor,
        FillBrush,
    }

    /// <summary>One drawing setting: a fixed value, or a dependency property read from the options' owner.</summary>
    public sealed class RenderTargetOption
    {
        private RenderTargetOption(RenderTargetOptionsProperty property, object value, DependencyProperty source)
        {
            Property = property;
            Value = value;
            Source = source;
        }

        public RenderTargetOptionsProperty Property { get; }

        /// <summary>The fixed value, when <see cref="Source"/> is null.</summary>
        public object Value { get; }

        /// <summary>The owner's property the value is read from, or null for a fixed value.</summary>
        public DependencyProperty Source { get; }

        public static RenderTargetOption CreateValue(RenderTargetOptionsProperty property, object value)
        {
            return new RenderTargetOption(property, value, null);
        }

        public static RenderTargetOption CreateBinding(RenderTargetOptionsProperty property, DependencyProperty source)
        {
            Verifier.VerifyArgumentIsNotNull(source, nameof(source));
            return new RenderTargetOption(property, null, source);
        }
    }

    /// <summary>Raised by a renderer when what it draws changes.</summary>
    public sealed class RenderInvalidatedEventArgs : EventArgs
    {
        /// <summary>The look of the plot changed (brush, thickness, fill), not its data.</summary>
        public static readonly RenderInvalidatedEventArgs VisualChange = new RenderInvalidatedEventArgs();

        private RenderInvalidatedEventArgs()
        {
        }
    }

    /// <summary>What a graph passes to a plot renderer: the target and the data, one buffer per requested
    /// dimension, in plot-area relative coordinates (0 to 1 is the visible range).</summary>
    public class PlotRenderArgs
    {
        public PlotRenderArgs(RenderTarget renderTarget, IReadOnlyList<Buffer<double>> relativeData)
        {
            Verifier.VerifyArgumentIsNotNull(renderTarget, nameof(renderTarget));
            Verifier.VerifyArgumentIsNotNull(relativeData, nameof(relativeData));
            RenderTarget = renderTarget;
            RelativeData = relativeData;
        }

        public RenderTarget RenderTarget { get; }

        public IReadOnlyList<Buffer<double>> RelativeData { get; }
    }

    /// <summary>What a graph passes to a plot renderer to draw its legend glyph.</summary>
    public class LegendRenderArgs
    {
        public LegendRenderArgs(RenderTarget renderTarget)
        {
            Verifier.VerifyArgumentIsNotNull(renderTarget, nameof(renderTarget));
            RenderTarget = renderTarget;
        }

        public RenderTarget RenderTarget { get; }
    }

    /// <summary>Hands out buffers over value arrays and counts those not yet given back.</summary>
    public sealed class BufferPool
    {
        private int _outstanding;

        public static BufferPool Default { get; } = new BufferPool();

        /// <summary>The number of buffers handed out and not yet disposed.</summary>
        public int Outstanding => Volatile.Read(ref _outstanding);

        public Buffer<T> GetBuffer<T>(T[] values)
        {
            Verifier.VerifyArgumentIsNotNull(values, nameof(values));
            Interlocked.Increment(ref _outstanding);
            return new Buffer<T>(values, buffer => Interlocked.Decrement(ref _outstanding));
        }
    }
}
