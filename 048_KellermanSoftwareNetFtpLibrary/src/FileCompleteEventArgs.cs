namespace KellermanSoftware.NetFtpLibrary
{
    /// <summary>
    /// Occurs when a file download has completed, especially used
    /// in recursion so the user knows where each individual file is being stored
    /// </summary>
    public class FileCompleteEventArgs
    {
        /// <summary>
        /// The local path where the file was written, paired with its server directory and name.
        /// </summary>
        public string LocalFilePath { get; set; }
        public string FtpDirectory { get; set; }
        public string FtpFilename { get; set; }
    }
}
