/*
 * Exercises the database's attribute rules, indexes, text search, schema export, XML import and
 * triggers. Each test opens a database in a fresh folder through the shared helpers, acts on it
 * and closes it. The small record classes at the top each cover one attribute case: Person carries
 * the constraint and default attributes, Ticket a key on a non-Id member, NoKey no key at all, and
 * Visit a parent link. RecordingTrigger writes one entry per call into a list the test owns, so
 * the order of the entries shows when each trigger ran.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using KellermanSoftware.NinjaWinRTDatabase;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.NinjaWinRTDatabase.Indices;
using Xunit;
using static Tests.NinjaWinRT.NinjaDbProTests;

namespace Tests.NinjaWinRT
{
    /// <summary>
    /// Record for the constraint tests. Name must be present and at most 5 characters, and City
    /// must not be null but may be empty. A new record saved with Age unset gets 18, and Scratch is
    /// not stored.
    /// </summary>
    public class Person
    {
        [PrimaryKey]
        public long Id { get; set; }
        [Required, MaxLength(5)]
        public string Name { get; set; }
        [NotNull]
        public string City { get; set; }
        [DefaultValue(18)]
        public int Age { get; set; }
        [IgnoreColumn]
        public string Scratch { get; set; }
    }

    public class Ticket
    {
        // The attribute names the key; the conventional Id stays an ordinary column.
        [PrimaryKey]
        public long Number { get; set; }
        public long Id { get; set; }
    }

    /// <summary>
    /// No member is marked as the key and none is named Id, so saving one must fail.
    /// </summary>
    public class NoKey
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// The parent link must be set for a save to succeed, and saving a Visit also stores its Owner.
    /// </summary>
    public class Visit
    {
        [PrimaryKey]
        public long Id { get; set; }
        [ForeignKey(Relationship.Parent)]
        public Owner Owner { get; set; }
    }

    /// <summary>
    /// Records each call as "action:type:detail" in a list shared with the test. When Refuse is set
    /// and returns true for the instance, the trigger throws before recording, so a refused call
    /// leaves no entry and the exception reaches the caller of the save.
    /// </summary>
    public class RecordingTrigger : ITrigger
    {
        private readonly List<string> calls;
        public RecordingTrigger(TriggerAction action, Type type, List<string> calls) { TriggerAction = action; TriggerType = type; this.calls = calls; }
        public TriggerAction TriggerAction { get; private set; }
        public Type TriggerType { get; private set; }
        public Func<object, bool> Refuse { get; set; }

        public void ExecuteTrigger(Type type, object instance)
        {
            if (Refuse != null && Refuse(instance))
                throw new InvalidOperationException("refused");
            Goal goal = instance as Goal;
            // For a Goal the detail is its name. Any other value, such as the key handed to delete
            // triggers, is turned into text with Convert.ToString, so key 1 gives
            // "AfterDelete:Goal:1".
            calls.Add(TriggerAction + ":" + type.Name + ":" + (goal != null ? goal.Name : Convert.ToString(instance)));
        }
    }

    public class RulesAndXmlTests
    {
        // Job 1: exists / delete a database.
        [Fact]
        public async Task DatabaseExistsUntilDeletedAndIsDeletedOnlyWhenClosed()
        {
            string dir = NewFolder();
            var db = new NinjaDbPro(dir, "Goals");
            // A database that has only been constructed does not exist yet; the save after opening
            // is what makes it exist.
            Assert.False(await db.DoesDatabaseExistAsync());

            await db.OpenDatabaseAsync();
            await db.SaveAsync(new Goal { Name = "Bike" });
            Assert.True(await db.DoesDatabaseExistAsync());
            // Deleting is refused while the database is open. Only after closing does it remove
            // every file, leaving the folder empty.
            await Assert.ThrowsAsync<NinjaDbProException>(() => db.DeleteEntireDatabaseAsync());
            await db.CloseDatabaseAsync();

            await db.DeleteEntireDatabaseAsync();
            Assert.False(await db.DoesDatabaseExistAsync());
            Assert.Empty(Directory.GetFiles(dir));
        }

        // Job 1: load partial.
        [Fact]
        public async Task LoadPartialFillsOnlyTheMembersNamedTypeDotMember()
        {
            var db = await OpenWithThreeGoalsAsync();

            // Only names of the form Type.Member for the loaded type count. "Goal.Name" is copied,
            // but bare "Cost" and another type's "Pet.Cost" are ignored. Not even the key is
            // filled, so Id stays 0.
            Goal partial = await db.LoadPartialAsync<Goal>(2, new List<string> { "Goal.Name", "Cost", "Pet.Cost" });
            Assert.Equal("banana split", partial.Name);
            Assert.Equal(0m, partial.Cost);
            Assert.Equal(0, partial.Id);
            // A key with no record gives null rather than an empty object.
            Assert.Null(await db.LoadPartialAsync<Goal>(9, new List<string> { "Goal.Name" }));
            await db.CloseDatabaseAsync();
        }

        // Job 1: delete by object.
        [Fact]
        public async Task DeleteByObjectRemovesTheRecordOfItsKey()
        {
            var db = await OpenWithThreeGoalsAsync();
            Goal cherry = await db.LoadAsync<Goal>(3);

            // The delete reports how many records went: 1 for the stored cherry pie, then 0 when
            // the same object is deleted again.
            Assert.Equal(1, await db.DeleteAsync(cherry));
            Assert.Null(await db.LoadAsync<Goal>(3));
            Assert.Equal(new[] { "apple pie", "banana split" }, (await db.LoadAllAsync<Goal>()).Select(g => g.Name));
            Assert.Equal(0, await db.DeleteAsync(cherry));
            await db.CloseDatabaseAsync();
        }

        // Job 4: composite index.
        [Fact]
        public async Task CompositeIndexAnswersWholeAndExactQueries()
        {
            var db = await OpenWithThreeGoalsAsync();
            await db.AddCompositeIndexAsync<Goal>("CostName", new List<string> { "Cost", "Name" }, IndexStyle.NonUnique);
            Assert.True(await db.IndexExistsAsync<Goal>("CostName"));

            // With no values the query returns every indexed record. With values, the whole key
            // (Cost, then Name) must match.
            Assert.Equal(new long[] { 1, 2, 3 }, (await db.CreateCompositeIndexQueryAsync<Goal>("CostName")).Select(r => r.PrimaryKey).OrderBy(k => k));
            var hit = await db.CreateCompositeIndexQueryAsync<Goal>("CostName", new List<object> { 5m, "cherry pie" });
            Assert.Equal(3, Assert.Single(hit).PrimaryKey);
            // Cost 5 alone is not enough: no stored record pairs 5 with "apple pie" until one is
            // saved below.
            Assert.Empty(await db.CreateCompositeIndexQueryAsync<Goal>("CostName", new List<object> { 5m, "apple pie" }));

            // Records saved after the index was made are indexed too.
            Goal added = await db.SaveAsync(new Goal { Name = "apple pie", Cost = 5m });
            hit = await db.CreateCompositeIndexQueryAsync<Goal>("CostName", new List<object> { 5m, "apple pie" });
            Assert.Equal(added.Id, Assert.Single(hit).PrimaryKey);
            await db.CloseDatabaseAsync();
        }

        // Job 4: full-text phrase and regex search.
        [Fact]
        public async Task FullTextPhraseMatchesInsideWordsAndRegexAsGiven()
        {
            var db = await OpenWithThreeGoalsAsync();
            await db.AddFullTextIndexAsync<Goal>("Words", "Name");

            // With the third argument true, case is ignored, so "NANA SP" matches inside "banana
            // split". With false, the upper-case phrase finds nothing.
            Assert.Equal(2, Assert.Single(await db.SearchPhraseAsync<Goal>("Words", "NANA SP", true)).PrimaryKey);
            Assert.Empty(await db.SearchPhraseAsync<Goal>("Words", "NANA SP", false));
            // The phrase may start anywhere in the text: " pie", with its leading space, hits
            // "apple pie" and "cherry pie", keys 1 and 3.
            Assert.Equal(new long[] { 1, 3 }, (await db.SearchPhraseAsync<Goal>("Words", " pie", false)).Select(r => r.PrimaryKey).OrderBy(k => k));

            // The pattern runs against the indexed text as given. "apple pie" starts with a and
            // ends with e, and "banana split" starts with b and ends with t. "cherry pie" fails on
            // its first letter.
            var regex = await db.SearchByRegexAsync<Goal>("Words", new Regex("^[ab].*[et]$"));
            Assert.Equal(new long[] { 1, 2 }, regex.Select(r => r.PrimaryKey).OrderBy(k => k));
            await db.CloseDatabaseAsync();
        }

        [Fact]
        public async Task TextSearchesRefuseAnIndexThatIsNotFullText()
        {
            var db = await OpenWithThreeGoalsAsync();
            // An ordinary index on Cost exists under this name but is not full-text, so both
            // searches refuse it, just as they refuse a name with no index.
            await db.AddIndexAsync<Goal, decimal>("ByCost", "Cost", IndexStyle.NonUnique);

            await Assert.ThrowsAsync<NinjaDbProException>(() => db.SearchPhraseAsync<Goal>("ByCost", "pie", true));
            await Assert.ThrowsAsync<NinjaDbProException>(() => db.SearchByRegexAsync<Goal>("ByCost", new Regex("pie")));
            await Assert.ThrowsAsync<NinjaDbProException>(() => db.SearchPhraseAsync<Goal>("NoSuchIndex", "pie", true));
            await db.CloseDatabaseAsync();
        }

        // Job 6: export schema (and save it back).
        [Fact]
        public async Task ExportedSchemaListsEachStoredTypeAndIsKeptInItsFile()
        {
            string dir = NewFolder();
            var db = await OpenWithThreeGoalsAsync(dir);
            await db.SaveAsync(new Pet { Name = "Rex" });

            // The export has one entry per stored type, each with a non-empty definition.
            List<SchemaClass> schema = await db.GetExportSchemaAsync();
            Assert.Equal(new[] { typeof(Goal).FullName, typeof(Pet).FullName }, schema.Select(s => s.FullName).OrderBy(n => n));
            Assert.All(schema, s => Assert.False(string.IsNullOrEmpty(s.Definition)));
            // Dropping Pet from the list and saving it back rewrites the stored schema, so the
            // reopened database reports Goal alone.
            schema.RemoveAll(s => s.Name == "Pet");
            await db.SaveSchemaAsync(schema);
            await db.CloseDatabaseAsync();

            var again = await OpenAsync(dir);
            Assert.Equal(typeof(Goal).FullName, Assert.Single(await again.GetExportSchemaAsync()).FullName);
            await again.CloseDatabaseAsync();
        }

        [Fact]
        public async Task SchemaWithItsOwnPasswordIsWrittenEncrypted()
        {
            string dir = NewFolder();
            // SchemaEncryptionPassword is set before opening, and the reopened instance sets the
            // same password before it reads the type back.
            var db = new NinjaDbPro(dir, "Goals") { SchemaEncryptionPassword = "schema pw" };
            await db.OpenDatabaseAsync();
            await db.SaveAsync(new Goal { Name = "Bike" });
            await db.CloseDatabaseAsync();

            // The schema file is the one file in the folder that is neither the data file nor the
            // index file.
            string schemaFile = Directory.GetFiles(dir).Single(f => !f.EndsWith(".Database.dll") && !f.EndsWith(".Database.ninja"));
            // Goal's full name would appear in plain text, so its absence shows the content is
            // encrypted.
            Assert.DoesNotContain(typeof(Goal).FullName, File.ReadAllText(schemaFile));

            var again = new NinjaDbPro(dir, "Goals") { SchemaEncryptionPassword = "schema pw" };
            await again.OpenDatabaseAsync();
            Assert.Equal(typeof(Goal).FullName, Assert.Single(await again.GetExportSchemaAsync()).FullName);
            await again.CloseDatabaseAsync();
        }

        // Job 6: import a table as XML.
        [Fact]
        public async Task ImportedXmlKeepsTheKeysAndNewRecordsFollowThem()
        {
            var source = await OpenWithThreeGoalsAsync();
            string xml = await source.ExportTableToXmlAsync<Goal>();
            await source.CloseDatabaseAsync();

            var target = await OpenAsync(NewFolder(), "Copy");
            // The import keeps each record's key from the export instead of numbering anew. Keys 1
            // to 3 return to their records, and the next new Goal gets key 4.
            await target.ImportTableFromXmlAsync<Goal>(xml);

            Assert.Equal("banana split", (await target.LoadAsync<Goal>(2)).Name);
            Assert.Equal(5m, (await target.LoadAsync<Goal>(3)).Cost);
            Assert.Equal(4, (await target.SaveAsync(new Goal { Name = "date" })).Id);
            Assert.Equal(4, await target.RowCountAsync<Goal>());
            await target.CloseDatabaseAsync();
        }

        // Job 7: triggers.
        [Fact]
        public async Task TriggersRunAroundInsertUpdateAndDeleteOfTheirType()
        {
            var calls = new List<string>();
            var db = new NinjaDbPro(NewFolder(), "Goals");
            // Registers one Goal trigger per TriggerAction value, plus an AfterInsert trigger with
            // no type, all before the database opens.
            foreach (TriggerAction action in Enum.GetValues(typeof(TriggerAction)))
                db.Triggers.Add(new RecordingTrigger(action, typeof(Goal), calls));
            db.Triggers.Add(new RecordingTrigger(TriggerAction.AfterInsert, null, calls));
            await db.OpenDatabaseAsync();

            // Inserts with name "a", updates to "b", deletes by object, and then inserts a Pet
            // that only the untyped trigger sees. For the Pet, the expected entry is the text
            // Convert.ToString gives for it.
            Goal goal = await db.SaveAsync(new Goal { Name = "a" });
            goal.Name = "b";
            await db.SaveAsync(goal);
            await db.DeleteAsync(goal);
            await db.SaveAsync(new Pet { Name = "Rex" });

            // The delete triggers get the primary key; a trigger without a type runs for every type.
            Assert.Equal(new[] { "BeforeInsert:Goal:a", "AfterInsert:Goal:a", "AfterInsert:Goal:a", "BeforeUpdate:Goal:b",
                "AfterUpdate:Goal:b", "AfterDelete:Goal:1", "AfterInsert:Pet:Tests.NinjaWinRT.Pet" }, calls);
            await db.CloseDatabaseAsync();
        }

        [Fact]
        public async Task ATriggerThatThrowsBeforeInsertStopsTheSave()
        {
            var db = new NinjaDbPro(NewFolder(), "Goals");
            // Refuses any Goal with a negative cost before it is inserted.
            db.Triggers.Add(new RecordingTrigger(TriggerAction.BeforeInsert, typeof(Goal), new List<string>())
            {
                Refuse = o => ((Goal)o).Cost < 0
            });
            await db.OpenDatabaseAsync();

            // The trigger's exception comes out of SaveAsync and the record is not stored. A later
            // valid save still works, leaving only "Bike".
            await Assert.ThrowsAsync<InvalidOperationException>(() => db.SaveAsync(new Goal { Name = "debt", Cost = -1m }));
            await db.SaveAsync(new Goal { Name = "Bike", Cost = 1m });
            Assert.Equal(new[] { "Bike" }, (await db.LoadAllAsync<Goal>()).Select(g => g.Name));
            await db.CloseDatabaseAsync();
        }

        // Job 7: Required, NotNull, MaxLength.
        [Fact]
        public async Task ConstraintViolationsRefuseTheSaveAndStoreNothing()
        {
            var db = await OpenAsync(NewFolder(), "People");

            // Required refuses both a null and an empty Name, and NotNull refuses a null City.
            // Each failure stores nothing, as the row count of 0 confirms.
            await Assert.ThrowsAsync<NinjaDbProException>(() => db.SaveAsync(new Person { Name = null, City = "Oslo" }));
            await Assert.ThrowsAsync<NinjaDbProException>(() => db.SaveAsync(new Person { Name = "", City = "Oslo" }));
            await Assert.ThrowsAsync<NinjaDbProException>(() => db.SaveAsync(new Person { Name = "Ann", City = null }));
            var tooLong = await Assert.ThrowsAsync<NinjaDbProException>(() => db.SaveAsync(new Person { Name = "Annabel", City = "Oslo" }));
            // "Annabel" has 7 characters against MaxLength 5, and the message names the type, the
            // limit and the value.
            Assert.Contains("for type Person must be <= 5 chars and it is set to 'Annabel'", tooLong.Message);
            Assert.Equal(0, await db.RowCountAsync<Person>());

            // NotNull lets an empty text pass; MaxLength lets a text of exactly its length pass.
            Person saved = await db.SaveAsync(new Person { Name = "Annie", City = "" });
            Assert.Equal("Annie", (await db.LoadAsync<Person>(saved.Id)).Name);
            await db.CloseDatabaseAsync();
        }

        // Job 7: DefaultValue.
        [Fact]
        public async Task DefaultValuesFillNewRecordsOnly()
        {
            var db = await OpenAsync(NewFolder(), "People");
            // Age was left at 0, so the stored record gets the default 18. An explicit 30 is kept.
            Person saved = await db.SaveAsync(new Person { Name = "Ann", City = "Oslo" });
            Assert.Equal(18, (await db.LoadAsync<Person>(saved.Id)).Age);
            Person set = await db.SaveAsync(new Person { Name = "Bo", City = "Oslo", Age = 30 });
            Assert.Equal(30, (await db.LoadAsync<Person>(set.Id)).Age);

            // On an update the value given, 40, is kept rather than replaced by the default.
            saved.Age = 40;
            await db.SaveAsync(saved);
            Assert.Equal(40, (await db.LoadAsync<Person>(saved.Id)).Age);
            await db.CloseDatabaseAsync();
        }

        // Job 7: IgnoreColumn.
        [Fact]
        public async Task IgnoredColumnsAreNoFieldsOfTheTableAndAreNotCopiedByPartialLoads()
        {
            var db = await OpenAsync(NewFolder(), "People");
            Person saved = await db.SaveAsync(new Person { Name = "Ann", City = "Oslo", Scratch = "note" });

            // The table's field list is Age, City, Id and Name; Scratch is not a field.
            Table table = Assert.Single(await db.LoadSchemaAsync());
            Assert.Equal(new[] { "Age", "City", "Id", "Name" }, table.Fields.Select(f => f.Name).OrderBy(n => n));
            // Asking for Person.Scratch is allowed but copies nothing, so Scratch stays null while
            // City is filled.
            Person partial = await db.LoadPartialAsync<Person>(saved.Id, new List<string> { "Person.City", "Person.Scratch" });
            Assert.Equal("Oslo", partial.City);
            Assert.Null(partial.Scratch);
            await db.CloseDatabaseAsync();
        }

        // Job 7: PrimaryKey.
        [Fact]
        public async Task PrimaryKeyAttributeWinsOverTheIdNameAndAKeyIsNeeded()
        {
            var db = await OpenAsync(NewFolder(), "Tickets");
            // Both saves give Id 77, yet they get keys 1 and 2 in Number, since Id is an ordinary
            // column here and may repeat.
            Ticket first = await db.SaveAsync(new Ticket { Id = 77 });
            Ticket second = await db.SaveAsync(new Ticket { Id = 77 });
            Assert.Equal(new long[] { 1, 2 }, new[] { first.Number, second.Number });
            Assert.Equal(77, (await db.LoadAsync<Ticket>(2)).Id);

            // NoKey has no key member, so its save is refused.
            await Assert.ThrowsAsync<NinjaDbProException>(() => db.SaveAsync(new NoKey { Name = "x" }));
            await db.CloseDatabaseAsync();
        }

        // Job 7: ForeignKey to a parent.
        [Fact]
        public async Task AParentForeignKeyMustBeSet()
        {
            var db = await OpenAsync(NewFolder(), "Visits");
            // A Visit with no Owner is refused and nothing is stored.
            await Assert.ThrowsAsync<NinjaDbProException>(() => db.SaveAsync(new Visit()));
            Assert.Equal(0, await db.RowCountAsync<Visit>());

            // Saving the Visit also stores its Owner, and LoadAllWithChildrenAsync fills the Owner
            // back in.
            Visit visit = await db.SaveAsync(new Visit { Owner = new Owner { Name = "Ann" } });
            Assert.Equal(1, await db.RowCountAsync<Owner>());
            Assert.Equal("Ann", (await db.LoadAllWithChildrenAsync<Visit>()).Single(v => v.Id == visit.Id).Owner.Name);
            await db.CloseDatabaseAsync();
        }
    }
}
