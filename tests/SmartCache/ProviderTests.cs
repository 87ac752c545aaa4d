/*
 * Drives the memory, file and SQLite cache providers through the same calls and checks what each
 * stores. Provider creates one kind under this test's temporary folder and records it in
 * _providers, so Dispose can release it before the folder is deleted. The Kinds and Stored lists
 * feed each theory the kinds it applies to, and compression, encryption and scavenging are tried
 * only on the file and SQLite kinds. Tests that need a second provider build it by hand on the
 * same path and add it to _providers too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using KellermanSoftware.NetCachingLibrary;
using KellermanSoftware.NetCachingLibrary.CacheProviders;
using Xunit;

namespace Tests.SmartCacheJobs
{
    /// <summary>
    /// The cache providers of the two-level cache (003) used directly.
    /// </summary>
    [Collection("SmartCache")]
    public class ProviderTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "smartcache-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every provider a test makes, the hand-built ones too, so each is disposed when the test
        /// ends.
        /// </summary>
        private readonly List<BaseCacheProvider> _providers = new List<BaseCacheProvider>();

        public ProviderTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // Providers are disposed before the folder is deleted; an IOException from the delete
            // is swallowed, so a leftover folder doesn't fail the test.
            foreach (var provider in _providers)
                provider.Dispose();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private BaseCacheProvider Provider(string kind)
        {
            BaseCacheProvider provider;
            // The file kind stores under files and the sqlite kind in cache.db, so a provider
            // built later on the same path sees the first one's items.
            if (kind == "memory")
                provider = new MemoryCacheProvider();
            else if (kind == "file")
                provider = new FileCacheProvider(Path.Combine(_dir, "files"));
            else
                provider = new SqliteCacheProvider("Data Source=" + Path.Combine(_dir, "cache.db"));
            _providers.Add(provider);
            return provider;
        }

        public static IEnumerable<object[]> Kinds()
        {
            yield return new object[] { "memory" };
            yield return new object[] { "file" };
            yield return new object[] { "sqlite" };
        }

        public static IEnumerable<object[]> Stored()
        {
            yield return new object[] { "file" };
            yield return new object[] { "sqlite" };
        }

        public class Order
        {
            public int Id { get; set; }
            public string Customer { get; set; }
            public List<string> Lines { get; set; }
        }

        [Theory]
        [MemberData(nameof(Kinds))]
        public void EachProviderIsACache(string kind)
        {
            var cache = Provider(kind);
            // Order holds a list, so reading it back checks that nested values survive storage.
            var order = new Order { Id = 5, Customer = "Ann", Lines = new List<string> { "tea", "milk" } };
            cache.Set("order", order, "orders");
            // AddOrGetExisting returns null when it adds the key and the stored value when the key
            // exists, so the same call must be non-null the second time.
            Assert.Null(cache.AddOrGetExisting("other", order, DateTimeOffset.Now.AddMinutes(5), "orders"));
            Assert.NotNull(cache.AddOrGetExisting("other", order, DateTimeOffset.Now.AddMinutes(5), "orders"));

            var read = cache.Get<Order>("order", "orders");
            Assert.Equal("Ann", read.Customer);
            Assert.Equal(new[] { "tea", "milk" }, read.Lines);
            Assert.True(cache.Contains("order", "orders"));
            // Two keys: order from Set and other from AddOrGetExisting.
            Assert.Equal(2, cache.GetCount("orders"));
            Assert.Equal(new[] { "order", "other" }, cache.GetKeys("orders").OrderBy(k => k));

            // Remove hands back the value it removed.
            Assert.Equal(5, cache.Remove<Order>("order", "orders").Id);
            Assert.Null(cache.Get<Order>("order", "orders"));
            cache.ClearRegion("orders");
            Assert.Equal(0, cache.GetCount("orders"));
        }

        [Theory]
        [MemberData(nameof(Stored))]
        public void StoresCompressedAndEncrypted(string kind)
        {
            var cache = Provider(kind);
            cache.IsCompressed = true;
            cache.IsEncrypted = true;
            // "compress me " is 12 characters, so the text is 24,000 characters of one repeated
            // phrase.
            string text = string.Concat(Enumerable.Repeat("compress me ", 2000));
            cache.Set("text", text, "r");
            Assert.Equal(text, cache.Get<string>("text", "r"));

            // a reader with another key can't read the value
            cache.EncryptionKey = "another key";
            // Changing EncryptionKey on the same provider leaves the stored value unreadable, and
            // Get must throw rather than return it.
            Assert.ThrowsAny<Exception>(() => cache.Get<string>("text", "r"));

            // compressed, the stored bytes are far fewer than the text
            if (kind == "file")
                Assert.InRange(Directory.GetFiles(Path.Combine(_dir, "files"), "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length), 1, text.Length / 4);
        }

        [Theory]
        [MemberData(nameof(Stored))]
        public void ScavengingTrimsToThreeQuartersOfMaxMegabytes(string kind)
        {
            var cache = Provider(kind);
            cache.MaxMegabytes = 1;
            cache.ScavengingTypeOption = ScavengingType.Oldest;
            // Fifteen items of 100 KB give 1,500 KB, half again the 1 MB limit.
            var data = new byte[100 * 1024];
            for (int i = 0; i < 15; i++)
            {
                cache.Set("item" + i, data, "r");
                // The pause gives each item a distinct time, so Oldest has an order to remove them
                // by.
                System.Threading.Thread.Sleep(20);
            }

            ((IScavenge)cache).Scavenge();
            // IsBusy is false once Scavenge returns, so the pass has finished before the checks.
            Assert.False(((IScavenge)cache).IsBusy);

            // 1.5 MB trimmed to at most 0.75 MB, oldest first: the newest items stay
            long count = cache.GetCount("r");
            // Three quarters of 1 MB is 768 KB, room for at most seven 100 KB items; the range
            // goes down to four to allow for per-item overhead.
            Assert.InRange(count, 4, 7);
            Assert.NotNull(cache.Get<byte[]>("item14", "r"));
            Assert.Null(cache.Get<byte[]>("item0", "r"));
        }

        [Theory]
        [MemberData(nameof(Stored))]
        public void ScavengingRemovesExpiredItems(string kind)
        {
            var cache = Provider(kind);
            cache.Set("old", "x", DateTimeOffset.Now.AddSeconds(1), "r");
            cache.Set("new", "y", DateTimeOffset.Now.AddMinutes(5), "r");
            // After 1.5 s old has expired and new, good for five minutes, has not.
            System.Threading.Thread.Sleep(1500);
            ((IScavenge)cache).Scavenge();
            Assert.Equal(new[] { "new" }, cache.GetKeys("r"));

            // a timed pass that fails (a damaged cache file, the database locked by another
            // process) leaves the timer running: a later pass removes what expires afterwards
            var timed = kind == "file"
                ? (BaseCacheProvider)new FileCacheProvider(Path.Combine(_dir, "files")) { ScavengingIntervalMilliseconds = 300 }
                : new SqliteCacheProvider("Data Source=" + Path.Combine(_dir, "cache.db") + ";Default Timeout=1") { ScavengingIntervalMilliseconds = 300 };
            _providers.Add(timed);
            timed.Set("later", "z", DateTimeOffset.Now.AddSeconds(1), "r");
            if (kind == "file")
            {
                // For one second a three-byte CacheInfo1.bin sits in the region's folder, so timed
                // passes in that span meet it; it is deleted before the later passes.
                string halfWritten = Path.Combine(_dir, "files", "r", "CacheInfo1.bin");
                File.WriteAllBytes(halfWritten, new byte[] { 1, 2, 3 });
                System.Threading.Thread.Sleep(1000);
                File.Delete(halfWritten);
            }
            else
            {
                using (var other = new System.Data.SQLite.SQLiteConnection("Data Source=" + Path.Combine(_dir, "cache.db")))
                {
                    other.Open();
                    // Another connection holds an exclusive transaction for 2.5 s, longer than
                    // later's 1 s lifetime, so timed passes in that span fail.
                    using (var command = new System.Data.SQLite.SQLiteCommand("BEGIN EXCLUSIVE", other))
                        command.ExecuteNonQuery();
                    System.Threading.Thread.Sleep(2500);
                }
            }
            System.Threading.Thread.Sleep(2000);
            // Two more seconds of passes must remove later, leaving only new from the first
            // provider: a count of 1.
            Assert.Equal(1, timed.GetCount("r"));

            // a first setup that fails once (a file where the cache folder goes, the database
            // locked) runs again on the next call, table and timer included
            string blocked = Path.Combine(_dir, "blocked");
            var retried = kind == "file"
                ? (BaseCacheProvider)new FileCacheProvider(blocked) { ScavengingIntervalMilliseconds = 300 }
                : new SqliteCacheProvider("Data Source=" + blocked + ";Default Timeout=1") { ScavengingIntervalMilliseconds = 300 };
            _providers.Add(retried);
            // Opening a SQLite connection on the blocked path creates a file there. For the file
            // kind that file sits where the cache folder must go; for the sqlite kind the
            // exclusive transaction locks it.
            using (var other = new System.Data.SQLite.SQLiteConnection("Data Source=" + blocked))
            {
                other.Open();
                using (var command = new System.Data.SQLite.SQLiteCommand("BEGIN EXCLUSIVE", other))
                    command.ExecuteNonQuery();
                // The first Set fails while the file or the lock is in the way.
                Assert.ThrowsAny<Exception>(() => retried.Set("first", "a", "r"));
            }
            if (kind == "file")
                File.Delete(blocked);
            retried.Set("soon", "w", DateTimeOffset.Now.AddSeconds(1), "r");
            System.Threading.Thread.Sleep(2000);
            // soon expires after 1 s, and a count of 0 two seconds later shows a pass ran after
            // the setup was retried.
            Assert.Equal(0, retried.GetCount("r"));
        }

        [Fact]
        public void FileProviderCountsMaxCacheItemsWhenTrimming()
        {
            var cache = (FileCacheProvider)Provider("file");
            // Zero is out of range for MaxCacheItems.
            Assert.Throws<ArgumentOutOfRangeException>(() => cache.MaxCacheItems = 0);
            cache.MaxMegabytes = 1;
            cache.MaxCacheItems = 4;
            var data = new byte[10 * 1024];
            // The 1,100 KB item alone is over the 1 MB limit; the ten 10 KB items together are
            // not.
            cache.Set("big", new byte[1100 * 1024], "r");
            for (int i = 0; i < 10; i++)
                cache.Set("item" + i, data, "r");

            cache.Scavenge();

            // the size target is met by dropping the big item; the item target (3 files) needs more
            Assert.InRange(Directory.GetFiles(Path.Combine(_dir, "files"), "*", SearchOption.AllDirectories).Length, 1, 3);
        }
    }
}
