// Stand-in for the host framework's NationalInstruments.InstrumentFramework.State namespace: startup behavior.
namespace NationalInstruments.InstrumentFramework.State
{
    /// <summary>Whether an instrument starts running when it is created.</summary>
    public enum StartupBehavior
    {
        Off,
        AlwaysOn,
        AlwaysOnWithTimeout,
    }
}
