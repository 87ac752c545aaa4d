using System;
using System.IO;

namespace TortaliaSoftware.NetSFtpLibrary
{
    /// <summary>
    /// Captures everything needed to repeat a failed asynchronous transfer on the same SFTP
    /// instance.
    /// </summary>
    class RetryInfo
    {
        public RetryInfo(SFTP ftpInstance)
        {
            SFtp = ftpInstance; 
        }

        /// <summary>
        /// The SFTP instance that performs the retry
        /// </summary>
        public SFTP SFtp { get; set; }

        /// <summary>
        /// Current directory of the transfer
        /// </summary>
        public string CurrentDirectory { get; set; }

        /// <summary>
        /// Whether sub directories are included
        /// </summary>
        public bool SubDirectories { get; set; }

        /// <summary>
        /// Download directory mode if specified.
        /// </summary>
        public DirectoryTransferModes Mode { get; set; }

        /// <summary>
        /// Filter to pass to direcory call.
        /// </summary>
        public object Filter { get; set; }

        /// <summary>
        /// Which upload or download action should be retried
        /// </summary>
        public RetryAction? Action { get; set; }

        /// <summary>
        /// The local path for the upload or download
        /// </summary>
        public string LocalLocation { get; set; }

        /// <summary>
        /// The remote path for the upload or download
        /// </summary>
        public string FtpLocation { get; set; }

        /// <summary>
        /// Local stream being used
        /// </summary>
        public Stream LocalStream { get; set; }

        /// <summary>
        /// Resume the upload or download. This works only between "retry" attempts and not after a client restart.
        /// </summary>
        public long RestartOffset { get; set; }

        /// <summary>
        /// Retry the command
        /// </summary>
        public void Retry()
        {
            // Action is nullable so an unset action is detected here instead of defaulting to the
            // first enum member.
            if (!Action.HasValue)
                throw new ArgumentNullException("RetryAction is null");

            // Each action maps to its async retry on the SFTP instance, which receives this object
            // with its paths, stream, filter and offset.
            switch (Action.Value)
            {
                case RetryAction.UploadDirectory:
                    SFtp.RetryUploadDirectoryAsync(this);
                    break;
                case RetryAction.DownloadDirectory:
                    SFtp.RetryDownloadDirectoryAsync(this);
                    break;
                case RetryAction.DownloadFile:
                    SFtp.RetryDownloadFileAsync(this);
                    break;
                case RetryAction.DownloadStream:
                    SFtp.RetryDownloadStreamAsync(this);
                    break;
                case RetryAction.UploadFile:
                    SFtp.RetryUploadFileAsync(this);
                    break;
                case RetryAction.UploadStream:
                    SFtp.RetryUploadStreamAsync(this);
                    break;
                default:
                    // Reached only for enum values with no case above.
                    throw new NotSupportedException(string.Format("RetryAction {0} not supported", Action.Value));
            }
        }
    }     
}
