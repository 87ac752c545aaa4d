using System;

namespace KellermanSoftware.NetFtpLibrary
{
    /// <summary>
    /// Meta-data about a file transfer. Used for tracking progress
    /// </summary>
    public class TransferInfo
    {
        /// <summary>
        /// Metadata about the remote file
        /// </summary>
        public FTPFileInfo FileInfo { get; set; }

        /// <summary>
        /// Destination file
        /// </summary>
        public String Dest { get; set; }

        /// <summary>
        /// Source file
        /// </summary>
        public String Source { get; set; }
    }
}
