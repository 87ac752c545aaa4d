using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KellermanSoftware.FileSearchLibrary;
using TortaliaSoftware.FileSearchLibrary;

namespace Tests.FileSearch
{
    /// <summary>
    /// A fresh folder tree per test, removed afterwards. The test classes share one collection, so
    /// they run one after another: the first licence check starts the trial in the isolated store,
    /// and two first checks at once would both write it.
    /// </summary>
    public abstract class FileSearchTestBase : IDisposable
    {
        protected readonly string Root;

        protected FileSearchTestBase()
        {
            Root = Path.Combine(Path.GetTempPath(), "fs" + Guid.NewGuid().ToString("N"));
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
            File.WriteAllText(path, text);
            return path;
        }

        protected SearchParms Parms(string searchString, SearchExpressionType type = SearchExpressionType.PlainText)
        {
            var parms = new SearchParms(true) { SearchString = searchString, SearchExpressionType = type };
            parms.DirectoriesToSearch.Add(Root);
            return parms;
        }

        protected static List<string> Search(SearchParms parms)
        {
            return Names(new FileSearchLogic().SearchFiles(parms));
        }

        protected static List<string> Names(IEnumerable<string> paths)
        {
            return paths.Select(Path.GetFileName).OrderBy(o => o, StringComparer.Ordinal).ToList();
        }
    }
}
