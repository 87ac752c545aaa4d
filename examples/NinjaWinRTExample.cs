/*
 * Uses an asynchronous object database in the directory from the first argument. It opens the
 * database, empties the Goal table, saves three goals and adds a full-text index on Name unless
 * one already exists. It then lists all goals, searches the index for a keyword, backs up and
 * closes. Every async call is blocked on with Wait or Result, so each step finishes before the
 * next begins and failures surface as AggregateException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KellermanSoftware.NinjaWinRTDatabase;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;

namespace Examples
{
    /// <summary>
    /// ninjawinrt [directory]: saves goals in an async database (a temp directory by default; LocalFolder, where the
    /// trial file is kept, is $WINRT_LOCALFOLDER), searches them by keyword and backs the database up.
    /// </summary>
    internal static class NinjaWinRTExample
    {
        public class Goal
        {
            /// <summary>
            /// New goals leave Id at 0; the printed ids show the keys they hold after saving.
            /// </summary>
            [PrimaryKey]
            public long Id { get; set; }
            public string Name { get; set; }
            public decimal Cost { get; set; }
        }

        public static void Run(string[] args)
        {
            string directory = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "ninjawinrt-example");
            var db = new NinjaDbPro(directory, "Goals");
            db.OpenDatabaseAsync().Wait();

            // Emptying first means every run lists the same three goals instead of a growing set.
            db.TruncateAsync<Goal>().Wait();
            db.SaveAsync(new List<Goal> { new Goal { Name = "Ride a bike across Spain", Cost = 900 },
                new Goal { Name = "Learn to ride a horse", Cost = 300 }, new Goal { Name = "Bake bread", Cost = 5 } }).Wait();
            // The existence check keeps a rerun from adding the Words index a second time.
            if (!db.IndexExistsAsync<Goal>("Words").Result)
                db.AddFullTextIndexAsync<Goal>("Words", "Name").Wait();

            foreach (Goal goal in db.LoadAllAsync<Goal>().Result)
                Console.WriteLine("{0}: {1} ({2})", goal.Id, goal.Name, goal.Cost);
            // Two names, "Ride a bike across Spain" and "Learn to ride a horse", contain ride in
            // some casing; "Bake bread" does not.
            var ride = db.SearchAllKeywordsAsync<Goal>("Words", "ride", false).Result;
            Console.WriteLine("\"ride\": {0}", string.Join(", ", ride.Select(r => r.PrimaryKey)));

            // The backup is taken while the database is still open, before CloseDatabaseAsync.
            db.BackupAsync(1).Wait();
            Console.WriteLine("{0} rows, data file {1} bytes, backed up", db.RowCountAsync<Goal>().Result, db.DataFileSize);
            db.CloseDatabaseAsync().Wait();
        }
    }
}
