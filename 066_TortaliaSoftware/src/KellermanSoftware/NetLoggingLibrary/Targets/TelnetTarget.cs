using System;

namespace KellermanSoftware.NetLoggingLibrary.Targets;

/// <summary>
/// Writes via Telnet
/// </summary>
[Serializable]
public class TelnetTarget : BaseTarget, ICloseConnection
{
    private TelnetManager? _telnetManager;

    public TelnetTarget():base()
    {
        Name = "TelnetTarget";
    }

    /// <summary>
    /// The port to connect to
    /// </summary>
    public int Port { get; set; }

    /// <summary>
    /// Log message to Telnet
    /// </summary>
    /// <param name="entry"></param>
    public override bool LogMessage(LogEntry entry)
    {
        var count = 0;

        //Create the manager and wait for connections
        if (_telnetManager == null)
        {
            // Created on the first message using the Port at that moment. Later Port changes take
            // effect only after CloseConnection.
            _telnetManager = new TelnetManager(Port);
        }

        // Blocks the caller for up to 30 seconds (30 × 1 s) on every call made while no client is
        // connected.
        while (!_telnetManager.HasConnections && count < 30)
        {
            System.Threading.Thread.Sleep(1000);
            count++;
        }

        if (_telnetManager is { HasConnections: true})
        {
            _telnetManager.Send(FormatMessage(entry));
            return true;
        }

        // No client connected within the wait, so the message is not sent.
        return false;
    }

    /// <summary>
    /// Shuts down the connection
    /// </summary>
    public void CloseConnection()
    {
        if (_telnetManager != null)
        {
            _telnetManager.Close();
            _telnetManager = null;
        }
    }

    /// <summary>
    /// Does nothing for Telnet - because it is a constant stream - Clear on the client side instead
    /// </summary>
    public override void ClearLog()
    {      
    }
}
