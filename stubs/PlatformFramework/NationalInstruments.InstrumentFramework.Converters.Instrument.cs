// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Converters namespace: the instrument
// memento (channel collection, monitor mode, configuration exchange), channel specifications and queue, hardware and
// software channel bases, monitor mode, phosphor display settings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using NationalInstruments.Common;
using NationalInstruments.InstrumentFramework.Debug;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.InstrumentFramework.Converters
{
    /// <summary>How the instrument follows a session that another program owns.</summary>
    public enum MonitorMode
    {
        Off,
        Active,
        OnDemand,
        LockedtoFirstMultichannelInstrument,
    }

    /// <summary>The debug state of an instrument, from its monitor mode and the debug status of the external session.</summary>
    public static class MonitorModeExtensions
    {
        /// <summary>No monitoring: the instrument owns its own session.</summary>
        public static bool IsStandaloneMode(this MonitorMode monitorMode, DebugStatus debugStatus)
        {
            return monitorMode == MonitorMode.Off;
        }

        /// <summary>Monitoring is on but no external session is there to follow.</summary>
        public static bool IsWaitingForSessions(this MonitorMode monitorMode, DebugStatus debugStatus)
        {
            return monitorMode != MonitorMode.Off && debugStatus == DebugStatus.Offline;
        }

        /// <summary>Monitoring is on and the external session's owner has handed control to the instrument.</summary>
        public static bool IsControlMode(this MonitorMode monitorMode, DebugStatus debugStatus)
        {
            return monitorMode != MonitorMode.Off && debugStatus != DebugStatus.Offline && IsControlStatus(debugStatus);
        }

        /// <summary>Monitoring is on and an external session is there: the instrument reads what it does.</summary>
        public static bool IsMonitorMode(this MonitorMode monitorMode, DebugStatus debugStatus)
        {
            return monitorMode != MonitorMode.Off && debugStatus != DebugStatus.Offline && !IsControlStatus(debugStatus);
        }

        private static bool IsControlStatus(DebugStatus debugStatus)
        {
            return debugStatus.ToString().IndexOf("Control", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }

    /// <summary>The state of an instrument as the views see it.</summary>
    public interface IInstrumentMemento
    {
        IEnumAttribute<MonitorMode> MonitorMode { get; }

        IEnumAttribute<DebugStatus> DebugStatus { get; }
    }

    /// <summary>Describes a channel to create: its function (e.g. "FFT") and, for a hardware channel, its source and device.</summary>
    public interface IChannelSpecification
    {
        string Function { get; }

        string Source { get; }

        ulong ProductIdentifier { get; }

        DevicePresence DevicePresence { get; }
    }

    /// <summary>A plain channel specification.</summary>
    public class ChannelSpecification : IChannelSpecification
    {
        public ChannelSpecification(string function, string source, ulong productIdentifier, DevicePresence devicePresence)
        {
            Function = function ?? string.Empty;
            Source = source ?? string.Empty;
            ProductIdentifier = productIdentifier;
            DevicePresence = devicePresence;
        }

        public string Function { get; }

        public string Source { get; }

        public ulong ProductIdentifier { get; }

        public DevicePresence DevicePresence { get; }
    }

    /// <summary>Adds and removes channels of an instrument; each change is followed by a hardware update.</summary>
    public interface IChannelQueueManager
    {
        /// <summary>Creates a channel from the specification (through the memento's CreateChannel) and adds it.</summary>
        IChannel AddChannel(IChannelSpecification specification);

        void RemoveChannel(IChannel channel);

        void RemoveChannels(IEnumerable<IChannel> channels);
    }

    /// <summary>A channel bound to a device source.</summary>
    public interface IHardwareChannel : IChannel, IDeviceDiscoveryObserver
    {
        DevicePresence DevicePresence { get; }
    }

    /// <summary>What a hardware channel is built from.</summary>
    public class HardwareChannelConstructorParameters<T>
    {
        public HardwareChannelConstructorParameters(
            string name,
            string alias,
            string source,
            int channelIndex,
            IChannelCollection channelCollection,
            INameValidator nameValidator,
            ulong productIdentifier,
            DevicePresence devicePresence,
            T capabilities,
            IQueryService instrumentServices)
        {
            Name = name;
            Alias = alias;
            Source = source;
            ChannelIndex = channelIndex;
            ChannelCollection = channelCollection;
            NameValidator = nameValidator;
            ProductIdentifier = productIdentifier;
            DevicePresence = devicePresence;
            Capabilities = capabilities;
            InstrumentServices = instrumentServices;
        }

        public string Name { get; }

        public string Alias { get; }

        public string Source { get; }

        public int ChannelIndex { get; }

        public IChannelCollection ChannelCollection { get; }

        public INameValidator NameValidator { get; }

        public ulong ProductIdentifier { get; }

        public DevicePresence DevicePresence { get; }

        public T Capabilities { get; }

        public IQueryService InstrumentServices { get; }
    }

    /// <summary>A channel computed by software from other channels (FFT, math).</summary>
    public abstract class SoftwareChannel : BaseChannel
    {
        protected SoftwareChannel(SoftwareChannelConstructorParameters parameters)
            : base(parameters.Name, parameters.Alias, parameters.Source, parameters.ChannelIndex, parameters.ChannelCollection, parameters.NameValidator, parameters.InstrumentServices)
        {
            Source = AttributeFactory.CreateEnumAttribute(
                AttributeAccessBehavior.AlwaysReadOnly,
                UpdateBehavior.Unsynchronized,
                new HelpSource("Channel.Source"),
                new Dictionary<string, string> { { InitialSource, InitialSource } },
                InitialSource);
        }

        protected SoftwareChannel(SoftwareChannel clone, IChannelCollection channelCollection)
            : base(clone, channelCollection)
        {
            Source = clone.Source.Duplicate();
        }

        public bool CanDeleteChannel(IInstrument instrument)
        {
            return instrument?.ChannelQueueManager != null && instrument.Memento is BaseInstrumentMemento memento && memento.Channels.Contains(this);
        }

        public void DeleteChannel(IInstrument instrument)
        {
            if (CanDeleteChannel(instrument))
            {
                instrument.ChannelQueueManager.RemoveChannel(this);
            }
        }

        protected sealed override IEnumerable<IAttribute> CollectSynchronizedChannelAttributes()
        {
            return CollectSynchronizedSoftwareChannelAttributes();
        }

        protected sealed override void ExchangeChannelConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
            ExchangeSoftwareChannelConfiguration(lexicon, container, export);
        }

        /// <summary>Attributes of the software channel whose changes the host tracks.</summary>
        protected virtual IEnumerable<IAttribute> CollectSynchronizedSoftwareChannelAttributes()
        {
            return Enumerable.Empty<IAttribute>();
        }

        protected virtual void ExchangeSoftwareChannelConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
        }
    }

    /// <summary>
    /// The host's instrument memento: the channels of the instrument (hardware channels from the devices, software
    /// channels added later), monitor mode and debug status, and the exchange of the whole state with a configuration.
    /// </summary>
    public abstract class BaseInstrumentMemento : IInstrumentMemento, IChannelCollection
    {
        private static readonly Dictionary<(Type, Type), IReadOnlyList<PropertyInfo>> _providerProperties = new Dictionary<(Type, Type), IReadOnlyList<PropertyInfo>>();

        private readonly List<IChannel> _channels = new List<IChannel>();

        protected BaseInstrumentMemento(
            string instrumentName,
            MonitorMode monitorMode,
            IChannelQueueManager channelQueueManager,
            EmptyDisplaySettings displaySettings,
            DebugConfiguration debugConfiguration,
            IDriverAttributeFactory driverAttributeFactory,
            INameValidator nameValidator,
            IQueryService instrumentServices,
            IDeviceManager deviceManager)
        {
            InstrumentName = instrumentName;
            ChannelQueueManager = channelQueueManager;
            DisplaySettings = displaySettings;
            DebugConfiguration = debugConfiguration;
            DriverAttributeFactory = driverAttributeFactory;
            NameValidator = nameValidator;
            InstrumentServices = instrumentServices;
            DeviceManager = deviceManager;
            MonitorMode = AttributeFactory.CreateEnumAttribute(
                AttributeAccessBehavior.AlwaysReadWrite,
                UpdateBehavior.Synchronized,
                new HelpSource("Instrument.MonitorMode"),
                Enum.GetValues(typeof(MonitorMode)).Cast<MonitorMode>().ToDictionary(value => value, value => value.ToString()),
                monitorMode);
            DebugStatus = AttributeFactory.CreateEnumAttribute(
                AttributeAccessBehavior.AlwaysReadOnly,
                UpdateBehavior.Synchronized,
                new HelpSource("Instrument.DebugStatus"),
                Enum.GetValues(typeof(DebugStatus)).Cast<DebugStatus>().ToDictionary(value => value, value => value.ToString()),
                default(DebugStatus));
            PinMapService = instrumentServices?.QueryService<IPinMapService>()?.FirstOrDefault();
        }

        public string InstrumentName { get; }

        public IEnumAttribute<MonitorMode> MonitorMode { get; }

        public IEnumAttribute<DebugStatus> DebugStatus { get; }

        public DebugConfiguration DebugConfiguration { get; }

        public IEnumerable<IChannel> Channels => _channels.ToList();

        public IEnumerable<IHardwareChannel> HardwareChannels => _channels.OfType<IHardwareChannel>().ToList();

        /// <summary>Names of the devices that the hardware channels use, in channel order.</summary>
        public IEnumerable<string> ActiveDevices => HardwareChannels
            .Select(channel => channel.Source?.CurrentValue.GetDeviceNameFromChannelSource())
            .Where(device => !string.IsNullOrEmpty(device))
            .Distinct()
            .ToList();

        /// <summary>The site chosen in the host's site filter.</summary>
        public int ChosenSite { get; private set; }

        public IPinMapService PinMapService { get; }

        public IDeviceDiscoveryNotificationFilter NotificationFilter => FilterForDeviceEvents;

        public abstract bool CanAddChannel { get; }

        public abstract bool CanRemoveChannel { get; }

        public abstract bool CanEnableDisableChannel { get; }

        public abstract string ChannelType { get; }

        public abstract int PreferredNumberOfChannels { get; }

        protected IChannelQueueManager ChannelQueueManager { get; }

        protected EmptyDisplaySettings DisplaySettings { get; }

        protected IDriverAttributeFactory DriverAttributeFactory { get; }

        protected INameValidator NameValidator { get; }

        protected IQueryService InstrumentServices { get; }

        public IDeviceManager DeviceManager { get; }

        protected abstract string ChannelNameFormat { get; }

        protected abstract string ChannelAliasFormat { get; }

        protected abstract IEnumerable<IDeviceDiscoveryObserver> DeviceDiscoveryObservers { get; }

        protected abstract IDeviceDiscoveryNotificationFilter FilterForDeviceEvents { get; }

        public abstract void OnChannelsAdded(IEnumerable<IChannel> addedChannelList, DeviceListInformation deviceListInformation);

        public abstract void OnChannelsRemoved(IEnumerable<IChannel> removedChannelList, DeviceListInformation deviceListInformation);

        public abstract void OnChannelsRelinked(IEnumerable<IChannel> channelList, DeviceListInformation deviceListInformation, string oldDeviceName, string newDeviceName);

        /// <summary>Writes the whole state into the container (export) or restores it from the container (import).</summary>
        public void ExchangeConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
            Verifier.VerifyArgumentIsNotNull(lexicon, nameof(lexicon));
            Verifier.VerifyArgumentIsNotNull(container, nameof(container));
            if (export && lexicon is BaseConfigurationLexicon baseLexicon)
            {
                container[baseLexicon.InstrumentCategoryKey] = baseLexicon.InstrumentCategory;
            }

            ExchangeMementoConfiguration(lexicon, container, export);
        }

        /// <summary>Every attribute of the memento and its channels whose change the host tracks.</summary>
        public IEnumerable<IAttribute> CollectAllSynchronizedAttributes()
        {
            var attributes = new List<IAttribute> { MonitorMode, DebugStatus };
            attributes.AddRange(CollectSynchronizedAttributes() ?? Enumerable.Empty<IAttribute>());
            foreach (var channel in _channels.OfType<BaseChannel>())
            {
                attributes.AddRange(channel.CollectSynchronizedAttributes());
            }

            return attributes.Where(attribute => attribute != null).Distinct().ToList();
        }

        public void UpdateAttributeAccess(bool initialize)
        {
            UpdateAttributeAccessInternal(initialize);
        }

        /// <summary>Creates a channel from a specification and adds it to the collection (no notification).</summary>
        public IChannel CreateAndAddChannel(IChannelSpecification specification)
        {
            Verifier.VerifyArgumentIsNotNull(specification, nameof(specification));
            var channelIndex = _channels.Count;
            var nameIndex = 0;
            while (_channels.Any(channel => channel.Name.CurrentValue == string.Format(ChannelNameFormat, nameIndex)))
            {
                nameIndex++;
            }

            var name = string.Format(ChannelNameFormat, nameIndex);
            var alias = string.Format(ChannelAliasFormat, "CH", nameIndex);
            var created = CreateChannel(name, alias, channelIndex, this, specification);
            if (created is BaseChannel baseChannel)
            {
                baseChannel.SpecificationFunction = specification.Function;
                baseChannel.OnSiteFilterSettingsChanged(this, ChosenSite);
            }

            _channels.Add(created);
            return created;
        }

        /// <summary>Removes channels from the collection (no notification); returns the ones that were there.</summary>
        public IReadOnlyList<IChannel> RemoveChannelsFromCollection(IEnumerable<IChannel> channels)
        {
            var removed = channels.Where(channel => _channels.Remove(channel)).ToList();
            var index = 0;
            foreach (var channel in _channels.OfType<BaseChannel>())
            {
                channel.Index.CurrentValue = index++;
            }

            return removed;
        }

        public void OnSiteFilterSettingsChanged(object sender, int chosenSite)
        {
            ChosenSite = chosenSite;
            foreach (var channel in _channels)
            {
                channel.OnSiteFilterSettingsChanged(sender, chosenSite);
            }
        }

        public bool CanUpdateWaveformAndMeasurements(IEnumerable<IAttribute> changedDriverAttributes)
        {
            var attributes = CollectAttributesCausingWaveformAndMeasurementsUpdate() ?? Enumerable.Empty<IAttribute>();
            return changedDriverAttributes != null && changedDriverAttributes.Intersect(attributes).Any();
        }

        /// <summary>Sets each hardware channel's device presence from the device manager.</summary>
        public void UpdateDevicePresenceForChannels(DeviceListInformation deviceListInformation)
        {
            if (DeviceManager == null)
            {
                return;
            }

            var presence = new Dictionary<string, DevicePresence>(StringComparer.OrdinalIgnoreCase);
            foreach (var identification in DeviceManager.DeviceIdentificationInformations)
            {
                var information = DeviceManager.GetDeviceInformation(identification);
                if (information != null && !string.IsNullOrEmpty(information.Name))
                {
                    presence[information.Name] = information.DevicePresence;
                }
            }

            foreach (var channel in _channels.OfType<IHardwareChannelPresence>())
            {
                var device = channel.Source?.CurrentValue.GetDeviceNameFromChannelSource();
                if (device != null && presence.TryGetValue(device, out var devicePresence))
                {
                    channel.SetDevicePresence(devicePresence);
                }
            }
        }

        protected bool ShouldClearFFTAveragingForChangedAttributes(IEnumerable<IAttribute> changedAttributes)
        {
            return AnyChanged(CollectAttributeProvidersForFFTAveragingReset().SelectMany(p => p.CollectAttributesCausingAveragingReset()), changedAttributes);
        }

        protected bool ShouldClearFFTPersistenceForChangedAttributes(IEnumerable<IAttribute> changedAttributes)
        {
            return AnyChanged(CollectAttributeProvidersForFFTPersistenceClear().SelectMany(p => p.CollectAttributesCausingPersistenceClear()), changedAttributes);
        }

        protected bool ShouldClearTimeDomainPersistenceForChangedAttributes(IEnumerable<IAttribute> changedAttributes)
        {
            return AnyChanged(CollectAttributeProvidersForTimeDomainPersistenceClear().SelectMany(p => p.CollectAttributesCausingPersistenceClear()), changedAttributes);
        }

        protected bool ShouldResetTimeDomainAveragingForChangedAttributes(IEnumerable<IAttribute> changedAttributes)
        {
            return AnyChanged(CollectAttributeProvidersForTimeDomainAveragingReset().SelectMany(p => p.CollectAttributesCausingAveragingReset()), changedAttributes);
        }

        /// <summary>Providers for the time-domain persistence: the memento and its settings objects, and the non-FFT channels.</summary>
        protected virtual IEnumerable<IProvideAttributesCausingPersistenceClear> CollectAttributeProvidersForTimeDomainPersistenceClear()
        {
            return CollectMementoProviders<IProvideAttributesCausingPersistenceClear>()
                .Concat(_channels.Where(channel => !(channel is IFFTChannel)).OfType<IProvideAttributesCausingPersistenceClear>());
        }

        /// <summary>Providers for the time-domain averaging: the memento and its settings objects, and the hardware channels.</summary>
        protected virtual IEnumerable<IProvideAttributesCausingAveragingReset> CollectAttributeProvidersForTimeDomainAveragingReset()
        {
            return CollectMementoProviders<IProvideAttributesCausingAveragingReset>()
                .Concat(_channels.OfType<IHardwareChannel>().OfType<IProvideAttributesCausingAveragingReset>());
        }

        /// <summary>Providers for the FFT persistence: the memento and its settings objects, and the FFT channels.</summary>
        protected virtual IEnumerable<IProvideAttributesCausingPersistenceClear> CollectAttributeProvidersForFFTPersistenceClear()
        {
            return CollectMementoProviders<IProvideAttributesCausingPersistenceClear>()
                .Concat(_channels.OfType<IFFTChannel>().OfType<IProvideAttributesCausingPersistenceClear>());
        }

        /// <summary>Providers for the FFT averaging: the memento and its settings objects.</summary>
        protected virtual IEnumerable<IProvideAttributesCausingAveragingReset> CollectAttributeProvidersForFFTAveragingReset()
        {
            return CollectMementoProviders<IProvideAttributesCausingAveragingReset>();
        }

        /// <summary>Attributes whose change makes the waveforms and measurements be computed again.</summary>
        protected virtual IEnumerable<IAttribute> CollectAttributesCausingWaveformAndMeasurementsUpdate()
        {
            return Enumerable.Empty<IAttribute>();
        }

        protected abstract void ExchangeMementoConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export);

        protected abstract IEnumerable<IAttribute> CollectSynchronizedAttributes();

        protected abstract IChannel CreateChannel(string name, string alias, int channelIndex, IChannelCollection channelCollection, IChannelSpecification specification);

        protected abstract void UpdateAttributeAccessInternal(bool initialize);

        private static bool AnyChanged(IEnumerable<IAttribute> watched, IEnumerable<IAttribute> changed)
        {
            if (changed == null)
            {
                return false;
            }

            var changedSet = new HashSet<IAttribute>(changed);
            return watched.Any(attribute => attribute != null && changedSet.Contains(attribute));
        }

        /// <summary>The memento itself and the settings objects it exposes (public properties of a provider type).</summary>
        private IEnumerable<T> CollectMementoProviders<T>()
            where T : class
        {
            var providers = new List<T>();
            if (this is T self)
            {
                providers.Add(self);
            }

            foreach (var property in GetProviderProperties(GetType(), typeof(T)))
            {
                if (property.GetValue(this) is T provider && !providers.Contains(provider))
                {
                    providers.Add(provider);
                }
            }

            return providers;
        }

        private static IReadOnlyList<PropertyInfo> GetProviderProperties(Type mementoType, Type providerType)
        {
            lock (_providerProperties)
            {
                var key = (mementoType, providerType);
                if (!_providerProperties.TryGetValue(key, out var properties))
                {
                    try
                    {
                        properties = mementoType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                            .Where(property => property.GetIndexParameters().Length == 0
                                && providerType.IsAssignableFrom(property.PropertyType)
                                && !typeof(IChannel).IsAssignableFrom(property.PropertyType))
                            .ToList();
                    }
                    catch (Exception e) when (e is System.IO.FileNotFoundException || e is TypeLoadException)
                    {
                        // A property type from an assembly that cannot load here (a view type): only the memento itself counts.
                        properties = new List<PropertyInfo>();
                    }

                    _providerProperties.Add(key, properties);
                }

                return properties;
            }
        }
    }

    public static class ZIndexProviderExtensions
    {
        /// <summary>Puts the item on top of the others (highest z-index); the items that were above it move down one.</summary>
        public static void BringItemToFront(this IZIndexProvider item, IEnumerable<IZIndexProvider> items)
        {
            Verifier.VerifyArgumentIsNotNull(item, nameof(item));
            var others = (items ?? Enumerable.Empty<IZIndexProvider>()).Where(other => other != null && !ReferenceEquals(other, item)).ToList();
            var current = item.ZIndex.CurrentValue;
            var above = others.Where(other => other.ZIndex.CurrentValue > current).ToList();
            if (!above.Any())
            {
                return;
            }

            var top = above.Max(other => other.ZIndex.CurrentValue);
            foreach (var other in above)
            {
                other.ZIndex.CurrentValue -= 1;
            }

            item.ZIndex.CurrentValue = top;
        }
    }

    /// <summary>Lets the memento set the device presence of a hardware channel.</summary>
    internal interface IHardwareChannelPresence : IChannel
    {
        void SetDevicePresence(DevicePresence devicePresence);
    }

    /// <summary>Phosphor (fading persistence) settings attached to a plot brush.</summary>
    public static class Phosphor
    {
        private static readonly ConditionalWeakTable<object, PhosphorState> _states = new ConditionalWeakTable<object, PhosphorState>();

        /// <summary>Time after which a persisted trace with no new data fades to the background.</summary>
        public static TimeSpan PhosphorBackgroundTimeout => TimeSpan.FromSeconds(2);

        public static void SetMode(SolidColorBrush brush, PhosphorMode mode)
        {
            _states.GetOrCreateValue(brush).Mode = mode;
        }

        public static object GetColorRamp(SolidColorBrush brush)
        {
            return _states.TryGetValue(brush, out var state) ? state.ColorRamp : null;
        }

        public static void SetColorRamp(SolidColorBrush brush, FadeRamp fadeRamp)
        {
            _states.GetOrCreateValue(brush).ColorRamp = fadeRamp;
        }

        private sealed class PhosphorState
        {
            public PhosphorMode Mode { get; set; }

            public FadeRamp ColorRamp { get; set; }
        }
    }
}
