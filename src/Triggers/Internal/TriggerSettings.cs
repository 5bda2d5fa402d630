/*
 * Keeps an oscilloscope's trigger settings as observable attributes: trigger mode and its
 * read-only mirror, trigger type, trigger state, run mode, delay and a force-trigger flag. All
 * type-specific work goes to the TriggerBehavior found in a dictionary under the current trigger
 * type, and the shared ITriggerConfiguration holds the sources and levels. In a driver cycle,
 * Query reads driver values into a BatchedAttributeSetter, Configure pushes the current values to
 * the driver, and Execute advances the displayed trigger state and sends any pending forced
 * trigger. The fields _lastTriggerType and _lastAnalogSource are shared across these calls, so
 * UpdateAvailability can tell when availability and the type list need rebuilding. Immediate and
 * Software types force Normal mode, and the mode chosen before them is restored through
 * LastConfiguredTriggerMode.
 */
using Newtonsoft.Json.Linq;
using NationalInstruments.InstrumentFramework.Scope.Internal;
using NationalInstruments.InstrumentFramework.Scope.Resources;
using NationalInstruments.InstrumentFramework.Scope.Triggers.Internal;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using NationalInstruments.InstrumentFramework.Converters;
using Strings = NationalInstruments.InstrumentFramework.Scope.Resources.Strings;
using Channel = NationalInstruments.InstrumentFramework.Scope.Internal.Channel;

namespace NationalInstruments.InstrumentFramework.Scope.Triggers.Internal
{
    internal sealed partial class TriggerSettings : IConfigurationExchange, IProvideAttributesCausingPersistenceClear, IProvideAttributesCausingAveragingReset, IDeviceDiscoveryObserver
    {
        #region Private Member Variables

        /// <summary>
        /// Trigger types this class handles. Types reported by the device are filtered through this
        /// set before they get a behavior or a menu entry, so a reported type outside it, such as
        /// Video, is dropped.
        /// </summary>
        private static readonly IReadOnlyCollection<TriggerType> _supportedTriggerTypes = new HashSet<TriggerType>
        {
            NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.AnalogEdge,
            NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Immediate,
            NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Hysteresis,
            NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Digital,
            NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Window,
            NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Software,
            NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Width,
            NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Runt,
            NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Glitch,
        };

        /// <summary>
        /// Starting values for the attributes: mode Auto, run mode Running, state Stopped and a
        /// delay of 0 seconds.
        /// </summary>
        private const TriggerMode DefaultTriggerMode = NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerMode.Auto;
        private const RunMode DefaultRunMode = NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.RunMode.Running;
        private const TriggerState DefaultTriggerState = NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerState.Stopped;
        private const double DefaultDelay = 0;

        /// <summary>
        /// How many Execute calls without a completed fetch keep the previous Triggered or
        /// AutoTriggered state before WaitingForTrigger is shown. The counter starts at 0 and each
        /// such call adds one until it reaches 25, so the 26th call switches to waiting.
        /// </summary>
        private const int IterationsBeforeShowingWaiting = 25;
        /// <summary>
        /// Device capabilities, kept so the trigger type list can be rebuilt in
        /// UpdateTriggerTypeAttribute and digital RIS support can be checked.
        /// </summary>
        private readonly ITriggerCapabilities _triggerCapabilities;
        /// <summary>
        /// Holds one behavior for each supported type the device reports, plus Unsupported. This
        /// matches the values the TriggerType attribute can take, so CurrentTriggerBehavior finds
        /// an entry for any selectable type.
        /// </summary>
        private readonly IDictionary<TriggerType, TriggerBehavior> _triggerBehaviorForTriggerType;
        /// <summary>
        /// Filled on the first call to CollectAttributesCausingPersistenceClear and returned
        /// unchanged afterwards.
        /// </summary>
        private readonly IList<IAttribute> _attributesCausingPersistenceClear = new List<IAttribute>();
        /// <summary>
        /// Filled on the first call to CollectAttributesCausingAveragingReset and returned
        /// unchanged afterwards.
        /// </summary>
        private readonly IList<IAttribute> _attributesCausingAveragingReset = new List<IAttribute>();
        /// <summary>
        /// Counts Execute calls since the last completed fetch while a trigger state is shown. It
        /// is reset to zero only when a fetch completes.
        /// </summary>
        private int _triggeredIterationsCounter;
        /// <summary>
        /// Set by GetDefaultTriggerType when the type attribute is created or when the current type
        /// drops out of the supported list. Configure applies it when asked to use default values.
        /// </summary>
        private TriggerType _defaultTriggerType;
        /// <summary>
        /// Type seen at the last availability update. UpdateAvailability compares against it,
        /// Configure uses it to tell whether the previous type was Immediate or Software, and it
        /// decides whether the Unsupported menu entry is hidden.
        /// </summary>
        private TriggerType _lastTriggerType;
        /// <summary>
        /// Analog source seen at the last availability update. It is only read when the
        /// configuration's AnalogSource is available.
        /// </summary>
        private string _lastAnalogSource;
        #endregion

