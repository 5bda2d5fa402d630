namespace NationalInstruments.InstrumentFramework.Scope.Triggers
{
    /// <summary> Specifies whether a window trigger fires when the signal enters or leaves the window between the two levels. </summary>
    public enum TriggerWindowCondition
    {
        Entering = 0,
        Leaving = 1
    }
}
