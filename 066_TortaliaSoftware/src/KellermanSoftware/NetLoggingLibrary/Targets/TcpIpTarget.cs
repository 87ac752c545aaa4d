using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace KellermanSoftware.NetLoggingLibrary.Targets;

/// <summary>
/// Send log message via TCP/IP
/// </summary>
[Serializable]
public class TcpIpTarget : BaseTarget, ICloseConnection
{
    private readonly Encoding _encoding;

    private Socket? _server;

    public TcpIpTarget():base()
    {
        Name = "TcpIpTarget";
        _encoding = Encoding.UTF8;
    }

    /// <summary>
    /// Current IP Address
    /// </summary>
    public string CurrentIpAddress { get; set; }

    /// <summary>
    /// The port to log messages from
    /// </summary>
    public int Port { get; set; }

    /// <summary>
    /// Called to receive a message from the connection
    /// </summary>
    /// <returns></returns>
    public string ReceiveMessage()
    {
        if (_server != null && _server.Connected)
        {
            var msg = new byte[1024];
            // Blocks until data arrives and reads at most 1024 bytes per call. When the remote
            // side has closed, length is 0 and an empty string is returned.
            var length = _server.Receive(msg);
            return _encoding.GetString(msg,0,length);
        }
        return string.Empty;
    }

    public override bool LogMessage(LogEntry entry)
    {
        // Reconnects on every call where the socket is missing or disconnected. A connect failure
        // is thrown to the caller.
        OpenConnection();

        var buffer = _encoding.GetBytes(FormatMessage(entry));
        _server?.Send(buffer);
        return true;
    }

    /// <summary>
    /// Close any open connections
    /// </summary>
    public void CloseConnection()
    {

        // Closes only a connected socket, but the reference is dropped in both cases so the next
        // message opens a new one.
        if (_server is { Connected: true })
            _server.Close();
        _server = null;
    }

    /// <summary>
    /// Open a connection to the target
    /// </summary>
    private void OpenConnection()
    {
        if (_server is not { Connected: true })
        {
            if (string.IsNullOrEmpty(CurrentIpAddress))
                throw new Exception("CurrentIpAddress cannot be null or empty");

            // CurrentIpAddress must be a literal IP address; a host name makes Parse throw
            // FormatException. The socket is IPv4 only.
            var ipe = new IPEndPoint(IPAddress.Parse(CurrentIpAddress), Port);
            _server = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _server.Connect(ipe);
        }
    }
}
