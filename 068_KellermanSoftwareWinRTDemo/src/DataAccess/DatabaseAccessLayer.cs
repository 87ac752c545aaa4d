/*
 * Gives static access to two embedded NinjaDbPro stores: a test database built once in the static
 * constructor and shared by all callers, and a goal store at "BucketListDir"/"BucketList". Load,
 * save and delete each create, open, use and close their own instance, so no goal connection is
 * held between calls.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using KellermanSoftware.NinjaWinRTDatabase;
using KellermanSoftware.WinRTDemo.ViewModels;

namespace KellermanSoftware.WinRTDemo.DataAccess
{
    public static class DatabaseAccessLayer
    {
        static DatabaseAccessLayer()
        {
            // The test database is only constructed here, not opened, so users of TestDatabase
            // must open it before use.
            _testDatabase = new NinjaDbPro("TestDir", "TestDatabase");
        }

        public static NinjaDbPro TestDatabase
        {
            get { return _testDatabase; }
        }

        private static readonly NinjaDbPro _testDatabase;
  
        public static async Task<List<GoalViewModel>> LoadItemsAsync()
        {
            using (var db = new NinjaDbPro("BucketListDir", "BucketList"))
            {
                // The open call must finish before loading. If any awaited step throws, the close
                // call is skipped and only the using block's disposal runs.
                await db.OpenDatabaseAsync();
                var result = await db.LoadAllAsync<GoalViewModel>();
                await db.CloseDatabaseAsync();
                return result;
            }
        }

        public static async Task SaveItemAsync(GoalViewModel item)
        {
            using (var db = new NinjaDbPro("BucketListDir", "BucketList"))
            {
                await db.OpenDatabaseAsync();
                await db.SaveAsync(item);
                await db.CloseDatabaseAsync();
            }
        }

        public static async Task DeleteItemAsync(GoalViewModel item)
        {
            using (var db = new NinjaDbPro("BucketListDir", "BucketList"))
            {
                await db.OpenDatabaseAsync();
                await db.DeleteAsync(item);
                await db.CloseDatabaseAsync();
            }
        }

    }
}
