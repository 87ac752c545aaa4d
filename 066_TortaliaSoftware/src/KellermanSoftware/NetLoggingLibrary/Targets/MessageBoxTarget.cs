/*
 * Shows each log entry in a modal message box whose icon follows the entry's level: information
 * for DEBUG and INFO, warning for WARN, and error for ERROR and FATAL.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    [Serializable]
    public class MessageBoxTarget : BaseTarget
    {
        public MessageBoxTarget()
        {
            Name = "MessageBoxTarget";
            Caption = "Logging";
        }

        [XmlIgnore]
        public string Caption { get; set; }

        public override bool LogMessage(LogEntry entry)
        {
            var message = FormatMessage(entry);

            // MessageBox.Show blocks until the user closes the box. A level outside these five
            // cases shows nothing but still returns true.
            switch (entry.Level)
            {
                case LoggingLevel.DEBUG:
                case LoggingLevel.INFO:
                    MessageBox.Show(message, Caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    break;
                case LoggingLevel.WARN:
                    MessageBox.Show(message, Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                case LoggingLevel.ERROR:
                case LoggingLevel.FATAL:
                    MessageBox.Show(message, Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
            }

            return true;
        }
    }
}
