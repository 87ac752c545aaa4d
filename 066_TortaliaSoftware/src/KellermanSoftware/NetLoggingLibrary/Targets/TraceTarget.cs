using System;
using System.Diagnostics;

namespace KellermanSoftware.NetLoggingLibrary.Targets;

/// <summary>
/// Write messages to System.Diagnostics.Trace
/// </summary>
[Serializable]
public class TraceTarget : BaseTarget
{
    public TraceTarget():base()
    {
        Name = "TraceTarget";
    }

    /// <summary>
    /// Log message to Trace
    /// </summary>
    /// <param name="entry"></param>
    public override bool LogMessage(LogEntry entry)
    {
        try
        {
            // The level text is used as the trace category. Any exception from a listener is
            // reported as false instead of being thrown.
            Trace.Write(FormatMessage(entry), entry.Level.ToString());
            return true;
        }
        catch
        {
            return false;
        }
    }
}
