using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using NationalInstruments.InstrumentFramework.Internal;
using NationalInstruments.InstrumentFramework.Scope.Internal;

namespace NationalInstruments.InstrumentFramework.Scope.Triggers.Internal
{
    /// <summary>
    /// This is the internal interface for <see cref="TriggerConfiguration"/>.
    /// Methods on this interface exist for all the functionalities that we have
    /// exported on <see cref="Scope.ITriggerConfiguration"/>.
    /// </summary>
    internal interface ITriggerConfiguration : IProvideAttributesCausingPersistenceClear,
        IProvideAttributesCausingAveragingReset
    {
        /// <summary>
        /// Provides access to the configured trigger sources for each analog trigger subtype.
        /// </summary>
        IDictionary<string, Channel> ChannelToTriggerSourceDictionary { get; }

        /// <summary>
        /// Gets the analog source attribute.
        /// </summary>
        IEnumAttribute<string> AnalogSource { get; }

        /// <summary>
        /// Gets the digital source attribute.
        /// </summary>
        IEnumAttribute<string> DigitalSource { get; }

        /// <summary>
        /// Gets the trigger edge attribute.
        /// </summary>
        IEnumAttribute<TriggerEdge> Edge { get; }

        /// <summary>
        /// Gets the trigger coupling attribute.
        /// </summary>
        IEnumAttribute<TriggerCoupling> Coupling { get; }

        /// <summary>
        /// Gets the trigger level attribute.
        /// </summary>
        IDoubleAttribute Level { get; }

        /// <summary>
        /// Gets the trigger hysteresis attribute.
        /// </summary>
        IDoubleAttribute Hysteresis { get; }

        /// <summary>
        /// Gets the first threshold level attribute for <see cref="TriggerType.Runt"/>.
        /// </summary>
        IDoubleAttribute RuntThresholdOne { get; }

        /// <summary>
        /// Gets the second threshold level attribute for <see cref="TriggerType.Runt"/>.
        /// </summary>
        IDoubleAttribute RuntThresholdTwo { get; }

        /// <summary>
        /// Gets the first trigger level attribute for <see cref="TriggerType.Window"/>.
        /// </summary>
        IDoubleAttribute WindowLevelOne { get; }

        /// <summary>
        /// Gets the second trigger level attribute for <see cref="TriggerType.Window"/>.
        /// </summary>
        IDoubleAttribute WindowLevelTwo { get; }

        /// <summary>
        /// Gets the trigger type attribute as string which is used to query unsupported triggers.
        /// </summary>
        IStringAttribute DriverTriggerTypeAsString { get; }

        /// <summary>
        /// Collects the attributes that should be synchronized across instruments.
        /// </summary>
        /// <returns>Attributes that should be synchronized across instruments.</returns>
        IEnumerable<IAttribute> CollectSynchronizedAttributes();

        /// <summary>
        /// Exports the trigger configuration to, or imports it from, the given container.
        /// </summary>
        void ExchangeConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export);

        /// <summary>
        /// Brings attribute availability in line with the given trigger type, so that only the
        /// attributes used by that type are offered.
        /// </summary>
        void UpdateAttributeAvailability(TriggerType currentTriggerType);

        /// <summary>
        /// Configures the trigger settings to the default configuration.
        /// </summary>
        void ConfigureDefaults(TriggerType defaultTriggerType);

        /// <summary>
        /// Gets the center level for trigger for only analog trigger types as center level is not supported to be configured for digital edge triggers.
        /// </summary>
        double GetCenterTriggerLevel();

        /// <summary>
        /// Gets the default hysteresis for the trigger configuration.
        /// </summary>
        double GetDefaultHysteresis();

        /// <summary>
        /// Gets the default runt threshold one value for <see cref="TriggerType.Runt"/> trigger.
        /// </summary>
        double GetDefaultRuntThresholdOne();

        /// <summary>
        /// Gets the default runt threshold two value for <see cref="TriggerType.Runt"/> trigger.
        /// </summary>
        double GetDefaultRuntThresholdTwo();

        /// <summary>
        /// Gets the default window level one value for <see cref="TriggerType.Window"/> trigger.
        /// </summary>
        double GetDefaultWindowLevelOne();

        /// <summary>
        /// Gets the default window level two value for <see cref="TriggerType.Window"/> trigger.
        /// </summary>
        double GetDefaultWindowLevelTwo();

        /// <summary>
        /// Creates or updates the analog source attribute.
        /// </summary>
        void CreateOrUpdateAnalogSourceAttribute();

        /// <summary>
        /// Creates or updates the digital source attribute from the given terminals information.
        /// </summary>
        void CreateOrUpdateDigitalSourceAttribute(ITerminalsInformation terminalsInformation);

        /// <summary>
        /// Updates the trigger sources after a device has been renamed.
        /// </summary>
        void UpdateTriggerSourcesForRenamedDevice(string oldDeviceName, string newDeviceName);

