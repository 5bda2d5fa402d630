// Stand-in for the host framework's NationalInstruments.Controls.Rendering namespace (graph part): the plot renderer
// base the plug-in derives from, the line and point renderers, and the render target they draw on.
// Nothing here draws on screen: a graph hands a RenderTarget to the renderer.
using System;
using System.Windows;
using System.Windows.Media;
using NationalInstruments.Controls.Data;
using NationalInstruments.DataInfrastructure;

namespace NationalInstruments.Controls.Rendering
{
    public enum PointShape
    {
        Ellipse,
        Rectangle,
        Diamond,
    }

    /// <summary>Where a plot renderer draws; coordinates are in the target's pixels.</summary>
    public abstract class RenderTarget
    {
        public abstract Size Size { get; }

        /// <summary>Fills the area between the line (x1, y1) and the line (x2, y2).</summary>
        public abstract void DrawArea(RenderTargetOptions options, Buffer<double> x1, Buffer<double> y1, Buffer<double> x2, Buffer<double> y2);

        public abstract void DrawShape(RenderTargetOptions options, Point center, PointShape shape, Size size);
    }

    /// <summary>Draws one plot of a graph from the data the graph hands over.</summary>
    public abstract class PlotRenderer : Freezable
    {
        /// <summary>Raised when what the renderer draws changes, so the graph redraws.</summary>
        public event EventHandler<RenderInvalidatedEventArgs> Invalidated;

        public abstract SupportedRenderModes SupportedRenderModes { get; }

        public abstract DataRequirements GetDataRequirements();

        public void RenderGraph(PlotRenderArgs renderArgs)
        {
            Verifier.VerifyArgumentIsNotNull(renderArgs, nameof(renderArgs));
            RenderGraphCore(renderArgs);
        }

        public void RenderLegend(LegendRenderArgs renderArgs)
        {
            Verifier.VerifyArgumentIsNotNull(renderArgs, nameof(renderArgs));
            RenderLegendCore(renderArgs);
        }

        protected abstract void RenderGraphCore(PlotRenderArgs renderArgs);

        protected abstract void RenderLegendCore(LegendRenderArgs renderArgs);

        protected virtual void OnInvalidated(RenderInvalidatedEventArgs e)
        {
            Invalidated?.Invoke(this, e);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            OnInvalidated(RenderInvalidatedEventArgs.VisualChange);
        }
    }

    /// <summary>The line and point renderers: they draw the samples against their index, in every render mode.</summary>
    public abstract class SamplePlotRenderer : PlotRenderer
    {
        private static readonly DataRequirements _dataRequirements = new DataRequirements(
            DataCulling.None,
            DataDecimation.None,
            new DataDimension(DataDimensionSource.IndexData, DataDimensionScale.IndependentScale),
            new DataDimension(DataDimensionSource.SampleData, DataDimensionScale.DependentScale));

        public override SupportedRenderModes SupportedRenderModes =>
            SupportedRenderModes.Software | SupportedRenderModes.ScreenHardware | SupportedRenderModes.ImageHardware;

        public override DataRequirements GetDataRequirements()
        {
            return _dataRequirements;
        }
    }

    /// <summary>Draws samples as a line of the stroke brush.</summary>
    public class LinePlotRenderer : SamplePlotRenderer
    {
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            nameof(Stroke), typeof(Brush), typeof(LinePlotRenderer), new PropertyMetadata(Brushes.Black));

        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
            nameof(StrokeThickness), typeof(double), typeof(LinePlotRenderer), new PropertyMetadata(1.0));

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        /// <summary>
        /// In this stub, drawing the graph draws nothing, unlike the library's LinePlotRenderer,
        /// which draws the plot's data as a line in the stroke brush and thickness.
        /// </summary>
        protected override void RenderGraphCore(PlotRenderArgs renderArgs)
        {
            // The stand-in render target has no line primitive; the host graph draws lines itself.
        }

        /// <summary>
        /// In this stub, the legend entry draws nothing, unlike the library's LinePlotRenderer,
        /// which draws a line sample for the plot in its legend.
        /// </summary>
        protected override void RenderLegendCore(LegendRenderArgs renderArgs)
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return new LinePlotRenderer();
        }
    }

    /// <summary>Draws each sample as a shape of the given size, filled and stroked.</summary>
    public class PointPlotRenderer : SamplePlotRenderer
    {
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(
            nameof(Fill), typeof(Brush), typeof(PointPlotRenderer), new PropertyMetadata(Brushes.Black));

        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            nameof(Stroke), typeof(Brush), typeof(PointPlotRenderer), new PropertyMetadata(Brushes.Black));

        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
            nameof(StrokeThickness), typeof(double), typeof(PointPlotRenderer), new PropertyMetadata(1.0));

        public static readonly DependencyProperty ShapeProperty = DependencyProperty.Register(
            nameof(Shape), typeof(PointShape), typeof(PointPlotRenderer), new PropertyMetadata(PointShape.Ellipse));

        public static readonly DependencyProperty SizeProperty = DependencyProperty.Register(
            nameof(Size), typeof(Size), typeof(PointPlotRenderer), new PropertyMetadata(new Size(3, 3)));

        private RenderTargetOptions _options;

        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        public PointShape Shape
        {
            get { return (PointShape)GetValue(ShapeProperty); }
            set { SetValue(ShapeProperty, value); }
        }

        public Size Size
        {
            get { return (Size)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }

        protected override void RenderGraphCore(PlotRenderArgs renderArgs)
        {
            if (renderArgs.RelativeData.Count < 2)
            {
                return;
            }

            var x = renderArgs.RelativeData[0];
            var y = renderArgs.RelativeData[1];
            var target = renderArgs.RenderTarget;
            var options = _options ?? (_options = new RenderTargetOptions(
                this,
                RenderTargetOption.CreateBinding(RenderTargetOptionsProperty.FillBrush, FillProperty),
                RenderTargetOption.CreateBinding(RenderTargetOptionsProperty.StrokeBrush, StrokeProperty),
                RenderTargetOption.CreateBinding(RenderTargetOptionsProperty.StrokeThickness, StrokeThicknessProperty)));
            int count = Math.Min(x.Count, y.Count);
            for (int i = 0; i < count; i++)
            {
                target.DrawShape(options, new Point(x[i] * target.Size.Width, y[i] * target.Size.Height), Shape, Size);
            }
        }

        /// <summary>
        /// In this stub, the legend entry draws nothing, unlike the library's PointPlotRenderer,
        /// which draws its point shape for the plot in the legend.
        /// </summary>
        protected override void RenderLegendCore(LegendRenderArgs renderArgs)
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return new PointPlotRenderer();
        }
    }
}
