using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Serialization;

namespace KellermanSoftware.NetLoggingLibrary.Targets;

/// <summary>
/// Target that logs to UDP broadcast address
/// </summary>
[Serializable]
public class UdpTarget : BaseTarget, ICloseConnection
{
    private UdpClient _sender;

    public UdpTarget():base()
    {
        Name = "UdpTarget";
    }

    private IPEndPoint _currentEndPoint;

    [XmlIgnore]
    public IPEndPoint CurrentEndPoint
    {
        get => _currentEndPoint;
        set
        {
            _currentEndPoint = value;
            // Copies the address and port into the serializable properties. Assigning null throws
            // NullReferenceException.
            CurrentIpAddress = _currentEndPoint.Address.ToString();
            Port = _currentEndPoint.Port;
        }
    }

    /// <summary>
    /// Current  IP address for the Udp target
    /// </summary>
    public string CurrentIpAddress { get; set; }

    /// <summary>
    /// Port the UDP target should connect to
    /// </summary>
    public int Port { get; set; }

    /// <summary>
    /// Log message to UDP broadcast address
    /// </summary>
    /// <param name="entry"></param>
    public override bool LogMessage(LogEntry entry)
    {
        OpenConnection();

        // ASCII turns non-ASCII characters into '?'. A message larger than the UDP datagram limit
        // makes Send throw.
        var sendBytes = Encoding.ASCII.GetBytes(FormatMessage(entry));
        _sender.Send(sendBytes, sendBytes.Length);
        return true;
    }

    /// <summary>
    /// Close the UDP connection
    /// </summary>
    public void CloseConnection()
    {
        if (_sender != null)
        {
            _sender.Close();
            _sender = null;
        }
    }

    private void OpenConnection()
    {
        if (_sender == null)
        {
            _sender = new UdpClient();

            // The endpoint is built only when none is stored yet. After that, CurrentIpAddress and
            // Port no longer affect where messages are sent, even after CloseConnection.
            if (_currentEndPoint == null)
                _currentEndPoint = new IPEndPoint(IPAddress.Parse(CurrentIpAddress), Port);

            // Connect sets the default remote endpoint, so Send needs no address.
            _sender.Connect(_currentEndPoint);
        }
    }
}
