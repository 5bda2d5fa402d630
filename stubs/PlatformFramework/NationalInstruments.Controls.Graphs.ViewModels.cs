// Stand-in for the host framework's NationalInstruments.Controls.Graphs namespace (view-model part): the base view
// model of an instrument shown in the instrument panels, graph divisions, tier-two list items, the pin selection
// header and tier-one indicator view models, and the undo / redo stacks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using NationalInstruments.Composition;
using NationalInstruments.Controls;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Controls.Menu;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Dataflow.ComponentModel;
using NationalInstruments.Core;
using NationalInstruments.Shell;

namespace NationalInstruments.Controls.Graphs
{
    /// <summary>
    /// Base of an instrument's view model in the instrument panels. It observes its instrument's channels and
    /// attributes (registering itself) and runs the registered attribute action lists for the changed attributes;
    /// the host tells it when the instrument starts or stops. It starts or stops the instrument for its run commands.
    /// </summary>
    public abstract class BaseInstrumentPanelsInstrumentViewModel : BaseViewModel, IInstrumentPanelsInstrumentViewModel, IChannelCollectionObserver
    {
        /// <summary>
        /// Stands in for the base view model of an instrument panel and a few small view models
        /// around it. The constructor registers the view model as an observer of its instrument's
        /// channels and attributes, and FinalizeViewModel undoes that after running its finalize
        /// observers. OnChangeAttributes builds the model action list on the first non-empty
        /// change, then runs it and each registered list over a copy of the list of lists.
        /// Afterwards it raises Layout or MinimumHeight notices when a changed attribute is in the
        /// matching set. The tier-one indicator adds its own action list to the instrument view
        /// model, and UnregisterAttributeNotificationLists takes it off again.
        /// </summary>
        private readonly List<IViewModelAttributeActionList> _attributeActionLists = new List<IViewModelAttributeActionList>();
        private readonly List<IFinalizeViewModelObserver> _finalizeObservers = new List<IFinalizeViewModelObserver>();
        private IModelAttributeActionList _modelAttributeActionList;

        protected BaseInstrumentPanelsInstrumentViewModel(IInstrument instrument, ICompositionHost host)
        {
            Instrument = instrument;
            CompositionHost = host;
            ContextMenuProvider = new ContextMenuProvider(() => CollectInstrumentSpecificContextMenuItems(null));
            instrument?.AddChannelCollectionObserver(this);
            instrument?.AddAttributeObserver(this);
        }

        public IInstrument Instrument { get; }

        protected IPinMapService PinMapService => Instrument?.QueryService<IPinMapService>().FirstOrDefault();

        protected ICompositionHost CompositionHost { get; }

        /// <summary>The instrument-wide context menu items.</summary>
        public ContextMenuProvider ContextMenuProvider { get; }

        public virtual bool CanCapture => false;

        public virtual bool SupportsCapture => false;

        public abstract string HeaderTitle { get; }

        public virtual IEnumerable<IChannel> ChannelsForHeaderSubtitle => Enumerable.Empty<IChannel>();

        public abstract string UnlocalizedInstrumentName { get; }

        public virtual bool ShowScrollableRegionSeparator => false;

        public virtual InstrumentNotificationPresentationType InstrumentNotificationPresentationType => default(InstrumentNotificationPresentationType);

        public virtual bool SupportsPinSelection => false;

        public double MinimumHeight => GetLargePanelMinimumHeight();

        public bool CanStartInstrument => Instrument != null && Instrument.CanStartInstrument;

        /// <summary>Channels that the pin / site filter hides.</summary>
        public IEnumerable<IChannel> HiddenMappedPinAwareChannels => AllChannels.Where(channel => !channel.MatchesUserFilter).ToList();

        /// <summary>How many hidden channels are in use (not idle).</summary>
        public string HiddenPinCountsText
        {
            get
            {
                int hidden = HiddenMappedPinAwareChannels.Count(channel => !IsPinAwareChannelIdle(channel));
                return hidden == 0 ? string.Empty : hidden + " hidden";
            }
        }

        private IEnumerable<IChannel> AllChannels =>
            (Instrument?.Memento as IChannelCollection)?.Channels ?? Enumerable.Empty<IChannel>();

        public void StartInstrument()
        {
            Instrument?.Start();
        }

        public void StopInstrument()
        {
            Instrument?.Stop();
        }

        public void AddAttributeActionList(IViewModelAttributeActionList attributeActionList)
        {
            if (attributeActionList != null && !_attributeActionLists.Contains(attributeActionList))
            {
                _attributeActionLists.Add(attributeActionList);
            }
        }

        public void RemoveAttributeActionList(IViewModelAttributeActionList attributeActionList)
        {
            _attributeActionLists.Remove(attributeActionList);
        }

