using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KellermanSoftware.FileSearchLibrary;
using TortaliaSoftware.FileSearchLibrary;
using Xunit;

namespace Tests.FileSearch
{
    public class FileSearchTests : IDisposable
    {
        private readonly string _root;

        public FileSearchTests()
        {
            _root = Path.Combine(Path.GetTempPath(), "fs" + Guid.NewGuid().ToString("N"));
            Write("readme.txt", "The quick brown fox jumps over the lazy dog");
            Write("src/Program.cs", "class Program\n{\n    // colour of the sky\n    int value = 42;\n}\n");
            Write("src/notes.md", "fox\nsecond line\nthird line");
            Write("bin/out.txt", "the fox in bin");
            Write("data/image.bin", "fox binary");
        }

        public void Dispose()
        {
            try { Directory.Delete(_root, true); } catch (IOException) { }
        }

        private string Write(string relativePath, string text)
        {
            string path = Path.Combine(_root, relativePath.Replace('/', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        private SearchParms Parms(string searchString, SearchExpressionType type = SearchExpressionType.PlainText)
        {
            var parms = new SearchParms(true) { SearchString = searchString, SearchExpressionType = type };
            parms.DirectoriesToSearch.Add(_root);
            return parms;
        }

        private static List<string> Names(IEnumerable<string> paths)
        {
            return paths.Select(Path.GetFileName).OrderBy(o => o).ToList();
        }

        [Fact]
        public void SearchFilesFindsTextInValidFilesOutsideExcludedFolders()
        {
            var result = new FileSearchLogic().SearchFilesWithResult(Parms("fox"));

            Assert.Equal(new[] { "notes.md", "readme.txt" }, Names(result.FilesFound));
            Assert.Contains(result.ExcludedDirectories, o => o.Key.EndsWith("bin") && o.Value == "bin");
            Assert.Equal("Not in the list of ValidExtensions", result.ExcludedFiles["image.bin"]);
        }
    }
}
