using NationalInstruments.Controls.Rendering;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Markers;
using System;
using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Threading;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// View model for parts of the instrument's UI relating to displaying results.
    /// </summary>
    internal sealed class VisualizationViewModel : BaseViewModel
    {
        /// <summary>
        /// Infinite persistence does not work by itself for data acquisitions with trigger.
        /// The timer interval is a fraction of PhosphorBackgroundTimeout, hence if count changes
        /// happen very fast, persistence is not lost.
        /// </summary>
        public static readonly TimeSpan InfinitePersistenceTimerInterval
            = Phosphor.PhosphorBackgroundTimeout * 0.42;

        private readonly InstrumentViewModel _instrumentViewModel;
        /// <summary>
        /// Created lazily on the first persistence mode notification, so it stays null until that
        /// attribute list fires.
        /// </summary>
        private DispatcherTimer _infinitePersistenceTimer;

        public VisualizationViewModel(InstrumentViewModel instrumentViewModel)
        {
            _instrumentViewModel = instrumentViewModel;
            InstrumentMemento instrumentMemento = _instrumentViewModel.InstrumentMemento;
            TimeDomainViewModel = new TimeDomainViewModel(instrumentViewModel);
            ResultsAreaViewModel = new ResultsAreaViewModel(instrumentViewModel);
            // The marker collection view model is built here from the memento's marker collection
            // and handed only to the frequency domain view model.
            FrequencyDomainViewModel = new FrequencyDomainViewModel(
                instrumentViewModel,
                new MarkerCollectionViewModel(
                    instrumentViewModel,
                    instrumentMemento.MarkerCollection,
                    instrumentViewModel.ContextMenuProvider));

            TimeDisplayContainerViewModelAttributes =
                new DisplayContainerViewModelAttributes(_instrumentViewModel,
                    instrumentMemento.TimeDisplayContainerAttributes);

            MeasurementsDisplayContainerViewModelAttributes =
                new DisplayContainerViewModelAttributes(_instrumentViewModel,
                    instrumentMemento.MeasurementsDisplayContainerAttributes);

            FrequencyDisplayContainerViewModelAttributes =
                new DisplayContainerViewModelAttributes(_instrumentViewModel,
                    instrumentMemento.FrequencyDisplayContainerAttributes);

            MarkersDisplayContainerViewModelAttributes =
                new DisplayContainerViewModelAttributes(_instrumentViewModel,
                    instrumentMemento.MarkersDisplayContainerAttributes);

            // Runs last so that every view model and attribute container exists before any
            // attribute notification can reach its handler.
            RegisterAttributeNotificationLists();
        }

        /// <summary>
        /// Provides binding configuration column properties for time display containers.
        /// </summary>
        public DisplayContainerViewModelAttributes TimeDisplayContainerViewModelAttributes { get; }

        /// <summary>
        /// Provides binding configuration column properties for time measurement display containers.
        /// </summary>
        public DisplayContainerViewModelAttributes MeasurementsDisplayContainerViewModelAttributes { get; }

        /// <summary>
        /// Provides binding configuration column properties for frequency display containers.
        /// </summary>
        public DisplayContainerViewModelAttributes FrequencyDisplayContainerViewModelAttributes { get; }

        /// <summary>
        /// Provides binding configuration column properties for marker display containers. 
        /// </summary>
        public DisplayContainerViewModelAttributes MarkersDisplayContainerViewModelAttributes { get; }

        /// <summary>
        /// Action for resetting the instrument's display container collection. 
        /// </summary>
        public Action ResetDisplayContainerCollectionAction { get; set; }

        public TimeDomainViewModel TimeDomainViewModel { get; }

        public ResultsAreaViewModel ResultsAreaViewModel { get; }

        public FrequencyDomainViewModel FrequencyDomainViewModel { get; }

        /// <summary>Gets whether an instrument session exists.</summary>
        /// <remarks><para>An instrument session exists when monitoring or when a session is open.</para>
        /// <para>This is different from IsMonitoring.</para></remarks>
        public bool InstrumentSessionExists
        {
            get
            {
                // The cast expects the instrument memento to be an InstrumentMemento; with no
                // instrument or no memento this yields null and the property reports false.
                InstrumentMemento memento = (InstrumentMemento)_instrumentViewModel.Instrument?.Memento;
                return memento != null && !memento.MonitorMode.CurrentValue.IsWaitingForSessions(memento.DebugStatus.CurrentValue);
            }
        }

        /// <summary>Gets whether the instrument is in IntegratedAnalyzer monitoring mode.</summary>
        /// <remarks><para>This is different from InstrumentSessionExists.</para></remarks>
        public bool IsInstrumentMonitoring
        {
            get
            {
                InstrumentMemento memento = (InstrumentMemento)_instrumentViewModel.Instrument?.Memento;
                // Reads both MonitorMode and DebugStatus, which is why changes to either attribute
                // raise this property's notification.
                return memento != null && memento.MonitorMode.CurrentValue.IsMonitorMode(memento.DebugStatus.CurrentValue);
            }
        }

        /// <summary>
        /// Resets the measurement settings to their defaults.
        /// </summary>
        public void DefaultSetup()
        {
            ResultsAreaViewModel.DefaultSetup();
            FrequencyDomainViewModel.DefaultSetup();
            // Runs after the results area and frequency domain resets but before the time domain
            // reset; the action is optional and skipped when unset.
            ResetDisplayContainerCollectionAction?.Invoke();
            TimeDomainViewModel.DefaultSetup();
        }

        /// <summary>
        /// Notifies view model properties that may be affected by the Primary Active Pin configuration change.
        /// </summary>
        public void UpdateForPinAware()
        {
            ResultsAreaViewModel.NotifyDisplayedStatisticsChanged();
            TimeDomainViewModel.UpdateForPinAware();
            FrequencyDomainViewModel.UpdateForPinAware();
        }

        /// <summary>
        /// Registers a list of attribute notification lists.
        /// </summary>
        private void RegisterAttributeNotificationLists()
        {
            InstrumentMemento instrumentMemento = _instrumentViewModel.InstrumentMemento;
            var attributeActionList = AttributeActionListFactory.CreateViewModelAttributeActionList(NotifyPropertyChanged);
            attributeActionList.Add(instrumentMemento.MonitorMode, NotifyMonitorModeProperties);
            attributeActionList.Add(instrumentMemento.DebugStatus, NotifyMonitorModeProperties);
            // Both the time and frequency display persistence modes are watched here, so a change
            // to either display re-evaluates the timer.
            attributeActionList.Add(instrumentMemento.TimeDisplay.DisplayPersistenceMode, UpdateInfinitePersistenceTimer);
            attributeActionList.Add(instrumentMemento.FrequencyDisplay.DisplayPersistenceMode, UpdateInfinitePersistenceTimer);

            _instrumentViewModel.AddAttributeActionList(attributeActionList);
        }

        // The graph PersistenceMode can be changed.
        // However for data acquisitions with trigger, infinite persistence does not work by itself. 
        // Hence this timer to periodically forces a graph update as needed
        private void UpdateInfinitePersistenceTimer()
        {
            // A single timer is reused for the life of the view model so repeated mode changes
            // never attach a second Tick handler.
            if(_infinitePersistenceTimer == null)
            {
                _infinitePersistenceTimer = new DispatcherTimer
                {
                    Interval = InfinitePersistenceTimerInterval
                };
                _infinitePersistenceTimer.Tick += InfinitePersistenceTimerTick;
            }

            bool isTimePersistenceInfinite = _instrumentViewModel.InstrumentMemento.TimeDisplay.DisplayPersistenceMode.CurrentValue == PersistenceMode.Infinite;
            bool isFrequencyPersistenceInfinite = _instrumentViewModel.InstrumentMemento.FrequencyDisplay.DisplayPersistenceMode.CurrentValue == PersistenceMode.Infinite;
            // Runs whenever either display is infinite and stops once neither is, so one timer
            // serves both graphs.
            _infinitePersistenceTimer.IsEnabled = isTimePersistenceInfinite || isFrequencyPersistenceInfinite;
        }

        private void InfinitePersistenceTimerTick(object sender, EventArgs e)
        {
            // Both graphs are forced on every tick even if only one of them uses infinite
            // persistence.
            TimeDomainViewModel.ForceGraphUpdateAfterInterval();
            FrequencyDomainViewModel.ForceGraphUpdateAfterInterval();
        }

        private void NotifyMonitorModeProperties()
        {
            NotifyPropertyChanged(nameof(InstrumentSessionExists));
            NotifyPropertyChanged(nameof(IsInstrumentMonitoring));
        }
    }
}
