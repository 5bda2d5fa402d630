namespace NationalInstruments.InstrumentFramework.Scope.Triggers
{
    /// <summary> Specifies the slope of the signal that triggers the acquisition. </summary>
    public enum TriggerEdge
    {
        Rising = 0,
        Falling = 1
    }
}
