// Stand-in for the host framework's NationalInstruments.CxP namespace: run mode information.
namespace NationalInstruments.CxP
{
    /// <summary>Tells the host's polling loop whether a run should end.</summary>
    public interface IRunModeInformation
    {
        bool ShouldStop { get; }
    }
}
