namespace NationalInstruments.InstrumentFramework.Scope.Triggers
{
    /// <summary> Specifies whether a width trigger fires on pulses inside or outside the two width thresholds. </summary>
    public enum TriggerWidthCondition
    {
        Within = 0,
        Outside = 1
    }
}
