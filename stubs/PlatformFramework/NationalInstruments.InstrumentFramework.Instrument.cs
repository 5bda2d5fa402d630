// Stand-in for the host framework's NationalInstruments.InstrumentFramework namespace: instrument, update actions,
// driver and device interfaces, configuration exchange (lexicon) and channel-source name helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.SemiconductorModules;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.InstrumentFramework
{
    /// <summary>How a change reaches the hardware. Values combine (the plug-in ORs some of them).</summary>
    [Flags]
    public enum UpdateBehavior : long
    {
        DoNothing = 0,
        AllSessions = 1L << 0,
        AutoDetect = 1L << 1,
        CheckOnReadWhenRunning = 1L << 2,
        CommitMeasurements = 1L << 3,
        ControlValueImmediately = 1L << 4,
        FetchVisualizers = 1L << 5,
        ForceDriverUpdate = 1L << 6,
        GraphOnly = 1L << 7,
        HardwareMediatedWriteOnly = 1L << 8,
        Immediate = 1L << 9,
        IndicatorValueImmediately = 1L << 10,
        NotifyConfigurationPanel = 1L << 11,
        NotifyVisualizers = 1L << 12,
        NoUpdates = 1L << 13,
        PersistedBetweenReadWriteSessions = 1L << 14,
        Reconfigure = 1L << 15,
        ReconfigureOnRun = 1L << 16,
        Reinitialize = 1L << 17,
        RequiresUpdateAndPropertyChanged = 1L << 18,
        RequiresUpdateFromHardware = 1L << 19,
        ScheduleUpdateAndAssociateUpdatesInTimeWithAction = 1L << 20,
        SingleSession = 1L << 21,
        SoftwareImmediate = 1L << 22,
        StopAndRestart = 1L << 23,
        StopToChange = 1L << 24,
        Synchronized = 1L << 25,
        SynchronizedWithIo = 1L << 26,
        SynchronizedWithKeepLatest = 1L << 27,
        Synchronous = 1L << 28,
        Unsynchronized = 1L << 29,
        UpdateResultsBoundForNewChannel = 1L << 30,
        UpdatesOnlyWhenDevicesAreStopped = 1L << 31,
    }

    public static class UpdateBehaviorExtensions
    {
        // IndicatorValueImmediately and GraphOnly only say how the view follows (at once, or the graph first):
        // the driver still takes the value. DoNothing (no flag) is a plain driver update.
        private const UpdateBehavior ImmediateKinds =
            UpdateBehavior.Immediate | UpdateBehavior.SoftwareImmediate | UpdateBehavior.ControlValueImmediately |
            UpdateBehavior.NotifyVisualizers | UpdateBehavior.FetchVisualizers | UpdateBehavior.NotifyConfigurationPanel |
            UpdateBehavior.Unsynchronized | UpdateBehavior.NoUpdates | UpdateBehavior.CommitMeasurements;

        /// <summary>True when a change with this behavior needs no driver reconfiguration.</summary>
        public static bool IsImmediate(this UpdateBehavior behavior)
        {
            return behavior != UpdateBehavior.DoNothing && (behavior & ~ImmediateKinds) == 0;
        }
    }

    /// <summary>The kind of driver session a configuration is written to.</summary>
    public enum SessionType
    {
        Standalone,
        Monitor,
        Control,
    }

    /// <summary>A change to apply to the instrument: the action sets attributes; the behavior says how the hardware follows.</summary>
    public class UpdateAction
    {
        public UpdateAction(Action action)
            : this(action, UpdateBehavior.Synchronized)
        {
        }

        public UpdateAction(Action action, UpdateBehavior updateBehavior)
        {
            Action = action ?? (() => { });
            UpdateBehavior = updateBehavior;
        }

        public Action Action { get; }

        public UpdateBehavior UpdateBehavior { get; }
    }

    /// <summary>What changed since the last hardware update.</summary>
    public interface IUpdateInformation
    {
        IEnumerable<IAttribute> ChangedDriverAttributes { get; }

        IEnumerable<IChannel> AddedChannels { get; }

        InstrumentState FromState { get; }

        bool IsVisitingStartedState { get; }
    }

    /// <summary>A plain update information (what the host passes to the operations).</summary>
    public sealed class UpdateInformation : IUpdateInformation
    {
        public UpdateInformation(IEnumerable<IAttribute> changed, IEnumerable<IChannel> added, InstrumentState fromState, bool isVisitingStartedState)
        {
            ChangedDriverAttributes = (changed ?? Enumerable.Empty<IAttribute>()).ToList();
            AddedChannels = (added ?? Enumerable.Empty<IChannel>()).ToList();
            FromState = fromState;
            IsVisitingStartedState = isVisitingStartedState;
        }

        public IEnumerable<IAttribute> ChangedDriverAttributes { get; }

        public IEnumerable<IChannel> AddedChannels { get; }

        public InstrumentState FromState { get; }

        public bool IsVisitingStartedState { get; }
    }

    /// <summary>The host-level driver operations every instrument driver implements.</summary>
    public interface IDriverOperations
    {
        /// <summary>Aborts an acquisition in progress.</summary>
        void Abort();
    }

    /// <summary>What every device reports about itself.</summary>
    public interface IDeviceCapabilities
    {
        string ProductName { get; }

        /// <summary>Channel sources of the device, e.g. "Dev1/0".</summary>
        IEnumerable<string> Sources { get; }
    }

    /// <summary>An instrument as the views and view models see it (view-model attribute changes reach it through UpdateHardwareWithAction).</summary>
    public interface IInstrument : IAttributeUpdateStrategy
    {
        IInstrumentMemento Memento { get; }

        IChannelQueueManager ChannelQueueManager { get; }

        bool CanStartInstrument { get; }

        bool CanStopInstrument { get; }

        void Start();

        void Stop();

        void ScheduleHardwareUpdateAfterDelay(Action action, object key);

        void AddChannelCollectionObserver(IChannelCollectionObserver observer);

        void RemoveChannelCollectionObserver(IChannelCollectionObserver observer);

        void AddAttributeObserver(NationalInstruments.Shell.IInstrumentAttributeObserver observer);

        void RemoveAttributeObserver(NationalInstruments.Shell.IInstrumentAttributeObserver observer);

        IEnumerable<T> QueryService<T>();
    }

    /// <summary>Keys under which the instrument panels lay out; fixed sizes of the host's panels.</summary>
    public static class Constants
    {
        public static class InstrumentPanels
        {
            public const double DocumentBorderThickness = 1.0;
            public const double DisplayContainerSplitterHeight = 5.0;
        }

        public static class InstrumentPanelsTierTwo
        {
            public const string TierTwoWindowTitleForChannels = "Channels";
            public const string TierTwoWindowTitleForPins = "Pins";
        }
    }

    /// <summary>Channel source names have the form "Device/Channel" (e.g. "Dev1/0"); a resource name lists devices separated by commas.</summary>
    public static class ChannelSourceExtensions
    {
        public static string GetDeviceNameFromChannelSource(this string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                return string.Empty;
            }

            var index = source.LastIndexOf('/');
            return index < 0 ? string.Empty : source.Substring(0, index).TrimStart('/');
        }

        public static string GetChannelNameFromChannelSource(this string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                return string.Empty;
            }

            var index = source.LastIndexOf('/');
            return index < 0 ? source : source.Substring(index + 1);
        }

        public static string BuildResourceNameFromDevices(this IEnumerable<string> devices)
        {
            return string.Join(",", devices ?? Enumerable.Empty<string>());
        }
    }

    /// <summary>An object that writes its settings to, or reads them from, a configuration container.</summary>
    public interface IConfigurationExchange
    {
        void ExchangeConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export);
    }

    /// <summary>Maps settings to the keys of a configuration (JSON) and exchanges values under those keys.</summary>
    public interface IConfigurationLexicon
    {
        /// <summary>Key of the hardware channel list.</summary>
        string Channels { get; }

        /// <summary>
        /// Exchanges one item under a key: an attribute's current value, or, for an <see cref="IConfigurationExchange"/>,
        /// a nested object. Export writes, import reads (a missing key leaves the item unchanged).
        /// </summary>
        void ExchangeConfiguration(JContainer container, string key, object item, bool export);

        /// <summary>
        /// Exchanges a channel list under a key. On import, channels missing from the instrument are added through the
        /// channel queue manager (software channels, under their saved names; hardware channels are matched by name or position).
        /// </summary>
        void ExchangeConfiguration<TChannel>(JContainer container, string key, IList<TChannel> channels, bool export, IChannelQueueManager channelQueueManager)
            where TChannel : IChannel;
    }

    /// <summary>The host's part of the configuration lexicon: common keys and the exchange of values, objects and channel lists.</summary>
    public abstract class BaseConfigurationLexicon : IConfigurationLexicon
    {
        private static readonly JsonSerializer _serializer = CreateSerializer();

        public abstract string InstrumentCategory { get; }

        public string InstrumentCategoryKey => "Instrument Category";

        public string Channels => "Channels";

        public string ActiveFunction => "Function";

        public string Timing => "Timing";

        public string EventsConfiguration => "Events Configuration";

        public string CursorCollection => "Cursors";

        public string MarkerCollection => "Markers";

        public string ChannelName => "Name";

        public string ChannelAlias => "Alias";

        public string ChannelEnabled => "Enabled";

        public string ChannelPlotColor => "Plot Color";

        public string ChannelPlotVisible => "Plot Visible";

        public string ChannelSource => "Source";

        public string FFTIndex => "FFT Index";

        public string FFTWindow => "FFT Window";

        public string FFTAveragingMode => "FFT Averaging Mode";

        public string FFTNumberOfAverages => "FFT Number Of Averages";

        /// <summary>Returns the function stored in a channel's container (empty when none).</summary>
        public abstract string GetFunction(JContainer container);

        public void ExchangeConfiguration(JContainer container, string key, object item, bool export)
        {
            Verifier.VerifyArgumentIsNotNull(container, nameof(container));
            Verifier.VerifyArgumentIsNotNullOrEmpty(key, nameof(key));
            if (item == null)
            {
                return;
            }

            if (item is IConfigurationExchange exchange)
            {
                ExchangeObject(container, key, exchange, export);
            }
            else if (item is IAttribute attribute)
            {
                ExchangeAttribute(container, key, attribute, export);
            }
            else
            {
                Log.ReportError(0, "The configuration item under '" + key + "' (" + item.GetType().Name + ") cannot be exchanged.");
            }
        }

        public void ExchangeConfiguration<TChannel>(JContainer container, string key, IList<TChannel> channels, bool export, IChannelQueueManager channelQueueManager)
            where TChannel : IChannel
        {
            Verifier.VerifyArgumentIsNotNull(container, nameof(container));
            Verifier.VerifyArgumentIsNotNull(channels, nameof(channels));
            if (export)
            {
                var array = new JArray();
                foreach (var channel in channels)
                {
                    var channelObject = new JObject();
                    if (channel is BaseChannel baseChannel)
                    {
                        channelObject[ActiveFunction] = baseChannel.SpecificationFunction ?? string.Empty;
                        baseChannel.ExchangeConfiguration(this, channelObject, true);
                    }

                    array.Add(channelObject);
                }

                container[key] = array;
                return;
            }

            if (!(container[key] is JArray entries))
            {
                return;
            }

            var existing = channels.Cast<IChannel>().ToList();
            var isHardwareList = existing.Any(channel => channel is IHardwareChannel);
            if (!isHardwareList && channelQueueManager != null)
            {
                // Software channels are rebuilt: the current ones are removed, one channel per saved entry is added.
                if (existing.Any())
                {
                    channelQueueManager.RemoveChannels(existing);
                }

                existing = new List<IChannel>();
                foreach (var entry in entries.OfType<JObject>())
                {
                    var function = GetFunction(entry);
                    var added = channelQueueManager.AddChannel(new ChannelSpecification(function, string.Empty, 0, NationalInstruments.InstrumentFramework.Debug.DevicePresence.InSystem));
                    // The re-created channel takes its saved name: other settings (sources, selections) name it.
                    var savedName = (string)entry[ChannelName];
                    if (added != null && !string.IsNullOrEmpty(savedName))
                    {
                        added.Name.CurrentValue = savedName;
                    }

                    existing.Add(added);
                }
            }

            var position = 0;
            foreach (var entry in entries.OfType<JObject>())
            {
                var savedName = (string)entry[ChannelName];
                var channel = existing.OfType<BaseChannel>().FirstOrDefault(c => isHardwareList && savedName != null && c.Name.CurrentValue == savedName)
                    ?? (position < existing.Count ? existing[position] as BaseChannel : null);
                position++;
                channel?.ExchangeConfiguration(this, entry, false);
            }
        }

        private void ExchangeObject(JContainer container, string key, IConfigurationExchange exchange, bool export)
        {
            if (export)
            {
                var child = new JObject();
                exchange.ExchangeConfiguration(this, child, true);
                container[key] = child;
            }
            else if (container[key] is JContainer child)
            {
                exchange.ExchangeConfiguration(this, child, false);
            }
        }

        private static void ExchangeAttribute(JContainer container, string key, IAttribute attribute, bool export)
        {
            if (export)
            {
                var value = attribute.Value;
                container[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value, _serializer);
                return;
            }

            var token = container[key];
            if (token == null)
            {
                return;
            }

            try
            {
                attribute.Value = token.Type == JTokenType.Null ? null : token.ToObject(attribute.ValueType, _serializer);
            }
            catch (Exception e)
            {
                Log.ReportError(0, e, "The value under '" + key + "' could not be restored");
            }
        }

        private static JsonSerializer CreateSerializer()
        {
            var serializer = new JsonSerializer();
            serializer.Converters.Add(new StringEnumConverter());
            return serializer;
        }
    }
}
