/*
 * A non-reentrant lock flag built on Monitor: Lock blocks while another holder has it, Unlock
 * clears the flag and wakes one waiter, and CreateLock wraps the pair in a Lock.
 */
using System.Threading;

namespace TortaliaSoftware.NinjaWinRTDatabase
{
    internal sealed class Locker
    {
        private bool _isLocked;
        private readonly object _locker = new object();

        public Lock CreateLock()
        {
            return new Lock(this);
        }

        public void Lock()
        {
            lock (_locker)
            {
                // Rechecks the flag after each wake-up, because another thread may have taken the
                // lock first.
                while (_isLocked)
                {
                    Monitor.Wait(_locker);
                }
                _isLocked = true;
            }
        }

        public void Unlock()
        {
            lock (_locker)
            {
                _isLocked = false;
                Monitor.Pulse(_locker);
            }
        }

    }
}
