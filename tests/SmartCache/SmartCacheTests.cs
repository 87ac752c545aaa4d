/*
 * Exercises the two-level cache the way a caller uses it: a memory primary over a SQLite or file
 * secondary. It covers reads, writes, removal, pattern clears, counts, key building, logging,
 * write-behind, disposal and licensing. NewCache builds each cache in this instance's temp folder
 * and records it, so Dispose releases every cache before the folder is deleted. Most tests run
 * once per secondary through Secondaries. They reach into cache.Primary and cache.Secondary to
 * check what each level holds separately from what the combined calls return.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using System.Text.RegularExpressions;
using System.Threading;
using KellermanSoftware.NetCachingLibrary;
using KellermanSoftware.NetCachingLibrary.CacheProviders;
using Xunit;

namespace Tests.SmartCacheJobs
{
    /// <summary>
    /// The two-level cache (003) as a caller joins it: a memory primary over a SQLite or a file secondary.
    /// (Namespace Tests.SmartCacheJobs: a namespace Tests.SmartCache would hide the Caching product's SmartCache class from tests/Caching.)
    /// </summary>
    [Collection("SmartCache")]
    public class SmartCacheTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "smartcache-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every cache made here is disposed before the folder delete, so no file or database stays
        /// open.
        /// </summary>
        private readonly List<IDisposable> _caches = new List<IDisposable>();

        public SmartCacheTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            foreach (var cache in _caches)
                cache.Dispose();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        public static IEnumerable<object[]> Secondaries()
        {
            yield return new object[] { "sqlite" };
            yield return new object[] { "file" };
        }

        /// <summary>
        /// Any kind other than "sqlite" gives the file provider.
        /// </summary>
        private BaseCacheProvider Secondary(string kind)
        {
            if (kind == "sqlite")
                return new SqliteCacheProvider("Data Source=" + Path.Combine(_dir, "cache.db"));
            return new FileCacheProvider(Path.Combine(_dir, "files"));
        }

        private KellermanSoftware.NetCachingLibrary.SmartCache NewCache(string kind = "sqlite")
        {
            // SmartConfig takes the primary first and the secondary second.
            var cache = new KellermanSoftware.NetCachingLibrary.SmartCache(new SmartConfig(new MemoryCacheProvider(), Secondary(kind)));
            _caches.Add(cache);
            return cache;
        }

        [Theory]
        [MemberData(nameof(Secondaries))]
        public void StoresAndReadsThroughTwoLevels(string kind)
        {
            var cache = NewCache(kind);
            var expiry = DateTimeOffset.Now.AddMinutes(10);
            Assert.True(cache.Add("a", "apple", expiry, "fruit"));
            // A second Add on a present key returns false and keeps "apple". AddOrGetExisting then
            // returns that value and doesn't store "apricot".
            Assert.False(cache.Add("a", "avocado", expiry, "fruit"));
            Assert.Equal("apple", cache.AddOrGetExisting("a", "apricot", expiry, "fruit"));
            cache.Set("b", 42, expiry, "numbers");

            // a value type: an absent key is added once, and its default value is no hit
            Assert.True(cache.Add("n", 7, expiry, "counts"));
            Assert.False(cache.Add("n", 8, expiry, "counts"));
            // Reading the secondary directly shows Add wrote the first value, 7, through to the
            // second level.
            Assert.Equal(7, cache.Secondary.Get<int>("n", "counts"));
            // For an absent key the call returns default(int), which is 0, and stores 3. The Get
            // on the next line reads that 3 back.
            Assert.Equal(0, cache.AddOrGetExisting("m", 3, expiry, "counts"));
            Assert.Equal(3, cache.Get<int>("m", "counts"));

            // a key only the secondary holds: both levels keep the existing value
            cache.Secondary.Set("held", "old", expiry, "fruit");
            // Going by the expiry test below, SmartParms takes the key, the region, the primary's
            // expiry and then the secondary's expiry. Here both expiries are the same.
            Assert.Equal("old", cache.AddOrGetExisting(new SmartParms("held", "fruit", expiry, expiry), "new"));
            // The value found only in the secondary was copied up into the primary.
            Assert.Equal("old", cache.Primary.Get<string>("held", "fruit"));
            // Removing "held" leaves only "a" in the fruit region, which the count of 1 after the
            // primary clear relies on.
            cache.Remove<string>("held", "fruit");

            Assert.Equal("apple", cache.Get<string>("a", "fruit"));
            Assert.Equal(42, cache.Get<int>("b", "numbers"));
            Assert.True(cache.Contains("b", "numbers"));
            Assert.Equal("apple", cache.GetCacheItem<string>("a", "fruit").Value);

            // a miss in the primary is read from the secondary and put back in the primary
            cache.Primary.ClearAll();
            // Only the primary was cleared, so the secondary still has "a" while the primary has
            // nothing for fruit.
            Assert.Equal(0, cache.GetPrimaryCount("fruit"));
            Assert.Equal(1, cache.GetSecondaryCount("fruit"));
            Assert.Equal("apple", cache.Get<string>("a", "fruit"));
            // The read-through put "a" back into the primary, taking its count from 0 to 1.
            Assert.Equal(1, cache.GetPrimaryCount("fruit"));
            Assert.Equal(42, cache.Get<int>("b", "numbers"));

            // Remove returns the removed value and clears it from the secondary as well, so the
            // secondary count drops to 0.
            Assert.Equal(42, cache.Remove<int>("b", "numbers"));
            Assert.False(cache.Contains("b", "numbers"));
            Assert.Equal(0, cache.GetSecondaryCount("numbers"));
        }

        [Theory]
        [MemberData(nameof(Secondaries))]
        public void EachLevelKeepsItsOwnExpiry(string kind)
        {
            var cache = NewCache(kind);
            // The primary copy expires after one second and the secondary copy after ten minutes.
            var parms = new SmartParms("k", "r", DateTimeOffset.Now.AddSeconds(1), DateTimeOffset.Now.AddMinutes(10));
            cache.Set(parms, "value");
            Assert.Equal("value", cache.Primary.Get<string>("k", "r"));

            Thread.Sleep(1500);
            Assert.Null(cache.Primary.Get<string>("k", "r"));
            // After the primary copy has expired, the combined Get still finds the value in the
            // secondary.
            Assert.Equal("value", cache.Get<string>("k", "r"));
        }

        [Fact]
        public void ReadsThroughTheServiceOnAMiss()
        {
            var cache = NewCache();
            int calls = 0;
            // The service counts its calls, so the asserts can show when a cached value was used
            // instead.
            Func<Dictionary<string, object>, string> service = p => { calls++; return "hello " + p["name"]; };
            var serviceParms = new Dictionary<string, object> { { "name", "world" } };

            Assert.Equal("hello world", cache.Get("greeting", service, serviceParms, "r"));
            Assert.Equal("hello world", cache.Get("greeting", service, serviceParms, "r"));
            // The second Get was answered from the cache, so the service ran only once.
            Assert.Equal(1, calls);
            // The service's result was also written to the secondary.
            Assert.Equal(1, cache.GetSecondaryCount("r"));

            // through SmartParms: a secondary hit does not call the service either
            cache.Primary.ClearAll();
            var parms = new SmartParms("greeting", "r", DateTimeOffset.Now.AddMinutes(5), DateTimeOffset.Now.AddMinutes(50));
            // Even with the primary cleared, the secondary hit means the service isn't called a
            // second time.
            Assert.Equal("hello world", cache.Get(parms, service, serviceParms));
            Assert.Equal(1, calls);

            // a value type: a miss calls the service too
            Assert.Equal(7, cache.Get("count", p => 7, serviceParms, "r"));
        }

        [Theory]
        [MemberData(nameof(Secondaries))]
        public void ClearsAllARegionByWildcardAndByRegex(string kind)
        {
            var cache = NewCache(kind);
            // Four keys go into "vehicles" and one into "other", so the clears can be shown to
            // stay inside their region.
            foreach (var key in new[] { "blue-car", "blue-boat", "red-car", "Red.Bike" })
                cache.Set(key, key, "vehicles");
            cache.Set("x", 1, "other");

            // "blue*" matches blue-car and blue-boat, and both levels drop them.
            cache.ClearByWildCard("blue*", "vehicles");
            Assert.Equal(new[] { "Red.Bike", "red-car" }, cache.GetPrimaryCacheKeys("vehicles").OrderBy(k => k));
            Assert.Equal(new[] { "Red.Bike", "red-car" }, cache.GetSecondaryCacheKeys("vehicles").OrderBy(k => k));

            // a wildcard matches the whole key, ignoring case, with '.' taken literally
            cache.ClearByWildCard("red.bike", "vehicles");
            // "red.bike" removed "Red.Bike" despite the different case, and left "red-car".
            Assert.Equal(new[] { "red-car" }, cache.GetSecondaryCacheKeys("vehicles"));

            cache.Set("red-bus", "red-bus", "vehicles");
            // The regex needs "car" at the end of the key, so only red-car goes and red-bus stays.
            cache.ClearByRegex(new Regex("car$"), "vehicles");
            Assert.Equal(new[] { "red-bus" }, cache.GetSecondaryCacheKeys("vehicles"));

            cache.ClearRegion("vehicles");
            Assert.Equal(0, cache.GetSecondaryCount("vehicles"));
            // Clearing "vehicles" left the single key in "other".
            Assert.Equal(1, cache.GetSecondaryCount("other"));

            // ClearAll empties both levels across all regions.
            cache.ClearAll();
            Assert.Equal(0, cache.GetTotalPrimaryCount());
            Assert.Equal(0, cache.GetSecondaryTotalCount());
        }

        [Theory]
        [MemberData(nameof(Secondaries))]
        public void CountsKeysAndRegionsOfEachLevel(string kind)
        {
            var cache = NewCache(kind);
            cache.Set("a", 1, "one");
            cache.Set("b", 2, "one");
            cache.Set("c", 3, "two");
            // Removing "a" from the primary only makes the levels differ: the primary holds 2
            // items in total and the secondary 3.
            cache.Primary.Remove<int>("a", "one");

            Assert.Equal(2, cache.GetTotalPrimaryCount());
            Assert.Equal(3, cache.GetSecondaryTotalCount());
            Assert.Equal(1, cache.GetPrimaryCount("one"));
            Assert.Equal(2, cache.GetSecondaryCount("one"));
            Assert.Equal(new[] { "b" }, cache.GetPrimaryCacheKeys("one"));
            Assert.Equal(new[] { "a", "b" }, cache.GetSecondaryCacheKeys("one").OrderBy(k => k));
            // The primary still lists "one" because "b" remains there.
            Assert.Equal(new[] { "one", "two" }, cache.GetPrimaryRegions().OrderBy(r => r));
            Assert.Equal(new[] { "one", "two" }, cache.GetSecondaryRegions().OrderBy(r => r));
            Assert.False(cache.IsBusy);
        }

        [Fact]
        public void BuildsKeysAndExpiryDates()
        {
            var cache = NewCache();
            // Positional values are joined with commas, and null is written as "(null)".
            Assert.Equal("1,(null),x", cache.BuildCacheKey(1, null, "x"));
            var parms = new Dictionary<string, object> { { "id", 7 }, { "name", "bob" } };
            // Each dictionary entry becomes name:value, joined by commas.
            Assert.Equal("id:7,name:bob", cache.BuildCacheKey(parms));
            // A leading name wraps the pairs as "(name|pairs)".
            Assert.Equal("(GetCustomer|id:7,name:bob)", cache.BuildCacheKey("GetCustomer", parms));

            // Only the start and end of the reflection key are checked. They hold the calling test
            // method's name with the pairs in brackets.
            string key = cache.BuildCacheKeyWithReflection(parms);
            Assert.StartsWith("Tests[", key);
            Assert.EndsWith("SmartCacheTests.BuildsKeysAndExpiryDates[](id:7,name:bob)", key);
            Assert.EndsWith("SmartCacheTests.BuildsKeysAndExpiryDates[](Customer|id:7,name:bob)", cache.BuildCacheKeyWithReflection("Customer", parms));
            // With positional values, the values come first and the caller part follows in
            // brackets.
            Assert.StartsWith("7,bob(Tests[", cache.BuildCacheKeyWithReflection(7, "bob"));

            DateTime now = DateTime.Now;
            // End of day is the last tick before midnight. A one-second tolerance covers the clock
            // being read twice.
            Assert.Equal(now.Date.AddDays(1).AddTicks(-1), cache.GetEndOfDay().DateTime, TimeSpan.FromSeconds(1));
            DateTime lastOfMonth = new DateTime(now.Year, now.Month, DateTime.DaysInMonth(now.Year, now.Month));
            // The end of the month is the last tick of its final day.
            Assert.Equal(lastOfMonth.AddDays(1).AddTicks(-1), cache.GetLastDayOfMonth().DateTime, TimeSpan.FromSeconds(1));
            DateTime endOfWeek = cache.GetLastDayOfWeek().DateTime;
            // The week ends the day before the culture's first day. A Sunday start (0) gives (0 +
            // 6) % 7 = 6, Saturday, and a Monday start (1) gives 0, Sunday.
            Assert.Equal((DayOfWeek)(((int)Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek + 6) % 7), endOfWeek.DayOfWeek);
            Assert.InRange((endOfWeek - now).TotalDays, 0, 7);
        }

        [Fact]
        public void LogsToAFileAConsoleAndAMemoryStream()
        {
            var cache = NewCache();
            // With exceptions off, the empty-key error below is logged instead of thrown, so the
            // test can carry on.
            cache.ThrowExceptions = false;
            string logFile = Path.Combine(_dir, "cache.log");
            // The stream is passed by ref, so ClearLog can later swap it for a new one.
            var memory = new MemoryStream();
            var console = new StringWriter();
            TextWriter oldOut = Console.Out;
            // The console is redirected to capture console logging, and the finally block restores
            // it.
            Console.SetOut(console);
            try
            {
                Assert.True(cache.EnableLogging(logFile));
                Assert.True(cache.EnableLogging());
                Assert.True(cache.EnableLogging(ref memory));
                // an empty key is an error the cache logs and swallows
                cache.Remove<string>("", "r");
                // After logging is disabled, the second error with region "after" goes to none of
                // the three sinks, as checked below.
                Assert.True(cache.DisableLogging());
                cache.Remove<string>("", "after");
            }
            finally
            {
                Console.SetOut(oldOut);
                // Disabling again in the finally block keeps logging off even when an assert above
                // fails.
                cache.DisableLogging();
            }

            string fileText = File.ReadAllText(logFile);
            Assert.Contains("Starting to log to file", fileText);
            Assert.Contains("ArgumentNullException", fileText);
            Assert.Contains("ArgumentNullException", console.ToString());
            string memoryText = System.Text.Encoding.UTF8.GetString(memory.ToArray());
            Assert.Contains("Starting to log to memory", memoryText);
            Assert.Contains("ArgumentNullException", memoryText);
            // "after" appears in none of the logs, so disabling stopped all three sinks.
            Assert.DoesNotContain("after", fileText + console + memoryText);

            // ClearLog removes the log file itself.
            Assert.True(cache.ClearLog(logFile));
            Assert.False(File.Exists(logFile));
            MemoryStream old = memory;
            // Clearing by ref replaces the stream with a new, empty one.
            Assert.True(cache.ClearLog(ref memory));
            Assert.NotSame(old, memory);
            Assert.Equal(0, memory.Length);
        }

        [Theory]
        [MemberData(nameof(Secondaries))]
        public void FlushWritesBehindSetsAndRemoves(string kind)
        {
            // From the next line on, the secondary's sets and removes are queued for a background
            // writer instead of being applied at once.
            var cache = NewCache(kind);
            ((IAsyncProvider)cache.Secondary).IsAsyncSetAndRemove = true;

            // writes queued by a thread that ends at once are written all the same
            var writer = new Thread(() => { for (int i = 0; i < 20; i++) cache.Set("w" + i, i, "w"); });
            writer.Start();
            // Join makes sure all 20 sets are queued, and their thread has ended, before Flush
            // runs.
            writer.Join();
            cache.Flush(10);
            // The count is read right after Flush returns, so all queued writes must be in the
            // secondary by then.
            Assert.Equal(20, cache.GetSecondaryCount("w"));

            for (int i = 0; i < 20; i++)
                cache.Set("k" + i, i, "r");
            // This remove is queued after the 20 sets, so it takes effect after k0 was written.
            cache.Remove<int>("k0", "r");

            cache.Flush(30);
            // the writer thread marks the secondary idle just after its queue empties
            Assert.True(SpinWait.SpinUntil(() => !cache.IsBusy, 5000));
            // Twenty sets less the removed k0 leaves 19 items.
            Assert.Equal(19, cache.GetSecondaryCount("r"));
            // The value written for key k19 was 19.
            Assert.Equal(19, cache.Secondary.Get<int>("k19", "r"));
            Assert.False(cache.Secondary.Contains("k0", "r"));
        }

        [Fact]
        public void ADisposedCacheRefusesWorkAndLeavesOthersWorking()
        {
            var cache = NewCache();
            // A new Guid key keeps this entry apart from anything else in the shared default
            // region.
            string key = Guid.NewGuid().ToString();
            cache.Set(key, 1);
            cache.Dispose();
            // A disposed cache throws ObjectDisposedException instead of working.
            Assert.Throws<ObjectDisposedException>(() => cache.Set("a", 1));

            // the default region of memory is the process's shared cache: it stays usable
            var other = new KellermanSoftware.NetCachingLibrary.SmartCache(new SmartConfig(new MemoryCacheProvider()));
            // This cache has only a memory provider and no secondary.
            _caches.Add(other);
            // The earlier cache's value of 1 is not returned, so this reads 0, the int default.
            Assert.Equal(0, other.Get<int>(key));
            other.Set(key, 2);
            Assert.Equal(2, other.Get<int>(key));
        }

        [Fact]
        public void AWrongLicenceKeyMakesNoCache()
        {
            // "not-a-key" is not a valid key for the given user name.
            var config = new SmartConfig(new MemoryCacheProvider()) { UserName = "Some User", LicenseKey = "not-a-key" };
            // Assert.Throws requires exactly System.Exception, not a subclass of it.
            Assert.Throws<Exception>(() => new KellermanSoftware.NetCachingLibrary.SmartCache(config));
        }
    }
}
