using System;
using System.Threading;

namespace KellermanSoftware.Caching
{
    /// <summary>
    /// For use in a using() block
    /// </summary>
    internal sealed class CustomWriterLock : IDisposable
    {
        private ReaderWriterLock _lockObject;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="myLock">The lock</param>
        public CustomWriterLock(ReaderWriterLock myLock)
        {
            _lockObject = myLock as ReaderWriterLock;
            // Waits up to 60000 ms for exclusive access. On timeout this throws, so Dispose is
            // never reached.
            _lockObject.AcquireWriterLock(60000);
        }


        /// <summary>
        /// Releases the lock
        /// </summary>
        public void Dispose()
        {
            // Release failures are swallowed so that disposing never throws out of a using block.
            try
            {
                _lockObject.ReleaseWriterLock();
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
