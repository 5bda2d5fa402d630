/*
 * Builds a TriggerBehavior for each trigger type by binding the matching methods of a single
 * ITriggerConfiguration, so every delegate in a result calls back into that object and works on
 * its state. Nothing is invoked here. The arguments follow the record's positional order, and the
 * methods differ only in which trigger-specific members they bind and which export check they
 * pick.
 */
namespace NationalInstruments.InstrumentFramework.Scope.Triggers.Internal;

internal static class TriggerBehaviorDelegateFactory
{
    /// <summary>
    /// Analog edge uses the shared analog export check rather than an edge-specific one. Because
    /// TriggerBehavior is a record, two results built from the same configuration compare equal,
    /// since delegates with the same target and method are equal.
    /// </summary>
    public static TriggerBehavior CreateAnalogEdgeBehaviorDelegate(ITriggerConfiguration triggerConfiguration) =>
        new TriggerBehavior(
            triggerConfiguration.ConfigureAnalogEdgeTrigger,
            triggerConfiguration.QueryAnalogEdgeTrigger,
            triggerConfiguration.CreateAnalogEdgeTriggerTierTwoViewModelAttributes,
            triggerConfiguration.AddAnalogEdgeTriggerSettingsPanelViewModelAttributes,
            triggerConfiguration.CollectAnalogEdgeTriggerAttributesForTestStandExport,
            triggerConfiguration.CanExportAnalogTriggerToTestStand);

    /// <summary>
    /// Immediate triggers take the always-allowed export check instead of the analog check used for
    /// analog edge.
    /// </summary>
    public static TriggerBehavior CreateImmediateBehaviorDelegate(ITriggerConfiguration triggerConfiguration) =>
        new TriggerBehavior(
            triggerConfiguration.ConfigureImmediateTrigger,
            triggerConfiguration.QueryImmediateTrigger,
            triggerConfiguration.CreateImmediateTriggerTierTwoViewModelAttributes,
            triggerConfiguration.AddImmediateTriggerSettingsPanelViewModelAttributes,
            triggerConfiguration.CollectImmediateTriggerAttributesForTestStandExport,
            triggerConfiguration.CanAlwaysExportTriggerToTestStand);

    /// <summary>
    /// Glitch reuses the analog export check, so any change to CanExportAnalogTriggerToTestStand
    /// affects glitch triggers too.
    /// </summary>
    public static TriggerBehavior CreateGlitchBehaviorDelegate(ITriggerConfiguration triggerConfiguration) =>
        new TriggerBehavior(
            triggerConfiguration.ConfigureGlitchTrigger,
            triggerConfiguration.QueryGlitchTrigger,
            triggerConfiguration.CreateGlitchTriggerTierTwoViewModelAttributes,
            triggerConfiguration.AddGlitchTriggerSettingsPanelViewModelAttributes,
            triggerConfiguration.CollectGlitchTriggerAttributesForTestStandExport,
            triggerConfiguration.CanExportAnalogTriggerToTestStand);

    /// <summary>
    /// Hysteresis also shares the analog export check with analog edge and glitch.
    /// </summary>
    public static TriggerBehavior CreateHysteresisBehaviorDelegate(ITriggerConfiguration triggerConfiguration) =>
        new TriggerBehavior(
            triggerConfiguration.ConfigureHysteresisTrigger,
            triggerConfiguration.QueryHysteresisTrigger,
            triggerConfiguration.CreateHysteresisTriggerTierTwoViewModelAttributes,
            triggerConfiguration.AddHysteresisTriggerSettingsPanelViewModelAttributes,
            triggerConfiguration.CollectHysteresisTriggerAttributesForTestStandExport,
            triggerConfiguration.CanExportAnalogTriggerToTestStand);