        public void AddFinalizeObserver(IFinalizeViewModelObserver observer)
        {
            if (observer != null && !_finalizeObservers.Contains(observer))
            {
                _finalizeObservers.Add(observer);
            }
        }

        public void FinalizeViewModel()
        {
            foreach (IFinalizeViewModelObserver observer in _finalizeObservers.ToList())
            {
                observer.FinalizeViewModel();
            }

            _finalizeObservers.Clear();
            _attributeActionLists.Clear();
            Instrument?.RemoveChannelCollectionObserver(this);
            Instrument?.RemoveAttributeObserver(this);
        }

        public virtual void OnStart(IInstrument instrument)
        {
            NotifyPropertyChanged(nameof(CanStartInstrument));
        }

        public virtual void OnStop(IInstrument instrument, bool goalStateIsStarted, bool previousStateIsStarted)
        {
            NotifyPropertyChanged(nameof(CanStartInstrument));
        }

        public virtual void OnAddChannels(IChannelCollection channelCollection, IEnumerable<IChannel> newChannels)
        {
            NotifyPropertyChanged(nameof(HiddenPinCountsText));
        }

        public virtual void OnRemoveChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels)
        {
            NotifyPropertyChanged(nameof(HiddenPinCountsText));
        }

        void IChannelCollectionObserver.UpdateChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels)
        {
        }

        /// <summary>Runs the attribute action lists for the changed attributes, then notifies the layout and height.</summary>
        public virtual void OnChangeAttributes(IInstrument instrument, IReadOnlyCollection<IAttribute> attributes)
        {
            if (attributes == null || attributes.Count == 0)
            {
                return;
            }

            if (_modelAttributeActionList == null)
            {
                _modelAttributeActionList = CreateModelAttributeActionList();
            }

            _modelAttributeActionList?.InvokeActions(attributes);
            foreach (IViewModelAttributeActionList list in _attributeActionLists.ToList())
            {
                list.InvokeActions(attributes);
            }

            if (GetAttributesCausingLayoutChange().Intersect(attributes).Any())
            {
                NotifyPropertyChanged("Layout");
            }

            if (GetAttributesCausingMinimumHeightChange().Intersect(attributes).Any())
            {
                NotifyPropertyChanged(nameof(MinimumHeight));
            }
        }

        public abstract IInstrumentView CreateVisualizationView();

        public virtual FrameworkElement CreateHeaderPanelCustomSection()
        {
            return null;
        }

        public virtual IEnumerable<IViewModelAttribute> CreateNonScrollableSettingsPanelViewModelAttributes()
        {
            return Enumerable.Empty<IViewModelAttribute>();
        }

        public abstract IEnumerable<IViewModelAttribute> CreateSettingsPanelViewModelAttributes();

        public virtual IReadOnlyDictionary<string, InstrumentPanelsTierTwoHostInformation> CollectTierTwoInformation()
        {
            return new Dictionary<string, InstrumentPanelsTierTwoHostInformation>();
        }

        public virtual IEnumerable<IAttribute> GetAttributesCausingTierTwoClear()
        {
            return Enumerable.Empty<IAttribute>();
        }

        public virtual double GetLargePanelMinimumHeight()
        {
            return 0d;
        }

        public virtual IEnumerable<IAttribute> GetAttributesCausingMinimumHeightChange()
        {
            return Enumerable.Empty<IAttribute>();
        }

        public virtual IEnumerable<InstrumentPanelsAuxiliaryTierTwoCommandSource> CollectAuxiliaryTierTwoCommandSources()
        {
            return Enumerable.Empty<InstrumentPanelsAuxiliaryTierTwoCommandSource>();
        }

        protected virtual IEnumerable<IMenuItem> CollectInstrumentSpecificDynamicMenuItems(object commandParameter)
        {
            return Enumerable.Empty<IMenuItem>();
        }

        protected virtual IEnumerable<IMenuItem> CollectInstrumentSpecificContextMenuItems(object commandParameter)
        {
            return Enumerable.Empty<IMenuItem>();
        }

        protected virtual IModelAttributeActionList CreateModelAttributeActionList()
        {
            return AttributeActionListFactory.CreateModelAttributeActionList(NotifyPropertyChanged);
        }

        protected virtual IEnumerable<IAttribute> GetAttributesCausingLayoutChange()
        {
            return Enumerable.Empty<IAttribute>();
        }

        protected virtual void AddSettingsPanelViewModelAttributesForChannelForPinAware(ISettingsPanelViewModelAttributeBuilder builder, IChannel channel, bool showBlockSeparator)
        {
        }

        protected virtual void UpdateForPinAware()
        {
        }

        protected virtual bool IsPinAwareChannelIdle(IChannel channel)
        {
            return false;
        }

        /// <summary>Adds a row naming the device of <paramref name="channel"/> (its channel source's device part).</summary>
        protected void AddDeviceHeadingToSettingsPanel(SettingsPanelViewModelAttributeBuilder builder, IChannel channel, bool isFirstDevice)
        {
            string deviceName = channel?.Source?.CurrentValue.GetDeviceNameFromChannelSource() ?? string.Empty;
            builder.AddCustomRow(new CustomVisualFactory(() => new System.Windows.Controls.TextBlock
            {
                Text = deviceName,
                Margin = new Thickness(0, isFirstDevice ? 0 : 8, 0, 0),
            }));
        }

        /// <summary>Adds a row with <see cref="HiddenPinCountsText"/>.</summary>
        protected void AddHiddenPinCountsTextBlock(SettingsPanelViewModelAttributeBuilder builder)
        {
            builder.AddCustomRow(new CustomVisualFactory(() => new System.Windows.Controls.TextBlock { Text = HiddenPinCountsText }));
        }

        /// <summary>Adds the settings of every channel the pin / site filter shows.</summary>
        protected void CreateSettingsPanelViewModelAttributesForPinAware(SettingsPanelViewModelAttributeBuilder builder)
        {
            List<IChannel> shown = AllChannels.Where(channel => channel.MatchesUserFilter).ToList();
            for (int index = 0; index < shown.Count; index++)
            {
                AddSettingsPanelViewModelAttributesForChannelForPinAware(builder, shown[index], index + 1 < shown.Count);
            }
        }

        /// <summary>The channels the pin / site filter shows.</summary>
        protected IEnumerable<TChannel> GetFilteredChannelsForTierTwoForPinAware<TChannel>(IEnumerable<TChannel> channels)
            where TChannel : IChannel
        {
            return (channels ?? Enumerable.Empty<TChannel>()).Where(channel => channel.MatchesUserFilter).ToList();
        }
    }

    /// <summary>Division counts of a graph.</summary>
    public class GraphDivisions : IDivisionInformation
    {
        public GraphDivisions(double horizontalDivisions, int verticalDivisions)
        {
            HorizontalDivisions = horizontalDivisions;
            VerticalDivisions = verticalDivisions;
        }

        public double HorizontalDivisions { get; }

        public int VerticalDivisions { get; }
    }

    /// <summary>An item of a tier-two window's list: a label and the attributes it shows, or a separator.</summary>
    public interface IInstrumentPanelsTierTwoListItem
    {
        string Label { get; }

        string Identifier { get; }

        bool IsSeparator { get; }

        IEnumerable<IViewModelAttribute> CreateViewModelAttributes();
    }

    /// <summary>The pin selection section header: refreshed when the pin / site filter changes.</summary>
    public class PinSelectionHeaderViewModel : BaseViewModel
    {
        public PinSelectionHeaderViewModel(IInstrumentViewModel instrumentViewModel)
        {
            InstrumentViewModel = instrumentViewModel;
        }

        public IInstrumentViewModel InstrumentViewModel { get; }

        /// <summary>Every property may have changed.</summary>
        public void UpdateForPinAware()
        {
            NotifyPropertyChanged(string.Empty);
        }
    }

    /// <summary>The tier-one indicator of a settings group: a one-line summary of the attributes it sums up, kept current.</summary>
    public class TierOneIndicatorForTierTwoViewModel : BaseViewModel
    {
        private readonly IViewModelAttributeActionList _attributeActionList;

        public TierOneIndicatorForTierTwoViewModel(IInstrumentViewModel instrumentViewModel, IEnumerable<IAttribute> attributes)
        {
            Verifier.VerifyArgumentIsNotNull(instrumentViewModel, nameof(instrumentViewModel));
            InstrumentViewModel = instrumentViewModel;
            Attributes = (attributes ?? Enumerable.Empty<IAttribute>()).Where(attribute => attribute != null).ToList();
            _attributeActionList = AttributeActionListFactory.CreateViewModelAttributeActionList(NotifyPropertyChanged);
            foreach (IAttribute attribute in Attributes)
            {
                _attributeActionList.Add(attribute, () => NotifyPropertyChanged(nameof(Text)));
            }

            instrumentViewModel.AddAttributeActionList(_attributeActionList);
        }

        public IInstrumentViewModel InstrumentViewModel { get; }

        public IReadOnlyList<IAttribute> Attributes { get; }

        /// <summary>The available attributes' values, comma separated.</summary>
        public string Text => string.Join(", ", Attributes.Where(attribute => attribute.Available).Select(attribute => attribute.CurrentValueAsString));

        public void UnregisterAttributeNotificationLists()
        {
            InstrumentViewModel.RemoveAttributeActionList(_attributeActionList);
        }
    }

    /// <summary>The host's undo / redo history. The stand-in host keeps none, so there is nothing to clear.</summary>
    public static class UndoRedo
    {
        public static void ClearUndoRedoStacks(IInstrument instrument)
        {
        }
    }
}
