using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Controls;
using NationalInstruments.InstrumentFramework.Controls.Menu;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Scope.Resources;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// View model for the measurement statistics panel area.
    /// </summary>
    internal sealed class ResultsAreaViewModel : BaseViewModel, IChannelCollectionObserver, IFinalizeViewModelObserver
    {
        /// <summary>
        /// Instrument context
        /// </summary>
        private readonly IInstrumentViewModel _instrumentViewModel;

        /// <summary>
        /// Created lazily on the first read of ResetStatisticsCommand.
        /// </summary>
        private RelayCommand _resetStatisticsCommand;

        private readonly IDictionary<IScopeChannel, IViewModelAttributeActionList> _attributeActionListsForChannel =
            new Dictionary<IScopeChannel, IViewModelAttributeActionList>();

        private readonly IDictionary<IScopeChannel, IEnumerable<StatisticsViewModel>> _statisticsViewModelsForChannel =
            new Dictionary<IScopeChannel, IEnumerable<StatisticsViewModel>>();
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ResultsAreaViewModel"/> class.
        /// </summary>
        /// <param name="instrumentViewModel">Instrument view model.</param>
        public ResultsAreaViewModel(IInstrumentViewModel instrumentViewModel)
        {
            _instrumentViewModel = instrumentViewModel;

            MeasurementConfigurationButton = new ShellToolBarButton
            {
                Style = (Style)ScopeResources.Instance[ScopeResources.DisplayToolbarButtonStyle],
                Content = Strings.AddRemove
            };
            MeasurementConfigurationButton.SetHelpSourceId("Scope.MeasurementStatisticsConfiguration");

            MeasurementSettingsButton = new ShellToolBarButton
            {
                Style = (Style)ScopeResources.Instance[ScopeResources.SettingsButtonStyle],
                Margin = new Thickness(15, 0, 15, 0)
            };
            MeasurementSettingsButton.SetHelpSourceId("Scope.MeasurementStatisticsSettings");

            // FinalizeViewModel detaches the channel collection observer registered here.
            _instrumentViewModel.AddFinalizeObserver(this);
            _instrumentViewModel.Instrument.AddChannelCollectionObserver(this);
  
            // The columns start visible, matching DefaultSetup.
            ShowChannel = true;
            ShowMean = true;
            ShowMinimum = true;
            ShowMaximum = true;
            ShowRange = true;
            ShowStandardDeviation = true;
            ShowCount = true;
            
            // The menu is rebuilt on every right-click, so it reflects the row clicked and the
            // current measurements.
            ContextMenuService = new ContextMenuService(contextMenuRoutedEvenArgs => GetMeasurementsTableContextMenu(contextMenuRoutedEvenArgs));
        }

        public RelayCommand ResetStatisticsCommand => _resetStatisticsCommand ?? (_resetStatisticsCommand = new RelayCommand(
            executeParameter => ResetStatistics(),
            canExecuteParameter =>
            {
                // Reset is disabled when there is no instrument memento or while it is waiting for
                // sessions.
                var memento = _instrumentViewModel?.Instrument?.Memento as InstrumentMemento;
                return memento!=null && !memento.IsWaitingForSessions;
            }));

        /// <summary>
        /// Gets displayed measurements.
        /// </summary>
        public IEnumerable<StatisticsViewModel> DisplayedMeasurements =>
            from keyValuePair in _statisticsViewModelsForChannel
            where keyValuePair.Key.MatchesUserFilter
            from statistic in keyValuePair.Value
            where statistic.Enabled.CurrentValue == true
            select statistic;

        /// <summary>
        /// Gets or sets a value indicating whether or not to show the channel column.
        /// </summary>
        public bool ShowChannel { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not to show the mean column.
        /// </summary>
        public bool ShowMean { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not to show the minimum column.
        /// </summary>
        public bool ShowMinimum { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not to show the maximum column.
        /// </summary>
        public bool ShowMaximum { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not to show the range column.
        /// </summary>
        public bool ShowRange { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not to show the standard deviation column.
        /// </summary>
        public bool ShowStandardDeviation { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not to show the count column.
        /// </summary>
        public bool ShowCount { get; set; }

        /// <summary>
        /// Gets the button used to configure measurements.
        /// </summary>
        public ShellToolBarButton MeasurementConfigurationButton { get; }

        /// <summary>
        /// Gets the settings button at bottom of measurements pane.
        /// </summary>
        public ShellToolBarButton MeasurementSettingsButton { get; }

        /// <summary>
        /// Gets the right-click context menu service for this panel.
        /// </summary>
        public ContextMenuService ContextMenuService { get; }

        /// <summary>
        /// Resets all statistics.
        /// </summary>
        public void ResetStatistics()
        {
            ((InstrumentViewModel)_instrumentViewModel).ResetAllStatistics();
        }

        /// <inheritdoc />
        public void OnAddChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels)
        {
            UpdateViewModelChannels(channelCollection, channels);
        }

        /// <inheritdoc />
        public void OnRemoveChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels)
        {
            // Cast throws for non-scope channels. The dictionary indexers throw for a channel that
            // was never added.
            foreach (var channel in channels.Cast<IScopeChannel>())
            {
                // Remove action list from the view model then from this type.
                _instrumentViewModel.RemoveAttributeActionList(_attributeActionListsForChannel[channel]);
                _attributeActionListsForChannel.Remove(channel);

                // Remove statistics linked to the channel
                foreach(var statisticsViewModel in _statisticsViewModelsForChannel[channel])
                {
                    // Statistics unregister their own action lists before the channel's entry is
                    // dropped, so they stop reacting to the removed channel.
                    statisticsViewModel.UnregisterAttributeActionLists();
                }

                _statisticsViewModelsForChannel.Remove(channel);
            }

            // The removed channel's rows leave the table only when this change is raised.
            NotifyPropertyChanged(nameof(DisplayedMeasurements));
        }

        /// <inheritdoc />
        public void UpdateChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels)
        {
            UpdateViewModelChannels(channelCollection, channels);
        }

        /// <summary>
        /// Removes all measurements.
        /// </summary>
        public void RemoveAllMeasurements()
        {
            // Hide all statistics so the user doesn't have to manually go back
            // and re-enable all of the ones they may want in the future.
            var allStats = _statisticsViewModelsForChannel.SelectMany(o => o.Value);
            foreach (var statisticsViewModel in allStats)
            {
                // Disabling hides a row without deleting it, so re-enabling later restores it.
                statisticsViewModel.Enabled.CurrentValue = false; // This will update DisplayedMeasurements
            }
        }

        /// <summary>
        /// Returns the measurement display settings to defaults (chosen by user).
        /// </summary>
        public void DefaultSetup()
        {
            ShowChannel = true;
            ShowMean = true;
            ShowMinimum = true;
            ShowMaximum = true;
            ShowRange = true;
            ShowStandardDeviation = true;
            ShowCount = true;
            // These are auto-properties that raise nothing themselves, so bound column toggles
            // only refresh through these explicit notifications.
            NotifyPropertyChanged(nameof(ShowChannel));
            NotifyPropertyChanged(nameof(ShowMean));
            NotifyPropertyChanged(nameof(ShowMinimum));
            NotifyPropertyChanged(nameof(ShowMaximum));
            NotifyPropertyChanged(nameof(ShowRange));
            NotifyPropertyChanged(nameof(ShowStandardDeviation));
            NotifyPropertyChanged(nameof(ShowCount));
        }

        /// <inheritdoc/>
        public void FinalizeViewModel()
        {
            _instrumentViewModel.Instrument.RemoveChannelCollectionObserver(this);
        }

        public void NotifyDisplayedStatisticsChanged()
        {
            NotifyPropertyChanged(nameof(DisplayedMeasurements));
        }

        private static StatisticsViewModel GetStatisticsViewModelFromPlatformVisual(PlatformVisual? visual)
        {
            // Returns null when the element under the cursor is not bound to a statistic.
            return visual?.AsFrameworkElement?.DataContext as StatisticsViewModel;
        }

        private void UpdateViewModelChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels)
        {
            // Statistics are created first; channels already in the dictionary are skipped there.
            // Action lists are likewise registered only for channels that do not have one yet.
            CreateStatisticsViewModelsForChannels(channels);
            foreach (var channel in channels.OfType<IScopeChannel>())
            {
                if (!_attributeActionListsForChannel.ContainsKey(channel))
                {
                    RegisterAttributeActionListsForChannel(channel);
                }
            }

            NotifyPropertyChanged(nameof(DisplayedMeasurements));
        }

        /// <summary>
        /// This method does the work of getting the AttributeActionLists that correspond to the Waveform and Statistics
        /// (in order to edit the <see cref="DisplayedMeasurements"/>), combining them together into one, and putting them
        /// in the dictionaries so they can be properly cleaned up when no longer needed (through either edits, channel
        /// removal or view model finalize.
        /// </summary>
        /// <param name="channel">The scope channel for which the Attribute Action lists are being registered for. </param>
        private void RegisterAttributeActionListsForChannel(IScopeChannel channel)
        {
            // Combine the waveform and statistics attribute action lists together.
            IViewModelAttributeActionList statisticsAttributeActionList = AttributeActionListFactory.CreateViewModelAttributeActionList(NotifyPropertyChanged);
            // Any Enabled change on a measurement raises a DisplayedMeasurements change for the
            // table.
            foreach (var measurement in channel.MeasurementCollection.Measurements)
            {
                statisticsAttributeActionList
                    .Add(measurement.Statistics.Enabled, () => DisplayedMeasurements);
            }

            // Registered with the instrument view model so OnRemoveChannels can remove it again.
            _instrumentViewModel.AddAttributeActionList(statisticsAttributeActionList);
            // Save off the attribute action lists in the dictionaries for later cleanup.
            _attributeActionListsForChannel.Add(channel, statisticsAttributeActionList);
        }

        /// <summary>
        /// Loops through the channels passed in, and creates StatisticsViewModels for each channel passed in that we
        /// don't yet have one for (i.e. it's not in <see cref="_statisticsViewModelsForChannel"/>, and then adds it to
        /// the dictionary.
        /// </summary>
        /// <param name="channels"> These are the channels that need to have statistics view models for each of the
        /// measurements on them. </param>
        private void CreateStatisticsViewModelsForChannels(IEnumerable<IChannel> channels)
        {
            foreach (var channel in channels)
            {
                IScopeChannel scopeChannel = channel as IScopeChannel;
                if (!_statisticsViewModelsForChannel.ContainsKey(scopeChannel))
                {
                    var newStats = new List<StatisticsViewModel>();
                    foreach (var measurement in scopeChannel.MeasurementCollection.Measurements)
                    {
                        newStats.Add(new StatisticsViewModel(_instrumentViewModel, channel, measurement.Statistics, measurement.Name));
                    }
                    _statisticsViewModelsForChannel.Add(scopeChannel, newStats);
                }
            }
        }

        private IEnumerable<IMenuItem> GetMeasurementsTableContextMenu(CreateContextMenuRoutedEventArgs contextMenuRoutedEventArgs)
        {
            InstrumentViewModel instrumentViewModel = (InstrumentViewModel)_instrumentViewModel;

            // null when the right-click was not on a statistics row. In that case the menu offers
            // Remove All instead.
            StatisticsViewModel statisticsViewModel = GetStatisticsViewModelFromPlatformVisual(contextMenuRoutedEventArgs.OriginalSource as PlatformVisual?); 
            bool specificMeasurementClicked = statisticsViewModel != null;
            // The command is disabled when the table shows nothing.
            var removeMeasurementCommand = new RelayCommand(
                o => HandleRemoveMeasurementCommand(specificMeasurementClicked, statisticsViewModel),
                o => DisplayedMeasurements.Any());

            MenuBuilder menuBuilder = new MenuBuilder();
            // Order 0.1 and the separator at 0.199 place these entries together ahead of the
            // merged instrument items.
            var removeMeasurement = MenuItemFactory.CreateMenuItem(removeMeasurementCommand, specificMeasurementClicked ? Resources.Strings.RemoveMeasurement : Resources.Strings.RemoveAll, 0.1);
            menuBuilder.AddMenu(removeMeasurement);
            var separator = MenuItemFactory.CreateSeparator(0.199);
            menuBuilder.AddMenu(separator);
            return MenuBuilder.MergeMenuLists(instrumentViewModel.ContextMenuProvider.GetContextMenuItems(), menuBuilder.MenuItems);
        }

        private void HandleRemoveMeasurementCommand(
            bool specificMeasurementClicked,
            StatisticsViewModel statisticsViewModel)
        {
            if (specificMeasurementClicked)
            {
                statisticsViewModel.Enabled.CurrentValue = false;
            }
            else
            {
                RemoveAllMeasurements();
            }
        }
    }
}
