// Stand-in for the host framework's NationalInstruments.Controls.Graphs.Internal namespace: driver session operations.
namespace NationalInstruments.Controls.Graphs.Internal
{
    /// <summary>
    /// Session operations a driver utility may offer to the host's instrument operations. The plug-in only passes
    /// them through (InstrumentOperations.CreateSessionOperations), so no member is declared.
    /// </summary>
    public interface ISessionOperations
    {
    }
}
