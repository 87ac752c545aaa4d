/*
 * Saves people with Address lists and folders with Note collections, then reloads, deletes,
 * truncates and partly saves them on fresh file and memory databases from DbFixture. Most checks
 * close and reopen the database first, so the results come from what was written rather than from
 * objects the test still holds.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using KellermanSoftware.NinjaDatabasePro;
using Xunit;

namespace Tests.NinjaDatabasePro
{
    /// <summary>
    /// Job 2/3: object graphs with [ForeignKey] children, partial saves and loads.
    /// </summary>
    public class GraphJobTests
    {
        [Fact]
        public void ChildrenAreSavedAndLoadedWithTheParent()
        {
            var db = DbFixture.Open("File");
            var ann = new Person { Name = "Ann", Addresses = new List<Address> { new Address { City = "Oslo" }, new Address { City = "Rome" } } };
            db.Save(ann);
            db.Save(new Person { Name = "Bob", Addresses = new List<Address> { new Address { City = "Kyiv" } } });
            var folder = db.Save(new Folder { Notes = new ObservableCollection<Note> { new Note { Text = "Packing list" } } });

            // Saving the parent fills in the key of each child object in place.
            Assert.All(ann.Addresses, a => Assert.True(a.AddressId > 0));
            // Three addresses in all: two for Ann and one for Bob.
            Assert.Equal(3, db.RowCount<Address>());

            db.CloseDatabase();
            db.OpenDatabase();

            // A plain Load already brings back the Addresses list.
            var loaded = db.Load<Person>(ann.PersonId);
            Assert.Equal(new[] { "Oslo", "Rome" }, loaded.Addresses.Select(a => a.City).OrderBy(c => c).ToArray());

            var all = db.LoadAllWithChildren<Person>();
            Assert.Equal(new[] { "Kyiv" }, all.Single(p => p.Name == "Bob").Addresses.Select(a => a.City).ToArray());
            // With two people, page 1 of size 1 with the flag false is Bob; StorageJobTests
            // reaches Bob only on page 2 with true.
            Assert.Equal(new[] { "Bob" }, db.LoadPageWithChildren<Person>(1, 1, false).Select(p => p.Name).ToArray());

            // The children come back in the member's own list type; the owner was never stored.
            var loadedFolder = db.Load<Folder>(folder.FolderId);
            Assert.Equal("Packing list", loadedFolder.Notes.Single().Text);
            Assert.Null(loadedFolder.Owner);

            // A parent that grows out of its place keeps the links to its own children.
            loaded.Name = new string('A', 500);
            db.Save(loaded);
            db.CloseDatabase();
            db.OpenDatabase();
            Assert.Equal(new[] { "Oslo", "Rome" }, db.Load<Person>(ann.PersonId).Addresses.Select(a => a.City).OrderBy(c => c).ToArray());
            db.CloseDatabase();
        }

        [Fact]
        public void DeletingAParentDeletesItsChildren()
        {
            var db = DbFixture.Open("File");
            var ann = db.Save(new Person { Name = "Ann", Addresses = new List<Address> { new Address { City = "Oslo" } } });
            db.Save(new Person { Name = "Bob", Addresses = new List<Address> { new Address { City = "Kyiv" } } });

            // The count of 2 is Ann plus her one address.
            Assert.Equal(2, db.Delete(ann));

            Assert.Equal(new[] { "Kyiv" }, db.LoadAll<Address>().Select(a => a.City).ToArray());

            // Truncating the parent drops its children and the links to them: Bob's key 2 comes
            // back for a person without addresses.
            Assert.Equal(2, db.Truncate<Person>());
            // After the truncate, Cy takes key 1 and Dee key 2, the key Bob had.
            db.Save(new List<Person> { new Person { Name = "Cy", Addresses = new List<Address> { new Address { City = "Rome" } } }, new Person { Name = "Dee" } });
            db.CloseDatabase();
            db.OpenDatabase();
            Assert.Equal("Dee", db.Load<Person>(2).Name);
            // Dee's Addresses comes back as an empty list, not null, and not holding Bob's Kyiv
            // address.
            Assert.Empty(db.Load<Person>(2).Addresses);
            db.CloseDatabase();
        }

        [Fact]
        public void PartialSaveAndLoadTouchOnlyTheListedMembers()
        {
            var db = DbFixture.Open("Memory");
            var ann = db.Save(new Person { Name = "Ann", Age = 30 });

            // Member paths are written as Type.Member; Age 99 is passed but not listed, so the
            // stored 30 stays.
            db.SavePartial(new Person { PersonId = ann.PersonId, Name = "Anna", Age = 99 }, new List<string> { "Person.Name" });
            var stored = db.Load<Person>(ann.PersonId);
            Assert.Equal("Anna", stored.Name);
            Assert.Equal(30, stored.Age);

            var partial = db.LoadPartial<Person>(ann.PersonId, new List<string> { "Person.Age" });
            // Members that are not listed come back at their defaults, here a null Name.
            Assert.Null(partial.Name);
            Assert.Equal(30, partial.Age);

            var tag = db.Save(new Tag { Label = "old" });
            db.SavePartial(new Tag { TagId = tag.TagId, Label = "new" }, new List<string> { "Tag.Label" });
            Assert.Equal("new", db.Load<Tag>(tag.TagId).Label);
            db.CloseDatabase();
        }
    }
}
