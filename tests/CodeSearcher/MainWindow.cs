/*
 * Drives the main search form from tests. The constructor points XDG_DATA_HOME at a test folder,
 * then builds and shows the form and pumps messages. A 50 ms timer is started before the form
 * exists and watches for modal windows: each message box gets its title and text appended to
 * Messages and is closed with Answer, while any other modal form goes once to OnDialog. Get, Set
 * and Raise reach the form's private fields and handlers by reflection, and Raise pumps messages
 * afterwards so the handler's effects are in place before the caller asserts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TortaliaSoftware.CodeSearcher;

namespace Tests.CodeSearcher
{
    /// <summary>
    /// The program's main window as the program opens it, with its settings in a folder of its own
    /// (XDG_DATA_HOME, where Mono puts LocalApplicationData). Message boxes are answered and their
    /// texts kept; other dialogs are handed to OnDialog.
    /// </summary>
    internal sealed class MainWindow : IDisposable
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// A Windows Forms timer fires on the UI thread, so its Tick still runs inside the message
        /// loop of a modal dialog that blocks the handler which opened it; that is how dialogs get
        /// answered while Raise is still waiting.
        /// </summary>
        private readonly Timer _timer = new Timer { Interval = 50 };

        public readonly List<string> Messages = new List<string>();
        public Action<Form> OnDialog;
        public DialogResult Answer = DialogResult.Yes;
        public readonly frmMain Form;

        public MainWindow(string dataDirectory, string initialDirectory = "")
        {
            // This must be set before frmMain is constructed, so that whatever the form loads or
            // saves under LocalApplicationData goes to the test folder from the start.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataDirectory);
            _timer.Tick += AnswerDialogs;
            _timer.Start();
            Form = new frmMain(initialDirectory);
            Form.Show();
            Application.DoEvents();
        }

        public string DataFile(string name)
        {
            // Rebuilds the path of a file the form keeps in its own subfolder of the data
            // directory, so tests can check whether that file was written and read it.
            return Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "KellermanSoftware-Code-Searcher", name);
        }

        public T Get<T>(string field)
        {
            // GetField returns null for an unknown name, so a misspelled field fails here with a
            // NullReferenceException, and a wrong T fails the cast.
            return (T)typeof(frmMain).GetField(field, Private).GetValue(Form);
        }

        public void Set(string field, object value)
        {
            typeof(frmMain).GetField(field, Private).SetValue(Form, value);
        }

        /// <summary>Runs an event handler of the form, as its control would.</summary>
        public void Raise(string handler, EventArgs args = null)
        {
            // The form is passed as sender, and EventArgs.Empty stands in for null args, so the
            // handler sees the arguments a control event would give it.
            typeof(frmMain).GetMethod(handler, Private).Invoke(Form, new object[] { Form, args ?? EventArgs.Empty });
            Application.DoEvents();
        }

        public string LastMessage => Messages.LastOrDefault() ?? string.Empty;

        private void AnswerDialogs(object sender, EventArgs e)
        {
            // The modal forms are copied with ToList first, because answering a message box can
            // change Application.OpenForms while the loop is still walking it.
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
            {
                if (form.GetType().Name == "MessageBoxForm")
                {
                    // Each entry is "title: text", read from MessageBoxForm's private msgbox_text
                    // field; LastMessage and the tests compare against this exact form.
                    Messages.Add(form.Text + ": " + form.GetType().GetField("msgbox_text", Private).GetValue(form));
                    form.DialogResult = Answer;
                }
                else if (OnDialog != null)
                {
                    // OnDialog is cleared before the handler runs, so each handler answers only
                    // one dialog, and a form still open on the next tick is not handed to it
                    // again.
                    var handler = OnDialog;
                    OnDialog = null;
                    handler(form);
                }
            }
        }

        public void Dispose()
        {
            // The form is closed and disposed before the timer, so message boxes raised while the
            // form closes can still be answered.
            Form.Close();
            Form.Dispose();
            _timer.Dispose();
        }
    }
}
