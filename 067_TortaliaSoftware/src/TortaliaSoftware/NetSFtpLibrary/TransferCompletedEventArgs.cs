using System;
using System.Collections.Generic;

namespace TortaliaSoftware.NetSFtpLibrary
{
    /// <summary>
    /// Passed when a transfer ends, successfully or not; LastException carries the failure.
    /// </summary>
    public class TransferCompletedEventArgs
    {
        /// <summary>
        /// Instantiates a new instance of TransferCompleteEventArges.
        /// </summary>
        /// <param name="ftpInstance">A reference to the SFTP instance of this transfer.</param>
        public TransferCompletedEventArgs(SFTP ftpInstance)
        {
            this.SFtp = ftpInstance;
            LastException = null;
            // Set only for asynchronous operations, which is what makes Retry possible.
            RetryInfo = null;
        }

        /// <summary>
        /// Contains a reference to the SFTP instance for this transfer.
        /// Can be used to call SFTP.ActiveTransfers to retrieve information about other transfers in progress.
        /// </summary>
        public SFTP SFtp { get; set; }

        /// <summary>
        /// Contains the retry action information when the RetryAsync method is called.
        /// </summary>
        internal RetryInfo RetryInfo { get; set; }

        /// <summary>
        /// If an exception occurs it will be available in this property.
        /// </summary>
        public Exception LastException { get; set; }

        /// <summary>
        /// Unique identifier for the operation. This guid is also set in the SFtp.SessionGuid property.
        /// </summary>
        public Guid SessionGuid { get; set; }

        /// <summary>
        /// Custom Object to assist in correlating the async event to your own objects.
        /// </summary>
        public object CustomObject { get; set; }

        /// <summary>
        /// The list of files transfered
        /// </summary>
        public List<TransferInfo> FilesTransfered { get; set; }

        /// <summary>
        /// Retrys the upload or download in an async operation
        /// </summary>
        /// <remarks>Since the underlying API is all async. It is allways possible that another exception occurs in an async call while resolving the current one.</remarks>
        /// <exception cref="System.ApplicationException">RetryInfo is set only for an asynchronous operation.</exception>
        public void Retry()
        {
            // Synchronous calls leave RetryInfo null, so retrying them is rejected.
            if (this.RetryInfo == null)
                throw new ApplicationException("RetryInfo is set only for an asynchronous operation.");

            // Starts another async operation; its outcome arrives through a new completion event,
            // not here.
            this.RetryInfo.Retry();
        }
    }   
}
