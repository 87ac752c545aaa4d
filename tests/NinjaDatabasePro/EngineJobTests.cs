/*
 * Exercises the engine beyond plain storage: transactions and bulk operations, packing and space
 * accounting, backup and restore, encoded data, stored schema and XML, triggers, validation
 * attributes, the bounded cache and the licence check. Each test gets its own database from
 * DbFixture and drives it in an order the engine requires, such as opening before saving and
 * closing before a backup or restore. CountingTrigger records what each registered trigger was
 * handed, so a test can check both how often it fired and with what.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KellermanSoftware.NinjaDatabasePro;
using KellermanSoftware.NinjaDatabasePro.Constraint;
using Xunit;

namespace Tests.NinjaDatabasePro
{
    /// <summary>
    /// Jobs 7-13: transactions, maintenance, backups, encoded data, schema and XML, triggers and
    /// validation, the object cache.
    /// </summary>
    public class EngineJobTests
    {
        /// <summary>
        /// Keeps one entry per firing. Its TriggerType is Person, so Address children saved
        /// alongside a Person are not recorded.
        /// </summary>
        private sealed class CountingTrigger : ITrigger
        {
            public CountingTrigger(TriggerAction action)
            {
                TriggerAction = action;
            }

            public TriggerAction TriggerAction { get; private set; }

            public Type TriggerType
            {
                get { return typeof(Person); }
            }

            public List<string> Seen = new List<string>();

            public void ExecuteTrigger(Type type, object instance)
            {
                // A Person is recorded by its name. Any other value, such as what a delete passes,
                // goes through Convert.ToString, so a key of 5 is recorded as "5".
                Seen.Add(instance is Person ? ((Person)instance).Name : Convert.ToString(instance));
            }
        }

        /// <summary>
        /// Runs on file and isolated storage. A rolled-back save must vanish, while a committed
        /// bulk operation and a committed transaction must both persist.
        /// </summary>
        [Theory]
        [InlineData("File")]
        [InlineData("IsolatedStorage")]
        public void RollbackUndoesAndCommitKeeps(string storage)
        {
            var db = DbFixture.Open(storage);
            db.Save(new Person { Name = "Ann" });

            db.BeginTransaction();
            Assert.True(db.IsTransactionOpen);
            db.Save(new Person { Name = "Bob" });
            // Rollback discards the second save and closes the transaction, leaving only the
            // record saved before BeginTransaction.
            db.RollbackTransaction();
            Assert.False(db.IsTransactionOpen);
            Assert.Equal(new[] { "Ann" }, db.LoadAll<Person>().Select(p => p.Name).ToArray());

            db.BeginBulkOperation();
            db.Save(new Person { Name = "Cid" });
            db.CommitBulkOperation();
            db.BeginTransaction();
            db.Save(new Person { Name = "Dan" });
            db.CommitTransaction();
            db.Flush();
            // The three surviving records load in save order, and the rolled-back one is absent.
            Assert.Equal(new[] { "Ann", "Cid", "Dan" }, db.LoadAll<Person>().Select(p => p.Name).ToArray());
            // The transaction was already committed, so a second commit has nothing open and
            // throws.
            Assert.Throws<NinjaDbProException>(() => db.CommitTransaction());
            db.CloseDatabase();
        }

        /// <summary>
        /// Twenty records with names of over 200 characters, half of them then deleted, leave dead
        /// space in the data file for Pack to reclaim.
        /// </summary>
        [Fact]
        public void PackShrinksTheDataFileAndKeepsRecords()
        {
            var db = DbFixture.Open("File");
            db.IndexPadding = 0;
            var people = db.Save(Enumerable.Range(0, 20).Select(i => new Person { Name = new string('x', 200) + i }).ToList());
            db.Delete<Person>(people.Take(10).Select(p => p.PersonId).ToArray());

            long before = db.DataFileSize;
            // Pack must report a positive amount and the file must shrink, while the ten undeleted
            // records stay loadable.
            Assert.True(db.Pack() > 0);
            Assert.True(db.DataFileSize < before);
            Assert.Equal(10, db.LoadAll<Person>().Count);
            db.ReCalculateUnusedSpace();
            // After ReCalculateUnusedSpace, TotalFileSize must equal the data, index and schema
            // file sizes added together.
            Assert.Equal(db.DataFileSize + db.IndexFileSize + db.SchemaFileSize, db.TotalFileSize);
            Assert.Throws<ArgumentOutOfRangeException>(() => db.IndexPadding = -1);
            db.CloseDatabase();
        }

        /// <summary>
        /// The working directory is switched to a fresh temporary folder because backups are
        /// created as folders beneath it. After DeleteBackup the folder must have no subdirectories
        /// left.
        /// </summary>
        [Fact]
        public void BackupRestoreAndDeleteBackup()
        {
            string cwd = Environment.CurrentDirectory;
            string work = Path.Combine(Path.GetTempPath(), "ninjapro-bak-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(work);
            Environment.CurrentDirectory = work;

            try
            {
                var db = DbFixture.Open("File");
                db.Save(new Person { Name = "Ann" });
                // Backup is refused while the database is open, and succeeds once it is closed.
                Assert.Throws<NinjaDbProException>(() => db.Backup(1));
                db.CloseDatabase();

                db.Backup(1);
                db.OpenDatabase();
                db.Save(new Person { Name = "Bob" });
                db.CloseDatabase();

                // Restoring backup 1 drops the record saved after that backup, so only the first
                // record remains.
                db.Restore(1);
                db.OpenDatabase();
                Assert.Equal(new[] { "Ann" }, db.LoadAll<Person>().Select(p => p.Name).ToArray());
                db.CloseDatabase();

                db.DeleteBackup(1);
                Assert.Empty(Directory.GetDirectories(work));
            }
            finally
            {
                // The original working directory is put back even when an assertion fails.
                Environment.CurrentDirectory = cwd;
            }
        }

        /// <summary>
        /// For each format the record must survive a close and reopen. For the two formats that
        /// include encryption, the plain name must also be absent from the database's single .pridx
        /// file.
        /// </summary>
        [Theory]
        [InlineData(EncodingFormat.Encrypted)]
        [InlineData(EncodingFormat.Compressed)]
        [InlineData(EncodingFormat.EncryptedAndCompressed)]
        public void EncodedRecordsReadBack(EncodingFormat format)
        {
            var db = DbFixture.Create("File");
            // Format, password and salt are set on the database from DbFixture.Create before it is
            // opened.
            db.DataFormat = format;
            db.EncryptionPassword = "secret";
            db.EncryptionSalt = "pepper and salt";
            db.OpenDatabase();
            var ann = db.Save(new Person { Name = "Ann the encoded" });
            db.CloseDatabase();
            db.OpenDatabase();
            Assert.Equal("Ann the encoded", db.Load<Person>(ann.PersonId).Name);
            db.CloseDatabase();

            if (format != EncodingFormat.Compressed)
            {
                // Single() also requires exactly one .pridx file in the database directory.
                string data = File.ReadAllText(Directory.GetFiles(db.DatabaseDirectory, "*.pridx").Single());
                Assert.DoesNotContain("Ann the encoded", data);
            }
        }

        [Fact]
        public void EncryptionNeedsAPassword()
        {
            // Choosing Encrypted without setting EncryptionPassword makes the first save throw,
            // even on memory storage.
            var db = DbFixture.Open("Memory");
            db.DataFormat = EncodingFormat.Encrypted;
            Assert.Throws<NinjaDbProException>(() => db.Save(new Person { Name = "Ann" }));
        }

        [Fact]
        public void SchemaAndXml()
        {
            // SaveSchema stores class definitions under a schema password. LoadSchema instead
            // describes the tables the engine built from the types that have been saved.
            var db = DbFixture.Create("File");
            db.SchemaEncryptionPassword = "schema secret";
            db.OpenDatabase();
            db.SaveSchema(new List<SchemaClass> { new SchemaClass { Name = "Person", FullName = "Tests.Person", Definition = "class Person {}" } });
            Assert.Equal("class Person {}", db.ExportSchema().Single().Definition);
            Assert.True(db.SchemaFileSize > 0);

            db.Save(new Person { Name = "Ann", Age = 3 });
            // The Person table lists Name, leaves out Scratch because it carries IgnoreColumn, and
            // has an index on the primary key PersonId.
            var table = db.LoadSchema().Single(t => t.TableType == typeof(Person));
            Assert.Contains(table.Fields, f => f.Name == "Name");
            Assert.DoesNotContain(table.Fields, f => f.Name == "Scratch");
            Assert.Contains("PersonId", table.Indexes);

            string xml = db.ExportTableToXml<Person>();
            Assert.Contains("Ann", xml);
            var other = DbFixture.Open("Memory");
            other.ImportTableFromXml<Person>(xml);
            // The single exported row was the first Person saved, which gets key 1, so key 1
            // exists after the import.
            Assert.Equal("Ann", other.Load<Person>(1).Name);
            db.CloseDatabase();
        }

        /// <summary>
        /// The insert trigger sees only the first save. The update trigger sees only the second
        /// save, with the changed name. The delete trigger is handed the key rather than the
        /// object.
        /// </summary>
        [Fact]
        public void TriggersFireAroundInsertUpdateDelete()
        {
            var db = DbFixture.Open("File");
            var before = new CountingTrigger(TriggerAction.BeforeInsert);
            var afterUpdate = new CountingTrigger(TriggerAction.AfterUpdate);
            var afterDelete = new CountingTrigger(TriggerAction.AfterDelete);
            db.Triggers.Add(before);
            db.Triggers.Add(afterUpdate);
            db.Triggers.Add(afterDelete);

            var ann = db.Save(new Person { Name = "Ann", Addresses = new List<Address> { new Address { City = "Oslo" } } });
            ann.Name = "Anna";
            db.Save(ann);

            Assert.Equal(new[] { "Ann" }, before.Seen);
            Assert.Equal(new[] { "Anna" }, afterUpdate.Seen);
            db.Delete<Person>(ann.PersonId);
            Assert.Equal(new[] { ann.PersonId.ToString() }, afterDelete.Seen);
            db.CloseDatabase();
        }

        [Fact]
        public void ValidationReportsEveryBrokenRule()
        {
            var db = DbFixture.Open("Memory");
            // One save breaks three rules at once: Name is missing, Email is null, and Code has 8
            // characters against a limit of 5. The single exception must mention all three, using
            // the caption for Name.
            var error = Assert.Throws<NinjaDbProException>(() => db.Save(new Customer { Code = "TOO-LONG" }));
            Assert.Contains("Customer name", error.Message);
            Assert.Contains("Email", error.Message);
            Assert.Contains("Code", error.Message);

            var saved = db.Save(new Customer { Name = "Acme", Email = "a@b.c", Code = "ABC" });
            // Level was left at 0, so DefaultValue(7) applies. An explicit 3 is kept as given.
            Assert.Equal(7, db.Load<Customer>(saved.CustomerId).Level);
            var given = db.Save(new Customer { Name = "Beta", Email = "b@c.d", Code = "BCD", Level = 3 });
            Assert.Equal(3, db.Load<Customer>(given.CustomerId).Level);
        }

        [Fact]
        public void CacheKeepsRecentRecordsWithinItsSizeAndTime()
        {
            var db = DbFixture.Open("File");
            db.CacheExpirationTime = TimeSpan.FromMinutes(5);
            Assert.Equal(TimeSpan.FromMinutes(5), db.CacheExpirationTime);

            // The cache is tested directly on Indexing.FreeSpaceManager, whose entries are limited
            // by total byte size and by age.
            var cache = new Indexing.FreeSpaceManager();
            cache.SetMaxCacheSize(10);
            cache.Set("a", new Indexing.ColumnMetadata(new byte[6]));
            Assert.Equal(6, cache.Get("a").Length);
            cache.Set("b", new Indexing.ColumnMetadata(new byte[6]));
            // With a limit of 10, two 6-byte entries total 12, so storing "b" evicts the older
            // "a".
            Assert.Null(cache.Get("a"));

            cache.SetExpirationTime(TimeSpan.Zero);
            cache.Set("c", new Indexing.ColumnMetadata(new byte[2]));
            // A zero expiration time plus a 20 ms wait makes "c" expire before it is read.
            System.Threading.Thread.Sleep(20);
            Assert.Null(cache.Get("c"));

            cache.SetMaxCacheSize(0);
            cache.Set("d", new Indexing.ColumnMetadata(new byte[1]));
            // With a size limit of 0 nothing is kept, not even a 1-byte entry.
            Assert.Null(cache.Get("d"));
            db.CloseDatabase();
        }

        [Fact]
        public void LicenceRefusesAWrongKey()
        {
            var db = DbFixture.Create("Memory");
            db.UserName = "Someone";
            db.LicenseKey = "not-a-key";
            // A key that does not validate makes OpenDatabase throw, and the database must still
            // be closed afterwards.
            Assert.ThrowsAny<Exception>(() => db.OpenDatabase());
            Assert.False(db.IsDatabaseOpen);
        }
    }
}
