/*
 * Fakes an ASP.NET request for link.ashx, rooted at the temp folder, for the link tests.
 * GetRemoteAddress returns the address given, so the tracker sees distinct callers. The Send
 * overrides store the status, headers and body instead of writing to a connection. The constructor
 * builds the HttpContext over this object, so whatever the tracker writes to Context.Response ends
 * up in Status, Headers and Body.
 */
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace Tests.LinkTracker
{
    /// <summary>
    /// A request to the link handler page, from the remote address given, keeping what the response sends.
    /// </summary>
    internal class WebRequest : SimpleWorkerRequest
    {
        private readonly string _remoteAddress;

        public WebRequest(string remoteAddress)
            : base("/", Path.GetTempPath(), "link.ashx", string.Empty, new StringWriter())
        {
            _remoteAddress = remoteAddress;
            Context = new HttpContext(this);
        }

        public HttpContext Context { get; private set; }

        public int Status { get; private set; }

        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        public MemoryStream Body { get; } = new MemoryStream();

        public override string GetRemoteAddress()
        {
            return _remoteAddress;
        }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            Status = statusCode;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            // Known headers arrive as an index, which GetKnownResponseHeaderName turns into a name
            // such as Content-Type. A header sent twice keeps its last value.
            Headers[GetKnownResponseHeaderName(index)] = value;
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            Headers[name] = value;
        }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            Body.Write(data, 0, length);
        }
    }
}
