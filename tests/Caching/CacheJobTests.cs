/*
 * Exercises MemoryCache and the static SmartCache: saving under each kind of expiry, loading,
 * deleting, every Clear variant, scavenging, serialization, a memory tier over a file tier,
 * caller-based keys and the licence check. Each MemoryCache test builds its own cache, so its
 * counts start at zero. SmartCache is static and shared by the whole run. TempDir also serves the
 * provider tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using KellermanSoftware.Caching;
using KellermanSoftware.Caching.CacheProviders;
using Xunit;

namespace Tests.Caching
{
    /// <summary>
    /// Jobs 1-6 on the memory cache and the static SmartCache: save with an expiry and
    /// dependencies, load, delete; clear; scavenge; serialize; two tiers; cache keys. Error paths
    /// and the licence check.
    /// </summary>
    public class CacheJobTests
    {
        [Fact]
        public void SaveLoadDeleteWithEachExpiry()
        {
            var cache = new MemoryCache();
            // Each Save overload here takes a different expiry: an absolute time, a plain number,
            // Never, and AssemblyVersion with a dependency on abs. All four must load back.
            cache.Save("abs", Person.Make("Ann"), DateTime.Now.AddHours(1));
            cache.Save("slide", Person.Make("Bob"), 10);
            cache.Save("never", Person.Make("Cid"), ExpirationType.Never);
            cache.Save("ver", Person.Make("Dan"), ExpirationType.AssemblyVersion, new List<string> { "abs" });

            Assert.Equal("Ann", cache.Load<Person>("abs").Name);
            Assert.Equal("Bob", cache.Load<Person>("slide").Name);
            Assert.Equal("Cid", cache.Load<Person>("never").Name);
            var dan = cache.Load<Person>("ver");
            Assert.Equal(42, dan.Age);
            Assert.Equal(4, cache.CacheCount);

            cache.Delete("slide");
            Assert.Null(cache.Load<Person>("slide"));
            Assert.Equal(3, cache.CacheCount);
        }

        [Fact]
        public void SmartCacheSavesLoadsAndDeletes()
        {
            // SmartCache lives for the whole run, so a fresh GUID key keeps this test apart and
            // the count is only checked to be at least 1.
            string key = "smart-" + Guid.NewGuid().ToString("N");
            SmartCache.Save(key, Person.Make("Eve"), 5);
            Assert.Equal("Eve", SmartCache.Load<Person>(key).Name);
            Assert.True(SmartCache.CacheCount >= 1);

            SmartCache.Delete(key);
            Assert.Null(SmartCache.Load<Person>(key));
        }

        [Fact]
        public void MissingAndExpiredKeysLoadNull()
        {
            var cache = new MemoryCache();
            Assert.Null(cache.Load<Person>("nobody"));

            cache.Save("gone", Person.Make("Old"), DateTime.Now.AddMilliseconds(-1));
            Assert.Null(cache.Load<Person>("gone"));

            // A sliding entry unused for longer than its minutes is expired too.
            cache.Save("slid", Person.Make("Sly"), ExpirationType.Sliding, DateTime.MaxValue, -1, null);
            // The absolute time is DateTime.MaxValue, so only the sliding window of -1 can expire
            // this entry.
            Assert.Null(cache.Load<Person>("slid"));
        }

        [Fact]
        public void SavingNullRemovesTheKey()
        {
            var cache = new MemoryCache();
            cache.Save("k", Person.Make("Kim"));
            // Saving null under an existing key removes that key instead of storing null, leaving
            // the count at 0.
            cache.Save<Person>("k", null);
            Assert.Equal(0, cache.CacheCount);
        }

        [Fact]
        public void ClearsAllByTypeClassDependencyWildcardAndRegex()
        {
            var cache = new MemoryCache();
            cache.Save("person-1", Person.Make("A"));
            cache.Save("person-2", Person.Make("B"), new List<string> { "customers" });
            cache.Save("order-1", new Order { Number = 1 });
            cache.Save("order-2", new Order { Number = 2 }, new List<string> { "customers" });
            // GetCacheKey builds its key from the calling assembly, class and method, so this is
            // the only key ClearByClass(nameof(CacheJobTests)) matches: five entries become four.
            string classKey = cache.GetCacheKey(7);
            cache.Save(classKey, new Order { Number = 3 });

            cache.ClearByClass(nameof(CacheJobTests));
            Assert.Null(cache.Load<Order>(classKey));
            Assert.Equal(4, cache.CacheCount);

            // person-2 and order-2 carry the customers dependency, so 4 entries become 2: person-1
            // and order-1.
            cache.ClearByDependency("customers");
            Assert.Null(cache.Load<Person>("person-2"));
            Assert.Null(cache.Load<Order>("order-2"));
            Assert.Equal(2, cache.CacheCount);

            cache.Save("order-3", new Order { Number = 3 });
            // The type is matched by full name, taking order-1 and order-3 and leaving only
            // person-1.
            cache.ClearByObjectType(typeof(Order).FullName);
            Assert.Equal(1, cache.CacheCount);
            Assert.NotNull(cache.Load<Person>("person-1"));

            cache.Save("Person-9", Person.Make("C"));
            // ? stands for one character and the match ignores case: both person-1 and Person-9
            // go, leaving 0.
            cache.ClearByWildCard("person-?");
            Assert.Equal(0, cache.CacheCount);

            cache.Save("a.b", Person.Make("D"));
            cache.Save("axb", Person.Make("E"));
            // The dot in a wildcard is a literal dot, unlike in a regex, so axb stays.
            cache.ClearByWildCard("a.b");
            Assert.Null(cache.Load<Person>("a.b"));
            Assert.NotNull(cache.Load<Person>("axb"));

            cache.Save("x1", Person.Make("F"));
            cache.ClearByRegex(new Regex("^a"));
            Assert.Equal(1, cache.CacheCount);

            cache.ClearAll();
            Assert.Equal(0, cache.CacheCount);
            Assert.Equal(0, cache.CacheSize);
        }

        [Fact]
        public void ScavengeTrimsByCountInPriorityOrder()
        {
            var cache = new MemoryCache { ScavengingPriority = ScavengingType.LeastFrequentlyUsed };
            cache.Save("a", Person.Make("A"));
            cache.Save("b", Person.Make("B"));
            cache.Save("c", Person.Make("C"));
            // Loads count as uses: a is used twice, c once and b never. With LeastFrequentlyUsed
            // and room for 2 items, b is the one removed.
            cache.Load<Person>("a");
            cache.Load<Person>("a");
            cache.Load<Person>("c");

            cache.MaxCacheItems = 2;
            cache.Scavenge();

            Assert.Equal(2, cache.CacheCount);
            Assert.Null(cache.Load<Person>("b"));
            Assert.NotNull(cache.Load<Person>("a"));
            Assert.NotNull(cache.Load<Person>("c"));
        }

        [Fact]
        public void ScavengeExpiresAndTrimsBySize()
        {
            var cache = new MemoryCache { ScavengingPriority = ScavengingType.LargestSizeInBytes };
            cache.Save("small", new Order { Text = "s" });
            cache.Save("big", new Order { Text = new string('x', 600 * 1024) });
            // old expires an hour from now, so it is not removed as expired; only the size limit
            // can take it.
            cache.Save("old", new Order { Text = "o" }, DateTime.Now.AddHours(1));
            long before = cache.CacheSize;
            Assert.True(before > 600 * 1024);

            cache.MaxMegabytes = 0;
            cache.Scavenge();

            // The largest item goes first; the size limit of 0 MB then takes the rest as well.
            Assert.Equal(0, cache.CacheCount);
            Assert.Equal(0, cache.CacheSize);
        }

        [Fact]
        public void ScavengeRemovesExpiredItems()
        {
            var cache = new MemoryCache();
            cache.Save("live", Person.Make("L"), DateTime.Now.AddHours(1));
            // This entry expires 50 ms after saving and the thread sleeps 100 ms, so it is past
            // its time when Scavenge runs, and the byte total shrinks.
            cache.Save("dead", Person.Make("D"), DateTime.Now.AddMilliseconds(50));
            long both = cache.CacheSize;
            System.Threading.Thread.Sleep(100);

            cache.Scavenge();

            Assert.Equal(1, cache.CacheCount);
            Assert.True(cache.CacheSize < both);
        }

        [Fact]
        public void SerializesWithCompressionAndEncryption()
        {
            var person = Person.Make("Zed");
            foreach (var compress in new[] { false, true })
            foreach (var encrypt in new[] { false, true })
            {
                var cache = new MemoryCache { Compress = compress, Encrypt = encrypt, EncryptionKey = "secret" };
                byte[] bytes = cache.Serialize(person);
                Assert.Equal("Zed", cache.Deserialize<Person>(bytes).Name);

                string text = cache.SerializeToString(person);
                var back = cache.DeserializeFromString<Person>(text);
                // Born and Tags are compared too, so a DateTime and a list must survive the string
                // form, not only the name.
                Assert.Equal(person.Born, back.Born);
                Assert.Equal(person.Tags, back.Tags);
            }

            var plain = new MemoryCache().Serialize(Person.Make(new string('a', 2000)));
            var packed = new MemoryCache { Compress = true }.Serialize(Person.Make(new string('a', 2000)));
            Assert.True(packed.Length < plain.Length);

            var sealedBytes = new MemoryCache { Encrypt = true, EncryptionKey = "one" }.Serialize(person);
            // Reading with the wrong key may throw or may yield a different object. The lambda
            // turns a wrong name into an exception, so ThrowsAny passes on either outcome.
            Assert.ThrowsAny<Exception>(() =>
            {
                var p = new MemoryCache { Encrypt = true, EncryptionKey = "two" }.Deserialize<Person>(sealedBytes);
                if (p.Name != "Zed") throw new Exception("wrong key read");
            });
        }

        [Fact]
        public void TwoTiersChainMemoryOverFile()
        {
            string dir = TempDir();
            var first = new MemoryCache { Storage = new FileCacheProvider { CachePath = dir } };
            first.Save("chained", Person.Make("Two"), 30);
            // Either a Cache List.txt index or exactly one .data file is taken as proof that the
            // item reached the folder.
            Assert.True(File.Exists(Path.Combine(dir, "Cache List.txt")) || Directory.GetFiles(dir, "*.data").Length == 1);
            first.Dispose();

            // A fresh memory tier finds the item in its file tier and copies it up.
            var second = new MemoryCache { Storage = new FileCacheProvider { CachePath = dir } };
            Assert.Equal("Two", second.Load<Person>("chained").Name);
            Assert.Equal(1, second.CacheCount);

            second.ClearAll();
            // ClearAll on the memory tier also clears the file tier: no .data file is left in the
            // folder.
            Assert.Empty(Directory.GetFiles(dir, "*.data"));
        }

        [Fact]
        public void BuildsCacheKeysFromTheCaller()
        {
            string key = new MemoryCache().GetCacheKey(5, "x", null);
            // The key names the caller's assembly, class and method and ends with the arguments
            // joined by AND, with null written as NULL. For (5, x, null) that is ,5 AND x AND
            // NULL.
            Assert.StartsWith("ASSEMBLY=Tests, ", key);
            Assert.Contains("CLASS=CacheJobTests, METHOD=BuildsCacheKeysFromTheCaller", key);
            Assert.EndsWith(",5 AND x AND NULL", key);

            string smartKey = SmartCache.GetCacheKey(5);
            Assert.Contains("METHOD=BuildsCacheKeysFromTheCaller", smartKey);
            Assert.NotEqual(smartKey, SmartCache.GetCacheKey(6));
        }

        [Fact]
        public void AWrongLicenceKeyStopsSaveAndLoad()
        {
            // The cache is constructed with the refused key without error; only Save and Load then
            // throw.
            var cache = new MemoryCache("Some User", "not-a-key");
            Assert.ThrowsAny<Exception>(() => cache.Save("k", Person.Make("X")));
            Assert.ThrowsAny<Exception>(() => cache.Load<Person>("k"));
        }

        internal static string TempDir()
        {
            // A GUID in the name gives each test its own folder. The folder is returned with a
            // trailing separator and is not deleted here.
            string dir = Path.Combine(Path.GetTempPath(), "caching-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir + Path.DirectorySeparatorChar;
        }
    }
}
