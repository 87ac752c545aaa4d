using System;
using System.Threading;

namespace KellermanSoftware.Caching
{
    /// <summary>
    /// For use in a using() block
    /// </summary>
    internal sealed class CustomReaderLock : IDisposable
    {
        private ReaderWriterLock _lockObject;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="myLock"></param>
        public CustomReaderLock(ReaderWriterLock myLock)
        {
            _lockObject = myLock;
            // Waits up to 60000 ms. On timeout this throws, so the object is never built and a
            // using block never calls Dispose.
            _lockObject.AcquireReaderLock(60000);
        }


        /// <summary>
        /// Releases the lock
        /// </summary>
        public void Dispose()
        {
            // Release failures are swallowed so that disposing never throws out of a using block.
            try
            {
                _lockObject.ReleaseReaderLock();
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