        /// <summary>
        /// Updates the trigger configuration for a new time per division.
        /// </summary>
        void UpdateTimePerDiv(double newTimePerDiv);

        /// <summary>
        /// Each trigger type has four members in this interface: Configure, Query,
        /// CreateTierTwoViewModelAttributes and AddSettingsPanelViewModelAttributes. Adding a type
        /// to TriggerType means adding all four, plus a CollectForTestStandExport member.
        /// </summary>
        void ConfigureAnalogEdgeTrigger(IDriverOperations driverOperations);

        /// <summary>
        /// Pushes the immediate trigger settings to the driver through the given driver operations.
        /// </summary>
        void ConfigureImmediateTrigger(IDriverOperations driverOperations);

        /// <summary>
        /// Pushes the glitch trigger settings to the driver through the given driver operations.
        /// </summary>
        void ConfigureGlitchTrigger(IDriverOperations driverOperations);

        /// <summary>
        /// Pushes the hysteresis trigger settings to the driver through the given driver
        /// operations.
        /// </summary>
        void ConfigureHysteresisTrigger(IDriverOperations driverOperations);

        /// <summary>
        /// Digital edge uses DigitalSource rather than AnalogSource, and GetCenterTriggerLevel does
        /// not apply to it.
        /// </summary>
        void ConfigureDigitalEdgeTrigger(IDriverOperations driverOperations);

        /// <summary>
        /// The runt trigger uses RuntThresholdOne and RuntThresholdTwo instead of Level.
        /// </summary>
        void ConfigureRuntTrigger(IDriverOperations driverOperations);

        /// <summary>
        /// Pushes the width trigger settings to the driver through the given driver operations.
        /// </summary>
        void ConfigureWidthTrigger(IDriverOperations driverOperations);

        /// <summary>
        /// The window trigger uses WindowLevelOne and WindowLevelTwo instead of Level.
        /// </summary>
        void ConfigureWindowTrigger(IDriverOperations driverOperations);

        /// <summary>
        /// Pushes the software trigger settings to the driver through the given driver operations.
        /// </summary>
        void ConfigureSoftwareTrigger(IDriverOperations driverOperations);

        /// <summary>
        /// Handles driver trigger types this interface has no specific members for;
        /// DriverTriggerTypeAsString is used to query them.
        /// </summary>
        void ConfigureUnsupportedTrigger(IDriverOperations driverOperations);

        /// <summary>
        /// Query members read settings back from the driver and write them through the batched
        /// setter.
        /// </summary>
        void QueryAnalogEdgeTrigger(IDriverOperations driverOperations, BatchedAttributeSetter attributeSetter);

        void QueryImmediateTrigger(IDriverOperations driverOperations, BatchedAttributeSetter attributeSetter);

        void QueryGlitchTrigger(IDriverOperations driverOperations, BatchedAttributeSetter attributeSetter);

        void QueryHysteresisTrigger(IDriverOperations driverOperations, BatchedAttributeSetter attributeSetter);

        void QueryDigitalEdgeTrigger(IDriverOperations driverOperations, BatchedAttributeSetter attributeSetter);

        void QueryRuntTrigger(IDriverOperations driverOperations, BatchedAttributeSetter attributeSetter);

        void QueryWidthTrigger(IDriverOperations driverOperations, BatchedAttributeSetter attributeSetter);

        void QueryWindowTrigger(IDriverOperations driverOperations, BatchedAttributeSetter attributeSetter);

        void QuerySoftwareTrigger(IDriverOperations driverOperations, BatchedAttributeSetter attributeSetter);

        void QueryUnsupportedTrigger(IDriverOperations driverOperations, BatchedAttributeSetter attributeSetter);

        /// <summary>
        /// Builds the tier-two view model attributes for this trigger type under the given parent
        /// group.
        /// </summary>
        IEnumerable<IViewModelAttribute> CreateAnalogEdgeTriggerTierTwoViewModelAttributes(IAttributeUpdateStrategy attributeUpdateStrategy, IGroupViewModelAttribute parent);

        IEnumerable<IViewModelAttribute> CreateImmediateTriggerTierTwoViewModelAttributes(IAttributeUpdateStrategy attributeUpdateStrategy, IGroupViewModelAttribute parent);

        IEnumerable<IViewModelAttribute> CreateGlitchTriggerTierTwoViewModelAttributes(IAttributeUpdateStrategy attributeUpdateStrategy, IGroupViewModelAttribute parent);

        IEnumerable<IViewModelAttribute> CreateHysteresisTriggerTierTwoViewModelAttributes(IAttributeUpdateStrategy attributeUpdateStrategy, IGroupViewModelAttribute parent);

        IEnumerable<IViewModelAttribute> CreateDigitalEdgeTriggerTierTwoViewModelAttributes(IAttributeUpdateStrategy attributeUpdateStrategy, IGroupViewModelAttribute parent);

