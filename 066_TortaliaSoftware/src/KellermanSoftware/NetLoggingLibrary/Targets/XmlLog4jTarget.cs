/*
 * Writes log entries to .xml files as log4j event elements: both constructors set a message
 * template whose %Token% markers FormatMessage fills from an entry, ProcessLine turns the current
 * entry into the current line through that template, and ProcessField hands each field it receives
 * to Util.ReplaceXMLCharacters.
 */
using KellermanSoftware.Common;
using System;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    /// <summary>
    /// This target logs to a file with the Log4j XML format
    /// </summary>
    [Serializable]
    public sealed class XmlLog4jTarget : BaseFileTarget
    {
        /// <summary>
        /// Create a new instance of the XmlLog4jTarget
        /// </summary>
        public XmlLog4jTarget()
        {
            Name = "XmlLog4jTarget";
            // Each event is a standalone fragment ended by %NewLine%. The thread attribute takes
            // %ProcessName%, the timestamp takes %MillisecondsSince1970%, and class joins
            // %Namespace% and %ClassName% with a dot.
            MessageFormat = @"<log4j:event logger=""%LoggerName%"" timestamp=""%MillisecondsSince1970%"" level=""%LogLevel%"" thread=""%ProcessName%""><log4j:message>%Message%</log4j:message><log4j:properties><log4j:data name=""log4jmachinename"" value=""%MachineName%"" /><log4j:data name=""log4net:HostName"" value=""%CurrentAppDomain%"" /><log4j:data name=""log4net:UserName"" value=""%UserName%"" /><log4j:data name=""log4japp"" value=""%AssemblyName%"" /></log4j:properties><log4j:locationInfo class=""%Namespace%.%ClassName%"" method=""%MethodName%"" file=""%FileName%"" line=""%LineNumber%"" /></log4j:event>%NewLine%";
        }

        /// <summary>
        /// Create a new instance of the XmlLog4jTarget
        /// </summary>
        /// <param name="path">Where to serialize the file</param>
        public XmlLog4jTarget(string path)
            : base(path)
        {
            Name = "XmlLog4jTarget";
            // This template is the same as the one in the parameterless constructor, so the two
            // copies must be changed together.
            MessageFormat = @"<log4j:event logger=""%LoggerName%"" timestamp=""%MillisecondsSince1970%"" level=""%LogLevel%"" thread=""%ProcessName%""><log4j:message>%Message%</log4j:message><log4j:properties><log4j:data name=""log4jmachinename"" value=""%MachineName%"" /><log4j:data name=""log4net:HostName"" value=""%CurrentAppDomain%"" /><log4j:data name=""log4net:UserName"" value=""%UserName%"" /><log4j:data name=""log4japp"" value=""%AssemblyName%"" /></log4j:properties><log4j:locationInfo class=""%Namespace%.%ClassName%"" method=""%MethodName%"" file=""%FileName%"" line=""%LineNumber%"" /></log4j:event>%NewLine%";
        }

        /// <summary>
        /// Returns .xml
        /// </summary>
        protected override string Extension
        {
            get
            {
                return ".xml";
            }
        }

        ///<inheritdoc/>
        protected override void ProcessLine()
        {
            CurrentLine = FormatMessage(CurrentEntry);
        }

        ///<inheritdoc/>
        protected override string ProcessField(string field)
        {
            // Fields only go through the XML-character replacement, with none of the newline
            // handling that XmlTarget.ProcessField adds.
            return Util.ReplaceXMLCharacters(field);
        }
    }
}
