/*
 * Holds the full editable state of an oscilloscope instrument: acquisition, timing, trigger,
 * events, cursors, markers, display settings and a mix of hardware, math and FFT channels. The
 * constructor builds these sub-objects in dependency order from the combined capabilities of the
 * given devices. After that, the base class and callers drive it through channel add, remove and
 * relink callbacks, through mode switches (standalone, monitor, debug control) and through change
 * checks that decide when persistence must be cleared and averaging reset. The same set of
 * sub-objects is walked again to collect synchronized attributes and to exchange configuration
 * with a JSON container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Scope.Resources;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// Adds scope-specific sub-objects and channel creation to the base memento, and acts as one of
    /// the providers of attributes that clear persistence or reset averaging.
    /// </summary>
    internal sealed class InstrumentMemento : BaseInstrumentMemento, IProvideAttributesCausingPersistenceClear, IProvideAttributesCausingAveragingReset
    {
        /// <summary>
        /// Channel names are built from this fixed, unlocalized format, so the first one is
        /// "Channel 0". Only the alias uses the localized format, which keeps stored names the same
        /// across UI languages.
        /// </summary>
        private const string UnlocalizedChannelNameFormat = "Channel {0}";

        private readonly IDeviceManager _deviceManager;
        /// <summary>
        /// Filled on the first call to CollectAttributesCausingPersistenceClear and returned as the
        /// same list instance afterwards.
        /// </summary>
        private readonly IList<IAttribute> _mementoAttributesCausingPersistenceClear = new List<IAttribute>();
        /// <summary>
        /// Filled on the first call to CollectAttributesCausingAveragingReset; later calls return
        /// the same list instead of rebuilding it.
        /// </summary>
        private readonly IList<IAttribute> _mementoAttributesCausingAveragingReset = new List<IAttribute>();
        /// <summary>
        /// Holds DesiredInterpolationMode followed by Timing's own update-causing attributes. It is
        /// computed once in the constructor, so it reflects the Timing object as it was then.
        /// </summary>
        private readonly IEnumerable<IAttribute> _attributesCausingWaveformAndMeasurementsUpdate;
        /// <summary>
        /// Accepts every device discovery event and lets GetUpdateBehaviorForDeviceDiscoveryEvent
        /// pick how each one is synchronized.
        /// </summary>
        private readonly DeviceDiscoveryNotificationFilter _notificationFilter;
        /// <summary>
        /// Combined capabilities of all devices passed to the constructor. It supplies sources,
        /// timing, trigger, vertical ranges and event terminals to the rest of the class.
        /// </summary>
        private readonly CompositeDeviceCapabilities _compositeDeviceCapabilities;
        /// <summary>
        /// Created lazily because its factory needs Timing and casts InstrumentServices to
        /// Instrument. The first read of MeasurementSettings runs that factory.
        /// </summary>
        private readonly Lazy<MeasurementSettings> _measurementSettings;
        /// <summary>
        /// True until the one-time setup for active monitoring has run in
        /// UpdateInstrumentMementoForMonitorMode. Standalone mode, control mode and waiting for
        /// sessions all set it back to true so the next active monitor update repeats the setup.
        /// </summary>
        private bool _previousStateWasNotActiveMonitor = true;
        /// <summary>
        /// Last probe compensation state recorded by UpdateProbeCompensationAttribute.
        /// ConfigureProbeCompensation compares against it so the driver is only told to start or
        /// stop when the value actually changes.
        /// </summary>
        private bool _previousEnableProbeCompensation;

        /// <summary>
        /// Allowed values for the read-only coerced mode. Auto is absent, so the coerced value can
        /// only be None or On, while the desired mode may also be Auto.
        /// </summary>
        public static readonly IDictionary<InterpolationMode, string> CoercedInterpolationModeSupportedEnumValuePairs = new Dictionary<InterpolationMode, string>
        {
            { InterpolationMode.None, Strings.None },
            { InterpolationMode.On, Strings.InterpolationMethod }
        };

        /// <summary>
        /// Allowed values for the user-settable interpolation mode, including Auto, which is also
        /// its initial value and the value ResetInterpolationMode restores.
        /// </summary>
        private static readonly IDictionary<InterpolationMode, string> _desiredInterpolationModeSupportedEnumValuePairs = new Dictionary<InterpolationMode, string>
        {
            { InterpolationMode.None, Strings.None },
            { InterpolationMode.Auto, Strings.Auto },
            { InterpolationMode.On, Strings.InterpolationEnabled }
        };

        /// <summary>
        /// Represents the memento for a Scope Instrument.
        /// </summary>
        /// <param name="deviceManager">Pass the global device manager.</param>
        /// <param name="devices">The devices to construct the memento from.</param>
        /// <param name="channelQueueManager">The channel queue manager.</param>
        /// <param name="driverAttributeFactory">The driver attribute factory.</param>
        /// <param name="nameValidator">The name validator.</param>
        /// <param name="instrumentServices">The instrument services.</param>
        /// <param name="overrideFeatureSet">The override Feature Set to determine the override of feature properties exposed to the user.</param>
        public InstrumentMemento(IDeviceManager deviceManager, 
            IEnumerable<IDeviceInformation> devices, 
            IChannelQueueManager channelQueueManager, 
            IDriverAttributeFactory driverAttributeFactory, 
            INameValidator nameValidator, 
            IQueryService instrumentServices, 
            IScopeOverrideFeatureSet overrideFeatureSet) 
            : base(Strings.Oscilloscope, 
                  InstrumentFramework.Converters.MonitorMode.Off, 
                  channelQueueManager, 
                  new EmptyDisplaySettings(), 
                  new Debug.DebugConfiguration(), 
                  driverAttributeFactory, 
                  nameValidator,
                  instrumentServices,
                  deviceManager)
        {
            _deviceManager = deviceManager;
            // Built before anything else because acquisition, trigger, timing, events and channel
            // creation all read from it.
            _compositeDeviceCapabilities = new CompositeDeviceCapabilities(deviceManager, devices);
            // Takes the identifier from the first device only; First throws
            // InvalidOperationException if the devices sequence is empty, so at least one device
            // is required.
            ProductIdentifier = devices.First().ProductIdentifier;
            MathIndex = AttributeFactory.CreateIntegerAttribute(
                AttributeAccessBehavior.AlwaysReadOnly,
                UpdateBehavior.Unsynchronized,
                new HelpSource("Scope.MathIndex"),
                UnitsFactory.CreateMetricUnits(Units.None),
                1,
                Int32.MaxValue,
                1);
            // RIS support comes from the combined timing capabilities, and the override feature
            // set can hide some acquisition modes.
            AcquisitionSettings = new AcquisitionSettings(_compositeDeviceCapabilities.TimingCapabilities.SupportsRisSamplingMode, overrideFeatureSet.AcquisitionModesToFilter);
            // The trigger configuration receives this memento while it is still being constructed,
            // so it must not rely on members assigned later in this constructor. It is marked
            // simulated only when every device is simulated.
            var triggerConfiguration = new NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerConfiguration(this, _compositeDeviceCapabilities, PinMapService, devices.All(x => x.IsSimulated));
            TriggerSettings = new NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerSettings(_compositeDeviceCapabilities.TriggerCapabilities, triggerConfiguration);
            // Timing depends on both acquisition and trigger settings, so it has to be built after
            // them.
            Timing = new Timing(_compositeDeviceCapabilities, AcquisitionSettings, TriggerSettings);
            // Event destination terminals depend on IsChannelExpanded, which reads ActiveDevices
            // as the base class holds them at this point.
            EventsConfiguration = CreateEventsConfiguration(_compositeDeviceCapabilities);
            // The cursors work in volts over the four listed modes. The delegate limits cursor use
            // to channels whose Enabled attribute is currently true.
            Cursors = InstrumentFramework.Cursors.CursorCollectionFactory.CreateTimeDomainCursorCollection(
                new HashSet<InstrumentFramework.Cursors.Mode>
                {
                    InstrumentFramework.Cursors.Mode.Vertical,
                    InstrumentFramework.Cursors.Mode.Horizontal,
                    InstrumentFramework.Cursors.Mode.Time,
                    InstrumentFramework.Cursors.Mode.Value
                },
                Units.Volts,
                channel => channel.Enabled.CurrentValue);
            TimeDisplay = new GraphDisplaySettings();
            FrequencyDisplay = new GraphDisplaySettings();
            // Seeded from the current sample rate and record length. GetMaximumVerticalRangeForFFT
            // sees whatever channels the base already holds; with no FFT channels it falls back to
            // the device's last vertical range.
            FrequencyDomainGraphSettings = new FrequencyDomainGraphSettings(Timing.SampleRate.CurrentValue,
                                                                            Timing.RecordLength.CurrentValue,
                                                                            GetMaximumVerticalRangeForFFT(),
                                                                            Constants.ResistanceForFFTConversions);
            TimeDisplayContainerAttributes = new DisplayContainerAttributes(600d);
            MeasurementsDisplayContainerAttributes = new DisplayContainerAttributes(150d);
            FrequencyDisplayContainerAttributes = new DisplayContainerAttributes(600d);
            MarkersDisplayContainerAttributes = new DisplayContainerAttributes(150d);
            SelectedFFTChannelName = AttributeFactory.CreateStringAttribute(
                AttributeAccessBehavior.AlwaysReadWrite,
                UpdateBehavior.Unsynchronized,
                new HelpSource("Scope.SelectedFFTChannelName"),
                String.Empty);
            // Needs both the frequency graph settings and the selected FFT channel name, so it is
            // created only after both exist.
            MarkerCollection = InstrumentFramework.Markers.MarkerCollectionFactory.CreateMarkerCollection(
                FrequencyDomainGraphSettings, 
                SelectedFFTChannelName);
            DefaultConfiguration = AttributeFactory.CreateBooleanAttribute(
                AttributeAccessBehavior.MonitorModeReadOnly,
                UpdateBehavior.Synchronized,
                new HelpSource("Scope.DefaultConfiguration"),
                initialValue: false);
            AutoSetup = AttributeFactory.CreateBooleanAttribute(
                AttributeAccessBehavior.MonitorModeReadOnly,
                UpdateBehavior.Synchronized,
                new HelpSource("Scope.AutoSetup"),
                initialValue: false);
            FetchCompleted = AttributeFactory.CreateBooleanAttribute(
                AttributeAccessBehavior.AlwaysReadOnly,
                UpdateBehavior.Unsynchronized,
                new HelpSource("Scope.FetchCompleted"),
                initialValue: false);
            // Starts as "Channel 0", the name produced by the same unlocalized format used for
            // channel names.
            SelectedChannelName = AttributeFactory.CreateStringAttribute(
                AttributeAccessBehavior.AlwaysReadWrite,
                UpdateBehavior.Unsynchronized,
                new HelpSource("Scope.SelectedChannelName"),
                String.Format(UnlocalizedChannelNameFormat, 0));
            CoercedInterpolationMode = AttributeFactory.CreateEnumAttribute(
                AttributeAccessBehavior.AlwaysReadOnly,
                UpdateBehavior.Unsynchronized,
                new HelpSource("Scope.CoercedInterpolationMode"),
                CoercedInterpolationModeSupportedEnumValuePairs,
                InterpolationMode.None);
            // Read-only while the session is inactive. AddOrRemoveInactiveSessionAccessModifier
            // also adds or removes an inactive-session modifier on it during mode changes.
            DesiredInterpolationMode = AttributeFactory.CreateEnumAttribute(
                AttributeAccessBehavior.InactiveSessionReadOnly,
                UpdateBehavior.Unsynchronized,
                new HelpSource("Scope.DesiredInterpolationMode"),
                _desiredInterpolationModeSupportedEnumValuePairs,
                InterpolationMode.Auto);
            ResetAllStatisticsFlag = AttributeFactory.CreateBooleanAttribute(
                AttributeAccessBehavior.AlwaysReadWrite,
                UpdateBehavior.Unsynchronized,
                new HelpSource("Scope.ResetAllStatisticsFlag"),
                initialValue: false);
            // Starts from _previousEnableProbeCompensation, which is still false here. The two
            // therefore match, and ConfigureProbeCompensation does nothing until the attribute
            // changes.
            EnableProbeCompensation = AttributeFactory.CreateBooleanAttribute(
                AttributeAccessBehavior.MonitorModeReadOnly,
                UpdateBehavior.Synchronized,
                new HelpSource("Scope.EnableProbeCompensation"),
                initialValue: _previousEnableProbeCompensation,
                enabledString: Strings.ProbeCompensationEnabled,
                disabledString: Strings.ProbeCompensationDisabled);

            // Must run after DesiredInterpolationMode and Timing are assigned, because both go
            // into the collected list.
            _attributesCausingWaveformAndMeasurementsUpdate = CollectAttributesCausingWaveformAndMeasurementsUpdate();
            _notificationFilter = new DeviceDiscoveryNotificationFilter(
                _ => true,
                GetUpdateBehaviorForDeviceDiscoveryEvent);
            // The factory runs on first access, so Timing and InstrumentServices are ready by
            // then. The cast throws InvalidCastException if InstrumentServices is not an
            // Instrument.
            _measurementSettings = new Lazy<MeasurementSettings>(() => new MeasurementSettings(
                                                                     overrideFeatureSet.GatingModeToFilter, 
                                                                     Timing.TriggerTiming.TriggerTime,
                                                                     Timing.RecordLength,
                                                                     Timing.SampleRate,
                                                                     ((Instrument)(object)InstrumentServices).NotificationCollection));

        }

        #region Notification MeasurementSettings
        /// <summary>
        /// Gets the notification measurement settings.
        /// </summary>
        public MeasurementSettings MeasurementSettings
        {
            // Reading this property creates the measurement settings on first use.
            // CollectSynchronizedAttributes, GetAttributesCausingLayoutChange and the exchange
            // code all trigger that.
            get { return _measurementSettings.Value; }
        }
        #endregion Notification MeasurementSettings

        #region Attributes

        /// <summary>
        /// Gets the IIntegerAttribute indicating the math selector index.
        /// </summary>
        public IIntegerAttribute MathIndex { get; }
        /// <summary>
        /// Gets the IBooleanAttribute indicating whether to use the default configuration.
        /// </summary>
        public IBooleanAttribute DefaultConfiguration { get; }
        /// <summary>
        /// Gets the IBooleanAttribute indicating whether auto setup is on.
        /// </summary>
        public IBooleanAttribute AutoSetup { get; }
        /// <summary>
        /// Gets the IBooleanAttribute indicating the fetch completion state.
        /// </summary>
        public IBooleanAttribute FetchCompleted { get; }
        /// <summary>
        /// Gets the IStringAttribute indicating the selected channel name.
        /// </summary>
        public IStringAttribute SelectedChannelName { get; }
        /// <summary>
        /// Gets the IStringAttribute indicating the selected FFT channel name.
        /// </summary>
        public IStringAttribute SelectedFFTChannelName { get; }
        /// <summary>
        /// Gets the IEnumAttribute indicating the interpolation mode.
        /// </summary>
        public IEnumAttribute<InterpolationMode> DesiredInterpolationMode { get; }
        /// <summary>
        /// Gets the IEnumAttribute indicating the Coerced interpolation mode.
        /// </summary>
        public IEnumAttribute<InterpolationMode> CoercedInterpolationMode { get; }
        /// <summary>
        /// Gets the IBooleanAttribute indicating whether to reset all statistics.
        /// </summary>
        public IBooleanAttribute ResetAllStatisticsFlag { get; }
        /// <summary>
        /// Gets the IBooleanAttribute indicating whether the probe compensation should be turned on or off.
        /// </summary>
        public IBooleanAttribute EnableProbeCompensation { get; }
        #endregion Attributes

        #region BaseInstrumentMemento overrides

        /// <inheritdoc />
        public override bool CanAddChannel
        {
            // Hardware channels come from discovered devices, so users cannot add or remove
            // channels through the base channel commands; they can only enable or disable them.
            get { return false; }
        }
        
        /// <inheritdoc />
        public override bool CanRemoveChannel
        {
            get { return false; }
        }

        /// <inheritdoc />
        public override bool CanEnableDisableChannel
        {
            get { return true; }
        }

        /// <inheritdoc />
        public override string ChannelType
        {
            get { return InstrumentFramework.Resources.Strings.Input; }
        }

        /// <inheritdoc />
        public override int PreferredNumberOfChannels
        {
            get
            {
                return int.MaxValue;
            }
        }

        #endregion

        #region HardwareObserver overrides

        /// <inheritdoc />
        protected override string ChannelNameFormat
        {
            // Base class builds channel names with this unlocalized format; index 2 gives "Channel
            // 2".
            get { return UnlocalizedChannelNameFormat; }
        }

        /// <inheritdoc />
        protected override string ChannelAliasFormat
        {
            // Aliases use the localized format, so only the displayed alias changes with the UI
            // language.
            get { return Strings.ChannelNameFormat; }
        }

        /// <inheritdoc />
        protected override IEnumerable<IDeviceDiscoveryObserver> DeviceDiscoveryObservers
        {
            get
            {
                // A new list on every read, with TriggerSettings first and then every hardware
                // channel, so channels added or removed since the last read are included.
                var observers = new List<IDeviceDiscoveryObserver> { TriggerSettings };
                observers.AddRange(HardwareChannels);
                return observers;
            }
        }

        /// <inheritdoc />
        protected override IDeviceDiscoveryNotificationFilter FilterForDeviceEvents
        {
            get { return _notificationFilter; }
        }

        #endregion
        #region Public

        /// <summary>
        /// Gets the product identifier of the active device.
        /// </summary>
        public ulong ProductIdentifier { get; }

        /// <summary>
        /// Gets the acquisition settings.
        /// </summary>
        public AcquisitionSettings AcquisitionSettings { get; }

        /// <summary>
        /// Gets the timing settings.
        /// </summary>
        public Timing Timing { get; }

        /// <summary>
        /// Gets the trigger settings.
        /// </summary>
        public NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerSettings TriggerSettings { get; }

        /// <summary>
        /// Gets the events configuration.
        /// </summary>
        public EventsConfiguration<Event, IDriverOperations> EventsConfiguration { get; }
        
        /// <summary>
        /// Gets the time domain cursors collection object.
        /// </summary>
        public NationalInstruments.InstrumentFramework.Cursors.ITimeDomainCursorCollection Cursors { get; }

        /// <summary>
        /// Gets the time domain graph display settings.
        /// </summary>
        public IGraphDisplaySettings TimeDisplay { get; }

        /// <summary>
        /// Gets the frequency domain graph display settings.
        /// </summary>
        public IGraphDisplaySettings FrequencyDisplay { get; }

        /// <summary>
        /// Gets the time domain display container attributes.
        /// </summary>
        public DisplayContainerAttributes TimeDisplayContainerAttributes { get; }

        /// <summary>
        /// Gets the measurements display container attributes.
        /// </summary>
        public DisplayContainerAttributes MeasurementsDisplayContainerAttributes { get; }

        /// <summary>
        /// Gets the frequency domain display container attributes.
        /// </summary>
        public DisplayContainerAttributes FrequencyDisplayContainerAttributes { get; }

        /// <summary>
        /// Gets the markers display container attributes.
        /// </summary>
        public DisplayContainerAttributes MarkersDisplayContainerAttributes { get; }

        /// <summary>
        /// Gets the frequency domain graph display settings.
        /// </summary>
        public IFrequencyDomainGraphSettings FrequencyDomainGraphSettings { get; }

        /// <summary>
        /// Gets the markers collection object.
        /// </summary>
        public NationalInstruments.InstrumentFramework.Markers.IMarkerCollection MarkerCollection { get; }

        #region Instrument memento queries

        /// <summary>
        /// Gets a value indicating whether the instrument is waiting for other sessions.
        /// </summary>
        public bool IsWaitingForSessions
        {
            // Both queries combine the monitor mode value with the current debug status through
            // extension methods on the monitor mode value.
            get { return MonitorMode.CurrentValue.IsWaitingForSessions(DebugStatus.CurrentValue); }
        }

        /// <summary>
        /// Gets a value indicating whether the instrument is in monitor mode.
        /// </summary>
        public bool IsMonitorMode
        {
            get { return MonitorMode.CurrentValue.IsMonitorMode(DebugStatus.CurrentValue); }
        }

        /// <summary>
        /// Gets a value indicating whether the channels are expanded.
        /// </summary>
        public bool IsChannelExpanded
        {
            // More than one active device means channels span several devices. That turns on
            // device-prefixed event terminals and is passed to AcquisitionSettings when channels
            // change.
            get { return ActiveDevices.Count() > 1; }
        }

        /// <summary>
        /// Sets the Z-index of the channels.
        /// </summary>
        /// <param name="channels">The channels.</param>
        public static void ResetChannelZIndices(IEnumerable<IZIndexProvider> channels)
        {
            // Gives the first channel the highest index and the last one zero. With three channels
            // the order A, B, C gets 2, 1, 0. An empty sequence changes nothing.
            int channelZIndex = channels.Count();
            foreach (IZIndexProvider channel in channels)
            {
                channelZIndex--;
                channel.ZIndex.CurrentValue = channelZIndex;
            }
        }

        /// <summary>
        /// Gets the scope Channels.
        /// </summary>
        /// <returns>Collection of Channel objects.</returns>
        public IEnumerable<Channel> GetHardwareChannels()
        {
            // Cast throws if HardwareChannels holds anything that is not a Channel; the other
            // getters use OfType and silently skip mismatches.
            return HardwareChannels.Cast<Channel>();
        }

        /// <summary>
        /// Gets the software Channels.
        /// </summary>
        /// <returns>Collection of SoftwareChannel objects.</returns>
        public IEnumerable<SoftwareChannel> GetSoftwareChannels()
        {
            return Channels.OfType<SoftwareChannel>();
        }

        /// <summary>
        /// Gets the time domain channels.
        /// </summary>
        /// <returns>Collection of ITimeDomainChannel objects.</returns>
        public IEnumerable<ITimeDomainChannel> GetTimeDomainChannels()
        {
            // Includes every channel implementing ITimeDomainChannel, which may cover hardware and
            // math channels alike, while GetFFTChannels picks only FFTChannel instances.
            return Channels.OfType<ITimeDomainChannel>();
        }

        /// <summary>
        /// Gets the FFT channels.
        /// </summary>
        /// <returns>Collection of FFTChannel objects.</returns>
        public IEnumerable<FFTChannel> GetFFTChannels()
        {
            return Channels.OfType<FFTChannel>();
        }

        /// <summary>
        /// Gets the math channels.
        /// </summary>
        /// <returns>Collection of MathChannel objects.</returns>
        public IEnumerable<MathChannel> GetMathChannels()
        {
            return Channels.OfType<MathChannel>();
        }

        /// <summary>
        /// Collects attributes on this memento and its sub-objects that cause a layout change in the channel waveform graph controls in Scope UI.
        /// </summary>
        /// <returns>A collection of attributes that cause a layout change in the waveform graphs.</returns>
        public IEnumerable<IAttribute> GetAttributesCausingLayoutChange()
        {
            // Collects layout-changing attributes from measurement, trigger and timing settings,
            // then adds each FFT channel's own attributes. The channel set is read at call time,
            // so callers should collect again after channels change.
            var layoutCausingAttributes = new List<IAttribute>();
            layoutCausingAttributes.AddRange(MeasurementSettings.GetAttributesCausingLayoutChange());
            layoutCausingAttributes.AddRange(TriggerSettings.AttributesCausingLayoutChange);
            layoutCausingAttributes.AddRange(Timing.GetAttributesCausingLayoutChange());
            foreach(FFTChannel fftChannel in GetFFTChannels())
            {
                // The cast to BaseChannel reaches the base-class method that gathers each
                // channel's layout attributes.
                layoutCausingAttributes.AddRange(((BaseChannel)fftChannel).GetAttributesCausingLayoutChange());
            }
            return layoutCausingAttributes;
        }

        /// <summary>
        /// Gets the available sources.
        /// </summary>
        /// <returns>A collection of available sources.</returns>
        public IEnumerable<string> GetAvailableSources()
        {
            // Starts from every source the devices offer and removes those used by enabled
            // channels. With sources {A, B, C}, where A is used by an enabled channel and B by a
            // disabled one, the result is {B, C}.
            var availableSources = _compositeDeviceCapabilities.Sources.ToHashSet();
            // Disabled channels do not hold on to their source, so their sources stay available.
            this.Channels.Where(channel => channel.Enabled.CurrentValue)
                .Select(channel => channel.Source.CurrentValue)
                .ForEach(source => availableSources.Remove(source));
            return availableSources;
        }
        #endregion

        #region BaseMemento overrides
        /// <inheritdoc />
        public override void OnChannelsAdded(IEnumerable<IChannel> addedChannelList, DeviceListInformation deviceListInformation)
        {
            // Device presence and numbering are refreshed before z-index and the dependent
            // collections are updated, so those see current channel data.
            UpdateDevicePresenceForChannels(deviceListInformation);
            UpdateChannelNumbers();

            IEnumerable<ITimeDomainChannel> timeDomainChannels = GetTimeDomainChannels();
            // Added channels go through OrderChannelZIndices and get the lowest z-indices, while
            // existing channels are shifted up by the number added. Except uses default equality
            // to split existing from added.
            IEnumerable<ITimeDomainChannel> addedtimeDomainChannels = addedChannelList.OfType<ITimeDomainChannel>();
            // Order channels so that added channels are first
            OrderChannelZIndices(timeDomainChannels.Except(addedtimeDomainChannels), addedtimeDomainChannels);

            IEnumerable<FFTChannel> fftChannels = GetFFTChannels();
            // FFT channels keep their own z-order, separate from the time-domain channels, so the
            // two graphs stack independently.
            IEnumerable<IFFTChannel> addedFFTChannels = addedChannelList.OfType<IFFTChannel>();
            // Order channels so that added channels are first
            OrderChannelZIndices(fftChannels.Except(addedFFTChannels), addedFFTChannels);
            
            // Each dependent collection is told about the new channels so trigger sources,
            // cursors, markers and manual timing stay in step with the channel list.
            TriggerSettings.AddTriggerChannelSources(addedChannelList);
            Cursors.OnChannelsAdded(addedChannelList);
            MarkerCollection.OnChannelsAdded(addedChannelList);
            Timing.ManualTimingSettings.OnChannelsAdded(addedChannelList);
            // Acquisition modes are re-evaluated after every add or remove because the channel
            // count can change IsChannelExpanded.
            AcquisitionSettings.OnChannelsAddedOrRemoved(IsChannelExpanded, _compositeDeviceCapabilities.TimingCapabilities.SupportsRisSamplingMode);
            // Terminal names depend on whether channels span several devices, so they are rebuilt
            // after every change to the channel list.
            EventsConfiguration.UpdateSupportedDestinationTerminals(GetEventDestinationTerminals(_compositeDeviceCapabilities));
        }
        /// <inheritdoc />
        public override void OnChannelsRemoved(IEnumerable<IChannel> removedChannelList, DeviceListInformation deviceListInformation)
        {
            // Same sequence as OnChannelsAdded, except that z-indices are compacted rather than
            // shifted to make room.
            UpdateDevicePresenceForChannels(deviceListInformation);
            UpdateChannelNumbers();

            // Removing channels leaves gaps in the z-order. UpdateChannelZIndices renumbers the
            // survivors to 0, 1, 2 and so on, keeping their relative order.
            UpdateChannelZIndices(GetTimeDomainChannels());
            UpdateChannelZIndices(GetFFTChannels());
            
            TriggerSettings.RemoveTriggerChannelSources(removedChannelList);
            Cursors.OnChannelsRemoved(removedChannelList);
            MarkerCollection.OnChannelsRemoved(removedChannelList);
            Timing.ManualTimingSettings.OnChannelsRemoved(removedChannelList);
            AcquisitionSettings.OnChannelsAddedOrRemoved(IsChannelExpanded, _compositeDeviceCapabilities.TimingCapabilities.SupportsRisSamplingMode);
            EventsConfiguration.UpdateSupportedDestinationTerminals(GetEventDestinationTerminals(_compositeDeviceCapabilities));
        }

        /// <inheritdoc />
        public override void OnChannelsRelinked(IEnumerable<IChannel> channelList, DeviceListInformation deviceListInformation, string oldDeviceName, string newDeviceName)
        {
            // Only the trigger settings react to a relink, getting the old and new device names so
            // trigger sources that refer to the renamed device can follow it.
            TriggerSettings.OnChannelsRelinked(channelList, deviceListInformation, oldDeviceName, newDeviceName);
        }

        #endregion

        /// <summary>
        /// Determines whether the time domain averaging should be reset.
        /// It is the responsibility of the caller to reset the averaging if this returns true.
        /// </summary>
        /// <param name="changedDriverAttributes">Changed attributes.</param>
        /// <returns><value>True</value> if the time domain averaging should be reset, otherwise <value>False</value>.</returns>
        public bool ShouldResetAveraging(IEnumerable<IAttribute> changedDriverAttributes)
        {
            Verifier.VerifyArgumentIsNotNull(changedDriverAttributes, nameof(changedDriverAttributes));
            // Outside averaging acquisition there is nothing to reset, so the attribute check is
            // skipped and the result is false.
            if (AcquisitionSettings.AcquisitionMode.CurrentValue != AcquisitionMode.Averaging)
            {
                return false;
            }
            return ShouldResetTimeDomainAveragingForChangedAttributes(changedDriverAttributes);
        }

        /// <summary>
        /// Determines whether the persistence in the time view should be cleared.
        /// It is the responsibility of the caller to clear the persistence if this returns true.
        /// </summary>
        /// <param name="changedDriverAttributes">Changed attributes.</param>
        /// <returns><value>True</value> if the time domain persistence should be cleared, otherwise <value>False</value>.</returns>
        public bool ShouldClearTimeDomainPersistence(IEnumerable<IAttribute> changedDriverAttributes)
        {
            Verifier.VerifyArgumentIsNotNull(changedDriverAttributes, nameof(changedDriverAttributes));
            // With persistence off there is nothing persisted to clear, so the result is false
            // whatever changed.
            if (TimeDisplay.DisplayPersistenceMode.CurrentValue == PersistenceMode.None)
            {
                return false;
            }
            return ShouldClearTimeDomainPersistenceForChangedAttributes(changedDriverAttributes);
        }

        /// <summary>
        /// Determines whether the persistence in the FFT view should be cleared.
        /// It is the responsibility of the caller to clear the persistence if this returns true.
        /// </summary>
        /// <param name="changedDriverAttributes">Changed attributes.</param>
        /// <returns><value>True</value> if the FFT persistence should be cleared, otherwise <value>False</value>.</returns>
        public bool ShouldClearFFTPersistence(IEnumerable<IAttribute> changedDriverAttributes)
        {
            Verifier.VerifyArgumentIsNotNull(changedDriverAttributes, nameof(changedDriverAttributes));
            // Same rule for the frequency view: no persistence mode means nothing to clear.
            if (FrequencyDisplay.DisplayPersistenceMode.CurrentValue == PersistenceMode.None)
            {
                return false;
            }
            return ShouldClearFFTPersistenceForChangedAttributes(changedDriverAttributes);
        }

        /// <summary>
        /// Resets FFT channels averaging if required, and reports whether a reset was done.
        /// </summary>
        /// <param name="changedDriverAttributes">Changed attributes.</param>
        /// <returns>Returns <p>true</p> if a reset was done; otherwise it returns <p>false</p>.</returns>
        public bool TryResetFFTChannelsAveraging(IEnumerable<IAttribute> changedDriverAttributes)
        {
            // Checked once for the whole instrument; each channel with averaging enabled is reset
            // if this is true or if its own ShouldResetAveraging reports a change.
            bool shouldResetAllFFTChannelsAveraging = ShouldClearFFTAveragingForChangedAttributes(changedDriverAttributes);
            bool isResetDone = false;

            foreach (var fftChannel in GetFFTChannels())
            {
                // Channels without averaging are never reset and never count toward the returned
                // flag.
                if (fftChannel.AveragingIsEnabled)
                {
                    if (shouldResetAllFFTChannelsAveraging || fftChannel.ShouldResetAveraging(changedDriverAttributes))
                    {
                        // This overload passes the record length, while ResetFFTChannelsAveraging
                        // calls the parameterless one.
                        fftChannel.ResetChannelAveraging(Timing.RecordLength);
                        isResetDone = true;
                    }
                }
            }
            return isResetDone;
        }

        /// <summary>
        /// Resets FFT (if available) channels averaging. 
        /// </summary>
        public void ResetFFTChannelsAveraging()
        {
            // Unconditional reset of every FFT channel with averaging enabled, used by the mode
            // switches when old averages no longer apply.
            foreach (var fftChannel in GetFFTChannels())
            {
                if (fftChannel.AveragingIsEnabled)
                {
                    fftChannel.ResetChannelAveraging();
                }
            }
        }

        #region IProvideAttributesCausingPersistenceClear implementation
        /// <summary>
        /// Collects all the attributes that should cause a clear of the persisted waveforms.
        /// </summary>
        /// <returns>Collection of <p>IAttribute</p> objects that should cause a clear of the persisted waveforms.</returns>
        public IEnumerable<IAttribute> CollectAttributesCausingPersistenceClear()
        {
            // The list is filled once with four non-null attributes; afterwards Any is true and
            // later calls return the same list without adding duplicates.
            if (!_mementoAttributesCausingPersistenceClear.Any())
            {
                _mementoAttributesCausingPersistenceClear.AddRange(new List<IAttribute>
                {
                    DebugStatus,
                    MonitorMode,
                    CoercedInterpolationMode,
                    DesiredInterpolationMode
                });
            }

            return _mementoAttributesCausingPersistenceClear;
        }
        #endregion

        #region IProvideAttributesCausingAveragingReset implementation
        /// <summary>
        /// Collects all the attributes that should cause a reset to the averaged waveforms.
        /// </summary>
        /// <returns>A collection of <p>IAttribute</p> objects that should cause a reset of averaging.</returns>
        public IEnumerable<IAttribute> CollectAttributesCausingAveragingReset()
        {
            // Same one-time fill as the persistence list and with the same four attributes, but
            // kept as a separate list.
            if (!_mementoAttributesCausingAveragingReset.Any())
            {
                _mementoAttributesCausingAveragingReset.AddRange(new List<IAttribute>
                {
                    DebugStatus,
                    MonitorMode,
                    CoercedInterpolationMode,
                    DesiredInterpolationMode
                });
            }
            return _mementoAttributesCausingAveragingReset;
        }
        #endregion

        /// <summary>
        /// Updates the instrument memento for the standalone mode.
        /// </summary>
        public void UpdateInstrumentMementoForStandaloneMode()
        {
            // Passing true keeps each channel's enabled state while its waveform and measurements
            // are cleared.
            ClearChannels(true);
            // False removes the inactive-session modifier from every collected attribute, so
            // standalone use is not restricted by it.
            AddOrRemoveInactiveSessionAccessModifier(CollectAttributesWithInactiveSessionAccessModifier(), false);
            // Only control mode sets this to true; standalone and monitor updates both clear it.
            Timing.ForceConstantSampleRateAndRecordLength = false;
            Timing.ManualTimingSettings.ConfigureManualOverrideForDebugStateChange(Debug.InstrumentDebugState.Standalone);
            ResetInterpolationMode();
            ResetFFTChannelsAveraging();
            // Ensures the next monitor-mode update runs the full active monitoring setup again.
            _previousStateWasNotActiveMonitor = true;
        }

        /// <summary>
        /// Updates the instrument memento for the monitoring mode.
        /// </summary>
        /// <param name="driverOperations">The driver operations.</param>
        public void UpdateInstrumentMementoForMonitorMode(IDriverOperations driverOperations)
        {
            // Timing is switched to monitor settings and the run mode set to running on every
            // call, whatever the session state.
            Timing.UpdateSettingsForMonitorMode();
            UpdateRunMode(Triggers.Internal.RunMode.Running);
            bool isWaitingForSessions = IsWaitingForSessions;
            // Computed once so the branch below and the access-modifier call use the same value
            // even if the state changes in between.
            if (isWaitingForSessions)
            {
                ClearChannels(true);
                _previousStateWasNotActiveMonitor = true;
            }
            else if (_previousStateWasNotActiveMonitor)
            {
                // The first active monitor update after any other state clears old data and reads
                // timing and vertical scale from the driver. The flag set at the end stops this
                // from repeating on later calls.
                ClearChannels(true);
                Timing.UpdateSettingsForActiveMonitorMode(driverOperations);
                // Trigger position is set for the next fetch only after timing has been read from
                // the driver.
                Timing.TriggerTiming.SetTriggerPositionForNextFetch();
                foreach (Channel channel in GetHardwareChannels())
                {
                    channel.UpdateVoltsPerDivisionForMonitorMode(driverOperations);
                }
                ResetInterpolationMode();
                _previousStateWasNotActiveMonitor = false;
            }
            // Monitor mode never forces constant sample rate and record length, even when coming
            // from control mode.
            Timing.ForceConstantSampleRateAndRecordLength = false;
            // The inactive-session modifier is present only while waiting for sessions and is
            // removed once monitoring is active.
            AddOrRemoveInactiveSessionAccessModifier(CollectAttributesWithInactiveSessionAccessModifier(), isWaitingForSessions);
            ResetChannelsStatistics();
            ResetFFTChannelsAveraging();
            // Clear persistence for both time and FFT
            TimeDisplay.ToggleClearPersistenceFlag();
            // Persistence in both views is cleared and then switched off, so stale persisted
            // traces do not remain during monitoring.
            TimeDisplay.DisplayPersistenceMode.CurrentValue = PersistenceMode.None;
            FrequencyDisplay.ToggleClearPersistenceFlag();
            FrequencyDisplay.DisplayPersistenceMode.CurrentValue = PersistenceMode.None;
        }

        /// <summary>
        /// Updates settings to zoom to fit waveforms into the graph.
        /// </summary>
        public void ZoomSettingsToFitRecord()
        {
            // Timing is updated before each hardware channel's vertical scale. Math and FFT
            // channels are not touched.
            Timing.UpdateSettingsForZoomToFit();
            foreach (Channel channel in GetHardwareChannels())
            {
                channel.UpdateVoltsPerDivisionForZoomToFit();
            }
        }

        /// <summary>
        /// Updates the instrument memento for the control mode.
        /// </summary>
        /// <param name="driverOperations">The driver operations.</param>
        public void UpdateInstrumentMementoForControlMode(IDriverOperations driverOperations)
        {
            AddOrRemoveInactiveSessionAccessModifier(CollectAttributesWithInactiveSessionAccessModifier(), false);
            // Control mode is the only state that sets this to true. Standalone and monitor
            // updates set it back to false.
            Timing.ForceConstantSampleRateAndRecordLength = true;
            Timing.ManualTimingSettings.ConfigureManualOverrideForDebugStateChange(Debug.InstrumentDebugState.DebugControl);
            // Driver fetch defaults are configured before FFT averaging is reset and the monitor
            // flag is rearmed.
            driverOperations.ConfigureDefaultFetchSettings();
            ResetFFTChannelsAveraging();
            _previousStateWasNotActiveMonitor = true;
        }

        /// <summary>
        /// Updates the instrument's <see cref="Triggers.Internal.RunMode"></see>
        /// </summary>
        /// <param name="runMode">New <see cref="Triggers.Internal.RunMode"/></param>
        public void UpdateRunMode(Triggers.Internal.RunMode runMode)
        {
            // In averaging mode a run mode change also sets ResetNumberOfAverages, so the averaged
            // waveform restarts with the new run mode.
            TriggerSettings.RunMode.CurrentValue = runMode;
            if (AcquisitionSettings.AcquisitionMode.CurrentValue == AcquisitionMode.Averaging)
            {
                AcquisitionSettings.ResetNumberOfAverages.CurrentValue = true;
            }
        }

        /// <summary>
        /// Resets statistics for current measurements.
        /// </summary>
        public void ResetChannelsStatistics()
        {
            // Every entry in Channels is cast to IScopeChannel, so all channel types must
            // implement it or the explicit cast throws InvalidCastException.
            foreach(var channel in Channels)
            {
                ((IScopeChannel)channel).ResetChannelStatistics();
            }
        }

        /// <summary>
        /// Resets the interpolation mode.
        /// </summary>
        public void ResetInterpolationMode()
        {
            // Auto is the initial value of this attribute, so this returns interpolation to its
            // startup state.
            DesiredInterpolationMode.CurrentValue = InterpolationMode.Auto;
        }

        /// <summary>
        /// Gets the update behavior for device discovery events.
        /// </summary>
        /// <param name="devicesInvolvedInDiscoveryEvent">List of devices involved in the discovery event.</param>
        /// <returns>Update behavior.</returns>
        public UpdateBehavior GetUpdateBehaviorForDeviceDiscoveryEvent(IEnumerable<DeviceIdentifier> devicesInvolvedInDiscoveryEvent)
        {
            // The device list is not inspected. Active monitoring or an offline debug status gives
            // SynchronizedWithKeepLatest; every other state gives SynchronizedWithIo.
            if (MonitorMode.CurrentValue == InstrumentFramework.Converters.MonitorMode.Active || DebugStatus.CurrentValue == InstrumentFramework.Converters.DebugStatus.Offline)
                return UpdateBehavior.SynchronizedWithKeepLatest;
            return UpdateBehavior.SynchronizedWithIo;
        }

        /// <summary>
        /// Gets the maximum vertical range required to display an FFT channel
        /// </summary>
        /// <returns>The maximum of the calculated ranges for each FFT channel.</returns>
        public double GetMaximumVerticalRangeForFFT()
        {
            IEnumerable<FFTChannel> fftChannels = GetFFTChannels();
            // With FFT channels, the largest source range among them is returned, already in RMS.
            // With none, the device default range is converted instead.
            if (fftChannels.Any())
            {
                // Starting at zero means the result is never negative; channels reporting zero or
                // less leave it at 0.0.
                double maximumFFTValueInRms = 0.0;
                foreach (var channel in fftChannels)
                {
                    double maximumValueInRms = channel.HardwareSourceRangeInRms;
                    if (maximumValueInRms > maximumFFTValueInRms)
                    {
                        maximumFFTValueInRms = maximumValueInRms;
                    }
                }
                return maximumFFTValueInRms;        // Hardware range is already converted to Rms value
            }
            else
            {
                // Takes the last entry of the default vertical ranges; Last throws if that
                // sequence is empty.
                IVerticalRange deviceRange = _compositeDeviceCapabilities.DefaultVerticalCapabilities.Ranges.Last();
                // The span is treated as peak to peak, halved to a peak and divided by the square
                // root of two to give RMS. A range from -5 to 5 gives 10 / 2.828, about 3.54.
                return (deviceRange.MaximumValue - deviceRange.MinimumValue) / (2.0 * Math.Sqrt(2.0));
            }
        }

        /// <summary>
        /// Gets a value indicating whether main graph waveform update is required.
        /// </summary>
        /// <param name="changedDriverAttributes">List of changed driver attributes.</param>
        /// <returns>Returns <p>true</p> if main graph waveform update is required; otherwise it returns <p>false</p>.</returns>
        public bool IsMainGraphWaveformUpdateRequired(IEnumerable<IAttribute> changedDriverAttributes)
        {
            // True when any changed attribute also appears in Timing's list of attributes that
            // require a main graph waveform update; an empty change list gives false.
            return changedDriverAttributes.Intersect(Timing.GetAttributesRequiringMainGraphWaveformUpdate()).Any();
        }

        /// <summary>
        /// Gets the measurement timing range.
        /// </summary>
        /// <returns>The measurement timing range.</returns>
        public IRange GetMeasurementTimeRange()
        {
            // Custom gating uses the two cursor-like positions relative to the trigger; every
            // other gating mode falls back to the main graph time range.
            if (MeasurementSettings.Gating.CurrentValue == Scope.Gating.Custom)
            {
                return GetCustomGatingTimeRange();
            }
            else
            {
                return Timing.MainGraphTimeRange;
            }
        }

        /// <summary>
        /// Configures the probe compensation.
        /// </summary>
        /// <param name="driverOperations">The driver operations.</param>
        internal void ConfigureProbeCompensation(IDriverOperations driverOperations)
        {
            // Auto setup and default configuration always stop the signal, even if compensation is
            // enabled or unchanged.
            if (AutoSetup.CurrentValue || DefaultConfiguration.CurrentValue)
            {
                driverOperations.StopProbeCompensationSignal();
                return;
            }
            // No driver call when the value matches the last recorded state. That state is updated
            // only by UpdateProbeCompensationAttribute, not here.
            if (EnableProbeCompensation.CurrentValue == _previousEnableProbeCompensation)
            {
                return;
            }
            // From this point the value differs from the recorded state; a false value stops the
            // signal.
            if (!EnableProbeCompensation.CurrentValue)
            {
                driverOperations.StopProbeCompensationSignal();
                return;
            }
            // If starting fails, the attribute is set back to false so it does not show
            // compensation as on, and the original exception is rethrown to the caller.
            try
            {
                driverOperations.StartProbeCompensationSignal();
            }
            catch
            {
                EnableProbeCompensation.CurrentValue = false;
                throw;
            }
        }

        /// <summary>
        /// Updates the probe compensation attribute.
        /// </summary>
        /// <param name="driverOperations">The driver operations.</param>
        /// <param name="attributeSetter">The attribute to set.</param>
        internal void UpdateProbeCompensationAttribute(IDriverOperations driverOperations, BatchedAttributeSetter attributeSetter)
        {
            // During auto setup or default configuration the attribute is queued to be set to
            // false, which matches the stop that ConfigureProbeCompensation issues in that case.
            if (AutoSetup.CurrentValue || DefaultConfiguration.CurrentValue)
            {
                attributeSetter.AddSetter(false, EnableProbeCompensation, isItemDevicePresence: true);
            }

            // The action reads EnableProbeCompensation when it runs, not when it is queued, and
            // stores it as the state that later calls compare against.
            attributeSetter.AddAction(() =>
            {
                _previousEnableProbeCompensation = EnableProbeCompensation.CurrentValue;
            },
            isItemDevicePresence: true);
        }
        #endregion
        #region BaseMemento Implementation

        ///<inheritdoc />
        protected override void ExchangeMementoConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
            // The cast throws InvalidCastException if the lexicon is not a ConfigurationLexicon;
            // the scope-specific keys come from it.
            ConfigurationLexicon specificLexicon = (ConfigurationLexicon)lexicon;
            // The same calls serve export and import, with the export flag choosing the direction.
            // Channel lists are copied with ToList before being passed.
            lexicon.ExchangeConfiguration(container,
                                             lexicon.Channels,
                                             GetHardwareChannels().ToList(),
                                             export,
                                             ChannelQueueManager);
            lexicon.ExchangeConfiguration(container,
                                             specificLexicon.MathChannels,
                                             GetMathChannels().ToList(),
                                             export,
                                             ChannelQueueManager);
            lexicon.ExchangeConfiguration(container,
                                             specificLexicon.FFTChannels,
                                             GetFFTChannels().ToList(),
                                             export,
                                             ChannelQueueManager);
            // Only the desired interpolation mode is exchanged; the coerced mode is read-only and
            // not part of the stored configuration.
            lexicon.ExchangeConfiguration(container, specificLexicon.DesiredInterpolationMode, DesiredInterpolationMode, export);
            lexicon.ExchangeConfiguration(container, specificLexicon.MeasurementSettings, MeasurementSettings, export);
            lexicon.ExchangeConfiguration(container, specificLexicon.AcquisitionSettings, AcquisitionSettings, export);
            lexicon.ExchangeConfiguration(container, specificLexicon.Timing, Timing, export);
            lexicon.ExchangeConfiguration(container, specificLexicon.Trigger, TriggerSettings, export);
            lexicon.ExchangeConfiguration(container, specificLexicon.SelectedChannelName, SelectedChannelName, export);
            lexicon.ExchangeConfiguration(container, specificLexicon.SelectedFFTChannelName, SelectedFFTChannelName, export);
            // Cursor and marker keys come from the base lexicon type, while the other settings use
            // keys from the scope lexicon.
            lexicon.ExchangeConfiguration(container, ((BaseConfigurationLexicon)lexicon).CursorCollection, Cursors, export);
            lexicon.ExchangeConfiguration(container, specificLexicon.TimeDisplay, TimeDisplay, export);
            lexicon.ExchangeConfiguration(container, specificLexicon.FrequencyDisplay, FrequencyDisplay, export);
            lexicon.ExchangeConfiguration(container, specificLexicon.TimeDisplayContainer, TimeDisplayContainerAttributes, export);
            lexicon.ExchangeConfiguration(container, specificLexicon.MeasurementsDisplayContainer, MeasurementsDisplayContainerAttributes, export);
            lexicon.ExchangeConfiguration(container, specificLexicon.FrequencyDisplayContainer, FrequencyDisplayContainerAttributes, export);
            lexicon.ExchangeConfiguration(container, specificLexicon.MarkersDisplayContainer, MarkersDisplayContainerAttributes, export);
            lexicon.ExchangeConfiguration(container, specificLexicon.FrequencyDomainGraphSettings, FrequencyDomainGraphSettings, export);
            lexicon.ExchangeConfiguration(container, specificLexicon.EnableProbeCompensation, EnableProbeCompensation, export);
            lexicon.ExchangeConfiguration(container, ((BaseConfigurationLexicon)lexicon).MarkerCollection, MarkerCollection, export);
            lexicon.ExchangeConfiguration(container, specificLexicon.EventsConfiguration, EventsConfiguration, export);
        }

        /// <inheritdoc />
        protected override IEnumerable<IAttribute> CollectSynchronizedAttributes()
        {
            // Own attributes first, then each sub-object's synchronized attributes. Reading
            // MeasurementSettings here creates the lazy measurement settings if they do not exist
            // yet.
            var synchronizedAttributes = new List<IAttribute>
                {
                    FetchCompleted,
                    SelectedChannelName,
                    SelectedFFTChannelName,
                    DefaultConfiguration,
                    AutoSetup,
                    DesiredInterpolationMode,
                    CoercedInterpolationMode,
                    ResetAllStatisticsFlag,
                    EnableProbeCompensation
                };
            // Each sub-object decides which of its attributes are synchronized; adding a new
            // sub-object requires adding its list here.
            synchronizedAttributes.AddRange(MeasurementSettings.CollectSynchronizedMeasurementSettingsAttributes());
            synchronizedAttributes.AddRange(AcquisitionSettings.CollectSynchronizedAttributes());
            synchronizedAttributes.AddRange(Timing.CollectSynchronizedTimingAttributes());
            synchronizedAttributes.AddRange(TriggerSettings.CollectSynchronizedAttributes());
            synchronizedAttributes.AddRange(Cursors.CollectSynchronizedAttributes());
            synchronizedAttributes.AddRange(TimeDisplay.CollectSynchronizedAttributes());
            synchronizedAttributes.AddRange(FrequencyDisplay.CollectSynchronizedAttributes());
            synchronizedAttributes.AddRange(TimeDisplayContainerAttributes.CollectSynchronizedAttributes());
            synchronizedAttributes.AddRange(MeasurementsDisplayContainerAttributes.CollectSynchronizedAttributes());
            synchronizedAttributes.AddRange(FrequencyDisplayContainerAttributes.CollectSynchronizedAttributes());
            synchronizedAttributes.AddRange(MarkersDisplayContainerAttributes.CollectSynchronizedAttributes());
            synchronizedAttributes.AddRange(MarkerCollection.CollectSynchronizedAttributes());
            synchronizedAttributes.AddRange(FrequencyDomainGraphSettings.CollectSynchronizedAttributes());
            synchronizedAttributes.AddRange(EventsConfiguration.CollectSynchronizedEventDestinationTerminalAttributes());

            return synchronizedAttributes;
        }

        /// <inheritdoc />
        protected override IChannel CreateChannel(string name, string alias, int channelIndex, IChannelCollection channelCollection, IChannelSpecification specification)
        {
            // The function string picks one of three channel kinds: FFT, binary arithmetic math,
            // or a hardware channel for anything else.
            if (specification.Function == "FFT")
            {
                var channelConstructorParameters = new SoftwareChannelConstructorParameters(
                    name,
                    alias,
                    string.Empty,
                    channelIndex,
                    channelCollection,
                    NameValidator,
                    InstrumentServices);
                // A full FFT specification, as used when loading configuration, keeps its own
                // source; a plain specification gets defaults below.
                if (specification is FFTChannelSpecification)
                {
                    // Channel creation via configuration lexicon
                    IEnumerable<FFTChannel> fftChannels = GetFFTChannels();
                    // Index is the last FFT channel's index plus one, taken in Channels order
                    // rather than as a maximum. With FFT indices 1 and 2 the new channel gets 3;
                    // with none it gets 1.
                    long fftQualifierValue = fftChannels.Any() ? fftChannels.Last().FFTIndex.CurrentValue + 1 : 1;
                    return new FFTChannel(
                        channelConstructorParameters,
                        specification.Source,
                        fftQualifierValue,
                        Timing,
                        FrequencyDomainGraphSettings,
                        MeasurementSettings,
                        ChosenSite);
                }
                else
                {
                    // Channel auto creation and add
                    string source = Channels.First().Name.CurrentValue;
                    // Auto-created FFT channels take the first channel's name as source and index
                    // 1. Channels.First throws if no channels exist.
                    return new FFTChannel(
                        channelConstructorParameters,
                        source,
                        1,
                        Timing,
                        FrequencyDomainGraphSettings,
                        MeasurementSettings,
                        ChosenSite);
                }
            }
            else if (specification.Function == BinaryArithmeticMathChannelSpecification.MathFunction)
            {
                var channelConstructorParameters = new SoftwareChannelConstructorParameters(
                  name,
                  alias,
                  string.Empty,
                  channelIndex,
                  channelCollection,
                  NameValidator,
                  InstrumentServices);
                // The specification check with a cast is needed to read the two sources and the
                // operation; a plain specification falls through to the defaults.
                if (specification is BinaryArithmeticMathChannelSpecification)
                {
                    // Channel creation via configuration lexicon
                    var mathChannelSpecification = specification as BinaryArithmeticMathChannelSpecification;
                    IEnumerable<MathChannel> mathChannels = GetMathChannels();
                    // Numbered like FFT channels: one more than the last math channel's index in
                    // Channels order, or 1 when none exist.
                    long mathQualifierValue = mathChannels.Any() ? mathChannels.Last().MathIndex.CurrentValue + 1 : 1;
                    return new MathChannel(
                        channelConstructorParameters,
                        mathChannelSpecification.SourceA,
                        mathChannelSpecification.SourceB,
                        mathQualifierValue,
                        mathChannelSpecification.Operation,
                        MeasurementSettings,
                        Timing.DataDisplay,
                        ChosenSite);
                }
                else
                {
                    // Channel auto creation and add
                    string sourceName = Channels.First().Name.CurrentValue;
                    // Defaults use the first channel for both operands with Add, so a new math
                    // channel shows that channel added to itself until the user changes it.
                    return new MathChannel(
                        channelConstructorParameters,
                        sourceName,
                        sourceName,
                        1,
                        MathOperation.Add,
                        MeasurementSettings,
                        Timing.DataDisplay,
                        ChosenSite);
                }
            }
            else
            {
                // Hardware channels take source, product identifier and device presence from the
                // specification, plus the shared composite capabilities.
                var hardwareChannelConstructorParameters = new HardwareChannelConstructorParameters<IDeviceCapabilities>(
                                                     name,
                                                     alias,
                                                     specification.Source,
                                                     channelIndex,
                                                     channelCollection,
                                                     NameValidator,
                                                     specification.ProductIdentifier,
                                                     specification.DevicePresence,
                                                     _compositeDeviceCapabilities,
                                                     InstrumentServices);
                // Deferred LINQ query: it is not evaluated here, so the new channel sees the
                // sources of Channels as they are whenever it enumerates this sequence.
                var sourcesInUse = Channels.Select(channel => channel.Source.CurrentValue);
                return new Channel(hardwareChannelConstructorParameters, sourcesInUse, MeasurementSettings, Timing.DataDisplay, ChosenSite);
            }
        }

        /// <inheritdoc />
        protected override void UpdateAttributeAccessInternal(bool initialize)
        {
        }
        #endregion

        /// <summary>
        /// Added channels get z-indices from count minus one down to zero, and existing channels
        /// move up by the number added. Adding one channel to existing 0 and 1 gives added 0 and
        /// existing 1 and 2.
        /// </summary>
        private static void OrderChannelZIndices(IEnumerable<IZIndexProvider> existingChannels, IEnumerable<IZIndexProvider> addedChannels)
        {
            // If all added channels still have z-index zero, their enumeration order is kept;
            // otherwise they are ordered by their current z-index, highest first, so loaded
            // ordering survives.
            if (!addedChannels.All(c => c.ZIndex.CurrentValue == 0))
            {
                addedChannels = addedChannels.OrderByDescending(channel => channel.ZIndex.CurrentValue);
            }
            // Count is taken before the loop because the existing channels are shifted by exactly
            // this number afterwards.
            int addedChannelCount = addedChannels.Count();
            int i = addedChannelCount;
            foreach (var channel in addedChannels)
            {
                i--;
                channel.ZIndex.CurrentValue = i;
            }
            foreach (var channel in existingChannels)
            {
                channel.ZIndex.CurrentValue += addedChannelCount;
            }
        }

        /// <summary>
        /// Renumbers the channels to consecutive z-indices from zero while keeping their relative
        /// order. Indices 4, 1 and 7 become 1, 0 and 2.
        /// </summary>
        private static void UpdateChannelZIndices(IEnumerable<IZIndexProvider> channels)
        {
            // SortedSet gives the distinct current indices in ascending order for the renumbering
            // pass.
            SortedSet<int> sortedZIndices = new SortedSet<int>();
            foreach (var channel in channels)
            {
                sortedZIndices.Add((int)channel.ZIndex.CurrentValue);
            }

            int i = 0; 
            foreach (int zIndex in sortedZIndices)
            {
                // Each lookup uses the old index. New values are assigned in ascending order and
                // stay below every old index still to be looked up, so a renumbered channel is
                // never picked again.
                IZIndexProvider channel = channels.First(x => x.ZIndex.CurrentValue == zIndex);
                channel.ZIndex.CurrentValue = i;
                i++;
            }
        }

        /// <summary>
        /// Called from the constructor with the composite capabilities; terminals are later
        /// refreshed through UpdateSupportedDestinationTerminals as channels change.
        /// </summary>
        private EventsConfiguration<Event, IDriverOperations> CreateEventsConfiguration(IDeviceCapabilities capabilities)
        {
            return new EventsConfiguration<Event, IDriverOperations>(capabilities.Events, GetEventDestinationTerminals(capabilities));
        }

        /// <summary>
        /// With a single device the capability terminal list is returned as is. With several, each
        /// terminal is qualified by device name.
        /// </summary>
        private IEnumerable<string> GetEventDestinationTerminals(IDeviceCapabilities capabilities)
        {
            IEnumerable<string> eventDestinationTerminals = capabilities.EventDestinationTerminals;
            // Devices A and B with terminals "None" and "X Y" give "None", "/A/XY" and "/B/XY";
            // "None" appears once, with no device prefix.
            if (IsChannelExpanded)
            {
                List<string> eventDestinationTerminalsForList = new List<string>();
                eventDestinationTerminalsForList.Add("None");
                foreach (string device in ActiveDevices)
                {
                    foreach(string eventTerminal in capabilities.EventDestinationTerminals)
                    {
                        if(eventTerminal != "None")
                        {
                            // Spaces are removed before the device prefix is added, so the
                            // terminal name forms a single path segment.
                            string replacedEventTerminal = eventTerminal.Replace(" ", String.Empty);
                            eventDestinationTerminalsForList.Add("/" + device + "/" + replacedEventTerminal);
                        }
                    }
                }
                eventDestinationTerminals = eventDestinationTerminalsForList;
            }
            return eventDestinationTerminals;
        }

        #region Private methods
        /// <summary>
        /// DesiredInterpolationMode is put first, then Timing's list is appended lazily with
        /// Concat.
        /// </summary>
        private IEnumerable<IAttribute> CollectAttributesCausingWaveformAndMeasurementsUpdate()
        {
            List<IAttribute> attributesCausingWaveformAndMeasurementsUpdate = new List<IAttribute> { DesiredInterpolationMode };
            return attributesCausingWaveformAndMeasurementsUpdate.Concat(Timing.CollectAttributesCausingWaveformAndMeasurementsUpdate());
        }

        /// <summary>
        /// Time-domain persistence providers: this memento, acquisition, timing, trigger and every
        /// time-domain channel. Frequency graph settings are not included.
        /// </summary>
        private IEnumerable<IProvideAttributesCausingPersistenceClear> CollectAttributeProvidersForTimeDomainPersistenceClear()
        {
            List<IProvideAttributesCausingPersistenceClear> providers =
                new List<IProvideAttributesCausingPersistenceClear>
                {
                    this,
                    AcquisitionSettings,
                    Timing,
                    TriggerSettings
                };

            var channels = GetTimeDomainChannels().Cast<IProvideAttributesCausingPersistenceClear>();
            providers.AddRange(channels);
            return providers;
        }

        /// <summary>
        /// Time-domain averaging providers also include the frequency graph settings, but among
        /// channels only the hardware ones, which the cast requires to implement the interface.
        /// </summary>
        private IEnumerable<IProvideAttributesCausingAveragingReset> CollectAttributeProvidersForTimeDomainAveragingReset()
        {
            List<IProvideAttributesCausingAveragingReset> providers =
                new List<IProvideAttributesCausingAveragingReset>
                {
                    this,
                    AcquisitionSettings,
                    Timing,
                    TriggerSettings,
                    FrequencyDomainGraphSettings
                };

            var channels = GetHardwareChannels().Cast<IProvideAttributesCausingAveragingReset>();
            providers.AddRange(channels);
            return providers;
        }

        /// <summary>
        /// Uses the same instrument-level providers as time-domain averaging, plus each FFT channel
        /// cast to the persistence interface.
        /// </summary>
        private IEnumerable<IProvideAttributesCausingPersistenceClear> CollectAttributeProvidersForFFTPersistenceClear()
        {
            List<IProvideAttributesCausingPersistenceClear> providers =
                new List<IProvideAttributesCausingPersistenceClear>
                {
                    this,
                    AcquisitionSettings,
                    Timing,
                    TriggerSettings,
                    FrequencyDomainGraphSettings
                };

            var fftChannels = GetFFTChannels().Cast<IProvideAttributesCausingPersistenceClear>();
            providers.AddRange(fftChannels);
            return providers;
        }

        /// <summary>
        /// Contains no channels; per-channel FFT averaging checks are made in
        /// TryResetFFTChannelsAveraging through each channel's ShouldResetAveraging.
        /// </summary>
        private IEnumerable<IProvideAttributesCausingAveragingReset> CollectAttributeProvidersForFFTAveragingReset()
        {
            List<IProvideAttributesCausingAveragingReset> providers =
                new List<IProvideAttributesCausingAveragingReset>
                {
                    this,
                    AcquisitionSettings,
                    Timing,
                    TriggerSettings,
                    FrequencyDomainGraphSettings
                };

            return providers;
        }

        /// <summary>
        /// Rebuilt on every call from the current channels, so channels added since the last mode
        /// change also get or lose the modifier.
        /// </summary>
        private IEnumerable<IAttribute> CollectAttributesWithInactiveSessionAccessModifier()
        {
            var attributeList = new List<IAttribute>
            {
                DesiredInterpolationMode,
                Timing.DataDisplay,
                Timing.TimePerDiv,
                TriggerSettings.TriggerMode,
                FrequencyDomainGraphSettings.Start,
                FrequencyDomainGraphSettings.Stop,
                FrequencyDomainGraphSettings.CenterFrequency,
                FrequencyDomainGraphSettings.Span
            };
            // Hardware channels add only vertical position and scale. Math channels add operation
            // and sources, and FFT channels add source, window and averaging settings.
            foreach (var channel in GetHardwareChannels())
            {
                attributeList.Add(channel.VerticalPosition);
                attributeList.Add(channel.YUnitsPerDiv);
            }
            foreach (var mathChannel in GetMathChannels())
            {
                attributeList.Add(mathChannel.Operation);
                attributeList.Add(mathChannel.SourceA);
                attributeList.Add(mathChannel.SourceB);
                attributeList.Add(mathChannel.VerticalPosition);
                attributeList.Add(mathChannel.YUnitsPerDiv);
            }
            foreach (var fft in GetFFTChannels())
            {
                attributeList.Add(((BaseChannel)fft).Source);
                attributeList.Add(fft.Window);
                attributeList.Add(fft.AveragingMode);
                attributeList.Add(fft.NumberOfAverages);
                attributeList.Add(fft.ResetNumberOfAveragedWaveforms);
            }

            // All synchronized measurement settings are included, which also creates the lazy
            // measurement settings if needed.
            attributeList.AddRange(MeasurementSettings.CollectSynchronizedMeasurementSettingsAttributes());
            return attributeList;
        }

        /// <summary>
        /// Adds or removes the same InactiveSession modifier on every attribute in the list; a null
        /// list fails the verification before any attribute is touched.
        /// </summary>
        private void AddOrRemoveInactiveSessionAccessModifier(IEnumerable<IAttribute> attributeList, bool addAccessModifier)
        {
            Verifier.VerifyArgumentIsNotNull(attributeList, nameof(attributeList));
            foreach (var attribute in attributeList)
            {
                if (addAccessModifier)
                {
                    attribute.AddAccessModifier(AttributeAccessModifier.InactiveSession);
                }
                else
                {
                    attribute.RemoveAccessModifier(AttributeAccessModifier.InactiveSession);
                }
            }
        }

        /// <summary>
        /// Updates the channel numbers to match the expected range for all of the hardware channels.
        /// </summary>
        private void UpdateChannelNumbers()
        {
            // Update channel number so that all hardware channels appear to be connected
            int channelNumber = 0;
            // Numbers are assigned in HardwareChannels order as strings "0", "1" and so on, and
            // entries that are not Channel are skipped without using a number.
            foreach (Channel channel in HardwareChannels.OfType<Channel>())
            {
                channel.ConfigurationChannelNumber = channelNumber.ToString();
                channelNumber++;
            }
        }
        /// <summary>
        /// Clears channel waveforms and measurements.
        /// </summary>
        /// <param name="keepChannelsEnabled"><p>True</p> to keep the channel enabled; false to otherwise.</param>
        private void ClearChannels(bool keepChannelsEnabled)
        {
            // The AND keeps a channel's enabled state when true is passed and disables it when
            // false is passed. Waveforms and measurements are cleared on hardware, math and FFT
            // channels in either case.
            foreach (Channel channel in GetHardwareChannels())
            {
                ((BaseChannel)channel).Enabled.CurrentValue &= keepChannelsEnabled;
                channel.ClearWaveformAndMeasurements();
            }

            foreach (var mathChannel in GetMathChannels())
            {
                ((BaseChannel)mathChannel).Enabled.CurrentValue &= keepChannelsEnabled;
                mathChannel.ClearWaveformAndMeasurements();
            }

            foreach (var fftChannel in GetFFTChannels())
            {
                ((BaseChannel)fftChannel).Enabled.CurrentValue &= keepChannelsEnabled;
                fftChannel.ClearWaveformAndMeasurements();
            }
        }

        /// <summary>
        /// Both gating positions are turned into absolute times and ordered so the lower bound
        /// comes first. Positions 2e-3 and -1e-3 with trigger time 0.5e-3 give a range from -0.5e-3
        /// to 2.5e-3 seconds.
        /// </summary>
        private IRange GetCustomGatingTimeRange()
        {
            double position1Time = GetCustomGatingPositionTime(MeasurementSettings.CustomGatingPosition1.CurrentValue);
            double position2Time = GetCustomGatingPositionTime(MeasurementSettings.CustomGatingPosition2.CurrentValue);

            double lowerBoundTime = position1Time;
            double higherBoundTime = position2Time;
            // Users may place the second position before the first; swapping keeps the range valid
            // either way.
            if (position1Time > position2Time)
            {
                lowerBoundTime = position2Time;
                higherBoundTime = position1Time;
            }
            return RangeFactory.CreateDoubleRange(lowerBoundTime, higherBoundTime, UnitsFactory.CreateMetricUnits(Units.Second));
        }

        /// <summary>
        /// Gating positions are stored relative to the trigger, so the current trigger time is
        /// added to make them absolute.
        /// </summary>
        private double GetCustomGatingPositionTime(double position)
        {
            return position + Timing.TriggerTiming.TriggerTime.CurrentValue;
        }

        #endregion
    }
}
