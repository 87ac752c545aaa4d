/*
 * Tests NinjaDb, which stores objects as files in a folder named by DatabaseName on a pluggable
 * IStorage. FileDatabase and IOStorage write to disk, and IsolatedStorageDatabase writes to the
 * user's isolated store. TestDb sets up a database in a unique folder for one storage kind. Its
 * Reopen gives a second NinjaDb on the same folder, so reads go through storage instead of the
 * writing instance, and Dispose removes the folder. The tests cover entries saved under their type
 * or under a file name, metadata, encoding formats, backups and copying a whole store.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using KellermanSoftware.NinjaDatabaseLite;
using TortaliaSoftware.NinjaDatabaseLite;
using Xunit;

namespace Tests.NinjaDatabaseLite
{
    /// <summary>
    /// Sample type with public read-write properties, used as the stored data throughout.
    /// </summary>
    public class Car
    {
        public string Make { get; set; }
        public int Year { get; set; }
    }

    /// <summary>
    /// A database on FileDatabase (a temp folder) or on the default IsolatedStorageDatabase (a folder of a
    /// unique name in the user store), removed afterwards
    /// </summary>
    internal sealed class TestDb : IDisposable
    {
        /// <summary>
        /// Set only for disk storage; null marks the isolated kind, and both Reopen and Dispose
        /// branch on it.
        /// </summary>
        private readonly string _tempDir;
        public NinjaDb Db { get; private set; }

        public TestDb(string storage)
        {
            // Any value other than "Isolated" means disk, and NewStorage picks the class from
            // "File" or any other value.
            if (storage != "Isolated")
            {
                _tempDir = Path.Combine(Path.GetTempPath(), "ninjalite-" + Guid.NewGuid().ToString("N"));
                Db = new NinjaDb(NewStorage(storage), string.Empty, string.Empty);
                // The database folder sits one level below the temp folder, so Dispose can remove
                // the whole tree at once.
                Db.DatabaseName = Path.Combine(_tempDir, "db");
            }
            else
            {
                // The parameterless constructor uses isolated storage, and the unique name keeps
                // runs apart.
                Db = new NinjaDb();
                Db.DatabaseName = "ninjalite-" + Guid.NewGuid().ToString("N");
            }
        }

        private static IStorage NewStorage(string storage)
        {
            // Any value but "File" gives IOStorage.
            return storage == "File" ? (IStorage)new FileDatabase() : new IOStorage();
        }

        /// <summary>
        /// A second NinjaDb on the same folder and storage kind
        /// </summary>
        public NinjaDb Reopen()
        {
            // The storage kind is read back from the live instance because the constructor
            // argument is not kept; a new storage object is made, so the second database does not
            // share the first one's.
            var db = _tempDir != null ? new NinjaDb(NewStorage(Db.Storage is FileDatabase ? "File" : "IO"), string.Empty, string.Empty) : new NinjaDb();
            db.DatabaseName = Db.DatabaseName;
            return db;
        }

        public void Dispose()
        {
            if (_tempDir != null)
            {
                if (Directory.Exists(_tempDir)) Directory.Delete(_tempDir, true);
            }
            else
            {
                var store = new IsolatedStorageDatabase();
                // Deletes every folder whose name starts with the database name, not just the
                // exact one.
                foreach (var dir in store.GetDirectoryNames(Db.DatabaseName + "*"))
                    store.DeleteDirectory(dir);
            }
            // The database is disposed only after its files are removed.
            Db.Dispose();
        }
    }

    public class NinjaDbTests
    {
        private static List<Car> Cars()
        {
            // Two cars in a known order, so index checks can tell them apart.
            return new List<Car> { new Car { Make = "Saab", Year = 1990 }, new Car { Make = "Volvo", Year = 2001 } };
        }

        [Fact]
        public void ConstructorsOpenTheFolderOnTheChosenStorage()
        {
            using (var db = new NinjaDb())
            {
                Assert.IsType<IsolatedStorageDatabase>(db.Storage);
                // The default constructor creates a "MyDatabase" folder in the store.
                Assert.True(db.Storage.DirectoryExists("MyDatabase"));
            }
            using (var db = new NinjaDb(string.Empty, string.Empty))
                Assert.IsType<IsolatedStorageDatabase>(db.Storage);

            string dir = Path.Combine(Path.GetTempPath(), "ninjalite-" + Guid.NewGuid().ToString("N"));
            try
            {
                foreach (IStorage storage in new IStorage[] { new FileDatabase(), new IOStorage() })
                {
                    using (var db = new NinjaDb(storage, string.Empty, string.Empty))
                    {
                        Assert.Same(storage, db.Storage);
                        // Each storage gets its own subfolder named after its class; assigning
                        // DatabaseName creates the folder and sets the storage's StorageDirectory
                        // to the same path.
                        db.DatabaseName = Path.Combine(dir, storage.GetType().Name);
                        Assert.True(Directory.Exists(db.DatabaseName));
                        Assert.Equal(db.DatabaseName, storage.StorageDirectory);
                        db.Save(Cars());
                        // Save with no name stores under the type, and Load of the same type with
                        // no name finds it.
                        Assert.Equal("Volvo", db.Load<List<Car>>()[1].Make);
                    }
                }
            }
            finally
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void AWrongLicenceKeyStopsTheConstructor()
        {
            // A non-empty user name with a bad key throws a plain Exception whose message contains
            // "invalid", while the empty strings used elsewhere are accepted.
            var ex = Assert.Throws<Exception>(() => new NinjaDb(new FileDatabase(), "Some User 12345", "not-a-key"));
            Assert.Contains("invalid", ex.Message);
        }

        [Theory]
        [InlineData("File")]
        [InlineData("Isolated")]
        public void SaveLoadDeleteUnderTypeAndFileName(string storage)
        {
            using (var t = new TestDb(storage))
            {
                var db = t.Db;
                // Nothing saved yet gives null, not an empty list or an exception.
                Assert.Null(db.Load<List<Car>>());

                db.Save(Cars());
                // A save under a file name is separate from the type entry, so loading Car with no
                // name still finds nothing.
                db.Save(new Car { Make = "Fiat", Year = 1975 }, "Cars.xml");

                using (var again = t.Reopen())
                {
                    Assert.Equal(new[] { "Saab", "Volvo" }, again.Load<List<Car>>().Select(c => c.Make));
                    Assert.Equal(1975, again.Load<Car>("Cars.xml").Year);
                    Assert.Null(again.Load<Car>());
                }

                db.Delete<List<Car>>();
                db.Delete("Cars.xml");
                // Deleting by name removes the file itself. After both deletes, a new instance
                // sees no registered types, so the type registry is read back from storage.
                Assert.False(db.Storage.FileExists(Path.Combine(db.DatabaseName, "Cars.xml")));
                Assert.Null(db.Load<List<Car>>());
                Assert.Null(db.Load<Car>("Cars.xml"));
                using (var again = t.Reopen())
                    Assert.Empty(again.GetRegisteredTypes());
            }
        }

        [Theory]
        [InlineData("File")]
        [InlineData("Isolated")]
        public void SaveAndLoadWithMetaData(string storage)
        {
            using (var t = new TestDb(storage))
            {
                var db = t.Db;
                // One second earlier allows for rounding in the stored timestamp.
                var before = DateTime.UtcNow.AddSeconds(-1);
                db.SaveWithMetaData(Cars(), new Dictionary<string, string> { { "owner", "Ann" } });
                db.SaveWithMetaData(new Car { Make = "Fiat" }, "Fiat.dat", new Dictionary<string, string> { { "color", "red" } });

                DataResult<List<Car>> byType = db.LoadWithMetaData<List<Car>>();
                Assert.Equal(2, byType.Data.Count);
                Assert.Equal("Ann", byType.MetaData["owner"]);
                // The first save of an entry has version 1.0. Without compression, the stored size
                // exceeds the plain size.
                Assert.Equal(1.0m, byType.Version);
                Assert.InRange(byType.ModifiedDate, before, DateTime.UtcNow.AddSeconds(1));
                Assert.True(byType.PlainSize > 0);
                Assert.True(byType.StorageSize > byType.PlainSize);

                DataResult<Car> byName = db.LoadWithMetaData<Car>("Fiat.dat");
                Assert.Equal("Fiat", byName.Data.Make);
                Assert.Equal("red", byName.MetaData["color"]);
                // Metadata for a named entry goes into a companion file whose name puts "_md"
                // before the extension.
                Assert.True(db.Storage.FileExists(Path.Combine(db.DatabaseName, "Fiat_md.dat")));

                // An unsaved type or a missing file gives a null result instead of throwing.
                Assert.Null(db.LoadWithMetaData<Car>());
                Assert.Null(db.LoadWithMetaData<Car>("none.dat"));

                // saved and read back under a culture whose time separator is not ':'
                var culture = CultureInfo.CurrentCulture;
                // The date must be written and parsed without depending on the current culture.
                // CurrentCulture is restored in finally so later code in the same thread is not
                // affected.
                CultureInfo.CurrentCulture = new CultureInfo("fi-FI");
                try
                {
                    db.SaveWithMetaData(new Car { Make = "Saab" }, "Saab.dat", new Dictionary<string, string> { { "color", "blue" } });
                    Assert.InRange(db.LoadWithMetaData<Car>("Saab.dat").ModifiedDate, before, DateTime.UtcNow.AddSeconds(1));
                }
                finally
                {
                    CultureInfo.CurrentCulture = culture;
                }
            }
        }

        [Theory]
        [InlineData("File", EncodingFormat.Plain)]
        [InlineData("File", EncodingFormat.AesEncrypted)]
        [InlineData("File", EncodingFormat.LzoCompressed)]
        [InlineData("File", EncodingFormat.AesEncryptedAndLzoCompressed)]
        [InlineData("Isolated", EncodingFormat.AesEncryptedAndLzoCompressed)]
        public void EncodingFormatsRoundTripAndNeedTheirPassword(string storage, EncodingFormat format)
        {
            using (var t = new TestDb(storage))
            {
                var db = t.Db;
                // Fifty identical items give repetitive text that compresses well, and one shared
                // make lets the raw bytes be searched for it.
                var cars = Enumerable.Range(0, 50).Select(i => new Car { Make = "Zanzibar", Year = 2000 }).ToList();
                db.Format = format;
                db.EncryptionPassword = "secret";
                db.EncryptionSalt = "pepper12";
                db.Save(cars, "cars.dat");

                var file = Path.Combine(db.DatabaseName, "cars.dat");
                byte[] raw = db.Storage.GetFileBytes(file);
                // The file's first byte records the format as the enum's byte value.
                Assert.Equal((byte)format, raw[0]);
                bool encrypted = format == EncodingFormat.AesEncrypted || format == EncodingFormat.AesEncryptedAndLzoCompressed;
                bool compressed = format == EncodingFormat.LzoCompressed || format == EncodingFormat.AesEncryptedAndLzoCompressed;
                // The word must be readable in every format that is not encrypted, including
                // compressed-only, and unreadable in both encrypted ones.
                Assert.Equal(!encrypted, System.Text.Encoding.UTF8.GetString(raw).Contains("Zanzibar"));

                // files are read by the format they were written in, whatever Format is now
                using (var reader = t.Reopen())
                {
                    reader.EncryptionPassword = "secret";
                    reader.EncryptionSalt = "pepper12";
                    DataResult<List<Car>> result = reader.LoadWithMetaData<List<Car>>("cars.dat");
                    Assert.Equal(50, result.Data.Count);
                    Assert.Equal(2000, result.Data[49].Year);
                    // StorageSize falls below PlainSize exactly when the format compresses.
                    Assert.Equal(compressed, result.StorageSize < result.PlainSize);

                    if (encrypted)
                    {
                        reader.EncryptionPassword = "wrong";
                        // A wrong password fails with some exception, while an empty password is
                        // refused with ArgumentException.
                        Assert.ThrowsAny<Exception>(() => reader.Load<List<Car>>("cars.dat"));
                        reader.EncryptionPassword = string.Empty;
                        Assert.Throws<ArgumentException>(() => reader.Load<List<Car>>("cars.dat"));
                    }
                }
            }
        }

        [Fact]
        public void EncryptedSaveWithoutPasswordIsRefused()
        {
            using (var t = new TestDb("File"))
            {
                t.Db.Format = EncodingFormat.AesEncrypted;
                // An encrypted format with no password set refuses to save.
                Assert.Throws<ArgumentException>(() => t.Db.Save(new Car(), "car.dat"));
            }
        }

        [Theory]
        [InlineData("File")]
        [InlineData("Isolated")]
        [InlineData("IO")]
        public void BackupRestoreAndRegisteredTypes(string storage)
        {
            using (var t = new TestDb(storage))
            {
                var db = t.Db;
                db.Save(Cars());
                db.Save(new Car { Make = "Fiat" });
                // Backup 1 captures both entries before they are emptied and deleted, and
                // restoring it must bring both back for a new instance.
                db.Backup(1);

                db.Save(new List<Car>());
                db.Delete<Car>();
                Assert.Empty(db.Load<List<Car>>());

                db.Restore(1);
                using (var again = t.Reopen())
                {
                    Assert.Equal(2, again.Load<List<Car>>().Count);
                    Assert.Equal("Fiat", again.Load<Car>().Make);
                    Dictionary<Type, string> types = again.GetRegisteredTypes();
                    // Registered types are expected in the order first saved, and a type's file is
                    // its class name plus ".ninja".
                    Assert.Equal(new[] { typeof(List<Car>), typeof(Car) }, types.Keys);
                    Assert.Equal("Car.ninja", types[typeof(Car)]);
                }
            }
        }

        [Fact]
        public void CopyStorageCopiesEveryFolderOfTheStore()
        {
            string dest = Path.Combine(Path.GetTempPath(), "ninjalite-" + Guid.NewGuid().ToString("N"));
            using (var t = new TestDb("Isolated"))
            {
                try
                {
                    t.Db.Save(Cars());
                    var target = new FileDatabase { StorageDirectory = dest };
                    // The target folder is created up front because FileDatabase is only given the
                    // path.
                    Directory.CreateDirectory(dest);

                    // Every folder of the isolated store is copied, so the database folder appears
                    // under the target with the same name.
                    NinjaDb.CopyStorage(t.Db.Storage, target);

                    using (var copy = new NinjaDb(target, string.Empty, string.Empty))
                    {
                        copy.DatabaseName = Path.Combine(dest, t.Db.DatabaseName);
                        Assert.Equal("Saab", copy.Load<List<Car>>()[0].Make);
                    }
                }
                finally
                {
                    // The target folder is deleted even when an assert fails, while TestDb removes
                    // the isolated side.
                    Directory.Delete(dest, true);
                }
            }
        }
    }
}
