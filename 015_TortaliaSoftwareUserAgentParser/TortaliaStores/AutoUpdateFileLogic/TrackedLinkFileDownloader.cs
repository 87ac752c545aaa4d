using System;
using System.Net;

namespace TortaliaStores.AutoUpdateFileLogic
{
    /// <summary>
    /// Downloads a file through a tracked link handler, by the link's id
    /// </summary>
    public class TrackedLinkFileDownloader
    {
        private readonly Uri _linkHandlerUri;

        public TrackedLinkFileDownloader(Uri linkHandlerUri)
        {
            _linkHandlerUri = linkHandlerUri;
        }

        public void Download(string linkId, string filePath)
        {
            var uri = new UriBuilder(_linkHandlerUri) { Query = "id=" + Uri.EscapeDataString(linkId) }.Uri;

            using (var client = new WebClient())
            {
                client.DownloadFile(uri, filePath);
            }
        }
    }
}
