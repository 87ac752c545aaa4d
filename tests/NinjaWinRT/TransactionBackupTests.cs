/*
 * Runs transactions, bulk list saves, backups, packing, unused-space tracking, flushing, file
 * sizes and key numbering against databases opened in new temp folders. Where a result must
 * persist, the test checks it again after a close and reopen. xUnit builds a new class instance
 * per test, so the constructor points WINRT_LOCALFOLDER at a fresh folder for that test's backups,
 * and Dispose clears it. NamesAsync turns the stored Goals into "name:cost" strings so a whole
 * table can be compared in one assertion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using KellermanSoftware.NinjaWinRTDatabase;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using Xunit;
using static Tests.NinjaWinRT.NinjaDbProTests;

namespace Tests.NinjaWinRT
{
    /// <summary>A record whose serialization fails for the name "bad" (a save that breaks halfway through a list).</summary>
    public class Fragile
    {
        [PrimaryKey]
        public long Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The getter throws for "bad", so serializing such a record fails partway through a list
        /// save. The setter discards whatever is assigned, so Check holds no state of its own.
        /// </summary>
        public string Check
        {
            get { if (Name == "bad") throw new InvalidOperationException("bad"); return Name; }
            set { }
        }
    }

    /// <summary>
    /// Jobs 3 (transactions, bulk operations) and 5 (backups, pack, unused space, flush, sizes, next key) through
    /// NinjaDbPro on the stubbed LocalFolder; each database in a new temp folder, backups in a new LocalFolder
    /// ($WINRT_LOCALFOLDER) per test.
    /// </summary>
    public class TransactionBackupTests : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor, so the folder name is ready when the
        /// variable is set.
        /// </summary>
        private readonly string localFolder = NewFolder();

        public TransactionBackupTests()
        {
            Environment.SetEnvironmentVariable("WINRT_LOCALFOLDER", localFolder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("WINRT_LOCALFOLDER", null);
        }

        private static async Task<string[]> NamesAsync(NinjaDbPro db)
        {
            // A decimal keeps the scale it was written with, so 2m prints as "2" and an unset cost
            // as "0", giving entries like "kept:2".
            return (await db.LoadAllAsync<Goal>()).Select(g => g.Name + ":" + g.Cost).ToArray();
        }

        [Fact]
        public async Task RollbackRestoresTheStateTheTransactionStartedFrom()
        {
            string dir = NewFolder();
            var db = await OpenAsync(dir);
            Goal kept = await db.SaveAsync(new Goal { Name = "kept", Cost = 1m });
            // This is the size before the transaction. After the rollback the data file must be
            // back to exactly this size, not merely hold the same records.
            long dataSize = db.DataFileSize;

            await db.StartTransaction();
            Assert.True(db.IsTransactionOpen);
            kept.Cost = 2m;
            await db.SaveAsync(kept);
            await db.SaveAsync(new Goal { Name = "dropped" });
            // Inside the transaction, both the update and the new record are visible to loads.
            Assert.Equal(new[] { "kept:2", "dropped:0" }, await NamesAsync(db));

            await db.Rollback();
            Assert.False(db.IsTransactionOpen);
            Assert.Equal(new[] { "kept:1" }, await NamesAsync(db));
            Assert.Equal(dataSize, db.DataFileSize);
            await db.CloseDatabaseAsync();

            // Reopening shows the rollback reached the files, not only the open instance.
            db = await OpenAsync(dir);
            Assert.Equal(new[] { "kept:1" }, await NamesAsync(db));
            await db.CloseDatabaseAsync();
        }

        [Fact]
        public async Task ClosingCommitsAnOpenTransaction()
        {
            string dir = NewFolder();
            var db = await OpenAsync(dir);
            Goal first = await db.SaveAsync(new Goal { Name = "first", Cost = 1m });
            await db.StartTransaction();
            first.Cost = 3m;
            await db.SaveAsync(first);
            Goal second = await db.SaveAsync(new Goal { Name = "second" });
            second.Name = "second, renamed to a longer name";
            await db.SaveAsync(second);
            // The span "second" took first was written in this transaction: moved out of, it is free
            // again and takes the next record.
            long size = db.DataFileSize;
            await db.SaveAsync(new Goal { Name = "third" });
            Assert.Equal(size, db.DataFileSize);
            await db.CloseDatabaseAsync();

            // Closing committed the open transaction: the reopened database has no transaction
            // open and holds all three changes.
            db = await OpenAsync(dir);
            Assert.False(db.IsTransactionOpen);
            Assert.Equal(new[] { "first:3", "second, renamed to a longer name:0", "third:0" }, await NamesAsync(db));
            await db.CloseDatabaseAsync();
        }

        [Fact]
        public async Task TransactionCallsOutOfOrderAreRefused()
        {
            var db = await OpenAsync(NewFolder());
            // Rollback without a transaction is refused, as are a second StartTransaction and a
            // commit or rollback after the transaction has ended.
            await Assert.ThrowsAsync<NinjaDbProException>(() => db.Rollback());
            await db.StartTransaction();
            await Assert.ThrowsAsync<NinjaDbProException>(() => db.StartTransaction());
            Goal saved = await db.SaveAsync(new Goal { Name = "committed" });
            // CommitBulkOperationAsync also commits a transaction begun with StartTransaction, and
            // the saved record stays after it.
            await db.CommitBulkOperationAsync();
            Assert.False(db.IsTransactionOpen);
            await Assert.ThrowsAsync<NinjaDbProException>(() => db.CommitBulkOperationAsync());
            await Assert.ThrowsAsync<NinjaDbProException>(() => db.Rollback());
            Assert.Equal("committed", (await db.LoadAsync<Goal>(saved.Id)).Name);
            await db.CloseDatabaseAsync();
            // Once the database is closed, a transaction cannot start.
            await Assert.ThrowsAsync<NinjaDbProException>(() => db.StartTransaction());
        }

        [Fact]
        public async Task AnInterruptedTransactionIsRolledBackOnOpen()
        {
            string dir = NewFolder();
            var db = await OpenAsync(dir);
            await db.SaveAsync(new Goal { Name = "kept" });
            await db.StartTransaction();
            await db.SaveAsync(new Goal { Name = "lost" });
            // Dispose without CloseDatabaseAsync leaves the transaction unfinished, so the next
            // open must roll it back.
            db.Dispose();

            db = await OpenAsync(dir);
            Assert.False(db.IsTransactionOpen);
            Assert.Equal(new[] { "kept:0" }, await NamesAsync(db));
            // After that open, the file Goals.Database.nindex is not left in the folder.
            Assert.False(File.Exists(Path.Combine(dir, "Goals.Database.nindex")));
            await db.CloseDatabaseAsync();
        }

        [Fact]
        public async Task AFailingListSaveRollsTheBulkOperationBack()
        {
            string dir = NewFolder();
            var db = await OpenAsync(dir);
            await db.SaveAsync(new Fragile { Name = "before" });

            // The list is saved as one unit. When its second item fails, the first is undone too
            // and no transaction stays open.
            await Assert.ThrowsAnyAsync<Exception>(() =>
                db.SaveAsync(new List<Fragile> { new Fragile { Name = "first" }, new Fragile { Name = "bad" } }));
            Assert.False(db.IsTransactionOpen);
            Assert.Equal(new[] { "before" }, (await db.LoadAllAsync<Fragile>()).Select(f => f.Name));

            // The database stays usable after the failure. After a reopen, both records saved
            // outside the failed list are there, in order.
            await db.SaveAsync(new Fragile { Name = "after" });
            await db.CloseDatabaseAsync();
            db = await OpenAsync(dir);
            Assert.Equal(new[] { "before", "after" }, (await db.LoadAllAsync<Fragile>()).Select(f => f.Name));
            await db.CloseDatabaseAsync();
        }

        [Fact]
        public async Task BackupRestoresAndCanBeDeleted()
        {
            string dir = NewFolder();
            var db = await OpenAsync(dir);
            await db.SaveAsync(new Goal { Name = "kept" });
            // Backup number 1 goes into the test's LocalFolder. Restoring it drops "later" and
            // leaves the database open for further saves.
            await db.BackupAsync(1);
            await db.SaveAsync(new Goal { Name = "later" });

            await db.RestoreAsync(1);
            Assert.True(db.IsDatabaseOpen);
            Assert.Equal(new[] { "kept:0" }, await NamesAsync(db));
            await db.SaveAsync(new Goal { Name = "after restore" });
            await db.CloseDatabaseAsync();

            db = await OpenAsync(dir);
            Assert.Equal(new[] { "kept:0", "after restore:0" }, await NamesAsync(db));
            // Deleting the backup removes its folder. Restoring it afterwards throws, while the
            // open database and its records are untouched.
            await db.DeleteBackupAsync(1);
            Assert.Empty(Directory.GetDirectories(localFolder));
            await Assert.ThrowsAsync<NinjaDbProException>(() => db.RestoreAsync(1));
            Assert.True(db.IsDatabaseOpen);
            Assert.Equal(new[] { "kept:0", "after restore:0" }, await NamesAsync(db));
            await db.CloseDatabaseAsync();
            // A backup needs an open database.
            await Assert.ThrowsAsync<NinjaDbProException>(() => db.BackupAsync(2));
        }

        [Fact]
        public async Task PackDropsDeletedRecordsAndReportsTheBytesRecovered()
        {
            string dir = NewFolder();
            var db = await OpenAsync(dir);
            await db.SaveAsync(new List<Goal> { new Goal { Name = "a" }, new Goal { Name = "b" }, new Goal { Name = "c" } });
            await db.DeleteAsync<Goal>(1);
            await db.DeleteAsync<Goal>(2);
            long before = db.DataFileSize;

            // PackAsync returns the bytes it removed, so the data file shrinks by exactly that
            // amount. Only "c", key 3, survives, also after a reopen.
            long recovered = await db.PackAsync();
            Assert.True(recovered > 0);
            Assert.Equal(before - recovered, db.DataFileSize);
            Assert.Equal(new[] { "c:0" }, await NamesAsync(db));
            await db.CloseDatabaseAsync();

            db = await OpenAsync(dir);
            Assert.Equal(new[] { "c:0" }, await NamesAsync(db));
            await db.CloseDatabaseAsync();
        }

        [Fact]
        public async Task RecalculatedUnusedSpaceIsReused()
        {
            var db = await OpenAsync(NewFolder());
            // The four names have equal length, so the gaps freed by keys 1 and 3 are each meant
            // to take one later four-letter record.
            await db.SaveAsync(new List<Goal> { new Goal { Name = "aaaa" }, new Goal { Name = "bbbb" }, new Goal { Name = "cccc" }, new Goal { Name = "dddd" } });
            await db.DeleteAsync<Goal>(1);
            await db.DeleteAsync<Goal>(3);
            // The list save fills one gap; its commit forgets the other.
            await db.SaveAsync(new List<Goal> { new Goal { Name = "eeee" } });
            long size = db.DataFileSize;

            // Recalculation finds the gap the commit forgot, so "ffff" goes into it and the file
            // size stays the same.
            await db.ReCalculateUnusedSpaceAsync();
            await db.SaveAsync(new Goal { Name = "ffff" });
            Assert.Equal(size, db.DataFileSize);
            Assert.Equal(new[] { "bbbb:0", "dddd:0", "eeee:0", "ffff:0" }, await NamesAsync(db));
            await db.CloseDatabaseAsync();
        }

        [Fact]
        public async Task FlushWritesSavedRecordsToDiskAndSizesAddUp()
        {
            string dir = NewFolder();
            var db = await OpenAsync(dir);
            await db.SaveAsync(new Goal { Name = "flushed goal" });
            // SaveChanges flushes, so the name can be read straight from the data file.
            await db.SaveChanges();

            string dataFile = Path.Combine(dir, "Goals.Database.dll");
            // The open database may still hold the file for writing; FileShare.ReadWrite lets this
            // read-only handle open alongside it.
            using (var stream = new FileStream(dataFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                Assert.Contains("flushed goal", reader.ReadToEnd());
            Assert.Equal(new FileInfo(dataFile).Length, db.DataFileSize);
            Assert.Equal(new FileInfo(Path.Combine(dir, "Goals.Database.ninja")).Length, db.IndexFileSize);

            long schema = await db.GetSchemaFileSizeAsync();
            Assert.True(schema > 0);
            // The total is the data, index and schema file sizes added together, and
            // GetDatabaseSizeAsync reports the same number.
            Assert.Equal(db.DataFileSize + db.IndexFileSize + schema, await db.GetTotalFileSize());
            Assert.Equal(await db.GetTotalFileSize(), await db.GetDatabaseSizeAsync());
            await db.CloseDatabaseAsync();
        }

        [Fact]
        public async Task NextPrimaryKeyFollowsTheHighestStoredKeyAndIsHandedOutOnce()
        {
            string dir = NewFolder();
            var db = await OpenAsync(dir);
            // A type with no records starts at key 1.
            Assert.Equal(1, await db.GetNextPrimaryKeyValueAsync<Pet>());
            await db.SaveAsync(new List<Goal> { new Goal { Name = "a" }, new Goal { Name = "b" }, new Goal { Name = "c" } });
            await db.DeleteAsync<Goal>(2);
            await db.CloseDatabaseAsync();

            db = await OpenAsync(dir);
            // Keys 1 to 3 were used and 2 was deleted. The next value follows the highest stored
            // key, 3, giving 4 rather than the freed 2.
            Assert.Equal(4, await db.GetNextPrimaryKeyValueAsync<Goal>());
            // Each call hands out a new value, so after 4 and 5 are taken the save gets 6.
            Assert.Equal(5, await db.GetNextPrimaryKeyValueAsync<Goal>());
            Assert.Equal(6, (await db.SaveAsync(new Goal { Name = "d" })).Id);
            await db.CloseDatabaseAsync();
        }
    }
}
