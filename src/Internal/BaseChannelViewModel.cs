using NationalInstruments.Common;
using NationalInstruments.Controls.Rendering;
using NationalInstruments.InstrumentFramework.Controls;
using NationalInstruments.InstrumentFramework.Converters;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

using ColorConverter = System.Windows.Media.ColorConverter;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// The base channel view model.
    /// </summary>
    internal abstract class BaseChannelViewModel : BaseViewModel, IPlotVisibilityItemViewModel, IPersistenceItemViewModel
    {
        /// <summary>
        /// Holds every action list this channel registered with the instrument view model; filled
        /// once in the constructor.
        /// </summary>
        protected readonly IList<IViewModelAttributeActionList> AttributeActionLists =
            new List<IViewModelAttributeActionList>();

        protected readonly InstrumentViewModel InstrumentViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseChannelViewModel"/> class.
        /// </summary>
        /// <param name="channel">The driver channel associated with the base channel view model.</param>
        /// <param name="instrumentViewModel">The parent instrument view model of the channel.</param>
        public BaseChannelViewModel(IChannel channel, InstrumentViewModel instrumentViewModel)
        {
            Channel = channel;
            InstrumentViewModel = instrumentViewModel;
            // All four attributes must exist before RegisterAttributeActionLists runs, because it
            // reads each of them.
            AliasViewModelAttribute = channel.Alias.CreateStringViewModelAttribute(instrumentViewModel.Instrument);
            PlotColorViewModelAttribute = channel.PlotColor.CreateStringViewModelAttribute(instrumentViewModel.Instrument);
            EnabledViewModelAttribute = channel.Enabled.CreateBooleanViewModelAttribute(instrumentViewModel.Instrument);
            PlotVisible = channel.PlotVisible.CreateBooleanViewModelAttribute(instrumentViewModel.Instrument);
            // Calls the abstract GetChannelViewModelAttributeActionLists during base construction,
            // so a derived override runs before the derived constructor body and cannot rely on
            // fields it sets.
            RegisterAttributeActionLists();
        }

        /// <summary>
        /// Gets the channel.
        /// </summary>
        public IChannel Channel { get; }

        public IStringViewModelAttribute AliasViewModelAttribute { get; }

        /// <summary>
        /// Gets the alias associated with the base channel view model.
        /// </summary>
        public string Alias => Channel.Alias.CurrentValue;

        /// <summary>
        /// Gets the name associated with the base channel view model.
        /// </summary>
        public string Name => Channel.Name.CurrentValue;

        /// <summary>
        /// Gets the luma/hue icon used for both the plot legend and graph visibility tree.
        /// </summary>
        public Image Icon => GetChannelPlotIcon();

        /// <summary>
        /// Gets the enabled view model attribute.
        /// </summary>
        public IBooleanViewModelAttribute EnabledViewModelAttribute { get; }

        /// <summary>
        /// Gets a value indicating whether we display the plot item.
        /// </summary>
        public bool IsPlotItemVisible => IsChannelShownInVisualization;

        /// <summary>
        /// Gets a value indicating whether if the channel is Enabled and the user filter is not set to hide that channel.
        /// </summary>
        public bool IsChannelShownInVisualization => Channel.MatchesUserFilter && Channel.Enabled.CurrentValue;

        /// <summary>
        /// Gets a value indicating whether we display the channel handle.
        /// </summary>
        public bool ShowChannelHandle => IsPlotItemVisible && (PlotVisible.CurrentValue ?? false);

        /// <summary>
        /// Gets the color of the plot.
        /// </summary>
        public string PlotColor => Channel.PlotColor.CurrentValue;

        /// <summary>
        /// Gets the plot visible view model attribute.
        /// </summary>
        public IBooleanViewModelAttribute PlotVisible { get; }

        public IStringViewModelAttribute PlotColorViewModelAttribute { get; }


        /// <summary>
        /// Gets or sets the plot view model for this channel.
        /// </summary>
        public IPlotViewModel PlotViewModel { get; set; }

        /// <summary>
        /// Gets or sets the plot index for this channel.
        /// </summary>
        public int PlotIndex { get; set; }

        public string PlotVisibilityGroupLabel => string.Empty;

        public bool EnabledInPlotVisibilityList => true;

        public PlotType PlotType => PlotType.Analog;

        /// <summary>
        /// Updates the persistence for the plot.
        /// </summary>
        /// <param name="persistenceMode">Mode.</param>
        /// <param name="isPaused">Whether we are paused.</param>
        public void UpdatePersistence(PersistenceMode persistenceMode, bool isPaused)
        {
            // Needs PlotViewModel to be set first; a null PlotViewModel throws here.
            SolidColorBrush brush = GetBrushForRenderer(PlotViewModel.PlotRenderer);

            // Pause takes priority over the persistence mode, and no fade ramp is created or
            // changed while paused.
            if (isPaused)
            {
                Phosphor.SetMode(brush, PhosphorMode.Paused);
                return;
            }

            if (persistenceMode == PersistenceMode.Off)
            {
                Phosphor.SetMode(brush, PhosphorMode.Off);
                return;
            }

            Phosphor.SetMode(brush, PhosphorMode.Active);
            // The ramp is reused when one is attached, so repeated calls only update its settings;
            // the cast throws if a different ramp type is attached.
            var fadeRamp = (FadeRamp)Phosphor.GetColorRamp(brush);
            if (fadeRamp == null)
            {
                fadeRamp = new FadeRamp();
                Phosphor.SetColorRamp(brush, fadeRamp);
            }

            // Fade length is time-based and comes from the persistence mode through the display
            // settings converter.
            fadeRamp.Duration = GraphDisplaySettings.PersistenceModeConverter.ConvertValueToDriver(persistenceMode);
            fadeRamp.DurationKind = DurationKind.Time;
            // The fade colour follows the current plot colour string; a string ColorConverter
            // cannot parse throws here.
            fadeRamp.FadeColor = (Color)ColorConverter.ConvertFromString(PlotColorViewModelAttribute.CurrentValue);
        }

        /// <summary>
        /// Updates for Pin.
        /// </summary>
        public void UpdateForPinAware()
        {
            // Raised separately because IsChannelShownInVisualization is computed and depends on
            // the user filter, which is not one of this view model's attributes.
            NotifyPropertyChanged(nameof(IsChannelShownInVisualization));
        }

        /// <summary>
        /// Retrieves a brush based on the passed in plot renderer.
        /// </summary>
        /// <param name="renderer">The plot renderer for who we want to get a brush for.</param>
        /// <returns>A SolidColorBrush.</returns>
        protected abstract SolidColorBrush GetBrushForRenderer(PlotRenderer renderer);

        /// <summary>
        /// Gets the channel view model attribute action lists.
        /// </summary>
        /// <returns>List of view model attribute lists.</returns>
        protected abstract IViewModelAttributeActionList GetChannelViewModelAttributeActionLists();

        /// <summary>
        /// Pushes the current colour into the renderer's brush and any fade ramp already attached,
        /// so traces and persistence stay the same colour; it does nothing when the renderer has no
        /// brush.
        /// </summary>
        protected void UpdatePlotColorForPlotViewModel(IPlotViewModel viewModel)
        {
            Color color = (Color)ColorConverter.ConvertFromString(PlotColorViewModelAttribute.CurrentValue);

            SolidColorBrush brush = GetBrushForRenderer(viewModel.PlotRenderer);
            if (brush != null)
            {
                brush.Color = color;
                FadeRamp fade = (FadeRamp)Phosphor.GetColorRamp(brush);
                if (fade != null)
                {
                    fade.FadeColor = color;
                }
            }
        }

        private Image GetChannelPlotIcon()
        {
            // Builds a new Image on every read of Icon, so legend and tree never share one
            // element.
            return new Image { Source = Channel.IconSource };
        }

        private void RegisterAttributeActionLists()
        {
            AttributeActionLists.AddRange(AliasViewModelAttribute.CreateViewModelAttributeActionLists());
            AttributeActionLists.AddRange(EnabledViewModelAttribute.CreateViewModelAttributeActionLists());
            AttributeActionLists.AddRange(PlotColorViewModelAttribute.CreateViewModelAttributeActionLists());
            AttributeActionLists.AddRange(PlotVisible.CreateViewModelAttributeActionLists());
            AttributeActionLists.Add(GetChannelViewModelAttributeActionLists());
            foreach (var attributeActionList in AttributeActionLists)
            {
                // Every list is registered with the parent, including the derived class's list
                // added last.
                InstrumentViewModel.AddAttributeActionList(attributeActionList);
            }
        }
    }
}
