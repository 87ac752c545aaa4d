using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace KellermanSoftware.NetLoggingLibrary.Targets;

/// <summary>
/// Listens on a port for Telnet clients and sends log text to every connected client
/// </summary>
public class TelnetManager
{
    private readonly TcpListener _listener;
    private readonly List<TcpClient> _clients = new();
    private readonly object _locker = new();
    private bool _closed;

    /// <summary>
    /// Starts listening on the port and accepting clients in the background
    /// </summary>
    public TelnetManager(int port)
    {
        _listener = new TcpListener(IPAddress.Any, port);
        _listener.Start();
        _listener.BeginAcceptTcpClient(AcceptClient, null);
    }

    /// <summary>
    /// True while at least one client is connected
    /// </summary>
    public bool HasConnections
    {
        get
        {
            lock (_locker)
            {
                return _clients.Count > 0;
            }
        }
    }

    /// <summary>
    /// Sends the text to every client; clients that went away are dropped
    /// </summary>
    public void Send(string text)
    {
        byte[] data = Encoding.ASCII.GetBytes(text);

        lock (_locker)
        {
            foreach (TcpClient client in _clients.ToList())
            {
                try
                {
                    client.GetStream().Write(data, 0, data.Length);
                }
                catch (Exception)
                {
                    client.Close();
                    _clients.Remove(client);
                }
            }
        }
    }

    /// <summary>
    /// Stops listening and disconnects every client
    /// </summary>
    public void Close()
    {
        lock (_locker)
        {
            _closed = true;
            _listener.Stop();

            foreach (TcpClient client in _clients)
            {
                client.Close();
            }

            _clients.Clear();
        }
    }

    private void AcceptClient(IAsyncResult result)
    {
        lock (_locker)
        {
            if (_closed)
            {
                return;
            }

            _clients.Add(_listener.EndAcceptTcpClient(result));
            _listener.BeginAcceptTcpClient(AcceptClient, null);
        }
    }
}
