/*
 * Writes log entries as attributes of LogEntry elements inside a LogEntries root, in an
 * isolated-storage file with the .xml extension. Setup gives both constructors the same header,
 * footer and one-element-per-line format. ProcessField escapes each value so it stays a valid
 * attribute.
 */
using System;
using KellermanSoftware.Common;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    [Serializable]
    public sealed class IsolatedXmlTarget : BaseIsolatedFileTarget
    {
        public IsolatedXmlTarget()
        {
            Name = "IsolatedXmlTarget";
            Setup();
        }

        public IsolatedXmlTarget(string path)
            : base(path)
        {
            Name = "IsolatedXmlTarget";
            Setup();
        }

        private void Setup()
        {
            Header = "<LogEntries>" + Environment.NewLine;
            Footer = "</LogEntries>";
            MessageFormat = "\t<LogEntry logTime=\"%LogTime%\" message=\"%Message%\" additional=\"%Additional%\" totalMiliseconds=\"%TotalMilliseconds%\" logLevel=\"%LogLevel%\" machineName=\"%MachineName%\" userName=\"%UserName%\" processName=\"%ProcessName%\" callingMethod=\"%CallingMethod%\" lineNumber=\"%LineNumber%\"></LogEntry>%NewLine%";
        }

        override protected string Extension => ".xml";

        override protected void ProcessLine() 
        {
            CurrentLine = FormatMessage(CurrentEntry);
        }

        override protected string ProcessField(string field) 
        {
            field = field ?? string.Empty;
            // XML parsers normalise a raw newline inside an attribute into a space, so it is
            // replaced with '|' first.
            field = field.Replace(Environment.NewLine, "|");
            field = Util.ReplaceXMLCharacters(field);
            return field;
        }
    }
}
