/*
 * Builds a word index of three files into a folder beside the test root, then loads it back and
 * searches it in each expression mode. IndexLogic creates, loads, searches and deletes the index.
 * CreateIndexIfItDoesNotExist reuses what is already on disk, so a new file only shows up after
 * DeleteIndex. The index file name is a hash of the file criteria alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using KellermanSoftware.FileSearchLibrary;
using TortaliaSoftware.FileSearchLibrary;
using Xunit;

namespace Tests.FileSearch
{
    /// <summary>Job 5: the word index on disk.</summary>
    [Collection("FileSearch")]
    public class IndexTests : FileSearchTestBase
    {
        /// <summary>
        /// Sits under Root plus "idx", outside the searched tree, so the index's own files are
        /// never among those indexed; each test deletes that folder itself.
        /// </summary>
        private readonly string _indexPath;

        public IndexTests()
        {
            _indexPath = Path.Combine(Root + "idx", "index");
            Write("readme.txt", "The quick brown fox jumps over the lazy dog");
            Write("src/notes.md", "Fox tales\nand a cat");
            Write("src/other.txt", "nothing here, foxes");
        }

        private SearchParms IndexParms(string searchString, SearchExpressionType type = SearchExpressionType.PlainText)
        {
            // Without the default excludes: unlike a search, indexing does not drop the excludes
            // that name a folder of the searched path (the temp folder is "tmp").
            var parms = new SearchParms { SearchString = searchString, SearchExpressionType = type, IndexPath = _indexPath };
            parms.DirectoriesToSearch.Add(Root);
            return parms;
        }

        /// <summary>
        /// Each search reloads the index from disk, so it tests the saved copy, not the one just
        /// built.
        /// </summary>
        private List<string> SearchIndex(string searchString, SearchExpressionType type)
        {
            var logic = new IndexLogic();
            return Names(logic.SearchIndex(IndexParms(searchString, type), logic.LoadIndex(_indexPath)));
        }

        [Fact]
        public void CreatedIndexIsLoadedFromDiskAndSearchedInEachMode()
        {
            try
            {
                Index created = new IndexLogic().CreateIndex(IndexParms(null));
                Assert.Equal(3, created.FileIndex.Count);
                Assert.True(File.Exists(Path.Combine(_indexPath, "wordIndex.bin")));

                Index loaded = new IndexLogic().LoadIndex(_indexPath);
                Assert.Equal(created.FileIndex, loaded.FileIndex);
                Assert.Equal(created.WordIndex["fox"], loaded.WordIndex["fox"]);

                // FOX finds both Fox and fox, so lookups ignore case.
                Assert.Equal(new[] { "notes.md", "readme.txt" }, SearchIndex("FOX", SearchExpressionType.PlainText));
                // Whole word leaves out other.txt, whose only form is foxes.
                Assert.Equal(new[] { "notes.md", "readme.txt" }, SearchIndex("fox", SearchExpressionType.WholeWord));
                Assert.Equal(new[] { "readme.txt" }, SearchIndex("fox and dog", SearchExpressionType.BooleanExpression));
                // dog is in readme.txt and cat is in notes.md.
                Assert.Equal(new[] { "notes.md", "readme.txt" }, SearchIndex("dog or cat", SearchExpressionType.BooleanExpression));
                // Punctuation alone yields no words, so nothing matches.
                Assert.Empty(SearchIndex("...", SearchExpressionType.PlainText));
                Assert.Empty(SearchIndex("...", SearchExpressionType.BooleanExpression));
                // foxs is one edit from both fox and foxes.
                Assert.Equal(new[] { "notes.md", "other.txt", "readme.txt" }, SearchIndex("foxs", SearchExpressionType.Fuzzy));
                Assert.Equal(new[] { "other.txt" }, SearchIndex("other", SearchExpressionType.FilesOnly));
                // Directories-only matches the folder name and returns the files inside src.
                Assert.Equal(new[] { "notes.md", "other.txt" }, SearchIndex("src", SearchExpressionType.DirectoriesOnly));
                // A regular expression can't run against the word index.
                Assert.Throws<NotSupportedException>(() => SearchIndex("f.x", SearchExpressionType.RegularExpression));
            }
            finally
            {
                Directory.Delete(Root + "idx", true);
            }
        }

        [Fact]
        public void IndexIsCreatedOnceThenLoadedAndDeleted()
        {
            try
            {
                var logic = new IndexLogic();
                Index first = logic.CreateIndexAsync(IndexParms(null)).Result;
                Assert.Equal(3, first.FileIndex.Count);

                Write("later.txt", "fox");
                // later.txt is not counted, because the index on disk is loaded instead of
                // rebuilt.
                Assert.Equal(3, logic.CreateIndexIfItDoesNotExist(IndexParms(null)).FileIndex.Count);

                logic.DeleteIndex(IndexParms(null));
                Assert.False(Directory.Exists(_indexPath));
                Assert.Throws<DirectoryNotFoundException>(() => logic.LoadIndex(_indexPath));
                // With the folder gone, the index is built afresh and picks up later.txt.
                Assert.Equal(4, logic.CreateIndexIfItDoesNotExist(IndexParms(null)).FileIndex.Count);
            }
            finally
            {
                Directory.Delete(Root + "idx", true);
            }
        }

        [Fact]
        public void IndexHashNameFollowsTheFileCriteriaOnly()
        {
            string name = IndexParms("fox").GenerateIndexHashNameBasedOnCriteria();

            // The name is 32 upper-case hex digits followed by .bin.
            Assert.Matches("^[0-9A-F]{32}\\.bin$", name);
            // The search string and mode don't change the name.
            Assert.Equal(name, IndexParms("dog", SearchExpressionType.Fuzzy).GenerateIndexHashNameBasedOnCriteria());
            var other = IndexParms("fox");
            other.IncludeSubfolders = false;
            // Subfolders, size limits and extensions each change it.
            Assert.NotEqual(name, other.GenerateIndexHashNameBasedOnCriteria());
            other = IndexParms("fox");
            other.MinKB = 1;
            Assert.NotEqual(name, other.GenerateIndexHashNameBasedOnCriteria());
            other = IndexParms("fox");
            other.ValidExtensions = new HashSet<string> { ".txt" };
            Assert.NotEqual(name, other.GenerateIndexHashNameBasedOnCriteria());
        }
    }
}