        /// <summary>
        /// The order of steps matters. The type attribute must exist before its value seeds
        /// _lastTriggerType, and the configuration's availability is set for that type before the
        /// behaviors are built and before AnalogSource.Available is read.
        /// </summary>
        public TriggerSettings(ITriggerCapabilities triggerCapabilities, ITriggerConfiguration triggerConfiguration)
        {
            Verifier.VerifyArgumentIsNotNull(triggerCapabilities, nameof(triggerCapabilities));
            Verifier.VerifyArgumentIsNotNull(triggerConfiguration, nameof(triggerConfiguration));

            _triggerCapabilities = triggerCapabilities;

            // Two mode attributes share the same values. The first follows the user's choice, and
            // the always read-only mirror is shown in its place when the type is Immediate or
            // Software.
            TriggerMode = CreateTriggerModeAttribute(AttributeAccessBehavior.MonitorModeReadOnly, "Scope.Triggers.TriggerMode");
            TriggerModeReadOnlyAttribute = CreateTriggerModeAttribute(AttributeAccessBehavior.AlwaysReadOnly, "Scope.Triggers.TriggerModeReadOnlyAttribute");
            TriggerDelay = CreateTriggerDelayAttribute();
            TriggerType = CreateTriggerTypeAttribute(triggerCapabilities);
            // Seeds the change tracking, so the first UpdateAvailability only rebuilds if the type
            // really changes, and Configure can restore this mode later.
            _lastTriggerType = TriggerType.CurrentValue;
            LastConfiguredTriggerMode = TriggerMode.CurrentValue;

            TriggerConfiguration = triggerConfiguration;
            // Sets which configuration attributes apply to the initial type, so the
            // AnalogSource.Available check below gives the right answer.
            TriggerConfiguration.UpdateAttributeAvailability(TriggerType.CurrentValue);
            _triggerBehaviorForTriggerType = CreateTriggerBehaviorDictionary(triggerCapabilities, TriggerConfiguration);

            if (TriggerConfiguration.AnalogSource.Available)
            {
                _lastAnalogSource = TriggerConfiguration.AnalogSource.CurrentValue;
            }

            // Keeps the type name as text, the same format Query later writes from the driver's
            // raw value.
            TriggerConfiguration.DriverTriggerTypeAsString.CurrentValue = $"{_lastTriggerType}";
            TriggerState = CreateTriggerStateAttribute();
            // One-shot request. Execute clears it after forcing a trigger, and Stop clears it too.
            ForceTrigger = AttributeFactory.CreateBooleanAttribute(AttributeAccessBehavior.MonitorModeReadOnly,
                    UpdateBehavior.Reinitialize, new HelpSource("Scope.Triggers.ForceTrigger"), false);
            RunMode = CreateRunModeAttribute();
        }

        public ITriggerConfiguration TriggerConfiguration { get; }
        public IEnumAttribute<TriggerMode> TriggerMode { get; }
        public IEnumAttribute<TriggerMode> TriggerModeReadOnlyAttribute { get; }
        public IEnumAttribute<TriggerType> TriggerType { get; }
        public IEnumAttribute<TriggerState> TriggerState { get; }
        public IEnumAttribute<RunMode> RunMode { get; }
        public IDoubleAttribute TriggerDelay { get; }
        public IBooleanAttribute ForceTrigger { get; }
        public TriggerMode LastConfiguredTriggerMode { get; private set; }
        public IDeviceDiscoveryNotificationFilter NotificationFilter => DeviceDiscoveryNotificationFilter.AlwaysNotifyAlwaysClearAndUpdateThenResume;

        /// <summary>
        /// True only when the trigger options allow random interleaved sampling. Auto mode always
        /// gives false. In Normal mode, any analog type gives true, and Digital gives true only if
        /// the current digital source is listed in the device's RIS-capable sources. Any other type
        /// gives false.
        /// </summary>
        public bool DoTriggerOptionsAllowForRIS
        {
            get
            {
                if (TriggerMode.CurrentValue == NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerMode.Auto)
                {
                    return false;
                }

                var type = TriggerType.CurrentValue;
                if (type.IsAnalog())
                {
                    return true;
                }

                return type == NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Digital &&
                    _triggerCapabilities.DigitalTriggerSourcesSupportingRIS.Contains(TriggerConfiguration.DigitalSource.CurrentValue);
            }
        }

        /// <summary>
        /// Looks up the behavior under the current type value. Every selectable type has an entry,
        /// because both come from the same filtered capability list plus Unsupported.
        /// </summary>
        private TriggerBehavior CurrentTriggerBehavior => _triggerBehaviorForTriggerType[TriggerType.CurrentValue];

        #region IConfigurationExchange

