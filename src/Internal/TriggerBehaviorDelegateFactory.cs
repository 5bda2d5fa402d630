/*
 * Bundles the five trigger operations that vary by trigger kind, namely driver configuration,
 * driver query, tier-two view-model attributes, settings-panel attributes and TestStand export
 * attributes, into one object whose members are bound to a single TriggerConfiguration. The static
 * factory picks, per trigger kind, which five TriggerConfiguration methods fill those slots, so a
 * caller can hold one TriggerBehaviorDelegate and invoke the same members whatever trigger kind it
 * stands for. Every delegate a factory method creates keeps a reference to the
 * TriggerConfiguration it was given, so later changes to that object's state are visible when the
 * delegates run.
 */
using System.Collections.Generic;
using NationalInstruments.InstrumentFramework.Scope;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// Holds one method per operation slot, each bound to its target instance at creation. Nothing
    /// here checks for null, so a null slot passed to the constructor surfaces only when a caller
    /// invokes that member.
    /// </summary>
    internal sealed class TriggerBehaviorDelegate
    {
        /// <summary>
        /// Pushes the trigger's settings to the driver; it returns nothing, so any result has to be
        /// kept as state on the bound target.
        /// </summary>
        internal delegate void ConfigureTriggerDelegate(IDriverOperations driverOperations);

        /// <summary>
        /// Reads trigger settings back from the driver and hands values to the supplied
        /// BatchedAttributeSetter rather than returning them.
        /// </summary>
        internal delegate void QueryTriggerDelegate(IDriverOperations driverOperations, BatchedAttributeSetter attributeSetter);

        /// <summary>
        /// Builds view-model attributes under the given parent group, using the supplied update
        /// strategy; the result is a lazy or materialized sequence depending on the bound method.
        /// </summary>
        internal delegate IEnumerable<IViewModelAttribute> CreateTierTwoViewModelAttributesDelegate(IAttributeUpdateStrategy attributeUpdateStrategy, IGroupViewModelAttribute parent);

        /// <summary>
        /// Adds attributes through the builder rather than returning them, so its effect depends on
        /// the builder instance passed in.
        /// </summary>
        internal delegate void AddSettingsPanelViewModelAttributesDelegate(ISettingsPanelViewModelAttributeBuilder builder, Triggers parent, IInstrument instrument);

        /// <summary>
        /// Takes no arguments, so whatever it reports has to come from the state of the instance it
        /// is bound to.
        /// </summary>
        internal delegate IEnumerable<IAttributeDisplayInformation> CollectAttributesForTestStandExportDelegate();

        /// <summary>
        /// Stores each delegate as given, with no copying, wrapping or null check; argument order
        /// matches the slot order of the five delegate types above.
        /// </summary>
        internal TriggerBehaviorDelegate(
            ConfigureTriggerDelegate configureTriggerDelegate,
            QueryTriggerDelegate queryTriggerDelegate,
            CreateTierTwoViewModelAttributesDelegate createTierTwoViewModelAttributesDelegate,
            AddSettingsPanelViewModelAttributesDelegate addSettingsPanelViewModelAttributesDelegate,
            CollectAttributesForTestStandExportDelegate collectAttributesForTestStandExportDelegate)
        {
            Configure = configureTriggerDelegate;
            Query = queryTriggerDelegate;
            CreateTierTwoViewModelAttributes = createTierTwoViewModelAttributesDelegate;
            AddSettingsPanelViewModelAttributes = addSettingsPanelViewModelAttributesDelegate;
            CollectAttributesForTestStandExport = collectAttributesForTestStandExportDelegate;
        }

        /// <summary>
        /// These properties are get-only, so the five methods chosen at construction stay fixed for
        /// the lifetime of the object.
        /// </summary>
        internal ConfigureTriggerDelegate Configure { get; }

        internal QueryTriggerDelegate Query { get; }

        internal CreateTierTwoViewModelAttributesDelegate CreateTierTwoViewModelAttributes { get; }

        internal AddSettingsPanelViewModelAttributesDelegate AddSettingsPanelViewModelAttributes { get; }

        internal CollectAttributesForTestStandExportDelegate CollectAttributesForTestStandExport { get; }
    }

    /// <summary>
    /// Every method here follows one pattern: it takes a TriggerConfiguration and binds five of its
    /// instance methods whose names share one trigger-kind word. Adding a trigger kind means adding
    /// the five matching methods to TriggerConfiguration and one factory method here.
    /// </summary>
    internal static class TriggerBehaviorDelegateFactory
    {
         /// <summary>
         /// Binds the AnalogEdge-named configure, query, tier-two, settings-panel and export
         /// methods of the given configuration.
         /// </summary>
         public static TriggerBehaviorDelegate CreateAnalogEdgeBehaviorDelegate(TriggerConfiguration triggerConfiguration) => new TriggerBehaviorDelegate(
            new TriggerBehaviorDelegate.ConfigureTriggerDelegate(triggerConfiguration.ConfigureAnalogEdgeTrigger),
            new TriggerBehaviorDelegate.QueryTriggerDelegate(triggerConfiguration.QueryAnalogEdgeTrigger),
            new TriggerBehaviorDelegate.CreateTierTwoViewModelAttributesDelegate(triggerConfiguration.CreateAnalogEdgeTriggerTierTwoViewModelAttributes),
            new TriggerBehaviorDelegate.AddSettingsPanelViewModelAttributesDelegate(triggerConfiguration.AddAnalogEdgeTriggerSettingsPanelViewModelAttributes),
            new TriggerBehaviorDelegate.CollectAttributesForTestStandExportDelegate(triggerConfiguration.CollectAnalogEdgeTriggerAttributesForTestStandExport));

        /// <summary>
        /// Binds the Immediate-named methods; the resulting object has the same shape as every
        /// other kind, so callers need no special case for it.
        /// </summary>
        public static TriggerBehaviorDelegate CreateImmediateBehaviorDelegate(TriggerConfiguration triggerConfiguration) => new TriggerBehaviorDelegate(
            new TriggerBehaviorDelegate.ConfigureTriggerDelegate(triggerConfiguration.ConfigureImmediateTrigger),
            new TriggerBehaviorDelegate.QueryTriggerDelegate(triggerConfiguration.QueryImmediateTrigger),
            new TriggerBehaviorDelegate.CreateTierTwoViewModelAttributesDelegate(triggerConfiguration.CreateImmediateTriggerTierTwoViewModelAttributes),
            new TriggerBehaviorDelegate.AddSettingsPanelViewModelAttributesDelegate(triggerConfiguration.AddImmediateTriggerSettingsPanelViewModelAttributes),
            new TriggerBehaviorDelegate.CollectAttributesForTestStandExportDelegate(triggerConfiguration.CollectImmediateTriggerAttributesForTestStandExport));

        /// <summary>
        /// Binds the Glitch-named methods of the given configuration in the constructor's slot
        /// order.
        /// </summary>
        public static TriggerBehaviorDelegate CreateGlitchBehaviorDelegate(TriggerConfiguration triggerConfiguration) => new TriggerBehaviorDelegate(
            new TriggerBehaviorDelegate.ConfigureTriggerDelegate(triggerConfiguration.ConfigureGlitchTrigger),
            new TriggerBehaviorDelegate.QueryTriggerDelegate(triggerConfiguration.QueryGlitchTrigger),
            new TriggerBehaviorDelegate.CreateTierTwoViewModelAttributesDelegate(triggerConfiguration.CreateGlitchTriggerTierTwoViewModelAttributes),
            new TriggerBehaviorDelegate.AddSettingsPanelViewModelAttributesDelegate(triggerConfiguration.AddGlitchTriggerSettingsPanelViewModelAttributes),
            new TriggerBehaviorDelegate.CollectAttributesForTestStandExportDelegate(triggerConfiguration.CollectGlitchTriggerAttributesForTestStandExport));

        /// <summary>
        /// Binds the Hysteresis-named methods; like the other factories, it returns a new
        /// TriggerBehaviorDelegate on every call, never a cached one.
        /// </summary>
        public static TriggerBehaviorDelegate CreateHysteresisBehaviorDelegate(TriggerConfiguration triggerConfiguration) => new TriggerBehaviorDelegate(
           new TriggerBehaviorDelegate.ConfigureTriggerDelegate(triggerConfiguration.ConfigureHysteresisTrigger),
           new TriggerBehaviorDelegate.QueryTriggerDelegate(triggerConfiguration.QueryHysteresisTrigger),
           new TriggerBehaviorDelegate.CreateTierTwoViewModelAttributesDelegate(triggerConfiguration.CreateHysteresisTriggerTierTwoViewModelAttributes),
           new TriggerBehaviorDelegate.AddSettingsPanelViewModelAttributesDelegate(triggerConfiguration.AddHysteresisTriggerSettingsPanelViewModelAttributes),
           new TriggerBehaviorDelegate.CollectAttributesForTestStandExportDelegate(triggerConfiguration.CollectHysteresisTriggerAttributesForTestStandExport));

        /// <summary>
        /// Although this method is named Digital, it binds the DigitalEdge-named methods of the
        /// configuration, so those are the methods to change for this behavior.
        /// </summary>
        public static TriggerBehaviorDelegate CreateDigitalBehaviorDelegate(TriggerConfiguration triggerConfiguration) => new TriggerBehaviorDelegate(
            new TriggerBehaviorDelegate.ConfigureTriggerDelegate(triggerConfiguration.ConfigureDigitalEdgeTrigger),
            new TriggerBehaviorDelegate.QueryTriggerDelegate(triggerConfiguration.QueryDigitalEdgeTrigger),
            new TriggerBehaviorDelegate.CreateTierTwoViewModelAttributesDelegate(triggerConfiguration.CreateDigitalEdgeTriggerTierTwoViewModelAttributes),
            new TriggerBehaviorDelegate.AddSettingsPanelViewModelAttributesDelegate(triggerConfiguration.AddDigitalEdgeTriggerSettingsPanelViewModelAttributes),
            new TriggerBehaviorDelegate.CollectAttributesForTestStandExportDelegate(triggerConfiguration.CollectDigitalEdgeTriggerAttributesForTestStandExport));

        /// <summary>
        /// Binds the Runt-named methods of the given configuration.
        /// </summary>
        public static TriggerBehaviorDelegate CreateRuntBehaviorDelegate(TriggerConfiguration triggerConfiguration) => new TriggerBehaviorDelegate(
            new TriggerBehaviorDelegate.ConfigureTriggerDelegate(triggerConfiguration.ConfigureRuntTrigger),
            new TriggerBehaviorDelegate.QueryTriggerDelegate(triggerConfiguration.QueryRuntTrigger),
            new TriggerBehaviorDelegate.CreateTierTwoViewModelAttributesDelegate(triggerConfiguration.CreateRuntTriggerTierTwoViewModelAttributes),
            new TriggerBehaviorDelegate.AddSettingsPanelViewModelAttributesDelegate(triggerConfiguration.AddRuntTriggerSettingsPanelViewModelAttributes),
            new TriggerBehaviorDelegate.CollectAttributesForTestStandExportDelegate(triggerConfiguration.CollectRuntTriggerAttributesForTestStandExport));

        /// <summary>
        /// Binds the Width-named methods of the given configuration.
        /// </summary>
        public static TriggerBehaviorDelegate CreateWidthBehaviorDelegate(TriggerConfiguration triggerConfiguration) => new TriggerBehaviorDelegate(
            new TriggerBehaviorDelegate.ConfigureTriggerDelegate(triggerConfiguration.ConfigureWidthTrigger),
            new TriggerBehaviorDelegate.QueryTriggerDelegate(triggerConfiguration.QueryWidthTrigger),
            new TriggerBehaviorDelegate.CreateTierTwoViewModelAttributesDelegate(triggerConfiguration.CreateWidthTriggerTierTwoViewModelAttributes),
            new TriggerBehaviorDelegate.AddSettingsPanelViewModelAttributesDelegate(triggerConfiguration.AddWidthTriggerSettingsPanelViewModelAttributes),
            new TriggerBehaviorDelegate.CollectAttributesForTestStandExportDelegate(triggerConfiguration.CollectWidthTriggerAttributesForTestStandExport));

        /// <summary>
        /// Binds the Window-named methods of the given configuration.
        /// </summary>
        public static TriggerBehaviorDelegate CreateWindowBehaviorDelegate(TriggerConfiguration triggerConfiguration) => new TriggerBehaviorDelegate(
            new TriggerBehaviorDelegate.ConfigureTriggerDelegate(triggerConfiguration.ConfigureWindowTrigger),
            new TriggerBehaviorDelegate.QueryTriggerDelegate(triggerConfiguration.QueryWindowTrigger),
            new TriggerBehaviorDelegate.CreateTierTwoViewModelAttributesDelegate(triggerConfiguration.CreateWindowTriggerTierTwoViewModelAttributes),
            new TriggerBehaviorDelegate.AddSettingsPanelViewModelAttributesDelegate(triggerConfiguration.AddWindowTriggerSettingsPanelViewModelAttributes),
            new TriggerBehaviorDelegate.CollectAttributesForTestStandExportDelegate(triggerConfiguration.CollectWindowTriggerAttributesForTestStandExport));

        /// <summary>
        /// Binds the Software-named methods of the given configuration.
        /// </summary>
        public static TriggerBehaviorDelegate CreateSoftwareBehaviorDelegate(TriggerConfiguration triggerConfiguration) => new TriggerBehaviorDelegate(
            new TriggerBehaviorDelegate.ConfigureTriggerDelegate(triggerConfiguration.ConfigureSoftwareTrigger),
            new TriggerBehaviorDelegate.QueryTriggerDelegate(triggerConfiguration.QuerySoftwareTrigger),
            new TriggerBehaviorDelegate.CreateTierTwoViewModelAttributesDelegate(triggerConfiguration.CreateSoftwareTriggerTierTwoViewModelAttributes),
            new TriggerBehaviorDelegate.AddSettingsPanelViewModelAttributesDelegate(triggerConfiguration.AddSoftwareTriggerSettingsPanelViewModelAttributes),
            new TriggerBehaviorDelegate.CollectAttributesForTestStandExportDelegate(triggerConfiguration.CollectSoftwareTriggerAttributesForTestStandExport));

        /// <summary>
        /// Binds the Unsupported-named methods, giving a complete five-slot object for this case as
        /// well, so a caller can invoke any member without checking the trigger kind first.
        /// </summary>
        public static TriggerBehaviorDelegate CreateUnsupportedTriggerBehaviorDelegate(TriggerConfiguration triggerConfiguration) => new TriggerBehaviorDelegate(
            new TriggerBehaviorDelegate.ConfigureTriggerDelegate(triggerConfiguration.ConfigureUnsupportedTrigger),
            new TriggerBehaviorDelegate.QueryTriggerDelegate(triggerConfiguration.QueryUnsupportedTrigger),
            new TriggerBehaviorDelegate.CreateTierTwoViewModelAttributesDelegate(triggerConfiguration.CreateUnsupportedTriggerTierTwoViewModelAttributes),
            new TriggerBehaviorDelegate.AddSettingsPanelViewModelAttributesDelegate(triggerConfiguration.AddUnsupportedTriggerSettingsPanelViewModelAttributes),
            new TriggerBehaviorDelegate.CollectAttributesForTestStandExportDelegate(triggerConfiguration.CollectUnsupportedTriggerAttributesForTestStandExport));
    }
}
