#region USING DIRECTIVES

using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;

#endregion

namespace KellermanSoftware.NetFtpLibrary.Sockets
{
    /// <summary>
    ///     Represents a proxy socket which can be used to tunnel a regular TCP socket connection
    ///     through an intermediate proxy SOCKS server.
    /// </summary>
    /// <remarks>
    ///     Supports SOCKSv5, SOCKSv4, and HTTP 1.1 proxying.
    /// </remarks>
    /// <seealso href="ftp://ftp.rfc-editor.org/in-notes/rfc1928.txt">RFC 1928: SOCKS Protocol Version 5</seealso>
    /// <seealso href="http://archive.socks.permeo.com/protocol/socks4.protocol">SOCKS: A protocol for TCP proxy across firewalls</seealso>
    internal class ProxySocket
    {
        #region CLASS MEMBERS

        private static bool _debugSsl;
        private Socket _socket;
        private NetworkStream _stream;
        private StreamReader _reader;
        private StreamWriter _writer;
        private SslStream _sslStream;
        private StreamReader _sslReader;
        private StreamWriter _sslWriter;
        private readonly FTP _ftp;
        private const int bytesperlong = 4;
        private const int bitsperbyte = 8;
        private string _host = string.Empty;
        private bool closed = true;

        #endregion

        #region PROPERTIES

        /// <summary>
        ///     True if the end of the stream has been reached or the stream cannot be read
        /// </summary>
        public bool EndOfStream
        {
            get
            {
                try
                {
                    return EnableSsl ? _sslReader.EndOfStream : _reader.EndOfStream;
                }
                catch (Exception)
                {
                    return true;
                }
            }
        }

        /// <summary>
        ///     Use the SSL stream for reading and writing
        /// </summary>
        public bool EnableSsl { get; set; }

        /// <summary>
        ///     The local endpoint of the socket
        /// </summary>
        public IPEndPoint LocalEndPoint => _socket.LocalEndPoint as IPEndPoint;

        /// <summary>
        ///     The remote endpoint of the socket
        /// </summary>
        public IPEndPoint RemoteEndPoint => _socket.RemoteEndPoint as IPEndPoint;

        /// <summary>
        ///     True if the socket is connected
        /// </summary>
        public bool Connected => _socket != null && _socket.Connected;

        /// <summary>
        ///     The SSL stream if one was created, otherwise the network stream
        /// </summary>
        public Stream ProxyStream
        {
            get
            {
                if (_sslStream != null)
                {
                    return _sslStream;
                }

                return _stream;
            }
        }

        #endregion

        #region CONSTRUCTION

        /// <summary>
        ///     Initialize the proxy socket instance
        /// </summary>
        public ProxySocket(FTP ftp)
        {
            _ftp = ftp;
            _debugSsl = _ftp.DebugSSL;
        }

        #endregion

        #region METHODS

        /// <summary>
        /// 
        /// </summary>
        public void ValidateStream()
        {

        }

        /// <summary>
        /// Authenticate the SSL stream if enable ssl is called
        /// </summary>
        public void AuthenticateStream()
        {
            if (!EnableSsl) return;

            _ftp.Logger.Log("AuthenticateStream");
            _ftp.Logger.Log("Create SSL Stream");
            _sslStream = new SslStream(_stream, false, CertificateValidation)
            {
                ReadTimeout = _ftp.ReadWriteTimeout,
                WriteTimeout = _ftp.ReadWriteTimeout
            };

            _ftp.Logger.Log("Authenticate");

            if (_ftp.ClientCertificates != null && _ftp.ClientCertificates.Count > 0)
                _sslStream.AuthenticateAsClientAsync(_host, _ftp.ClientCertificates, _ftp.SslProtocol, false).Wait();
            else
                _sslStream.AuthenticateAsClientAsync(_host, null, _ftp.SslProtocol, false).Wait();

            LogSslInfo(_host, _sslStream);

            _ftp.Logger.Log("new StreamWriter");
            _sslWriter = new StreamWriter(this._sslStream, _ftp.GetCurrentEncoding());

            _ftp.Logger.Log("new StreamReader");
            _sslReader = new StreamReader(this._sslStream, _ftp.GetCurrentEncoding(), true);

            _sslWriter.AutoFlush = true;
        }

