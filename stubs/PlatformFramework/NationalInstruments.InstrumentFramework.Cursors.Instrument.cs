// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Cursors namespace: cursor modes.
namespace NationalInstruments.InstrumentFramework.Cursors
{
    /// <summary>Kinds of cursors a cursor collection offers.</summary>
    public enum Mode
    {
        Vertical,
        Horizontal,
        Time,
        Value,
    }
}
