namespace NationalInstruments.InstrumentFramework.Scope.Triggers.Internal
{
    /// <summary> Represents the trigger state shown to the user. </summary>
    internal enum TriggerState
    {
        Stopped,
        WaitingForTrigger,
        Triggered,
        AutoTriggered
    }
}
