namespace TortaliaStores.AutoUpdateFileLogic
{
    /// <summary>
    /// The outcome of FileUpdater.AutoUpdate
    /// </summary>
    public class AutoUpdateResult
    {
        public AutoUpdateStatus Status { get; set; }

        /// <summary>
        /// The exception message when Status is Exception
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// The downloaded file, when Status is OverwrittenFile; the caller copies it over its file
        /// </summary>
        public string DownloadedFilePath { get; set; }
    }
}