        /// <summary>
        /// Client initiates the SSL Handshake.  The remote location must be an explicit FTP site
        /// that supports SSL
        /// </summary>
        public void InitSsl()
        {
            _ftp.Logger.Log("InitSsl");

            if (_debugSsl)
            {
                _ftp.Logger.Log("Initializing SSL Stream");
            }

            _sslStream = new SslStream(_stream, false, CertificateValidation)
            {
                ReadTimeout = _ftp.ReadWriteTimeout,
                WriteTimeout = _ftp.ReadWriteTimeout
            };

            if (_ftp.ClientCertificates != null && _ftp.ClientCertificates.Count > 0)
            {
                if (_debugSsl)
                {
                    _ftp.Logger.Log("Authenticating with server certificate");
                }

                _sslStream.AuthenticateAsClientAsync(_host, _ftp.ClientCertificates, _ftp.SslProtocol, false).Wait();
            }
            else
            {
                if (_debugSsl)
                {
                    _ftp.Logger.Log("Authenticating ignoring the certificate");
                }

                _sslStream.AuthenticateAsClientAsync(_host, new X509CertificateCollection(), _ftp.SslProtocol, false).Wait();
            }

            LogSslInfo(_host, _sslStream);

            if (_debugSsl)
            {
                _ftp.Logger.Log("Initializing SSL Stream Writer");
            }

            _sslWriter = new StreamWriter(this._sslStream, _ftp.GetCurrentEncoding());

            if (_debugSsl)
            {
                _ftp.Logger.Log("Initializing SSL Stream Reader");
            }

            _sslReader = new StreamReader(this._sslStream, _ftp.GetCurrentEncoding(), true);

            if (_debugSsl)
            {
                _ftp.Logger.Log("Setting SSL AutoFlush");
            }

            _sslWriter.AutoFlush = true;
        }

        /// <summary>
        ///     Connects an open socket to an endpoint.
        /// </summary>
        /// <param name="host">Host name</param>
        /// <param name="port">Port number</param>
        /// <param name="proxy">Proxy information, use null for no proxy</param>
        /// <param name="prepareSocket">True to defer creating the plain reader and writer when SSL is enabled</param>
        /// <returns>The IP endpoint to which the socket connected</returns>
        public IPEndPoint Connect(string host, int port, ProxyInfo proxy, bool prepareSocket)
        {
            _host = host;

            if (proxy != null && proxy.Type != ProxyType.None)
            {
                IPEndPoint endPoint = new IPEndPoint(ResolveHostName(host), port);

                ConnectHelper(proxy.Host, proxy.Port, prepareSocket);

                switch (proxy.Type)
                {
                    case ProxyType.Socks5:
                        Socks5Connect(endPoint, proxy);
                        break;

                    case ProxyType.Socks4:
                        Socks4Connect(endPoint);
                        break;

                    case ProxyType.Http:
                        HttpConnect(endPoint, proxy);
                        break;
                }
                return endPoint;
            }
            else
                return ConnectHelper(host, port, prepareSocket);
        }