        IEnumerable<IViewModelAttribute> CreateRuntTriggerTierTwoViewModelAttributes(IAttributeUpdateStrategy attributeUpdateStrategy, IGroupViewModelAttribute parent);

        IEnumerable<IViewModelAttribute> CreateWidthTriggerTierTwoViewModelAttributes(IAttributeUpdateStrategy attributeUpdateStrategy, IGroupViewModelAttribute parent);

        IEnumerable<IViewModelAttribute> CreateWindowTriggerTierTwoViewModelAttributes(IAttributeUpdateStrategy attributeUpdateStrategy, IGroupViewModelAttribute parent);

        IEnumerable<IViewModelAttribute> CreateSoftwareTriggerTierTwoViewModelAttributes(IAttributeUpdateStrategy attributeUpdateStrategy, IGroupViewModelAttribute parent);

        IEnumerable<IViewModelAttribute> CreateUnsupportedTriggerTierTwoViewModelAttributes(IAttributeUpdateStrategy attributeUpdateStrategy, IGroupViewModelAttribute parent);

        /// <summary>
        /// Adds this trigger type's attributes to the settings panel through the given builder.
        /// </summary>
        void AddAnalogEdgeTriggerSettingsPanelViewModelAttributes(ISettingsPanelViewModelAttributeBuilder builder, TriggerSettings parent, IInstrument instrument);

        void AddImmediateTriggerSettingsPanelViewModelAttributes(ISettingsPanelViewModelAttributeBuilder builder, TriggerSettings parent, IInstrument instrument);

        void AddGlitchTriggerSettingsPanelViewModelAttributes(ISettingsPanelViewModelAttributeBuilder builder, TriggerSettings parent, IInstrument instrument);

        void AddHysteresisTriggerSettingsPanelViewModelAttributes(ISettingsPanelViewModelAttributeBuilder builder, TriggerSettings parent, IInstrument instrument);

        void AddDigitalEdgeTriggerSettingsPanelViewModelAttributes(ISettingsPanelViewModelAttributeBuilder builder, TriggerSettings parent, IInstrument instrument);

        void AddRuntTriggerSettingsPanelViewModelAttributes(ISettingsPanelViewModelAttributeBuilder builder, TriggerSettings parent, IInstrument instrument);

        void AddWidthTriggerSettingsPanelViewModelAttributes(ISettingsPanelViewModelAttributeBuilder builder, TriggerSettings parent, IInstrument instrument);

        void AddWindowTriggerSettingsPanelViewModelAttributes(ISettingsPanelViewModelAttributeBuilder builder, TriggerSettings parent, IInstrument instrument);

        void AddSoftwareTriggerSettingsPanelViewModelAttributes(ISettingsPanelViewModelAttributeBuilder builder, TriggerSettings parent, IInstrument instrument);

        void AddUnsupportedTriggerSettingsPanelViewModelAttributes(ISettingsPanelViewModelAttributeBuilder builder, TriggerSettings parent, IInstrument instrument);

        /// <summary>
        /// Returns the attributes listed when this trigger type is exported to TestStand.
        /// </summary>
        IEnumerable<IAttributeDisplayInformation> CollectAnalogEdgeTriggerAttributesForTestStandExport();

        IEnumerable<IAttributeDisplayInformation> CollectImmediateTriggerAttributesForTestStandExport();

        IEnumerable<IAttributeDisplayInformation> CollectGlitchTriggerAttributesForTestStandExport();

        IEnumerable<IAttributeDisplayInformation> CollectHysteresisTriggerAttributesForTestStandExport();

        IEnumerable<IAttributeDisplayInformation> CollectDigitalEdgeTriggerAttributesForTestStandExport();

        IEnumerable<IAttributeDisplayInformation> CollectRuntTriggerAttributesForTestStandExport();

        IEnumerable<IAttributeDisplayInformation> CollectWidthTriggerAttributesForTestStandExport();

        IEnumerable<IAttributeDisplayInformation> CollectWindowTriggerAttributesForTestStandExport();

        IEnumerable<IAttributeDisplayInformation> CollectSoftwareTriggerAttributesForTestStandExport();

        IEnumerable<IAttributeDisplayInformation> CollectUnsupportedTriggerAttributesForTestStandExport();

        (bool, string) CanExportAnalogTriggerToTestStand();

        (bool, string) CanAlwaysExportTriggerToTestStand();

        (bool, string) CanExportUnsupportedTriggerToTestStand();
    }

    /// <summary>
    /// Trigger behavior for acquisition, either Auto or Normal.
    /// </summary>
    internal enum TriggerMode
    {
        Auto,
        Normal
    }

    /// <summary>
    /// Acquisition run state, either Running or WaitingOnSingle.
    /// </summary>
    internal enum RunMode
    {
        Running,
        WaitingOnSingle
    }
}
