using System;
using System.Web;
using System.Diagnostics;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    /// <summary>
    /// Logs the output to ASP.NET Trace
    /// </summary>
    [Serializable]
    public class AspTraceTarget : BaseTarget
    {
        public AspTraceTarget()
        {
            Name = "AspTraceTarget";            
        }

        /// <summary>
        /// Set before Initialize runs on the first LogMessage call; later calls look up the
        /// HttpContext again whenever a different current context is available.
        /// </summary>
        private bool _initialized = false;

        /// <summary>
        /// HttpContext for this log target (do not assign unless using in a custom service)
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public HttpContext Context { get; set; }

        /// <summary>
        /// Initialize the target
        /// </summary>
        private void Initialize()
        {
            Context = HttpContext.Current;
            if (Context != null)
                Context.Trace.IsEnabled = true;
        }

        public override bool LogMessage(LogEntry entry)
        {
            if (!_initialized || (HttpContext.Current != null && HttpContext.Current != Context))
            {
                _initialized = true;
                Initialize();
            }

            // With no HttpContext available, the entry is not logged and false is returned.
            if (Context == null) return false;

            // Each entry overwrites the single "entry" item, so Items holds only the most recent
            // formatted entry.
            Context.Items["entry"] = FormatMessage(entry);

            // ERROR and FATAL go through Trace.Warn so they show as warnings in the trace output;
            // other levels use Trace.Write.
            if (entry.Level == LoggingLevel.ERROR || entry.Level == LoggingLevel.FATAL)
            {
                Context.Trace.Warn(FormatMessage(entry));    
            }
            else
            {
                Context.Trace.Write(FormatMessage(entry));
            }
            
            return true;
        }

        public override void ClearLog()
        {
            base.ClearLog();
            if (Context != null)
                Context.Items.Remove("entry");
        }
    }
}
