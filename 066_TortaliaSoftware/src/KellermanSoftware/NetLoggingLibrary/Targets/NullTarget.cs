using System;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    /// <summary>
    /// This does nothing.  It can be used to keep a logger enabled but loggin disabled or for testing
    /// </summary>
    [Serializable]
    public class NullTarget : BaseTarget
    {
        /// <summary>Initializes a new instance of the <see cref="NullTarget"/> class.</summary>
        public NullTarget()
        {
            Name = "NullTarget";
        }

        /// <summary>Logs the message.</summary>
        /// <param name="entry">The entry.</param> 
        /// <returns></returns>
        public override bool LogMessage(LogEntry entry)
        {
            // Reports success without writing anything, so callers treat every entry as logged.
            return true;
        }
    }
}
