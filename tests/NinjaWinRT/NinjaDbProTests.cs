/*
 * End-to-end tests for an embedded object store. Each test opens the store in a fresh temporary
 * folder, saves Goal, Owner and Pet objects, and checks loading, counting, deleting, paging,
 * indexes, full-text search, XML export, encryption, child rows and persistence across a close and
 * reopen. The helpers below create the folder and open the store. One of them also seeds three
 * goals whose keys come out as 1, 2 and 3 and whose costs are 3, 5 and 5; the index tests'
 * expected key sets rest on those values. The tests call OpenDatabaseAsync before any other
 * operation, and a reopen builds a second instance on the same directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using KellermanSoftware.NinjaWinRTDatabase;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.NinjaWinRTDatabase.Indices;
using System.Linq;
using Xunit;

namespace Tests.NinjaWinRT
{
    /// <summary>
    /// Saving a Goal fills its PrimaryKey-marked Id with a nonzero key, as the save test asserts,
    /// and later saves of the same object update that row.
    /// </summary>
    public class Goal
    {
        [PrimaryKey]
        public long Id { get; set; }
        public string Name { get; set; }
        public decimal Cost { get; set; }
    }

    public class Owner
    {
        [PrimaryKey]
        public long Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Marked as a child relation, so saving an owner also stores each pet as a row of its own,
        /// which the foreign-key test counts through RowCountAsync&lt;Pet&gt;.
        /// </summary>
        [ForeignKey(Relationship.Child)]
        public List<Pet> Pets { get; set; }
    }

    public class Pet
    {
        [PrimaryKey]
        public long Id { get; set; }
        public string Name { get; set; }
    }

    public class NinjaDbProTests
    {
        /// <summary>
        /// Each call gets its own empty directory, so no test can find rows, indexes or licence
        /// state left by another test.
        /// </summary>
        private static NinjaDbPro NewDatabase(string name)
        {
            return new NinjaDbPro(NewFolder(), name);
        }

        internal static string NewFolder()
        {
            // The "N" format gives 32 hex digits with no hyphens, and a new GUID per call keeps
            // parallel tests from colliding on a folder name.
            string dir = Path.Combine(Path.GetTempPath(), "ninjawinrt-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public async Task OpenChecksTheLicenceAndRefusesAWrongKey()
        {
            var db = NewDatabase("Goals");
            db.UserName = "Someone";
            // The key must be rejected for this user name, and the failed open leaves the store
            // closed.
            db.LicenseKey = "bm90IGEga2V5";
            await Assert.ThrowsAsync<NinjaDbProException>(() => db.OpenDatabaseAsync());
            Assert.False(db.IsDatabaseOpen);

            // no user and key: the trial, started by the first open and kept in LocalFolder
            db.UserName = db.LicenseKey = null;
            await db.OpenDatabaseAsync();
            Assert.True(db.IsDatabaseOpen);
            await db.CloseDatabaseAsync();
        }

        [Fact]
        public async Task SavedObjectsLoadByKeyCountAndDelete()
        {
            var db = NewDatabase("Goals");
            await db.OpenDatabaseAsync();

            // SaveAsync hands back the object with its assigned key, which the later loads and
            // deletes use.
            Goal first = await db.SaveAsync(new Goal { Name = "Bike", Cost = 250m });
            Goal second = await db.SaveAsync(new Goal { Name = "Trip", Cost = 900m });
            Assert.NotEqual(0, first.Id);
            Assert.NotEqual(first.Id, second.Id);

            Goal loaded = await db.LoadAsync<Goal>(second.Id);
            Assert.Equal("Trip", loaded.Name);
            Assert.Equal(900m, loaded.Cost);
            Assert.Equal(2, await db.RowCountAsync<Goal>());

            // DeleteAsync returns how many rows it removed, and loading a removed key gives null
            // rather than an exception.
            Assert.Equal(1, await db.DeleteAsync<Goal>(first.Id));
            Assert.Null(await db.LoadAsync<Goal>(first.Id));
            Assert.Equal(1, await db.RowCountAsync<Goal>());

            // a record left unread for the expiry time leaves the page cache, however often others are read
            db.CacheExpirationTime = TimeSpan.FromMilliseconds(500);
            await db.LoadAsync<Goal>(second.Id);
            await db.SaveAsync(new Goal { Name = "Kite", Cost = 20m });
            // Ten passes of 100 ms last about a second, twice the 500 ms expiry. The second goal
            // is read every 100 ms so it stays, while Kite, untouched since its save, must age out
            // even with reads going on, which leaves exactly one cache entry.
            for (int i = 0; i < 10; i++)
            {
                await Task.Delay(100);
                Assert.Equal("Trip", (await db.LoadAsync<Goal>(second.Id)).Name);
            }
            Assert.Equal(1, PageCacheCount(db));

            await db.CloseDatabaseAsync();
        }

        /// <summary>
        /// Walks the private fields databaseContext, Schema, cacheInfo and Entries by reflection
        /// and counts the entries dictionary. If any of those fields is renamed, GetField returns
        /// null and the chain fails with a NullReferenceException.
        /// </summary>
        private static int PageCacheCount(NinjaDbPro db)
        {
            const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            object context = typeof(NinjaDbPro).GetField("databaseContext", Fields).GetValue(db);
            object schema = context.GetType().GetField("Schema", Fields).GetValue(context);
            object info = schema.GetType().GetField("cacheInfo", Fields).GetValue(schema);
            return ((System.Collections.IDictionary)info.GetType().GetField("Entries", Fields).GetValue(info)).Count;
        }
    
        [Fact]
        public async Task RecordsSurviveCloseAndReopen()
        {
            string dir = NewFolder();
            var db = new NinjaDbPro(dir, "Goals");
            await db.OpenDatabaseAsync();
            Goal saved = await db.SaveAsync(new Goal { Name = "Boat", Cost = 12m });
            saved.Cost = 14m;
            // Saving the same object again, with its Id already set, overwrites the row, so the
            // reopened store shows cost 14 and a row count of 1, not 2.
            await db.SaveAsync(saved);
            await db.CloseDatabaseAsync();

            var again = new NinjaDbPro(dir, "Goals");
            await again.OpenDatabaseAsync();
            Goal loaded = await again.LoadAsync<Goal>(saved.Id);
            Assert.Equal("Boat", loaded.Name);
            Assert.Equal(14m, loaded.Cost);
            Assert.Equal(1, await again.RowCountAsync<Goal>());
            await again.CloseDatabaseAsync();
        }

        [Fact]
        public async Task ListSaveLoadsAllAndPagesAndTruncates()
        {
            var db = NewDatabase("Goals");
            await db.OpenDatabaseAsync();
            // A list save stores each goal as its own row, and LoadAllAsync gives them back in
            // save order A, B, C.
            await db.SaveAsync(new List<Goal> { new Goal { Name = "A" }, new Goal { Name = "B" }, new Goal { Name = "C" } });

            List<Goal> all = await db.LoadAllAsync<Goal>();
            Assert.Equal(new[] { "A", "B", "C" }, all.ConvertAll(g => g.Name));
            // With rows A, B and C, the arguments (2, 1, false) return B alone, the second row
            // taken as a one-row page.
            List<Goal> page = await db.LoadPageAsync<Goal>(2, 1, false);
            Assert.Equal("B", Assert.Single(page).Name);

            // TruncateAsync returns the number of rows it removed, 3 here, and the table is empty
            // afterwards.
            Assert.Equal(3, await db.TruncateAsync<Goal>());
            Assert.Empty(await db.LoadAllAsync<Goal>());
            await db.CloseDatabaseAsync();
        }
    
        /// <summary>
        /// Builds and opens a store in the given directory; callers own the instance and must close
        /// it.
        /// </summary>
        internal static async Task<NinjaDbPro> OpenAsync(string dir, string name = "Goals")
        {
            var db = new NinjaDbPro(dir, name);
            await db.OpenDatabaseAsync();
            return db;
        }

        /// <summary>
        /// Seeds keys 1 to 3 in save order. Goals 2 and 3 share cost 5, and "pie" ends names 1 and
        /// 3, which are the key sets the index and search tests expect.
        /// </summary>
        internal static async Task<NinjaDbPro> OpenWithThreeGoalsAsync(string dir = null)
        {
            var db = await OpenAsync(dir ?? NewFolder());
            await db.SaveAsync(new List<Goal> { new Goal { Name = "apple pie", Cost = 3m },
                new Goal { Name = "banana split", Cost = 5m }, new Goal { Name = "cherry pie", Cost = 5m } });
            return db;
        }

        [Fact]
        public async Task IndexesAnswerQueriesAndCanBeRemoved()
        {
            var db = await OpenWithThreeGoalsAsync();
            // Non-unique, because two of the seeded goals share cost 5.
            await db.AddIndexAsync<Goal, decimal>("ByCost", "Cost", IndexStyle.NonUnique);
            Assert.True(await db.IndexExistsAsync<Goal>("ByCost"));

            var fives = await db.CreateIndexQueryAsync<Goal, decimal>("ByCost", 5m);
            // Keys are sorted before comparing, because the test does not rely on the order in
            // which the index returns matches.
            Assert.Equal(new long[] { 2, 3 }, fives.Select(r => r.PrimaryKey).OrderBy(k => k));
            // A page of one row in index order returns the cost-3 goal, so the lowest Cost comes
            // first when the last argument is true.
            List<Goal> byCost = await db.LoadPageByIndexAsync<Goal>("ByCost", 1, 1, true);
            Assert.Equal("apple pie", Assert.Single(byCost).Name);

            await db.RemoveIndexAsync<Goal>("ByCost");
            Assert.False(await db.IndexExistsAsync<Goal>("ByCost"));

            // A unique index takes a goal with no name
            await db.AddIndexAsync<Goal, string>("ByName", "Name", IndexStyle.Unique);
            await db.SaveAsync(new Goal { Cost = 1m });
            // The three seeded goals hold keys 1 to 3, so the nameless goal gets key 4 and is the
            // only match for a null name.
            Assert.Equal(4, Assert.Single(await db.CreateIndexQueryAsync<Goal, string>("ByName", null)).PrimaryKey);
            await db.CloseDatabaseAsync();
        }

        [Fact]
        public async Task FullTextIndexFindsAllOrAnyKeywords()
        {
            var db = await OpenWithThreeGoalsAsync();
            await db.AddFullTextIndexAsync<Goal>("Words", "Name");
            // The index record grows into its own padding instead of taking a second padded slot.
            Assert.True(db.DataFileSize < 2L * db.IndexPadding, db.DataFileSize.ToString());

            var pies = await db.SearchAllKeywordsAsync<Goal>("Words", "pie", true);
            Assert.Equal(new long[] { 1, 3 }, pies.Select(r => r.PrimaryKey).OrderBy(k => k));
            // Any-keyword search over "split cherry" matches banana split (2) and cherry pie (3).
            var any = await db.SearchAnyKeywordsAsync<Goal>("Words", "split cherry", true);
            Assert.Equal(new long[] { 2, 3 }, any.Select(r => r.PrimaryKey).OrderBy(k => k));
            // With true the match is case-sensitive, so "PIE" finds nothing.
            Assert.Empty(await db.SearchAllKeywordsAsync<Goal>("Words", "PIE", true));
            // With false, "PIE" matches both pies regardless of case and "Nothing" adds no match,
            // so the any-search returns 2 rows.
            Assert.Equal(2, (await db.SearchAnyKeywordsAsync<Goal>("Words", "PIE Nothing", false)).Count);
            await db.CloseDatabaseAsync();
        }

        [Fact]
        public async Task IndexesOfEachKindSurviveCloseAndReopen()
        {
            var db = await OpenWithThreeGoalsAsync();
            await db.AddIndexAsync<Goal, decimal>("ByCost", "Cost", IndexStyle.NonUnique);
            // The composite index is over Cost, then Name, and a later query passes its values in
            // that same order.
            await db.AddCompositeIndexAsync<Goal>("CostName", new List<string> { "Cost", "Name" }, IndexStyle.NonUnique);
            await db.AddFullTextIndexAsync<Goal>("Words", "Name");
            await db.CloseDatabaseAsync();

            // reopened twice: once as added, once after a save that rewrote the loaded indexes
            for (int open = 0; open < 2; open++)
            {
                db = new NinjaDbPro(db.DatabaseDirectory, "Goals");
                await db.OpenDatabaseAsync();
                Assert.True(await db.IndexExistsAsync<Goal>("Words"));
                Assert.Equal(new long[] { 2, 3 }, (await db.CreateIndexQueryAsync<Goal, decimal>("ByCost", 5m)).Select(r => r.PrimaryKey).OrderBy(k => k));
                Assert.Equal(3, Assert.Single(await db.CreateCompositeIndexQueryAsync<Goal>("CostName", new List<object> { 5m, "cherry pie" })).PrimaryKey);
                // The plum pie saved during the first pass gets key 4, so the second pass expects
                // it in the full-text results, which shows the reloaded index took the new row and
                // was written back.
                long[] pies = open == 0 ? new long[] { 1, 3 } : new long[] { 1, 3, 4 };
                Assert.Equal(pies, (await db.SearchAllKeywordsAsync<Goal>("Words", "pie", true)).Select(r => r.PrimaryKey).OrderBy(k => k));
                if (open == 0)
                    await db.SaveAsync(new Goal { Name = "plum pie", Cost = 7m });
                await db.CloseDatabaseAsync();
            }
        }

        [Fact]
        public async Task TableExportsAsXml()
        {
            var db = await OpenWithThreeGoalsAsync();
            string xml = await db.ExportTableToXmlAsync<Goal>();
            Assert.Contains("banana split", xml);
            Assert.Equal(3, System.Xml.Linq.XDocument.Parse(xml).Root.Elements().Count());
            await db.CloseDatabaseAsync();
        }
    
        [Fact]
        public async Task EncryptedDataHidesTextAndLoadsAfterReopen()
        {
            string dir = NewFolder();
            var db = new NinjaDbPro(dir, "Goals") { DataFormat = EncodingFormat.Encrypted, EncryptionPassword = "pw" };
            await db.OpenDatabaseAsync();
            Goal saved = await db.SaveAsync(new Goal { Name = "secret goal", Cost = 7m });
            await db.CloseDatabaseAsync();
            // The data file for a store named Goals is read as raw text, and the saved name must
            // not appear in it.
            Assert.DoesNotContain("secret goal", File.ReadAllText(Path.Combine(dir, "Goals.Database.dll")));

            // Reading back needs the same encrypted format and password as the writer used.
            var again = new NinjaDbPro(dir, "Goals") { DataFormat = EncodingFormat.Encrypted, EncryptionPassword = "pw" };
            await again.OpenDatabaseAsync();
            Assert.Equal("secret goal", (await again.LoadAsync<Goal>(saved.Id)).Name);
            await again.CloseDatabaseAsync();
        }
    
        [Fact]
        public async Task ChildrenThroughForeignKeysAreRowsOfTheirOwnAndLoadBack()
        {
            var db = NewDatabase("Pets");
            await db.OpenDatabaseAsync();
            Owner ann = await db.SaveAsync(new Owner { Name = "Ann", Pets = new List<Pet> { new Pet { Name = "Rex" }, new Pet { Name = "Tom" } } });

            Assert.Equal(2, await db.RowCountAsync<Pet>());
            // LoadAllWithChildrenAsync fills each owner's Pets from their own rows, here Rex and
            // Tom in save order.
            List<Owner> owners = await db.LoadAllWithChildrenAsync<Owner>();
            Assert.Equal(new[] { "Rex", "Tom" }, Assert.Single(owners).Pets.Select(p => p.Name));
            Assert.Equal(ann.Id, owners[0].Id);
            await db.CloseDatabaseAsync();
        }
    }
}
