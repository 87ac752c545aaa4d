/*
 * Lets one holder at a time through a gate. The isAcquired flag, guarded by syncRoot, marks the
 * gate as held: Acquire waits while it is set and then sets it, and Release clears it and pulses
 * syncRoot. The flag is not tied to a thread, so a Release from any caller frees the gate. Open
 * wraps the Acquire and Release pair in a disposable SessionScope.
 */
using System.Threading;
using TortaliaSoftware.NinjaWinRTDatabase.Storages;

namespace TortaliaSoftware.Indexing
{
    internal sealed class SyncGate
    {
        public SessionScope Open()
        {
            return new SessionScope(this);
        }
        private readonly object syncRoot = new object();

        bool isAcquired = false;
        public void Acquire()
        {
            object @lock = null;
            bool lockTaken = false;
            try
            {
                @lock = syncRoot;
                MemoryStorage.EnterLock<object>(@lock, ref lockTaken, 639, 'Ȳ');
                // The loop re-checks the flag after each wake, since another waiter may have taken
                // the gate first.
                while (this.isAcquired)
                {
                    TimeWindow.WaitOnMonitor<object>(syncRoot, 387, 'ƹ');
                }

                this.isAcquired = true;
            }
            finally
            {
                // The monitor is exited only if EnterLock set lockTaken, so a failed entry does
                // not release a lock it never held.
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }

        public void Release()
        {
            object @lock = null;
            bool lockTaken = false;
            try
            {
                @lock = syncRoot;
                MemoryStorage.EnterLock<object>(@lock, ref lockTaken, 938, 'ϧ');
                isAcquired = false;
                LocalFileStorage.PulseObject<object>(syncRoot, 384, 'ǽ');
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }
    }
}
