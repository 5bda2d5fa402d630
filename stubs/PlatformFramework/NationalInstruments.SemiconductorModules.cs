// Stand-in for the host framework's NationalInstruments.SemiconductorModules namespace: instrument state.
namespace NationalInstruments.SemiconductorModules
{
    /// <summary>States of an instrument's life cycle (the spelling of Unitialized is the host's).</summary>
    public enum InstrumentState
    {
        Unitialized,
        Stopped,
        Running,
        Closed,
    }
}
