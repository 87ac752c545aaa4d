/*
 * Checks targets that write to operating system and desktop facilities: the event log, text boxes,
 * rich text boxes and message boxes. The event log test points Mono's local event log store into
 * the test directory and restores the environment afterwards. The WinForms tests go through
 * RunSta, which runs the body on a single-threaded apartment thread and rethrows its failure on
 * the test thread. The message box test closes the modal box from a timer so the blocked log call
 * can return.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using KellermanSoftware.NetLoggingLibrary;
using KellermanSoftware.NetLoggingLibrary.Targets;
using Xunit;

namespace Tests.Logging
{
    public class SystemTargetTests : LoggingTestBase
    {
        [Fact]
        public void EventLogTargetWritesToTheLocalEventLog()
        {
            // Mono keeps its event logs in files under this directory
            string previous = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
            // Setting the variable before the first event log call sends the logs into the test
            // directory, which the base class deletes.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Dir);
            try
            {
                // Six hex digits of a GUID make the source name unique per run.
                string source = "LogTest" + Guid.NewGuid().ToString("N").Substring(0, 6);
                // Registered beforehand, as an installer does: Mono can't set the overflow policy of a
                // source the target registers itself, and the target then falls back to the Application log
                EventLog.CreateEventSource(source, "LogTestLog");
                Use(new EventLogTarget { EventLogName = "LogTestLog", EventLogSource = source, MessageFormat = "%Message%" });

                Log.Warn("to the event log");
                Assert.Null(Log.LoggingException);
                Log.CloseAllConnections();

                using (var eventLog = new EventLog("LogTestLog"))
                {
                    // The newest entry is the one written by this test.
                    EventLogEntry entry = eventLog.Entries.Cast<EventLogEntry>().Last();
                    Assert.Equal("to the event log", entry.Message);
                    // A WARN entry is written with the Warning entry type.
                    Assert.Equal(EventLogEntryType.Warning, entry.EntryType);
                    Assert.Equal(source, entry.Source);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", previous);
            }
        }

        /// <summary>Runs on an STA thread, as WinForms code does (needs a display: xvfb-run)</summary>
        private static void RunSta(Action action)
        {
            Exception failure = null;
            // An exception inside the thread would not reach the test, so it is stored and
            // rethrown after Join.
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Join fails the test if the body takes longer than a minute.
            Assert.True(thread.Join(60000));
            if (failure != null)
            {
                throw new Exception("On the STA thread", failure);
            }
        }

        [Fact]
        public void TextboxAndRichTextboxTargetsAppendAndClear()
        {
            RunSta(() =>
            {
                using (var form = new Form())
                {
                    var box = new TextBox { Multiline = true };
                    var rich = new RichTextBox();
                    form.Controls.Add(box);
                    form.Controls.Add(rich);
                    Use(new TextboxTarget { TextboxControl = box, MessageFormat = "%LogLevel% %Message%%NewLine%" });
                    // The text box format ends with NewLine and the rich text box format with
                    // "\n", matching what each control's Text is expected to hold.
                    Use(new RichTextboxTarget { RichTextboxControl = rich, MessageFormat = "%LogLevel% %Message%\n" });

                    Log.Info("one");
                    Log.Error("two");
                    Assert.Equal("INFO one" + Environment.NewLine + "ERROR two" + Environment.NewLine, box.Text);
                    Assert.Equal("INFO one\nERROR two\n", rich.Text);
                    rich.Select(rich.Text.IndexOf("ERROR"), 5);
                    // The rich text target colours error entries red.
                    Assert.Equal(System.Drawing.Color.Red.ToArgb(), rich.SelectionColor.ToArgb());

                    // ClearLog empties both controls.
                    Log.ClearLog();
                    Assert.Equal("", box.Text);
                    Assert.Equal("", rich.Text);
                }
            });
        }

        [Fact]
        public void MessageBoxTargetShowsEachEntry()
        {
            string shown = null;
            RunSta(() =>
            {
                Use(new MessageBoxTarget { Caption = "Test caption", MessageFormat = "%LogLevel%: %Message%" });
                // Showing the box blocks Log.Warn in a modal loop; this timer still ticks inside
                // that loop, every 200 ms.
                var timer = new System.Windows.Forms.Timer { Interval = 200 };
                timer.Tick += (sender, e) =>
                {
                    // The first open form is taken as the message box; none exists until it is
                    // shown.
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault();
                    if (box != null)
                    {
                        // The timer stops first so it never ticks again while the box closes.
                        timer.Stop();
                        // Reads a non-public field named msgbox_text when the form type has one;
                        // otherwise the null-conditional gives nothing.
                        var text = box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        shown = box.Text + "|" + string.Join("|", AllText(box)) + "|" + text?.GetValue(box);
                        // Closing the box ends the modal loop and lets Log.Warn return.
                        box.Close();
                    }
                };
                timer.Start();
                Log.Warn("careful");
                timer.Dispose();
            });

            Assert.NotNull(shown);
            Assert.StartsWith("Test caption|", shown);
            Assert.Contains("WARN: careful", shown);
        }

        /// <summary>
        /// Yields the text of the control and then, depth first, of every descendant, so the
        /// message is found whatever control shows it.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<string> AllText(Control control)
        {
            yield return control.Text;
            foreach (Control child in control.Controls)
            {
                foreach (string text in AllText(child))
                {
                    yield return text;
                }
            }
        }
    }
}
