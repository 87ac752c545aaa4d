/*
 * Checks whether a URL answers by sending a HEAD request through a WebClient subclass that swaps
 * GET for HEAD, so no response body is downloaded. Any exception, such as an error status, a name
 * lookup failure or a malformed URL, makes IsUrlValid return false.
 */
using System;
using System.Net;

namespace KellermanSoftware.NetLinkTracker
{
    internal static class Common
    {
        public static bool IsUrlValid(string url)
        {
            // Enables TLS 1.0, 1.1 and 1.2 for the whole process, because ServicePointManager
            // settings apply to every later request, not just this one.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

            try
            {
                using (var webClient = new MyWebClient())
                {
                    webClient.HeadOnly = true;
                    webClient.DownloadData(url);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private class MyWebClient : WebClient
        {
            public bool HeadOnly { get; set; }

            protected override WebRequest GetWebRequest(Uri address)
            {
                WebRequest req = base.GetWebRequest(address);
                if (HeadOnly && req.Method == "GET")
                {
                    req.Method = "HEAD";
                }
                return req;
            }
        }
    }
}