        /// <summary>
        /// Imports or exports mode, then type, then the type-specific configuration. The lexicon
        /// must really be a ConfigurationLexicon, or the cast throws InvalidCastException.
        /// </summary>
        public void ExchangeConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
            var configLexicon = (ConfigurationLexicon)lexicon;
            lexicon.ExchangeConfiguration(container, configLexicon.TriggerMode, TriggerMode, export);
            lexicon.ExchangeConfiguration(container, configLexicon.TriggerType, TriggerType, export);
            TriggerConfiguration.ExchangeConfiguration(lexicon, container, export);
        }

        #endregion

        #region View Model Attributes

        /// <summary>
        /// A change to either of these rebuilds the trigger controls, because the type decides
        /// which settings are shown and the analog source affects how they are shown.
        /// </summary>
        public IEnumerable<IAttribute> AttributesCausingLayoutChange => new IAttribute[] { TriggerType, TriggerConfiguration.AnalogSource };

        /// <summary>
        /// Items are added in this order: type combo box, mode (skipped for Unsupported), the
        /// behavior's own items, then the read-only delay (also skipped for Unsupported).
        /// </summary>
        public void AddTriggerViewModelAttributesForTierTwo(ITierTwoViewModelAttributeBuilder builder)
        {
            var attributeUpdateStrategy = builder.AttributeUpdater;
            var parent = builder.Parent;

            var currentTriggerType = TriggerType.CurrentValue;
            var isSupported = currentTriggerType != NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Unsupported;

            builder.AddItem(TriggerType.CreateEnumViewModelAttribute(attributeUpdateStrategy, parent, Strings.TriggerType, EnumControlType.ComboBox));
            if (isSupported)
            {
                // Immediate and Software always run in Normal mode (see Configure), so the
                // read-only mirror is shown and the mode can't be changed.
                var triggerModeAttribute = TriggerTypeIsImmediateOrSoftware(currentTriggerType) ? TriggerModeReadOnlyAttribute : TriggerMode;
                builder.AddItem(triggerModeAttribute.CreateEnumViewModelAttribute(attributeUpdateStrategy, parent, Strings.TriggerMode, EnumControlType.ComboBox));
            }

            foreach (var viewModelAttribute in CurrentTriggerBehavior.CreateTierTwoViewModelAttributes(attributeUpdateStrategy, parent))
            {
                builder.AddItem(viewModelAttribute);
            }

            if (isSupported)
            {
                builder.AddItem(TriggerDelay.CreateReadOnlyDoubleViewModelAttribute(attributeUpdateStrategy, parent, Strings.TriggerDelay));
            }
        }

        /// <summary>
        /// The current behavior decides which quick controls appear in the settings panel.
        /// </summary>
        public void CreateSettingsPanelTierOneControls(ISettingsPanelViewModelAttributeBuilder builder, IInstrument instrument)
        {
            CurrentTriggerBehavior.AddSettingsPanelViewModelAttributes(builder, this, instrument);
        }

        #endregion

        #region Clustering and Configuration Synchronization

        /// <summary>
        /// Both mode attributes and the force flag are listed, so a synchronized copy also sees the
        /// read-only mirror and pending force requests.
        /// </summary>
        public IEnumerable<IAttribute> CollectSynchronizedAttributes()
        {
            var result = new List<IAttribute>
            {
                TriggerMode,
                TriggerModeReadOnlyAttribute,
                TriggerType,
                TriggerState,
                RunMode,
                TriggerDelay,
                ForceTrigger
            };
            // The configuration's attributes come after the ones owned here.
            result.AddRange(TriggerConfiguration.CollectSynchronizedAttributes());
            return result;
        }

        /// <summary>
        /// Produces name and value pairs in the same order as the tier-two view, and leaves out
        /// mode and delay for an Unsupported type.
        /// </summary>
        public IEnumerable<IAttributeDisplayInformation> CollectAttributesForTestStandExport()
        {
            var result = new List<IAttributeDisplayInformation>
            {
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(TriggerType.CurrentValueAsString, Strings.TriggerTypeFullName)
            };

            var currentTriggerType = TriggerType.CurrentValue;
            var isSupported = TriggerType.CurrentValue != NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Unsupported;
            if (isSupported)
            {
                var triggerModeAttribute = TriggerTypeIsImmediateOrSoftware(currentTriggerType) ? TriggerModeReadOnlyAttribute : TriggerMode;
                result.Add(AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(triggerModeAttribute.CurrentValueAsString, Strings.TriggerMode));
            }

            result.AddRange(CurrentTriggerBehavior.CollectAttributesForTestStandExport());

            if (isSupported)
            {
                result.Add(AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(TriggerDelay.FormattedValueWithUnits, Strings.TriggerDelayFullName));
            }

            return result;
        }

