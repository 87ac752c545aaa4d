using System;
using System.Globalization;

namespace KellermanSoftware.NetLoggingLibrary
{
    /// <summary>
    /// Writes log entries to a file as XML elements
    /// </summary>
    internal sealed class XmlLogger : BaseFileLogger
    {
        /// <summary>
        /// Create an instance of the class and set the private members
        /// </summary>
        public XmlLogger(string path)
            : base(path)
        {
            Initialize();
        }

        /// <summary>
        /// Characters used with each log file
        /// </summary>
        protected override string Extension
        {
            get { return ".XML"; }
        }

        /// <summary>
        /// Each log file has a formatted header line
        /// </summary>
        protected override string Header
        {
            get { return "<Entry>"; }
        }

        /// <summary>
        /// Some log files have a formatted footer line
        /// </summary>
        protected override string Footer
        {
            get { return "</Entry>"; }
        }

        /// <summary>
        /// Created the formatted line from the last LogEntry object.
        /// Replaces special characters that would mess the XML up with
        /// the appropriate entity
        /// </summary>
        protected override void ProcessLine()
        {
            //create a new formatted line
            CurrentLine = String.Format(CultureInfo.InvariantCulture, "<LogEntry Message=\"{0}\" " +
                "AdditionalData=\"{1}\" LogTime=\"{2}\" " +
                "ElapsedTime=\"{3}\" LogLevel=\"{4}\" " +
                "UserName=\"{5}\" ProcessName=\"{6}\" " +
                "CallingMethod=\"{7}\" MachineName=\"{8}\"/>{9}",

                ProcessField(CurrentEntry.Message),
                ProcessField(CurrentEntry.AdditionalData),
                ProcessField(CurrentEntry.LogTime.ToString(DateFormat)),
                ProcessField(CurrentEntry.ElapsedTime.ToString(CultureInfo.InvariantCulture)),
                ProcessField(CurrentEntry.LogLevel.ToString()),
                ProcessField(CurrentEntry.UserName),
                ProcessField(CurrentEntry.ProcessName),
                ProcessField(CurrentEntry.CallingMethod),
                ProcessField(CurrentEntry.MachineName),
                Environment.NewLine);
        }

        /// <summary>
        /// Process a field so that no errors appear
        /// </summary>
        /// <param name="field">Field must not be null</param>
        /// <returns>A valid entity</returns>
        private string ProcessField(string field)
        {
            // A null field makes Replace throw; the catch turns that, or any failure while
            // escaping, into an empty attribute value, so one bad field never stops the entry from
            // being written.
            try
            {
                // Line breaks become spaces so that each entry stays on the single line
                // ProcessLine ends with Environment.NewLine. Only the exact Environment.NewLine
                // sequence is matched.
                field = field.Replace(Environment.NewLine, " ");

                // Every field is escaped, including the time, elapsed time and level text, because
                // each value goes inside a double-quoted attribute.
                field = Common.Util.ReplaceXMLCharacters(field);
            }
            catch
            {
                field = String.Empty;
            }

            return field;
        }

    }
}
