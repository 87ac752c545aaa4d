using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TortaliaSoftware.NetCodeGenerator;
using Xunit;

namespace Tests.CodeGenerator
{
    [CollectionDefinition("CodeGenerator", DisableParallelization = true)]
    public class CodeGeneratorCollection { }

    /// <summary>
    /// Each test gets its own settings, keywords and data folders (Mono finds them through the XDG
    /// variables) and a temp folder
    /// </summary>
    [Collection("CodeGenerator")]
    public abstract class CodeGeneratorTestBase : IDisposable
    {
        protected readonly string Folder;

        /// <summary>The texts of the message boxes the program showed (each is closed at once)</summary>
        protected readonly List<string> MessageBoxes = new List<string>();

        private readonly Timer _messageBoxCloser = new Timer { Interval = 50 };

        protected CodeGeneratorTestBase()
        {
            _messageBoxCloser.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible).ToList())
                {
                    MessageBoxes.Add(string.Join(" ", box.Controls.Cast<Control>().Select(c => c.Text)) + " " + box.Text);
                    box.Close();
                }
            };
            _messageBoxCloser.Start();
            Folder = Path.Combine(Path.GetTempPath(), "codegen-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Folder, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Folder, "data"));
        }

        public virtual void Dispose()
        {
            _messageBoxCloser.Dispose();
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                form.Dispose();
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Pumps the window messages until the condition holds
        /// </summary>
        protected static void WaitFor(Func<bool> condition, int seconds = 60)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Answers the modal dialogs that open while the action runs, in order: each answer waits for
        /// a shown form of its type
        /// </summary>
        protected static void WithDialogs(Action action, params (Type type, Action<Form> answer)[] answers)
        {
            var queue = new Queue<(Type type, Action<Form> answer)>(answers);
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                if (queue.Count == 0)
                    return;
                var next = queue.Peek();
                var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => next.type.IsInstanceOfType(f) && f.Visible && f.Modal);
                if (form == null)
                    return;
                queue.Dequeue();
                next.answer(form);
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Dispose();
            }

            Assert.Empty(queue);
        }
    }

    /// <summary>
    /// The real main window with its file dialogs and message boxes answered by the test
    /// </summary>
    public class TestMainForm : frmMain
    {
        public readonly Queue<string> FilesToPick = new Queue<string>();
        public readonly List<string> Warnings = new List<string>();
        public readonly List<Exception> Exceptions = new List<Exception>();

        public override string OpenFile(string title, string initialDirectory, string filter)
        {
            return FilesToPick.Count > 0 ? FilesToPick.Dequeue() : string.Empty;
        }

        public override string SaveFile(string title, string initialDirectory, string filter, string defaultExt)
        {
            return FilesToPick.Count > 0 ? FilesToPick.Dequeue() : string.Empty;
        }

        public override void MessageBoxWarning(string text, string caption)
        {
            Warnings.Add(text);
        }

        public override void HandleException(Exception ex)
        {
            Exceptions.Add(ex);
        }
    }
}