    /// <summary>
    /// Digital edge pairs its own configure and query methods with the always-allowed export check,
    /// as immediate and software do.
    /// </summary>
    public static TriggerBehavior CreateDigitalBehaviorDelegate(ITriggerConfiguration triggerConfiguration) =>
        new TriggerBehavior(
            triggerConfiguration.ConfigureDigitalEdgeTrigger,
            triggerConfiguration.QueryDigitalEdgeTrigger,
            triggerConfiguration.CreateDigitalEdgeTriggerTierTwoViewModelAttributes,
            triggerConfiguration.AddDigitalEdgeTriggerSettingsPanelViewModelAttributes,
            triggerConfiguration.CollectDigitalEdgeTriggerAttributesForTestStandExport,
            triggerConfiguration.CanAlwaysExportTriggerToTestStand);

    /// <summary>
    /// Runt shares the analog export check.
    /// </summary>
    public static TriggerBehavior CreateRuntBehaviorDelegate(ITriggerConfiguration triggerConfiguration) =>
        new TriggerBehavior(
            triggerConfiguration.ConfigureRuntTrigger,
            triggerConfiguration.QueryRuntTrigger,
            triggerConfiguration.CreateRuntTriggerTierTwoViewModelAttributes,
            triggerConfiguration.AddRuntTriggerSettingsPanelViewModelAttributes,
            triggerConfiguration.CollectRuntTriggerAttributesForTestStandExport,
            triggerConfiguration.CanExportAnalogTriggerToTestStand);

    /// <summary>
    /// Width shares the analog export check.
    /// </summary>
    public static TriggerBehavior CreateWidthBehaviorDelegate(ITriggerConfiguration triggerConfiguration) =>
        new TriggerBehavior(
            triggerConfiguration.ConfigureWidthTrigger,
            triggerConfiguration.QueryWidthTrigger,
            triggerConfiguration.CreateWidthTriggerTierTwoViewModelAttributes,
            triggerConfiguration.AddWidthTriggerSettingsPanelViewModelAttributes,
            triggerConfiguration.CollectWidthTriggerAttributesForTestStandExport,
            triggerConfiguration.CanExportAnalogTriggerToTestStand);

    /// <summary>
    /// Window shares the analog export check; six of the ten methods here bind it.
    /// </summary>
    public static TriggerBehavior CreateWindowBehaviorDelegate(ITriggerConfiguration triggerConfiguration) =>
        new TriggerBehavior(
            triggerConfiguration.ConfigureWindowTrigger,
            triggerConfiguration.QueryWindowTrigger,
            triggerConfiguration.CreateWindowTriggerTierTwoViewModelAttributes,
            triggerConfiguration.AddWindowTriggerSettingsPanelViewModelAttributes,
            triggerConfiguration.CollectWindowTriggerAttributesForTestStandExport,
            triggerConfiguration.CanExportAnalogTriggerToTestStand);

    /// <summary>
    /// Software uses the always-allowed export check, the third method to do so after immediate and
    /// digital.
    /// </summary>
    public static TriggerBehavior CreateSoftwareBehaviorDelegate(ITriggerConfiguration triggerConfiguration) =>
        new TriggerBehavior(
            triggerConfiguration.ConfigureSoftwareTrigger,
            triggerConfiguration.QuerySoftwareTrigger,
            triggerConfiguration.CreateSoftwareTriggerTierTwoViewModelAttributes,
            triggerConfiguration.AddSoftwareTriggerSettingsPanelViewModelAttributes,
            triggerConfiguration.CollectSoftwareTriggerAttributesForTestStandExport,
            triggerConfiguration.CanAlwaysExportTriggerToTestStand);

    /// <summary>
    /// Binds the Unsupported members and is the only method here with its own export check.
    /// </summary>
    public static TriggerBehavior CreateUnsupportedTriggerBehaviorDelegate(ITriggerConfiguration triggerConfiguration) =>
        new TriggerBehavior(
            triggerConfiguration.ConfigureUnsupportedTrigger,
            triggerConfiguration.QueryUnsupportedTrigger,
            triggerConfiguration.CreateUnsupportedTriggerTierTwoViewModelAttributes,
            triggerConfiguration.AddUnsupportedTriggerSettingsPanelViewModelAttributes,
            triggerConfiguration.CollectUnsupportedTriggerAttributesForTestStandExport,
            triggerConfiguration.CanExportUnsupportedTriggerToTestStand);
}
