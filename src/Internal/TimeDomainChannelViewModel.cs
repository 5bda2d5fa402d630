/*
 * Ties one time domain channel to its main graph plot, its thumbnail plot and a vertical position
 * handle. The constructor builds the selection command and handle, stores both plot view models
 * and then copies the channel's z-order into them. Attribute action lists react to channel changes
 * by updating plot visibility and z-order and by raising property notifications. The renderer
 * update methods pick a peak detect, line or point renderer from the acquisition and display
 * modes, and they install a new renderer only when the current one is of a different type.
 */
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Rendering;
using NationalInstruments.InstrumentFramework.Controls;
using NationalInstruments.SoftwareFrontPanel.VirtualInstrumentModel;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// View model of a time domain channel, its plots and its vertical position handle.
    /// </summary>
    internal sealed class TimeDomainChannelViewModel : BaseChannelViewModel
    {
        public TimeDomainChannelViewModel(
            ITimeDomainChannel channel,
            InstrumentViewModel instrumentViewModel,
            TimeDomainViewModel timeDomainViewModel,
            IPlotViewModel mainGraphPlotViewModel,
            IPlotViewModel thumbnailGraphPlotViewModel)
            : base(channel, instrumentViewModel)
        {
            // The command parameter is ignored; running the command always selects this view
            // model's channel in the time domain view model.
            SelectChannelCommand = new RelayCommand(o => timeDomainViewModel.SetSelectedChannelViewModel(channel));

            // The handle is bound to the channel's vertical position attribute. The constant-zero
            // delegate and the two identity delegates mean the handle uses the attribute value
            // with no conversion.
            VerticalPositionHandle = new HandleViewModel(instrumentViewModel, channel.VerticalPosition, () => 0, backingValue => backingValue, position => position)
            {
                Text = channel.ChannelNumber,
            };

            PlotViewModel = mainGraphPlotViewModel;
            ThumbnailPlotGraphViewModel = thumbnailGraphPlotViewModel;

            // This must come after both plot view models are assigned, because the ZIndex setter
            // writes to both of them.
            UpdateZIndex(channel);
        }

        public RelayCommand SelectChannelCommand { get; }

        public IPlotViewModel ThumbnailPlotGraphViewModel { get; set; }

        // Handle responsible for managing the zero position of a channel.
        public HandleViewModel VerticalPositionHandle { get; }

        /// <summary>
        /// The getter reads only the main plot, and the setter compares only against the main plot.
        /// The thumbnail is therefore kept in step only through this setter, which writes both
        /// plots and notifies only when the value actually changes.
        /// </summary>
        public int ZIndex
        {
            get
            {
                return PlotViewModel.ZIndex;
            }

            set
            {
                if (PlotViewModel.ZIndex != value)
                {
                    ThumbnailPlotGraphViewModel.ZIndex = value;
                    PlotViewModel.ZIndex = value;
                    NotifyPropertyChanged(nameof(ZIndex));
                }
            }
        }

        public AxisDouble MainGraphVerticalAxis { get; set; }

        public AxisDouble ThumbnailGraphVerticalAxis { get; set; }

        /// <summary>
        /// Updates the plot renderer.
        /// </summary>
        public void UpdateMainGraphPlotRenderer()
        {
            var plotViewModel = PlotViewModel;

            // The brush is taken from the renderer that is already installed, so the color stays
            // the same across mode changes. It is null when that renderer is not one of the three
            // known types.
            var brush = GetBrushForRenderer(plotViewModel.PlotRenderer);
            var channel = (ITimeDomainChannel)Channel;

            UpdatePlotRenderer(plotViewModel, brush, channel.PlotThickness, channel.Waveform.AcquisitionMode, channel.DisplayMode.CurrentValue);
        }

        public void UpdatePlotColor()
        {
            UpdatePlotColorForPlotViewModel(PlotViewModel);
            UpdatePlotColorForPlotViewModel(ThumbnailPlotGraphViewModel);
        }

        /// <summary>
        /// Only the Live and OnDemand modes are handled; any other mode leaves the thumbnail
        /// renderer as it is.
        /// </summary>
        public void UpdateThumbnailPlotRenderer(DataDisplayMode dataDisplayMode)
        {
            switch (dataDisplayMode)
            {
                case DataDisplayMode.Live:
                    {
                        DisplayMode displayMode = DisplayMode.ConnectedLines;   // Thumbnails always connected lines
                        // Unlike the main graph, the thumbnail brush is parsed from the channel's
                        // color string rather than taken from the existing renderer.
                        Brush brush = new BrushConverter().ConvertFromString(Channel.PlotColor.CurrentValue) as Brush;
                        var timeDomainChannel = (ITimeDomainChannel)Channel;
                        UpdatePlotRenderer(ThumbnailPlotGraphViewModel, brush, timeDomainChannel.PlotThickness, timeDomainChannel.ThumbnailWaveform.AcquisitionMode, displayMode);
                        break;
                    }

                case DataDisplayMode.OnDemand:
                    // The on-demand renderer is created only once, and later calls keep that
                    // instance.
                    if (!(ThumbnailPlotGraphViewModel.PlotRenderer is OnDemandThumbnailRenderer))
                    {
                        ThumbnailPlotGraphViewModel.PlotRenderer = new OnDemandThumbnailRenderer();
                    }

                    break;
            }
        }

        public void UnregisterAttributeActionLists()
        {
            VerticalPositionHandle.UnregisterAttributeActionLists();
            // Only this view model's own lists are removed from the instrument view model. The
            // handle removes its lists through its own call.
            foreach (var attributeActionList in AttributeActionLists)
            {
                InstrumentViewModel.RemoveAttributeActionList(attributeActionList);
            }
        }

        protected override SolidColorBrush GetBrushForRenderer(PlotRenderer renderer)
        {
            if (renderer is LinePlotRenderer linePlotRenderer)
            {
                return (SolidColorBrush)linePlotRenderer.Stroke;
            }
            else if (renderer is PointPlotRenderer pointPlotRenderer)
            {
                return (SolidColorBrush)pointPlotRenderer.Stroke;
            }
            else if (renderer is AnalogPeakDetectRenderer analogPeakDetectRenderer)
            {
                return (SolidColorBrush)analogPeakDetectRenderer.Brush;
            }

            return null;
        }

        protected override IViewModelAttributeActionList GetChannelViewModelAttributeActionLists()
        {
            // PlotVisible and Enabled each get two entries here. A lambda that returns a property,
            // such as ShowChannelHandle, lets the list raise that property's change through
            // NotifyPropertyChanged.
            var viewModelActionLists = AttributeActionListFactory.CreateViewModelAttributeActionList(NotifyPropertyChanged);

            viewModelActionLists.Add(Channel.PlotVisible, UpdatePlotVisibility);

            viewModelActionLists.Add(Channel.Enabled, () => IsChannelShownInVisualization);
            var timeDomainChannel = (ITimeDomainChannel)Channel;

            viewModelActionLists.Add(timeDomainChannel.ZIndex, () => UpdateZIndex(timeDomainChannel));
            viewModelActionLists.Add(Channel.PlotVisible, () => ShowChannelHandle);
            viewModelActionLists.Add(Channel.Enabled, () => ShowChannelHandle);

            return viewModelActionLists;
        }

        private static void UpdatePlotRenderer(IPlotViewModel plotViewModel, Brush brush, IEnumAttribute<int> plotThickness, AcquisitionMode acquisitionMode, DisplayMode displayMode)
        {
            Verifier.VerifyArgumentIsNotNull(plotViewModel, nameof(plotViewModel));
            Verifier.VerifyArgumentIsNotNull(brush, nameof(brush));
            Verifier.VerifyArgumentIsNotNull(plotThickness, nameof(plotThickness));
            PlotRenderer renderer = null;
            // An existing peak detect renderer is reused and keeps its brush and thickness; only
            // FillArea is refreshed. For example, PeakDetect with ConnectedLines fills the area,
            // while PeakDetect with points leaves it unfilled.
            if (acquisitionMode == AcquisitionMode.PeakDetect)
            {
                if (!(plotViewModel.PlotRenderer is AnalogPeakDetectRenderer analogPeakDetectRenderer))
                {
                    analogPeakDetectRenderer = new AnalogPeakDetectRenderer(brush, plotThickness.CurrentValue);
                    renderer = analogPeakDetectRenderer;
                }

                analogPeakDetectRenderer.FillArea = displayMode == DisplayMode.ConnectedLines;
            }
            else if (displayMode == DisplayMode.ConnectedLines)
            {
                if (!(plotViewModel.PlotRenderer is LinePlotRenderer))
                {
                    renderer = PlotRendererUtilities.CreateLinePlotRenderer(brush, plotThickness.CurrentValue);
                }
            }
            else if (!(plotViewModel.PlotRenderer is PointPlotRenderer))
            {
                // Point mode draws 5 by 5 diamonds filled with the brush and ignores the plot
                // thickness.
                renderer = new PointPlotRenderer { Fill = brush, Shape = PointShape.Diamond, Size = new Size(5, 5), StrokeThickness = 0, Stroke = brush };
            }

            // A renderer is assigned only when a new one was built, so repeated calls with the
            // same modes leave the current renderer instance in place.
            if (renderer != null)
            {
                plotViewModel.PlotRenderer = renderer;
            }
        }

        private void UpdateZIndex(ITimeDomainChannel channel)
        {
            // The z-order comes from the channel attribute's current value, cast to int, and goes
            // through the ZIndex setter so that both plots are updated.
            ZIndex = (int)channel.ZIndex.CurrentValue;
        }

        private void UpdatePlotVisibility()
        {
            // The main plot and the thumbnail always follow the same PlotVisible value.
            PlotViewModel.Visibility = PlotVisibilityTool.VisibilityForBooleanValue(PlotVisible.CurrentValue);
            ThumbnailPlotGraphViewModel.Visibility = PlotVisibilityTool.VisibilityForBooleanValue(PlotVisible.CurrentValue);
        }
    }
}
