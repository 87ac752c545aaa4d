/*
 * Ties a SyncGate hold to a using block: the constructor acquires the gate, waiting until it is
 * free, and Dispose releases it.
 */
using System;

namespace TortaliaSoftware.Indexing
{ 
    internal sealed class SessionScope : IDisposable
    {
        private readonly SyncGate gate;

        public SessionScope(SyncGate syncGate)
        {
            gate = syncGate;

            gate.Acquire();
        }

        #region IDisposable Members
        public void Dispose()
        {
            if (gate != null)
                gate.Release();
        }

        #endregion
    }
}
