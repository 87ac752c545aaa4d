/*
 * Writes log entries as rows of an HTML table in an isolated-storage file. Both constructors set
 * Header and Footer to the page's opening and closing markup, and set MessageFormat to one table
 * row per entry whose class is the entry's level. The path constructor also writes log.css to the
 * user store for the domain, with a background colour for the level classes DEBUG, INFO, WARN and
 * ERROR. ProcessField escapes each field so entry text cannot add markup.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using KellermanSoftware.Common;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    [Serializable]
    public sealed class IsolatedHtmlTarget : BaseIsolatedFileTarget
    {
        /// <summary>
        /// The page of the HTML targets: header, footer and one table row an entry
        /// </summary>
        internal const string HtmlHeader = "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\"><html xmlns=\"http://www.w3.org/1999/xhtml\"><head><title>Tortalia Logger</title><link href=\"log.css\" rel=\"stylesheet\" type=\"text/css\" /></head><body><table><thead><tr id=\"headerrow\"><th>Log Time</th><th>Message</th><th>Additional</th><th>Total Milliseconds</th><th>Log Level</th><th>Machine Name</th><th>User Name</th><th>Process Name</th><th>Calling Method</th><th>Line Number</th></tr></thead><tbody>";
        internal const string HtmlFooter = "</tbody></table></body></html>";
        /// <summary>
        /// %LogLevel% appears twice: once as the row's class, which picks the colour from log.css,
        /// and once as a visible cell.
        /// </summary>
        internal const string HtmlMessageFormat = "<tr class=\"%LogLevel%\"><td>%LogTime%</td><td>%Message%</td><td>%Additional%</td><td>%TotalMilliseconds%</td><td>%LogLevel%</td><td>%MachineName%</td><td>%UserName%</td><td>%ProcessName%</td><td>%CallingMethod%</td><td>%LineNumber%</td></tr>%NewLine%";

        /// <summary>
        /// No stylesheet is written here, because only the path constructor calls CreateCSSFile.
        /// </summary>
        public IsolatedHtmlTarget()
        {
            Name = "IsolatedHtmlTarget";
            Setup();
        }

        public IsolatedHtmlTarget(string path) : base(path)
        {
            CreateCSSFile();
            Name = "IsolatedHtmlTarget";
            Setup();
        }

        private void Setup()
        {

            Header = HtmlHeader + Environment.NewLine;
            Footer = HtmlFooter + Environment.NewLine;
            MessageFormat = HtmlMessageFormat;
        }

        override protected string Extension => ".htm";

        private void CreateCSSFile()
        {
            //Write the CSS

            IsolatedStorageFile fileStore = IsolatedStorageFile.GetUserStoreForDomain();

            // The stylesheet goes into the user's isolated store for the current application
            // domain.
            StreamWriter sw = new StreamWriter(new IsolatedStorageFileStream("\\log.css", FileMode.OpenOrCreate, FileAccess.ReadWrite,
                                                                             fileStore));
            sw.WriteLine("#headerrow");
            sw.WriteLine("{");
            sw.WriteLine("\tcolor:White;");
            sw.WriteLine("\tbackground-color: Black;");
            sw.WriteLine("}");
            sw.WriteLine("");
            // These class names are the upper-case level names that the row format puts into its
            // class attribute. FATAL has no rule of its own.
            sw.WriteLine(".DEBUG");
            sw.WriteLine("{");
            sw.WriteLine("\tbackground-color: #99FFCC;");
            sw.WriteLine("}");
            sw.WriteLine("");
            sw.WriteLine(".INFO");
            sw.WriteLine("{");
            sw.WriteLine("\tbackground-color: #99FFFF;");
            sw.WriteLine("}");
            sw.WriteLine("");
            sw.WriteLine(".WARN");
            sw.WriteLine("{");
            sw.WriteLine("\tbackground-color: #FFFFCC;");
            sw.WriteLine("}");
            sw.WriteLine("");
            sw.WriteLine(".ERROR");
            sw.WriteLine("{");
            sw.WriteLine("\tbackground-color: #FF99CC;");
            sw.WriteLine("}");
            sw.Close();
        }

        override protected void ProcessLine() 
        {
            CurrentLine = FormatMessage(CurrentEntry);
        }

        override protected string ProcessField(string field)
        {
            // A null field becomes empty, so Replace has a string to work on.
            field = field ?? string.Empty;
            // Newlines become '|' so each entry stays on one line of the file. For example, with a
            // Windows newline, "a\r\nb" becomes "a|b".
            field = field.Replace(Environment.NewLine, "|");
            field = Util.ReplaceXMLCharacters(field);
            return field;
        }
    }
}
