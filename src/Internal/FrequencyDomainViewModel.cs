/*
 * Keeps a scope's frequency-domain graph in step with the instrument memento. It holds one
 * FFTChannelViewModel for each FFT channel it has been given, feeds every FFT channel's waveform
 * into SpectrumData, and maps the graph settings (start, stop, reference level, range, scaling,
 * units) onto the two axis ranges. Setting changes, channel enable flips, new waveforms and
 * completed fetches reach the class through attribute action lists registered with the
 * InstrumentViewModel. Channel additions and removals arrive through IChannelCollectionObserver.
 * Pan and zoom first move the axis ranges locally, then write them back into the Start, Stop and
 * ReferenceLevel settings inside hardware update actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Axis;
using NationalInstruments.InstrumentFramework.Controls;
using NationalInstruments.InstrumentFramework.Controls.Menu;
using NationalInstruments.InstrumentFramework.Markers;
using NationalInstruments.InstrumentFramework.Scope.Resources;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    internal sealed class FrequencyDomainViewModel : BaseViewModel, IChannelCollectionObserver, IFinalizeViewModelObserver
    {
        /// <summary>
        /// Narrowest horizontal span, in axis units, that zoom accepts. It is also the minimum gap
        /// kept between Start and Stop when they are written back, so Start stays at least 1 below
        /// Stop.
        /// </summary>
        private const double GraphHorizontalZoomLimitInDeltaX = 1d;

        private readonly InstrumentViewModel _instrumentViewModel;
        private readonly IFrequencyDomainGraphSettings _frequencyDomainGraphSettings;
        private readonly IStringViewModelAttribute _selectedChannelName;
        /// <summary>
        /// Remembers the exact action list registered for each FFT channel, so OnRemoveChannels can
        /// detach that same list from the instrument view model.
        /// </summary>
        private readonly IDictionary<IChannel, IViewModelAttributeActionList> _channelViewModelAttributeActionListLookup = new Dictionary<IChannel, IViewModelAttributeActionList>();
        /// <summary>
        /// One view model per FFT channel. New entries get PlotIndex equal to the current count,
        /// and OnRemoveChannels renumbers the survivors, so indices stay 0..n-1 without gaps.
        /// </summary>
        private readonly IDictionary<IFFTChannel, FFTChannelViewModel> _channelViewModelForFFTChannels = new Dictionary<IFFTChannel, FFTChannelViewModel>();
        /// <summary>
        /// The same token object is handed to ScheduleHardwareUpdateAfterDelay on every zoom.
        /// </summary>
        private readonly object _updateToken = new object();


        private FFTChannelViewModel _selectedChannelViewModel;
        private IRange _verticalAxisRange;
        private IRange _horizontalAxisRange;
        private bool _frequencyDisplayIsVisible;
        /// <summary>
        /// Set by ClearPersistenceOnNextFetch and reset by UpdateWaveformDataOnFetchCompleted once
        /// the extra clear has been done.
        /// </summary>
        private bool _clearPersistenceOnNextFetch;
        /// <summary>
        /// UTC time of the last UpdateSpectrumData call; ForceGraphUpdateAfterInterval compares
        /// against it.
        /// </summary>
        private DateTime _lastGraphUpdateTime;

        /// <summary>
        /// One entry per FFT channel in memento order; a disabled channel contributes a null entry
        /// rather than being skipped.
        /// </summary>
        public NotifyingCollection<Spectrum<double>> SpectrumData { get; } = new NotifyingCollection<Spectrum<double>>();

        public FrequencyDomainViewModel(InstrumentViewModel instrumentViewModel, MarkerCollectionViewModel markerCollectionViewModel)
        {
            _instrumentViewModel = instrumentViewModel;
            _frequencyDomainGraphSettings = _instrumentViewModel.InstrumentMemento.FrequencyDomainGraphSettings;
            MarkerCollectionViewModel = markerCollectionViewModel;

            // The command can run only when the instrument's memento is an InstrumentMemento whose
            // persistence mode is not Off. A null instrument or null memento leaves it disabled.
            var clearPersistenceCommand = new RelayCommand(_ => ClearPersistence(),
                                                           _ => _instrumentViewModel.Instrument?.Memento is InstrumentMemento memento && memento.FrequencyDisplay.DisplayPersistenceMode.CurrentValue != PersistenceMode.Off);

            FFTPersistenceViewModel = new PersistenceViewModel(clearPersistenceCommand);

            _selectedChannelName = _instrumentViewModel.InstrumentMemento.SelectedFFTChannelName.CreateStringViewModelAttribute(instrumentViewModel.Instrument);

            // Axes start from the stored settings. For example, reference level 0 and range 100
            // give a vertical range of -100..0.
            UpdateYAxisRange(_frequencyDomainGraphSettings.ReferenceLevel.CurrentValue, _frequencyDomainGraphSettings.Range.CurrentValue);
            UpdateFFTHorizontalRange();

            var markerCollection = _instrumentViewModel.InstrumentMemento.MarkerCollection;
            MarkersEnabled = markerCollection.MarkersEnabled.CreateBooleanViewModelAttribute(_instrumentViewModel.Instrument);
            MarkersEnabledEnum = markerCollection.MarkersEnabled.CreateEnumViewModelAttribute(_instrumentViewModel.Instrument);

            GraphSettingsButton = new ShellToggleButton
            {
                Style = (Style) ScopeResources.Instance["GraphSettingsButtonStyle"]
            };
            HelpSourceExtensions.SetHelpSourceId(GraphSettingsButton, "Scope.GraphConfiguration");

            XAxisSettingsButton = new ShellToggleButton
            {
                Style = (Style) ScopeResources.Instance["XAxisSettingsButtonStyle"]
            };
            HelpSourceExtensions.SetHelpSourceId(XAxisSettingsButton, "Scope.XAxisConfiguration");

            YAxisSettingsButton = new ShellToggleButton
            {
                Style = (Style) ScopeResources.Instance["YAxisSettingsButtonStyle"]
            };
            HelpSourceExtensions.SetHelpSourceId(YAxisSettingsButton, "Scope.YAxisConfiguration");

            // Must run after MarkersEnabled and MarkersEnabledEnum are assigned, because
            // RegisterAttributeActionLists builds action lists from both of them.
            RegisterAttributeActionLists();
            _instrumentViewModel.AddFinalizeObserver(this);
            _instrumentViewModel.Instrument.AddChannelCollectionObserver(this);
            GraphContextMenuService = new ContextMenuService(contextMenuRoutedEvenArgs => GetGraphContextMenu(contextMenuRoutedEvenArgs));
        }

        public PersistenceViewModel FFTPersistenceViewModel { get; }

        /// <summary>
        /// Builds a new list on every read, sorted by PlotIndex rather than by dictionary order.
        /// </summary>
        public IList<FFTChannelViewModel> ChannelViewModels => _channelViewModelForFFTChannels.Values.OrderBy(x => x.PlotIndex).ToList();

        public IEnumerable<FFTChannelViewModel> SelectableChannels
        {
            // Evaluated lazily, so every enumeration reflects each channel's current
            // IsChannelShownInVisualization value.
            get { return _channelViewModelForFFTChannels.Values.Where(c => c.IsChannelShownInVisualization); }
        }

        public bool ChannelSelectionEnabled
        {
            get { return SelectableChannels.Any(); }
        }

        public FFTChannelViewModel SelectedChannelViewModel
        {
            get
            {
                return _selectedChannelViewModel;
            }
            set
            {
                // Only a real change writes the memento's selected name and raises the
                // notification. Clearing the selection stores an empty name, which
                // ResetCollections then fails to match.
                if (_selectedChannelViewModel != value)
                {
                    _selectedChannelViewModel = value;

                    if (value == null)
                    {
                        _selectedChannelName.CurrentValue = string.Empty;
                    }
                    else
                    {
                        _selectedChannelName.CurrentValue = value.Name;
                    }
                    NotifyPropertyChanged(nameof(SelectedChannelViewModel));
                }
            }
        }

        public IRange VerticalAxisRange
        {
            get => _verticalAxisRange;
            set
            {
                _verticalAxisRange = value;
                NotifyPropertyChanged(nameof(VerticalAxisRange));
            }
        }

        public IRange HorizontalAxisRange
        {
            get => _horizontalAxisRange;
            set
            {
                _horizontalAxisRange = value;
                NotifyPropertyChanged(nameof(HorizontalAxisRange));
            }
        }

        public IEnumerable<IPlotViewModel> PlotViewModels
        {
            get { return ChannelViewModels.Select(o => o.PlotViewModel); }
        }

        public bool FrequencyDisplayIsVisible
        {
            get { return _frequencyDisplayIsVisible; }
            set { SetBoundProperty(ref _frequencyDisplayIsVisible, value, nameof(FrequencyDisplayIsVisible)); }
        }

        public RangeDivisionsMode HorizontalAxisRangeDivisionsMode
        {
            get
            {
                // Count mode takes the number of tick positions, one more than the number of
                // divisions; 10 divisions become 11. Logarithmic scaling ignores this and uses
                // automatic divisions.
                int numberOfDivisions = Constants.FFT.HorizontalDivisions + 1; // Divisions = Count - 1
                if (HorizontalAxisScaling != RangeScaleKind.Linear)
                {
                    return RangeDivisionsMode.Auto;
                }
                return RangeDivisionsMode.CreateCountMode(numberOfDivisions);
            }
        }

        public RangeDivisionsMode VerticalAxisRangeDivisionsMode
        {
            get { return RangeDivisionsMode.CreateCountMode(Constants.FFT.VerticalDivisions + 1); }
        }

        public RangeScaleKind HorizontalAxisScaling
        {
            get
            {
                // Any scale kind other than Linear is shown as base-10 logarithmic.
                return (_frequencyDomainGraphSettings.Scaling.CurrentValue == ScaleKind.Linear) ? RangeScaleKind.Linear : RangeScaleKind.LogarithmBase10;
            }
        }

        public ShellToggleButton GraphSettingsButton { get; }

        public ShellToggleButton XAxisSettingsButton { get; }

        public ShellToggleButton YAxisSettingsButton { get; }

        public ContextMenuService GraphContextMenuService { get; }

        public IBooleanViewModelAttribute MarkersEnabled { get; }
        public IEnumViewModelAttribute MarkersEnabledEnum { get; }

        public MarkerCollectionViewModel MarkerCollectionViewModel { get; }

        /// <summary>
        /// Re-read when UpdateUnits raises a notification for it after the FFT units change.
        /// </summary>
        public string YAxisLabel => Strings.Amplitude + " (" + _frequencyDomainGraphSettings.FFTUnits.CurrentValueAsString + ")";

        public void OnAddChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels)
        {
            // View models and selection are refreshed first so the new channels are known before
            // the data is replaced.
            UpdateViewModelChannels(channelCollection, channels);
            UpdateSpectrumData();
        }

        public void OnRemoveChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels)
        {
            // Only FFT channels are handled. The dictionary indexers throw if a removed FFT
            // channel was never added here.
            var fftChannelsToRemove = channels.OfType<IFFTChannel>();

            foreach (var fftChannelToRemove in fftChannelsToRemove)
            {
                _instrumentViewModel.RemoveAttributeActionList(_channelViewModelAttributeActionListLookup[fftChannelToRemove]);
                _channelViewModelAttributeActionListLookup.Remove(fftChannelToRemove);
                _channelViewModelForFFTChannels[fftChannelToRemove].UnregisterAttributeActionLists();
                _channelViewModelForFFTChannels.Remove(fftChannelToRemove);
            }

            // Compacts plot indices while keeping their order. For example, with 0, 1 and 2
            // present and 1 removed, the set is {0, 2}, which becomes 0 and 1.
            var viewModelsPlotIndicesSet = new SortedSet<Int32>();
            foreach (var viewModelForFFTChannel in _channelViewModelForFFTChannels.Values)
            {
                viewModelsPlotIndicesSet.Add(viewModelForFFTChannel.PlotIndex);
            }

            var plotIndex = 0;
            foreach (var viewModelsPlotIndex in viewModelsPlotIndicesSet)
            {
                // Relies on plot indices being unique, so First finds exactly the view model that
                // owns each index.
                var viewModelToChangePlotIndex = _channelViewModelForFFTChannels.Values.First(x => x.PlotIndex == viewModelsPlotIndex);
                viewModelToChangePlotIndex.PlotIndex = plotIndex;
                plotIndex++;
            }

            // Markers are told about the renumbered indices before selection is rebuilt and the
            // data refreshed. The display hides once the memento has no FFT channels left.
            UpdateMarkersPlotIndices();
            ResetCollections();
            UpdateSpectrumData();
            FrequencyDisplayIsVisible = _instrumentViewModel.InstrumentMemento.GetFFTChannels().Any();
        }

        public void UpdateChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels)
        {
            UpdateViewModelChannels(channelCollection, channels);
            var fftChannels = channels.OfType<IFFTChannel>();
            if (fftChannels.Any())
            {
                // Expects one of the passed FFT channels to carry the stored selected name; First
                // throws if none does.
                SetSelectedChannelViewModel(fftChannels.First(channel => channel.Name.CurrentValue == _selectedChannelName.CurrentValue));
            }
            UpdateSpectrumData();
        }

        public void ClearGraph(bool clearModel)
        {
            // Clears the displayed spectra and persistence immediately. clearModel additionally
            // clears each channel's stored waveform and measurements.
            SpectrumData.Clear();
            ClearPersistence();

            if (clearModel)
            {
                var fftChannels = _instrumentViewModel.InstrumentMemento.GetFFTChannels();
                foreach (var fftChannel in fftChannels)
                {
                    // Each channel gets its own queued action. The foreach variable is fresh per
                    // iteration, so each lambda clears its own channel.
                    _instrumentViewModel.Instrument.UpdateHardwareWithAction(new UpdateAction(() => fftChannel.ClearWaveformAndMeasurements()));
                }
            }
        }

        public void UpdatePersistence(bool isPaused)
        {
            FFTPersistenceViewModel.UpdatePersistence(_channelViewModelForFFTChannels.Values, _instrumentViewModel.InstrumentMemento.FrequencyDisplay.DisplayPersistenceMode.CurrentValue, isPaused);
        }

        public void ForceGraphUpdateAfterInterval()
        {
            // Refreshes only when at least the infinite-persistence timer interval has passed
            // since the last UpdateSpectrumData, which also resets the clock.
            if (DateTime.UtcNow.Subtract(_lastGraphUpdateTime) >= VisualizationViewModel.InfinitePersistenceTimerInterval)
            {
                UpdateSpectrumData();
            }
        }

        public void ClearPersistenceOnNextFetch()
        {
            // Clears now and raises a flag so the next completed fetch clears once more after its
            // new data is drawn.
            ClearPersistence();
            _clearPersistenceOnNextFetch = true;
        }

        /// <summary>
        /// The zoom is centred on the mouse position, given as a fraction of the graph width. The
        /// axis range changes at once, while the instrument settings follow through a delayed
        /// hardware update.
        /// </summary>
        public void Zoom(ZoomDirection zoomDirection, double mouseXPositionInPercentageOfGraphWidth)
        {
            var settings = _frequencyDomainGraphSettings;
            var zoomedRange = GraphPanZoomInteractionsUtility.GetZoomedRange(zoomDirection, mouseXPositionInPercentageOfGraphWidth, HorizontalAxisRange);
            double zoomedMin = zoomedRange.GetMin();
            double zoomedMax = zoomedRange.GetMax();
            // Spans narrower than 1 are refused. For example, a zoom from 100..101.5 to
            // 100.3..101.0 has a width of 0.7 and leaves the range unchanged, though persistence
            // is still cleared.
            if (zoomedMax - zoomedMin < GraphHorizontalZoomLimitInDeltaX)
            {
                ClearPersistenceOnNextFetch();
                return;
            }
            HorizontalAxisRange = CoerceZoomRangeFromDesiredValues(zoomedMin, zoomedMax, settings.Start.Minimum, settings.Stop.Maximum);
            // The delayed action reads HorizontalAxisRange when it runs, not when it is scheduled,
            // so it writes the range current at that moment.
            _instrumentViewModel.Instrument.ScheduleHardwareUpdateAfterDelay(() =>
                {
                    _instrumentViewModel.Instrument.UpdateHardwareWithAction(new UpdateAction(() =>
                    {
                        // Start is bounded above by max - 1 and Stop below by min + 1, so the
                        // stored settings keep the same minimum span that zoom enforces.
                        _frequencyDomainGraphSettings.Start.UpdateRangeAndValue(HorizontalAxisRange.GetMin(), _frequencyDomainGraphSettings.Start.Minimum, HorizontalAxisRange.GetMax() - GraphHorizontalZoomLimitInDeltaX, _frequencyDomainGraphSettings.Start.Units);
                        _frequencyDomainGraphSettings.Stop.UpdateRangeAndValue(HorizontalAxisRange.GetMax(), HorizontalAxisRange.GetMin() + GraphHorizontalZoomLimitInDeltaX, _frequencyDomainGraphSettings.Stop.Maximum, _frequencyDomainGraphSettings.Stop.Units);
                    }, UpdateBehavior.Synchronous));
                },
                _updateToken);

            // Clear persistence only after range is updated, because otherwise waveform change may redraw persistence waveforms
            ClearPersistenceOnNextFetch();
        }

        public void PanHorizontal(double fractionChanged)
        {
            var settings = _frequencyDomainGraphSettings;
            // The pan is bounded by 0 and Stop.Maximum. Only the local axis range moves; EndPan
            // writes it back to the settings.
            var range = GraphPanZoomInteractionsUtility.GetHorizontallyPannedRange(fractionChanged, HorizontalAxisRange, 0, settings.Stop.Maximum);
            HorizontalAxisRange = new Range<double>(range.GetMin(), range.GetMax());

            // Clear persistence only after range is updated, because otherwise waveform change may redraw persistence waveforms
            ClearPersistenceOnNextFetch();
        }

        public void PanVertical(double fractionChanged)
        {
            var settings = _frequencyDomainGraphSettings;

            // Only the panned top edge is kept, capped by ReferenceLevel.Maximum. The bottom is
            // recomputed from Range so the span never changes: with range 100 and a new top of
            // -10, the axis becomes -110..-10.
            var range = GraphPanZoomInteractionsUtility.GetVerticallyPannedRange(fractionChanged, VerticalAxisRange, settings.ReferenceLevel.Maximum);
            var min = range.GetMax() - settings.Range.CurrentValue;
            var max = range.GetMax();
            VerticalAxisRange = new Range<double>(min, max);

            // Clear persistence only after range is updated, because otherwise waveform change may redraw persistence waveforms
            ClearPersistenceOnNextFetch();
        }

        /// <summary>
        /// Commits both axes in one synchronous hardware action, setting the reference level to the
        /// vertical top and Start and Stop from the horizontal range. Does nothing when there is no
        /// instrument.
        /// </summary>
        public void EndPan()
        {
            if (_instrumentViewModel.Instrument != null)
            {
                _instrumentViewModel.Instrument.UpdateHardwareWithAction(new UpdateAction(() =>
                {
                    _frequencyDomainGraphSettings.ReferenceLevel.CurrentValue = VerticalAxisRange.GetMax();
                    _frequencyDomainGraphSettings.Start.UpdateRangeAndValue(HorizontalAxisRange.GetMin(), _frequencyDomainGraphSettings.Start.Minimum, HorizontalAxisRange.GetMax() - GraphHorizontalZoomLimitInDeltaX, _frequencyDomainGraphSettings.Start.Units);
                    _frequencyDomainGraphSettings.Stop.UpdateRangeAndValue(HorizontalAxisRange.GetMax(), HorizontalAxisRange.GetMin() + GraphHorizontalZoomLimitInDeltaX, _frequencyDomainGraphSettings.Stop.Maximum, _frequencyDomainGraphSettings.Stop.Units);
                }, UpdateBehavior.Synchronous));
            }
        }

        public void FinalizeViewModel()
        {
            // Undoes the channel-collection subscription made in the constructor.
            _instrumentViewModel.Instrument.RemoveChannelCollectionObserver(this);
        }

        public void SetSelectedChannelViewModel(IFFTChannel channel)
        {
            // Throws if the channel has no view model, so it must first have gone through
            // UpdateViewModelChannels.
            SelectedChannelViewModel = _channelViewModelForFFTChannels[channel];
        }

        public void DefaultSetup()
        {
            FrequencyDisplayIsVisible = false;
            MarkerCollectionViewModel.DefaultSetup();
        }

        public void UpdateForPinAware()
        {
            // Each channel refreshes itself first, so the selectable set below is computed from
            // updated visibility.
            foreach (var channelViewModel in ChannelViewModels)
            {
                channelViewModel.UpdateForPinAware();
            }
            UpdateSelectableChannels();
        }

        #region private methods

        /// <summary>
        /// A "bring to front" group appears only when more than one channel is selectable. Each
        /// entry selects its channel, labelled with the channel's current alias.
        /// </summary>
        private void BuildBringToFrontCommand(IMenuBuilder contextMenuBuilder)
        {
            if (SelectableChannels.Count() > 1)
            {
                IMenuItem contextMenuGroup = MenuItemFactory.CreateMenuItem(Strings.BringToFront, 0.1);
                using (contextMenuBuilder.AddMenuGroup(contextMenuGroup))
                {
                    foreach (var channel in SelectableChannels)
                    {
                        var relayCommand = new RelayCommand(executeParam => { SelectedChannelViewModel = channel; });
                        contextMenuBuilder.AddMenu(MenuItemFactory.CreateMenuItem(relayCommand, channel.Icon, channel.AliasViewModelAttribute.CurrentValue, 0.12));
                    }
                }
            }
        }

        private void BuildAddMarkerCommand(IMenuBuilder contextMenuBuilder)
        {

            // Turns markers on before adding one, so the new marker is visible. The item is
            // disabled while AllMarkersEnabled is true.
            var relayCommand = new RelayCommand(executeParam =>
            {
                MarkerCollectionViewModel.MarkersEnabled.CurrentValue = true;
                MarkerCollectionViewModel.AddMarker();
            },
            o => !MarkerCollectionViewModel.AllMarkersEnabled);

            contextMenuBuilder.AddMenu(MenuItemFactory.CreateMenuItem(relayCommand, NationalInstruments.InstrumentFramework.Resources.Strings.AddMarker, 0.1));
        }

        private IEnumerable<IMenuItem> GetGraphContextMenu(CreateContextMenuRoutedEventArgs contextMenuRoutedEventArgs)
        {
            // Instrument-wide menu items and the graph's own items are merged into one menu.
            return MenuBuilder.MergeMenuLists(_instrumentViewModel.ContextMenuProvider.GetContextMenuItems(), BuildGraphContextMenu(contextMenuRoutedEventArgs));
        }

        private IEnumerable<IMenuItem> BuildGraphContextMenu(CreateContextMenuRoutedEventArgs contextMenuRoutedEventArgs)
        {
            MenuBuilder menuBuilder = new MenuBuilder();
            BuildBringToFrontCommand(menuBuilder);
            BuildAddMarkerCommand(menuBuilder);
            menuBuilder.AddMenu(MenuItemFactory.CreateSeparator(0.199));
            return menuBuilder.MenuItems;
        }

        /// <summary>
        /// Creates view models only for FFT channels not seen before. Existing ones keep their plot
        /// index, plot settings and action list.
        /// </summary>
        private void UpdateViewModelChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels)
        {
            var allFFTChannels = channels.OfType<IFFTChannel>();
            var firstFFTChannel = allFFTChannels.FirstOrDefault();

            foreach (var fftChannel in allFFTChannels)
            {
                // A channel that already has a view model keeps it.
                if (_channelViewModelForFFTChannels.ContainsKey(fftChannel))
                {
                    continue;
                }

                // The channel's action list is registered with the instrument view model and
                // recorded here, so OnRemoveChannels can detach it later.
                var attributeActionList = CollectChannelAttributeNotificationList(fftChannel);
                _instrumentViewModel.AddAttributeActionList(attributeActionList);

                _channelViewModelAttributeActionListLookup.Add(fftChannel, attributeActionList);
                Visibility plotVisiblity = PlotVisibilityTool.VisibilityForBooleanValue(fftChannel.PlotVisible.CurrentValue);
                var plotViewModel = new PlotViewModel(PlotRendererUtilities.CreateLinePlotRenderer(fftChannel.PlotColor.CurrentValue, fftChannel.PlotThickness.CurrentValue), plotVisiblity);
                // PlotIndex equals the count before insertion, so the new plot goes after all
                // existing ones.
                var channelViewModel = new FFTChannelViewModel(fftChannel, _instrumentViewModel, plotViewModel) { PlotIndex = _channelViewModelForFFTChannels.Count };
                // New channels start with the current persistence mode and are treated as not
                // paused.
                channelViewModel.UpdatePersistence(_instrumentViewModel.InstrumentMemento.FrequencyDisplay.DisplayPersistenceMode.CurrentValue, false);
                _channelViewModelForFFTChannels.Add(fftChannel, channelViewModel);
            }

            // An existing selection moves to the first FFT channel in the passed list, but only if
            // that channel is enabled.
            if (SelectedChannelViewModel != null && firstFFTChannel != null && firstFFTChannel.Enabled.CurrentValue)
            {
                SetSelectedChannelViewModel(firstFFTChannel);
            }
            UpdateMarkersPlotIndices();
            ResetCollections();

            // The display is visible exactly when the memento holds at least one FFT channel.
            FrequencyDisplayIsVisible = _instrumentViewModel.InstrumentMemento.GetFFTChannels().Any();
        }

        private void ClearPersistence()
        {
            FFTPersistenceViewModel.ClearPersistence();
        }

        private void UpdateMarkersPlotIndices()
        {
            // ToDictionary throws on a repeated name, so channel names must be unique among the
            // view models.
            Dictionary<string, int> plotIndices = ChannelViewModels.ToDictionary(channelViewModel => channelViewModel.Name, channelViewModel => channelViewModel.PlotIndex);
            MarkerCollectionViewModel.OnPlotIndicesUpdated(this, plotIndices);
        }

        private void UpdateSpectrumData()
        {
            // Infinite persistence makes ReplaceAll run in its continuous-graphing mode.
            bool shouldGraphContinuously = _instrumentViewModel.InstrumentMemento.FrequencyDisplay.DisplayPersistenceMode.CurrentValue == PersistenceMode.Infinite;

            // Takes every FFT channel in memento order. Disabled ones map to null, so positions in
            // SpectrumData stay aligned with channel order.
            var rawDataSet = _instrumentViewModel.InstrumentMemento.GetFFTChannels().Select((channel) => channel.Enabled.CurrentValue ? channel.Waveform.CurrentValue : null);

            SpectrumData.ReplaceAll(rawDataSet, shouldGraphContinuously);

            _lastGraphUpdateTime = DateTime.UtcNow;
        }

        private void UpdateUnits()
        {
            UpdateYAxisRange(_frequencyDomainGraphSettings.ReferenceLevel.CurrentValue, _frequencyDomainGraphSettings.Range.CurrentValue);
            NotifyPropertyChanged(nameof(YAxisLabel));
        }

        /// <summary>
        /// The reference level is the top of the axis and the range extends downward; reference 10
        /// and range 50 give -40..10.
        /// </summary>
        private void UpdateYAxisRange(double referenceLevel, double range)
        {
            VerticalAxisRange = new Range<double>(referenceLevel - range, referenceLevel);
        }

        private void ResetCollections()
        {
            if (_channelViewModelForFFTChannels.Any())
            {
                // Prefers the view model whose name matches the memento's stored selection.
                // Otherwise it falls back to the first dictionary entry, which need not have
                // PlotIndex 0.
                var selectedViewModeList = _channelViewModelForFFTChannels.Values.Where(channel => channel.Name == _selectedChannelName.CurrentValue);
                var selectedViewModel = selectedViewModeList.Any() ? selectedViewModeList.First() : _channelViewModelForFFTChannels.Values.First();

                SelectedChannelViewModel = selectedViewModel;
            }
            else
            {
                SelectedChannelViewModel = null;
            }

            NotifyPropertyChanged(nameof(ChannelViewModels));
            NotifyPropertyChanged(nameof(PlotViewModels));
            // Runs after the selection is set, so it can replace that choice if the chosen channel
            // is not shown.
            UpdateSelectableChannels();
        }

        private void UpdateSelectableChannels()
        {
            NotifyPropertyChanged(nameof(ChannelSelectionEnabled));

            // With nothing shown, the current selection is left as it is.
            if (!SelectableChannels.Any())
            {
                // No channels available to select
                return;
            }

            if (!SelectableChannels.Contains(SelectedChannelViewModel))
            {
                // If the currently selected channel is not available to select, select the first available channel
                SelectedChannelViewModel = SelectableChannels.First();
            }

            NotifyPropertyChanged(nameof(SelectableChannels));
        }

        /// <summary>
        /// When the last shown channel is disabled, the graph is cleared but channel waveforms in
        /// the model are kept (clearModel is false).
        /// </summary>
        private void OnEnabledChanged()
        {
            UpdateSpectrumData();

            if (!_channelViewModelForFFTChannels.Values.Any(c => c.IsChannelShownInVisualization))
            {
                ClearGraph(false);
            }
            UpdateSelectableChannels();
        }

        private void UpdateWaveformDataOnFetchCompleted()
        {
            // New data is drawn before the pending clear, so persistence left over from the
            // previous range is cleared after the redraw.
            UpdateSpectrumData();

            if (_clearPersistenceOnNextFetch)
            {
                ClearPersistence();
                _clearPersistenceOnNextFetch = false;
            }
        }

        private void UpdateFFTHorizontalRange()
        {
            // Start and Stop map directly to the range's minimum and maximum.
            HorizontalAxisRange = new Range<double>(_frequencyDomainGraphSettings.Start.CurrentValue, _frequencyDomainGraphSettings.Stop.CurrentValue);
        }

        private void NotifyHorizontalAxisProperties()
        {
            // Division mode depends on the scaling, so both properties are refreshed together when
            // the scaling changes.
            NotifyPropertyChanged(nameof(HorizontalAxisRangeDivisionsMode));
            NotifyPropertyChanged(nameof(HorizontalAxisScaling));
        }

        /// <summary>
        /// Shifts the window instead of shrinking it where it can. Example: desired 5..25 within
        /// 10..100 gives max 30, then min is clamped to 10, giving 10..30. If the request is wider
        /// than the limits, as -10..120 within 0..100, both ends are clamped to 0..100.
        /// </summary>
        private static Range<double> CoerceZoomRangeFromDesiredValues(double desiredMin, double desiredMax, double lowestAllowedMin, double highestAllowedMax)
        {
            if (desiredMin < lowestAllowedMin)
                desiredMax += (lowestAllowedMin - desiredMin);
            if (desiredMax > highestAllowedMax)
            {
                desiredMin -= (desiredMax - highestAllowedMax);
                desiredMax = highestAllowedMax;
            }
            if (desiredMin < lowestAllowedMin)
                desiredMin = lowestAllowedMin;
            return new Range<double>(desiredMin, desiredMax);
        }

        private IViewModelAttributeActionList CollectChannelAttributeNotificationList(IFFTChannel channel)
        {
            // Per-channel list: an enable change runs OnEnabledChanged, and a new waveform
            // refreshes the spectrum data.
            var attributeActionList = AttributeActionListFactory.CreateViewModelAttributeActionList(NotifyPropertyChanged);
            attributeActionList.Add(channel.Enabled, OnEnabledChanged);
            attributeActionList.Add(channel.Waveform, UpdateSpectrumData);
          
            return attributeActionList;
        }

        private void RegisterAttributeActionLists()
        {
            // Graph-wide list. Start and Stop update the horizontal range, scaling refreshes the
            // axis division properties, and units update the vertical range and label.
            var attributeActionList = AttributeActionListFactory.CreateViewModelAttributeActionList(NotifyPropertyChanged);

            attributeActionList.Add(_frequencyDomainGraphSettings.Start, () => UpdateFFTHorizontalRange());

            attributeActionList.Add(_frequencyDomainGraphSettings.Stop, () => UpdateFFTHorizontalRange());

            attributeActionList.Add(_frequencyDomainGraphSettings.Scaling, () => NotifyHorizontalAxisProperties());

            attributeActionList.Add(_frequencyDomainGraphSettings.FFTUnits, () => UpdateUnits());

            var instrumentMemento = _instrumentViewModel.InstrumentMemento;
            // The instrument's CanStartInstrument value is passed as the paused flag when the
            // persistence mode changes.
            attributeActionList.Add(instrumentMemento.FrequencyDisplay.DisplayPersistenceMode, () => UpdatePersistence(_instrumentViewModel.Instrument.CanStartInstrument));

            attributeActionList.Add(instrumentMemento.FrequencyDisplay.ClearPersistenceFlag, ClearPersistenceOnNextFetch);

            // Each completed fetch redraws the data and performs any clear requested by
            // ClearPersistenceOnNextFetch.
            attributeActionList.Add(instrumentMemento.FetchCompleted, UpdateWaveformDataOnFetchCompleted);

            // Range and ReferenceLevel both rebuild the vertical axis from the current values of
            // both settings, so either change keeps the axis consistent.
            attributeActionList.Add(instrumentMemento.FrequencyDomainGraphSettings.Range, () => UpdateYAxisRange(_instrumentViewModel.InstrumentMemento.FrequencyDomainGraphSettings.ReferenceLevel.CurrentValue,
                                                                                                                        _instrumentViewModel.InstrumentMemento.FrequencyDomainGraphSettings.Range.CurrentValue));

            attributeActionList.Add(instrumentMemento.FrequencyDomainGraphSettings.ReferenceLevel, () => UpdateYAxisRange(_instrumentViewModel.InstrumentMemento.FrequencyDomainGraphSettings.ReferenceLevel.CurrentValue,
                                                                                                                                 _instrumentViewModel.InstrumentMemento.FrequencyDomainGraphSettings.Range.CurrentValue));

            _instrumentViewModel.AddAttributeActionList(attributeActionList);

            // The marker attributes each provide their own action lists, and each one is
            // registered with the instrument view model separately.
            var markersAttributeActionLists = new List<IViewModelAttributeActionList>();
            markersAttributeActionLists.AddRange(MarkersEnabled.CreateViewModelAttributeActionLists());
            markersAttributeActionLists.AddRange(MarkersEnabledEnum.CreateViewModelAttributeActionLists());

            foreach (IViewModelAttributeActionList actionList in markersAttributeActionLists)
            {
                _instrumentViewModel.AddAttributeActionList(actionList);
            }
        }

        #endregion

    }
}
