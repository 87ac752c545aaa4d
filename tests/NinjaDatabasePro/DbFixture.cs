using System;
using System.IO;
using KellermanSoftware.NinjaDatabasePro;
using TortaliaSoftware.NinjaDatabasePro; // the second vendor name, as the cache product's files use it

namespace Tests.NinjaDatabasePro
{
    /// <summary>
    /// Builds a database on a storage kind in a fresh directory (a temp dir, or a directory in the
    /// isolated store).
    /// </summary>
    internal static class DbFixture
    {
        public static NinjaDbPro Create(string storage, string name = "Test")
        {
            switch (storage)
            {
                case "File":
                    return new NinjaDbPro(Path.Combine(Path.GetTempPath(), "ninjapro-" + Guid.NewGuid().ToString("N")), name) { Storage = new FileDatabase() };
                case "Memory":
                    return new NinjaDbPro("mem-" + Guid.NewGuid().ToString("N"), name) { Storage = new MemoryDatabase() };
                default:
                    return new NinjaDbPro("iso-" + Guid.NewGuid().ToString("N"), name) { Storage = new IsolatedStorageDatabase() };
            }
        }

        public static NinjaDbPro Open(string storage, string name = "Test")
        {
            var db = Create(storage, name);
            db.OpenDatabase();
            return db;
        }
    }
}