        /// <summary>
        /// The list is built only once, so configuration attributes created after the first call
        /// are not included. Later calls return the same instance.
        /// </summary>
        public IEnumerable<IAttribute> CollectAttributesCausingPersistenceClear()
        {
            if (!_attributesCausingPersistenceClear.Any())
            {
                _attributesCausingPersistenceClear.AddRange(new IAttribute[]
                {
                    ForceTrigger,
                    TriggerMode,
                    TriggerState,
                    RunMode,
                    TriggerDelay,
                    TriggerType,
                });

                _attributesCausingPersistenceClear.AddRange(TriggerConfiguration.CollectAttributesCausingPersistenceClear());
            }

            return _attributesCausingPersistenceClear;
        }

        /// <summary>
        /// Same lazy build as the persistence list, kept in its own list.
        /// </summary>
        public IEnumerable<IAttribute> CollectAttributesCausingAveragingReset()
        {
            if (!_attributesCausingAveragingReset.Any())
            {
                _attributesCausingAveragingReset.AddRange(new IAttribute[]
                {
                    ForceTrigger,
                    TriggerMode,
                    TriggerState,
                    RunMode,
                    TriggerDelay,
                    TriggerType,
                });

                _attributesCausingAveragingReset.AddRange(TriggerConfiguration.CollectAttributesCausingAveragingReset());
            }

            return _attributesCausingAveragingReset;
        }

        /// <summary>
        /// The result and its error text come entirely from the behavior of the current type.
        /// </summary>
        public (bool Result, string ErrorSummary) CanExportToTestStand()
        {
            return CurrentTriggerBehavior.CanExportToTestStand();
        }
        #endregion

        #region Driver Interface

        /// <summary>
        /// Reads type, delay and auto-trigger state from the driver and queues them on
        /// attributeSetter instead of assigning them at once. The availability update is queued as
        /// an action, so it runs after the new type has been applied.
        /// </summary>
        public void Query(IDriverOperations driverOperations, ITerminalsInformation terminalInformation, BatchedAttributeSetter attributeSetter, bool autoSetup)
        {
            driverOperations.QueryTriggerType(out TriggerType driverTriggerType);
            // Rebuilds the digital source choices from the terminals before any setter is queued.
            TriggerConfiguration.CreateOrUpdateDigitalSourceAttribute(terminalInformation);

            // A driver type missing from the attribute's supported values (which already include
            // Unsupported) is shown as Unsupported. The raw driver name is still recorded below.
            var triggerType = TriggerType.SupportedEnumValueInformationPairs.Any(pair => pair.Key == driverTriggerType)
                ? driverTriggerType
                : NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Unsupported;
            attributeSetter.AddSetter(triggerType, TriggerType);
            attributeSetter.AddSetter($"{driverTriggerType}", TriggerConfiguration.DriverTriggerTypeAsString);

            driverOperations.QueryTriggerDelayTime(out double triggerDelay);
            attributeSetter.AddSetter(triggerDelay, TriggerDelay);
            attributeSetter.AddAction(UpdateAvailability, true);

            driverOperations.QueryAutoTrigger(out bool autoTrigger);
            // During a single run, Configure sends Normal to the driver whatever mode the user
            // chose. Reading auto-trigger back here would overwrite the user's Auto with Normal,
            // so mode is not updated then.
            if (RunMode.CurrentValue != NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.RunMode.WaitingOnSingle)
            {
                attributeSetter.AddSetter(
                    autoTrigger
                        ? NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerMode.Auto
                        : NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerMode.Normal,
                    TriggerMode);
                attributeSetter.AddSetter(TriggerMode.CurrentValue, TriggerModeReadOnlyAttribute);
            }

            // Asks the behavior for the type the driver reported, not the attribute's current
            // value, because the new type is only queued at this point.
            _triggerBehaviorForTriggerType[triggerType].Query(driverOperations, attributeSetter);
        }

