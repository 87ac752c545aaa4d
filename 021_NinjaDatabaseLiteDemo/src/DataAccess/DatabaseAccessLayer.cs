/*
 * Stores the bucket-list goals as one list under the key "Goals" in a lazily opened NinjaDb
 * isolated-storage database. It also keeps an in-memory ObservableCollection of the goals, which
 * is filled from the store on first access. Every add, update or delete loads the whole stored
 * list, changes it, and saves it back. The add and delete methods also change the cached Items
 * collection, but the update methods only rewrite storage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using KellermanSoftware.NinjaDatabaseLite;
using System.IO.IsolatedStorage;
using NinjaDatabaseLite.Demo.ViewModels;

namespace NinjaDatabaseLite.Demo.DataAccess
{
    public static class DatabaseAccessLayer
    {
        private static NinjaDb connectedDatabase = null;

        public static NinjaDb ConnectedDatabase
        {
            get
            {
                if (connectedDatabase == null)
                {
                    // The database is created once, on first access, and reused by every later
                    // load and save.
                    connectedDatabase = new NinjaDb(new IsolatedStorageDatabase(), string.Empty, string.Empty);

                    connectedDatabase.DatabaseName = "Bucket List";
                }

                return connectedDatabase;
            }
        }

        /// <summary>
        /// This field stays null until Items is first read. After that, it is the collection the UI
        /// binds to, and it is never reloaded from storage.
        /// </summary>
        private static ObservableCollection<GoalViewModel> items = null;

        public static ObservableCollection<GoalViewModel> Items
        {
            get
            {
                if (items == null)
                {
                    var goals = LoadGoals();
                    items = new ObservableCollection<GoalViewModel>();
                    foreach (var goal in goals)
                    {
                        // Each goal read from storage has MarkOld called on it before it enters
                        // the cached collection.
                        goal.MarkOld();
                        items.Add(goal);
                    }
                }
                return items;
            }
        }

        public static void UpdateItem(GoalViewModel item)
        {
            if (item==null)
                return;

            try
            {
                // Only the stored list changes here; the cached Items collection is left alone.
                // Any exception, from loading, matching or saving, is discarded, so the caller
                // gets no sign of failure.
                var table = LoadGoals();
                
                GoalViewModel instance = table.Where(i => i.Id.Equals(item.Id)).FirstOrDefault();

                // A goal whose Id is not already stored is ignored, so this method never inserts
                // anything.
                if (instance==null)
                    return;

                // Removing the old entry and appending the new one moves the goal to the end of
                // the stored list. For example, if goals A, B and C are stored and B is updated,
                // the stored order becomes A, C, B.
                table.Remove(instance);
                table.Add(item);
                SaveGoals(table);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This works like UpdateItem for each goal, but saves only once. It has no try/catch, so
        /// exceptions reach the caller.
        /// </summary>
        public static void UpdateItems(IEnumerable<GoalViewModel> items)
        {
            if (items == null)
                return;

            var table = LoadGoals();

            foreach (var item in items)
            {
                GoalViewModel instance = table.Where(i => i.Id.Equals(item.Id)).FirstOrDefault();

                if (instance == null)
                    continue;

                table.Remove(instance);
                table.Add(item);
            }

            SaveGoals(table);
        }

        public static void DeleteItem(GoalViewModel item)
        {
            if (item == null)
                return;

            try
            {
                if (Items.Contains(item))
                    Items.Remove(item);

                var table = LoadGoals();
                // Whether this removes anything depends on how GoalViewModel compares an instance
                // loaded freshly from storage with the passed object.
                table.Remove(item);
                SaveGoals(table);
            }
            catch (Exception)
            {
            }
        }

        public static void DeleteItems(IEnumerable<GoalViewModel> items)
        {
            if (items == null)
                return;

            try
            {
                var table = LoadGoals();
                foreach (GoalViewModel item in items)
                {
                    table.Remove(item);
                    if (Items.Contains(item))
                        Items.Remove(item);
                }
                SaveGoals(table);
            }
            catch (Exception)
            {
            }
        }

        public static void AddItem(GoalViewModel item)
        {
            if (item == null)
                return;
            
            // The Contains check stops the cached collection from getting a duplicate. The stored
            // list, however, has the goal appended every time this method is called.
            if (!Items.Contains(item))
                Items.Add(item);
            
            var table = LoadGoals();

            table.Add(item);

            SaveGoals(table);
        }

        public static void AddItems(IEnumerable<GoalViewModel> items)
        {
            if (items == null)
                return;

            var table = LoadGoals();

            foreach (GoalViewModel item in items)
            {
                table.Add(item);
                if (!Items.Contains(item))
                    Items.Add(item);
            }

            SaveGoals(table);
        }

        private static List<GoalViewModel> LoadGoals()
        {
            // If nothing is stored yet under "Goals", an empty list is used, so callers never get
            // null.
            return ConnectedDatabase.Load<List<GoalViewModel>>("Goals") ?? new List<GoalViewModel>();
        }

        private static void SaveGoals(List<GoalViewModel> table)
        {
            ConnectedDatabase.Save<List<GoalViewModel>>(table, "Goals");
        }
    }
}
