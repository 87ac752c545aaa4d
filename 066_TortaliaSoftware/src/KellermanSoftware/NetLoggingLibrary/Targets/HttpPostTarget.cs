/*
 * Sends each log entry as a form-encoded HTTP POST to Uri and keeps the server's reply. LogMessage
 * formats the entry through MessageFormat, with ProcessField URL-encoding each field, and writes
 * the resulting bytes as the request body. It then stores the response body and status code in
 * LastResponse and LastStatusCode, and each later call overwrites them.
 */
using System;
using System.Xml.Serialization;
using System.Net;
using System.IO;
using System.Text;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{

    [Serializable]
    public sealed class HttpPostTarget : BaseTarget
    {
        public string Uri { get; set; }

        [XmlIgnore]
        public string LastResponse { get; private set; }

        [XmlIgnore]
        public string LastStatusCode { get; private set; }

        public HttpPostTarget()
        {
            Name = "HttpPostTarget";
            // Field values are URL-encoded into this key=value template (see ProcessField).
            MessageFormat = "Message=%Message%&LogTime=%LogTime%&LastMilliseconds=%TotalMilliseconds%&LogLevel=%LogLevel%&Machine=%MachineName%&User=%UserName%&Process=%ProcessName%&CallingMethod=%CallingMethod%&LineNumber=%LineNumber%&Additional=%Additional%";
        }

        public override bool LogMessage(LogEntry entry)
        {
            var message = FormatMessage(entry);

            // A new request is built for every entry. KeepAlive off and HTTP 1.0 close the
            // connection after each post.
            var request = (HttpWebRequest)WebRequest.Create(Uri);
            request.KeepAlive = false;
            request.ProtocolVersion = HttpVersion.Version10;
            request.Method = "POST";

            // The field values are URL-encoded, so ASCII encoding turns only non-ASCII text of the
            // template itself into '?'.
            var requestData = Encoding.ASCII.GetBytes(message);

            request.ContentType = "application/x-www-form-urlencoded";
            // ContentLength is the byte count, which equals the character count for ASCII.
            request.ContentLength = requestData.Length;

            var stream = request.GetRequestStream();
            stream.Write(requestData, 0, requestData.Length);
            stream.Close();

            // GetResponse throws WebException on error status codes and network failures, so those
            // reach the caller instead of a false return.
            var response = (HttpWebResponse)request.GetResponse();
            LastResponse = new StreamReader(response.GetResponseStream()).ReadToEnd();
            LastStatusCode = response.StatusCode.ToString();

            return true;
        }

        protected override string ProcessField(string field)
        {
            // Encoding '&', '=' and spaces keeps a value from breaking the key=value pairs. For
            // example, "a&b" becomes "a%26b".
            return WebUtility.UrlEncode(field);
        }
    }
}
