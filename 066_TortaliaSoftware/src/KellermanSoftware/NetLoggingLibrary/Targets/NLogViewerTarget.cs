using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    /// <summary>
    /// This class is used to log through Nlog viewer target
    /// </summary>
    [Serializable]
    public class NLogViewerTarget : BaseTarget, ICloseConnection
    {
        /// <summary>Initializes a new instance of the <see cref="NLogViewerTarget"/> class.</summary>
        public NLogViewerTarget()
        {
            Name = "NLogViewerTarget";
        }

        /// <summary>Gets or sets the URL.</summary>
        /// <value>The URL.</value>
        public string Url { get; set; }

        /// <summary>
        /// The UDP socket
        /// </summary>
        private Socket _socket;
        /// <summary>
        /// The encoding to use
        /// </summary>
        private Encoding _encoding;
        /// <summary>
        /// The URL endpoint
        /// </summary>
        private EndPoint _endpoint;

        /// <summary>Gets the endpoint.</summary>
        /// <param name="uri">The URI.</param>
        /// <param name="addressFamily">The address family.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">URL Host cannot be null or blank</exception>
#pragma warning disable CA1416 // Validate platform compatibility
        private EndPoint GetEndpoint(Uri uri, AddressFamily addressFamily)
        {
            if (uri == null || String.IsNullOrEmpty(uri.Host))
            {
                throw new ArgumentNullException("uri", "URL Host cannot be null or blank");
            }

            IPEndPoint anEndpoint = null;

            if (uri.HostNameType is UriHostNameType.IPv4 or UriHostNameType.IPv6)
            {
                // A literal IP address host skips the DNS lookup.
                anEndpoint = new IPEndPoint(IPAddress.Parse(uri.Host), uri.Port);
            }
            else
            {
                // When several addresses match, the last one in the list wins; if none match, the
                // result is null.
                foreach (IPAddress address in Dns.GetHostEntry(uri.Host).AddressList)
                {
                    if (address.AddressFamily == addressFamily || addressFamily == AddressFamily.Unspecified)
                    {
                        anEndpoint = new IPEndPoint(address, uri.Port);
                    }
                }
            }

            return anEndpoint;
        }
        /// <summary>Logs the message.</summary>
        /// <param name="entry">The entry.</param>
        /// <returns></returns>
        public override bool LogMessage(LogEntry entry)
        {
            // The socket and endpoint are created lazily on the first message, and the endpoint is
            // resolved only once, so a later change to Url has no effect.
            OpenConnection();

            lock (this)
            {
                // The lock serialises sends on the shared socket; each entry goes as one UTF-8
                // datagram.
                _socket.SendTo(_encoding.GetBytes(FormatMessage(entry)), _endpoint);
            }

            return true;
        }

        /// <summary>Closes the connection.</summary>
        public void CloseConnection()
        {
            if (_socket != null)
            {
                _socket.Close();
                // Clearing the field lets the next LogMessage create a fresh socket.
                _socket = null;
            }
        }

        /// <summary>Opens the connection.</summary>
        private void OpenConnection()
        {
            if (_endpoint == null)
            {
                _endpoint = GetEndpoint(new Uri(Url), AddressFamily.Unspecified);
            }

            if (_socket == null)
            {
                _socket = new Socket(_endpoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            }

            _encoding = Encoding.UTF8;
        }
    }
}
