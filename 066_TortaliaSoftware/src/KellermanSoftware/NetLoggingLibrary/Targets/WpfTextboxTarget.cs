using KellermanSoftware.NetLoggingLibrary;
using System;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    /// <summary>
    /// This target logs to an WPF Toolkit textbox control
    /// </summary>
    [Serializable]
    public class WpfTextboxTarget : BaseTarget
    {
        /// <summary>
        /// Create a new instance of the WpfTextboxTarget
        /// </summary>
        public WpfTextboxTarget()
        {
            Name = "WpfTextboxTarget";
        }

        #region Public Properties
        /// <summary>
        /// Represents the TextBoxControl this target with log to
        /// </summary>
        [XmlIgnore()]
        public TextBox WpfTextBox { get; set; }
        #endregion

        /// <summary>
        /// Writes a log entry to the control
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        public override bool LogMessage(LogEntry entry)
        {
            if (WpfTextBox == null)
            {
                // A control created here is never displayed; assign WpfTextBox before logging to
                // see output.
                WpfTextBox = new TextBox();
            }

            WpfTextBox.AppendText(FormatMessage(entry));
            return true;
        }

        ///<inheritdoc/>
        public override void ClearLog()
        {
            base.ClearLog();
            // Throws if no control has been assigned and nothing has been logged yet.
            WpfTextBox.Clear();
        }
    }
}
