/*
 * Draws a fixed placeholder for on-demand channel thumbnails instead of plotting sample data. It
 * draws an area between two constant buffers in white, giving a flat mark at half height across
 * the whole relative time range. Render options are built once per instance, and the data buffers
 * are static and shared by all instances.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media;
using NationalInstruments.Core;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Data;
using NationalInstruments.Controls.Rendering;
using NationalInstruments.DataInfrastructure;
using Buffer = NationalInstruments.DataInfrastructure.Buffer<double>;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// A renderer for on-demand channel thumbnails within a <see cref="ChannelGraphModel"/>.
    /// </summary>
    internal sealed class OnDemandThumbnailRenderer : PlotRenderer
    {
        #region Fields

        /// <summary>
        /// The options reference this renderer and are reused for every render call, so they live
        /// as long as the renderer.
        /// </summary>
        [SuppressMessage("", "CA2213", Justification = "Object will not be disposed, because it's reused.")]
        private readonly RenderTargetOptions _options;

        /// <summary>
        /// No culling or decimation is requested. Index data is the independent dimension and
        /// sample data is the dependent one.
        /// </summary>
        private static readonly DataRequirements _dataRequirements = new DataRequirements(DataCulling.None, DataDecimation.None,
            new DataDimension(DataDimensionSource.IndexData, DataDimensionScale.IndependentScale),
            new DataDimension(DataDimensionSource.SampleData, DataDimensionScale.DependentScale));

        private static readonly Brush _onDemandPlotColor = PlatformBrushes.NITrueWhite;

        /// <summary>
        /// Time runs from 0 to 1, and both the minimums and the maximums are 0.5. The area
        /// therefore has zero height, leaving the thickness-1 stroke as a horizontal line at
        /// mid-height.
        /// </summary>
        private static readonly Buffer _relativeTimeValues = BufferPool.Default.GetBuffer(new double[] { 0, 1 });
        private static readonly Buffer _relativeMinimums = BufferPool.Default.GetBuffer(new double[] { 0.5, 0.5 });
        private static readonly Buffer _relativeMaximums = BufferPool.Default.GetBuffer(new double[] { 0.5, 0.5 });
        #endregion

        #region  Constructors

        /// <summary>
        /// Constructs a new OnDemandThumbnailRenderer object.
        /// </summary>
        public OnDemandThumbnailRenderer()
        {
            _options = new RenderTargetOptions(this, RenderTargetOption.CreateValue(RenderTargetOptionsProperty.StrokeThickness, 1.0),
                RenderTargetOption.CreateValue(RenderTargetOptionsProperty.FillBrush, _onDemandPlotColor),
                RenderTargetOption.CreateValue(RenderTargetOptionsProperty.StrokeBrush, _onDemandPlotColor));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only pixel-resolution rendering is offered.
        /// </summary>
        public override SupportedRenderModes SupportedRenderModes => SupportedRenderModes.PixelResolution;

        public override DataRequirements GetDataRequirements()
        {
            return _dataRequirements;
        }

        protected override void RenderGraphCore(PlotRenderArgs renderArgs)
        {
            // The same time buffer serves as the x values for both the lower and upper edges, and
            // the options supply the white fill and stroke.
            renderArgs.RenderTarget.DrawArea(_options, _relativeTimeValues, _relativeMinimums, _relativeTimeValues, _relativeMaximums);
        }

        protected override void RenderLegendCore(LegendRenderArgs renderArgs)
        {
            // Legend rendering is unsupported and throws if called.
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// A Freezable copy is a new renderer, which builds its own options in the constructor.
        /// </summary>
        protected override System.Windows.Freezable CreateInstanceCore()
        {
            return new OnDemandThumbnailRenderer();
        }

        #endregion
    }
}
