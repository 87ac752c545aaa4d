using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    /// <summary>
    /// Appends each entry to a WinForms RichTextBox, coloured by its level
    /// </summary>
    [Serializable]
    public class RichTextboxTarget : BaseTarget
    {
        public RichTextboxTarget()
        {
            Name = "RichTextboxTarget";
        }

        [XmlIgnore]
        public RichTextBox RichTextboxControl { get; set; }

        private static Color GetLogColor(LogEntry entry)
        {
            switch (entry.Level)
            {
                case LoggingLevel.DEBUG:
                    return Color.Black;
                case LoggingLevel.INFO:
                    return Color.Green;
                case LoggingLevel.WARN:
                    return Color.Blue;
                default:
                    return Color.Red;
            }
        }

        public override bool LogMessage(LogEntry entry)
        {
            if (RichTextboxControl == null)
                RichTextboxControl = new RichTextBox();

            MethodInvoker append = () =>
            {
                RichTextboxControl.SelectionStart = RichTextboxControl.TextLength;
                RichTextboxControl.SelectionLength = 0;
                RichTextboxControl.SelectionColor = GetLogColor(entry);
                RichTextboxControl.AppendText(FormatMessage(entry));
            };

            if (RichTextboxControl.InvokeRequired)
                RichTextboxControl.Invoke(append);
            else
                append();

            return true;
        }

        public override void ClearLog()
        {
            base.ClearLog();
            if (RichTextboxControl == null)
                return;

            if (RichTextboxControl.InvokeRequired)
                RichTextboxControl.Invoke(new MethodInvoker(RichTextboxControl.Clear));
            else
                RichTextboxControl.Clear();
        }
    }
}