        /// <summary>
        /// Pushes the settings to the driver. Nothing is sent for an Unsupported type. The mode is
        /// remembered only when the previous type wasn't Immediate or Software, because in those
        /// types it is forced to Normal. For example, AnalogEdge in Auto switched to Immediate
        /// records Auto and forces Normal. A later switch to Window sees Immediate as the previous
        /// type, keeps the recorded Auto and restores it.
        /// </summary>
        public void Configure(IDriverOperations driverOperations, SamplingMode samplingMode, IUpdateInformation updateInformation, bool useDefaultValues, double currentTimePerDiv, IEnumerable<Channel> currentHardwareChannels)
        {
            if (TriggerType.CurrentValue == NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Unsupported)
            {
                return;
            }

            var lastTypeIsImmediateOrSoftware = TriggerTypeIsImmediateOrSoftware(_lastTriggerType);
            var currentTypeIsImmediateOrSoftware = TriggerTypeIsImmediateOrSoftware(TriggerType.CurrentValue);
            if (!lastTypeIsImmediateOrSoftware)
            {
                LastConfiguredTriggerMode = TriggerMode.CurrentValue;
            }

            TriggerMode driverTriggerMode;
            // The default path resets run mode and type, applies the configuration defaults, and
            // tells the driver to auto-trigger. The TriggerMode attribute itself is left
            // untouched.
            if (useDefaultValues)
            {
                RunMode.CurrentValue = NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.RunMode.Running;
                TriggerType.CurrentValue = _defaultTriggerType;
                TriggerConfiguration.ConfigureDefaults(TriggerType.CurrentValue);
                driverTriggerMode = NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerMode.Auto;
            }
            else
            {
                // Random interleaved sampling needs Normal mode, so it overrides the user's choice
                // here.
                if (samplingMode == SamplingMode.RandomInterleavedSampling)
                {
                    TriggerMode.CurrentValue = NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerMode.Normal;
                }

                if (currentTypeIsImmediateOrSoftware)
                {
                    TriggerMode.CurrentValue = NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerMode.Normal;
                }
                else if (lastTypeIsImmediateOrSoftware)
                {
                    TriggerMode.CurrentValue = LastConfiguredTriggerMode;
                }

                // A single acquisition never auto-triggers at the driver, so it waits for a real
                // trigger event whatever the displayed mode.
                driverTriggerMode = RunMode.CurrentValue == NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.RunMode.WaitingOnSingle
                    ? NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerMode.Normal
                    : TriggerMode.CurrentValue;
            }

            // Runs after a defaults reset may have changed the type, so _lastTriggerType and
            // attribute availability are current before the behavior configures the driver.
            UpdateAvailability();

            // Channel aliases are attributes themselves. If any changed in this update, the analog
            // source choices are rebuilt so they show the new names.
            var channelAliases = currentHardwareChannels.Select(channel => channel.Alias);
            if (updateInformation.ChangedDriverAttributes.Intersect<IAttribute>(channelAliases).Any())
            {
                TriggerConfiguration.CreateOrUpdateAnalogSourceAttribute();
            }

            TriggerConfiguration.UpdateTimePerDiv(currentTimePerDiv);
            // Order sent to the driver: trigger type, then the type-specific settings, then
            // auto-trigger on or off.
            driverOperations.ConfigureTriggerType(TriggerType.CurrentValue);
            CurrentTriggerBehavior.Configure(driverOperations);
            driverOperations.ConfigureAutoTrigger(driverTriggerMode == NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerMode.Auto);
        }

        /// <summary>
        /// The state is updated first, then a pending forced trigger is sent once, unless the state
        /// is Stopped. Clearing the flag is queued, like the other driver updates.
        /// </summary>
        public void Execute(IDriverOperations driverOperations, BatchedAttributeSetter attributeSetter, bool autoTriggered, bool fetchCompleted)
        {
            UpdateTriggerState(attributeSetter, autoTriggered, fetchCompleted);
            if (ForceTrigger.CurrentValue && TriggerState.CurrentValue != NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerState.Stopped)
            {
                driverOperations.ForceTrigger();
                attributeSetter.AddSetter(false, ForceTrigger);
            }
        }

        /// <summary>
        /// Registers each added channel under its current source name, then rebuilds the analog
        /// source list. Items that aren't the internal Channel type are skipped.
        /// </summary>
        public void AddTriggerChannelSources(IEnumerable<IChannel> addedChannelList)
        {
            foreach (var channel in addedChannelList.OfType<Channel>())
            {
                var source = channel.Source.CurrentValue;
                TriggerConfiguration.ChannelToTriggerSourceDictionary.Add(new KeyValuePair<string, Channel>(source, channel));
            }

            TriggerConfiguration.CreateOrUpdateAnalogSourceAttribute();
        }

        /// <summary>
        /// Unregisters each removed channel by its source name and rebuilds the analog source list.
        /// Items that aren't the internal Channel type are skipped.
        /// </summary>
        public void RemoveTriggerChannelSources(IEnumerable<IChannel> removedChannelList)
        {
            foreach (var channel in removedChannelList.OfType<Channel>())
            {
                var source = channel.Source.CurrentValue;
                TriggerConfiguration.ChannelToTriggerSourceDictionary.Remove(source);
            }

            TriggerConfiguration.CreateOrUpdateAnalogSourceAttribute();
        }

        /// <summary>
        /// Sets the values directly rather than through a batched setter, so the stopped state and
        /// cleared force flag take effect at once.
        /// </summary>
        public void Stop()
        {
            TriggerState.CurrentValue = NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerState.Stopped;
            ForceTrigger.CurrentValue = false;
        }
        #endregion

        #region IDeviceDiscoveryObserver

        /// <summary>
        /// Adding, removing and updating devices need no trigger changes. Only renames and relinks
        /// change the source names.
        /// </summary>
        public void OnAddDevice(IDeviceManager deviceManager, IDeviceInformation addedDeviceInformation)
        {
        }

