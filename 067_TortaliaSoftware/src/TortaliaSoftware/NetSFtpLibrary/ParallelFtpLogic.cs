using System.Collections.Generic;

namespace TortaliaSoftware.NetSFtpLibrary
{
    /// <summary>
    /// The SFTP sessions that work beside the main one on a transfer; Cancel stops them with it
    /// </summary>
    class ParallelFtpLogic
    {
        private readonly List<SFTP> _workers = new List<SFTP>();

        /// <summary>
        /// Cancels the transfers of the sessions working in parallel
        /// </summary>
        public void ParallelCancel()
        {
            lock (_workers)
            {
                foreach (SFTP worker in _workers)
                    worker.Cancel();
            }
        }
    }
}
