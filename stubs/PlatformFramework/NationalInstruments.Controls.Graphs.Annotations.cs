// Stand-in for the host framework's NationalInstruments.Controls.Graphs.Annotations namespace: polling operations.
using NationalInstruments.Collections;

namespace NationalInstruments.Controls.Graphs.Annotations
{
    /// <summary>Operations the host polls while the instrument runs: one Execute per poll, GetPollInterval milliseconds apart.</summary>
    public interface IPollingInstrumentOperations<TMemento, TDriverOperations> : IInstrumentOperations<TMemento, TDriverOperations>
    {
        double GetPollInterval(TMemento instrumentMemento);

        void Execute(TMemento instrumentMemento);
    }
}
