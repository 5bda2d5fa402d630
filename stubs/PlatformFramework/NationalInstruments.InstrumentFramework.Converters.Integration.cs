// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Converters namespace: device lists and discovery, notifications, services, hardware event routing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Controls.Numerics;
using NationalInstruments.InstrumentFramework.Debug;
using NationalInstruments.Shell;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.InstrumentFramework.Converters
{
    /// <summary>Whether the debug session of an instrument is reachable, and whether its owner handed control to the instrument.</summary>
    public enum DebugStatus
    {
        Online = 0,
        Offline = 1,
        Control = 2,
    }

    /// <summary>A device named in a device discovery event or a device list.</summary>
    public sealed class DeviceIdentifier : IEquatable<DeviceIdentifier>
    {
        public DeviceIdentifier(string name, ulong productIdentifier = 0, DevicePresence devicePresence = DevicePresence.InSystem)
        {
            Name = name;
            ProductIdentifier = productIdentifier;
            DevicePresence = devicePresence;
        }

        public string Name { get; }

        public ulong ProductIdentifier { get; }

        public DevicePresence DevicePresence { get; }

        public bool Equals(DeviceIdentifier other) => other != null && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object obj) => Equals(obj as DeviceIdentifier);

        public override int GetHashCode() => Name?.ToUpperInvariant().GetHashCode() ?? 0;

        public override string ToString() => Name;
    }

    /// <summary>The devices of an instrument (or of a channel change), with their presence.</summary>
    public sealed class DeviceListInformation
    {
        public DeviceListInformation(IEnumerable<DeviceIdentifier> deviceIdentifiers)
        {
            DeviceIdentifiers = (deviceIdentifiers ?? Enumerable.Empty<DeviceIdentifier>()).ToList();
        }

        public DeviceListInformation(IEnumerable<IDeviceInformation> devices)
            : this((devices ?? Enumerable.Empty<IDeviceInformation>())
                .Select(device => new DeviceIdentifier(device.Name, device.ProductIdentifier, device.DevicePresence)))
        {
        }

        public static DeviceListInformation Empty { get; } = new DeviceListInformation(Enumerable.Empty<DeviceIdentifier>());

        public IReadOnlyList<DeviceIdentifier> DeviceIdentifiers { get; }

        public IEnumerable<DeviceIdentificationInformation> DeviceIdentificationInformations =>
            DeviceIdentifiers.Select(device => new DeviceIdentificationInformation(device.Name, device.ProductIdentifier));
    }

    /// <summary>Decides whether a device discovery event reaches an observer, and how the hardware update after it runs.</summary>
    public interface IDeviceDiscoveryNotificationFilter
    {
        bool ShouldNotify(IEnumerable<DeviceIdentifier> devicesInvolvedInDiscoveryEvent);

        UpdateBehavior GetUpdateBehavior(IEnumerable<DeviceIdentifier> devicesInvolvedInDiscoveryEvent);
    }

    public sealed class DeviceDiscoveryNotificationFilter : IDeviceDiscoveryNotificationFilter
    {
        private readonly Func<IEnumerable<DeviceIdentifier>, bool> _shouldNotify;
        private readonly Func<IEnumerable<DeviceIdentifier>, UpdateBehavior> _getUpdateBehavior;

        public DeviceDiscoveryNotificationFilter(
            Func<IEnumerable<DeviceIdentifier>, bool> shouldNotify,
            Func<IEnumerable<DeviceIdentifier>, UpdateBehavior> getUpdateBehavior)
        {
            Verifier.VerifyArgumentIsNotNull(shouldNotify, nameof(shouldNotify));
            Verifier.VerifyArgumentIsNotNull(getUpdateBehavior, nameof(getUpdateBehavior));
            _shouldNotify = shouldNotify;
            _getUpdateBehavior = getUpdateBehavior;
        }

        /// <summary>Every event is delivered, and the driver is updated from the whole configuration afterwards.</summary>
        public static IDeviceDiscoveryNotificationFilter AlwaysNotifyAlwaysClearAndUpdateThenResume { get; } =
            new DeviceDiscoveryNotificationFilter(_ => true, _ => UpdateBehavior.ForceDriverUpdate);

        public bool ShouldNotify(IEnumerable<DeviceIdentifier> devicesInvolvedInDiscoveryEvent) =>
            _shouldNotify(devicesInvolvedInDiscoveryEvent ?? Enumerable.Empty<DeviceIdentifier>());

        public UpdateBehavior GetUpdateBehavior(IEnumerable<DeviceIdentifier> devicesInvolvedInDiscoveryEvent) =>
            _getUpdateBehavior(devicesInvolvedInDiscoveryEvent ?? Enumerable.Empty<DeviceIdentifier>());
    }

    /// <summary>Is told when devices are added, removed, renamed or updated.</summary>
    public interface IDeviceDiscoveryObserver
    {
        IDeviceDiscoveryNotificationFilter NotificationFilter { get; }

        void OnAddDevice(IDeviceManager deviceManager, IDeviceInformation addedDeviceInformation);

        void OnRemoveDevice(IDeviceManager deviceManager, IDeviceInformation removedDeviceInformation);

        void OnRenameDevice(IDeviceManager deviceManager, IDeviceInformation renamedDeviceInformation, string oldName, string newName);

        void OnUpdateDevice(IDeviceManager deviceManager, IDeviceInformation updatedDeviceInformation);
    }

    /// <summary>Checks names the user gives to channels and instruments.</summary>
    public interface INameValidator
    {
        bool IsValidName(string name, out string errorMessage);
    }

    /// <summary>Gives the services an instrument offers (pin map, device manager, ...).</summary>
    public interface IQueryService
    {
        IEnumerable<T> QueryService<T>();
    }

    public enum NotificationSeverity
    {
        Information = 0,
        Warning = 1,
        Error = 2,
    }

    /// <summary>A message an instrument shows to the user until it is removed.</summary>
    public interface INotification
    {
        string Title { get; }

        string Message { get; }

        NotificationSeverity Severity { get; }

        NotificationIdentifier Identifier { get; }
    }

    /// <summary>The notifications an instrument shows.</summary>
    public interface IInstrumentNotificationCollection : IEnumerable<INotification>
    {
        int Count { get; }

        event EventHandler CollectionChanged;

        void Add(INotification notification);

        bool Remove(INotification notification);

        bool Contains(INotification notification);
    }

    public sealed class Notification : INotification
    {
        public Notification(string title, string message, NotificationSeverity severity, NotificationIdentifier identifier)
        {
            Title = title ?? string.Empty;
            Message = message ?? string.Empty;
            Severity = severity;
            Identifier = identifier;
        }

        public string Title { get; }

        public string Message { get; }

        public NotificationSeverity Severity { get; }

        public NotificationIdentifier Identifier { get; }

        public override string ToString() => Severity + ": " + (Title.Length > 0 ? Title + ": " : string.Empty) + Message;
    }

    /// <summary>Keeps the added notifications in order; a notification is held once.</summary>
    public sealed class InstrumentNotificationCollection : IInstrumentNotificationCollection
    {
        private readonly object _lock = new object();
        private readonly List<INotification> _notifications = new List<INotification>();

        public event EventHandler CollectionChanged;

        public int Count
        {
            get
            {
                lock (_lock)
                {
                    return _notifications.Count;
                }
            }
        }

        public void Add(INotification notification)
        {
            Verifier.VerifyArgumentIsNotNull(notification, nameof(notification));
            lock (_lock)
            {
                if (_notifications.Contains(notification))
                {
                    return;
                }

                _notifications.Add(notification);
            }

            CollectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool Remove(INotification notification)
        {
            bool removed;
            lock (_lock)
            {
                removed = _notifications.Remove(notification);
            }

            if (removed)
            {
                CollectionChanged?.Invoke(this, EventArgs.Empty);
            }

            return removed;
        }

        public bool Contains(INotification notification)
        {
            lock (_lock)
            {
                return _notifications.Contains(notification);
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                _notifications.Clear();
            }

            CollectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public IEnumerator<INotification> GetEnumerator()
        {
            lock (_lock)
            {
                return _notifications.ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class NotificationFactory
    {
        /// <summary>Creates a warning for the collection; the caller adds it (and removes it when resolved).</summary>
        public static INotification AnnounceFromWarning(
            string title,
            string message,
            IInstrumentNotificationCollection notificationCollection,
            NotificationIdentifier identifier = NotificationIdentifier.None)
        {
            return new Notification(title, message, NotificationSeverity.Warning, identifier);
        }
    }

    /// <summary>
    /// Routing of hardware (synchronization) events: one attribute per supported event holds the destination
    /// terminal ("None": not routed), chosen among the supported terminals, and is configured on / queried from
    /// the driver operations.
    /// </summary>
    public sealed class EventsConfiguration<TEvent, TDriverOperations> : IConfigurationExchange
        where TDriverOperations : ISynchronizationOperations<TEvent>
    {
        public const string NoTerminal = "None";

        private readonly List<TEvent> _events;
        private readonly Dictionary<TEvent, IEnumAttribute<string>> _destinationTerminals = new Dictionary<TEvent, IEnumAttribute<string>>();
        private List<string> _supportedTerminals;

        public EventsConfiguration(IEnumerable<TEvent> events, IEnumerable<string> supportedDestinationTerminals)
        {
            _events = (events ?? Enumerable.Empty<TEvent>()).Distinct().ToList();
            _supportedTerminals = GetTerminalList(supportedDestinationTerminals);
            var pairs = EnumAttribute<string>.ConvertEnumStringsToInformationPairs(_supportedTerminals);
            foreach (var synchronizationEvent in _events)
            {
                _destinationTerminals.Add(
                    synchronizationEvent,
                    AttributeFactory.CreateEnumAttribute(
                        AttributeAccessBehavior.MonitorModeReadOnly,
                        UpdateBehavior.Synchronized,
                        new HelpSource("EventsConfiguration." + synchronizationEvent),
                        pairs,
                        NoTerminal));
            }
        }

        public IEnumerable<TEvent> Events => _events;

        /// <summary>The destination terminal attribute of the event, or null when the device does not have the event.</summary>
        public IEnumAttribute<string> GetDestinationTerminalAttribute(TEvent synchronizationEvent)
        {
            return _destinationTerminals.TryGetValue(synchronizationEvent, out var attribute) ? attribute : null;
        }

        /// <summary>New terminal list: a route to a terminal no longer offered falls back to "None".</summary>
        public void UpdateSupportedDestinationTerminals(IEnumerable<string> supportedDestinationTerminals)
        {
            _supportedTerminals = GetTerminalList(supportedDestinationTerminals);
            var pairs = EnumAttribute<string>.ConvertEnumStringsToInformationPairs(_supportedTerminals);
            foreach (var attribute in _destinationTerminals.Values)
            {
                if (_supportedTerminals.Contains(attribute.CurrentValue))
                {
                    attribute.UpdateSupportedEnumValueInformationPairs(pairs);
                }
                else
                {
                    attribute.UpdateSupportedEnumValueInformationPairsAndValue(pairs, NoTerminal);
                }
            }
        }

        /// <summary>Sets every route on the driver (deviceName null: the session's devices).</summary>
        public void Configure(string deviceName, TDriverOperations driverOperations, IUpdateInformation updateInformation)
        {
            Verifier.VerifyArgumentIsNotNull(driverOperations, nameof(driverOperations));
            foreach (var pair in _destinationTerminals)
            {
                driverOperations.ConfigureEventDestinationTerminal(pair.Key, pair.Value.CurrentValue);
            }
        }

        /// <summary>Removes every route, in the attributes and on the driver.</summary>
        public void ConfigureDefaults(string deviceName, TDriverOperations driverOperations)
        {
            foreach (var pair in _destinationTerminals)
            {
                pair.Value.CurrentValue = NoTerminal;
                driverOperations?.ConfigureEventDestinationTerminal(pair.Key, NoTerminal);
            }
        }

        /// <summary>Reads the routes back from the driver; an unknown terminal reads as "None".</summary>
        public void Query(string deviceName, TDriverOperations driverOperations, BatchedAttributeSetter attributeSetter)
        {
            Verifier.VerifyArgumentIsNotNull(driverOperations, nameof(driverOperations));
            Verifier.VerifyArgumentIsNotNull(attributeSetter, nameof(attributeSetter));
            foreach (var pair in _destinationTerminals)
            {
                var terminal = driverOperations.QueryEventDestinationTerminal(pair.Key);
                if (string.IsNullOrEmpty(terminal) || !_supportedTerminals.Contains(terminal))
                {
                    terminal = NoTerminal;
                }

                attributeSetter.AddSetter(terminal, pair.Value);
            }
        }

        public IEnumerable<IAttribute> CollectSynchronizedEventDestinationTerminalAttributes()
        {
            return _destinationTerminals.Values.ToList();
        }

        /// <summary>One entry per event of the list the device has, in the list's order, labelled prefix + event name.</summary>
        public IEnumerable<IAttributeDisplayInformation> CollectAttributesForTestStandExport(
            IEnumerable<KeyValuePair<TEvent, string>> orderedEvents,
            string prefix)
        {
            var items = new List<IAttributeDisplayInformation>();
            foreach (var pair in orderedEvents ?? Enumerable.Empty<KeyValuePair<TEvent, string>>())
            {
                if (_destinationTerminals.TryGetValue(pair.Key, out var attribute))
                {
                    items.Add(AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(
                        attribute.CurrentValueAsString,
                        (prefix ?? string.Empty) + pair.Value));
                }
            }

            return items;
        }

        public void AddEventsDestinationTerminalViewModelAttributesForTierTwo(
            TierTwoViewModelAttributeBuilder builder,
            IEnumerable<KeyValuePair<TEvent, string>> orderedEvents)
        {
            Verifier.VerifyArgumentIsNotNull(builder, nameof(builder));
            foreach (var pair in orderedEvents ?? Enumerable.Empty<KeyValuePair<TEvent, string>>())
            {
                if (_destinationTerminals.TryGetValue(pair.Key, out var attribute))
                {
                    builder.AddItem(attribute.CreateEnumViewModelAttribute(builder.AttributeUpdater, builder.Parent, pair.Value, EnumControlType.ComboBox));
                }
            }
        }

        public void ExchangeConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
            Verifier.VerifyArgumentIsNotNull(lexicon, nameof(lexicon));
            foreach (var pair in _destinationTerminals)
            {
                lexicon.ExchangeConfiguration(container, pair.Key.ToString(), pair.Value, export);
            }
        }

        private static List<string> GetTerminalList(IEnumerable<string> terminals)
        {
            var list = new List<string> { NoTerminal };
            list.AddRange((terminals ?? Enumerable.Empty<string>()).Where(t => !string.IsNullOrEmpty(t) && t != NoTerminal).Distinct());
            return list;
        }
    }
}
