/*
 * Carries the outcome of an asynchronous transfer to its completion handler: the owning FTP
 * instance, any exception, the files actually moved and an object the caller supplied. RetryInfo,
 * once internal code sets it, lets a handler rerun the same request through Retry.
 */
namespace KellermanSoftware.NetFtpLibrary
{
    /// <summary>
    /// Object passed to the BeginTransfer.Completed delegate upon completion of an async operation
    /// </summary>
    public class TransferCompletedEventArgs
    {
        public TransferCompletedEventArgs(FTP ftpInstance)
        {
            // LastException and RetryInfo start null; FilesTransfered and CustomObject stay unset,
            // and SessionGuid stays Guid.Empty until assigned.
            Ftp = ftpInstance;
            LastException = null;
            RetryInfo = null;
        }

        /// <summary>
        /// A reference to the FTP instance
        /// </summary>
        public FTP Ftp { get; set; }

        /// <summary>
        /// Used internally.  Allows a failed async operation to be retried.
        /// </summary>
        internal RetryInfo RetryInfo { get; set; }

        /// <summary>
        /// If an anync exception occurs the completed event will be raised and this property will hold the exception detail
        /// </summary>
        public System.Exception LastException { get; set; }

        /// <summary>
        /// The session that is being used by this object
        /// </summary>
        public System.Guid SessionGuid { get; set; }

        /// <summary>
        /// Any custom object you want to pass along with your async operation
        /// </summary>
        public object CustomObject { get; set; }

        /// <summary>
        /// List of files that were actually transfered.  This allows the caller to see if the operation was fully performed.
        /// For example a MirrorDown operation without the log option might fail if one file was open.  The list would contain
        /// the the list of files that were actually transferred.
        /// </summary>
        public System.Collections.Generic.List<TransferInfo> FilesTransfered { get; set; }

        /// <summary>
        /// Retries the original request regardless if it was a get or a put
        /// </summary>
        public void Retry()
        {
            // The constructor leaves RetryInfo null, so Retry throws unless internal code has
            // attached one for an asynchronous operation.
            if (RetryInfo == null)
            {
                throw new System.Exception("RetryInfo is set only for an asynchronous operation.");
            }

            RetryInfo.Retry();
        }

    }
}
