/*
 * Holds the parser's public settings and the internal state of its data-file auto-update. The
 * constructor turns on auto-update and caching, builds a service client and a tracked-link
 * downloader from two fixed endpoints, and hands both to a FileUpdater. AutoUpdateStatus reports a
 * value stored by internal code when one exists, and otherwise the updater's live status. The
 * internal On methods raise the three update events, and FileUpdated passes along the status as
 * read when it fires.
 */
using System;
using TortaliaStores.AutoUpdateFileLogic;

namespace TortaliaSoftware.UserAgentParser
{
    public class Configuration
    {
        private AutoUpdateStatus? _customStatus;
        public const string ModelFileName = "User-Agent-Parser.dat";
        internal const int MaxModelFileFormat = 1;

        public Configuration()
        {
            IsAutoUpdateEnabled = true;
            CachingEnabled = true;

            AutoUpdateServiceUri =
                new Uri("http://autoupdate.example/Services/AutoUpdateFile");
            LinkHandlerUri = new Uri("http://autoupdate.example/LinkHandler");

            // The client and downloader are built from the URIs assigned just above, so those
            // assignments must come first.
            var client = new WebAutoUpdateServiceClient(AutoUpdateServiceUri);

            var downloader = new TrackedLinkFileDownloader(LinkHandlerUri);

            FileUpdater = new FileUpdater(client, downloader);
        }

        internal Uri AutoUpdateServiceUri { get; set; }

        internal Uri LinkHandlerUri { get; set; }

        internal FileUpdater FileUpdater { get; set; }

        internal bool IsFileUpdateActive { get; set; }

        internal bool IsOldFileFormat { get; set; }

        internal bool ConfigurationSet { get; set; }

        internal string UserName { get; set; }

        internal string License { get; set; }

        public bool IsAutoUpdateEnabled { get; set; }

        public bool CachingEnabled { get; set; }

        /// <summary>
        /// Static, so one path is shared by every Configuration instance.
        /// </summary>
        public static string ResourcePath { get; set; }

        public AutoUpdateStatus AutoUpdateStatus
        {
            get
            {
                // Once the internal setter has stored a status, that status hides
                // FileUpdater.CurrentStatus; until then the updater's status is read through.
                return _customStatus ?? FileUpdater.CurrentStatus;
            }
            internal set
            {
                _customStatus = value;
            }
        }

        public string AutoUpdateException { get; internal set; }

        public event EventHandler CheckingForUpdate;

        public event EventHandler DownloadingFile;

        public event EventHandler<FileUpdateEventArgs> FileUpdated;

        internal void OnCheckingForUpdate()
        {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot leave a null to invoke.
            var eh = CheckingForUpdate;
            eh?.Invoke(this, EventArgs.Empty);
        }

        internal void OnDownloadingFile()
        {
            var eh = DownloadingFile;
            eh?.Invoke(this, EventArgs.Empty);
        }

        internal void OnFileUpdated()
        {
            var eh = FileUpdated;
            eh?.Invoke(this, new FileUpdateEventArgs(AutoUpdateStatus));
        }
    }
}
