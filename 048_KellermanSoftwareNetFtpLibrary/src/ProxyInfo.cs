/*
 * Holds the settings for connecting through a proxy: its type, host, port and credentials. Each is
 * a plain get/set property over a private field with no checks. UserName and Password start as
 * empty strings.
 */
using System;
using KellermanSoftware.Common;

namespace KellermanSoftware.NetFtpLibrary
{
    /// <summary>
    /// Information about a proxy
    /// </summary>
    public class ProxyInfo
    {
        private ProxyType type;

        /// <summary>
        /// The type of proxy
        /// </summary>
        public ProxyType Type
        {
            get { return type; }
            set { type = value; }
        }
        /// <summary>
        /// Null until set, unlike the credential fields, and Port stays zero until set.
        /// </summary>
        private string host;

        public string Host
        {
            get { return host; }
            set { host = value; }
        }
        private int port;

        public int Port
        {
            get { return port; }
            set { port = value; }
        }
        private string username = string.Empty;

        public string UserName
        {
            get { return username; }
            set { username = value; }
        }
        private string password = string.Empty;

        public string Password
        {
            get { return password; }
            set { password = value; }
        }
    }
}
