using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Text;

namespace TortaliaStores.AutoUpdateFileLogic
{
    /// <summary>
    /// Asks the auto update service whether a newer copy of a licensed data file exists
    /// </summary>
    public class WebAutoUpdateServiceClient
    {
        private readonly Uri _serviceUri;

        public WebAutoUpdateServiceClient(Uri serviceUri)
        {
            _serviceUri = serviceUri;
        }

        /// <summary>
        /// Posts the licence and the file's name and date; the service answers with the id of a download link for a
        /// newer file, or nothing when the file is current
        /// </summary>
        public string GetUpdateLinkId(string userName, string licenseKey, string fileName, DateTime fileDate)
        {
            var values = new NameValueCollection
            {
                { "userName", userName },
                { "licenseKey", licenseKey },
                { "fileName", fileName },
                { "fileDate", fileDate.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) }
            };

            using (var client = new WebClient())
            {
                byte[] response = client.UploadValues(_serviceUri, "POST", values);
                return Encoding.UTF8.GetString(response).Trim();
            }
        }
    }
}
