/*
 * Asks the update service whether a newer copy of a file exists and, if so, downloads it to a new
 * temporary file; the file at filePath is never touched. Status moves from CheckingForUpdate to
 * DownloadingFile, and each step raises its event on the calling thread. A service reply with no
 * link ends with NoUpdateAvailable. Any exception becomes status Exception with its message, and
 * CurrentStatus always ends equal to the returned status.
 */
using System;
using System.IO;

namespace TortaliaStores.AutoUpdateFileLogic
{
    /// <summary>
    /// Checks the auto update service for a newer copy of a file and downloads it to a temporary file
    /// </summary>
    public class FileUpdater
    {
        private readonly WebAutoUpdateServiceClient _client;
        private readonly TrackedLinkFileDownloader _downloader;

        public FileUpdater(WebAutoUpdateServiceClient client, TrackedLinkFileDownloader downloader)
        {
            _client = client;
            _downloader = downloader;
            CurrentStatus = AutoUpdateStatus.NotStarted;
        }

        public AutoUpdateStatus CurrentStatus { get; private set; }

        public event EventHandler CheckingForUpdate;

        public event EventHandler DownloadingFile;

        /// <summary>
        /// Look for a newer copy of filePath for this licence and download it
        /// </summary>
        public AutoUpdateResult AutoUpdate(string userName, string licenseKey, string filePath)
        {
            var result = new AutoUpdateResult();

            try
            {
                CurrentStatus = AutoUpdateStatus.CheckingForUpdate;
                CheckingForUpdate?.Invoke(this, EventArgs.Empty);

                // Only the file name and its last write time in UTC are sent, not its folder.
                string linkId = _client.GetUpdateLinkId(userName, licenseKey, Path.GetFileName(filePath), File.GetLastWriteTimeUtc(filePath));

                if (string.IsNullOrEmpty(linkId))
                {
                    result.Status = AutoUpdateStatus.NoUpdateAvailable;
                }
                else
                {
                    CurrentStatus = AutoUpdateStatus.DownloadingFile;
                    DownloadingFile?.Invoke(this, EventArgs.Empty);

                    // GetTempFileName creates an empty file with a unique name, which Download
                    // then fills. The caller receives its path in DownloadedFilePath.
                    string downloaded = Path.GetTempFileName();
                    _downloader.Download(linkId, downloaded);

                    result.DownloadedFilePath = downloaded;
                    result.Status = AutoUpdateStatus.OverwrittenFile;
                }
            }
            catch (Exception ex)
            {
                result.Status = AutoUpdateStatus.Exception;
                result.Message = ex.Message;
            }

            CurrentStatus = result.Status;
            return result;
        }
    }
}