        public void OnRemoveDevice(IDeviceManager deviceManager, IDeviceInformation removedDeviceInformation)
        {
        }

        /// <summary>
        /// Source names contain the device name, so they are rewritten from the old name to the new
        /// one.
        /// </summary>
        public void OnRenameDevice(IDeviceManager deviceManager, IDeviceInformation renamedDeviceInformation, string oldName, string newName)
        {
            TriggerConfiguration.UpdateTriggerSourcesForRenamedDevice(oldName, newName);
        }

        public void OnUpdateDevice(IDeviceManager deviceManager, IDeviceInformation updatedDeviceInformation)
        {
        }

        /// <summary>
        /// Relinking channels to another device is handled like a rename of the device name in the
        /// sources.
        /// </summary>
        public void OnChannelsRelinked(IEnumerable<IChannel> channelList, DeviceListInformation deviceListInformation, string oldDeviceName, string newDeviceName)
        {
            TriggerConfiguration.UpdateTriggerSourcesForRenamedDevice(oldDeviceName, newDeviceName);
        }
        #endregion

        #region Behavior

        /// <summary>
        /// Builds one behavior for each type the device reports that is also in
        /// _supportedTriggerTypes, then always adds the Unsupported behavior, so any value of the
        /// type attribute can be looked up.
        /// </summary>
        private static Dictionary<TriggerType, TriggerBehavior> CreateTriggerBehaviorDictionary(ITriggerCapabilities triggerCapabilities, ITriggerConfiguration triggerConfiguration)
        {
            var result = new Dictionary<TriggerType, TriggerBehavior>();
            foreach (var triggerType in triggerCapabilities.TriggerTypes.Where(x => _supportedTriggerTypes.Contains(x)))
            {
                switch (triggerType)
                {
                    case NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.AnalogEdge:
                        result[triggerType] = TriggerBehaviorDelegateFactory.CreateAnalogEdgeBehaviorDelegate(triggerConfiguration);
                        break;
                    case NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Immediate:
                        result[triggerType] = TriggerBehaviorDelegateFactory.CreateImmediateBehaviorDelegate(triggerConfiguration);
                        break;
                    case NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Glitch:
                        result[triggerType] = TriggerBehaviorDelegateFactory.CreateGlitchBehaviorDelegate(triggerConfiguration);
                        break;
                    case NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Hysteresis:
                        result[triggerType] = TriggerBehaviorDelegateFactory.CreateHysteresisBehaviorDelegate(triggerConfiguration);
                        break;
                    case NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Runt:
                        result[triggerType] = TriggerBehaviorDelegateFactory.CreateRuntBehaviorDelegate(triggerConfiguration);
                        break;
                    case NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Digital:
                        result[triggerType] = TriggerBehaviorDelegateFactory.CreateDigitalBehaviorDelegate(triggerConfiguration);
                        break;
                    case NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Width:
                        result[triggerType] = TriggerBehaviorDelegateFactory.CreateWidthBehaviorDelegate(triggerConfiguration);
                        break;
                    case NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Window:
                        result[triggerType] = TriggerBehaviorDelegateFactory.CreateWindowBehaviorDelegate(triggerConfiguration);
                        break;
                    case NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Software:
                        result[triggerType] = TriggerBehaviorDelegateFactory.CreateSoftwareBehaviorDelegate(triggerConfiguration);
                        break;
                }
            }

            result[NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Unsupported] = TriggerBehaviorDelegateFactory.CreateUnsupportedTriggerBehaviorDelegate(triggerConfiguration);
            return result;
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Only Auto and Normal are offered. The access behavior chooses between the editable
        /// attribute and its read-only mirror.
        /// </summary>
        private static IEnumAttribute<TriggerMode> CreateTriggerModeAttribute(AttributeAccessBehavior accessBehavior, string helpSource)
        {
            var enumValuePairs = new Dictionary<TriggerMode, IEnumValueInformation>
            {
                { NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerMode.Auto, new EnumValueInformation(Strings.Auto) },
                { NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerMode.Normal, new EnumValueInformation(Strings.Normal) },
            };

            return AttributeFactory.CreateEnumAttribute(accessBehavior, UpdateBehavior.DoNothing, new HelpSource(helpSource), enumValuePairs,
                DefaultTriggerMode);
        }

        /// <summary>
        /// Read-only to the user. Its value changes only through UpdateTriggerState, Stop and the
        /// constructor default.
        /// </summary>
        private static IEnumAttribute<TriggerState> CreateTriggerStateAttribute()
        {
            var enumValuePairs = new Dictionary<TriggerState, IEnumValueInformation>
            {
                { NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerState.Triggered, new EnumValueInformation(NationalInstruments.InstrumentFramework.Resources.Strings.Triggered) },
                { NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerState.AutoTriggered, new EnumValueInformation(NationalInstruments.InstrumentFramework.Resources.Strings.AutoTriggered) },
                { NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerState.WaitingForTrigger, new EnumValueInformation(NationalInstruments.InstrumentFramework.Resources.Strings.WaitingForTrigger) },
                { NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerState.Stopped, new EnumValueInformation(NationalInstruments.InstrumentFramework.Resources.Strings.Stopped) },
            };

            return AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.AlwaysReadOnly, UpdateBehavior.DoNothing, new HelpSource("Scope.Triggers.TriggerState"),
                enumValuePairs, DefaultTriggerState);
        }

