/*
 * Backs an oscilloscope instrument panel. It builds the tier-one settings panel, the tier-two
 * configuration windows and the buttons that open them, channel context menus, and the minimum
 * height the large panel needs. Every setting is read from or written to the instrument memento.
 * Views and view models for single channels are created only when first requested and cached in
 * per-channel dictionaries; OnRemoveChannels drops and unregisters them as channels go away.
 * CollectTierTwoInformation registers windows under string keys, and
 * CollectAuxiliaryTierTwoCommandSources points graph and results-area buttons at those same keys,
 * so the two must agree. Menu actions such as auto setup, default configuration and most run-mode
 * changes are wrapped in UpdateAction objects and handed to Instrument.UpdateHardwareWithAction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Graphs;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Controls;
using NationalInstruments.InstrumentFramework.Controls.Menu;
using NationalInstruments.InstrumentFramework.Plugin;
using NationalInstruments.InstrumentFramework.Scope.Triggers.Internal;
using NationalInstruments.Shell;
using NationalInstruments.Utilities;
using NationalInstruments.Semiconductor.Specifications;
using StringsLocalization = NationalInstruments.InstrumentFramework.Scope.Resources.Strings;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// Plugin specific instrument framework, (MVVM), implementation.
    /// </summary>
    internal sealed class InstrumentViewModel : BaseInstrumentPanelsInstrumentViewModel
    {
        #region Fields

        /// <summary>
        /// Stays false until the first OnChangeAttributes call sets it to true, and nothing in this
        /// class sets it back, so CanCapture reports false only before any attribute change has
        /// arrived.
        /// </summary>
        private bool _canCapture;
        /// <summary>
        /// Backing fields for the lazily built views and view models exposed by the private
        /// properties below. Each is null until its property, or a factory lambda that reads it,
        /// first runs, and is then reused for the life of this view model.
        /// </summary>
        private ItemPickerView _timingView;
        private TierOneIndicatorForTierTwoView _tierOneIndicatorForTiming;
        private AcquisitionControlView _acquisitionControlView;
        private AcquisitionControlViewModel _acquisitionControlViewModel;
        private AveragingControlView _averagingControlView;
        /// <summary>
        /// Per-channel caches keyed by the channel object and filled on demand by
        /// GetItemPickerViewForChannel, the FFT averaging factory in CollectTierTwoInformation,
        /// GetTierOneIndicatorForChannel and GetMeasurementsConfigurationViewForChannel.
        /// OnRemoveChannels removes a channel's entries, and for the first three it also
        /// unregisters their notification or action lists. A channel added after removal therefore
        /// gets freshly built views.
        /// </summary>
        private readonly IDictionary<ITimeDomainChannel, ItemPickerView> _voltsPerDivViewForChannel = new Dictionary<ITimeDomainChannel, ItemPickerView>();
        private readonly IDictionary<IFFTChannel, AveragingControlView> _averagingControlViewForChannel = new Dictionary<IFFTChannel, AveragingControlView>();
        private readonly IDictionary<IScopeChannel, TierOneIndicatorForTierTwoView> _tierOneIndicatorForChannel = new Dictionary<IScopeChannel, TierOneIndicatorForTierTwoView>();
        private readonly IDictionary<IScopeChannel, MeasurementsConfigurationView> _measurementConfigurationViewForChannel = new Dictionary<IScopeChannel, MeasurementsConfigurationView>();
        /// <summary>
        /// Holds the view model behind each cached measurement configuration view, so
        /// ResetToDefaultMeasurementsSettings can reach every configuration that has been opened.
        /// It is filled together with _measurementConfigurationViewForChannel and emptied together
        /// with it in OnRemoveChannels.
        /// </summary>
        private readonly IDictionary<IScopeChannel, MeasurementsConfigurationViewModel> _measurementConfigurationViewModelForChannel = new Dictionary<IScopeChannel, MeasurementsConfigurationViewModel>();
        private TriggerStateIndicator _triggerStateIndicator;
        private MeasurementSettingsViewModel _measurementSettingsViewModel;

        /// <summary>
        /// Created on the first CreateHeaderPanelCustomSection call and shared by every header view
        /// built after that, so all of them show the same state.
        /// </summary>
        private CustomHeaderViewModel _customHeaderViewModel;

        /// <summary>
        /// Item identifiers pick an entry inside a tier-two window. Several hold the same text as
        /// the window identifiers below: CollectTierTwoInformation uses some item identifiers as
        /// dictionary keys, while CollectAuxiliaryTierTwoCommandSources looks those windows up by
        /// window identifier, so the matching strings must stay equal.
        /// </summary>
        private const string TimeGraphDisplaySettingsTierTwoItemIdentifier = "TimeGraphDisplaySettingsIdentifier";
        private const string FrequencyGraphDisplaySettingsTierTwoItemIdentifier = "FrequencyGraphDisplaySettingsIdentifier";
        private const string FrequencyDomainXAxisSettingsTierTwoItemIdentifier = "FrequencyDomainXAxisSettingsIdentifier";
        private const string FrequencyDomainYAxisSettingsTierTwoItemIdentifier = "FrequencyDomainYAxisSettingsIdentifier";
        private const string MeasurementSettingsTierTwoItemIdentifier = "MeasurementSettingsIdentifier";
        private const string TriggeringTierTwoItemIdentifier = "TriggeringIdentifier";
        private const string TimingHorizontalTierTwoItemIdentifier = "TimingHorizontalIdentifier";
        private const string TimingAcquisitionTierTwoItemIdentifier = "TimingAcquisitionIdentifier";
        private const string PeakSearchTierTwoItemIdentifier = "PeakSearchSettingsIdentifier";

        /// <summary>
        /// Window identifiers name whole tier-two windows. For example,
        /// TimeGraphDisplaySettingsTierTwoWindowIdentifier and
        /// TimeGraphDisplaySettingsTierTwoItemIdentifier both hold
        /// "TimeGraphDisplaySettingsIdentifier", and MeasurementsTierTwoWindowIdentifier holds the
        /// same text as MeasurementSettingsTierTwoItemIdentifier, which is the key of the
        /// Measurements window.
        /// </summary>
        private const string TimeGraphDisplaySettingsTierTwoWindowIdentifier = "TimeGraphDisplaySettingsIdentifier";
        private const string FrequencyGraphDisplaySettingsTierTwoWindowIdentifier = "FrequencyGraphDisplaySettingsIdentifier";
        private const string FrequencyDomainXAxisSettingsTierTwoWindowIdentifier = "FrequencyDomainXAxisSettingsIdentifier";
        private const string FrequencyDomainYAxisSettingsTierTwoWindowIdentifier = "FrequencyDomainYAxisSettingsIdentifier";
        private const string InstrumentTierTwoWindowIdentifier = "InstrumentSettingsIdentifier";
        private const string MeasurementsTierTwoWindowIdentifier = "MeasurementSettingsIdentifier";
        private const string PeakSearchTierTwoWindowIdentifier = "PeakSearchSettingsIdentifier";

        /// <summary>
        /// Created on the first CreateTriggerHeaderSection call and reused by every trigger header
        /// view built afterwards.
        /// </summary>
        private TriggerHeaderViewModel _triggerHeaderViewModel;
        /// <summary>
        /// Built once in the constructor. UpdateForPinAware refreshes it, and
        /// CreatePinSelectionHeaderSection gives this same instance to every pin selection header
        /// view as its DataContext.
        /// </summary>
        private readonly PinSelectionHeaderViewModel _pinSelectionHeaderViewModel;
        /// <summary>
        /// One shared instance, passed to every MeasurementsConfigurationViewModel that
        /// GetMeasurementsConfigurationViewForChannel creates.
        /// </summary>
        private readonly MeasurementSourcesViewModel _measurementSourcesViewModel;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentViewModel"/> class.
        /// </summary>
        /// <param name="instrument">The instrument.</param>
        /// <param name="host">The host.</param>
        public InstrumentViewModel(IInstrument instrument, Composition.ICompositionHost host)
            : base(instrument, host)
        {
            // The visualization and header view models are built eagerly here, because tier-two
            // delegates, menu actions, context-menu commands and UpdateForPinAware dereference
            // them without first checking whether a view exists.
            VisualizationViewModel = new VisualizationViewModel(this);
            _pinSelectionHeaderViewModel = new PinSelectionHeaderViewModel(this);
            _measurementSourcesViewModel = new MeasurementSourcesViewModel(this);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Get-only and assigned once in the constructor; the time-domain, frequency-domain and
        /// results-area view models used throughout this class are all reached through it.
        /// </summary>
        public VisualizationViewModel VisualizationViewModel { get; }

        public override bool CanCapture => _canCapture;

        public override bool SupportsCapture => true;

        /// <inheritdoc/>
        public override string HeaderTitle => StringsLocalization.Oscilloscope;

        /// <inheritdoc/>
        public override IEnumerable<IChannel> ChannelsForHeaderSubtitle => InstrumentMemento.GetHardwareChannels();

        /// <inheritdoc/>
        public override string UnlocalizedInstrumentName => "NationalInstruments.InstrumentFramework.Scope";

        /// <inheritdoc/>
        public override bool ShowScrollableRegionSeparator => true;

        /// <inheritdoc/>
        public override InstrumentNotificationPresentationType InstrumentNotificationPresentationType => InstrumentNotificationPresentationType.AlertOverVisualization;

        /// <inheritdoc/>
        public InstrumentMemento InstrumentMemento => (InstrumentMemento)Instrument.Memento;

        /// <inheritdoc/>
        public override bool SupportsPinSelection => true;

        #endregion

        #region Private Properties

        /// <summary>
        /// Built the first time the property is read, bound to the memento's TimePerDiv attribute
        /// as a box-style picker, then cached in _timingView. The read happens when the
        /// CustomVisualFactory passed to the timing section in AddTimingSectionToSettingsPanel
        /// runs.
        /// </summary>
        private ItemPickerView TimingView => _timingView ?? (_timingView = new ItemPickerView(new ItemPickerViewModel(InstrumentMemento.Timing.TimePerDiv, this, StringsLocalization.TimePerDiv, ItemPickerVisual.Box)));

        /// <summary>
        /// The acquisition control view and its view model are cached separately. OnStart, OnStop
        /// and the context menu use the view model directly, so the view model can exist before any
        /// view wraps it, and the view then reuses that same instance.
        /// </summary>
        private AcquisitionControlView AcquisitionControlView => _acquisitionControlView ?? (_acquisitionControlView = new AcquisitionControlView(AcquisitionControlViewModel));

        private AcquisitionControlViewModel AcquisitionControlViewModel => _acquisitionControlViewModel ?? (_acquisitionControlViewModel = new AcquisitionControlViewModel(this));

        /// <summary>
        /// Binds an averaging control to the instrument-wide acquisition settings: the acquisition
        /// mode, averaging count, number of averages, a label, and the reset action for the average
        /// count. Verifier rejects a null view model before the memento is read.
        /// </summary>
        private static AveragingControlViewModel<AcquisitionMode> CreateAcquisitionAveragingControlViewModel(InstrumentViewModel instrumentViewModel)
        {
            Verifier.VerifyArgumentIsNotNull(instrumentViewModel, nameof(instrumentViewModel));
            var acquisitionSettings = instrumentViewModel.InstrumentMemento.AcquisitionSettings;
            return new AveragingControlViewModel<AcquisitionMode>(instrumentViewModel, acquisitionSettings.AcquisitionMode, acquisitionSettings.AveragingCount, acquisitionSettings.NumberOfAverages, InstrumentFramework.Resources.Strings.AveragedWaveforms, acquisitionSettings.ResetNumberOfAverages);
        }

        /// <summary>
        /// Same construction as the acquisition version, but bound to one FFT channel's averaging
        /// mode, average count, averaged-waveform count and reset action. CollectTierTwoInformation
        /// calls it at most once per channel and caches the resulting view.
        /// </summary>
        private static AveragingControlViewModel<FFTAveragingMode> CreateFFTChannelAveragingControlViewModel(InstrumentViewModel instrumentViewModel, IFFTChannel fftChannel)
        {
            Verifier.VerifyArgumentIsNotNull(instrumentViewModel, nameof(instrumentViewModel));
            Verifier.VerifyArgumentIsNotNull(fftChannel, nameof(fftChannel));
            return new AveragingControlViewModel<FFTAveragingMode>(instrumentViewModel, fftChannel.AveragingMode, fftChannel.NumberOfAverages, fftChannel.NumberOfAveragedWaveforms, InstrumentFramework.Resources.Strings.AveragedFFTWaveforms, fftChannel.ResetNumberOfAveragedWaveforms);
        }

        /// <summary>
        /// One acquisition averaging view, built on first read and shared by the Acquisition item
        /// of the instrument tier-two window.
        /// </summary>
        private AveragingControlView AveragingControlView => _averagingControlView ?? (_averagingControlView = new AveragingControlView(CreateAcquisitionAveragingControlViewModel(this)));

        /// <summary>
        /// Trigger state indicator shown in the header of the horizontal and acquisition section,
        /// bound to TriggerSettings.TriggerState and cached after its first read.
        /// </summary>
        private TriggerStateIndicator TriggerStateIndicator => _triggerStateIndicator ?? (_triggerStateIndicator = new TriggerStateIndicator(new TriggerStateIndicatorViewModel(InstrumentMemento.TriggerSettings.TriggerState, this)));

        private MeasurementSettingsViewModel MeasurementSettingsViewModel => _measurementSettingsViewModel ?? (_measurementSettingsViewModel = new MeasurementSettingsViewModel(InstrumentMemento.MeasurementSettings));
        #endregion

        #region IInstrumentViewModel Implemented Members

        /// <inheritdoc/>
        public override void OnStart(IInstrument instrument)
        {
            // IsRunning is set on every start, before the base handler runs; OnStop, in contrast,
            // clears it only under a condition.
            AcquisitionControlViewModel.IsRunning = true;
            base.OnStart(instrument);
        }

        /// <inheritdoc/>
        public override void OnStop(IInstrument instrument, bool goalStateIsStarted, bool previousStateIsStarted)
        {
            // IsRunning is cleared only when the instrument was started before this stop, so a
            // stop request from a state that was not started leaves the acquisition control
            // unchanged. goalStateIsStarted is only passed on to the base class.
            if (previousStateIsStarted)
            {
                AcquisitionControlViewModel.IsRunning = false;
            }

            base.OnStop(instrument, goalStateIsStarted, previousStateIsStarted);
        }

        /// <inheritdoc/>
        public override void OnAddChannels(IChannelCollection channelCollection, IEnumerable<IChannel> newChannels)
        {
            base.OnAddChannels(channelCollection, newChannels);

            //No user-configurable settings on FFT channels
            IEnumerable<IFFTChannel> channels = channelCollection.Channels.OfType<IFFTChannel>();
            // Raises MinimumHeight only when this batch contains an FFT channel and the collection
            // now holds exactly one, that is, when the first FFT channel appears.
            // GetLargePanelMinimumHeight adds the frequency display only while an FFT channel
            // exists. Adding a further FFT channel to one already present makes the count two and
            // raises nothing.
            if (newChannels.OfType<IFFTChannel>().Any() && channels.Count() == 1)
            {
                //This results in a layout change so we need to notify MainControlViewModel that the layout has changed.
                NotifyPropertyChanged(nameof(MinimumHeight));
            }
        }

        /// <inheritdoc/>
        public override void OnRemoveChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels)
        {
            // Base handling runs first. Then each removed channel's cached views are taken out of
            // every dictionary; those holding notification or action lists are unregistered so
            // they stop following attributes of a channel that is gone. A channel whose view was
            // never built is absent from the dictionary, so Remove returns false and nothing is
            // unregistered.
            base.OnRemoveChannels(channelCollection, channels);

            foreach (ITimeDomainChannel remChannel in channels.OfType<ITimeDomainChannel>())
            {
                ItemPickerView voltsPerDivView;
                // Remove with an out parameter returns the cached view while deleting its entry,
                // so it can be unregistered right after removal without a separate lookup.
                if (_voltsPerDivViewForChannel.Remove(remChannel, out voltsPerDivView))
                {
                    voltsPerDivView.UnregisterAttributeNotificationLists();
                }
            }

            // Scope channel removal covers the tier-one indicator and both measurement caches. The
            // measurement view and view model are only dropped from their dictionaries, with no
            // unregister call, so ResetToDefaultMeasurementsSettings no longer visits them.
            foreach (IScopeChannel remChannel in channels.OfType<IScopeChannel>())
            {
                TierOneIndicatorForTierTwoView tierOneIndicatorForTierTwoView;
                if (_tierOneIndicatorForChannel.Remove(remChannel, out tierOneIndicatorForTierTwoView))
                {
                    tierOneIndicatorForTierTwoView.UnregisterAttributeNotificationLists();
                }

                _measurementConfigurationViewForChannel.Remove(remChannel);
                _measurementConfigurationViewModelForChannel.Remove(remChannel);
            }

            // An FFT averaging view keeps its view model as DataContext; it is cast to
            // IAveragingControlViewModel to reach UnregisterAttributeActionLists.
            foreach (IFFTChannel removedChannel in channels.OfType<IFFTChannel>())
            {
                AveragingControlView averagingControlView;
                if (_averagingControlViewForChannel.Remove(removedChannel, out averagingControlView))
                {
                    ((IAveragingControlViewModel)averagingControlView.DataContext).UnregisterAttributeActionLists();
                }
            }

            //No user-configurable settings on FFT channels. Removing the last one results in a layout change, which MainControlViewModel needs to be notified of.
            if (channels.OfType<IFFTChannel>().Any() && !channelCollection.Channels.OfType<IFFTChannel>().Any())
            {
                this.NotifyPropertyChanged(nameof(MinimumHeight));
            }
        }

        /// <inheritdoc/>
        public override IInstrumentView CreateVisualizationView()
        {
            // A new view is returned on each call, but every view shares the single
            // VisualizationViewModel built in the constructor.
            return new VisualizationView(this, VisualizationViewModel);
        }

        /// <inheritdoc/>
        public override FrameworkElement CreateHeaderPanelCustomSection()
        {
            // The view model is created only once and reused, while a new CustomHeaderView is
            // built on each call, so every header produced here displays the same state.
            if (_customHeaderViewModel == null)
            {
                _customHeaderViewModel = new CustomHeaderViewModel(this);
            }
            return new CustomHeaderView(_customHeaderViewModel);
        }

        /// <inheritdoc/>
        public override void OnChangeAttributes(IInstrument instrument, IReadOnlyCollection<IAttribute> attributes)
        {
            base.OnChangeAttributes(instrument, attributes);

            #region On Change Attributes

            // Any call enables capture, whatever attributes it carries and even when the
            // collection is empty.
            _canCapture = true;

            IEnumerable<IBooleanAttribute> booleanAttributes = attributes.OfType<IBooleanAttribute>();
            // HiddenPinCountsText is raised only when a changed boolean attribute is the Enabled
            // attribute of a hidden mapped channel. The Any check on booleanAttributes skips
            // scanning the hidden channels when no boolean attribute changed. Enabling or
            // disabling a visible channel raises nothing here.
            if (booleanAttributes.Any() && HiddenMappedPinAwareChannels.Any(ch => booleanAttributes.Contains(ch.Enabled)))
            {
                NotifyPropertyChanged(nameof(HiddenPinCountsText));
            }
            #endregion
        }

        /// <summary>
        /// Builds the fixed, non-scrolling part of the settings panel: the acquisition control row
        /// first, then the horizontal and acquisition section. The acquisition view is only fetched
        /// when the row's factory lambda runs.
        /// </summary>
        public override IEnumerable<IViewModelAttribute> CreateNonScrollableSettingsPanelViewModelAttributes()
        {
            var builder = new SettingsPanelViewModelAttributeBuilder(Instrument);
            builder.AddCustomRow(new CustomVisualFactory(() => AcquisitionControlView));
            AddTimingSectionToSettingsPanel(builder);
            return builder.ViewModelAttributes;
        }

        /// <summary>
        /// Creates the settings panel view model attributes for measure instrument mode.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<IViewModelAttribute> CreateSettingsPanelViewModelAttributes()
        {
            // Sections are added in display order: triggering, then channels or pins, then the FFT
            // and math channels with their add buttons.
            var builder = new SettingsPanelViewModelAttributeBuilder(Instrument);
            AddTriggerSectionToSettingsPanel(builder);
            AddChannelsSectionToSettingsPanel(builder);
            AddAdditionalChannelsSectionToSettingsPanel(builder);

            return builder.ViewModelAttributes;
        }

        /// <inheritdoc/> 
        public override IReadOnlyDictionary<string, InstrumentPanelsTierTwoHostInformation> CollectTierTwoInformation()
        {
            // Instrument window items, in order: Horizontal, Acquisition with the shared averaging
            // view as a custom visual, a separator, and Triggering. Each item holds a delegate, so
            // its attribute list is built when the delegate is invoked rather than while this
            // dictionary is assembled.
            IList<IInstrumentPanelsTierTwoListItem> instrumentTierTwoItems = new List<IInstrumentPanelsTierTwoListItem>
            {
                InstrumentPanelsTierTwoListItemFactory.CreateInstrumentPanelsTierTwoListItem(
                    StringsLocalization.Horizontal,
                    TimingHorizontalTierTwoItemIdentifier,
                    InstrumentMemento.Timing.CreateHorizontalAttributeListCreatorDelegate(Instrument)),
                InstrumentPanelsTierTwoListItemFactory.CreateInstrumentPanelsTierTwoListItem(
                    StringsLocalization.Acquisition,
                    TimingAcquisitionTierTwoItemIdentifier,
                    InstrumentMemento.Timing.CreateAcquisitionAttributeListCreatorDelegate(Instrument, new CustomVisualFactory(() => AveragingControlView))),
                InstrumentPanelsTierTwoListItemFactory.CreateInstrumentPanelsTierTwoSeparator(),
                InstrumentPanelsTierTwoListItemFactory.CreateInstrumentPanelsTierTwoListItem(
                    StringsLocalization.Triggering,
                    TriggeringTierTwoItemIdentifier,
                    CreateTriggeringAttributeListCreatorDelegate())
            };
            
            // Channel window: with a valid pin map file the title uses the pins wording and the
            // hardware channels are filtered for pin-aware display; otherwise every hardware
            // channel is listed under the channels title. Each item shows the channel alias and
            // uses the channel name as its item identifier, the same name
            // CollectAuxiliaryTierTwoCommandSources passes when opening a channel in the
            // Measurements window.
            IList<IInstrumentPanelsTierTwoListItem> tierTwoChannelList = new List<IInstrumentPanelsTierTwoListItem>();
            IEnumerable<Channel> channels = InstrumentMemento.GetHardwareChannels();
            var titleForSection = PinMapService.FileIsValid
                                ? InstrumentFramework.Constants.InstrumentPanelsTierTwo.TierTwoWindowTitleForPins
                                : InstrumentFramework.Constants.InstrumentPanelsTierTwo.TierTwoWindowTitleForChannels;
            var channelsFiltered = PinMapService.FileIsValid ? GetFilteredChannelsForTierTwoForPinAware(channels)
                                                            : channels;
            foreach (Channel channel in channelsFiltered)
            {
                IInstrumentPanelsTierTwoListItem channelTierTwoItem =
                    InstrumentPanelsTierTwoListItemFactory.CreateInstrumentPanelsTierTwoListItem(
                        channel.Alias.CurrentValue,
                        channel.Name.CurrentValue,
                        channel.CreateAttributeListCreatorDelegate(Instrument));
                tierTwoChannelList.Add(channelTierTwoItem);
            }

            // The software channel window lists FFT channels first and math channels after them in
            // the same list, both limited to channels passing the user filter.
            IList<IInstrumentPanelsTierTwoListItem> fftTierTwoItemList = new List<IInstrumentPanelsTierTwoListItem>();
            foreach (var channel in InstrumentMemento.GetFFTChannels().Where(channel => channel.MatchesUserFilter))
            {
                // The factory creates an FFT channel's averaging view the first time it runs and
                // caches it per channel, so reopening the window reuses the view and
                // OnRemoveChannels can unregister it. The lambda captures the foreach variable,
                // which C# gives a fresh copy on each iteration, so each factory refers to its own
                // channel.
                var averagingControlView = new CustomVisualFactory(() =>
                {
                    AveragingControlView view;
                    if (!_averagingControlViewForChannel.TryGetValue(channel, out view))
                    {
                        view = new AveragingControlView(CreateFFTChannelAveragingControlViewModel(this, channel));
                        _averagingControlViewForChannel[channel] = view;
                    }
                    return view;
                });

                IInstrumentPanelsTierTwoListItem channelTierTwoItem =
                    InstrumentPanelsTierTwoListItemFactory.CreateInstrumentPanelsTierTwoListItem(
                        channel.Alias.CurrentValue,
                        channel.Name.CurrentValue,
                        channel.CreateAttributeListCreatorDelegate(Instrument, averagingControlView));
                fftTierTwoItemList.Add(channelTierTwoItem);
            }

            foreach (var channel in InstrumentMemento.GetMathChannels().Where(channel => channel.MatchesUserFilter))
            {
                IInstrumentPanelsTierTwoListItem channelTierTwoItem =
                    InstrumentPanelsTierTwoListItemFactory.CreateInstrumentPanelsTierTwoListItem(
                        channel.Alias.CurrentValue,
                        channel.Name.CurrentValue,
                        channel.CreateAttributeListCreatorDelegate(Instrument));
                fftTierTwoItemList.Add(channelTierTwoItem);
            }

            // Measurements window items are assembled separately because the same per-channel
            // ordering and pin-aware filtering also apply there.
            IList<IInstrumentPanelsTierTwoListItem> measurementsTierTwoItemList = CreateMeasurementTierTwoListItems();

            // Time graph display window: the two custom visuals are a clear-display button wired
            // to the time-domain ClearGraph and that graph's clear-persistence button, each
            // created only when its factory runs.
            ViewModelAttributeListCreatorDelegate timeGraphDisplaySettingAttributeListCreatorDelegate =
                InstrumentMemento.TimeDisplay.CreateAttributeListCreatorDelegateForGraphDisplaySettings(Instrument,
                    new CustomVisualFactory(() => { return CreateClearDisplayButton(VisualizationViewModel.TimeDomainViewModel.ClearGraph); }),
                    new CustomVisualFactory(() => { return VisualizationViewModel.TimeDomainViewModel.TimeDomainPersistenceViewModel.CreateClearPersistenceButton(); }));
            IList<IInstrumentPanelsTierTwoListItem> timeGraphDisplaySettingsTierTwoItemList = new List<IInstrumentPanelsTierTwoListItem>
            {
                InstrumentPanelsTierTwoListItemFactory.CreateInstrumentPanelsTierTwoListItem(
                    TimeGraphDisplaySettingsTierTwoItemIdentifier,
                    timeGraphDisplaySettingAttributeListCreatorDelegate)
            };

            // Same arrangement for the frequency graph, bound to the frequency-domain view model
            // and its FFT persistence view model.
            ViewModelAttributeListCreatorDelegate frequencyGraphDisplaySettingAttributeListCreatorDelegate =
                InstrumentMemento.FrequencyDisplay.CreateAttributeListCreatorDelegateForGraphDisplaySettings(
                    Instrument,
                    new CustomVisualFactory(() => { return CreateClearDisplayButton(VisualizationViewModel.FrequencyDomainViewModel.ClearGraph); }),
                    new CustomVisualFactory(() => { return VisualizationViewModel.FrequencyDomainViewModel.FFTPersistenceViewModel.CreateClearPersistenceButton(); }));
            IList<IInstrumentPanelsTierTwoListItem> frequencyGraphDisplaySettingsTierTwoItemList = new List<IInstrumentPanelsTierTwoListItem>
            {
                InstrumentPanelsTierTwoListItemFactory.CreateInstrumentPanelsTierTwoListItem(
                    FrequencyGraphDisplaySettingsTierTwoItemIdentifier,
                    frequencyGraphDisplaySettingAttributeListCreatorDelegate)
            };

            // The X and Y axis windows each hold a single item whose delegate builds the axis
            // controls afresh every time it is invoked.
            IList<IInstrumentPanelsTierTwoListItem> xAxisFrequencyDomainsGraphDisplaySettingTierTwoItemList = new List<IInstrumentPanelsTierTwoListItem>
            {
                InstrumentPanelsTierTwoListItemFactory.CreateInstrumentPanelsTierTwoListItem(
                    FrequencyDomainXAxisSettingsTierTwoItemIdentifier,
                    CreateAttributeListCreatorDelegateForFrequencyDomainXAxisGraphSettings())
            };

            IList<IInstrumentPanelsTierTwoListItem> yAxisFrequencyDomainsGraphDisplaySettingTierTwoItemList = new List<IInstrumentPanelsTierTwoListItem>
            {
                InstrumentPanelsTierTwoListItemFactory.CreateInstrumentPanelsTierTwoListItem(
                    FrequencyDomainYAxisSettingsTierTwoItemIdentifier,
                    CreateAttributeListCreatorDelegateForFrequencyDomainYAxisGraphSettings())
            };

            // Peak search uses its window identifier both as the item identifier and as the
            // dictionary key.
            IList<IInstrumentPanelsTierTwoListItem> peakSearchTierTwoItemList = new List<IInstrumentPanelsTierTwoListItem>
            {                
                InstrumentPanelsTierTwoListItemFactory.CreateInstrumentPanelsTierTwoListItem(
                    PeakSearchTierTwoWindowIdentifier,
                    InstrumentMemento.MarkerCollection.CreateDelegateForPeakSearchSettings(Instrument))
            };

            // Fixed widths for the instrument, software channel and measurements windows; the
            // channel window and the window-mode entries pass no width.
            const double instrumentTierTwoWindowWidth = 458d;
            const double softwareChannelTierTwoWindowWidth = 408d;
            const double measurementsTierTwoWindowWidth = 558d;

            // Keys are the identifiers other code uses to open each window. The Measurements key
            // is MeasurementSettingsTierTwoItemIdentifier, whose text equals
            // MeasurementsTierTwoWindowIdentifier used by the results-area buttons, and the graph
            // and axis keys are item identifiers equal to their window identifiers. Window-mode
            // entries pass an empty title and null as the fourth argument.
            return new Dictionary<string, InstrumentPanelsTierTwoHostInformation>
            {
                // key = TierTwoControlIdentifier, value = TierTwoHostInformation for control
                {
                    InstrumentTierTwoWindowIdentifier,
                    new InstrumentPanelsTierTwoHostInformation(
                        instrumentTierTwoItems,
                        InstrumentPanelsTierTwoMode.InstrumentSettings,
                        StringsLocalization.TierTwoInstrumentConfiguration,
                        null,
                        instrumentTierTwoWindowWidth)
                },
                {
                    Constants.ChannelSettingsTierTwoWindowIdentifier,
                    new InstrumentPanelsTierTwoHostInformation(
                        tierTwoChannelList,
                        InstrumentPanelsTierTwoMode.InstrumentSettings,
                        titleForSection)
                },
                {
                    Constants.SoftwareChannelSettingsTierTwoWindowIdentifier,
                    new InstrumentPanelsTierTwoHostInformation(
                        fftTierTwoItemList,
                        InstrumentPanelsTierTwoMode.InstrumentSettings,
                        StringsLocalization.TierTwoSoftwareChannelConfiguration,
                        null,
                        softwareChannelTierTwoWindowWidth)
                },
                {
                    MeasurementSettingsTierTwoItemIdentifier,
                    new InstrumentPanelsTierTwoHostInformation(
                        measurementsTierTwoItemList,
                        InstrumentPanelsTierTwoMode.InstrumentSettings,
                        StringsLocalization.Measurements,
                        null,
                        measurementsTierTwoWindowWidth)
                },
                {
                    TimeGraphDisplaySettingsTierTwoItemIdentifier,
                    new InstrumentPanelsTierTwoHostInformation(
                        timeGraphDisplaySettingsTierTwoItemList,
                        InstrumentPanelsTierTwoMode.Window,
                        "",
                        null)
                },
                {
                    FrequencyGraphDisplaySettingsTierTwoItemIdentifier,
                    new InstrumentPanelsTierTwoHostInformation(
                        frequencyGraphDisplaySettingsTierTwoItemList,
                        InstrumentPanelsTierTwoMode.Window,
                        "",
                        null)
                },
                {
                    FrequencyDomainXAxisSettingsTierTwoItemIdentifier,
                    new InstrumentPanelsTierTwoHostInformation(
                        xAxisFrequencyDomainsGraphDisplaySettingTierTwoItemList,
                        InstrumentPanelsTierTwoMode.Window,
                        "",
                        null)
                },
                {
                    FrequencyDomainYAxisSettingsTierTwoItemIdentifier,
                    new InstrumentPanelsTierTwoHostInformation(
                        yAxisFrequencyDomainsGraphDisplaySettingTierTwoItemList,
                        InstrumentPanelsTierTwoMode.Window,
                        "",
                        null)
                },
                {
                    PeakSearchTierTwoWindowIdentifier,
                    new InstrumentPanelsTierTwoHostInformation(
                        peakSearchTierTwoItemList,
                        InstrumentPanelsTierTwoMode.Window,
                        "",
                        null)
                }
            };
        }

        /// <summary>
        /// Returning an empty sequence reports that no attribute change causes the tier-two windows
        /// to be cleared.
        /// </summary>
        public override IEnumerable<IAttribute> GetAttributesCausingTierTwoClear()
        {
            return Enumerable.Empty<IAttribute>();
        }

        /// <summary>
        /// Sums the heights of the stacked display areas: document border, timing row, time
        /// display, measurements display, then the frequency display only while an FFT channel
        /// exists and the marker table only while markers are enabled, with a splitter before each
        /// area after the time display. Example: OnDemand data display, no FFT channels and markers
        /// off gives border + 40 + time display minimum + one splitter + measurements minimum.
        /// Turning markers on adds one more splitter plus the marker display minimum.
        /// </summary>
        public override double GetLargePanelMinimumHeight()
        {
            double minimumHeight = 0;
            InstrumentMemento instrumentMemento = InstrumentMemento;

            //Adding the margin for document border thickness
            minimumHeight += InstrumentFramework.Constants.InstrumentPanels.DocumentBorderThickness;
            //Timing attributes are 40 when source is DataPort and 30 when the attributes are normal
            minimumHeight += instrumentMemento.Timing.DataDisplay.CurrentValue == DataDisplayMode.OnDemand ? 40 : 30;

            // The value passed to GetMinimumHeight differs per area: 300 for the time and
            // frequency displays, 75 for the measurements and marker displays.
            minimumHeight += instrumentMemento.TimeDisplayContainerAttributes.GetMinimumHeight(300);
            minimumHeight += InstrumentFramework.Constants.InstrumentPanels.DisplayContainerSplitterHeight;

            minimumHeight += instrumentMemento.MeasurementsDisplayContainerAttributes.GetMinimumHeight(75);
            
            // FFT presence is not among the attributes in GetAttributesCausingMinimumHeightChange;
            // OnAddChannels and OnRemoveChannels raise MinimumHeight instead when the first FFT
            // channel arrives or the last one leaves.
            if (instrumentMemento.GetFFTChannels().Any())
            {
                minimumHeight += InstrumentFramework.Constants.InstrumentPanels.DisplayContainerSplitterHeight;
                minimumHeight += instrumentMemento.FrequencyDisplayContainerAttributes.GetMinimumHeight(300);
            }

            //Check if Markers are enbaled to show Marker tables.
            if(instrumentMemento.MarkerCollection.MarkersEnabled.CurrentValue)
            {
                minimumHeight += InstrumentFramework.Constants.InstrumentPanels.DisplayContainerSplitterHeight;
                minimumHeight += instrumentMemento.MarkersDisplayContainerAttributes.GetMinimumHeight(75);
            }

            return minimumHeight;
        }

        /// <summary>
        /// Lists the attributes whose changes alter GetLargePanelMinimumHeight's result: the data
        /// display mode that picks 40 or 30, the markers switch, and the collapsed state of the
        /// four display containers whose minimum heights are summed.
        /// </summary>
        public override IEnumerable<IAttribute> GetAttributesCausingMinimumHeightChange()
        {
            return new List<IAttribute>
            {
                InstrumentMemento.Timing.DataDisplay,
                InstrumentMemento.MarkerCollection.MarkersEnabled,
                InstrumentMemento.FrequencyDisplayContainerAttributes.IsContentCollapsed,
                InstrumentMemento.TimeDisplayContainerAttributes.IsContentCollapsed,
                InstrumentMemento.MarkersDisplayContainerAttributes.IsContentCollapsed,
                InstrumentMemento.MeasurementsDisplayContainerAttributes.IsContentCollapsed
            };
        }

        public override IEnumerable<InstrumentPanelsAuxiliaryTierTwoCommandSource> CollectAuxiliaryTierTwoCommandSources()
        {
            // With no visualization view model there are no buttons to bind, so no command sources
            // are offered.
            if (VisualizationViewModel == null)
            {
                return Enumerable.Empty<InstrumentPanelsAuxiliaryTierTwoCommandSource>();
            }
            // Each source ties a button to a window identifier and to the item to select inside
            // it. The four graph and axis buttons are always added, in this order, whatever
            // channels exist.
            var auxiliaryCommandSources = new List<InstrumentPanelsAuxiliaryTierTwoCommandSource>();
            var InstrumentGraphSettingsCommandSource = new InstrumentPanelsAuxiliaryTierTwoCommandSource(VisualizationViewModel.TimeDomainViewModel.GraphSettingsButton, TimeGraphDisplaySettingsTierTwoItemIdentifier, TimeGraphDisplaySettingsTierTwoWindowIdentifier);
            auxiliaryCommandSources.Add(InstrumentGraphSettingsCommandSource);

            var FGraphSettingsCommandSource = new InstrumentPanelsAuxiliaryTierTwoCommandSource(VisualizationViewModel.FrequencyDomainViewModel.GraphSettingsButton, FrequencyGraphDisplaySettingsTierTwoItemIdentifier, FrequencyGraphDisplaySettingsTierTwoWindowIdentifier);
            auxiliaryCommandSources.Add(FGraphSettingsCommandSource);

            var FGraphXAxisSettingsCommandSource = new InstrumentPanelsAuxiliaryTierTwoCommandSource(VisualizationViewModel.FrequencyDomainViewModel.XAxisSettingsButton, FrequencyDomainXAxisSettingsTierTwoItemIdentifier, FrequencyDomainXAxisSettingsTierTwoWindowIdentifier);
            auxiliaryCommandSources.Add(FGraphXAxisSettingsCommandSource);

            var FGraphYAxisSettingsCommandSource = new InstrumentPanelsAuxiliaryTierTwoCommandSource(VisualizationViewModel.FrequencyDomainViewModel.YAxisSettingsButton, FrequencyDomainYAxisSettingsTierTwoItemIdentifier, FrequencyDomainYAxisSettingsTierTwoWindowIdentifier);
            auxiliaryCommandSources.Add(FGraphYAxisSettingsCommandSource);
            
            // With no channels at all the method stops here: the measurement configuration,
            // measurement settings and peak search buttons get no command sources, and the
            // configuration button's IsEnabled is left as it was.
            if (!InstrumentMemento.Channels.Any())
            {
                return auxiliaryCommandSources;
            }
            var measurementsConfigurationButton = VisualizationViewModel.ResultsAreaViewModel.MeasurementConfigurationButton;
            // The configuration button opens the Measurements window at one channel: the first
            // enabled channel among those passing the user filter, else the first filtered
            // channel. Example: filtered channels A (disabled) and B (enabled) select B; if both
            // are disabled, A is selected. When no channel passes the filter, the button is
            // disabled and gets no source.
            var configuredChannels = InstrumentMemento.Channels.Where(channel => channel.MatchesUserFilter);
            if (configuredChannels.Any())
            {
                var enabledChannels = configuredChannels.Where(channel => channel.Enabled.CurrentValue);
                IChannel channel = enabledChannels.Any() ? enabledChannels.First() : configuredChannels.First();
                var measurementsSettingsCommandSource = new InstrumentPanelsAuxiliaryTierTwoCommandSource(measurementsConfigurationButton, MeasurementsTierTwoWindowIdentifier, channel.Name.CurrentValue);
                auxiliaryCommandSources.Add(measurementsSettingsCommandSource);
                measurementsConfigurationButton.IsEnabled = true;
            }
            else
            {
                measurementsConfigurationButton.IsEnabled = false;
            }

            // The settings button uses the window identifier as its item identifier as well; this
            // selects the Settings entry because that text equals
            // MeasurementSettingsTierTwoItemIdentifier, the identifier
            // CreateMeasurementTierTwoListItems gives the Settings item.
            var MGraphMeasurementsSettingsCommandSource = new InstrumentPanelsAuxiliaryTierTwoCommandSource(VisualizationViewModel.ResultsAreaViewModel.MeasurementSettingsButton, MeasurementsTierTwoWindowIdentifier, MeasurementsTierTwoWindowIdentifier);
            auxiliaryCommandSources.Add(MGraphMeasurementsSettingsCommandSource);

            // The peak search toggle is taken from the frequency-domain marker collection view
            // model and opens the peak search window.
            var peakSearchSettingsCommandSource = new InstrumentPanelsAuxiliaryTierTwoCommandSource(VisualizationViewModel.FrequencyDomainViewModel.MarkerCollectionViewModel.PeakSearchSettingsToggleButton, PeakSearchTierTwoWindowIdentifier, PeakSearchTierTwoWindowIdentifier);
            auxiliaryCommandSources.Add(peakSearchSettingsCommandSource);

            return auxiliaryCommandSources;
        }
        #endregion

        #region Menu Actions

        /// <summary>
        /// Wraps auto setup in a StopAndRestart update action: the lambda sets the AutoSetup flag
        /// and then runs SetupInstrument, so both steps happen inside the hardware update instead
        /// of directly on the caller's path.
        /// </summary>
        public void AutoSetup()
        {
            var autoSetupAction = new UpdateAction(() =>
            {
                InstrumentMemento.AutoSetup.CurrentValue = true;
                SetupInstrument();
            }, 
            UpdateBehavior.StopAndRestart);

            Instrument.UpdateHardwareWithAction(autoSetupAction);
        }

        /// <summary>
        /// The default-configuration steps run in this order inside one StopAndRestart action: set
        /// the DefaultConfiguration flag, reset measurement settings for every channel whose
        /// configuration view model exists, remove all software channels through the channel queue
        /// manager, restore the visualization defaults, then run SetupInstrument.
        /// </summary>
        public void DefaultConfiguration()
        {
            var defaultConfigurationAction = new UpdateAction(() =>
            {
                InstrumentMemento.DefaultConfiguration.CurrentValue = true;
                ResetToDefaultMeasurementsSettings();
                Instrument.ChannelQueueManager.RemoveChannels(InstrumentMemento.GetSoftwareChannels());
                VisualizationViewModel.DefaultSetup();
                SetupInstrument();
            }, 
            UpdateBehavior.StopAndRestart);

            Instrument.UpdateHardwareWithAction(defaultConfigurationAction);
        }

        /// <summary>
        /// Only sets the statistics reset flag, and uses the Reconfigure behavior instead of
        /// StopAndRestart.
        /// </summary>
        public void ResetAllStatistics()
        {
            var resetStatisticsAction = new UpdateAction(() =>
            {
                InstrumentMemento.ResetAllStatisticsFlag.CurrentValue = true;
            }, 
            UpdateBehavior.Reconfigure);

            Instrument.UpdateHardwareWithAction(resetStatisticsAction);
        }

        /// <summary>
        /// Works as a run/stop toggle. When the instrument can start, it is started in Running mode
        /// and UpdatePersistence is called with false on both graphs; otherwise the instrument is
        /// stopped and UpdatePersistence is called with true on both.
        /// </summary>
        public void UpdateRunMode()
        {
            if (CanStartInstrument)
            {
                ChangeRunMode(RunMode.Running);
                VisualizationViewModel.TimeDomainViewModel.UpdatePersistence(false);
                VisualizationViewModel.FrequencyDomainViewModel.UpdatePersistence(false);

            }
            else
            {
                StopInstrument();
                VisualizationViewModel.TimeDomainViewModel.UpdatePersistence(true);
                VisualizationViewModel.FrequencyDomainViewModel.UpdatePersistence(true);
            }
        }

        /// <summary>
        /// When the instrument can start, the run mode is written straight to the memento, both
        /// graphs are cleared and the instrument is started. Otherwise the mode change is sent as
        /// an update action, and the graphs are cleared first only for WaitingOnSingle, so other
        /// modes keep the traces already on screen.
        /// </summary>
        public void ChangeRunMode(RunMode runMode)
        {
            if (CanStartInstrument)
            {
                InstrumentMemento.UpdateRunMode(runMode);
                VisualizationViewModel.TimeDomainViewModel.ClearGraph(true);
                VisualizationViewModel.FrequencyDomainViewModel.ClearGraph(true);

                StartInstrument();
            }
            else
            {
                //When in Waiting For Session, we are able to
                //single sequence without stopping the instrument
                if (runMode == RunMode.WaitingOnSingle)
                {
                    VisualizationViewModel.TimeDomainViewModel.ClearGraph(true);
                    VisualizationViewModel.FrequencyDomainViewModel.ClearGraph(true);
                }

                // This UpdateAction is built without an explicit UpdateBehavior, unlike the menu
                // actions above, which pass StopAndRestart or Reconfigure.
                var updateModeAction = new UpdateAction(() =>
                {
                    InstrumentMemento.UpdateRunMode(runMode);
                });
                Instrument.UpdateHardwareWithAction(updateModeAction);
            }
        }

        #endregion

        #region Protected Methods

        /// <inheritdoc/>
        protected override IEnumerable<IMenuItem> CollectInstrumentSpecificDynamicMenuItems(object commandParameter)
        {
            // This instrument adds no dynamic menu items of its own.
            return Enumerable.Empty<IMenuItem>();
        }

        /// <inheritdoc/>
        protected override IEnumerable<IMenuItem> CollectInstrumentSpecificContextMenuItems(object commandParameter)
        {
            // Run/Stop and Run Once share weight 0.2 and the separator at 0.299 follows them. Both
            // commands come from the acquisition control view model, which is created here if no
            // earlier caller needed it.
            var menu = new MenuBuilder();
            menu.AddMenu(MenuItemFactory.CreateMenuItem(AcquisitionControlViewModel.RunStopCommand, InstrumentFramework.Resources.Strings.RunStop, 0.2, this));
            menu.AddMenu(MenuItemFactory.CreateMenuItem(AcquisitionControlViewModel.SingleCommand, StringsLocalization.RunOnce, 0.2, this));
            menu.AddMenu(MenuItemFactory.CreateSeparator(0.299));
            return menu.MenuItems;
        }

        /// <summary>
        /// Create the IModelAttributeActionList.
        /// </summary>
        /// <returns></returns>
        protected override IModelAttributeActionList CreateModelAttributeActionList()
        {
            // Attribute action lists created for this view model report their changes through
            // NotifyPropertyChanged.
            return AttributeActionListFactory.CreateModelAttributeActionList(NotifyPropertyChanged);
        }

        /// <inheritdoc/>
        protected override IEnumerable<IAttribute> GetAttributesCausingLayoutChange()
        {
            return new List<IAttribute>(InstrumentMemento.GetAttributesCausingLayoutChange());
        }

        /// <inheritdoc/>
        protected override void AddSettingsPanelViewModelAttributesForChannelForPinAware(ISettingsPanelViewModelAttributeBuilder builder, IChannel channel, bool showBlockSeparator)
        {
            // Only concrete Channel instances get rows; any other IChannel returns without adding
            // anything. Rows are built the same way as in the non-pin-aware channel section, with
            // the volts-per-division picker, tier-one indicator and channel context menu resolved
            // lazily.
            var scopeChannel = channel as Channel;
            if (scopeChannel == null)
            {
                return;
            }
            var parameterizedContextMenuService = new ContextMenuService(contextMenuRoutedEventArgs => GetChannelContextMenu(scopeChannel));
            scopeChannel.CreateSettingsPanelViewModelAttributesForChannel(builder, showBlockSeparator, new CustomVisualFactory(() => GetItemPickerViewForChannel(scopeChannel)), new CustomVisualFactory(() => GetTierOneIndicatorForChannel(scopeChannel)), parameterizedContextMenuService);
        }

        /// <inheritdoc/>
        protected override void UpdateForPinAware()
        {
            // Both the visualization and the pin selection header are refreshed when pin-aware
            // state changes.
            VisualizationViewModel.UpdateForPinAware();
            _pinSelectionHeaderViewModel.UpdateForPinAware();
        }

        /// <inheritdoc/>
        protected override bool IsPinAwareChannelIdle(IChannel channel)
        {
            // A pin-aware channel counts as idle exactly when its Enabled attribute is false.
            return !channel.Enabled.CurrentValue;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// This function sets up the instrument by removing all software channels,
        /// selects the time domain first channel, and starts acquiring data
        /// if the task state allows it.
        /// </summary>
        private void SetupInstrument()
        {
            // First() throws InvalidOperationException when the memento has no time-domain
            // channels, so setup expects at least one.
            VisualizationViewModel.TimeDomainViewModel.SetSelectedChannelViewModel(InstrumentMemento.GetTimeDomainChannels().First());

            // Both graphs are cleared and UpdatePersistence is called with false before any
            // restart, matching the started branch of UpdateRunMode.
            VisualizationViewModel.TimeDomainViewModel.ClearGraph(true);
            VisualizationViewModel.FrequencyDomainViewModel.ClearGraph(true);
            VisualizationViewModel.TimeDomainViewModel.UpdatePersistence(false);
            VisualizationViewModel.FrequencyDomainViewModel.UpdatePersistence(false);

            // Run mode is set to Running just before the start; when the instrument cannot start,
            // neither the run mode nor the run state is changed.
            if (Instrument.CanStartInstrument)
            {
                InstrumentMemento.TriggerSettings.RunMode.CurrentValue = RunMode.Running;
                StartInstrument();
            }

            // Undo/redo history for the instrument is cleared at the end of every setup, including
            // when no start happened.
            UndoRedo.ClearUndoRedoStacks(Instrument);
        }

        /// <summary>
        /// Creates the line-style volts-per-division picker for a channel on first request, bound
        /// to its YUnitsPerDiv, and returns the cached one afterwards. OnRemoveChannels drops and
        /// unregisters it. Math channels reach this method too, from the additional channels
        /// section.
        /// </summary>
        private ItemPickerView GetItemPickerViewForChannel(ITimeDomainChannel channel)
        {
            ItemPickerView itemPickerView;
            if (!_voltsPerDivViewForChannel.TryGetValue(channel, out itemPickerView))
            {
                itemPickerView = new ItemPickerView(
                    new ItemPickerViewModel(channel.YUnitsPerDiv, this, StringsLocalization.VoltsPerDiv, ItemPickerVisual.Line));
                _voltsPerDivViewForChannel.Add(channel, itemPickerView);
            }

            return itemPickerView;
        }

        /// <summary>
        /// The indicator attributes are read from the channel once, when its view is first created;
        /// later calls return the cached view. Hardware, FFT and math channels all share this
        /// cache.
        /// </summary>
        private TierOneIndicatorForTierTwoView GetTierOneIndicatorForChannel(IScopeChannel channel)
        {
            TierOneIndicatorForTierTwoView tierOneIndicatorForTierTwoView;
            if (!_tierOneIndicatorForChannel.TryGetValue(channel, out tierOneIndicatorForTierTwoView))
            {
                tierOneIndicatorForTierTwoView = CreateTierOneIndicator(this, channel.GetTierOneIndicatorAttributes());
                _tierOneIndicatorForChannel.Add(channel, tierOneIndicatorForTierTwoView);
            }

            return tierOneIndicatorForTierTwoView;
        }

        /// <summary>
        /// Create Tier One Indicator for each Channel
        /// </summary>
        /// <param name="instrumentViewModel"></param>
        /// <param name="attributes"></param>
        /// <returns></returns>
        private static TierOneIndicatorForTierTwoView CreateTierOneIndicator(IInstrumentViewModel instrumentViewModel, IEnumerable<IAttribute> attributes)
        {
            // Used both for channel indicators and for the timing section's indicator, which is
            // cached in a field rather than in a dictionary.
            return new TierOneIndicatorForTierTwoView(new TierOneIndicatorForTierTwoViewModel(instrumentViewModel, attributes));
        }

        /// <summary>
        /// Creates the view and its view model together and stores both, so
        /// ResetToDefaultMeasurementsSettings can find the view model later. Every view model
        /// receives the shared _measurementSourcesViewModel.
        /// </summary>
        private MeasurementsConfigurationView GetMeasurementsConfigurationViewForChannel(IScopeChannel channel)
        {
            MeasurementsConfigurationView measurementsConfigurationView;
            if (!_measurementConfigurationViewForChannel.TryGetValue(channel, out measurementsConfigurationView))
            {
                var viewModel = new MeasurementsConfigurationViewModel(channel, this, _measurementSourcesViewModel);
                measurementsConfigurationView = new MeasurementsConfigurationView(viewModel);

                _measurementConfigurationViewModelForChannel.Add(channel, viewModel);
                _measurementConfigurationViewForChannel.Add(channel, measurementsConfigurationView);
            }

            return measurementsConfigurationView;
        }

        private IList<IInstrumentPanelsTierTwoListItem> CreateMeasurementTierTwoListItems()
        {
            IList<IInstrumentPanelsTierTwoListItem> measurementsTierTwoItemList = new List<IInstrumentPanelsTierTwoListItem>
            {
                //Add the tier-two item for the instrument-level measurement settings as the first item under the Measurements tab
                InstrumentPanelsTierTwoListItemFactory.CreateInstrumentPanelsTierTwoListItem(StringsLocalization.Settings,
                                                                                         MeasurementSettingsTierTwoItemIdentifier,
                                                                                         MeasurementSettingsViewModel.CreateAttributeListCreatorDelegate(Instrument, VisualizationViewModel.ResultsAreaViewModel)),

                //Add a separator to separate the item for the instrument-level measurement settings from the channel-level measurement settings
                InstrumentPanelsTierTwoListItemFactory.CreateInstrumentPanelsTierTwoSeparator()
            };

            //The first channel under the Measurements tab should be immediately after the separator we just added
            IEnumerable<Channel> channels = InstrumentMemento.GetHardwareChannels();
            // Uses the same pin-aware filtering as the channel window, so the Measurements list
            // shows the same hardware channels in the same order.
            var channelsFiltered = PinMapService.FileIsValid ? GetFilteredChannelsForTierTwoForPinAware(channels)
                                                            : channels;
            foreach (IChannel measurementsChannel in channelsFiltered)
            {
                // The factory for each item calls GetMeasurementsConfigurationViewForChannel, so a
                // channel's configuration view and view model exist only once that visual has been
                // requested.
                IScopeChannel scopeChannel = measurementsChannel as IScopeChannel;
                IInstrumentPanelsTierTwoListItem channelTierTwoItem =
                    InstrumentPanelsTierTwoListItemFactory.CreateInstrumentPanelsTierTwoListItem(
                        measurementsChannel.Alias.CurrentValue,
                        measurementsChannel.Name.CurrentValue,
                        scopeChannel.CreateAttributeListCreatorDelegateForMeasurements(this, new CustomVisualFactory(() => GetMeasurementsConfigurationViewForChannel(scopeChannel))));
                measurementsTierTwoItemList.Add(channelTierTwoItem);
            }

            // FFT and math channels follow the hardware channels, each limited to channels passing
            // the user filter and served by the same per-channel configuration cache.
            foreach (var measurementsChannel in InstrumentMemento.GetFFTChannels().Where(channel => channel.MatchesUserFilter))
            {
                IScopeChannel scopeChannel = measurementsChannel;
                IInstrumentPanelsTierTwoListItem channelTierTwoItem =
                    InstrumentPanelsTierTwoListItemFactory.CreateInstrumentPanelsTierTwoListItem(
                        measurementsChannel.Alias.CurrentValue,
                        measurementsChannel.Name.CurrentValue,
                        scopeChannel.CreateAttributeListCreatorDelegateForMeasurements(this, new CustomVisualFactory(() => GetMeasurementsConfigurationViewForChannel(scopeChannel))));
                measurementsTierTwoItemList.Add(channelTierTwoItem);
            }

            foreach (var measurementsChannel in InstrumentMemento.GetMathChannels().Where(channel => channel.MatchesUserFilter))
            {
                IScopeChannel scopeChannel = measurementsChannel;
                IInstrumentPanelsTierTwoListItem channelTierTwoItem =
                    InstrumentPanelsTierTwoListItemFactory.CreateInstrumentPanelsTierTwoListItem(
                        measurementsChannel.Alias.CurrentValue,
                        measurementsChannel.Name.CurrentValue,
                        scopeChannel.CreateAttributeListCreatorDelegateForMeasurements(this, new CustomVisualFactory(() => GetMeasurementsConfigurationViewForChannel(scopeChannel))));
                measurementsTierTwoItemList.Add(channelTierTwoItem);
            }

            return measurementsTierTwoItemList;
        }

        /// <summary>
        /// Add Timing Settings section to the settings panel.
        /// </summary>
        /// <param name="builder">The settings panel builder.</param>
        private void AddTimingSectionToSettingsPanel(
            SettingsPanelViewModelAttributeBuilder builder)
        {
            // The section links to the Acquisition item of the instrument tier-two window and
            // shows the trigger state indicator in its header.
            var memento = InstrumentMemento;
            var helpSource = new HelpSource("Scope.HorizontalSettings");
            ISettingsPanelGroupTierTwoInformation groupTierTwoInformation = SettingsPanelGroupTierTwoInformationFactory.CreateSettingsPanelTierTwoInformation(
                   InstrumentTierTwoWindowIdentifier,
                   TimingAcquisitionTierTwoItemIdentifier,
                   helpSource
               );
            // AddSection returns a disposable scope; the timing rows are added inside the using
            // block, before the scope is disposed.
            using (builder.AddSection(InstrumentFramework.Resources.Strings.HorizontalAndAcquisition,
                        groupTierTwoInformation,
                        new CustomVisualFactory(() => TriggerStateIndicator)))
            {
                // The timing tier-one indicator is built on first use from the timing indicator
                // attributes and kept in _tierOneIndicatorForTiming, so later panel rebuilds reuse
                // it.
                var tierOneIndicatorVisualFactory = new CustomVisualFactory(() => _tierOneIndicatorForTiming ?? (_tierOneIndicatorForTiming = CreateTierOneIndicator(this, memento.Timing.GetTierOneIndicatorAttributes())));
                memento.Timing.CreateSettingsPanelViewModelAttributes(builder, memento, new CustomVisualFactory(() => TimingView), tierOneIndicatorVisualFactory);
            }
        }

        /// <summary>
        /// Adds the triggering view model attributes to the trigger section of settings panel.
        /// </summary>
        /// <param name="builder">The settings panel builder.</param>
        private void AddTriggerSectionToSettingsPanel(ISettingsPanelViewModelAttributeBuilder builder)
        {
            // Links the section to the Triggering item of the instrument window, uses the trigger
            // header as the section header, and takes the tier-one trigger controls from
            // TriggerSettings.
            var helpSource = new HelpSource("Scope.TriggerSettings");
            ISettingsPanelGroupTierTwoInformation groupTierTwoInformation = SettingsPanelGroupTierTwoInformationFactory.CreateSettingsPanelTierTwoInformation(
                   InstrumentTierTwoWindowIdentifier,
                   TriggeringTierTwoItemIdentifier,
                   helpSource
               );
            using (builder.AddSection(StringsLocalization.Triggering,
                        groupTierTwoInformation,
                        new CustomVisualFactory(() => CreateTriggerHeaderSection(InstrumentMemento.TriggerSettings))))
            {
                InstrumentMemento.TriggerSettings.CreateSettingsPanelTierOneControls(builder, Instrument);
            }
        }

        private FrameworkElement CreateTriggerHeaderSection(TriggerSettings triggers)
        {
            // Force Trigger sends the ForceTrigger update action to the hardware and is enabled
            // only while CanExecuteForceTriggerCommand returns true.
            var forceTrigger = new RelayCommand(o => Instrument.UpdateHardwareWithAction(triggers.ForceTrigger.CreateUpdateAction(true)),
                                                o => CanExecuteForceTriggerCommand(Instrument));
            // The header view model is created on the first call, with the command built in that
            // call; every call still returns a new view over it.
            if (_triggerHeaderViewModel == null)
            {
                _triggerHeaderViewModel = new TriggerHeaderViewModel(this, triggers, forceTrigger);
            }

            return new TriggerHeaderView(_triggerHeaderViewModel);
        }

        private bool CanExecuteForceTriggerCommand(IInstrument instrument)
        {
            // Returns false with no instrument or with a memento of another type, and while
            // waiting for sessions or in monitor mode. Otherwise it requires an instrument that
            // can be stopped, realtime sampling and a trigger type other than Immediate. Example:
            // a running instrument in realtime sampling with an Immediate trigger cannot be
            // forced.
            var instrumentMemento = instrument?.Memento as InstrumentMemento;
            if (instrumentMemento == null)
            {
                return false;
            }
            if (instrumentMemento.MonitorMode.CurrentValue.IsWaitingForSessions(instrumentMemento.DebugStatus.CurrentValue) || instrumentMemento.MonitorMode.CurrentValue.IsMonitorMode(instrumentMemento.DebugStatus.CurrentValue))
            {
                return false;
            }
            var samplingMode = instrumentMemento.AcquisitionSettings.CoercedSamplingMode.CurrentValue;
            return instrument.CanStopInstrument &&
                    samplingMode == SamplingMode.Realtime &&
                    instrumentMemento.TriggerSettings.TriggerType.CurrentValue != TriggerType.Immediate;
        }

        private FrameworkElement CreatePinSelectionHeaderSection()
        {
            // A new header view on each call, all bound to the single view model created in the
            // constructor.
            return new PinSelectionHeaderView { DataContext = _pinSelectionHeaderViewModel };
        }

        private void AddChannelsSectionToSettingsPanel(SettingsPanelViewModelAttributeBuilder builder)
        {
            // Pin map validity is read once, so the section title and the body below choose the
            // same mode.
            var isPinAware = PinMapService.FileIsValid;
            using (builder.AddSection(isPinAware ? InstrumentFramework.Resources.Strings.Pins : StringsLocalization.ChannelConfiguration, new CustomVisualFactory(() => CreatePinSelectionHeaderSection())))
            {
                if (isPinAware)
                {
                    AddHiddenPinCountsTextBlock(builder);
                    CreateSettingsPanelViewModelAttributesForPinAware(builder);
                }
                else
                {
                    // Walks hardware channels in order and inserts a device heading whenever a
                    // channel's device name differs from the previous channel's; only the first
                    // heading is flagged through !atLeastOneDeviceSeen. Example: channels on
                    // devices A, A, B get a flagged heading before the first channel and a plain
                    // heading before the third.
                    string lastDeviceName = string.Empty;
                    bool atLeastOneDeviceSeen = false;
                    List<Channel> channels = InstrumentMemento.GetHardwareChannels().ToList();
                    for (var channelIndex = 0; channelIndex < channels.Count; channelIndex++)
                    {
                        Channel channel = channels[channelIndex];

                        // Each iteration declares its own channel variable, so every context menu,
                        // picker and indicator factory built in this loop refers to the right
                        // channel.
                        var parameterizedContextMenuService = new ContextMenuService(contextMenuRoutedEventArgs => GetChannelContextMenu(channel));

                        var deviceName = StringExtensions.GetDeviceNameFromChannelSource(channel.Source.CurrentValue);

                        if (lastDeviceName != deviceName)
                        {
                            lastDeviceName = deviceName;
                            AddDeviceHeadingToSettingsPanel(builder, channel, !atLeastOneDeviceSeen);
                            atLeastOneDeviceSeen = true;
                        }

                        //Always show a block separator unless this is the last channel in the last device.
                        bool showBlockSeparator = !(channelIndex + 1 == channels.Count);
                        // showBlockSeparator is false only for the final channel overall: with
                        // three channels, indices 0 and 1 get separators and index 2 does not,
                        // regardless of device headings.
                        channel.CreateSettingsPanelViewModelAttributesForChannel(builder, showBlockSeparator, new CustomVisualFactory(() => GetItemPickerViewForChannel(channel)), new CustomVisualFactory(() => GetTierOneIndicatorForChannel(channel)), parameterizedContextMenuService);
                    }
                }
            }
        }

        private void AddAdditionalChannelsSectionToSettingsPanel(SettingsPanelViewModelAttributeBuilder builder)
        {
            using (builder.AddSection(StringsLocalization.AddChannels, new CustomVisualFactory(() => CreateButtonsForAdditionalChannelsSection())))
            {
                // The filtered lists are materialized so their counts can decide separators. An
                // FFT row omits its separator only if it is the last FFT row and there are no math
                // channels. Example: 2 FFT and 0 math channels give a separator after the first
                // FFT row only; 2 FFT and 1 math give separators after both FFT rows and none
                // after the math row.
                var fftChannels = InstrumentMemento.GetFFTChannels().Where(c => c.MatchesUserFilter).ToList();
                var mathChannels = InstrumentMemento.GetMathChannels().Where(c => c.MatchesUserFilter).ToList();

                for (var channelIndex = 0; channelIndex < fftChannels.Count; channelIndex++)
                {
                    var showBlockSeparator = !(channelIndex == fftChannels.Count - 1 && mathChannels.Count <= 0);

                    var channel = fftChannels[channelIndex];

                    var parameterizedContextMenuService = new ContextMenuService(contextMenuRoutedEventArgs => GetFftChannelContextMenu(channel));
                    // FFT channels pass null where math channels pass a volts-per-division picker
                    // factory; both use the shared tier-one indicator cache.
                    channel.CreateSettingsPanelViewModelAttributesForChannel(
                        builder,
                        showBlockSeparator,
                        null,
                        new CustomVisualFactory(() => GetTierOneIndicatorForChannel(channel)),
                        parameterizedContextMenuService);
                }

                for (var channelIndex = 0; channelIndex < mathChannels.Count; channelIndex++)
                {
                    //Always show a block separator unless this is the last channel in the last device.
                    bool showBlockSeparator = !(channelIndex == mathChannels.Count - 1);

                    var channel = mathChannels[channelIndex];
                    var parameterizedContextMenuService = new ContextMenuService(contextMenuRoutedEventArgs => GetMathChannelContextMenu(channel));
                    channel.CreateSettingsPanelViewModelAttributesForChannel(builder,
                        showBlockSeparator,
                        new CustomVisualFactory(() => GetItemPickerViewForChannel(channel)),
                        new CustomVisualFactory(() => GetTierOneIndicatorForChannel(channel)),
                        parameterizedContextMenuService);
                }
            }
        }

        /// <summary>
        /// Returns a delegate; each invocation builds a fresh tier-two list with the trigger
        /// attributes followed by the event destination terminals for
        /// Constants.OrderedHardwareEvents.
        /// </summary>
        private ViewModelAttributeListCreatorDelegate CreateTriggeringAttributeListCreatorDelegate()
        {
            return () =>
            {
                TierTwoViewModelAttributeBuilder builder = new TierTwoViewModelAttributeBuilder(Instrument);
                InstrumentMemento.TriggerSettings.AddTriggerViewModelAttributesForTierTwo(builder);
                AddEventsDestinationTerminalViewModelAttributesForTierTwo(InstrumentMemento.EventsConfiguration, builder);

                return builder.ViewModelAttributes;
            };
        }

        private static void AddEventsDestinationTerminalViewModelAttributesForTierTwo(EventsConfiguration<Event, IDriverOperations> eventsConfiguration, TierTwoViewModelAttributeBuilder builder)
        {
            eventsConfiguration.AddEventsDestinationTerminalViewModelAttributesForTierTwo(builder, Constants.OrderedHardwareEvents);
        }

        private FrameworkElement CreateButtonsForAdditionalChannelsSection()
        {
            // Right-aligned horizontal panel holding the FFT and math add buttons, in that order.
            var addChannelButtonsPanel = new System.Windows.Controls.StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };

            addChannelButtonsPanel.Children.Add(ScopeSettingsPanelRowTemplates.GetFFTButton(Instrument));
            addChannelButtonsPanel.Children.Add(ScopeSettingsPanelRowTemplates.GetMathButton(Instrument));

            return addChannelButtonsPanel;
        }
        
        /// <summary>
        /// Builds the tier-two clear button for either graph; clearGraph is that graph's
        /// ClearGraph, and the command always invokes it with true.
        /// </summary>
        private FrameworkElement CreateClearDisplayButton(Action<bool> clearGraph)
        {            
            ShellButton clearDisplayButton = new ShellButton()
            {
                Style = (Style)ScopeResources.Instance["TierTwoWideNoTopMarginButtonStyle"]
            };                           
            // The command's canExecute compares IsWaitingForSessions with false, so a null
            // instrument or a memento of another type yields null, which is not equal to false,
            // and the button is disabled.
            clearDisplayButton.Content = StringsLocalization.DisplayClear;

            //When in Waiting For Session this button is disabled.
            //So does not modify the graph, not change the enabled state of the button.
            clearDisplayButton.Command = new RelayCommand(executeParam => clearGraph.Invoke(true), 
                                canExecuteParam => (Instrument?.Memento as InstrumentMemento)?.IsWaitingForSessions == false);

            clearDisplayButton.SetHelpSourceId("Scope.ClearDisplay");
            return clearDisplayButton;
        }

        /// <summary>
        /// Each invocation builds the Y-axis group fresh: units, reference level, range, then an
        /// Auto Scale button.
        /// </summary>
        private ViewModelAttributeListCreatorDelegate CreateAttributeListCreatorDelegateForFrequencyDomainYAxisGraphSettings()
        {
            return () =>
            {
                var builder = new TierTwoViewModelAttributeBuilder(Instrument);
                var graphSettings = InstrumentMemento.FrequencyDomainGraphSettings;

                // Auto scale sets AutoScaleYAxis to true inside a StopAndRestart update action;
                // the command is enabled only with an instrument that is not waiting for sessions.
                Action autoScaleYAxis = () => graphSettings.AutoScaleYAxis.CurrentValue = true;
                UpdateAction updateAction = new UpdateAction(autoScaleYAxis, UpdateBehavior.StopAndRestart);
                RelayCommand autoScaleCommand = new RelayCommand(o => Instrument.UpdateHardwareWithAction(updateAction),
                                                    o => Instrument != null && !(InstrumentMemento.MonitorMode.CurrentValue.IsWaitingForSessions(InstrumentMemento.DebugStatus.CurrentValue)));

                // The button is created only when the custom item factory runs and takes the
                // single command built for this invocation of the delegate.
                CustomVisualFactory addCommandButton = new CustomVisualFactory(() =>
                {
                    var autoScaleButton = new ShellButton
                    {
                        Style = (Style)InstrumentPanelsResources.Instance["TierTwoWideButtonStyle"]
                    };
                    autoScaleButton.Content = StringsLocalization.AutoScaleYAxis;
                    //We cannot use binding to Command because we need to make sure
                    //it would trigger CommandManager.RequerySuggested which is not 
                    //possible to all AttributeViewModels
                    autoScaleButton.Command = autoScaleCommand;
                    return autoScaleButton;
                });
                using (builder.AddGroup(StringsLocalization.YAxis))
                {
                    builder.AddItem(graphSettings.FFTUnits.CreateEnumViewModelAttribute(Instrument, null, InstrumentFramework.Resources.Strings.Units, EnumControlType.ListBox));
                    builder.AddItem(graphSettings.ReferenceLevel.CreateDoubleViewModelAttribute(Instrument, null, StringsLocalization.ReferenceLevel, NumericTextBoxInteractionModes.MouseAndKeyboard));
                    builder.AddItem(graphSettings.Range.CreateDoubleViewModelAttribute(Instrument, null, StringsLocalization.Range, NumericTextBoxInteractionModes.MouseAndKeyboard));
                    builder.AddCustomItem(addCommandButton);
                }
                return builder.ViewModelAttributes;
            };
        }

        private ViewModelAttributeListCreatorDelegate CreateAttributeListCreatorDelegateForFrequencyDomainXAxisGraphSettings()
        {
            return () =>
            {
                // Rebuilt on each invocation, so the RBW controls follow the ManualOverride and
                // UseManualRBW values at the moment the window asks for them.
                var builder = new TierTwoViewModelAttributeBuilder(Instrument);
                var timing = InstrumentMemento.Timing;
                var manualTimingSettings = InstrumentMemento.Timing.ManualTimingSettings;
                var graphSettings = InstrumentMemento.FrequencyDomainGraphSettings;
                using (builder.AddGroup(StringsLocalization.XAxis))
                {
                    builder.AddItem(graphSettings.Start.CreateDoubleViewModelAttribute(Instrument, null, StringsLocalization.Start, NumericTextBoxInteractionModes.MouseAndKeyboard));
                    builder.AddItem(graphSettings.Stop.CreateDoubleViewModelAttribute(Instrument, null, StringsLocalization.Stop, NumericTextBoxInteractionModes.MouseAndKeyboard));
                    builder.AddItem(graphSettings.CenterFrequency.CreateDoubleViewModelAttribute(Instrument, null, StringsLocalization.CenterFrequency, NumericTextBoxInteractionModes.MouseAndKeyboard));
                    builder.AddItem(graphSettings.Span.CreateDoubleViewModelAttribute(Instrument, null, StringsLocalization.Span, NumericTextBoxInteractionModes.MouseAndKeyboard));
                    builder.AddItem(graphSettings.Scaling.CreateEnumViewModelAttribute(Instrument, null, StringsLocalization.Scaling, EnumControlType.ListBox));

                    //rbw
                    builder.AddItem(!manualTimingSettings.ManualOverride.CurrentValue
                        ? manualTimingSettings.UseManualRBW.CreateEnumViewModelAttribute(Instrument, null, InstrumentFramework.Resources.Strings.RBW, EnumControlType.ListBox)
                        : manualTimingSettings.UseManualRBW.CreateEnumViewModelAttribute(Instrument, null, InstrumentFramework.Resources.Strings.RBW, EnumControlType.ListBox, new EnumViewModelAttributeStrategyForBooleanAttribute(manualTimingSettings.UseManualRBW, true)));
                    // With ManualOverride on, the RBW picker above gets a boolean-attribute
                    // strategy constructed with true; otherwise the default enum picker is used.
                    // The RBW value is editable only while UseManualRBW is true, and sample rate
                    // and record length are always read-only here.
                    builder.AddItem(manualTimingSettings.UseManualRBW.CurrentValue ? graphSettings.RBW.CreateDoubleViewModelAttribute(Instrument, null, String.Empty, NumericTextBoxInteractionModes.MouseAndKeyboard)
                                                                                      : graphSettings.RBW.CreateReadOnlyDoubleViewModelAttribute(Instrument, null, String.Empty));
                    builder.AddItem(timing.SampleRate.CreateReadOnlyDoubleViewModelAttribute(Instrument, null, StringsLocalization.SampleRate));
                    builder.AddItem(timing.RecordLength.CreateReadOnlyIntegerViewModelAttribute(Instrument, null, StringsLocalization.RecordLength));
                }
                return builder.ViewModelAttributes;
            };
        }

        /// <summary>
        /// Gets the context menu items for the given channel.
        /// </summary>
        /// <param name="channel">The channel to get the context menu items for.</param>
        /// <returns>The context menu items for the given channel.</returns>
        private IEnumerable<IMenuItem> GetChannelContextMenu(Channel channel)
        {
            // Bring to Front at 0.1 and a separator at 0.199 are merged with the shared context
            // menu items from ContextMenuProvider.
            MenuBuilder columnMenuItemBuilder = new MenuBuilder();
            columnMenuItemBuilder.AddMenu(
                MenuItemFactory.CreateMenuItem(CreateBringToFrontCommand(channel), 
                InstrumentFramework.Scope.Resources.Strings.BringToFront, 
                0.1));
            columnMenuItemBuilder.AddMenu(MenuItemFactory.CreateSeparator(0.199));
            return MenuBuilder.MergeMenuLists(ContextMenuProvider.GetContextMenuItems(), columnMenuItemBuilder.MenuItems);
        }

        /// <summary>
        /// Gets the context menu items for the given software channel.
        /// </summary>
        /// <param name="channel">The channel to get the context menu items for.</param>
        /// <returns>The context menu items for the given channel.</returns>
        private IEnumerable<IMenuItem> GetFftChannelContextMenu(FFTChannel channel)
        {
            // FFT channel menus add Delete beside Bring to Front, both at 0.1, before the
            // separator at 0.199.
            MenuBuilder columnMenuItemBuilder = new MenuBuilder();
            columnMenuItemBuilder.AddMenu(
                MenuItemFactory.CreateMenuItem(CreateBringToFrontCommand(channel), 
                InstrumentFramework.Scope.Resources.Strings.BringToFront, 
                0.1));
            columnMenuItemBuilder.AddMenu(
                MenuItemFactory.CreateMenuItem(CreateDeleteCommand(channel), 
                InstrumentFramework.Scope.Resources.Strings.DeleteChannel, 
                0.1));
            columnMenuItemBuilder.AddMenu(MenuItemFactory.CreateSeparator(0.199));
            return MenuBuilder.MergeMenuLists(ContextMenuProvider.GetContextMenuItems(), columnMenuItemBuilder.MenuItems);
        }

        /// <summary>
        /// Gets the context menu items for the given math channel.
        /// </summary>
        /// <param name="channel">The channel to get the context menu items for.</param>
        /// <returns>The context menu items for the given channel.</returns>
        private IEnumerable<IMenuItem> GetMathChannelContextMenu(MathChannel channel)
        {
            // The cast selects the ITimeDomainChannel overload of CreateBringToFrontCommand, so
            // the command acts on the time-domain graph.
            MenuBuilder columnMenuItemBuilder = new MenuBuilder();
            columnMenuItemBuilder.AddMenu(
                MenuItemFactory.CreateMenuItem(CreateBringToFrontCommand((ITimeDomainChannel)channel), 
                InstrumentFramework.Scope.Resources.Strings.BringToFront, 
                0.1));
            columnMenuItemBuilder.AddMenu(
                MenuItemFactory.CreateSeparator(0.199));
            columnMenuItemBuilder.AddMenu(
                MenuItemFactory.CreateMenuItem(CreateDeleteCommand(channel), 
                InstrumentFramework.Scope.Resources.Strings.DeleteChannel, 
                0.1));
            return MenuBuilder.MergeMenuLists(ContextMenuProvider.GetContextMenuItems(), columnMenuItemBuilder.MenuItems);
        }

        /// <summary>
        /// Delete calls the channel's DeleteChannel and is enabled by CanDeleteChannel, both
        /// against this instrument.
        /// </summary>
        private ICommand CreateDeleteCommand(SoftwareChannel channel)
        {
            return new RelayCommand(executeParam => channel.DeleteChannel(Instrument), canExecuteParam => channel.CanDeleteChannel(Instrument));
        }

        /// <summary>
        /// Enabled only for an enabled channel while the time-domain graph has more than one
        /// selectable channel; with a single selectable channel it stays disabled.
        /// </summary>
        private ICommand CreateBringToFrontCommand(ITimeDomainChannel channel)
        {
            return new RelayCommand(
                    executeParam => VisualizationViewModel.TimeDomainViewModel.SetSelectedChannelViewModel(channel),
                    canExecuteParam => channel.Enabled.CurrentValue && VisualizationViewModel.TimeDomainViewModel.SelectableChannels.Count() > 1);
        }

        /// <summary>
        /// Same rule for the frequency-domain graph: an enabled channel, and more than one
        /// selectable FFT channel.
        /// </summary>
        private ICommand CreateBringToFrontCommand(IFFTChannel channel)
        {
            return new RelayCommand(
                    executeParam => VisualizationViewModel.FrequencyDomainViewModel.SetSelectedChannelViewModel(channel),
                    canExecuteParam => channel.Enabled.CurrentValue && VisualizationViewModel.FrequencyDomainViewModel.SelectableChannels.Count() > 1);
        }

        /// <summary>
        /// Only channels whose measurement configuration view model has been created through
        /// GetMeasurementsConfigurationViewForChannel are reset; channels never opened in the
        /// Measurements window are not touched here.
        /// </summary>
        private void ResetToDefaultMeasurementsSettings()
        {
            foreach (KeyValuePair<IScopeChannel, MeasurementsConfigurationViewModel> channelViewModelPair in _measurementConfigurationViewModelForChannel)
            {
                channelViewModelPair.Value.ResetToDefaultMeasurementsSettings(channelViewModelPair.Key);
            }
        }

        #endregion
    }
}
