using System;
using System.IO;
using System.Linq;
using KellermanSoftware.NinjaDatabasePro;
using Xunit;

namespace Tests.NinjaDatabasePro
{
    public class SmokeTests
    {
        [Fact]
        public void SaveLoadFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ninjapro-" + Guid.NewGuid().ToString("N"));
            var db = new NinjaDbPro(dir, "Smoke") { Storage = new FileDatabase() };
            db.OpenDatabase();
            var p = db.Save(new Person { Name = "Ann", Age = 30 });
            Assert.True(p.PersonId > 0);
            var loaded = db.Load<Person>(p.PersonId);
            Assert.Equal("Ann", loaded.Name);
            db.CloseDatabase();
            db.OpenDatabase();
            loaded = db.Load<Person>(p.PersonId);
            Assert.Equal("Ann", loaded.Name);
            db.CloseDatabase();
        }
    }
}