        /// <summary>
        /// Running repeats acquisitions, and WaitingOnSingle marks a single acquisition.
        /// UpdateTriggerState moves to Stopped when a fetch completes in any mode other than
        /// Running.
        /// </summary>
        private static IEnumAttribute<RunMode> CreateRunModeAttribute()
        {
            var enumValuePairs = new Dictionary<RunMode, IEnumValueInformation>
            {
                { NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.RunMode.Running, new EnumValueInformation(Strings.RunNormal) },
                { NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.RunMode.WaitingOnSingle, new EnumValueInformation(Strings.RunOnce) },
            };

            return AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.MonitorModeReadOnly, UpdateBehavior.DoNothing, new HelpSource("Scope.Triggers.RunMode"),
                enumValuePairs, DefaultRunMode);
        }

        /// <summary>
        /// Read-only delay with no range limit, shown in seconds using milli to pico prefixes, in
        /// scientific notation with at most five significant digits.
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

        /// <summary>
        /// These two types give no driver-side trigger event, which is why Configure and the views
        /// force or show Normal mode for them.
        /// </summary>
        private static bool TriggerTypeIsImmediateOrSoftware(TriggerType triggerType) =>
            triggerType == NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Immediate ||
            triggerType == NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Software;

        #endregion

        #region Trigger Type

        /// <summary>
        /// Prefers AnalogEdge. Without it, takes the first type other than Unsupported in the
        /// collection's enumeration order, and falls back to Unsupported if nothing else is
        /// present. For example, keys that hold only Unsupported give Unsupported.
        /// </summary>
        private static TriggerType GetDefaultTriggerType(ICollection<TriggerType> availableTriggerTypes)
        {
            if (!availableTriggerTypes.Contains(NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.AnalogEdge))
            {
                var exceptUnsupported = availableTriggerTypes.Any(triggerType => triggerType != NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Unsupported);
                return exceptUnsupported
                    ? availableTriggerTypes.First(triggerType => triggerType != NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Unsupported)
                    : NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Unsupported;
            }

            return NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.AnalogEdge;
        }

        /// <summary>
        /// Also sets _defaultTriggerType as a side effect, so the constructor gets the default
        /// through this call.
        /// </summary>
        private IEnumAttribute<TriggerType> CreateTriggerTypeAttribute(ITriggerCapabilities triggerCapabilities)
        {
            var enumValuePairs = GetSupportedTriggerTypePairs(triggerCapabilities);
            _defaultTriggerType = GetDefaultTriggerType(enumValuePairs.Keys);
            return AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.MonitorModeReadOnly, UpdateBehavior.DoNothing, new HelpSource("Scope.Triggers.TriggerType"),
                enumValuePairs, _defaultTriggerType);
        }

        /// <summary>
        /// Takes the device types that are also supported here, adds Unsupported, and sorts them by
        /// display text so the menu order matches the translated strings. The result becomes the
        /// attribute's list of values.
        /// </summary>
        private IDictionary<TriggerType, IEnumValueInformation> GetSupportedTriggerTypePairs(ITriggerCapabilities triggerCapabilities)
        {
            return triggerCapabilities.TriggerTypes.Where(x => _supportedTriggerTypes.Contains(x)).Append(NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Unsupported)
                .Select(x => (TriggerType: x, EnumValueInformation: CreateTriggerTypeInformation(x)))
                .OrderBy(x => x.EnumValueInformation.ValueAsString) // ensure the order of translated UI strings matches the order of the enum values.
                .ToDictionary(x => x.TriggerType, x => x.EnumValueInformation);
        }

        /// <summary>
        /// Gives each type the display text for its menu entry. The Unsupported entry can never be
        /// chosen. It is visible only while the last seen type is Unsupported, for instance after
        /// loading a configuration that names it.
        /// </summary>
        private IEnumValueInformation CreateTriggerTypeInformation(TriggerType triggerType)
        {
            switch (triggerType)
            {
                case NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.AnalogEdge:
                    return new EnumValueInformation(Strings.AnalogEdge);
                case NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Window:
                    return new EnumValueInformation(Strings.AnalogWindow);
                case NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Digital:
                    return new EnumValueInformation(Strings.DigitalEdge);
                case NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Glitch:
                    return new EnumValueInformation(Strings.Glitch);
                case NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Hysteresis:
                    return new EnumValueInformation(Strings.Hysteresis);
                case NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Immediate:
                    return new EnumValueInformation(Strings.Immediate);
                case NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Runt:
                    return new EnumValueInformation(Strings.Runt);
                case NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Software:
                    return new EnumValueInformation(Strings.Software);
                case NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Video:
                    return new EnumValueInformation(Strings.Video);
                case NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Width:
                    return new EnumValueInformation(Strings.Width);
                case NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Unsupported:
                    return new EnumValueInformation
                    {
                        Enabled = false,
                        ValueAsString = Strings.UnsupportedTriggerType,

                        // Hide this item until we load a configuration that references TriggerType.Unsupported
                        Hidden = _lastTriggerType != NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerType.Unsupported,
                    };
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// If the current type is still offered, only the entries are refreshed, which updates the
        /// Unsupported entry's hidden flag. Otherwise the default is chosen again and applied
        /// together with the new entries.
        /// </summary>
        private void UpdateTriggerTypeAttribute(ITriggerCapabilities triggerCapabilities)
        {
            var enumValuePairs = GetSupportedTriggerTypePairs(triggerCapabilities);

            if (enumValuePairs.ContainsKey(TriggerType.CurrentValue))
            {
                TriggerType.UpdateSupportedEnumValueInformationPairs(enumValuePairs);
                return;
            }

            _defaultTriggerType = GetDefaultTriggerType(enumValuePairs.Keys);
            TriggerType.UpdateSupportedEnumValueInformationPairsAndValue(enumValuePairs, _defaultTriggerType);
        }
        #endregion

        #region Driver Interface for Update

        /// <summary>
        /// Availability is rebuilt when the type changes, or when an available analog source
        /// differs from the one last seen, and both remembered values are updated.
        /// </summary>
        private void UpdateAvailability()
        {
            var currentType = TriggerType.CurrentValue;
            var typeIsChanging = currentType != _lastTriggerType;
            if (typeIsChanging || (TriggerConfiguration.AnalogSource.Available && TriggerConfiguration.AnalogSource.CurrentValue != _lastAnalogSource))
            {
                TriggerConfiguration.UpdateAttributeAvailability(TriggerType.CurrentValue);
                _lastTriggerType = TriggerType.CurrentValue;
                if (TriggerConfiguration.AnalogSource.Available)
                {
                    _lastAnalogSource = TriggerConfiguration.AnalogSource.CurrentValue;
                }
            }

            // Runs after _lastTriggerType has been updated, so the Unsupported entry's hidden flag
            // follows the new type. For example, leaving Unsupported for AnalogEdge hides that
            // entry again.
            if (typeIsChanging)
            {
                UpdateTriggerTypeAttribute(_triggerCapabilities);
            }
        }

        /// <summary>
        /// The state machine runs once per Execute. A completed fetch shows Triggered or
        /// AutoTriggered, or Stopped once a single run finishes. Stopped moves to
        /// WaitingForTrigger. Any other state is kept for up to IterationsBeforeShowingWaiting
        /// calls without a fetch, then turns into WaitingForTrigger.
        /// </summary>
        private void UpdateTriggerState(BatchedAttributeSetter attributeSetter, bool autoTriggered, bool fetchCompleted)
        {
            var currentRunMode = RunMode.CurrentValue;
            var currentTriggerMode = TriggerMode.CurrentValue;
            TriggerState triggerState;

            if (fetchCompleted)
            {
                // In Running mode, AutoTriggered appears only when the mode is Auto and the driver
                // reports an automatic trigger; otherwise Triggered is shown. Any other run mode
                // means a single acquisition has finished, so the state becomes Stopped.
                _triggeredIterationsCounter = 0;
                // we want to show TriggerState.Triggered where possible. If the trigger type is an
                // immediate trigger, the driver gives no indication that the triggering has taken place.
                triggerState = currentRunMode switch
                {
                    NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.RunMode.Running =>
                        currentTriggerMode == NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerMode.Auto & autoTriggered
                            ? NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerState.AutoTriggered
                            : NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerState.Triggered,
                    _ => NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerState.Stopped,
                };
            }
            else if (TriggerState.CurrentValue == NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerState.Stopped)
            {
                // The first Execute after a stop shows that acquisition is armed and waiting.
                triggerState = NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerState.WaitingForTrigger;
            }
            else if (_triggeredIterationsCounter >= IterationsBeforeShowingWaiting)
            {
                // If there are too few samples to capture the trigger event, then read
                // again, and if we STILL don't show the event, show waiting.
                triggerState = NationalInstruments.InstrumentFramework.Scope.Triggers.Internal.TriggerState.WaitingForTrigger;
            }
            else
            {
                // Keeps the previous state and queues no setter, so a brief gap between fetches
                // does not make the display flicker to waiting.
                _triggeredIterationsCounter++;
                return;
            }

            // The state is queued with the other batched updates, not assigned at once.
            attributeSetter.AddSetter(triggerState, TriggerState);
        }
        #endregion
    }
}
