#region Using

using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

#endregion

namespace TortaliaSoftware.NetEmailValidation.Proxy
{
    /// <summary>
    ///     A TCP connection to a mail server, straight or tunnelled through a SOCKS4, SOCKS5 or HTTP proxy.
    ///     The socket logic follows the FTP library's ProxySocket (048), which is bound to its FTP client.
    /// </summary>
    internal class ProxySocket
    {
        #region Class Members

        private readonly bool _keepAlive;
        private readonly int _sendTimeout;
        private readonly int _receiveTimeout;
        private Socket _socket;
        private NetworkStream _stream;
        private StreamReader _reader;
        private bool _closed = true;

        #endregion

        #region Properties

        /// <summary>
        ///     True if the socket is connected
        /// </summary>
        public bool Connected => _socket != null && _socket.Connected;

        #endregion

        #region Construction

        /// <summary>
        ///     Initialize the proxy socket
        /// </summary>
        /// <param name="keepAlive">Send keep-alive packets on the connection</param>
        /// <param name="sendTimeout">Milliseconds for connecting and for each send</param>
        /// <param name="receiveTimeout">Milliseconds for each receive</param>
        public ProxySocket(bool keepAlive, int sendTimeout, int receiveTimeout)
        {
            _keepAlive = keepAlive;
            _sendTimeout = sendTimeout;
            _receiveTimeout = receiveTimeout;
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Connects to a remote host, through the proxy when one is given
        /// </summary>
        /// <param name="host">Host name or IP address</param>
        /// <param name="port">Port number</param>
        /// <param name="proxy">Proxy information, null or ProxyType.None for none</param>
        /// <param name="prepareSocket">True to create the line reader on the connection</param>
        /// <param name="localEndPoint">Local end point to bind to, null for any</param>
        /// <returns>The remote end point</returns>
        public IPEndPoint Connect(string host, int port, ProxyInfo proxy, bool prepareSocket, IPEndPoint localEndPoint)
        {
            IPEndPoint endPoint = new IPEndPoint(ResolveHostName(host), port);

            if (proxy == null || proxy.Type == ProxyType.None)
            {
                ConnectHelper(endPoint, prepareSocket, localEndPoint);
                return endPoint;
            }

            ConnectHelper(new IPEndPoint(ResolveHostName(proxy.Host), proxy.Port), prepareSocket, localEndPoint);

            switch (proxy.Type)
            {
                case ProxyType.Socks4:
                    Socks4Connect(endPoint);
                    break;
                case ProxyType.Socks5:
                    Socks5Connect(endPoint, proxy);
                    break;
                case ProxyType.Http:
                    HttpConnect(endPoint, proxy);
                    break;
            }

            return endPoint;
        }

        /// <summary>
        ///     Closes the connection
        /// </summary>
        public void Close()
        {
            if (_closed)
            {
                return;
            }

            _closed = true;
            _reader?.Dispose();
            _stream?.Dispose();
            _socket?.Dispose();
        }

        /// <summary>
        ///     Sends data to the remote host
        /// </summary>
        /// <returns>The number of bytes sent</returns>
        public int Send(byte[] buffer, int offset, int size)
        {
            if (_closed)
            {
                throw new ConnectionException(ConnectionStatus.NotConnected);
            }

            _stream.Write(buffer, offset, size);
            return size;
        }

        /// <summary>
        ///     Reads a text line from the connection
        /// </summary>
        /// <returns>The line without its end, null at the end of the stream</returns>
        public string ReadLine()
        {
            if (_closed)
            {
                throw new ConnectionException(ConnectionStatus.NotConnected);
            }

            if (_reader == null)
            {
                _reader = new StreamReader(_stream, Encoding.ASCII, false);
            }

            return _reader.ReadLine();
        }

        /// <summary>
        ///     Resolve a host name, the local names to the IPv4 loopback address
        /// </summary>
        private static IPAddress ResolveHostName(string host)
        {
            try
            {
                return Util.ResolveHostName(host);
            }
            catch (Exception e)
            {
                throw new ConnectionException(ConnectionStatus.CannotResolve, e, host);
            }
        }

        private void ConnectHelper(IPEndPoint endPoint, bool prepareSocket, IPEndPoint localEndPoint)
        {
            _socket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            _closed = false;

            try
            {
                if (localEndPoint != null)
                {
                    _socket.Bind(localEndPoint);
                }

                // A non-blocking connect, waited for by polling: the validation runs on thread pool threads,
                // which a task-based connect would need to complete on
                _socket.Blocking = false;

                try
                {
                    _socket.Connect(endPoint);
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.WouldBlock || e.SocketErrorCode == SocketError.InProgress)
                {
                }

                bool ready = _socket.Poll(_sendTimeout * 1000, SelectMode.SelectWrite);
                int error = (int)_socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Error);

                if (error != 0)
                {
                    throw new SocketException(error);
                }

                if (!ready)
                {
                    Close();
                    throw new ConnectionException(ConnectionStatus.CannotConnect, endPoint);
                }

                _socket.Blocking = true;
            }
            catch (SocketException e)
            {
                Close();
                throw new ConnectionException(ConnectionStatus.CannotConnect, e, endPoint);
            }

            _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, _keepAlive);
            _stream = new NetworkStream(_socket) { ReadTimeout = _receiveTimeout, WriteTimeout = _sendTimeout };

