/*
 * Drives the goal list the way the demo's windows do, without any UI. GoalViewModel validates and
 * saves one goal, and MainViewModel loads and sorts the list. A separate NinjaDb reads the "Goals"
 * entry straight from the isolated store to check what was persisted. All tests share the user's
 * real "Bucket List" database, so every goal text carries a per-run Tag and each test removes what
 * it added in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KellermanSoftware.NinjaDatabaseLite;
using NinjaDatabaseLite.Demo.DataAccess;
using NinjaDatabaseLite.Demo.ViewModels;
using TortaliaSoftware.NinjaDatabaseLite;
using Xunit;

namespace Tests.NinjaDatabaseLite
{
    /// <summary>
    /// The demo 021's jobs as its windows drive them, headless: the view models and DatabaseAccessLayer on the
    /// "Bucket List" database of the user's isolated store
    /// </summary>
    public class BucketListDemoTests
    {
        /// <summary>
        /// Unique for each run and appended to every goal text, so the tests find their own goals
        /// among any others stored in the same database; the "N" format gives 32 hex digits with no
        /// hyphens.
        /// </summary>
        private static readonly string Tag = Guid.NewGuid().ToString("N");

        /// <summary>
        /// The goals as they are stored, read by a database of its own
        /// </summary>
        private static List<GoalViewModel> Stored()
        {
            // A fresh instance with its own storage object, so the check reads what was written to
            // the store rather than in-memory state.
            using (var db = new NinjaDb(new IsolatedStorageDatabase(), string.Empty, string.Empty))
            {
                db.DatabaseName = "Bucket List";
                // Load returns null when nothing is stored yet, and that becomes an empty list so
                // callers can query it directly.
                return db.Load<List<GoalViewModel>>("Goals") ?? new List<GoalViewModel>();
            }
        }

        /// <summary>
        /// As DetailsWindow.Ok_Click: valid goals are saved and the list sorted
        /// </summary>
        private static GoalViewModel Add(string goal, decimal cost)
        {
            var item = new GoalViewModel { Goal = goal + Tag, Cost = cost, Priority = GoalPriority.High };
            Assert.True(item.IsValid);
            item.Save();
            // SortList on a fresh MainViewModel is what reorders the list that the later asserts
            // read.
            new MainViewModel().SortList();
            return item;
        }

        /// <summary>
        /// As MainWindow.btnDelete_Click
        /// </summary>
        private static void Remove(GoalViewModel item)
        {
            var model = new MainViewModel();
            // The goal is taken off the list first, then Delete and Save carry the removal to the
            // stored goals, as the last test checks.
            model.Items.Remove(item);
            item.Delete();
            item.Save();
        }

        [Fact]
        public void AddedGoalsAreStoredAndListedSorted()
        {
            var zulu = Add("zulu", 10m);
            var alpha = Add("alpha", 2.5m);
            try
            {
                Assert.False(zulu.IsNew);
                var goals = new MainViewModel().Items.Select(i => i.Goal).ToList();
                // The whole list must be in goal-text order, not just the two added goals.
                Assert.Equal(goals.OrderBy(g => g).ToList(), goals);
                Assert.True(goals.IndexOf(alpha.Goal) < goals.IndexOf(zulu.Goal));

                GoalViewModel stored = Stored().Single(g => g.Id == alpha.Id);
                Assert.Equal(alpha.Goal, stored.Goal);
                Assert.Equal(2.5m, stored.Cost);
                Assert.Equal(GoalPriority.High, stored.Priority);
            }
            finally
            {
                Remove(zulu);
                Remove(alpha);
            }
        }

        [Fact]
        public void EditIsValidatedAndSaved()
        {
            var item = Add("edit", 1m);
            try
            {
                item.Goal = " ";
                // A whitespace-only goal fails validation with this exact message.
                Assert.False(item.IsValid);
                Assert.Equal("Goal is required", item.ValidationMessage);

                item.Goal = "edited" + Tag;
                // Priority 0 is expected to map to GoalPriority.Low, as the stored copy below
                // confirms.
                item.PriorityInt = 0;
                item.Cost = 99.95m;
                item.Done = true;
                Assert.True(item.IsValid);
                item.Save();

                GoalViewModel stored = Stored().Single(g => g.Id == item.Id);
                Assert.Equal("edited" + Tag, stored.Goal);
                Assert.Equal(GoalPriority.Low, stored.Priority);
                Assert.Equal(99.95m, stored.Cost);
                Assert.True(stored.Done);
                // Saving an existing goal must update it in place and not add a second entry with
                // the same Id.
                Assert.Equal(1, DatabaseAccessLayer.Items.Count(g => g.Id == item.Id));
            }
            finally
            {
                Remove(item);
            }
        }

        [Fact]
        public void CancelRestoresTheLastVersion()
        {
            var item = Add("cancel", 5m);
            try
            {
                // DetailsWindow.adaptUI and Cancel_Click
                GoalViewModel last = item.Clone();
                item.Goal = "changed";
                item.Cost = 7m;
                item.Done = true;
                item.Priority = GoalPriority.Low;

                item.Cost = last.Cost;
                item.Done = last.Done;
                item.Goal = last.Goal;
                item.Priority = last.Priority;

                Assert.Equal("cancel" + Tag, item.Goal);
                Assert.Equal(5m, item.Cost);
                Assert.False(item.Done);
                Assert.Equal(GoalPriority.High, item.Priority);
                Assert.Equal(5m, Stored().Single(g => g.Id == item.Id).Cost);
            }
            finally
            {
                Remove(item);
            }
        }

        [Fact]
        public void DeletedGoalLeavesListAndDatabase()
        {
            var item = Add("delete", 3m);
            // Remove is the code under test here, so there is no finally block.
            Remove(item);

            Assert.DoesNotContain(item, new MainViewModel().Items);
            Assert.DoesNotContain(Stored(), g => g.Id == item.Id);
        }
    }
}
