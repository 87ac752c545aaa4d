/*
 * Takes the given Locker in the constructor and releases it in Dispose, so a using block holds the
 * lock for exactly its scope.
 */
using System;

namespace TortaliaSoftware.NinjaWinRTDatabase
{
    internal sealed class Lock : IDisposable
    {
        private readonly Locker _locker;
        public Lock(Locker locker)
        {
            _locker = locker;
            _locker.Lock();
        }

        public void Dispose()
        {          
            if (_locker != null)
            {
                _locker.Unlock();
            }
        }
    }
}
