/*
 * Writes log entries to an .xml file as LogEntry elements between a LogEntries header and footer;
 * both constructors call Setup for the header, footer and template, ProcessLine fills the template
 * from the current entry, and ProcessField cleans each field.
 */
using KellermanSoftware.Common;
using System;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    /// <summary>
    /// This target logs to an XML file
    /// </summary>
    [Serializable]
    public sealed class XmlTarget : BaseFileTarget
    {
        ///<inheritdoc/>
        public XmlTarget()
        {
            Name = "XmlTarget";
            Setup();
        }

        ///<inheritdoc/>
        public XmlTarget(string path)
            :
            base(path)
        {
            Name = "XmlTarget";
            Setup();
        }

        private void Setup()
        {
            Header = "<LogEntries>" + Environment.NewLine;
            Footer = "</LogEntries>";
            MessageFormat = "\t<LogEntry logTime=\"%LogTime%\" message=\"%Message%\" additional=\"%Additional%\" totalMiliseconds=\"%TotalMilliseconds%\" logLevel=\"%LogLevel%\" machineName=\"%MachineName%\" userName=\"%UserName%\" processName=\"%ProcessName%\" callingMethod=\"%CallingMethod%\" lineNumber=\"%LineNumber%\"></LogEntry>%NewLine%";
        }

        ///<inheritdoc/>
        protected override string Extension
        {
            get { return ".xml"; }
        }

        ///<inheritdoc/>
        protected override void ProcessLine()
        {
            CurrentLine = FormatMessage(CurrentEntry);
        }

        ///<inheritdoc/>
        protected override string ProcessField(string field)
        {
            // A null field becomes empty, then each Environment.NewLine becomes "|", so a
            // multi-line message stays on one line: "a" + NewLine + "b" becomes "a|b" before the
            // XML-character replacement.
            field = field ?? string.Empty;
            field = field.Replace(Environment.NewLine, "|");
            return Util.ReplaceXMLCharacters(field);
        }
    }
}
