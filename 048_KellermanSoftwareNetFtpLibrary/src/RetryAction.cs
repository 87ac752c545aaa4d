namespace KellermanSoftware.NetFtpLibrary
{
    /// <summary>
    /// This enum represents the type of transfer retry
    /// </summary>
    internal enum RetryAction
    {
        /// <summary>
        /// Upload an entire directory
        /// </summary>
        UploadDirectory,

        /// <summary>
        /// Download an entire directory
        /// </summary>
        DownloadDirectory,

        /// <summary>
        /// Upload one file
        /// </summary>
        UploadFile,

        /// <summary>
        /// Upload one stream
        /// </summary>
        UploadStream,

        /// <summary>
        /// Download one file
        /// </summary>
        DownloadFile,

        /// <summary>
        /// Download one  stream
        /// </summary>
        DownloadStream
    }
}
