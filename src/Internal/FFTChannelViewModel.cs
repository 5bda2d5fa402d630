using System.Collections.Generic;
using System.Windows.Media;
using NationalInstruments.Controls.Rendering;
using NationalInstruments.InstrumentFramework.Controls;
using NationalInstruments.InstrumentFramework.Plugin;
using NationalInstruments.InstrumentFramework.Plugins;
using NationalInstruments.Utilities;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// Class to represent the FFTChannel View Model.
    /// </summary>
    internal sealed class FFTChannelViewModel : BaseChannelViewModel
    {
        /// <summary>
        /// Constructor for channel view model.
        /// </summary>
        /// <param name="channel">Channel contained in this view model.</param>
        /// <param name="instrumentViewModel">View model for the instrument.</param>
        /// <param name="plotViewModel">View model for the plot that refers to the channel.</param>
        public FFTChannelViewModel(
            IFFTChannel channel,
            InstrumentViewModel instrumentViewModel,
            IPlotViewModel plotViewModel)
            : base(channel, instrumentViewModel)
        {
            PlotViewModel = plotViewModel;

            // The plot's stacking order matches the channel from the start, before any attribute
            // change fires.
            UpdateZIndex(channel);
        }

        /// <summary>
        /// Gets or sets a value indicating the Z-order value of the associated waveform plot.
        /// </summary>
        public int ZIndex
        {
            get
            {
                return PlotViewModel.ZIndex;
            }
            set
            {
                // The property notice is raised only when the value actually changes, which avoids
                // redundant redraws.
                if (PlotViewModel.ZIndex != value)
                {
                    PlotViewModel.ZIndex = value;
                    NotifyPropertyChanged(nameof(ZIndex));
                }
            }
        }

        /// <summary>
        /// Explicitly clear the references to the delegate to allow memory collection.
        /// </summary>
        public void UnregisterAttributeActionLists()
        {
            // Without removal, the instrument view model keeps these delegates and with them this
            // view model alive.
            foreach (var viewModelAttributeActionList in AttributeActionLists)
            {
                InstrumentViewModel.RemoveAttributeActionList(viewModelAttributeActionList);
            }
        }

        /// <summary>
        /// Gets the stroke brush given a plot renderer.
        /// </summary>
        /// <param name="renderer">Plot renderer.</param>
        /// <returns>A stroke brush.</returns>
        protected override SolidColorBrush GetBrushForRenderer(PlotRenderer renderer)
        {
            // Non-line renderers yield null, and callers must handle a missing brush.
            return (SolidColorBrush)(renderer as LinePlotRenderer)?.Stroke;
        }

        /// <summary>
        /// Gets a list of channel view model attribute action lists.
        /// </summary>
        /// <returns>List containing channel view model attribute action lists.</returns>
        protected override IViewModelAttributeActionList GetChannelViewModelAttributeActionLists()
        {
            IViewModelAttributeActionList attributeActionList = AttributeActionListFactory.CreateViewModelAttributeActionList(NotifyPropertyChanged);
            attributeActionList.Add(Channel.PlotVisible, UpdatePlotVisibility);
            attributeActionList.Add(Channel.PlotColor, () => UpdatePlotColorForPlotViewModel(PlotViewModel));
            attributeActionList.Add(Channel.PlotThickness, UpdatePlotThickness);

            IFFTChannel fftChannel = (IFFTChannel)Channel;
            // A change to the channel ZIndex is pushed to the plot, keeping the stacking order in
            // step.
            attributeActionList.Add(fftChannel.ZIndex, () => UpdateZIndex(fftChannel));

            return attributeActionList;
        }

        /// <summary>
        /// Updates the ZIndex for the plot based on the current information on Channel's ZIndex.CurrentValue
        /// </summary>
        /// <param name="channel">FFT channel where the ZIndex attribute resides</param>
        private void UpdateZIndex(IFFTChannel channel)
        {
            ZIndex = (int)channel.ZIndex.CurrentValue;
        }

        /// <summary>
        /// Updates the visibility of the graph.
        /// </summary>
        private void UpdatePlotVisibility()
        {
            PlotViewModel.Visibility = PlotVisibilityTool.VisibilityForBooleanValue(PlotVisible.CurrentValue);
        }

        /// <summary>
        /// Updates the plot thickness for this channel.
        /// </summary>
        private void UpdatePlotThickness()
        {
            int plotThickness = Channel.PlotThickness.CurrentValue;

            // Thickness applies only to line plots; other renderers ignore it.
            if (PlotViewModel.PlotRenderer is LinePlotRenderer line)
            {
                line.StrokeThickness = plotThickness;
            }
        }
    }
}
