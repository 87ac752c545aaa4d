/*
 * Gives tests control of a WinForms form running on its own STA thread with a real message loop.
 * The constructor blocks until the form has been shown. From then on, On marshals a delegate to
 * that thread with Form.Invoke and returns its result. Reflection reaches the form's private
 * fields, properties and methods. AcceptNextDialog polls from a timer on the form thread, WaitFor
 * polls from the caller, and Dispose closes the form and waits for the thread.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Tests.Sftp
{
    /// <summary>
    /// Runs a demo form with its own message loop on an STA thread (needs a display: xvfb-run) and calls its
    /// handlers and controls on that thread.
    /// </summary>
    internal sealed class FormHost : IDisposable
    {
        /// <summary>
        /// Instance members of either visibility are included, because the tests reach private
        /// designer fields and handlers.
        /// </summary>
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        private readonly Thread _thread;

        public Form Form { get; private set; }

        public FormHost(Func<Form> create)
        {
            // Set either by Shown or by a failure, so the constructor wakes at once instead of
            // waiting out the timeout.
            var shown = new ManualResetEventSlim();
            Exception failure = null;
            _thread = new Thread(() =>
            {
                try
                {
                    Form = create();
                    Form.Shown += (s, e) => shown.Set();
                    // Application.Run blocks this thread for the form's lifetime, pumping its
                    // messages until the form closes.
                    Application.Run(Form);
                }
                catch (Exception ex)
                {
                    // Kept so the constructor can throw it as the inner exception on the test
                    // thread.
                    failure = ex;
                    shown.Set();
                }
            });
            // WinForms and its dialogs need a single-threaded apartment, and this must be set
            // before Start.
            _thread.SetApartmentState(ApartmentState.STA);
            // As a background thread it cannot keep the test process alive if Dispose fails to end
            // the loop.
            _thread.IsBackground = true;
            _thread.Start();
            // Throws after 60 seconds without Shown, or at once if create or Run threw.
            if (!shown.Wait(60000) || failure != null)
                throw new Exception("The form did not start", failure);
        }

        /// <summary>
        /// Reads the field on the calling thread, and the control must still be used through On. An
        /// unknown name makes GetField return null, so GetValue throws NullReferenceException.
        /// </summary>
        public T Control<T>(string field) => (T)Form.GetType().GetField(field, Members).GetValue(Form);

        public object Get(string property) => On(() => Form.GetType().GetProperty(property, Members).GetValue(Form));

        public void Set(string property, object value) => On(() => { Form.GetType().GetProperty(property, Members).SetValue(Form, value); return null; });

        /// <summary>Calls a handler (or any method) of the form on its thread</summary>
        public object Call(string method, params object[] args)
        {
            return On(() =>
            {
                try
                {
                    // Arguments must match the method's parameters, for example (null,
                    // EventArgs.Empty) for a click handler. An unknown name returns null here and
                    // leads to NullReferenceException.
                    return Form.GetType().GetMethod(method, Members).Invoke(Form, args);
                }
                catch (TargetInvocationException ex)
                {
                    // Unwraps reflection's wrapper so tests see the handler's own exception type.
                    // Its stack trace restarts at this throw.
                    throw ex.InnerException;
                }
            });
        }

        /// <summary>
        /// Form.Invoke runs the delegate synchronously on the form thread and returns its value, so
        /// its exceptions reach the caller.
        /// </summary>
        public object On(Func<object> action) => Form.Invoke(action);

        /// <summary>Presses the accept button of the next dialog the form opens (a file or folder dialog)</summary>
        public void AcceptNextDialog()
        {
            On(() =>
            {
                // A WinForms timer ticks on the form thread every 200 ms, and the modal loop of a
                // dialog opened by a handler still dispatches those ticks.
                var timer = new System.Windows.Forms.Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    foreach (Form open in Application.OpenForms)
                    {
                        // The first visible form other than the host that has an accept button is
                        // taken as the dialog. The timer stops before the click so it fires only
                        // once.
                        if (open != Form && open.Visible && open.AcceptButton != null)
                        {
                            timer.Stop();
                            open.AcceptButton.PerformClick();
                            return;
                        }
                    }
                };
                timer.Start();
                return null;
            });
        }

        /// <summary>Waits until the condition, checked on the form's thread, holds</summary>
        public bool WaitFor(Func<bool> condition, int milliseconds = 30000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                // The condition runs on the form thread so it may read controls. It is checked
                // every 100 ms until it holds or the time runs out, and false means it never held.
                if ((bool)On(() => condition()))
                    return true;
                Thread.Sleep(100);
            }
            return false;
        }

        public void Dispose()
        {
            try
            {
                // Close ends Application.Run. Errors from a form or thread that is already gone
                // are swallowed so cleanup continues to the Join.
                On(() => { Form.Close(); return null; });
            }
            catch (Exception)
            {
            }
            // Waits at most 10 seconds. A thread still running after that is left behind as a
            // background thread.
            _thread.Join(10000);
        }
    }
}
