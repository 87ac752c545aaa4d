/*
 * Settings holder for a proxy: its type, host, port and optional credentials.
 * ConnectionInfoBuilder reads it and treats a null ProxyInfo or ProxyType.None as a direct
 * connection.
 */
namespace TortaliaSoftware.NetSFtpLibrary.Interfaces
{
    public class ProxyInfo
    {
        private ProxyType _type;
        private string _host;
        /// <summary>
        /// Port stays 0 until it is set.
        /// </summary>
        private int _port;
        private string _userName;
        private string _password;

        public ProxyType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public string Host
        {
            get { return _host; }
            set { _host = value; }
        }

        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
    }
}
