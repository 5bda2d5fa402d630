// Stand-in for the host framework's NationalInstruments.Controls namespace: the work sequencer that runs instrument work in order.
using System;

namespace NationalInstruments.Controls
{
    /// <summary>Runs the instrument's hardware work one item at a time.</summary>
    public interface IWorkSequencer
    {
        void Execute(Action work);
    }

    /// <summary>Runs each work item at once on the calling thread, one at a time.</summary>
    public sealed class WorkSequencer : IWorkSequencer
    {
        private readonly object _sync = new object();

        public void Execute(Action work)
        {
            Verifier.VerifyArgumentIsNotNull(work, nameof(work));
            lock (_sync)
            {
                work();
            }
        }
    }
}
