// Stand-in for the host framework's NationalInstruments.Core namespace: the instrument base that runs an
// instrument's life cycle (creation, hardware updates, start / poll / stop, channels, configuration files).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NationalInstruments.Collections;
using NationalInstruments.Composition;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Graphs;
using NationalInstruments.Controls.Graphs.Annotations;
using NationalInstruments.Controls.Internal.Graphs.Annotations;
using NationalInstruments.CxP;
using NationalInstruments.ErrorHandling;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Attributes;
using NationalInstruments.InstrumentFramework.Controls.Menu;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.DataCapture;
using NationalInstruments.InstrumentFramework.Debug;
using NationalInstruments.InstrumentFramework.Plugin;
using NationalInstruments.InstrumentFramework.State;
using NationalInstruments.InstrumentFramework.SystemDesigner;
using NationalInstruments.InstrumentFramework.TestStandIntegration;
using NationalInstruments.InstrumentFramework.TestStandIntegration.TypeResolution;
using NationalInstruments.SemiconductorModules;
using NationalInstruments.Shell;
using NationalInstruments.Verification;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.Core
{
    /// <summary>What the host program calls on an instrument it created (the plug-in's instrument type is internal).</summary>
    public interface IHostInstrument : IInstrument
    {
        InstrumentState State { get; }

        int PollCount { get; }

        double PollInterval { get; }

        string LastErrorMessage { get; }

        IDeviceManager DeviceManager { get; }

        IInstrumentNotificationCollection NotificationCollection { get; }

        ITestStandIntegrationOperations TestStandIntegrationOperations { get; }

        bool Poll();

        /// <summary>Reads the device's configuration back into the memento (the operations' QueryConfiguration).</summary>
        void QueryConfiguration();

        /// <summary>Resets the measurement statistics (the operations' ResetInstrumentStatistics).</summary>
        void ResetStatistics();

        int RunUntilStopped(int maximumPolls);

        void Cancel();

        void Close();

        JObject ExportConfiguration();

        void ImportConfiguration(JObject configuration);

        void ExportConfigurationFile(string path);

        void ImportConfigurationFile(string path);

        void OnSiteFilterSettingsChanged(object sender, int chosenSite);

        void NotifyPinSiteAwarePreferencesChanged(object sender);

        void CollectDataForDataCapture(IList<IDataItem> dataItems);

        IInstrumentViewModel CreateInstrumentViewModel(ICompositionHost host);
    }

    /// <summary>
    /// The host's instrument. On construction it creates the driver operations (driver factory), the plug-in's
    /// operations, picks the devices, creates the memento with one hardware channel per device source, the test
    /// sequencer operations, the lexicon and the run mode information, then writes the whole configuration to the
    /// driver and reads it back. Afterwards:
    /// - <see cref="UpdateHardwareWithAction"/> runs an action that changes attributes and hands the changes to the
    ///   operations (UpdateInstrumentConfiguration, or UpdateImmediateAttributes for display-only changes, or
    ///   ChangeInstrumentMonitorMode for a monitor mode / debug status change);
    /// - <see cref="Start"/>, then <see cref="Poll"/> until it returns false (the operations' Execute, ended by the
    ///   run mode information, e.g. after one record in single mode), <see cref="Stop"/>, <see cref="Cancel"/>;
    /// - channels are added and removed through <see cref="ChannelQueueManager"/>;
    /// - <see cref="ExportConfiguration"/> / <see cref="ImportConfiguration"/> exchange the memento with a JSON object.
    /// All hardware work runs on the <see cref="WorkSequencer"/>.
    /// </summary>
    public abstract class BaseInstrument<TMemento, TDriverOperations, TDeviceCapabilities> : IHostInstrument, IQueryService
        where TMemento : BaseInstrumentMemento
        where TDriverOperations : class, NationalInstruments.InstrumentFramework.IDriverOperations
        where TDeviceCapabilities : class, NationalInstruments.InstrumentFramework.IDeviceCapabilities
    {
        private const UpdateBehavior ForcingBehaviors = UpdateBehavior.ForceDriverUpdate | UpdateBehavior.Reconfigure | UpdateBehavior.StopAndRestart | UpdateBehavior.Reinitialize;
        private const UpdateBehavior RestartingBehaviors = UpdateBehavior.StopAndRestart | UpdateBehavior.StopToChange | UpdateBehavior.UpdatesOnlyWhenDevicesAreStopped;

        private readonly IDriverFactory _driverFactory;
        private readonly List<object> _services;
        private readonly List<IChannelCollectionObserver> _channelObservers = new List<IChannelCollectionObserver>();
        private readonly List<IInstrumentAttributeObserver> _attributeObservers = new List<IInstrumentAttributeObserver>();
        private readonly List<IChannel> _pendingAddedChannels = new List<IChannel>();
        private readonly List<IChannel> _pendingRemovedChannels = new List<IChannel>();
        private int _actionDepth;

        protected BaseInstrument(InstrumentConstructorParameters parameters)
        {
            Verifier.VerifyArgumentIsNotNull(parameters, nameof(parameters));
            _driverFactory = parameters.DriverFactory;
            DeviceManager = parameters.DeviceManager;
            NotificationCollection = parameters.NotificationCollection;
            WorkSequencer = parameters.WorkSequencer ?? new WorkSequencer();
            CompositionHost = parameters.CompositionHost;
            if (CompositionHost != null && NationalInstruments.InstrumentFramework.WorkSequencing.Host.CompositionHost == null)
            {
                NationalInstruments.InstrumentFramework.WorkSequencing.Host.CompositionHost = CompositionHost;
            }

            DeviceListInformation = parameters.DeviceListInformation ?? DeviceListInformation.Empty;
            _services = parameters.Services.ToList();
            if (!_services.OfType<IPinMapService>().Any())
            {
                _services.Add(new PinMapService());
            }

            ChannelQueueManager = new InstrumentChannelQueueManager(this);
            State = InstrumentState.Unitialized;

            var driverOperations = _driverFactory.CreateDriverOperations() as TDriverOperations;
            if (driverOperations == null)
            {
                throw new InvalidOperationException("The driver factory does not create driver operations of type " + typeof(TDriverOperations).FullName + ".");
            }

            InstrumentOperations = CreateInstrumentOperations(_driverFactory, driverOperations, NotificationCollection);
            var devices = GetPreferredDevices(DeviceManager).Where(device => device != null).ToList();
            DeviceListInformation = new DeviceListInformation(devices);
            Memento = CreateInstrumentMemento(DeviceManager, ChannelQueueManager, parameters.DriverAttributeFactory);
            AddDefaultHardwareChannels(devices);
            TestStandIntegrationOperations = CreateTestStandIntegrationOperations(Memento, driverOperations);
            ConfigurationLexicon = CreateConfigurationLexicon();
            RunInformation = CreateRunModeInformation();
            Memento.UpdateAttributeAccess(true);
            InitializeHardware();
        }

        public TMemento Memento { get; }

        IInstrumentMemento IInstrument.Memento => Memento;

        public IInstrumentOperations<TMemento, TDriverOperations> InstrumentOperations { get; }

        public IChannelQueueManager ChannelQueueManager { get; }

        public IDeviceManager DeviceManager { get; }

        public IInstrumentNotificationCollection NotificationCollection { get; }

        public IWorkSequencer WorkSequencer { get; }

        public ICompositionHost CompositionHost { get; }

        public ITestStandIntegrationOperations TestStandIntegrationOperations { get; }

        public IConfigurationLexicon ConfigurationLexicon { get; }

        public IRunModeInformation RunInformation { get; }

        /// <summary>The devices of the instrument.</summary>
        public DeviceListInformation DeviceListInformation { get; private set; }

        public InstrumentState State { get; private set; }

        /// <summary>Number of polls (Execute calls) since the last start.</summary>
        public int PollCount { get; private set; }

        /// <summary>Message of the last error an operation raised (empty when none).</summary>
        public string LastErrorMessage { get; private set; } = string.Empty;

        public bool CanStartInstrument => State == InstrumentState.Stopped;

        public bool CanStopInstrument => State == InstrumentState.Running;

        /// <summary>Milliseconds between two polls while running.</summary>
        public double PollInterval => InstrumentOperations is IPollingInstrumentOperations<TMemento, TDriverOperations> polling ? polling.GetPollInterval(Memento) : 0;

        public virtual bool SupportsMultipleChannels => false;

        public virtual bool ShowTargetSelector => true;

        public virtual ViewType SupportedViewTypes => ViewType.Designer;

        public virtual bool SupportsSavingRunState => false;

        public virtual StartupBehavior StartupBehavior => StartupBehavior.Off;

        public virtual bool SupportsExportConfigurationFile => false;

        public virtual UpdateBehavior HardwareChangeUpdateBehavior => UpdateBehavior.SynchronizedWithIo;

        protected virtual int DefaultNumberOfChannelsToAdd => 1;

        protected virtual IDeviceDiscoveryNotificationFilter FilterForDeviceEvents => DeviceDiscoveryNotificationFilter.AlwaysNotifyAlwaysClearAndUpdateThenResume;

        protected IEnumerable<DeviceIdentifier> EmptyGetUpdateBehaviorArgs => Enumerable.Empty<DeviceIdentifier>();

        public abstract IInstrumentViewModel CreateInstrumentViewModel(ICompositionHost host);

        public virtual IEnumerable<IAttributeSourceManager> CreateAttributeSourceManagersForInstruments()
        {
            return Enumerable.Empty<IAttributeSourceManager>();
        }

        public virtual void CollectDataForDataCapture(IList<IDataItem> dataItems)
        {
        }

        public virtual void OnNotifyUpdateConfiguration()
        {
        }

        /// <summary>The host's site filter changed: every channel follows the chosen site.</summary>
        public virtual void OnSiteFilterSettingsChanged(object sender, int chosenSite)
        {
            WorkSequencer.Execute(() => Memento.OnSiteFilterSettingsChanged(sender, chosenSite));
        }

        /// <summary>Called by the host when the pin-aware preferences change.</summary>
        public void NotifyPinSiteAwarePreferencesChanged(object sender)
        {
            WorkSequencer.Execute(() => OnPinSiteAwarePreferencesChanged(sender));
        }

        /// <summary>Runs the action, then applies the attributes it changed to the hardware.</summary>
        public void UpdateHardwareWithAction(UpdateAction updateAction)
        {
            Verifier.VerifyArgumentIsNotNull(updateAction, nameof(updateAction));
            WorkSequencer.Execute(() =>
            {
                if (_actionDepth > 0)
                {
                    // Nested in another action: its changes are applied with the outer action's.
                    RunAction(updateAction);
                    return;
                }

                IReadOnlyList<IAttribute> changed;
                using (var scope = AttributeChangeScope.Begin())
                {
                    RunAction(updateAction);
                    changed = scope.ChangedAttributes.ToList();
                }

                Guard(() => ApplyChanges(changed, updateAction.UpdateBehavior));
            });
        }

        /// <summary>Runs the action as a hardware update (at once: this host has no update timer).</summary>
        public void ScheduleHardwareUpdateAfterDelay(Action action, object key)
        {
            UpdateHardwareWithAction(new UpdateAction(action));
        }

        /// <summary>Writes the configuration to the driver and starts the acquisition.</summary>
        public void Start()
        {
            WorkSequencer.Execute(() =>
            {
                if (State == InstrumentState.Running)
                {
                    return;
                }

                Guard(() =>
                {
                    var added = TakePending(_pendingAddedChannels);
                    var information = new UpdateInformation(Enumerable.Empty<IAttribute>(), added, State, true);
                    if (!IsMonitoring)
                    {
                        InstrumentOperations.UpdateConfiguration(Memento, information, CurrentSessionType);
                        InstrumentOperations.QueryConfiguration(Memento);
                    }

                    InstrumentOperations.Start(Memento);
                    PollCount = 0;
                    State = InstrumentState.Running;
                });
            });
        }

        /// <summary>One poll of a running instrument (the operations' Execute). Returns whether it is still running.</summary>
        public bool Poll()
        {
            var running = false;
            WorkSequencer.Execute(() =>
            {
                if (State != InstrumentState.Running)
                {
                    return;
                }

                var polling = InstrumentOperations as IPollingInstrumentOperations<TMemento, TDriverOperations>;
                if (polling == null)
                {
                    throw new InvalidOperationException("The instrument operations cannot be polled.");
                }

                try
                {
                    polling.Execute(Memento);
                    PollCount++;
                }
                catch (Exception e)
                {
                    if (!TryContinueAfterError(e))
                    {
                        StopCore();
                        throw;
                    }
                }

                if (RunInformation != null && RunInformation.ShouldStop)
                {
                    StopCore();
                }

                NotifyChannelsUpdated();
                running = State == InstrumentState.Running;
            });
            return running;
        }

        /// <summary>Starts (when stopped) and polls until the run ends or maximumPolls polls were made; returns the number of polls.</summary>
        public int RunUntilStopped(int maximumPolls)
        {
            if (State == InstrumentState.Stopped)
            {
                Start();
            }

            var polls = 0;
            while (polls < maximumPolls && State == InstrumentState.Running)
            {
                polls++;
                if (!Poll())
                {
                    break;
                }
            }

            return polls;
        }

        public void Stop()
        {
            WorkSequencer.Execute(() =>
            {
                if (State == InstrumentState.Running)
                {
                    Guard(StopCore);
                }
            });
        }

        public void QueryConfiguration()
        {
            WorkSequencer.Execute(() => Guard(() => InstrumentOperations.QueryConfiguration(Memento)));
        }

        public void ResetStatistics()
        {
            WorkSequencer.Execute(() => Guard(() => InstrumentOperations.ResetStatistics(Memento)));
        }

        /// <summary>Cancels a wait for a trigger (does not wait for the work sequencer).</summary>
        public void Cancel()
        {
            (InstrumentOperations as ITriggeredInstrumentOperations<TMemento, TDriverOperations>)?.Cancel();
        }

        /// <summary>Stops and closes the driver session.</summary>
        public void Close()
        {
            WorkSequencer.Execute(() =>
            {
                if (State == InstrumentState.Running)
                {
                    StopCore();
                }

                InstrumentOperations.Close(Memento);
                State = InstrumentState.Closed;
            });
        }

        /// <summary>The configuration of the instrument as JSON (memento exchange, export).</summary>
        public JObject ExportConfiguration()
        {
            JObject configuration = null;
            WorkSequencer.Execute(() =>
            {
                configuration = new JObject();
                Memento.ExchangeConfiguration(ConfigurationLexicon, configuration, true);
            });
            return configuration;
        }

        /// <summary>Restores a configuration (memento exchange, import) and writes it to the hardware.</summary>
        public void ImportConfiguration(JObject configuration)
        {
            Verifier.VerifyArgumentIsNotNull(configuration, nameof(configuration));
            if (ConfigurationLexicon is BaseConfigurationLexicon baseLexicon)
            {
                var category = (string)configuration[baseLexicon.InstrumentCategoryKey];
                if (category != null && category != baseLexicon.InstrumentCategory)
                {
                    throw new InvalidDataException("The configuration is for a " + category + " instrument, not a " + baseLexicon.InstrumentCategory + " instrument.");
                }
            }

            UpdateHardwareWithAction(new UpdateAction(() => Memento.ExchangeConfiguration(ConfigurationLexicon, configuration, false), UpdateBehavior.StopAndRestart));
        }

        public void ExportConfigurationFile(string path)
        {
            File.WriteAllText(path, ExportConfiguration().ToString(Formatting.Indented));
        }

        public void ImportConfigurationFile(string path)
        {
            ImportConfiguration(JObject.Parse(File.ReadAllText(path)));
        }

        public void AddChannelCollectionObserver(IChannelCollectionObserver observer)
        {
            if (observer != null && !_channelObservers.Contains(observer))
            {
                _channelObservers.Add(observer);
            }
        }

        public void RemoveChannelCollectionObserver(IChannelCollectionObserver observer)
        {
            _channelObservers.Remove(observer);
        }

        public void AddAttributeObserver(IInstrumentAttributeObserver observer)
        {
            if (observer != null && !_attributeObservers.Contains(observer))
            {
                _attributeObservers.Add(observer);
            }
        }

        public void RemoveAttributeObserver(IInstrumentAttributeObserver observer)
        {
            _attributeObservers.Remove(observer);
        }

        /// <summary>The services given by the host of the requested type (a pin map service always exists).</summary>
        public IEnumerable<T> QueryService<T>()
        {
            var services = _services.OfType<T>().ToList();
            if (DeviceManager is T deviceManager && !services.Contains(deviceManager))
            {
                services.Add(deviceManager);
            }

            return services;
        }

        /// <summary>Monitoring another program's session (or waiting for one): the host only reads it, it writes no configuration.</summary>
        private bool IsMonitoring => Memento.MonitorMode.CurrentValue.IsMonitorMode(Memento.DebugStatus.CurrentValue)
            || Memento.MonitorMode.CurrentValue.IsWaitingForSessions(Memento.DebugStatus.CurrentValue);

        /// <summary>The session a configuration is written to: the other program's in control mode, else the instrument's own.</summary>
        private SessionType CurrentSessionType => Memento.MonitorMode.CurrentValue.IsControlMode(Memento.DebugStatus.CurrentValue) ? SessionType.Control : SessionType.Standalone;

        protected virtual void OnPinSiteAwarePreferencesChanged(object sender)
        {
            foreach (var channel in Memento.HardwareChannels.OfType<HardwareChannel<TDriverOperations, TDeviceCapabilities>>())
            {
                channel.OnPinSiteAwarePreferencesChanged(sender);
            }
        }

        protected abstract TMemento CreateInstrumentMemento(IDeviceManager deviceManager, IChannelQueueManager channelQueueManager, IDriverAttributeFactory driverAttributeFactory);

        protected virtual IRunModeInformation CreateRunModeInformation()
        {
            return new RunModeInformation(InstrumentOperations);
        }

        protected abstract IInstrumentOperations<TMemento, TDriverOperations> CreateInstrumentOperations(IDriverFactory driverFactory, TDriverOperations driverOperations, IInstrumentNotificationCollection notificationCollection);

        protected virtual ITestStandIntegrationOperations CreateTestStandIntegrationOperations(TMemento memento, TDriverOperations driverOperations)
        {
            return null;
        }

        protected abstract IConfigurationLexicon CreateConfigurationLexicon();

        protected virtual bool TryGetCustomInstrumentErrorStrategy(Exception e, out IInstrumentErrorStrategy errorStrategy)
        {
            errorStrategy = null;
            return false;
        }

        protected virtual string GetDefaultFunctionForDevice(TDeviceCapabilities deviceCapabilities)
        {
            return string.Empty;
        }

        /// <summary>The first device present in the system, else the first known device.</summary>
        protected virtual IDeviceInformation GetDefaultDevice(IDeviceManager deviceManager)
        {
            var devices = deviceManager.DeviceIdentificationInformations.Select(deviceManager.GetDeviceInformation).Where(device => device != null).ToList();
            return devices.FirstOrDefault(device => device.DevicePresence == DevicePresence.InSystem) ?? devices.FirstOrDefault();
        }

        protected virtual IEnumerable<IDeviceInformation> GetPreferredDevices(IDeviceManager deviceManager)
        {
            var preferred = deviceManager.PreferredDevices.ToList();
            return preferred.Any() ? preferred : new[] { GetDefaultDevice(deviceManager) };
        }

        protected virtual IExceptionTranslator GetCustomExceptionTranslator()
        {
            return null;
        }

        private void AddDefaultHardwareChannels(IEnumerable<IDeviceInformation> devices)
        {
            var specifications = devices
                .SelectMany(device => (device.DeviceCapabilities?.Sources ?? Enumerable.Empty<string>())
                    .Select(source => new ChannelSpecification(
                        GetDefaultFunctionForDevice(device.DeviceCapabilities as TDeviceCapabilities),
                        source,
                        device.ProductIdentifier,
                        device.DevicePresence)))
                .Take(Math.Max(0, DefaultNumberOfChannelsToAdd))
                .ToList();
            var added = specifications.Select(Memento.CreateAndAddChannel).ToList();
            if (added.Any())
            {
                Memento.OnChannelsAdded(added, DeviceListInformation);
            }
        }

        private void InitializeHardware()
        {
            WorkSequencer.Execute(() =>
            {
                var information = new UpdateInformation(Memento.CollectAllSynchronizedAttributes(), Memento.Channels, InstrumentState.Unitialized, false);
                InstrumentOperations.UpdateConfiguration(Memento, information, SessionType.Standalone);
                InstrumentOperations.QueryConfiguration(Memento);
                State = InstrumentState.Stopped;
            });
        }

        private void RunAction(UpdateAction updateAction)
        {
            _actionDepth++;
            try
            {
                updateAction.Action();
            }
            finally
            {
                _actionDepth--;
            }
        }

        private void ApplyChanges(IReadOnlyList<IAttribute> changed, UpdateBehavior actionBehavior)
        {
            var added = TakePending(_pendingAddedChannels);
            var removed = TakePending(_pendingRemovedChannels);
            var monitorModeChanged = changed.Contains(Memento.MonitorMode) || changed.Contains(Memento.DebugStatus);
            // Waveforms and spectra are data, not configuration: their changes never need the driver.
            var driverChanges = changed
                .Where(attribute => !(attribute is IRelativeWaveformAttribute<double>) && !(attribute is ISpectrumAttribute))
                .Where(attribute => !attribute.UpdateBehavior.IsImmediate())
                .ToList();
            var fullUpdate = driverChanges.Any() || added.Any() || removed.Any() || (actionBehavior & ForcingBehaviors) != 0;
            if (!monitorModeChanged && !fullUpdate && !changed.Any())
            {
                return;
            }

            var restart = State == InstrumentState.Running && fullUpdate &&
                ((actionBehavior & RestartingBehaviors) != 0 || driverChanges.Any(attribute => (attribute.UpdateBehavior & RestartingBehaviors) != 0));
            if (restart)
            {
                InstrumentOperations.Stop(Memento);
            }

            var information = new UpdateInformation(changed, added, State, State == InstrumentState.Running && !restart);
            if (monitorModeChanged)
            {
                InstrumentOperations.ChangeMonitorMode(Memento, information);
            }
            else if (fullUpdate)
            {
                if (!IsMonitoring)
                {
                    InstrumentOperations.UpdateConfiguration(Memento, information, CurrentSessionType);
                }

                InstrumentOperations.QueryConfiguration(Memento);
            }
            else
            {
                InstrumentOperations.UpdateImmediateAttributes(Memento, changed);
            }

            if (restart)
            {
                InstrumentOperations.Start(Memento);
            }

            if (changed.Any())
            {
                foreach (var observer in _attributeObservers.ToList())
                {
                    observer.OnChangeAttributes(this, changed);
                }
            }

            NotifyChannelsUpdated();
        }

        private void StopCore()
        {
            try
            {
                InstrumentOperations.Stop(Memento);
            }
            finally
            {
                State = InstrumentState.Stopped;
            }
        }

        private void Guard(Action work)
        {
            try
            {
                work();
                LastErrorMessage = string.Empty;
            }
            catch (Exception e)
            {
                RecordError(e);
                throw;
            }
        }

        private bool TryContinueAfterError(Exception e)
        {
            var strategy = RecordError(e);
            return strategy != null && strategy.ShouldContinue(e);
        }

        private IInstrumentErrorStrategy RecordError(Exception e)
        {
            IInstrumentErrorStrategy strategy = null;
            if (TryGetCustomInstrumentErrorStrategy(e, out var custom))
            {
                strategy = custom;
            }

            LastErrorMessage = strategy?.GetErrorMessage(e) ?? e.Message;
            Log.ReportError(0, e, LastErrorMessage);
            return strategy;
        }

        private void NotifyChannelsUpdated()
        {
            if (_channelObservers.Count == 0)
            {
                return;
            }

            var channels = Memento.Channels.ToList();
            foreach (var observer in _channelObservers.ToList())
            {
                observer.UpdateChannels(Memento, channels);
            }
        }

        private static List<IChannel> TakePending(List<IChannel> pending)
        {
            var taken = pending.ToList();
            pending.Clear();
            return taken;
        }

        private void OnChannelsAdded(IReadOnlyList<IChannel> channels)
        {
            Memento.OnChannelsAdded(channels, DeviceListInformation);
            foreach (var observer in _channelObservers.ToList())
            {
                observer.OnAddChannels(Memento, channels);
            }
        }

        private void OnChannelsRemoved(IReadOnlyList<IChannel> channels)
        {
            Memento.OnChannelsRemoved(channels, DeviceListInformation);
            foreach (var observer in _channelObservers.ToList())
            {
                observer.OnRemoveChannels(Memento, channels);
            }
        }

        /// <summary>Adds and removes channels; outside an update action each change is itself a hardware update.</summary>
        private sealed class InstrumentChannelQueueManager : IChannelQueueManager
        {
            private readonly BaseInstrument<TMemento, TDriverOperations, TDeviceCapabilities> _instrument;

            public InstrumentChannelQueueManager(BaseInstrument<TMemento, TDriverOperations, TDeviceCapabilities> instrument)
            {
                _instrument = instrument;
            }

            public IChannel AddChannel(IChannelSpecification specification)
            {
                Verifier.VerifyArgumentIsNotNull(specification, nameof(specification));
                IChannel channel = null;
                _instrument.UpdateHardwareWithAction(new UpdateAction(() =>
                {
                    channel = _instrument.Memento.CreateAndAddChannel(specification);
                    _instrument._pendingAddedChannels.Add(channel);
                    _instrument.OnChannelsAdded(new[] { channel });
                }));
                return channel;
            }

            public void RemoveChannel(IChannel channel)
            {
                RemoveChannels(new[] { channel });
            }

            public void RemoveChannels(IEnumerable<IChannel> channels)
            {
                var toRemove = (channels ?? Enumerable.Empty<IChannel>()).Where(channel => channel != null).ToList();
                if (!toRemove.Any())
                {
                    return;
                }

                _instrument.UpdateHardwareWithAction(new UpdateAction(() =>
                {
                    var removed = _instrument.Memento.RemoveChannelsFromCollection(toRemove);
                    if (removed.Any())
                    {
                        _instrument._pendingAddedChannels.RemoveAll(removed.Contains);
                        _instrument._pendingRemovedChannels.AddRange(removed);
                        _instrument.OnChannelsRemoved(removed);
                    }
                }));
            }
        }
    }
}
