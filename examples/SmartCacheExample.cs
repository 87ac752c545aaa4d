/*
 * Shows a two-tier cache with memory as the primary tier and a SQLite file as the secondary tier.
 * A slow service function builds the value on the first read, and the second read is served from
 * the cache. After the memory tier is cleared, the value is read from SQLite, and then a wildcard
 * clear removes it. All reads and counts use the "customers" group and the key built from the
 * method name and parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using KellermanSoftware.NetCachingLibrary;
using KellermanSoftware.NetCachingLibrary.CacheProviders;

namespace Examples
{
    internal static class SmartCacheExample
    {
        public static void Run(string[] args)
        {
            string dir = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "smartcache-example");
            // The directory must exist before SQLite can create cache.db in it.
            Directory.CreateDirectory(dir);
            string connection = "Data Source=" + Path.Combine(dir, "cache.db");

            using (var cache = new SmartCache(new SmartConfig(new MemoryCacheProvider(), new SqliteCacheProvider(connection))))
            {
                var parms = new Dictionary<string, object> { { "id", 7 } };
                string key = cache.BuildCacheKey("GetCustomer", parms);
                // Prints a line and sleeps 200 ms each time it runs, so a cached read shows up as
                // a missing line and a shorter wait.
                Func<Dictionary<string, object>, string> service = p =>
                {
                    Console.WriteLine("  (service called for id " + p["id"] + ")");
                    Thread.Sleep(200);
                    return "Customer " + p["id"];
                };

                Console.WriteLine("key: " + key);
                // Both reads pass the same key, service and parameters; only the first should call
                // the service.
                Console.WriteLine("first read: " + cache.Get(key, service, parms, "customers"));
                Console.WriteLine("second read: " + cache.Get(key, service, parms, "customers"));
                Console.WriteLine("primary count: " + cache.GetPrimaryCount("customers") + ", secondary count: " + cache.GetSecondaryCount("customers"));

                cache.Primary.ClearAll();
                // This overload is given no service, so its result can only come from a stored
                // entry.
                Console.WriteLine("after clearing memory, read from SQLite: " + cache.Get<string>(key, "customers"));

                // The pattern has to match the key text that BuildCacheKey produced, which was
                // printed above.
                cache.ClearByWildCard("(GetCustomer*", "customers");
                Console.WriteLine("after ClearByWildCard: secondary count " + cache.GetSecondaryCount("customers"));
                Console.WriteLine("end of day: " + cache.GetEndOfDay().ToString("yyyy-MM-dd HH:mm:ss"));
            }
        }
    }
}
