using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using KellermanSoftware.NinjaWinRTDatabase;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using Xunit;

namespace Tests.NinjaWinRT
{
    public class Goal
    {
        [PrimaryKey]
        public long Id { get; set; }
        public string Name { get; set; }
        public decimal Cost { get; set; }
    }

    public class NinjaDbProTests
    {
        private static NinjaDbPro NewDatabase(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "ninjawinrt-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return new NinjaDbPro(dir, name);
        }

        [Fact]
        public async Task SavedObjectsLoadByKeyCountAndDelete()
        {
            var db = NewDatabase("Goals");
            await db.OpenDatabaseAsync();

            Goal first = await db.SaveAsync(new Goal { Name = "Bike", Cost = 250m });
            Goal second = await db.SaveAsync(new Goal { Name = "Trip", Cost = 900m });
            Assert.NotEqual(0, first.Id);
            Assert.NotEqual(first.Id, second.Id);

            Goal loaded = await db.LoadAsync<Goal>(second.Id);
            Assert.Equal("Trip", loaded.Name);
            Assert.Equal(900m, loaded.Cost);
            Assert.Equal(2, await db.RowCountAsync<Goal>());

            Assert.Equal(1, await db.DeleteAsync<Goal>(first.Id));
            Assert.Null(await db.LoadAsync<Goal>(first.Id));
            Assert.Equal(1, await db.RowCountAsync<Goal>());

            await db.CloseDatabaseAsync();
        }
    }
}
