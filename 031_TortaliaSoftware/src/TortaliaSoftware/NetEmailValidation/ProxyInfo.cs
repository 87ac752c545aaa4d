/*
 * Plain holder for proxy settings (type, host, port and credentials) that other code reads when it
 * opens connections; nothing is checked or converted when a value is set.
 */
#region Using

#endregion

namespace TortaliaSoftware.NetEmailValidation
{
    /// <summary>
    ///     Represents a proxy server
    /// </summary>
    public class ProxyInfo
    {
        /// <summary>
        /// No field has an initializer, so until set the type is the enum's zero value, the port is
        /// 0 and the strings are null.
        /// </summary>
        private ProxyType type;
        private string host;
        private int port;
        private string username;
        private string password;

        /// <summary>
        ///     The type of proxy - SOCKS4, SOCKS4a, SOCKS5, HTTP, NONE
        /// </summary>
        public ProxyType Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        ///     IP Address or host name of the server
        /// </summary>
        public string Host
        {
            get { return host; }
            set { host = value; }
        }

        /// <summary>
        ///     The port to use
        /// </summary>
        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        /// <summary>
        ///     Only used with SOCK45 authentication
        /// </summary>
        public string UserName
        {
            get { return username; }
            set { username = value; }
        }

        /// <summary>
        ///     ONly used with SOCKS5 authentication
        /// </summary>
        public string Password
        {
            get { return password; }
            set { password = value; }
        }
    }
}
