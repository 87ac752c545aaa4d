/*
 * Gives each code searcher test its own temporary folders and a way to open the main window over
 * them, and puts the environment back when the test ends.
 */
using System;
using System.IO;
using Xunit;

namespace Tests.CodeSearcher
{
    /// <summary>
    /// Tests placed in this collection run one at a time; they share the XDG_DATA_HOME variable
    /// that Dispose restores, and the clipboard.
    /// </summary>
    [CollectionDefinition("CodeSearcher", DisableParallelization = true)]
    public class CodeSearcherCollection { }

    /// <summary>
    /// A fresh folder per test: "data" holds the program's settings, "src" the files to search.
    /// </summary>
    public abstract class CodeSearcherTestBase : IDisposable
    {
        protected readonly string Root;
        protected readonly string Data;
        protected readonly string Source;
        /// <summary>
        /// Read when the test object is built, before any test code runs, so Dispose can put back
        /// the value the process had.
        /// </summary>
        private readonly string _dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        protected CodeSearcherTestBase()
        {
            // A GUID in N format (32 hex digits without hyphens) makes the folder name unique per
            // test.
            Root = Path.Combine(Path.GetTempPath(), "cs" + Guid.NewGuid().ToString("N"));
            Data = Path.Combine(Root, "data");
            Source = Path.Combine(Root, "src");
            Directory.CreateDirectory(Data);
            Directory.CreateDirectory(Source);
        }

        internal MainWindow Open(string initialDirectory = "")
        {
            // The window gets the data folder for its settings and the folder it starts in.
            return new MainWindow(Data, initialDirectory);
        }

        protected string Write(string name, string text)
        {
            string path = Path.Combine(Source, name);
            File.WriteAllText(path, text);
            return path;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
            // Deletion is best effort: an IOException, such as one from a file still open, leaves
            // the folder behind rather than failing the test.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
