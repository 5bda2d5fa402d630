/*
 * Keeps a scope's trigger settings (mode, type, state, run mode, delay and force request) as
 * attributes and moves them between those attributes and the driver. Query reads the driver's
 * trigger type, delay and auto-trigger flag into a batched setter. Configure pushes the current
 * values back to the driver, and Execute advances the displayed trigger state once per acquisition
 * iteration. Work that depends on the trigger type goes to behavior delegates keyed by type, and
 * Unsupported is always a key as a fallback. The last seen type and analog source are cached so
 * that availability is recomputed only when one of them changes, and trigger sources follow
 * channel additions, removals and device renames.
 */
using NationalInstruments.InstrumentFramework.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    using TriggerStateValue = TriggerState;
    using TriggerTypeValue = TriggerType;

    /// <summary>
    ///     Encapsulates the triggers on a scope into a single class for easy access.
    /// </summary>
    internal sealed class Triggers : IConfigurationExchange,
        IQueryTriggerSettings, IProvideAttributesCausingPersistenceClear,
        IProvideAttributesCausingAveragingReset, IDeviceDiscoveryObserver
    {
        private const TriggerMode DefaultTriggerMode = NationalInstruments.InstrumentFramework.Scope.Internal.TriggerMode.Auto;
        private const RunMode DefaultRunMode = NationalInstruments.InstrumentFramework.Scope.Internal.RunMode.Running;
        private const TriggerState DefaultTriggerState = TriggerStateValue.Stopped;
        private const double DefaultDelay = 0;
        /// <summary>
        /// Number of Execute calls without a completed fetch that are counted before the state
        /// shows WaitingForTrigger. After a fetch the counter is 0; the next 25 calls raise it to
        /// 25 and keep the Triggered state, and the 26th call switches to waiting.
        /// </summary>
        private const int IterationsBeforeShowingWaiting = 25;

        /// <summary>
        /// Filled on the first call to CollectAttributesCausingPersistenceClear and returned
        /// unchanged after that.
        /// </summary>
        private readonly IList<IAttribute> attributesCausingPersistenceClear = new List<IAttribute>();
        /// <summary>
        /// Filled on the first call to CollectAttributesCausingAveragingReset and returned
        /// unchanged after that.
        /// </summary>
        private readonly IList<IAttribute> attributesCausingAveragingReset = new List<IAttribute>();
        private int triggeredIterationsCounter;
        /// <summary>
        /// AnalogEdge when the device offers it, otherwise the first key of the ordered type pairs.
        /// Configure applies it when asked for default values.
        /// </summary>
        private TriggerType defaultTriggerType;
        /// <summary>
        /// Type that was current at the last availability update. Configure and UpdateAvailability
        /// compare it with TriggerType to detect a type change, and GetSupportedTriggerTypePairs
        /// uses it to decide whether the Unsupported entry is hidden.
        /// </summary>
        private TriggerType lastTriggerType;
        private IDictionary<TriggerType, TriggerBehaviorDelegate> triggerBehaviorForTriggerType;
        /// <summary>
        /// Stays null until the analog source attribute is available. It is compared with the
        /// current source to detect a source change.
        /// </summary>
        private string lastAnalogSource;
        private IDeviceCapabilities deviceCapabilities;

        /// <summary>
        ///     Initializes a new Triggers object, using a IInstrumentMemento, and IDeviceCapabilities.
        /// </summary>
        /// <param name="memento">A reference to the device.</param>
        /// <param name="deviceCapabilities">
        ///     The browsable and read-only representation of the device capabilities of the
        ///     device type used.
        /// </param>
        public Triggers(IInstrumentMemento memento, IDeviceCapabilities deviceCapabilities)
        {
            // Kept for the RIS check and for rebuilding the trigger type choices after a type
            // change.
            this.deviceCapabilities = deviceCapabilities;

            // The two mode attributes have the same Auto/Normal choices. The always read-only copy
            // is the one shown when the type is Immediate or Software, so the mode cannot be
            // edited there.
            TriggerMode = CreateTriggerModeAttribute(AttributeAccessBehavior.MonitorModeReadOnly, "Scope.Triggers.TriggerMode");
            TriggerModeReadOnlyAttribute = CreateTriggerModeAttribute(AttributeAccessBehavior.AlwaysReadOnly, "Scope.Triggers.TriggerModeReadOnlyAttribute");

            TriggerDelay = CreateTriggerDelayAttribute();
            // Also sets defaultTriggerType as a side effect.
            TriggerType = CreateTriggerTypeAttribute(deviceCapabilities);
            // Seeds the cache so that the first UpdateAvailability sees a change only if the type
            // has moved since construction.
            lastTriggerType = TriggerType.CurrentValue;
            LastConfiguredTriggerMode = TriggerMode.CurrentValue;
            // Receives this instance as its trigger settings query. It must exist before the
            // behavior dictionary is built, because every delegate factory is handed
            // TriggerConfiguration.
            TriggerConfiguration = new TriggerConfiguration(memento, deviceCapabilities, this);
            CreateOrUpdateTriggerBehaviorDictionary(deviceCapabilities);
            if (TriggerConfiguration.AnalogSource.Available)
            {
                lastAnalogSource = TriggerConfiguration.AnalogSource.CurrentValue;
            }

            // Mirrors the driver's trigger type as its enum name. Query later overwrites it with
            // the raw driver value, even when that value maps to Unsupported.
            TriggerConfiguration.DriverTriggerTypeAsString.CurrentValue = string.Format(CultureInfo.CurrentCulture, "{0}", lastTriggerType);

            TriggerState = CreateTriggerStateAttribute();
            // Starts false. Execute consumes a true value once and queues it back to false.
            ForceTrigger = AttributeFactory.CreateBooleanAttribute(
                AttributeAccessBehavior.MonitorModeReadOnly,
                UpdateBehavior.CheckOnReadWhenRunning,
                new HelpSource("Scope.Triggers.ForceTrigger"),
                false);

            RunMode = CreateRunModeAttribute();
        }

        public TriggerConfiguration TriggerConfiguration { get; }

        public IEnumAttribute<TriggerMode> TriggerMode { get; }

        public IEnumAttribute<TriggerMode> TriggerModeReadOnlyAttribute { get; }

        public IEnumAttribute<TriggerType> TriggerType { get; }

        public IEnumAttribute<TriggerState> TriggerState { get; }

        public IEnumAttribute<RunMode> RunMode { get; }

        public IDoubleAttribute TriggerDelay { get; }

        public IBooleanAttribute ForceTrigger { get; }

        public TriggerType ActiveTriggerType
        {
            get
            {
                return TriggerType.CurrentValue;
            }
        }

        /// <summary>
        /// Mode remembered while the type is neither Immediate nor Software. It is restored when
        /// the type leaves those two types.
        /// </summary>
        public TriggerMode LastConfiguredTriggerMode { get; private set; }

        public IDeviceDiscoveryNotificationFilter NotificationFilter
        {
            get
            {
                return DeviceDiscoveryNotificationFilter.AlwaysNotifyAlwaysClearAndUpdateThenResume;
            }
        }

        /// <summary>
        /// RIS is refused in Auto mode. In Normal mode it is allowed for any analog type, or for
        /// Digital only when the current digital source is in the device's RIS-capable list. For
        /// example, Normal with Digital on a source not in that list gives false.
        /// </summary>
        public bool DoTriggerOptionsAllowForRIS
        {
            get
            {
                if (TriggerMode.CurrentValue == NationalInstruments.InstrumentFramework.Scope.Internal.TriggerMode.Auto)
                {
                    return false;
                }

                TriggerType currentTriggerType = TriggerType.CurrentValue;

                if (currentTriggerType.IsAnalog())
                {
                    return true;
                }
                else if ((currentTriggerType == TriggerTypeValue.Digital) &&
                    deviceCapabilities.TriggerCapabilities.DigitalTriggerSourcesSupportingRIS.Contains(TriggerConfiguration.DigitalSource.CurrentValue))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Six base types, plus Width, Runt and Glitch while the feature toggle is on. Each access
        /// builds a new list.
        /// </summary>
        private static IEnumerable<TriggerType> SupportedTriggerTypes
        {
            get
            {
                var supportedTriggerTypes = new List<TriggerType>()
                {
                    TriggerTypeValue.AnalogEdge,
                    TriggerTypeValue.Immediate,
                    TriggerTypeValue.Hysteresis,
                    TriggerTypeValue.Digital,
                    TriggerTypeValue.Window,
                    TriggerTypeValue.Software
                };

                if (Features.EnableNewTriggerTypes.IsToggled)
                {
                    supportedTriggerTypes.Add(TriggerTypeValue.Width);
                    supportedTriggerTypes.Add(TriggerTypeValue.Runt);
                    supportedTriggerTypes.Add(TriggerTypeValue.Glitch);
                }

                return supportedTriggerTypes;
            }
        }

        /// <summary>
        /// Indexer lookup, so a type without a delegate would throw KeyNotFoundException. The type
        /// attribute's choices come from the same intersection plus Unsupported that fills the
        /// dictionary.
        /// </summary>
        private TriggerBehaviorDelegate CurrentTriggerBehavior
        {
            get
            {
                return triggerBehaviorForTriggerType[TriggerType.CurrentValue];
            }
        }

        /// <summary>
        /// Casts to the concrete ConfigurationLexicon to reach its keys, so any other
        /// implementation throws InvalidCastException. Mode and type are exchanged before the
        /// type-specific settings.
        /// </summary>
        public void ExchangeConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
            ConfigurationLexicon rawConfigurationLexicon = (ConfigurationLexicon)lexicon;
            lexicon.ExchangeConfiguration(container, rawConfigurationLexicon.TriggerMode, TriggerMode, export);
            lexicon.ExchangeConfiguration(container, rawConfigurationLexicon.TriggerType, TriggerType, export);
            TriggerConfiguration.ExchangeConfiguration(lexicon, container, export);
        }

        /// <summary>
        /// Changing the trigger type or the analog source changes which controls are laid out.
        /// </summary>
        public IEnumerable<IAttribute> GetAttributesCausingLayoutChange()
        {
            return new List<IAttribute>() { TriggerType, TriggerConfiguration.AnalogSource };
        }

        /// <summary>
        /// Order is: type dropdown, mode dropdown, the current behavior's items, then read-only
        /// delay. The mode and delay are added only when the type is not Unsupported.
        /// </summary>
        public void AddTriggerViewModelAttributesForTierTwo(ITierTwoViewModelAttributeBuilder builder)
        {
            var updater = builder.AttributeUpdater;
            var parent = builder.Parent;

            TriggerType type = TriggerType.CurrentValue;
            // True for every type except Unsupported.
            bool createNonSoftware = type != TriggerTypeValue.Unsupported;

            builder.AddItem(TriggerType.CreateEnumViewModelAttribute(updater, parent, NationalInstruments.InstrumentFramework.Scope.Resources.Strings.TriggerType, EnumControlType.Dropdown));

            if (createNonSoftware)
            {
                // Immediate and Software show the read-only mode copy, because Configure forces
                // Normal for them.
                var selectedTriggerMode = TriggerTypeIsImmediateOrSoftware(type) ? TriggerModeReadOnlyAttribute : TriggerMode;
                builder.AddItem(selectedTriggerMode.CreateEnumViewModelAttribute(updater, parent, NationalInstruments.InstrumentFramework.Scope.Resources.Strings.TriggerMode, EnumControlType.Dropdown));
            }

            foreach (var vm in CurrentTriggerBehavior.CreateTierTwoViewModelAttributes(updater, parent))
            {
                builder.AddItem(vm);
            }

            if (createNonSoftware)
            {
                builder.AddItem(TriggerDelay.CreateReadOnlyDoubleViewModelAttribute(updater, parent, NationalInstruments.InstrumentFramework.Scope.Resources.Strings.TriggerDelay));
            }
        }

        public void CreateSettingsPanelTierOneControls(ISettingsPanelViewModelAttributeBuilder builder, IInstrument instrument)
        {
            CurrentTriggerBehavior.AddSettingsPanelViewModelAttributes(builder, this, instrument);
        }

        /// <summary>
        /// The seven attributes owned here come first, followed by the configuration's own
        /// attributes.
        /// </summary>
        public IEnumerable<IAttribute> CollectSynchronizedAttributes()
        {
            var synchronizedInputs = new List<IAttribute>()
            {
                TriggerMode,
                TriggerModeReadOnlyAttribute,
                TriggerType,
                TriggerState,
                RunMode,
                TriggerDelay,
                ForceTrigger
            };

            synchronizedInputs.AddRange(TriggerConfiguration.CollectSynchronizedAttributes());
            return synchronizedInputs;
        }

        /// <summary>
        /// Follows the same order and conditions as the tier-two controls. The delay is exported as
        /// its formatted value with units.
        /// </summary>
        public IEnumerable<IAttributeDisplayInformation> CollectAttributesForTestStandExport()
        {
            var attributesForTestStandExport = new List<IAttributeDisplayInformation>()
            {
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(
                    TriggerType.CurrentValueAsString,
                    NationalInstruments.InstrumentFramework.Scope.Resources.Strings.TriggerTypeFullName)
            };

            TriggerType type = TriggerType.CurrentValue;
            bool createNonSoftware = type != TriggerTypeValue.Unsupported;

            if (createNonSoftware)
            {
                var selectedTriggerMode = TriggerTypeIsImmediateOrSoftware(type) ? TriggerModeReadOnlyAttribute : TriggerMode;
                attributesForTestStandExport.Add(AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(
                    selectedTriggerMode.CurrentValueAsString,
                    NationalInstruments.InstrumentFramework.Scope.Resources.Strings.TriggerMode));
            }

            attributesForTestStandExport.AddRange(CurrentTriggerBehavior.CollectAttributesForTestStandExport());

            if (createNonSoftware)
            {
                attributesForTestStandExport.Add(AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(
                    TriggerDelay.FormattedValueWithUnits,
                    NationalInstruments.InstrumentFramework.Scope.Resources.Strings.TriggerDelayFullName));
            }

            return attributesForTestStandExport;
        }

        public IEnumerable<IAttribute> CollectAttributesCausingPersistenceClear()
        {
            // The list always receives at least the six attributes below, so it is built only
            // once.
            if (!attributesCausingPersistenceClear.Any())
            {
                attributesCausingPersistenceClear.AddRange(new List<IAttribute>()
                {
                    ForceTrigger,
                    TriggerMode,
                    TriggerState,
                    RunMode,
                    TriggerDelay,
                    TriggerType,
                });

                attributesCausingPersistenceClear.AddRange(TriggerConfiguration.CollectAttributesCausingPersistenceClear());
            }

            return attributesCausingPersistenceClear;
        }

        public IEnumerable<IAttribute> CollectAttributesCausingAveragingReset()
        {
            // Built once on the first call, like the persistence-clear list.
            if (!attributesCausingAveragingReset.Any())
            {
                attributesCausingAveragingReset.AddRange(new List<IAttribute>()
                {
                    ForceTrigger,
                    TriggerMode,
                    TriggerState,
                    RunMode,
                    TriggerDelay,
                    TriggerType,
                });

                attributesCausingAveragingReset.AddRange(TriggerConfiguration.CollectAttributesCausingAveragingReset());
            }

            return attributesCausingAveragingReset;
        }

        /// <summary>
        /// Driver values are queued on the batched setter in order: type, driver type string,
        /// delay, an availability update, mode, and then the behavior's own queries.
        /// </summary>
        public void Query(IDriverOperations driverOperations, ITerminalsInformation terminalInformation, BatchedAttributeSetter attributeSetter, bool autoSetup)
        {
            TriggerType selectedDriverTriggerType;
            driverOperations.QueryTriggerType(out selectedDriverTriggerType);
            // Digital sources are refreshed from the terminal information before any setter is
            // queued.
            TriggerConfiguration.CreateOrUpdateDigitalSourceAttribute(terminalInformation);

            // A driver type missing from the attribute's choices becomes Unsupported. For example,
            // a device type outside SupportedTriggerTypes maps to Unsupported, while its raw name
            // still goes to DriverTriggerTypeAsString.
            TriggerType selectedFrameworkTriggerType = TriggerType.SupportedEnumValueInformationPairs.Any(pair => pair.Key == selectedDriverTriggerType) ?
                        selectedDriverTriggerType :
                        TriggerTypeValue.Unsupported;

            attributeSetter.AddSetter<TriggerType>(selectedFrameworkTriggerType, TriggerType);
            attributeSetter.AddSetter<string>(
                string.Format(CultureInfo.CurrentCulture, "{0}", selectedDriverTriggerType),
                TriggerConfiguration.DriverTriggerTypeAsString);

            double delayTime;
            driverOperations.QueryTriggerDelayTime(out delayTime);
            attributeSetter.AddSetter<double>(delayTime, TriggerDelay);

            // Queued after the type and delay setters rather than called now.
            attributeSetter.AddAction(UpdateAvailability);

            bool triggerAutomatically;
            driverOperations.QueryAutoTrigger(out triggerAutomatically);
            // During a single acquisition Configure sends Normal to the driver whatever the user's
            // mode is. Reading the auto flag back here would replace an Auto choice with Normal,
            // so the mode is left as it is.
            if (RunMode.CurrentValue != NationalInstruments.InstrumentFramework.Scope.Internal.RunMode.WaitingOnSingle)
            {
                attributeSetter.AddSetter<TriggerMode>(
                    triggerAutomatically ?
                        NationalInstruments.InstrumentFramework.Scope.Internal.TriggerMode.Auto :
                        NationalInstruments.InstrumentFramework.Scope.Internal.TriggerMode.Normal,
                    TriggerMode);
                // The read-only copy receives the value TriggerMode holds at the moment this call
                // runs.
                attributeSetter.AddSetter<TriggerMode>(TriggerMode.CurrentValue, TriggerModeReadOnlyAttribute);
            }

            // Uses the mapped type, so an unknown driver type is handled by the Unsupported
            // delegate.
            triggerBehaviorForTriggerType[selectedFrameworkTriggerType].Query(driverOperations, attributeSetter);
        }

        public void Configure(InstrumentMemento instrumentMemento, IDriverOperations driverOperations, SamplingMode samplingMode, IUpdateInformation updateInformation, bool useDefaultValues)
        {
            // For an unsupported type nothing is written to the driver.
            if (TriggerType.CurrentValue == TriggerTypeValue.Unsupported)
            {
                return;
            }

            var previousTypeIsImmediateOrSoftware = TriggerTypeIsImmediateOrSoftware(lastTriggerType);
            var activeTypeIsImmediateOrSoftware = TriggerTypeIsImmediateOrSoftware(TriggerType.CurrentValue);
            // The mode is remembered only when the previous type was not Immediate or Software,
            // because those types force Normal. For example, going from AnalogEdge in Auto to
            // Software stores Auto and sets Normal. On the next Configure the previous type is
            // Software, so nothing is stored, and switching back to AnalogEdge restores Auto.
            if (!previousTypeIsImmediateOrSoftware)
            {
                LastConfiguredTriggerMode = TriggerMode.CurrentValue;
            }

            TriggerMode effectiveTriggerMode;
            if (useDefaultValues)
            {
                // On defaults the TriggerMode attribute keeps its value; only the driver receives
                // Auto.
                RunMode.CurrentValue = DefaultRunMode;
                TriggerType.CurrentValue = defaultTriggerType;
                TriggerConfiguration.ConfigureDefaults();
                effectiveTriggerMode = NationalInstruments.InstrumentFramework.Scope.Internal.TriggerMode.Auto;
            }
            else
            {
                if (samplingMode == SamplingMode.RandomInterleavedSampling)
                {
                    // RIS imposes no triggering requirements on user, and some drivers do not allow automatic triggering.
                    // Therefore, we have to set it to normal and not give the user the option
                    TriggerMode.CurrentValue = NationalInstruments.InstrumentFramework.Scope.Internal.TriggerMode.Normal;
                }

                // Runs after the RIS rule, so Immediate or Software also ends in Normal.
                if (activeTypeIsImmediateOrSoftware)
                {
                    TriggerMode.CurrentValue = NationalInstruments.InstrumentFramework.Scope.Internal.TriggerMode.Normal;
                }
                else if (previousTypeIsImmediateOrSoftware)
                {
                    TriggerMode.CurrentValue = LastConfiguredTriggerMode;
                }

                // A single acquisition sends Normal to the driver, but the TriggerMode attribute
                // itself is not changed.
                effectiveTriggerMode = RunMode.CurrentValue == NationalInstruments.InstrumentFramework.Scope.Internal.RunMode.WaitingOnSingle ?
                    NationalInstruments.InstrumentFramework.Scope.Internal.TriggerMode.Normal :
                    TriggerMode.CurrentValue;
            }

            // Refreshes the cached type and source before the driver is written. It may also
            // rebuild the trigger type choices.
            UpdateAvailability();
            TriggerConfiguration.UpdateTimePerDiv(instrumentMemento.Timing.TimePerDiv.CurrentValue);
            // The type is set on the driver before the behavior writes its type-specific settings.
            driverOperations.ConfigureTriggerType(TriggerType.CurrentValue);
            CurrentTriggerBehavior.Configure(driverOperations);

            driverOperations.ConfigureAutoTrigger(effectiveTriggerMode == NationalInstruments.InstrumentFramework.Scope.Internal.TriggerMode.Auto);

            // The analog source list is rebuilt only when a changed driver attribute matches a
            // hardware channel alias.
            var channels = instrumentMemento.GetHardwareChannels().Select(channel => channel.Alias);
            if (updateInformation.ChangedDriverAttributes.Intersect(channels).Any())
            {
                TriggerConfiguration.CreateOrUpdateAnalogSourceAttribute();
            }
        }

        public void Execute(IDriverOperations driverOperations, BatchedAttributeSetter attributeSetter, bool autoTriggered, bool fetchCompleted)
        {
            // The state update is queued before the force request is examined.
            UpdateTriggerState(attributeSetter, autoTriggered, fetchCompleted);
            // A force is sent only while a trigger is pending or running. Queuing false afterwards
            // means one request produces one forced trigger.
            if (ForceTrigger.CurrentValue && TriggerState.CurrentValue != TriggerStateValue.Stopped)
            {
                driverOperations.ForceTrigger();
                attributeSetter.AddSetter<bool>(false, ForceTrigger);
            }
        }

        public void AddTriggerChannelSources(IEnumerable<IChannel> addedChannelList)
        {
            // Entries that are not Channel are skipped. Dictionary.Add throws ArgumentException
            // when a channel's source is already a key.
            foreach (Channel channel in addedChannelList.OfType<Channel>())
            {
                string source = channel.Source.CurrentValue;
                TriggerConfiguration.ChannelToTriggerSourceDictionary.Add(source, channel);
            }

            // Rebuilt after all channels are added, once per call.
            TriggerConfiguration.CreateOrUpdateAnalogSourceAttribute();
        }

        public void RemoveTriggerChannelSources(IEnumerable<IChannel> removedChannelList)
        {
            foreach (Channel channel in removedChannelList.OfType<Channel>())
            {
                string source = channel.Source.CurrentValue;
                // A source that is not a key is ignored by Dictionary.Remove.
                TriggerConfiguration.ChannelToTriggerSourceDictionary.Remove(source);
            }

            TriggerConfiguration.CreateOrUpdateAnalogSourceAttribute();
        }

        public void OnAddDevice(IDeviceManager deviceManager, IDeviceInformation addedDeviceInformation)
        {
        }

        public void OnRemoveDevice(IDeviceManager deviceManager, IDeviceInformation removedDeviceInformation)
        {
        }

        public void OnRenameDevice(IDeviceManager deviceManager, IDeviceInformation renamedDeviceInformation, string oldName, string newName)
        {
            // Device renames and channel relinks both rewrite trigger sources the same way.
            UpdateTriggerSourcesForNewName(oldName, newName);
        }

        public void OnUpdateDevice(IDeviceManager deviceManager, IDeviceInformation updatedDeviceInformation)
        {
        }

        public void OnChannelsRelinked(IEnumerable<IChannel> channelList, DeviceListInformation deviceListInformation, string oldDeviceName, string newDeviceName)
        {
            UpdateTriggerSourcesForNewName(oldDeviceName, newDeviceName);
        }

        /// <summary>
        /// Sets the attributes directly instead of through a batched setter.
        /// </summary>
        public void Stop()
        {
            TriggerState.CurrentValue = TriggerStateValue.Stopped;
            ForceTrigger.CurrentValue = false;
        }

        /// <summary>
        /// The two mode attributes differ only in access behavior and help key. Both default to
        /// Auto.
        /// </summary>
        private static IEnumAttribute<TriggerMode> CreateTriggerModeAttribute(AttributeAccessBehavior accessBehavior, string helpSource)
        {
            var triggerModePairs = EnumAttribute<TriggerMode>.ConvertEnumStringPairsToInformationPairs(new Dictionary<TriggerMode, string>()
            {
                { NationalInstruments.InstrumentFramework.Scope.Internal.TriggerMode.Auto, NationalInstruments.InstrumentFramework.Scope.Resources.Strings.Auto },
                { NationalInstruments.InstrumentFramework.Scope.Internal.TriggerMode.Normal, NationalInstruments.InstrumentFramework.Scope.Resources.Strings.Normal }
            });

            return AttributeFactory.CreateEnumAttribute(
                accessBehavior,
                UpdateBehavior.AutoDetect,
                new HelpSource(helpSource),
                triggerModePairs,
                DefaultTriggerMode);
        }

        /// <summary>
        /// Always read-only, starting at Stopped. Its value is changed only by UpdateTriggerState
        /// and Stop.
        /// </summary>
        private static IEnumAttribute<TriggerState> CreateTriggerStateAttribute()
        {
            var triggerStatePairs = EnumAttribute<TriggerState>.ConvertEnumStringPairsToInformationPairs(new Dictionary<TriggerState, string>()
            {
                { TriggerStateValue.Triggered, NationalInstruments.InstrumentFramework.Resources.Strings.Triggered },
                { TriggerStateValue.AutoTriggered, NationalInstruments.InstrumentFramework.Resources.Strings.AutoTriggered },
                { TriggerStateValue.WaitingForTrigger, NationalInstruments.InstrumentFramework.Resources.Strings.WaitingForTrigger },
                { TriggerStateValue.Stopped, NationalInstruments.InstrumentFramework.Resources.Strings.Stopped }
            });

            return AttributeFactory.CreateEnumAttribute(
                AttributeAccessBehavior.AlwaysReadOnly,
                UpdateBehavior.AutoDetect,
                new HelpSource("Scope.Triggers.TriggerState"),
                triggerStatePairs,
                DefaultTriggerState);
        }

        private static IEnumAttribute<RunMode> CreateRunModeAttribute()
        {
            var runModePairs = EnumAttribute<RunMode>.ConvertEnumStringPairsToInformationPairs(new Dictionary<RunMode, string>()
            {
                { NationalInstruments.InstrumentFramework.Scope.Internal.RunMode.Running, NationalInstruments.InstrumentFramework.Scope.Resources.Strings.RunNormal },
                { NationalInstruments.InstrumentFramework.Scope.Internal.RunMode.WaitingOnSingle, NationalInstruments.InstrumentFramework.Scope.Resources.Strings.RunOnce }
            });

            return AttributeFactory.CreateEnumAttribute(
                AttributeAccessBehavior.MonitorModeReadOnly,
                UpdateBehavior.AutoDetect,
                new HelpSource("Scope.Triggers.RunMode"),
                runModePairs,
                DefaultRunMode);
        }

        /// <summary>
        /// The range is unbounded. Values are shown in seconds with milli to pico prefixes and at
        /// most five significant digits in scientific notation.
        /// </summary>
        private static IDoubleAttribute CreateTriggerDelayAttribute()
        {
            int maximumNumberOfSignificantDigits = 5;
            List<MetricPrefix> validMetricPrefixes = new List<MetricPrefix>()
            {
                MetricPrefix.Milli,
                MetricPrefix.Micro,
                MetricPrefix.Nano,
                MetricPrefix.Pico
            };

            var triggerDelayFormatter = NumericValueFormatterFactory.CreateSignificantDigitsDoubleValueFormatter(
                UnitsFactory.CreateMetricUnits(Units.Seconds, validMetricPrefixes),
                maximumNumberOfSignificantDigits,
                MetricValueFormat.ScientificNotation);

            return AttributeFactory.CreateDoubleAttribute(
                AttributeAccessBehavior.AlwaysReadOnly,
                UpdateBehavior.CheckOnReadWhenRunning,
                new HelpSource("Scope.Triggers.TriggerDelay"),
                double.NegativeInfinity,
                double.PositiveInfinity,
                DefaultDelay,
                triggerDelayFormatter);
        }

        private static bool TriggerTypeIsImmediateOrSoftware(TriggerType triggerType)
        {
            return triggerType == TriggerTypeValue.Immediate || triggerType == TriggerTypeValue.Software;
        }

        /// <summary>
        /// Replaces the part before the first slash only when it equals oldDeviceName exactly. For
        /// example, with old name "DevA" and new name "DevB", "DevA/ai0" becomes "DevB/ai0", while
        /// "ai0" and "DevAB/ai0" are returned unchanged. Join restores every other segment as it
        /// was.
        /// </summary>
        private static string UpdateTriggerSourceForNewName(string source, string oldDeviceName, string newDeviceName)
        {
            var slashPresent = source.Contains("/");
            if (slashPresent)
            {
                string[] splitString = source.Split('/');
                if (splitString[0] == oldDeviceName)
                {
                    splitString[0] = newDeviceName;
                    return string.Join('/'.ToString(), splitString);
                }
            }

            return source;
        }

        /// <summary>
        /// Rewrites the current analog source, every source key and display string, and the channel
        /// map keys that belong to the old device.
        /// </summary>
        private void UpdateTriggerSourcesForNewName(string oldDeviceName, string newDeviceName)
        {
            var channelSetOnTriggerSource = UpdateTriggerSourceForNewName(TriggerConfiguration.AnalogSource.CurrentValue, oldDeviceName, newDeviceName);

            var oldTriggerSources = TriggerConfiguration.AnalogSource.SupportedEnumValueInformationPairs;
            var newTriggerSources = new Dictionary<string, IEnumValueInformation>();
            foreach (KeyValuePair<string, IEnumValueInformation> pair in oldTriggerSources)
            {
                string newKey = UpdateTriggerSourceForNewName(pair.Key, oldDeviceName, newDeviceName);
                string newValue = UpdateTriggerSourceForNewName(pair.Value.ValueAsString, oldDeviceName, newDeviceName);

                // Each rebuilt entry is enabled, whatever its previous state.
                newTriggerSources.Add(newKey, new EnumValueInformation() { Enabled = true, ValueAsString = newValue });
            }

            TriggerConfiguration.AnalogSource.UpdateSupportedEnumValueInformationPairsAndValue(newTriggerSources, channelSetOnTriggerSource);

            // The matching pairs are copied into a list first, because removing and adding keys
            // while enumerating the dictionary itself would throw InvalidOperationException. Add
            // throws if a renamed key already exists.
            foreach (var triggerSourceChannelPair in new List<KeyValuePair<string, Channel>>(TriggerConfiguration.ChannelToTriggerSourceDictionary.Where(pair => pair.Key.GetDeviceNameFromChannelSource() == oldDeviceName)))
            {
                var triggerSource = triggerSourceChannelPair.Key;
                var channel = triggerSourceChannelPair.Value;
                TriggerConfiguration.ChannelToTriggerSourceDictionary.Remove(triggerSource);
                TriggerConfiguration.ChannelToTriggerSourceDictionary.Add(UpdateTriggerSourceForNewName(triggerSource, oldDeviceName, newDeviceName), channel);
            }
        }

        /// <summary>
        /// Creates the dictionary on first use and otherwise overwrites entries. Keys are the types
        /// that both this code and the device support.
        /// </summary>
        private void CreateOrUpdateTriggerBehaviorDictionary(IDeviceCapabilities deviceCapabilities)
        {
            if (triggerBehaviorForTriggerType == null)
            {
                triggerBehaviorForTriggerType = new Dictionary<TriggerType, TriggerBehaviorDelegate>();
            }

            var deviceTriggerTypes = deviceCapabilities.TriggerCapabilities.SourcesForTriggerTypes.Keys;
            foreach (var key in SupportedTriggerTypes.Intersect(deviceTriggerTypes))
            {
                switch (key)
                {
                    case TriggerTypeValue.AnalogEdge:
                        triggerBehaviorForTriggerType[key] = TriggerBehaviorDelegateFactory.CreateAnalogEdgeBehaviorDelegate(TriggerConfiguration);
                        break;
                    case TriggerTypeValue.Immediate:
                        triggerBehaviorForTriggerType[key] = TriggerBehaviorDelegateFactory.CreateImmediateBehaviorDelegate(TriggerConfiguration);
                        break;
                    case TriggerTypeValue.Glitch:
                        triggerBehaviorForTriggerType[key] = TriggerBehaviorDelegateFactory.CreateGlitchBehaviorDelegate(TriggerConfiguration);
                        break;
                    case TriggerTypeValue.Hysteresis:
                        triggerBehaviorForTriggerType[key] = TriggerBehaviorDelegateFactory.CreateHysteresisBehaviorDelegate(TriggerConfiguration);
                        break;
                    case TriggerTypeValue.Runt:
                        triggerBehaviorForTriggerType[key] = TriggerBehaviorDelegateFactory.CreateRuntBehaviorDelegate(TriggerConfiguration);
                        break;
                    case TriggerTypeValue.Digital:
                        triggerBehaviorForTriggerType[key] = TriggerBehaviorDelegateFactory.CreateDigitalBehaviorDelegate(TriggerConfiguration);
                        break;
                    case TriggerTypeValue.Width:
                        triggerBehaviorForTriggerType[key] = TriggerBehaviorDelegateFactory.CreateWidthBehaviorDelegate(TriggerConfiguration);
                        break;
                    case TriggerTypeValue.Window:
                        triggerBehaviorForTriggerType[key] = TriggerBehaviorDelegateFactory.CreateWindowBehaviorDelegate(TriggerConfiguration);
                        break;
                    case TriggerTypeValue.Software:
                        triggerBehaviorForTriggerType[key] = TriggerBehaviorDelegateFactory.CreateSoftwareBehaviorDelegate(TriggerConfiguration);
                        break;
                }
            }

            // Added unconditionally, so Query and CurrentTriggerBehavior always find a delegate
            // for Unsupported.
            triggerBehaviorForTriggerType[TriggerTypeValue.Unsupported] = TriggerBehaviorDelegateFactory.CreateUnsupportedTriggerBehaviorDelegate(TriggerConfiguration);
        }

        private IEnumAttribute<TriggerType> CreateTriggerTypeAttribute(IDeviceCapabilities deviceCapabilities)
        {
            IDictionary<TriggerType, IEnumValueInformation> triggerTypePairs = GetSupportedTriggerTypePairs(deviceCapabilities);
            // Unsupported is always among the keys, so First never meets an empty collection.
            defaultTriggerType = triggerTypePairs.Keys.Contains(TriggerTypeValue.AnalogEdge) ? TriggerTypeValue.AnalogEdge : triggerTypePairs.Keys.First();

            return AttributeFactory.CreateEnumAttribute(
                AttributeAccessBehavior.MonitorModeReadOnly,
                UpdateBehavior.AutoDetect,
                new HelpSource("Scope.Triggers.TriggerType"),
                triggerTypePairs,
                defaultTriggerType);
        }

        private IDictionary<TriggerType, IEnumValueInformation> GetSupportedTriggerTypePairs(IDeviceCapabilities deviceCapabilities)
        {
            // SupportedTriggerTypes never contains Unsupported, so appending it creates no
            // duplicate key for ToDictionary.
            var supportedTriggerTypes = deviceCapabilities.TriggerCapabilities.SourcesForTriggerTypes.Keys.Intersect(SupportedTriggerTypes).Append(TriggerTypeValue.Unsupported);
            var supportedEnumValuePairs = new Dictionary<TriggerType, string>()
            {
                { TriggerTypeValue.AnalogEdge, NationalInstruments.InstrumentFramework.Scope.Resources.Strings.AnalogEdge },
                { TriggerTypeValue.Window, NationalInstruments.InstrumentFramework.Scope.Resources.Strings.AnalogWindow },
                { TriggerTypeValue.Digital, NationalInstruments.InstrumentFramework.Scope.Resources.Strings.DigitalEdge },
                { TriggerTypeValue.Glitch, NationalInstruments.InstrumentFramework.Scope.Resources.Strings.Glitch },
                { TriggerTypeValue.Hysteresis, NationalInstruments.InstrumentFramework.Scope.Resources.Strings.Hysteresis },
                { TriggerTypeValue.Immediate, NationalInstruments.InstrumentFramework.Scope.Resources.Strings.Immediate },
                { TriggerTypeValue.Runt, NationalInstruments.InstrumentFramework.Scope.Resources.Strings.Runt },
                { TriggerTypeValue.Software, NationalInstruments.InstrumentFramework.Scope.Resources.Strings.Software },
                { TriggerTypeValue.Video, NationalInstruments.InstrumentFramework.Scope.Resources.Strings.Video },
                { TriggerTypeValue.Width, NationalInstruments.InstrumentFramework.Scope.Resources.Strings.Width },
                { TriggerTypeValue.Unsupported, NationalInstruments.InstrumentFramework.Scope.Resources.Strings.UnsupportedTriggerType }
            };

            // Unsupported is disabled, and it is hidden unless the last type was Unsupported. It
            // therefore appears in the list only while it is the active value. The pairs are
            // sorted by their value information and copied into a new dictionary.
            return supportedTriggerTypes.ToDictionary(triggerType => triggerType, triggerType => new EnumValueInformation()
                {
                    Enabled = triggerType != TriggerTypeValue.Unsupported,
                    ValueAsString = supportedEnumValuePairs[triggerType],
                    Hidden = (triggerType == TriggerTypeValue.Unsupported) && (lastTriggerType != TriggerTypeValue.Unsupported)
                } as IEnumValueInformation)
                .OrderBy(triggerType => triggerType.Value)
                .ToDictionary(triggerType => triggerType.Key, triggerType => triggerType.Value);
        }

        private void UpdateTriggerTypeAttribute(IDeviceCapabilities deviceCapabilities)
        {
            var triggerTypePairs = GetSupportedTriggerTypePairs(deviceCapabilities);
            // A current type that is still offered keeps its value. Otherwise the attribute falls
            // back to a recomputed default.
            if (triggerTypePairs.Keys.Contains(TriggerType.CurrentValue))
            {
                TriggerType.UpdateSupportedEnumValueInformationPairs(triggerTypePairs);
            }
            else
            {
                defaultTriggerType = triggerTypePairs.Keys.Contains(TriggerTypeValue.AnalogEdge) ? TriggerTypeValue.AnalogEdge : triggerTypePairs.Keys.First();
                TriggerType.UpdateSupportedEnumValueInformationPairsAndValue(triggerTypePairs, defaultTriggerType);
            }
        }

        /// <summary>
        /// Recomputes attribute availability when the type changed, or when the available analog
        /// source differs from the cached one. For example, moving the source from one channel to
        /// another triggers an update even if the type is unchanged.
        /// </summary>
        private void UpdateAvailability()
        {
            var triggerTypeHasUpdated = TriggerType.CurrentValue != lastTriggerType;
            if (triggerTypeHasUpdated ||
                (TriggerConfiguration.AnalogSource.Available && TriggerConfiguration.AnalogSource.CurrentValue != lastAnalogSource))
            {
                TriggerConfiguration.UpdateAttributeAvailability();
                // Updated before the type attribute is rebuilt below, so the Hidden flag for
                // Unsupported reflects the new type.
                lastTriggerType = TriggerType.CurrentValue;
                if (TriggerConfiguration.AnalogSource.Available)
                {
                    lastAnalogSource = TriggerConfiguration.AnalogSource.CurrentValue;
                }
            }

            if (triggerTypeHasUpdated)
            {
                UpdateTriggerTypeAttribute(deviceCapabilities);
            }
        }

        /// <summary>
        /// Chooses the next state and queues it, or only counts the iteration.
        /// </summary>
        private void UpdateTriggerState(BatchedAttributeSetter attributeSetter, bool autoTriggered, bool fetchCompleted)
        {
            RunMode activeRunMode = RunMode.CurrentValue;
            TriggerMode activeTriggerMode = TriggerMode.CurrentValue;

            TriggerState updatedTriggerState;
            if (fetchCompleted)
            {
                // The counter restarts on each completed fetch. A single run then stops, and a
                // running acquisition shows AutoTriggered only in Auto mode with an auto trigger;
                // otherwise it shows Triggered.
                triggeredIterationsCounter = 0;
                if (activeRunMode == NationalInstruments.InstrumentFramework.Scope.Internal.RunMode.WaitingOnSingle)
                {
                    updatedTriggerState = TriggerStateValue.Stopped;
                }
                else
                {
                    updatedTriggerState = activeTriggerMode == NationalInstruments.InstrumentFramework.Scope.Internal.TriggerMode.Auto && autoTriggered ?
                        TriggerStateValue.AutoTriggered :
                        TriggerStateValue.Triggered;
                }
            }
            else if (TriggerState.CurrentValue == TriggerStateValue.Stopped)
            {
                updatedTriggerState = TriggerStateValue.WaitingForTrigger;
            }
            else if (triggeredIterationsCounter >= IterationsBeforeShowingWaiting)
            {
                updatedTriggerState = TriggerStateValue.WaitingForTrigger;
            }
            else
            {
                triggeredIterationsCounter++;
                // Returns without queuing anything, so the current state is kept.
                return;
            }

            attributeSetter.AddSetter<TriggerState>(updatedTriggerState, TriggerState);
        }
    }
}
