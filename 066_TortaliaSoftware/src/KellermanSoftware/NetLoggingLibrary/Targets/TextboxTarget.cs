/*
 * Appends each formatted log entry to a Windows Forms TextBox. When the call comes from a thread
 * other than the one that created the control, it is marshalled onto the UI thread.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace KellermanSoftware.NetLoggingLibrary.Targets;

/// <summary>
/// Write log messages to a windows textbox
/// </summary>
[Serializable]
public class TextboxTarget : BaseTarget
{
    public TextboxTarget():base()
    {
        Name = "TextboxTarget";
    }

    /// <summary>
    /// Textbox control to send the log to
    /// </summary>
    [XmlIgnore]
    public TextBox TextboxControl { get; set; }


    public override bool LogMessage(LogEntry entry)
    {
        // With no control assigned, a new detached TextBox is created, so logging still runs but
        // nothing is shown.
        if (TextboxControl == null)
            TextboxControl = new TextBox();

        if (TextboxControl.InvokeRequired)
        {
            // Invoke blocks until the UI thread has appended the text, so the logging thread waits
            // for it.
            TextboxControl.Invoke(new MethodInvoker(() => { TextboxControl.AppendText(FormatMessage(entry)); }));
        }
        else
        {
            TextboxControl.AppendText(FormatMessage(entry));            
        }

        return true;
    }

    public override void ClearLog()
    {
        base.ClearLog();
        if (TextboxControl == null)
            TextboxControl = new TextBox();

        if (TextboxControl.InvokeRequired)
        {
            // Clearing uses the same marshalling onto the UI thread as LogMessage.
            TextboxControl.Invoke(new MethodInvoker(TextboxControl.Clear));
        }
        else
        {
            TextboxControl.Clear();
        }
    }
}
