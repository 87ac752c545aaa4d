/*
 * Builds single, composite and full-text indexes over saved rows and checks that queries, ordered
 * and paged loads, uniqueness checks, reopening and re-indexing give the expected rows.
 * OpenWithPeople seeds three people whose values make sorting and duplicates easy to trace: Carl
 * 30, Ann 40 and Bob 30, saved in that order and so keyed 1 to 3.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using KellermanSoftware.NinjaDatabasePro;
using Xunit;

namespace Tests.NinjaDatabasePro
{
    /// <summary>
    /// Jobs 5 and 6: indexes, index queries and full-text search.
    /// </summary>
    public class IndexJobTests
    {
        private static NinjaDbPro OpenWithPeople(string storage)
        {
            var db = DbFixture.Open(storage);
            db.Save(new List<Person>
            {
                new Person { Name = "Carl", Age = 30 },
                new Person { Name = "Ann", Age = 40 },
                new Person { Name = "Bob", Age = 30 },
            });
            return db;
        }

        [Theory]
        [InlineData("File")]
        [InlineData("Memory")]
        [InlineData("IsolatedStorage")]
        public void SingleIndexOrdersAndFinds(string storage)
        {
            var db = OpenWithPeople(storage);
            // The index is added after the rows exist, so it must pick up all three.
            db.AddIndex<Person, string>("ByName", "Name", IndexStyle.Unique);

            Assert.True(db.IndexExists<Person>("ByName"));
            Assert.NotNull(db.GetIndex<Person>("ByName"));
            // True gives ascending name order, unlike the key order Carl, Ann, Bob.
            Assert.Equal(new[] { "Ann", "Bob", "Carl" }, db.LoadAllByIndex<Person>("ByName", true).Select(p => p.Name).ToArray());
            // Page 2 of size 1 in ascending order is the second name, Bob.
            Assert.Equal(new[] { "Bob" }, db.LoadPageByIndex<Person>("ByName", 2, 1, true).Select(p => p.Name).ToArray());

            db.Save(new Person { Name = "Abe" });
            // Abe was saved after the index was built, so the index is kept up to date on save.
            var found = db.CreateIndexQuery<Person, string>("ByName", "Abe");
            Assert.Equal("Abe", found.Single().Index);

            db.RemoveIndex<Person>("ByName");
            Assert.False(db.IndexExists<Person>("ByName"));
            db.CloseDatabase();
        }

        [Fact]
        public void UniqueIndexRefusesADuplicate()
        {
            var db = OpenWithPeople("File");
            db.AddIndex<Person, string>("ByName", "Name", IndexStyle.Unique);

            Assert.Throws<NinjaDbProException>(() => db.Save(new Person { Name = "Ann" }));
            // The ages 30, 40, 30 hold a duplicate, so a unique age index fails, and the failed
            // index is not left registered.
            Assert.Throws<NinjaDbProException>(() => db.AddIndex<Person, int>("ByAge", "Age", IndexStyle.Unique));
            Assert.False(db.IndexExists<Person>("ByAge"));

            // A person without a name is indexed, updated and found again after a reopen.
            var nameless = db.Save(new Person { Age = 50 });
            db.Save(new Person { PersonId = nameless.PersonId, Age = 51 });
            db.CloseDatabase();
            db.OpenDatabase();
            // Passing null as the key finds the nameless person, returned by its primary key.
            Assert.Equal(nameless.PersonId, db.CreateIndexQuery<Person, string>("ByName", null).Single().PrimaryKey);
            db.CloseDatabase();
        }

        [Fact]
        public void IndexesSurviveReopenAndReIndex()
        {
            var db = OpenWithPeople("File");
            // The object form of AddIndex, with NonUnique so that the two age-30 rows can share a
            // value.
            db.AddIndex(new SterlingSingleIndex<Person, int> { IndexName = "ByAge", PropertyName = "Age", Style = IndexStyle.NonUnique });
            db.CloseDatabase();
            db.OpenDatabase();

            // Carl and Bob are both 30.
            Assert.Equal(2, db.CreateIndexQuery<Person, int>("ByAge", 30).Count);
            db.ReIndex<Person>();
            // With false, page 1 of size 1 is Ann, the only 40 among the ages 30, 40 and 30.
            Assert.Equal(new[] { "Ann" }, db.LoadPageByIndex<Person>("ByAge", 1, 1, false).Select(p => p.Name).ToArray());
            db.CloseDatabase();
        }

        [Fact]
        public void CompositeIndexFindsByAllValues()
        {
            var db = OpenWithPeople("Memory");
            db.AddCompositeIndex<Person>("AgeName", new List<string> { "Age", "Name" }, IndexStyle.Unique);
            db.AddCompositeIndex(new SterlingCompositeIndex<Person> { IndexName = "NameAge", Properties = new List<string> { "Name", "Age" } });

            // Values are given in the index's property order, Age then Name.
            var found = db.CreateCompositeIndexQuery<Person>("AgeName", new List<object> { 30, "Bob" });
            Assert.Equal("Bob", db.Load<Person>(found.Single().PrimaryKey).Name);
            // Passing no values returns every entry, one per person.
            Assert.Equal(3, db.CreateCompositeIndexQuery<Person>("NameAge").Count);

            // After an update that changes the unique values, a later change is not hidden by a
            // stale lazy value.
            var trip = db.Save(new Trip { Title = "Alps", Season = Season.Winter });
            db.AddCompositeIndex<Trip>("ByTitle", new List<string> { "Title" }, IndexStyle.Unique);
            // This update changes Title from Alps to Andes; the next one keeps Andes and changes
            // only Season.
            db.Save(new Trip { TripId = trip.TripId, Title = "Andes", Season = Season.Winter });
            Assert.Equal(Season.Winter, db.CreateCompositeIndexQuery<Trip>("ByTitle", new List<object> { "Andes" }).Single().LazyValue.Season);
            db.Save(new Trip { TripId = trip.TripId, Title = "Andes", Season = Season.Summer });
            Assert.Equal(Season.Summer, db.CreateCompositeIndexQuery<Trip>("ByTitle", new List<object> { "Andes" }).Single().LazyValue.Season);
            db.CloseDatabase();
        }

        [Fact]
        public void FullTextSearches()
        {
            var db = DbFixture.Open("File");
            db.Save(new List<Note>
            {
                new Note { Text = "The quick brown fox" },
                new Note { Text = "A lazy brown dog" },
                new Note { Text = "Quick thinking" },
            });
            // The index is added after the notes are saved, so existing rows get indexed.
            db.AddFullTextIndex<Note>("Words", "Text");

            Assert.Equal(2, db.SearchAllKeywords<Note>("Words", "brown", true).Count);
            // Only the first note has both quick and brown; "Quick thinking" lacks brown.
            Assert.Single(db.SearchAllKeywords<Note>("Words", "quick brown", true));
            // Fox, dog and thinking each occur in a different note, so matching any of them hits
            // all three.
            Assert.Equal(3, db.SearchAnyKeywords<Note>("Words", "fox dog thinking", true).Count);
            Assert.Single(db.SearchPhrase<Note>("Words", "lazy brown", false));
            // Only "Quick thinking" begins with Quick.
            Assert.Single(db.SearchByRegex<Note>("Words", new Regex("^Quick")));
            db.CloseDatabase();
        }
    }
}
