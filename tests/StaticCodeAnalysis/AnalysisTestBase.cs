using System;
using System.IO;
using Xunit;

namespace Tests.StaticCodeAnalysis
{
    /// <summary>
    /// The test classes share one collection: the first licence checks start the trials in the
    /// isolated store, and two first checks at once would both write them.
    /// </summary>
    [CollectionDefinition("StaticCodeAnalysis")]
    public class AnalysisCollection
    {
    }

    /// <summary>
    /// A fresh folder of source files per test, removed afterwards.
    /// </summary>
    [Collection("StaticCodeAnalysis")]
    public abstract class AnalysisTestBase : IDisposable
    {
        protected readonly string Root;

        protected AnalysisTestBase()
        {
            Root = Path.Combine(Path.GetTempPath(), "sca" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
        }

        public void Dispose()
        {
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }

        protected string Write(string relativePath, string text)
        {
            string path = Path.Combine(Root, relativePath.Replace('/', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text.Replace("\r\n", "\n").Replace("\n", "\r\n"));
            return path;
        }

        /// <summary>
        /// A C# class with one method per C# check, each breaking that check once, and a clean one
        /// </summary>
        protected const string CSharpViolations = @"using System;

namespace Sample
{
    public class Worker
    {
        private readonly object _locker = new object();

        public void Jump(int count)
        {
            start:
            count--;
            if (count > 0)
            {
                goto start;
            }
        }

        public void LockMe()
        {
            lock(this)
            {
                Console.WriteLine(""locked"");
            }
        }

        public int Later(int value)
        {
            throw new NotImplementedException(""later"");
        }

        public void Fail(string text)
        {
            throw new Exception(""failed"");
        }

        public void Rethrow()
        {
            try
            {
                Console.WriteLine(""x"");
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public int Complex(int a, int b)
        {
            int r = 0;
            if (a > 1) r++;
            if (a > 2) r++;
            if (a > 3) r++;
            if (a > 4) r++;
            if (a > 5) r++;
            if (b > 1 && a > 1) r++;
            if (b > 2 || a > 2) r++;
            while (r > 100) r--;
            for (int i = 0; i < 3; i++) r++;
            foreach (var c in ""ab"") r++;
            return r > 5 ? r : 0;
        }

        public int Clean(int a)
        {
            return a + 1;
        }
    }
}
";
    }
}
