// Stand-in for the host framework's NationalInstruments.Controls.Graphs namespace: run mode strategy.
namespace NationalInstruments.Controls.Graphs
{
    /// <summary>Implemented by instrument operations that decide when a run ends (e.g. a single acquisition).</summary>
    public interface IRunModeInformationStrategy
    {
        bool ShouldStop { get; }
    }
}
