// Stand-in for the host framework's NationalInstruments.InstrumentFramework.SystemDesigner namespace: run mode information.
using NationalInstruments.Controls.Graphs;
using NationalInstruments.CxP;

namespace NationalInstruments.InstrumentFramework.SystemDesigner
{
    /// <summary>Run mode information answered by the instrument operations (when they implement IRunModeInformationStrategy).</summary>
    public class RunModeInformation : IRunModeInformation
    {
        private readonly object _operations;

        public RunModeInformation(object operations)
        {
            _operations = operations;
        }

        public bool ShouldStop => _operations is IRunModeInformationStrategy strategy && strategy.ShouldStop;
    }
}
