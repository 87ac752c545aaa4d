/*
 * Runs the generator app's parts that have no window: BackgroundGenerator, InputFileValidator and
 * TemplateDirectoryWatcher. xUnit builds a new instance for each test, so each test gets its own
 * temporary folder, created in the constructor and deleted with its contents in Dispose. For the
 * background run the test installs QueueContext as the current synchronization context. Callbacks
 * that are posted are then queued, and run only when the test pumps them; the previous context is
 * restored afterwards. Callbacks that fail with one of IsMissingWpf's exception types are dropped,
 * so pumping goes on past UI work.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using KellermanSoftware.NUnitTestGenerator;
using Xunit;

namespace Tests.NUnitTestGenerator
{
    /// <summary>
    /// The WPF app (011) can't run here: its generation in the background, file checks and template
    /// folder watch are driven headless. Callbacks the worker posts run on a queue the test pumps;
    /// the wait cursor and message boxes of the app are WPF (not in Mono), so the pump stops there.
    /// </summary>
    public class AppTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "nunitgen-app-" + Guid.NewGuid().ToString("N"));

        public AppTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private sealed class QueueContext : SynchronizationContext
        {
            /// <summary>
            /// Filled from whatever thread posts and drained on the test thread, so every access
            /// takes a lock on it.
            /// </summary>
            public readonly Queue<Tuple<SendOrPostCallback, object>> Posted = new Queue<Tuple<SendOrPostCallback, object>>();

            /// <summary>
            /// Only Post is overridden, so Send keeps the base class behaviour of running the
            /// callback inline.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                lock (Posted) Posted.Enqueue(Tuple.Create(d, state));
            }

            /// <summary>
            /// Drains until the queue is empty, including callbacks that other callbacks post. Each
            /// item is dequeued under the lock but invoked outside it, so a callback can Post
            /// without blocking on the lock.
            /// </summary>
            public void RunPosted()
            {
                while (true)
                {
                    Tuple<SendOrPostCallback, object> item;
                    lock (Posted)
                    {
                        if (Posted.Count == 0) return;
                        item = Posted.Dequeue();
                    }

                    try { item.Item1(item.Item2); }
                    catch (Exception ex) when (IsMissingWpf(ex)) { }
                }
            }
        }

        /// <summary>
        /// File-not-found, type-load, type-initializer and invalid-operation failures are taken as
        /// UI parts being unavailable; any other exception still fails the test.
        /// </summary>
        private static bool IsMissingWpf(Exception ex)
        {
            return ex is FileNotFoundException || ex is TypeLoadException || ex is TypeInitializationException
                || ex is InvalidOperationException;
        }

        [Fact]
        public void BackgroundGenerator_GeneratesTheChosenFilesAndReportsProgress()
        {
            string source = Path.Combine(_dir, "CustMgr.cs");
            File.WriteAllText(source, LibraryTests.CSharpSource);
            string outDir = Path.Combine(_dir, "Tests");
            Directory.CreateDirectory(outDir);

            // Settings are put on ApplicationSettings.Instance before the generator is created.
            ApplicationSettings settings = ApplicationSettings.Instance;
            settings.TemplateDirectory = Path.GetDirectoryName(LibraryTests.Template("NUnit.cs"));
            settings.SelectedTemplate = "NUnit.cs";
            settings.OutputPath = outDir;
            settings.OverwriteFiles = true;
            settings.GenerateTestProject = false;
            settings.SaveConfiguration(new Configuration(null, "Test", "_", KellermanSoftware.NUnitTestGenerator_Library.Casing.Camel));

            var generator = new BackgroundGenerator();

            var context = new QueueContext();
            SynchronizationContext previous = SynchronizationContext.Current;
            // Installed before GenerateAsync is called, and restored in finally even when an
            // assert or the call throws.
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                // An exception of IsMissingWpf's kinds from starting the run is ignored; the
                // IsBusy assert then shows whether the run actually started.
                try { generator.GenerateAsync(new List<string> { source }, new ObservableCollection<string>()); }
                catch (Exception ex) when (IsMissingWpf(ex)) { }

                Assert.True(generator.IsBusy);
                DateTime deadline = DateTime.Now.AddSeconds(60);
                // Pumps queued callbacks every 20 ms until the generator is idle or 60 s have
                // passed; the asserts below then report a hang as a failure.
                while (generator.IsBusy && DateTime.Now < deadline)
                {
                    context.RunPosted();
                    Thread.Sleep(20);
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }

            Assert.False(generator.IsBusy);
            // One input file processed gives 100 percent and the singular message.
            Assert.Equal(100, generator.Progress);
            Assert.Equal("1 of 1 file was processed", generator.ProgressMessage);
            Assert.Equal(new[] { "CustMgrTest.cs" }, Directory.GetFiles(outDir).Select(Path.GetFileName));
            Assert.Contains("public void AddTest()", File.ReadAllText(Path.Combine(outDir, "CustMgrTest.cs")));
        }

        [Fact]
        public void InputFileValidator_AcceptsSourceAndProjectFilesOnly()
        {
            Assert.True(InputFileValidator.CheckIsValid(@"C:\Src\A.cs"));
            Assert.True(InputFileValidator.CheckIsValid("B.vbproj"));
            Assert.False(InputFileValidator.CheckIsValid("notes.txt"));
        }

        [Fact]
        public void TemplateDirectoryWatcher_ListsTheTemplatesAndFollowsTheFolder()
        {
            File.WriteAllText(Path.Combine(_dir, "A.cs"), "a");
            var templates = new List<string> { "Gone.cs" };
            ApplicationSettings.Instance.TemplateDirectory = _dir;

            new TemplateDirectoryWatcher(templates);
            Assert.Equal(new[] { "A.cs" }, templates);

            File.WriteAllText(Path.Combine(_dir, "B.vb"), "b");
            // The new file arrives through the watcher on another thread, so the test polls the
            // list for up to 20 s.
            DateTime deadline = DateTime.Now.AddSeconds(20);
            while (!templates.Contains("B.vb") && DateTime.Now < deadline) Thread.Sleep(50);
            Assert.Contains("B.vb", templates);
        }
    }
}
