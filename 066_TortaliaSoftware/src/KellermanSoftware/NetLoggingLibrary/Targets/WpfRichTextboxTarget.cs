using KellermanSoftware.NetLoggingLibrary;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;
using System.Windows.Documents;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    /// <summary>
    /// This target logs to an WPF Toolkit RichTextbox control
    /// </summary>
    [Serializable]
    public class WpfRichTextboxTarget : BaseTarget
    {
        #region Helper Methods

        /// <summary>
        /// Gets the color of a log entry (colors convert from LogLevel)
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        private Color GetLogColor(LogEntry entry)
        {
            // ERROR and FATAL share red. Any level not listed here, including OFF, throws.
            switch (entry.Level)
            {
                case LoggingLevel.DEBUG:
                    return Color.FromRgb(0, 0, 0);
                case LoggingLevel.ERROR:
                    return Color.FromRgb(255, 0, 0);
                case LoggingLevel.INFO:
                    return Color.FromRgb(0, 255, 0);
                case LoggingLevel.WARN:
                    return Color.FromRgb(0, 0, 255);
                case LoggingLevel.FATAL:
                    return Color.FromRgb(255, 0, 0);
                default:
                    throw new Exception(string.Format("Need to add a new color for the ANSI Logger, New LogLevel: {0}", entry.Level));
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes an instance of the WpfRichTextboxTarget
        /// </summary>
        public WpfRichTextboxTarget()
        {
            Name = "WpfRichTextboxTarget";
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// Represents the WPF RichTextboxControl this target with log to
        /// </summary>
        [XmlIgnore()]
        public RichTextBox RichTextboxControl { get; set; }

        /// <summary>
        /// Get the current text in the control
        /// </summary>
        [XmlIgnore()]
        public string RichTextboxControlText
        {
            get
            {
                return new TextRange(RichTextboxControl.Document.ContentStart, RichTextboxControl.Document.ContentEnd).Text;
            }
        }
        #endregion


        /// <summary>
        /// Writes a log entry to the control
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        public override bool LogMessage(LogEntry entry)
        {
            if (RichTextboxControl == null)
            {
                // Without an assigned control the entry is written to a new control that is not
                // shown anywhere, so logging still succeeds.
                RichTextboxControl = new RichTextBox();
            }

            string message = FormatMessage(entry);
            RichTextboxControl.AppendText(message);

            TextPointer p2 = RichTextboxControl.Document.ContentEnd;
            // The selection start is counted back from the end by the length of the message just
            // appended, so only the new text is recoloured. The offset counts symbol positions,
            // not characters, so it can drift once the document holds several blocks.
            TextPointer p1 = RichTextboxControl.Document.ContentStart.GetPositionAtOffset(RichTextboxControlText.Length - message.Length + 1, LogicalDirection.Forward);
            RichTextboxControl.Selection.Select(p1, p2);
            RichTextboxControl.Selection.ApplyPropertyValue(Control.ForegroundProperty, new SolidColorBrush(GetLogColor(entry)));

            return true;
        }

        ///<inheritdoc/>
        public override void ClearLog()
        {
            base.ClearLog();
            // Assumes a control exists; calling this before any control is assigned or any message
            // is logged throws.
            RichTextboxControl.Document.Blocks.Clear();
        }
    }
}
