/*
 * Keeps one connected TCP socket to the host and port in the URL and writes each message to it as
 * UTF-8 bytes; SendMessage and Close both lock on the instance so a send and a close don't
 * interleave.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System;

namespace KellermanSoftware.NetLoggingLibrary.ChainSaw
{
    internal class TcpChainSawHelper : ChainSawHelper
    {
        private readonly Encoding _encoding;
        private Socket _socket;

        public TcpChainSawHelper(string url)
            : base(url)
        {
            Uri uri = new Uri(url);

            // An IPv4 address is preferred; otherwise the first resolved address is used, and the
            // socket is created for that address's family.
            IPHostEntry ipHostEntry = Dns.GetHostEntry(uri.Host);
            int remotePort = uri.Port;
            IPAddress address = Array.Find(ipHostEntry.AddressList, a => a.AddressFamily == AddressFamily.InterNetwork) ?? ipHostEntry.AddressList[0];

            _socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

            // Connect runs inside the constructor, so a host that can't be reached makes
            // construction throw and PrepareInstance returns no helper.
            _socket.Connect(new IPEndPoint(address, remotePort));

            _encoding = Encoding.UTF8;
        }

        protected override void SendMessage(string text)
        {
            lock (this)
            {
                byte[] bytes = _encoding.GetBytes(text);
                _socket.Send(bytes);
            }
        }

        public override void Close()
        {
            lock (this)
            {
                // After a close the field is null, so a second Close or Dispose does nothing.
                if (_socket != null && _socket.Connected)
                {
                    _socket.Close();
                    _socket = null;
                }
            }
        }
    }
}