            if (prepareSocket)
            {
                _reader = new StreamReader(_stream, Encoding.ASCII, false);
            }
        }

        private void Socks4Connect(IPEndPoint point)
        {
            byte[] buffer = new byte[4096];
            string user = Environment.UserName ?? string.Empty;

            buffer[0] = 4; // version
            buffer[1] = 1; // connect
            buffer[2] = (byte)(point.Port >> 8);
            buffer[3] = (byte)point.Port;

            // a SOCKS4 request carries an IPv4 address only
            if (point.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new ConnectionException(ConnectionStatus.ProxyError, point);
            }

            point.Address.GetAddressBytes().CopyTo(buffer, 4);
            int bytes = 8 + Encoding.ASCII.GetBytes(user, 0, user.Length, buffer, 8);
            buffer[bytes++] = 0;

            // Reply: VN 0, CD 90 = granted
            ProxyTalk(buffer, bytes, 0, 90, 8);
        }

        private void Socks5Connect(IPEndPoint point, ProxyInfo proxy)
        {
            byte[] buffer = new byte[4096];
            bool userPass = !string.IsNullOrEmpty(proxy.UserName) && !string.IsNullOrEmpty(proxy.Password);

            // Method selection: no authentication, or user name and password
            buffer[0] = 5;
            buffer[1] = 1;
            buffer[2] = (byte)(userPass ? 2 : 0);
            ProxyTalk(buffer, 3, 5, buffer[2], 2);

            if (userPass)
            {
                int bytes = 0;
                buffer[bytes++] = 1;
                buffer[bytes++] = (byte)proxy.UserName.Length;
                bytes += Encoding.ASCII.GetBytes(proxy.UserName, 0, proxy.UserName.Length, buffer, bytes);
                buffer[bytes++] = (byte)proxy.Password.Length;
                bytes += Encoding.ASCII.GetBytes(proxy.Password, 0, proxy.Password.Length, buffer, bytes);
                ProxyTalk(buffer, bytes, 1, 0, 2);
            }

            // Connect to an IPv4 or an IPv6 address
            byte[] address = point.Address.GetAddressBytes();
            buffer[0] = 5;
            buffer[1] = 1;
            buffer[2] = 0;
            buffer[3] = (byte)(point.AddressFamily == AddressFamily.InterNetworkV6 ? 4 : 1);
            address.CopyTo(buffer, 4);
            buffer[4 + address.Length] = (byte)(point.Port >> 8);
            buffer[5 + address.Length] = (byte)point.Port;
            ProxyTalk(buffer, 6 + address.Length, 5, 0, 4);
        }

        /// <summary>
        ///     Sends a proxy request and checks the version and status bytes of the reply, reading the reply alone
        ///     (the server's first line may follow it at once)
        /// </summary>
        private void ProxyTalk(byte[] buffer, int bytes, int version, int code, int replyLength)
        {
            Send(buffer, 0, bytes);
            ReadExactly(buffer, replyLength);

            if (buffer[0] != version || buffer[1] != code)
            {
                throw new ConnectionException(ConnectionStatus.ProxyError, buffer[1].ToString());
            }

            // A SOCKS5 connect reply ends with the bound address: IPv4, a name or IPv6, then the port
            if (version == 5 && replyLength == 4)
            {
                int rest = buffer[3] == 1 ? 4 : buffer[3] == 4 ? 16 : ReadExactly(buffer, 1)[0];
                ReadExactly(buffer, rest + 2);
            }
        }

        private byte[] ReadExactly(byte[] buffer, int length)
        {
            for (int read = 0; read < length;)
            {
                int received = _stream.Read(buffer, read, length - read);

                if (received <= 0)
                {
                    throw new ConnectionException(ConnectionStatus.ProxyError, "no reply");
                }

                read += received;
            }

            return buffer;
        }

        private void HttpConnect(IPEndPoint point, ProxyInfo proxy)
        {
            StringBuilder request = new StringBuilder();
            request.Append($"CONNECT {point} HTTP/1.0\r\n");

            if (!string.IsNullOrEmpty(proxy.UserName) && !string.IsNullOrEmpty(proxy.Password))
            {
                byte[] credentials = Encoding.ASCII.GetBytes($"{proxy.UserName}:{proxy.Password}");
                request.Append($"Proxy-Authorization: Basic {Convert.ToBase64String(credentials)}\r\n");
            }

            request.Append($"Host: {point}\r\n\r\n");
            byte[] data = Encoding.ASCII.GetBytes(request.ToString());
            Send(data, 0, data.Length);

            string status = ReadLine();
            string line;

            while ((line = ReadLine()) != null && line.Length > 0)
            {
            }

            Match match = Regex.Match(status ?? string.Empty, @"^HTTP/1\.\d\s+(\d{3})\s*(.*)");

            if (!match.Success || match.Groups[1].Value != "200")
            {
                throw new ConnectionException(ConnectionStatus.ProxyError, status);
            }
        }

        #endregion
    }
}
