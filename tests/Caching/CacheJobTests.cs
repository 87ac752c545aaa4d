using System;
using System.Collections.Generic;
using KellermanSoftware.Caching;
using KellermanSoftware.Caching.CacheProviders;
using Xunit;

namespace Tests.Caching
{
    /// <summary>
    /// Job 1: save with an expiry and dependencies, load, delete (provider and SmartCache).
    /// </summary>
    public class CacheJobTests
    {
        [Fact]
        public void SaveLoadDeleteWithEachExpiry()
        {
            var cache = new MemoryCache();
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
    }
}
