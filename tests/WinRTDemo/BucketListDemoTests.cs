using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using KellermanSoftware.WinRTDemo.DataAccess;
using KellermanSoftware.WinRTDemo.ViewModels;
using Xunit;

namespace Tests.WinRTDemo
{
    /// <summary>
    /// Demo 068's jobs as its pages drive them, headless: MainViewModel, GoalViewModel and DatabaseAccessLayer on the
    /// "BucketList" database in "BucketListDir" of the stubbed LocalFolder ($WINRT_LOCALFOLDER, a new folder per test)
    /// </summary>
    public class BucketListDemoTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "winrtdemo-" + Guid.NewGuid().ToString("N"));

        public BucketListDemoTests()
        {
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("WINRT_LOCALFOLDER", dir);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("WINRT_LOCALFOLDER", null);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// As MainPage.OnNavigatedTo: a page's view model with the stored goals loaded
        /// </summary>
        private static async Task<MainViewModel> LoadedModel()
        {
            var model = new MainViewModel();
            await model.LoadItemsAsync();
            return model;
        }

        private static async Task<GoalViewModel> Stored(long id)
        {
            return (await DatabaseAccessLayer.LoadItemsAsync()).SingleOrDefault(g => g.Id == id);
        }

        private static List<string> Goals(MainViewModel model)
        {
            return model.Items.Select(g => g.Goal).ToList();
        }

        [Fact]
        public async Task StoredGoalsAreListedSortedWithTheCostOfThoseNotDone()
        {
            await DatabaseAccessLayer.SaveItemAsync(new GoalViewModel { Goal = "Trip", Cost = 900 });
            await DatabaseAccessLayer.SaveItemAsync(new GoalViewModel { Goal = "Bike", Cost = 250, Priority = GoalPriority.High });
            await DatabaseAccessLayer.SaveItemAsync(new GoalViewModel { Goal = "Kite", Cost = 40, Done = true });

            MainViewModel model = await LoadedModel();

            Assert.Equal(new[] { "Bike", "Kite", "Trip" }, Goals(model));
            Assert.Equal(1150, model.TotalCost);
            Assert.Equal(GoalPriority.High, model.Items[0].Priority);
        }

        [Fact]
        public async Task AddedGoalIsStoredAndSortedIntoTheList()
        {
            MainViewModel model = await LoadedModel();
            await model.AddItemAsync(new GoalViewModel { Goal = "Trip", Cost = 900 });
            var changed = new List<string>();
            model.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // As DetailsPage.OKButtonClick for a new goal
            var bike = new GoalViewModel { Goal = "Bike", Cost = 250.5 };
            await model.AddItemAsync(bike);

            Assert.Equal(new[] { "Bike", "Trip" }, Goals(model));
            Assert.Equal(1150.5, model.TotalCost);
            Assert.Contains("TotalCost", changed);
            Assert.NotEqual(0, bike.Id);
            Assert.Equal(250.5, (await Stored(bike.Id)).Cost);
            Assert.Equal(new[] { "Bike", "Trip" }, Goals(await LoadedModel()));
        }

        [Fact]
        public async Task EditedGoalIsSavedUnderItsIdAndResorted()
        {
            MainViewModel model = await LoadedModel();
            var apple = new GoalViewModel { Goal = "Apple", Cost = 5 };
            await model.AddItemAsync(apple);
            await model.AddItemAsync(new GoalViewModel { Goal = "Mango", Cost = 7 });

            // As DetailsPage: edit a copy, then copy back into the listed goal, save and sort
            var copy = new GoalViewModel(apple) { Goal = "Zucchini", Cost = 12, Done = true };
            Assert.Equal(apple.Id, copy.Id);
            apple.Goal = copy.Goal;
            apple.Priority = copy.Priority;
            apple.Cost = copy.Cost;
            apple.Done = copy.Done;
            await apple.SaveAsync();
            model.SortItems();

            Assert.Equal(new[] { "Mango", "Zucchini" }, Goals(model));
            Assert.Equal(7, model.TotalCost);
            List<GoalViewModel> stored = await DatabaseAccessLayer.LoadItemsAsync();
            Assert.Equal(2, stored.Count);
            GoalViewModel saved = stored.Single(g => g.Id == apple.Id);
            Assert.Equal("Zucchini", saved.Goal);
            Assert.True(saved.Done);
        }

        [Fact]
        public async Task DeletedGoalLeavesListDatabaseAndTotal()
        {
            MainViewModel model = await LoadedModel();
            var bike = new GoalViewModel { Goal = "Bike", Cost = 250 };
            await model.AddItemAsync(bike);
            await model.AddItemAsync(new GoalViewModel { Goal = "Trip", Cost = 900 });

            await model.DeleteItemAsync(bike);

            Assert.Equal(new[] { "Trip" }, Goals(model));
            Assert.Equal(900, model.TotalCost);
            Assert.Null(await Stored(bike.Id));
            Assert.Equal(new[] { "Trip" }, Goals(await LoadedModel()));
        }

        [Fact]
        public async Task ListLoadsOnlyOnFirstNavigation()
        {
            await DatabaseAccessLayer.SaveItemAsync(new GoalViewModel { Goal = "Bike", Cost = 250 });
            MainViewModel model = await LoadedModel();
            await DatabaseAccessLayer.SaveItemAsync(new GoalViewModel { Goal = "Trip", Cost = 900 });

            // MainPage.OnNavigatedTo runs again on the way back from DetailsPage
            await model.LoadItemsAsync();

            Assert.Equal(new[] { "Bike" }, Goals(model));
        }

        [Fact]
        public async Task ChangingCostOrDoneOfAListedGoalUpdatesTheTotal()
        {
            MainViewModel model = await LoadedModel();
            var bike = new GoalViewModel { Goal = "Bike", Cost = 250 };
            await model.AddItemAsync(bike);
            var detached = new GoalViewModel { Goal = "Kite", Cost = 40 };
            var changed = new List<string>();
            model.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            detached.Cost = 50;
            Assert.Empty(changed);

            bike.Cost = 300;
            Assert.Equal(new[] { "TotalCost" }, changed);
            Assert.Equal(300, model.TotalCost);

            bike.Done = true;
            Assert.Equal(2, changed.Count);
            Assert.Equal(0, model.TotalCost);

            bike.Done = true;
            Assert.Equal(2, changed.Count);
        }
    }
}
