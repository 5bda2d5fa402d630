// Stand-in for the host framework's hardware channel base (the plug-in finds it through
// NationalInstruments.InstrumentFramework.Controls.Menu): a channel bound to a device source.
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Debug;
using NationalInstruments.Scripting;
using NationalInstruments.Shell;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.InstrumentFramework.Controls.Menu
{
    /// <summary>
    /// The host's hardware channel: source attribute (from the device capabilities), device presence, pin/site
    /// configuration, and the configure / exchange entry points that call the plug-in's overrides.
    /// </summary>
    public abstract class HardwareChannel<TDriverOperations, TDeviceCapabilities> : BaseChannel, IHardwareChannel, IHardwareChannelPresence
        where TDeviceCapabilities : NationalInstruments.InstrumentFramework.IDeviceCapabilities
    {
        protected HardwareChannel(HardwareChannelConstructorParameters<TDeviceCapabilities> parameters)
            : base(parameters.Name, parameters.Alias, parameters.Source, parameters.ChannelIndex, parameters.ChannelCollection, parameters.NameValidator, parameters.InstrumentServices)
        {
            DeviceCapabilities = parameters.Capabilities;
            ProductIdentifier = parameters.ProductIdentifier;
            DevicePresence = parameters.DevicePresence;
            PinMapService = InstrumentServices?.QueryService<IPinMapService>()?.FirstOrDefault();
        }

        protected HardwareChannel(HardwareChannel<TDriverOperations, TDeviceCapabilities> clone, IChannelCollection channelCollection)
            : base(clone, channelCollection)
        {
            DeviceCapabilities = clone.DeviceCapabilities;
            ProductIdentifier = clone.ProductIdentifier;
            DevicePresence = clone.DevicePresence;
            PinMapService = clone.PinMapService;
            ActiveFunction = clone.ActiveFunction?.Duplicate();
        }

        public virtual IEnumAttribute<string> ActiveFunction { get; protected set; }

        public DevicePresence DevicePresence { get; private set; }

        public ulong ProductIdentifier { get; }

        public PinSiteConfiguration PinSiteConfiguration { get; protected set; }

        /// <summary>The alias of a hardware channel can always be edited.</summary>
        public bool CanApplyAlias => true;

        /// <summary>With a valid pin map and a chosen site, only channels mapped to that site match the filter.</summary>
        public override bool MatchesUserFilter =>
            PinSiteConfiguration == null || PinMapService == null || !PinMapService.FileIsValid || ChosenSite < 0 || PinSiteConfiguration.MappedToCurrentlySelectedSite;

        public IDeviceDiscoveryNotificationFilter NotificationFilter => DeviceDiscoveryNotificationFilter.AlwaysNotifyAlwaysClearAndUpdateThenResume;

        protected IPinMapService PinMapService { get; }

        protected TDeviceCapabilities DeviceCapabilities { get; }

        /// <summary>Tells which discovered sources belong to this channel.</summary>
        protected virtual Predicate<string> ShouldConsiderSource => source => Source != null && Source.CurrentValue == source;

        protected virtual bool PreventRenamesWhenPidsAreDifferent => false;

        protected virtual bool UpdateSourceDropDownOnForceRename => true;

        protected virtual bool AllowAutomaticSourceSwitchWhenSourceUnsupported => false;

        /// <summary>Writes the channel's configuration to the driver (calls the plug-in's ConfigureChannel).</summary>
        public void Configure(TDriverOperations driverOperations, IUpdateInformation updateInformation, SessionType sessionType)
        {
            ConfigureChannel(driverOperations, null, updateInformation, sessionType);
        }

        public override void OnSiteFilterSettingsChanged(object sender, int chosenSite)
        {
            base.OnSiteFilterSettingsChanged(sender, chosenSite);
            PinSiteConfiguration?.UpdateChosenSite(chosenSite);
        }

        public void OnAddDevice(IDeviceManager deviceManager, IDeviceInformation addedDeviceInformation)
        {
            SetPresenceIfOwnDevice(addedDeviceInformation?.Name, DevicePresence.InSystem);
        }

        public void OnRemoveDevice(IDeviceManager deviceManager, IDeviceInformation removedDeviceInformation)
        {
            SetPresenceIfOwnDevice(removedDeviceInformation?.Name, DevicePresence.Missing);
        }

        /// <summary>A renamed device: the source keeps its channel and takes the new device name.</summary>
        public void OnRenameDevice(IDeviceManager deviceManager, IDeviceInformation renamedDeviceInformation, string oldName, string newName)
        {
            if (Source == null || !string.Equals(Source.CurrentValue.GetDeviceNameFromChannelSource(), oldName, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            var renamed = newName + "/" + Source.CurrentValue.GetChannelNameFromChannelSource();
            Source.UpdateSupportedEnumValuePairsAndValue(GetSourcePairs(renamed), renamed);
            OnDiscoveredChannelsChanged();
        }

        public void OnUpdateDevice(IDeviceManager deviceManager, IDeviceInformation updatedDeviceInformation)
        {
            if (updatedDeviceInformation != null)
            {
                SetPresenceIfOwnDevice(updatedDeviceInformation.Name, updatedDeviceInformation.DevicePresence);
            }

            UpdateSourceAttribute();
        }

        /// <summary>Pin-aware preferences changed (pin map shown or hidden); the channel keeps its pin/site configuration.</summary>
        public virtual void OnPinSiteAwarePreferencesChanged(object sender)
        {
        }

        private void SetPresenceIfOwnDevice(string deviceName, DevicePresence devicePresence)
        {
            if (Source != null && deviceName != null && ShouldConsiderSource(Source.CurrentValue)
                && string.Equals(Source.CurrentValue.GetDeviceNameFromChannelSource(), deviceName, StringComparison.OrdinalIgnoreCase))
            {
                ((IHardwareChannelPresence)this).SetDevicePresence(devicePresence);
            }
        }

        void IHardwareChannelPresence.SetDevicePresence(DevicePresence devicePresence)
        {
            if (DevicePresence != devicePresence)
            {
                DevicePresence = devicePresence;
                OnDiscoveredChannelsChanged();
            }
        }

        /// <summary>Adds the channel's alias to the first tier of the settings panel.</summary>
        protected void AddChannelNameToTier1SettingsPanel(ISettingsPanelViewModelAttributeBuilder builder)
        {
            Verifier.VerifyArgumentIsNotNull(builder, nameof(builder));
            builder.AddItem(Alias.CreateReadOnlyStringViewModelAttribute(builder.AttributeUpdater, builder.Parent, string.Empty, StringControlType.Label, ViewModelAttributeOptions.NoBinding));
        }

        /// <summary>Creates the source attribute, its choices being the device's sources.</summary>
        protected IEnumAttribute<string> CreateSourceAttribute(string source, UpdateBehavior updateBehavior)
        {
            return AttributeFactory.CreateEnumAttribute(
                AttributeAccessBehavior.MonitorModeReadOnly,
                updateBehavior,
                new HelpSource("Channel.Source"),
                GetSourcePairs(source),
                source);
        }

        /// <summary>Refreshes the source choices from the device, keeping the current source.</summary>
        protected void UpdateSourceAttribute()
        {
            if (Source == null)
            {
                return;
            }

            Source.UpdateSupportedEnumValuePairsAndValue(GetSourcePairs(Source.CurrentValue), Source.CurrentValue);
        }

        protected virtual IEnumerable<string> GetSupportedSources()
        {
            return DeviceCapabilities?.Sources ?? Enumerable.Empty<string>();
        }

        protected virtual void OnDiscoveredChannelsChanged()
        {
        }

        protected abstract void ConfigureChannel(TDriverOperations driverOperations, SourceSearchNotificationHandler handler, IUpdateInformation updateInformation, SessionType preferredSessionType);

        protected virtual IEnumerable<IAttribute> CollectSynchronizedHardwareChannelAttributes()
        {
            return Enumerable.Empty<IAttribute>();
        }

        protected virtual void ExchangeHardwareChannelConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
        }

        protected override IPinSiteConfiguration GetPinSiteConfiguration()
        {
            return PinSiteConfiguration;
        }

        protected sealed override IEnumerable<IAttribute> CollectSynchronizedChannelAttributes()
        {
            var attributes = new List<IAttribute>();
            if (ActiveFunction != null)
            {
                attributes.Add(ActiveFunction);
            }

            attributes.AddRange(CollectSynchronizedHardwareChannelAttributes() ?? Enumerable.Empty<IAttribute>());
            return attributes;
        }

        protected sealed override void ExchangeChannelConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
            ExchangeHardwareChannelConfiguration(lexicon, container, export);
        }

        private IDictionary<string, string> GetSourcePairs(string current)
        {
            var pairs = new Dictionary<string, string>();
            foreach (var source in GetSupportedSources())
            {
                pairs[source] = source;
            }

            if (!string.IsNullOrEmpty(current) && !pairs.ContainsKey(current))
            {
                pairs[current] = current;
            }

            return pairs;
        }
    }
}
