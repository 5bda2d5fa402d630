namespace NationalInstruments.InstrumentFramework.Scope.Triggers
{
    /// <summary> Specifies the polarity of the pulse that glitch, runt and width triggers look for. </summary>
    public enum TriggerPolarity
    {
        Positive = 0,
        Negative = 1,
        Either = 2
    }
}
