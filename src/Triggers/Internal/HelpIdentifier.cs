/*
 * Gives each trigger setting and trigger command a constant dotted string, listed alphabetically
 * by constant name. The values mix two areas: Scope.Trigger. for per-setting fields, and
 * Scope.Triggers. for force trigger, delay, mode, run mode, state and type. Callers must use the
 * exact string rather than a rebuilt prefix. The class shares its name with
 * Scope.Internal.HelpIdentifier, so a file importing both namespaces must qualify it.
 */
namespace NationalInstruments.InstrumentFramework.Scope.Triggers.Internal
{
    /// <summary>Helpcontext for the Triggers subsystem.</summary>
    internal static class HelpIdentifier
    {
        public const string DriverTriggerTypeAsString = "Scope.Trigger.DriverTriggerTypeAsString";
        public const string ForceTrigger = "Scope.Triggers.ForceTrigger";
        public const string TriggerAnalogSource = "Scope.Trigger.AnalogSource";
        public const string TriggerCoupling = "Scope.Trigger.Coupling";
        public const string TriggerDelay = "Scope.Triggers.TriggerDelay";
        public const string TriggerDigitalSource = "Scope.Trigger.DigitalSource";
        public const string TriggerExternalInputImpedance = "Scope.Trigger.ExternalInputImpedance";
        public const string TriggerGlitchCondition = "Scope.Trigger.GlitchCondition";
        public const string TriggerGlitchWidth = "Scope.Trigger.GlitchWidth";
        public const string TriggerHysteresis = "Scope.Trigger.Hysteresis";
        public const string TriggerLevel = "Scope.Trigger.Level";
        public const string TriggerMode = "Scope.Triggers.TriggerMode";
        /// <summary>
        /// The value ends in ReadOnlyAttribute, so it differs from the constant name, and it is a
        /// separate key from TriggerMode.
        /// </summary>
        public const string TriggerModeReadOnly = "Scope.Triggers.TriggerModeReadOnlyAttribute";
        public const string TriggerPolarity = "Scope.Trigger.TriggerPolarity";
        public const string TriggerRunMode = "Scope.Triggers.RunMode";
        public const string TriggerRuntThresholdOne = "Scope.Trigger.RuntThresholdOne";
        public const string TriggerRuntThresholdTwo = "Scope.Trigger.RuntThresholdTwo";
        /// <summary>
        /// This value has no Trigger or Triggers area segment, only Scope.TriggerSetFiftyPercent.
        /// </summary>
        public const string TriggerSetFiftyPercent = "Scope.TriggerSetFiftyPercent";
        public const string TriggerSlope = "Scope.Trigger.Slope";
        public const string TriggerState = "Scope.Triggers.TriggerState";
        public const string TriggerType = "Scope.Triggers.TriggerType";
        public const string TriggerWidthCondition = "Scope.Trigger.WidthCondition";
        public const string TriggerWidthThresholdOne = "Scope.Trigger.WidthThresholdOne";
        public const string TriggerWidthThresholdTwo = "Scope.Trigger.WidthThresholdTwo";
        public const string TriggerWindowLevelOne = "Scope.Trigger.WindowLevelOne";
        public const string TriggerWindowLevelTwo = "Scope.Trigger.WindowLevelTwo";
        public const string TriggerWindowMode = "Scope.Trigger.WindowMode";
    }
}
