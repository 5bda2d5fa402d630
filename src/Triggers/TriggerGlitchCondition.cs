namespace NationalInstruments.InstrumentFramework.Scope.Triggers
{
    /// <summary> Specifies whether a glitch trigger fires on pulses wider or narrower than the glitch width. </summary>
    public enum TriggerGlitchCondition
    {
        GreaterThan = 0,
        LessThan = 1
    }
}
