using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using KellermanSoftware.NetCachingLibrary;
using KellermanSoftware.NetCachingLibrary.CacheProviders;
using Xunit;

namespace Tests.SmartCache
{
    /// <summary>
    /// The two-level cache (003) as a caller joins it: a memory primary over a SQLite or a file secondary.
    /// </summary>
    public class SmartCacheTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "smartcache-" + Guid.NewGuid().ToString("N"));

        public SmartCacheTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private string SqliteConnection()
        {
            return "Data Source=" + Path.Combine(_dir, "cache.db");
        }

        private KellermanSoftware.NetCachingLibrary.SmartCache NewCache(BaseCacheProvider secondary)
        {
            return new KellermanSoftware.NetCachingLibrary.SmartCache(new SmartConfig(new MemoryCacheProvider(), secondary));
        }

        public static IEnumerable<object[]> Secondaries()
        {
            yield return new object[] { "sqlite" };
            yield return new object[] { "file" };
        }

        private BaseCacheProvider Secondary(string kind)
        {
            return kind == "sqlite" ? (BaseCacheProvider)new SqliteCacheProvider(SqliteConnection()) : new FileCacheProvider(Path.Combine(_dir, "files"));
        }

        [Theory]
        [MemberData(nameof(Secondaries))]
        public void StoresAndReadsThroughTwoLevels(string kind)
        {
            using (var cache = NewCache(Secondary(kind)))
            {
                var expiry = DateTimeOffset.Now.AddMinutes(10);
                Assert.True(cache.Add("a", "apple", expiry, "fruit"));
                Assert.False(cache.Add("a", "avocado", expiry, "fruit"));
                Assert.Equal("apple", cache.AddOrGetExisting("a", "apricot", expiry, "fruit"));
                cache.Set("b", 42, expiry, "numbers");

                Assert.Equal("apple", cache.Get<string>("a", "fruit"));
                Assert.Equal(42, cache.Get<int>("b", "numbers"));
                Assert.True(cache.Contains("b", "numbers"));
                Assert.Equal("apple", cache.GetCacheItem<string>("a", "fruit").Value);

                // a miss in the primary is read from the secondary and put back in the primary
                cache.Primary.ClearAll();
                Assert.Equal(0, cache.GetPrimaryCount("fruit"));
                Assert.Equal(1, cache.GetSecondaryCount("fruit"));
                Assert.Equal("apple", cache.Get<string>("a", "fruit"));
                Assert.Equal(1, cache.GetPrimaryCount("fruit"));

                Assert.Equal(42, cache.Remove<int>("b", "numbers"));
                Assert.False(cache.Contains("b", "numbers"));
                Assert.Equal(0, cache.GetSecondaryCount("numbers"));
            }
        }
    }
}
