// Stand-in for the host framework's NationalInstruments.Controls.Internal.Graphs.Annotations namespace: triggered operations.
using NationalInstruments.Collections;

namespace NationalInstruments.Controls.Internal.Graphs.Annotations
{
    /// <summary>Operations that wait for a trigger and can be cancelled.</summary>
    public interface ITriggeredInstrumentOperations<TMemento, TDriverOperations> : IInstrumentOperations<TMemento, TDriverOperations>
    {
        void Cancel();
    }
}
