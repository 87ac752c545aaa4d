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
            return new NinjaDbPro(NewFolder(), name);
        }

        private static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ninjawinrt-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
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
    
        [Fact]
        public async Task RecordsSurviveCloseAndReopen()
        {
            string dir = NewFolder();
            var db = new NinjaDbPro(dir, "Goals");
            await db.OpenDatabaseAsync();
            Goal saved = await db.SaveAsync(new Goal { Name = "Boat", Cost = 12m });
            saved.Cost = 14m;
            await db.SaveAsync(saved);
            await db.CloseDatabaseAsync();

            var again = new NinjaDbPro(dir, "Goals");
            await again.OpenDatabaseAsync();
            Goal loaded = await again.LoadAsync<Goal>(saved.Id);
            Assert.Equal("Boat", loaded.Name);
            Assert.Equal(14m, loaded.Cost);
            Assert.Equal(1, await again.RowCountAsync<Goal>());
            await again.CloseDatabaseAsync();
        }

        [Fact]
        public async Task ListSaveLoadsAllAndPagesAndTruncates()
        {
            var db = NewDatabase("Goals");
            await db.OpenDatabaseAsync();
            await db.SaveAsync(new List<Goal> { new Goal { Name = "A" }, new Goal { Name = "B" }, new Goal { Name = "C" } });

            List<Goal> all = await db.LoadAllAsync<Goal>();
            Assert.Equal(new[] { "A", "B", "C" }, all.ConvertAll(g => g.Name));
            List<Goal> page = await db.LoadPageAsync<Goal>(2, 1, false);
            Assert.Equal("B", Assert.Single(page).Name);

            Assert.Equal(3, await db.TruncateAsync<Goal>());
            Assert.Empty(await db.LoadAllAsync<Goal>());
            await db.CloseDatabaseAsync();
        }
    }
}
