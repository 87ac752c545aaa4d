/*
 * Sends each message as one UTF-8 datagram to an endpoint fixed at construction; nothing connects,
 * so SendTo names the target on each call, and SendMessage and Close lock on the instance.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System;

namespace KellermanSoftware.NetLoggingLibrary.ChainSaw
{
    internal class UdpChainSawHelper : ChainSawHelper
    {
        private Socket _socket;
        private Encoding _encoding;
        private EndPoint _endpoint;

        public UdpChainSawHelper(string url)
            : base(url)
        {
            Uri uri = new Uri(url);

            IPHostEntry ipHostEntry = Dns.GetHostEntry(uri.Host);
            int remotePort = uri.Port;

            // Only the endpoint found here is used; the host lookup and port read just above are
            // not used anywhere. The socket takes the endpoint's address family.
            _endpoint = GetEndpoint(new Uri(url), AddressFamily.Unspecified);
            _socket = new Socket(_endpoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            _encoding = Encoding.UTF8;
        }

        private EndPoint GetEndpoint(Uri uri, AddressFamily addressFamily)
        {
            IPEndPoint endPoint = null;
            // Literal IPv4 or IPv6 hosts are parsed directly, without a DNS lookup.
            if ((uri.HostNameType == UriHostNameType.IPv4) || (uri.HostNameType == UriHostNameType.IPv6))
            {
                endPoint = new IPEndPoint(IPAddress.Parse(uri.Host), uri.Port);
            }
            else
            {
                foreach (IPAddress ipAddress in Dns.GetHostEntry(uri.Host).AddressList)
                {
                    // Unspecified casts to 0, so every address passes; each pass overwrites
                    // endPoint, so for a resolved list of an IPv6 then an IPv4 address the IPv4
                    // one is returned. With no match, null is returned.
                    if ((ipAddress.AddressFamily == addressFamily) || ((int)addressFamily == 0))
                    {
                        endPoint = new IPEndPoint(ipAddress, uri.Port);
                    }
                }
            }

            return endPoint;
        }

        protected override void SendMessage(string text)
        {
            lock (this)
            {
                byte[] bytes = _encoding.GetBytes(text);

                _socket.SendTo(bytes, _endpoint);
            }
        }

        public override void Close()
        {
            lock (this)
            {
                // Errors from closing are swallowed and the field is cleared in finally, so Close
                // does not throw from the socket.
                try
                {
                    _socket.Close();
                }
                catch (Exception)
                {
                }
                finally
                {
                    _socket = null;
                }
            }
        }
    }
}
