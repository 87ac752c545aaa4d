using System;
using System.IO;
using KellermanSoftware.Common;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    /// <summary>
    /// Writes entries as table rows of an XHTML page on disk, with log.css beside it. Each row's
    /// class is its log level, which log.css colours.
    /// </summary>
    [Serializable]
    public sealed class HtmlTarget : BaseFileTarget
    {
        public HtmlTarget()
        {
            Name = "HtmlTarget";
            Setup();
        }

        public HtmlTarget(string path) : base(path)
        {
            Name = "HtmlTarget";
            Setup();
        }

        private void Setup()
        {
            Header = IsolatedHtmlTarget.HtmlHeader + Environment.NewLine;
            Footer = IsolatedHtmlTarget.HtmlFooter + Environment.NewLine;
            MessageFormat = IsolatedHtmlTarget.HtmlMessageFormat;
        }

        override protected string Extension => ".htm";

        override protected void ProcessLine()
        {
            // The page links log.css by a relative path, so the stylesheet is written beside it
            // when missing.
            string cssPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(LogFilePathExpanded)), "log.css");
            if (!File.Exists(cssPath))
            {
                File.WriteAllText(cssPath, "#headerrow { color: White; background-color: Black; }" + Environment.NewLine +
                                           ".DEBUG { background-color: #99FFCC; }" + Environment.NewLine +
                                           ".INFO { background-color: #99FFFF; }" + Environment.NewLine +
                                           ".WARN { background-color: #FFFFCC; }" + Environment.NewLine +
                                           ".ERROR { background-color: #FF99CC; }" + Environment.NewLine);
            }

            CurrentLine = FormatMessage(CurrentEntry);
        }

        /// <summary>
        /// Null fields become empty. Newlines become "|" so each entry stays on one line, and XML
        /// special characters are escaped so field text cannot break the markup.
        /// </summary>
        override protected string ProcessField(string field)
        {
            field = field ?? string.Empty;
            field = field.Replace(Environment.NewLine, "|");
            return Util.ReplaceXMLCharacters(field);
        }
    }
}
