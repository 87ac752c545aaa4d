/*
 * Keeps what is needed to run a transfer again: the owning FTP instance, the kind of action, local
 * and FTP locations, a stream, a filter and a restart offset. Retry switches on Action and calls
 * the matching Retry...Async method on Ftp, passing this object itself, so that method works from
 * whatever fields were set. Action must be set before Retry is called.
 */
using System;
using System.IO;

namespace KellermanSoftware.NetFtpLibrary
{
    /// <summary>
    /// Information needed to retry a transfer
    /// </summary>
    internal class RetryInfo
    {
        /// <summary>
        /// Retry information for the given FTP instance
        /// </summary>
        /// <param name="ftpInstance">FTP instance</param>
        public RetryInfo(FTP ftpInstance)
        {
            Ftp = ftpInstance;
        }

        public FTP Ftp { get; set; }

        public string CurrentDirectory { get; set; }

        public Boolean SubDirectories { get; set; }

        public DirectoryTransferModes Mode { get; set; }

        public object Filter { get; set; }

        public RetryAction? Action { get; set; }

        public string LocalLocation { get; set; }

        public string FtpLocation { get; set; }

        public Stream LocalStream { get; set; }

        public long RestartOffset { get; set; }


        /// <summary>
        /// Run the action again
        /// </summary>
        public void Retry()
        {
            // With no action recorded there is nothing to dispatch, so the call fails at once with
            // ArgumentNullException.
            if (Action == null)
            {
                throw new ArgumentNullException("RetryAction is null");
            }

            switch (Action.Value)
            {
                case RetryAction.UploadDirectory:

                    // Whatever this call returns is not kept or awaited here, so Retry returns
                    // once the call hands back control.
                    Ftp.RetryUploadDirectoryAsync(this);
                    break;

                case RetryAction.DownloadDirectory:
                    Ftp.RetryDownloadDirectoryAsync(this);
                    break;

                case RetryAction.DownloadFile:
                    Ftp.RetryDownloadFileAsync(this);
                    break;

                case RetryAction.DownloadStream:
                    Ftp.RetryDownloadStreamAsync(this);
                    break;

                case RetryAction.UploadFile:
                    Ftp.RetryUploadFileAsync(this);
                    break;

                case RetryAction.UploadStream:
                    Ftp.RetryUploadStreamAsync(this);
                    break;

                // Any RetryAction value without a case here, such as an integer cast to the enum,
                // throws NotSupportedException.
                default:
                    throw new NotSupportedException(string.Format("RetryAction {0} not supported", Action.Value));
            }
        }
    }
}
