// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Dataflow.ComponentModel namespace: graph division counts.
namespace NationalInstruments.InstrumentFramework.Dataflow.ComponentModel
{
    /// <summary>Number of divisions of a graph's axes.</summary>
    public interface IDivisionInformation
    {
        double HorizontalDivisions { get; }

        int VerticalDivisions { get; }
    }
}
