using System;
using System.Web;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    /// <summary>
    /// Writes each entry into the ASP.NET response of the current request
    /// </summary>
    [Serializable]
    public class ResponseWriteTarget : BaseTarget
    {
        public ResponseWriteTarget()
        {
            Name = "ResponseWriteTarget";
        }

        /// <summary>
        /// HttpContext for this log target; the current request's when not assigned
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public HttpContext Context { get; set; }

        public override bool LogMessage(LogEntry entry)
        {
            HttpContext context = Context ?? HttpContext.Current;

            // Without a request there is no response to write to.
            if (context == null) return false;

            context.Response.Write(FormatMessage(entry));
            return true;
        }
    }
}
