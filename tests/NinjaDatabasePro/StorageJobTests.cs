/*
 * Runs the basic database jobs on each storage kind from DbFixture: open, save, load, update,
 * page, query, delete and truncate. It also reopens and deletes whole databases for the kinds that
 * persist, and checks the reuse of freed file space. Each test opens its own fresh database, so
 * keys start at 1 in every test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KellermanSoftware.NinjaDatabasePro;
using Xunit;

namespace Tests.NinjaDatabasePro
{
    /// <summary>
    /// Jobs 1-4 on each storage: create/open/close/delete, save, load, delete and query.
    /// </summary>
    public class StorageJobTests
    {
        /// <summary>
        /// Feeds the storage names to SaveLoadDeleteRoundTrip through MemberData; DbFixture's
        /// default branch handles "IsolatedStorage".
        /// </summary>
        public static IEnumerable<object[]> Storages()
        {
            yield return new object[] { "File" };
            yield return new object[] { "Memory" };
            yield return new object[] { "IsolatedStorage" };
        }

        [Theory]
        [MemberData(nameof(Storages))]
        public void SaveLoadDeleteRoundTrip(string storage)
        {
            var db = DbFixture.Open(storage);
            Assert.True(db.IsDatabaseOpen);

            var ann = db.Save(new Person { Name = "Ann", Age = 30, Scratch = "x" });
            var bob = db.Save(new Person { Name = "Bob", Age = 40 });
            Assert.Equal(1, ann.PersonId);
            Assert.Equal(2, bob.PersonId);

            var loaded = db.Load<Person>(ann.PersonId);
            Assert.Equal("Ann", loaded.Name);
            // Scratch was set to "x" but comes back null, so it is not stored.
            Assert.Null(loaded.Scratch);
            Assert.Equal(2, db.RowCount<Person>());

            bob.Age = 41;
            db.Save(bob);
            Assert.Equal(41, db.Load<Person>(bob.PersonId).Age);

            Assert.Equal(new[] { "Ann", "Bob" }, db.LoadAll<Person>().Select(p => p.Name).ToArray());
            // Page 2 of size 1 in ascending order is the second person, Bob.
            Assert.Equal(new[] { "Bob" }, db.LoadPage<Person>(2, 1, true).Select(p => p.Name).ToArray());
            Assert.Equal(new[] { "Bob", "Ann" }, db.CreateObjectQuery<Person>().OrderByDescending(p => p.Age).Select(p => p.Name).ToArray());

            Assert.Equal(1, db.Delete<Person>(ann.PersonId));
            Assert.Null(db.Load<Person>(ann.PersonId));
            Assert.Equal(1, db.RowCount<Person>());
            // With keys 1 and 2 used and key 1 deleted, the next key is still 3: a deleted key is
            // not handed out again.
            Assert.Equal(3, db.GetNextPrimaryKeyValue<Person>());
            Assert.Equal(1, db.Truncate<Person>());
            Assert.Equal(0, db.RowCount<Person>());
            // Truncate resets the key counter, so the next save gets key 1.
            Assert.Equal(1, db.Save(new Person { Name = "Cy" }).PersonId);
            Assert.Equal(new[] { "Cy" }, db.LoadAll<Person>().Select(p => p.Name).ToArray());

            db.CloseDatabase();
            Assert.False(db.IsDatabaseOpen);
            db.Dispose();
        }

        /// <summary>
        /// Memory storage is not in this theory; only File and IsolatedStorage are checked with
        /// DoesDatabaseExist.
        /// </summary>
        [Theory]
        [InlineData("File")]
        [InlineData("IsolatedStorage")]
        public void DataSurvivesReopenAndDeleteRemovesIt(string storage)
        {
            var db = DbFixture.Create(storage);
            Assert.False(db.DoesDatabaseExist());
            db.OpenDatabase();
            db.Save(new List<Person> { new Person { Name = "Ann" }, new Person { Name = "Bob" } });
            db.CloseDatabase();
            Assert.True(db.DoesDatabaseExist());

            db.OpenDatabase();
            Assert.Equal(new[] { "Ann", "Bob" }, db.LoadAll<Person>().Select(p => p.Name).ToArray());
            db.CloseDatabase();

            db.DeleteEntireDatabase();
            Assert.False(db.DoesDatabaseExist());
        }

        [Fact]
        public void FreedSpaceIsReusedWithoutOverlap()
        {
            var db = DbFixture.Open("File");
            db.IndexPadding = 0;
            var people = db.Save(Enumerable.Range(0, 12).Select(i => new Person { Name = "P" + i + new string('x', 50) }).ToList());

            for (int i = 0; i < 6; i++)
            {
                // Deletes the even-numbered people, P0, P2 and so on up to P10, leaving six gaps
                // between live records.
                db.Delete<Person>(people[i * 2].PersonId);
            }

            db.CloseDatabase();
            db.OpenDatabase();
            // These shorter names fit into the freed gaps, and the final sorted comparison of all
            // 22 names would show any record written over another.
            db.Save(Enumerable.Range(0, 8).Select(i => new Person { Name = "N" + i + new string('y', 30) }).ToList());
            db.ReCalculateUnusedSpace();
            db.CloseDatabase();
            db.OpenDatabase();
            db.Save(Enumerable.Range(0, 8).Select(i => new Person { Name = "M" + i + new string('z', 30) }).ToList());

            var expected = Enumerable.Range(0, 6).Select(i => "P" + (i * 2 + 1) + new string('x', 50))
                .Concat(Enumerable.Range(0, 8).Select(i => "N" + i + new string('y', 30)))
                .Concat(Enumerable.Range(0, 8).Select(i => "M" + i + new string('z', 30)));
            Assert.Equal(expected.OrderBy(n => n), db.LoadAll<Person>().Select(p => p.Name).OrderBy(n => n));
            db.CloseDatabase();
        }
    }
}
