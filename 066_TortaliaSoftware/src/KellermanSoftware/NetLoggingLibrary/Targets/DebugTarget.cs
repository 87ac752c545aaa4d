using System;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
	/// <summary>
	/// This target logs messages using the Trace object.
	/// </summary>
	[Serializable]
	public class DebugTarget : BaseTarget
	{
		/// <summary>
		/// Explicit Constructor
		/// </summary>
		public DebugTarget()
		{
		    Name = "DebugTarget";
		}
		
		/// <summary>
		/// Call the Trace output
		/// </summary>
		/// <param name="entry"></param>
		public override bool LogMessage(LogEntry entry)
		{
		    System.Diagnostics.Debug.Write(FormatMessage(entry), entry.Level.ToString());
		    return true;
		}
	}
}
