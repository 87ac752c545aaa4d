using System;
using System.Collections.Generic;
using System.IO;
using KellermanSoftware.Caching;
using KellermanSoftware.Caching.CacheProviders;

namespace Examples
{
    /// <summary>
    /// caching [directory]: caches a product in memory over a file cache (a temp directory by
    /// default), reads it back through a fresh memory tier, builds a cache key, clears by
    /// dependency and wildcard, and uses the static SmartCache.
    /// </summary>
    internal static class CachingExample
    {
        public class Product
        {
            public string Name { get; set; }
            public decimal Price { get; set; }
        }

        public static void Run(string[] args)
        {
            string directory = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "caching-example");
            Directory.CreateDirectory(directory);

            using (var cache = new MemoryCache { Storage = new FileCacheProvider { CachePath = directory } })
            {
                cache.ClearAll();
                cache.Save("product-1", new Product { Name = "Lamp", Price = 19.5m }, 30, new List<string> { "catalog" });
                cache.Save("product-2", new Product { Name = "Desk", Price = 120m }, DateTime.Now.AddHours(1));
                Console.WriteLine("saved {0} items, {1} bytes", cache.CacheCount, cache.CacheSize);
            }

            using (var cache = new MemoryCache { Storage = new FileCacheProvider { CachePath = directory } })
            {
                Product lamp = cache.Load<Product>("product-1");
                Console.WriteLine("loaded from the file tier: {0} {1}", lamp.Name, lamp.Price);

                string key = cache.GetCacheKey("Lamp", 2);
                Console.WriteLine("cache key: {0}", key);

                cache.ClearByDependency("catalog");
                Console.WriteLine("after ClearByDependency(\"catalog\"): {0} in memory, {1} in the file tier", cache.CacheCount, cache.Storage.CacheCount);
                cache.ClearByWildCard("product-*");
                Console.WriteLine("after ClearByWildCard(\"product-*\"): {0} in memory, {1} in the file tier", cache.CacheCount, cache.Storage.CacheCount);
            }

            SmartCache.Save("greeting", new Product { Name = "Hello" }, 5);
            Console.WriteLine("SmartCache: {0}", SmartCache.Load<Product>("greeting").Name);
        }
    }
}