        /// <summary>
        ///     Closes the socket connection and releases some resources used.
        /// </summary>
        public void Close()
        {
            if (!closed)
            {
                closed = true;
                if (_socket != null)
                {
                    try
                    {
                        _socket.Dispose();
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }
                if (_reader != null)
                {
                    try
                    {
                        _reader.Dispose();
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }
                if (_writer != null)
                {
                    try
                    {
                        _writer.Dispose();
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }
                if (_stream != null)
                {
                    try
                    {
                        _stream.Dispose();
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }
                if (_sslReader != null)
                {
                    try
                    {
                        _sslReader.Dispose();
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }
                if (_sslWriter != null)
                {
                    try
                    {
                        _sslWriter.Dispose();
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }
                if (_sslStream != null)
                {
                    try
                    {
                        _sslStream.Dispose();
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }
            }
        }

        /// <summary>
        ///     Associates a socket with a local endpoint.
        /// </summary>
        /// <param name="point">Local endpoint</param>
        public void Bind(IPEndPoint point)
        {
            try
            {
                _socket = new Socket(point.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                closed = false;

                _socket.Bind(new IPEndPoint(point.Address, 0));

                SetKeepAlive(_socket, 1000, 30000);
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        /// <summary>
        ///     Puts the socket in listening mode. Valid for servers.
        /// </summary>
        /// <param name="backlog"> The size of the request queue for  incoming connections. </param>
        public void Listen(int backlog)
        {
            if (closed)
            {
                throw new ConnectionException(ConnectionStatus.NotConnected);
            }

            try
            {
                _socket.Listen(backlog);
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        /// <summary>
        ///     Accepts a new connection on the host socket
        /// </summary>
        /// <returns>New client socket</returns>
        public ProxySocket Accept()
        {
            if (closed)
            {
                throw new ConnectionException(ConnectionStatus.NotConnected);
            }

            try
            {
                ProxySocket client = new ProxySocket(_ftp) { _socket = TimedSocket.Accept(_socket, _ftp.Timeout) };

                if (client._socket == null)
                {
                    throw new ConnectionException(ConnectionStatus.CannotConnect);
                }

                client.closed = false;
                client._stream = new NetworkStream(client._socket);
                client._stream.ReadTimeout = _ftp.ReadWriteTimeout;
                client._stream.WriteTimeout = _ftp.ReadWriteTimeout;

                client._reader = new StreamReader(client._stream, _ftp.GetCurrentEncoding(), true);
                client._writer = new StreamWriter(client._stream, _ftp.GetCurrentEncoding());
                return client;
            }
            catch (Exception e)
            {
                HandleException(e);
            }

            return null;
        }

        /// <summary>
        ///     Sends data to a remote host.
        /// </summary>
        /// <param name="buffer"> An array of type Byte that contains the data to send. </param>
        /// <param name="offset"> Starting point of the data in the array. </param>
        /// <param name="size"> Number of bytes to be sent. </param>
        /// <returns> The total number of bytes which were sent. </returns>
        public int Send(byte[] buffer, int offset, int size)
        {
            if (closed)
            {
                throw new ConnectionException(ConnectionStatus.NotConnected);
            }

            try
            {
                if (EnableSsl)
                {
                    _sslStream.Write(buffer, offset, size);
                }
                else
                {
                    _stream.Write(buffer, offset, size);
                }

                return size;
            }
            catch (Exception e)
            {
                HandleException(e);
            }

            return 0;
        }

        /// <summary>
        ///     Receives a message from the socket
        /// </summary>
        /// <param name="buffer"> An array of type Byte for received data. </param>
        /// <param name="offset"> The location in buffer to store the received data. </param>
        /// <param name="size"> The number of bytes to receive. </param>
        /// <returns>The number of bytes received.</returns>
        public int Receive(byte[] buffer, int offset, int size)
        {
            if (closed)
            {
                throw new ConnectionException(ConnectionStatus.NotConnected);
            }

            try
            {

                if (EnableSsl)
                {
                    return _sslStream.Read(buffer, offset, size);
                }

                return _stream.Read(buffer, offset, size);
            }
            catch (Exception e)
            {
                HandleException(e);
            }
            return 0;
        }

        /// <summary>
        ///     Writes a formatted message to a socket
        /// </summary>
        /// <param name="format"> A composite format string </param>
        /// <param name="data"> Arguments used to format </param>
        public void WriteLine(string format, params object[] data)
        {
            if (closed)
            {
                throw new ConnectionException(ConnectionStatus.NotConnected);
            }

            try
            {
                StreamWriter writer = EnableSsl ? _sslWriter : _writer;
                // FTP commands end with CR LF on every platform (Environment.NewLine is LF on Linux)
                writer.NewLine = "\r\n";

                if (data == null || data.Length == 0)
                {
                    writer.WriteLine(format);
                }
                else
                {
                    writer.WriteLine(format, data);
                }

                writer.Flush();
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        /// <summary>
        ///     Reads a text line from a socket
        /// </summary>
        /// <returns>Data read from socket</returns>
        public string ReadLine()
        {
            if (closed)
            {
                throw new ConnectionException(ConnectionStatus.NotConnected);
            }

            try
            {
                return (EnableSsl ? _sslReader : _reader).ReadLine();
            }
            catch (Exception e)
            {
                HandleException(e);
            }
            return null;
        }

        /// <summary>
        /// Dump certificate information 
        /// </summary>
        /// <param name="remoteCertificate"></param>
        void LogCertificateInfo(X509Certificate remoteCertificate)
        {
            if (_debugSsl)
            {
                _ftp.Logger.Log("");
                _ftp.Logger.Log("".PadRight(40, '-'));
                _ftp.Logger.Log("Certficate Information for:");
                _ftp.Logger.Log($"{remoteCertificate.Subject}");
                _ftp.Logger.Log($"Certificate Format: {remoteCertificate.GetFormat()}");
                _ftp.Logger.Log($"Issuer Name: {remoteCertificate.Issuer}");
                _ftp.Logger.Log($"Key Algorithm: {remoteCertificate.GetKeyAlgorithm()}");
                _ftp.Logger.Log($"Key Algorithm Parameters: {remoteCertificate.GetKeyAlgorithmParametersString()}");
                _ftp.Logger.Log("".PadRight(40, '-'));
                _ftp.Logger.Log("");
            }
        }

        /// <summary>
        /// Dump SSL stream information, ex. encryption mechanism
        /// </summary>
        /// <param name="serverName"></param>
        /// <param name="sslStream"></param>
        void LogSslInfo(string serverName, SslStream sslStream)
        {
            if (_debugSsl)
            {
                _ftp.Logger.Log("");
                _ftp.Logger.Log("".PadRight(40, '-'));
                _ftp.Logger.Log("SSL Connect Report for:");
                _ftp.Logger.Log($"{serverName}");
                _ftp.Logger.Log($"Is Authenticated: {sslStream.IsAuthenticated}");
                _ftp.Logger.Log($"Is Encrypted: {sslStream.IsEncrypted}");
                _ftp.Logger.Log($"Is Signed: {sslStream.IsSigned}");
                _ftp.Logger.Log($"Is Mutually Authenticated: {sslStream.IsMutuallyAuthenticated}");
                _ftp.Logger.Log($"Hash Algorithm: {sslStream.HashAlgorithm}");
                _ftp.Logger.Log($"Hash Strength: {sslStream.HashStrength}");
                _ftp.Logger.Log($"Cipher Algorithm: {sslStream.CipherAlgorithm}");
                _ftp.Logger.Log($"Cipher Strength: {sslStream.CipherStrength}");
                _ftp.Logger.Log($"Key Exchange Algorithm: {sslStream.KeyExchangeAlgorithm}");
                _ftp.Logger.Log($"Key Exchange Strength: {sslStream.KeyExchangeStrength}");
                _ftp.Logger.Log($"SSL Protocol: {sslStream.SslProtocol}");
                _ftp.Logger.Log("".PadRight(40, '-'));
                _ftp.Logger.Log("");
            }
        }

        //http://stackoverflow.com/questions/12100552/ssl-fails-handshake-when-connecting-to-linux-server-using-cert-signed-by-interme 
        /// <summary>
        /// Certficate validation function used by SSL connection for public key certificates
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <returns></returns>
        bool CertificateValidation(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            LogCertificateInfo(certificate);

            if (_debugSsl)
            {
                _ftp.Logger.Log("Verifying Certificate");
            }

            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                string message = $"Certificate errors: {sslPolicyErrors}";

                _ftp.Logger.Log(message);

                if (_ftp.EnsureCertificates)
                {
                    throw new Exception(message);
                }
            }

            //Unless certificates are enforced, certificate errors are only logged
            return true;
        }

        /// <summary>
        ///     Handles a throwed exception.
        /// </summary>
        /// <param name="e"> An Exception  which generated by a Socket method. </param>
        void HandleException(Exception e)
        {
            if (closed)
            {
                throw new ConnectionException(ConnectionStatus.ConnectionClosed);
            }

            // special case of an IO exception. Some other process closed the
            // socket beneath us. In this case, we will just convert it to
            // DISCONNECTED and process it the normal way
            if (e is IOException)
            {
                Close();
                throw new ConnectionException(ConnectionStatus.ConnectionLost);
            }

            if (e is SocketException)
            {
                SocketException se = (SocketException)e;

                // special case of an IO exception. Some other process closed the
                // socket beneath us. In this case, we will just convert it to
                // DISCONNECTED and process it the normal way
                if (se.SocketErrorCode == SocketError.ConnectionAborted ||
                    se.SocketErrorCode == SocketError.ConnectionReset)
                {
                    Close();
                    throw new ConnectionException(ConnectionStatus.ConnectionLost);
                }

                throw new ConnectionException(ConnectionStatus.SocketError, e, e.Message);
            }

            throw e;
        }

        /// <summary>
        ///     Resolve the host name
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        public static IPAddress ResolveHostName(string host)
        {
            try
            {
                // Handle local loopback, since localhost will resolve to different IP4
                // and IP6 loopback adapters erratically
                if (host.ToLower() == "localhost" || host.ToLower() == Environment.MachineName.ToLower())
                {
                    host = "127.0.0.1";
                }

                IPAddress address;
                if (IPAddress.TryParse(host, out address))
                {
                    return address;
                }

                IPHostEntry entry = Dns.GetHostEntryAsync(host).Result;
                foreach (IPAddress addr in entry.AddressList)
                {
                    if (addr.AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        return addr;
                    }
                }

                foreach (IPAddress addr in entry.AddressList)
                {
                    if (addr.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return addr;
                    }
                }

                return entry.AddressList[entry.AddressList.Length - 1];
            }
            catch (SocketException e)
            {
                throw new ConnectionException(ConnectionStatus.CannotResolve, e, host);
            }
        }

        /// <summary>
        ///     Resolves address and connects an open socket to an endpoint.
        /// </summary>
        /// <param name="host"> Host name</param>
        /// <param name="port"> Port number</param>
        /// <returns>The IP endpoint to which the socket connected</returns>
        private IPEndPoint ConnectHelper(string host, int port, bool prepareSocket)
        {
            try
            {
                if (_debugSsl)
                {
                    _ftp.Logger.Log("ConnectHelper");
                    _ftp.Logger.Log("Host: " + host);
                    _ftp.Logger.Log("Port: " + port);
                    _ftp.Logger.Log("Prepare Socket: " + prepareSocket);
                    _ftp.Logger.Log("ResolveHostName");
                }

                IPAddress address = ResolveHostName(host);

                if (_debugSsl)
                {
                    _ftp.Logger.Log("IP Address: " + address);
                }

                IPEndPoint endPoint = new IPEndPoint(address, port);

                if (_debugSsl)
                {
                    _ftp.Logger.Log("Allocate a new socket resource");
                }

                _socket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                closed = false;

                if (_debugSsl)
                {
                    _ftp.Logger.Log("Connect the socket");
                }

                if (!_socket.ConnectAsync(endPoint).Wait(_ftp.Timeout))
                {
                    try
                    {
                        _socket.Dispose();
                    }
                    catch (SocketException)
                    {

                    }
                    catch (ObjectDisposedException)
                    {

                    }
                    throw new ConnectionException(ConnectionStatus.CannotConnect, host, port);
                }

                if (_debugSsl)
                {
                    _ftp.Logger.Log("Initialize Network Stream");
                }

                _stream = new NetworkStream(_socket) { ReadTimeout = _ftp.ReadWriteTimeout, WriteTimeout = _ftp.ReadWriteTimeout };

                if (!prepareSocket || EnableSsl == false)
                {
                    if (_debugSsl)
                    {
                        _ftp.Logger.Log("Initialize StreamReader and StreamWriter");
                    }

                    _reader = new StreamReader(_stream, _ftp.GetCurrentEncoding(), true);
                    _writer = new StreamWriter(_stream, _ftp.GetCurrentEncoding());
                }

                SetKeepAlive(_socket, 1000, 30000);

                return endPoint;
            }
            catch (SocketException e)
            {
                throw new ConnectionException(ConnectionStatus.CannotConnect, e, host, port);
            }
            catch (AggregateException e) when (e.InnerException is SocketException)
            {
                // Task.Wait wraps the refused connect of ConnectAsync
                throw new ConnectionException(ConnectionStatus.CannotConnect, e.InnerException, host, port);
            }
            catch (Exception e)
            {
                if (e.Message.Contains("The operation is not allowed on non-connected sockets"))
                {
                    throw new ConnectionException(ConnectionStatus.ConnectionLost, e, host, port);
                }

                throw;
            }
        }

        /// <summary>
        ///     Establishes a connection with a remote host passing through a Socks v4 proxy.
        /// </summary>
        /// <param name="point">Remote location</param>
        private void Socks4Connect(IPEndPoint point)
        {
            byte[] buffer = new byte[4096];

            // Socks protocol version no 4
            buffer[0] = 4;

            // Command code (connect)
            buffer[1] = 1;

            // Port number
            buffer[2] = BitConverter.GetBytes(point.Port)[1];
            buffer[3] = BitConverter.GetBytes(point.Port)[0];

            // Address; a SOCKS4 request carries an IPv4 address only
            if (point.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new ConnectionException(ConnectionStatus.ProxyError);
            }

            point.Address.GetAddressBytes().CopyTo(buffer, 4);

            string username;
            using (WindowsIdentity ident = WindowsIdentity.GetCurrent())
            {
                // Local user name
                username = ident.Name;
            }

            // ASCII encoding of the local user Id
            new ASCIIEncoding().GetBytes(username, 0, username.Length, buffer, 8);

            // Move current position by + length of user
            int bytes = 8 + username.Length;

            // Null terminator for user
            buffer[bytes++] = 0;

            // Talk to the remote host
            Socks4Talk(buffer, bytes, 90);
        }

        /// <summary>
        ///     Manages Socks4 protocol connection
        /// </summary>
        /// <param name="buffer">Send buffer</param>
        /// <param name="bytes">Number of bytes in the buffer</param>
        /// <param name="code">Expected server response code</param>
        private void Socks4Talk(byte[] buffer, int bytes, int code)
        {
            if (Send(buffer, 0, bytes) != bytes)
            {
                throw new ConnectionException(ConnectionStatus.ProxyError);
            }

            // Receive the response
            int received = Receive(buffer, 0, buffer.Length);

            if (received <= 0)
            {
                throw new ConnectionException(ConnectionStatus.ProxyError);
            }

            /*
		+----+----+----+----+----+----+----+----+
		| VN | CD | DSTPORT |      DSTIP        |
		+----+----+----+----+----+----+----+----+
		# of bytes:	   1    1      2              4

		VN is the version of the reply code and should be 0. CD is the result
		code with one of the following values:

		90: request granted
		91: request rejected or failed
		92: request rejected becasue SOCKS server cannot connect to
		    identd on the client
		93: request rejected because the client program and identd
		    report different user-ids

		The remaining fields are ignored.
	*/
            if (received < 2 || buffer[0] != 0x00)
            {
                throw new ConnectionException(ConnectionStatus.ProxyError);
            }

            if (buffer[1] != code)
            {
                throw new ConnectionException(ConnectionStatus.ProxyError);
            }
        }

        /// <summary>
        ///     Establishes a connection with a remote host passing through a Socks v5 proxy
        /// </summary>
        /// <param name="point">Remote endpoint</param>
        /// <param name="proxy">Proxy server location and credentials</param>
        private void Socks5Connect(IPEndPoint point, ProxyInfo proxy)
        {
            byte[] buffer = new byte[4096];

            // Username and Password?
            bool userpass = proxy.UserName.Length > 0 && proxy.Password.Length > 0;

            // the initial version identifier/method selection message consists
            // of the version identifier / method selection message consists
            // of the VER field set to X'04'
            int bytes = userpass ? 4 : 3;
            buffer[0] = 5;
            buffer[1] = (byte)(userpass ? 2 : 1);
            buffer[2] = (byte)(userpass ? 2 : 0);
            buffer[3] = 0;

            // Talk to proxy; with credentials it answers with the username/password method (2)
            Socks5Talk(buffer, bytes, userpass ? 2 : 0);

            // Username/Password authentication?
            if (userpass)
            {
                ASCIIEncoding encoding = new ASCIIEncoding();

                // VER
                buffer[0] = 1;

                // Username
                bytes = 3 + proxy.UserName.Length;
                buffer[1] = (byte)proxy.UserName.Length;
                encoding.GetBytes(proxy.UserName, 0, buffer[1], buffer, 2);

                // Password
                bytes += proxy.Password.Length;
                buffer[2 + buffer[1]] = (byte)proxy.Password.Length;
                encoding.GetBytes(proxy.Password, 0, buffer[2 + buffer[1]], buffer, 3 + buffer[1]);

                // Talk to the proxy; its reply carries the sub-negotiation version 1
                Socks5Talk(buffer, bytes, 0, 1);
            }

            // CMD
            buffer[0] = 5;
            buffer[1] = 1;
            buffer[2] = 0;
            buffer[3] = (byte)(point.AddressFamily == AddressFamily.InterNetworkV6 ? 4 : 1);

            // Target IP endpoint
            byte[] address = point.Address.GetAddressBytes();
            address.CopyTo(buffer, 4);

            // Target port
            buffer[4 + address.Length] = BitConverter.GetBytes(point.Port)[1];
            buffer[5 + address.Length] = BitConverter.GetBytes(point.Port)[0];

            // Connect to the target
            Socks5Talk(buffer, 6 + address.Length, 0);
        }

        /// <summary>
        ///     Manages Socks5 protocol connections with a remote server or a proxy
        /// </summary>
        /// <param name="buffer">Send buffer</param>
        /// <param name="bytes">Количество байт, которые необходимо отправить.</param>
        /// <param name="code">Код ответа сервера</param>
        /// <param name="version">Version the reply starts with (1 for the username/password reply)</param>
        private void Socks5Talk(byte[] buffer, int bytes, int code, int version = 5)
        {
            if (Send(buffer, 0, bytes) != bytes)
            {
                throw new ConnectionException(ConnectionStatus.ProxyError);
            }

            // Receive the response
            int received = Receive(buffer, 0, buffer.Length);
            if (received <= 0)
            {
                throw new ConnectionException(ConnectionStatus.ProxyError);
            }

            // Only see this if there was no error
            if (received < 2 || buffer[0] != version)
            {
                throw new ConnectionException(ConnectionStatus.ProxyError);
            }

            if (buffer[1] != code)
            {
                throw new ConnectionException(ConnectionStatus.ProxyError);
            }
        }

        /// <summary>
        ///     Establishes a connection with a remote host passing through an HTTP proxy server
        /// </summary>
        /// <param name="point">Remote endpoint</param>
        /// <param name="proxy">Proxy server location and credentials</param>
        private void HttpConnect(IPEndPoint point, ProxyInfo proxy)
        {
            WriteLine("CONNECT {0} HTTP/1.0", point);

            // Authentication request
            if (proxy.UserName.Length > 0 && proxy.Password.Length > 0)
            {
                byte[] credentials = Encoding.ASCII.GetBytes($"{proxy.UserName}:{proxy.Password}");
                WriteLine("Proxy-Authorization: Basic {0}", Convert.ToBase64String(credentials));
            }

            WriteLine("Host: {0}\r\n", Environment.MachineName);

            string response = HttpReadResponse();

            if (response != null)
            {
                Regex regex = new Regex(@"^HTTP/1\.\d\s+(\d{3})\s+(.*)");
                GroupCollection groups = regex.Match(response).Groups;

                // There must be an HTTP status in the response
                if (!groups[0].Success)
                {
                    throw new ConnectionException(ConnectionStatus.ProxyError);
                }

                // Status code must be 200 
                if (int.Parse(groups[1].Value) != 200)
                {
                    throw new ConnectionException(ConnectionStatus.ProxyError);
                }
            }
            else
            {
                throw new ConnectionException(ConnectionStatus.ProxyError);
            }
        }

        /// <summary>
        ///     Reads a text line from a proxy server
        /// </summary>
        /// <returns>Received message.</returns>
        private string HttpReadResponse()
        {
            string value = null;
            string line;

            while ((line = ReadLine()) != null && line.Length > 0)
            {
                value += line;
                value += "\n";
            }
            return value;
        }

        /// <summary>
        ///     Configure how and when keep-alive packets are sent.
        /// </summary>
        /// <param name="sock">Socket to configure.</param>
        /// <param name="time">Consecutive idle time.</param>
        /// <param name="interval">Keep-alive test interval.</param>
        private bool SetKeepAlive(Socket sock, ulong time, ulong interval)
        {
            if (_debugSsl)
            {
                _ftp.Logger.Log("SetKeepAlive");
            }

            try
            {
                // Array to hold input values.
                byte[] input = new byte[3 * bytesperlong];

                // Pack input into byte struct.
                ulong[] valuesToSet = new ulong[3];

                // On or off
                valuesToSet[0] = ((time == 0) || (interval == 0)) ? (ulong)0 : (ulong)1;
                valuesToSet[1] = time;
                valuesToSet[2] = interval;

                for (int i = 0; i < valuesToSet.Length; i++)
                {
                    input[(i * 4) + 3] = (byte)((valuesToSet[i] >> 24) & 0xFF);
                    input[(i * 4) + 2] = (byte)((valuesToSet[i] >> 16) & 0xFF);
                    input[(i * 4) + 1] = (byte)((valuesToSet[i] >> 8) & 0xFF);
                    input[(i * 4) + 0] = (byte)((valuesToSet[i] >> 0) & 0xFF);
                }

                // Create bytestruct for result (bytes pending on server socket).
                byte[] result = BitConverter.GetBytes(0);

                // Write SIO_VALS to Socket IOControl.
                sock.IOControl(IOControlCode.KeepAliveValues, input, result);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
        #endregion

    }
}
