/*
 * Sends each log entry to a SOAP web method over HTTP: LogMessage creates a request for Url,
 * GetRequestData sets the method, content type and SOAPAction header and builds the envelope,
 * whose body holds one element per entry in Parameters, then the bytes are posted and the reply is
 * read fully and dropped. A parameter value that exactly matches a placeholder token is replaced
 * by the matching LogEntry field; any other value is sent literally. The result is true whenever
 * no exception is raised.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Xml.Serialization;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    /// <summary>
    /// This target sends the log entry to a web service
    /// </summary>
    [Serializable]
    public class WebserviceTarget : BaseTarget
    {
        /// <summary>
        /// Initializes a new instance of the WebserviceTarget class.
        /// </summary>
        public WebserviceTarget()
        {
            Name = "WebserviceTarget";
            // Parameters and CurrentEncoding are XmlIgnore, so a deserialized target keeps these
            // defaults; Parameters starts empty, which yields an envelope with an empty method
            // element.
            Parameters = new NameValueCollection();
            CurrentEncoding = System.Text.Encoding.UTF8;
        }

        #region Public Properties

        /// <summary>
        /// The url to the web service
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Use Soap 1.1 or Soap 1.2
        /// </summary>
        public bool IsSoap11Request { get; set; }

        /// <summary>
        /// The name of the web method to call
        /// </summary>
        public string WebMethodName { get; set; }

        /// <summary>
        /// The namespace of the web service
        /// </summary>
        public string Namespace { get; set; }

        /// <summary>
        /// Represents the encoding for Xml requests
        /// </summary>
        [XmlIgnore()]
        public System.Text.Encoding CurrentEncoding { get; set; }

        /// <summary>
        /// The parameters to send to the web method, keyed by parameter name
        /// </summary>
        [XmlIgnore()]
        public NameValueCollection Parameters { get; set; }

        #endregion

        #region Private Methods
        /// <summary>
        /// Sets the headers in the xml request
        /// </summary>
        private void SetRequestHeaders(HttpWebRequest request)
        {
            // SOAPAction joins Namespace and WebMethodName with exactly one slash: Namespace "ns/"
            // or "ns" with method "Log" both give "ns/Log". A null Namespace throws here.
            if (Namespace.EndsWith("/", StringComparison.Ordinal))
            {
                request.Headers["SOAPAction"] = Namespace + WebMethodName;
            }
            else
            {
                request.Headers["SOAPAction"] = Namespace + "/" + WebMethodName;
            }
        }

        /// <summary>
        /// Gets the bytes to send to the web service
        /// </summary>
        /// <param name="request"></param>
        /// <param name="entry"></param>
        /// <returns></returns>
        private byte[] GetRequestData(HttpWebRequest request, LogEntry entry)
        {
            byte[] data;
            // The method, content type and headers are set here because LogMessage opens the
            // request stream right after this returns.
            request.Method = "POST";

            if (IsSoap11Request)
            {
                // The charset names the same encoding the XmlWriter uses below, for example
                // "utf-8" for the UTF-8 default, so the declared and actual encodings agree.
                request.ContentType = "text/xml; charset=" + CurrentEncoding.WebName;
            }
            else
            {
                request.ContentType = "application/soap+xml; charset=" + CurrentEncoding.WebName;
            }


            request.KeepAlive = true;

            SetRequestHeaders(request);

            using (MemoryStream outStream = new MemoryStream())
            {
                System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
                settings.Encoding = CurrentEncoding;

                // The writer is never disposed; the explicit Flush before ToArray is what moves
                // its buffered output into the memory stream.
                System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(outStream, settings);

                if (IsSoap11Request)
                {
                    // SOAP 1.1 and 1.2 differ only in the envelope namespace and the prefix on
                    // Envelope; Body shares that namespace, so the writer reuses the prefix
                    // already in scope.
                    writer.WriteStartElement("soap", "Envelope", "http://schemas.xmlsoap.org/soap/envelope/");
                    writer.WriteStartElement("Body", "http://schemas.xmlsoap.org/soap/envelope/");
                }
                else
                {
                    writer.WriteStartElement("soap12", "Envelope", "http://www.w3.org/2003/05/soap-envelope");
                    writer.WriteStartElement("Body", "http://www.w3.org/2003/05/soap-envelope");
                }

                writer.WriteStartElement(WebMethodName, Namespace);

                // Parameters are written in collection order; a key added several times gives one
                // element carrying only its first value.
                for (int x = 0; x < Parameters.Count; x++)
                {
                    // A key with no values gets no element at all.
                    if (Parameters.GetValues(x).Length > 0)
                    {
                        string replacement = Parameters.GetValues(x)[0];
                        string value = replacement;

                        // Only a value equal to a whole token is replaced: "${message}" becomes
                        // entry.Message, while "Msg: ${message}" or "${Message}" is sent
                        // unchanged.
                        if (replacement.CompareTo("${message}") == 0)
                        {
                            value = entry.Message;
                        }
                        else if (replacement.CompareTo("${logger}") == 0)
                        {
                            // The ${logger} token maps to the entry's class name.
                            value = entry.ClassName;
                        }
                        else if (replacement.CompareTo("${level}") == 0)
                        {
                            value = entry.Level.ToString();
                        }
                        else if (replacement.CompareTo("${logdate}") == 0)
                        {
                            // Dates and numbers use ToString with the current culture's default
                            // format, so the text sent depends on the machine's culture settings.
                            value = entry.LogDate.ToString();
                        }
                        else if (replacement.CompareTo("${lastlogtime}") == 0)
                        {
                            value = entry.LastLogTime.ToString();
                        }
                        else if (replacement.CompareTo("${username}") == 0)
                        {
                            value = entry.UserName;
                        }
                        else if (replacement.CompareTo("${machinename}") == 0)
                        {
                            value = entry.MachineName;
                        }
                        else if (replacement.CompareTo("${currentappdomain}") == 0)
                        {
                            value = entry.CurrentAppDomain;
                        }
                        else if (replacement.CompareTo("${assemblyname}") == 0)
                        {
                            value = entry.AssemblyName;
                        }
                        else if (replacement.CompareTo("${namespace}") == 0)
                        {
                            value = entry.Namespace;
                        }
                        else if (replacement.CompareTo("${methodname}") == 0)
                        {
                            value = entry.MethodName;
                        }
                        else if (replacement.CompareTo("${filename}") == 0)
                        {
                            value = entry.FileName;
                        }
                        else if (replacement.CompareTo("${linenumber}") == 0)
                        {
                            value = entry.LineNumber;
                        }
                        else if (replacement.CompareTo("${processname}") == 0)
                        {
                            value = entry.ProcessName;
                        }
                        else if (replacement.CompareTo("${elapsedmilliseconds}") == 0)
                        {
                            value = entry.ElapsedMilliseconds.ToString();
                        }
                        else if (replacement.CompareTo("${elapsedseconds}") == 0)
                        {
                            value = entry.ElapsedSeconds.ToString();
                        }
                        else if (replacement.CompareTo("${callingmethod}") == 0)
                        {
                            value = entry.CallingMethod;
                        }
                        else if (replacement.CompareTo("${additionaldata}") == 0)
                        {
                            value = entry.AdditionalData;
                        }
                        else if (replacement.CompareTo("${binarydata}") == 0)
                        {
                            // The raw bytes are decoded as text with CurrentEncoding, the same
                            // encoding the XML is written in.
                            value = CurrentEncoding.GetString(entry.BinaryData);
                        }


                        // The key becomes the element name, so a key that isn't a valid XML name
                        // makes the writer throw; a null value gives an empty element.
                        writer.WriteElementString(Parameters.Keys[x], value);
                    }
                }

                // These three end elements close the method, Body and Envelope, in that order.
                writer.WriteEndElement();
                writer.WriteEndElement();

                writer.WriteEndElement();

                writer.Flush();
                data = outStream.ToArray();
            }

            return data;
        }
        #endregion

        /// <summary>
        /// Sends the log message to another location
        /// </summary>
        /// <param name="entry">A pre-formatted log entry to send</param>
        /// <returns>Success or failure</returns>
        public override bool LogMessage(LogEntry entry)
        {
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(new Uri(Url));
            byte[] data = GetRequestData(request, entry);

            if (data != null && data.Length > 0)
            {
                // Write the data to the request stream. 
                Stream streamOut = request.GetRequestStream();
                streamOut.Write(data, 0, data.Length);
                // The request stream is closed before GetResponse, which then sends the request.
                streamOut.Close();
            }

            // The response body is read to the end and discarded; an HTTP error status makes
            // GetResponse throw a WebException, so failures surface as exceptions rather than a
            // false return.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                Stream reader = response.GetResponseStream();
                StreamReader streamIn = new StreamReader(reader);
                streamIn.ReadToEnd();
            }

            return true;
        }
    }
}
