/*
 * Holds an exclusive writer lock from construction until Dispose, so a using block keeps the lock
 * for exactly its scope.
 */
using System;
using System.Threading;

namespace KellermanSoftware.NetCachingLibrary
{
    /// <summary>
    /// Wrap the lock in a using statement to close at the end
    /// </summary>
    internal class CustomWriterLock : IDisposable
    {
        private ReaderWriterLock _myLock;
        private const int LOCK_TIMEOUT = 60*1000;

        public CustomWriterLock(ReaderWriterLock myLock)
        {
            _myLock = myLock;
            // If the lock isn't granted within 60 seconds this throws, no instance exists, and
            // nothing is released.
            _myLock.AcquireWriterLock(LOCK_TIMEOUT);
        }

        public void Dispose()
        {
            try
            {
                // Release errors are swallowed so leaving the using block never throws.
                _myLock.ReleaseWriterLock();
            }
            catch (Exception)
            {
            }
        }   
    }  
}
