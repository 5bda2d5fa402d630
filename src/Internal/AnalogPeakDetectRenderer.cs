/*
 * Draws peak-detect data on a plot. RenderGraphCore takes two relative data series: the first
 * gives x positions through each point's Minimum, and the second gives minimum, maximum and
 * average values. It trims the index range to roughly the visible 0 to 1 span, then either fills
 * the area between minimums and maximums or draws one rectangle per point. The Brush dependency
 * property is bound to both stroke and fill colour through RenderTargetOptions. Those options are
 * rebuilt when StrokeThickness changes, and both FillArea and StrokeThickness invalidate the
 * visual when they change.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Data;
using NationalInstruments.Controls.Rendering;
using NationalInstruments.DataInfrastructure;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    internal sealed class AnalogPeakDetectRenderer : PlotRenderer
    {
        /// <summary>
        /// Used only in bar mode; the minimum height keeps a point with equal minimum and maximum
        /// visible.
        /// </summary>
        private const float BarWidth = 3;
        private const float MinimumBarHeight = 1;

        /// <summary>
        /// Defaults to transparent; the render options bind to this property, so a brush change
        /// needs no options rebuild.
        /// </summary>
        public static readonly DependencyProperty BrushProperty = DependencyProperty.Register(
            nameof(Brush),
            typeof(Brush),
            typeof(AnalogPeakDetectRenderer),
            new UIPropertyMetadata(Brushes.Transparent));

        // Trace only has dependent data
        private static readonly DataRequirements _dataRequirements = new DataRequirements(
                DataCulling.None,
                DataDecimation.None,
                new[]
                {
                    new DataDimension(DataDimensionSource.IndexData, DataDimensionScale.IndependentScale),
                    new DataDimension(DataDimensionSource.SampleData, DataDimensionScale.DependentScale),
                });

        /// <summary>
        /// Rebuilt only in the constructor and the StrokeThickness setter.
        /// </summary>
        private RenderTargetOptions _options;

        private bool _fillArea = true;

        private double _strokeThickness;

        public AnalogPeakDetectRenderer(Brush brush, double strokeThickness)
        {
            this.Brush = brush;
            _strokeThickness = strokeThickness;
            // The field already holds true, so this assignment does not invalidate.
            this.FillArea = true;
            _options = CreateRenderTargetOptions(this, _strokeThickness);
        }

        /// <inheritdoc />
        public override SupportedRenderModes SupportedRenderModes
        {
            get { return SupportedRenderModes.Software | SupportedRenderModes.ScreenHardware | SupportedRenderModes.ImageHardware; }
        }

        /// <summary>
        /// Gets or sets the brush for the renderer.
        /// </summary>
        public Brush Brush
        {
            get
            {
                return (Brush)this.GetValue(BrushProperty);
            }

            set
            {
                this.SetValue(BrushProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value indicating whether to fill area.
        /// </summary>
        public bool FillArea
        {
            get
            {
                return _fillArea;
            }

            set
            {
                if (_fillArea != value)
                {
                    _fillArea = value;
                    this.OnInvalidated(RenderInvalidatedEventArgs.VisualChange);
                }
            }
        }

        /// <summary>
        /// Gets or sets the thickness of stroke.
        /// </summary>
        public double StrokeThickness
        {
            get { return _strokeThickness; }
            set
            {
                if (_strokeThickness != value)
                {
                    _strokeThickness = value;
                    _options = CreateRenderTargetOptions(this, _strokeThickness);
                    this.OnInvalidated(RenderInvalidatedEventArgs.VisualChange);
                }
            }
        }

        /// <inheritdoc />
        public override DataRequirements GetDataRequirements()
        {
            // Every instance returns the same static requirements.
            return _dataRequirements;
        }

        /// <inheritdoc />
        protected override void RenderGraphCore(PlotRenderArgs renderArgs)
        {
            // Note: It's important to get relative data because render args and therefore data are in Waveform Graph Plot Region's CI.
            PeakDetectDataCollection minMaxData = new PeakDetectDataCollection(renderArgs.RelativeData[0]);
            // The length comes from the value series, and the same indexes are used on the
            // position series.
            PeakDetectDataCollection data = new PeakDetectDataCollection(renderArgs.RelativeData[1]);
            int length = data.Length;
            if (length == 0)
            {
                return;
            }

            int start = 0;
            int end = 0;
            // With a single point, start and end both stay 0.
            if (length > 1)
            {
                int indexStart = 0;
                int indexEnd = length - 1;

                double minX = minMaxData[indexStart].Minimum;
                double maxX = minMaxData[indexEnd].Maximum;
                // Maps relative x to an index. Example: 101 points with minX -0.5 and maxX 1.5
                // give a scale of 50, start max(0, 25-2)=23 and end min(100, 75+2)=77. The
                // two-index margin keeps points just past the edges.
                double toIndexScale = (indexEnd - indexStart) / (maxX - minX);
                // Calculate the start and end index based on the x coordinates of the bounds (that is, left and right).
                start = (int)Math.Max(indexStart, Math.Floor((0.0 - minX) * toIndexScale) - 2);
                // Clamps for data lying wholly left of the visible span; start and end then both
                // become the last index.
                start = Math.Min(start, indexEnd);
                end = (int)Math.Min(indexEnd, Math.Ceiling((1.0 - minX) * toIndexScale) + 2);
                end = Math.Max(end, indexStart);
            }

            var count = end - start + 1;
            if (count == 0)
            {
                return;
            }

            var renderTarget = renderArgs.RenderTarget;
            // Fill mode draws one area bounded by the minimum and maximum buffers.
            if (FillArea)
            {
                // Construct x, min and max buffers.
                double[] minimums = new double[count];
                double[] maximums = new double[count];
                double[] xValues = new double[count];
                int nextIndex = 0;
                for (int i = start; i <= end; i++)
                {
                    // The x position comes from the first series' Minimum; the vertical extent
                    // comes from the second series.
                    xValues[nextIndex] = minMaxData[i].Minimum;
                    minimums[nextIndex] = data[i].Minimum;
                    maximums[nextIndex] = data[i].Maximum;
                    nextIndex++;
                }

                using (Buffer<double> minXBuffer = BufferPool.Default.GetBuffer(xValues))
                using (Buffer<double> minBuffer = BufferPool.Default.GetBuffer(minimums))
                using (Buffer<double> maxBuffer = BufferPool.Default.GetBuffer(maximums))
                {
                    // The same x buffer serves both edges; the using blocks dispose each pooled
                    // buffer after the draw.
                    renderTarget.DrawArea(_options, minXBuffer, minBuffer, minXBuffer, maxBuffer);
                }
            }
            else
            {
                // Bar mode scales the relative spread by the target height. Example: a spread of
                // 0.1 on a 200-high target gives a height of 20, and a spread of 0 gives 1.
                var renderTargetHeight = renderTarget.Size.Height;
                for (int i = start; i <= end; i++)
                {
                    double x = minMaxData[i].Minimum;
                    PeakDetectData dataPoint = data[i];
                    var point = new Point(x, dataPoint.Average);
                    var size = new Size(
                        width: BarWidth,
                        height: Math.Max(MinimumBarHeight, (dataPoint.Maximum - dataPoint.Minimum) * renderTargetHeight));
                    renderTarget.DrawShape(_options, point, PointShape.Rectangle, size);
                }
            }
        }

        /// <inheritdoc />
        protected override void RenderLegendCore(LegendRenderArgs renderArgs)
        {
        }

        /// <inheritdoc />
        protected override Freezable CreateInstanceCore()
        {
            // The copy takes the brush and stroke thickness; FillArea is not copied, so the copy
            // starts with true.
            return new AnalogPeakDetectRenderer(Brush, _strokeThickness);
        }

        private static RenderTargetOptions CreateRenderTargetOptions(object renderOwner, double strokeThickness)
        {
            // Throws for a null owner before the options are built.
            Verifier.VerifyArgumentIsNotNull(renderOwner, nameof(renderOwner));
            return new RenderTargetOptions(
                renderOwner,
                RenderTargetOption.CreateValue(RenderTargetOptionsProperty.StrokeThickness, strokeThickness),
                RenderTargetOption.CreateBinding(RenderTargetOptionsProperty.StrokeColor, BrushProperty),
                RenderTargetOption.CreateBinding(RenderTargetOptionsProperty.FillColor, BrushProperty));
        }
    }
}
