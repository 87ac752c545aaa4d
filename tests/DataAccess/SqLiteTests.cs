/*
 * Runs the data access library's jobs against SQLite, each test on a fresh database file in its
 * own temp folder. The tests cover raw SQL and nested transactions, dictionary and object CRUD,
 * search and lookups, GUID keys, hooks and maintenance fields, and object graphs with lazy
 * loading. They also cover schema reading, DDL made from classes and enums, class generation,
 * LINQ, SQL logging, object map files and active records. Tables are either built by hand through
 * CreatePeople or created from the model classes. One test sets the static session helper.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using KellermanSoftware.NetDataAccessLayer;
using KellermanSoftware.NetDataAccessLayer.Attributes;
using KellermanSoftware.NetDataAccessLayer.Providers;
using TortaliaSoftware.NetDataAccessLayer;
using Tests.DataAccess.Model;
using Tests.DataAccess.GuidModel;
using Xunit;

namespace Tests.DataAccess
{
    /// <summary>
    /// The library's jobs on SQLite: a new database file for each test.
    /// </summary>
    public class SqLiteTests : IDisposable
    {
        /// <summary>
        /// A per-test folder that holds the database file and any generated files. Dispose deletes
        /// it.
        /// </summary>
        private readonly string _folder;
        private readonly DataHelper _db;

        public SqLiteTests()
        {
            _folder = Path.Combine(Path.GetTempPath(), "dal" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
            // Each test has its own database file, so no rows or tables carry over between tests.
            _db = new DataHelper(new SqLiteProvider()) { ConnectionString = "Data Source=" + Path.Combine(_folder, "test.db") };
        }

        public void Dispose()
        {
            // The helper is disposed before the folder is deleted.
            _db.Dispose();
            try
            {
                // If the folder cannot be deleted, the IOException is ignored and the folder stays
                // in the temp path.
                Directory.Delete(_folder, true);
            }
            catch (IOException)
            {
            }
        }

        private void CreatePeople()
        {
            // The AUTOINCREMENT ids start at 1, so Ann (30) gets 1, Bob (40) gets 2 and Cy (50)
            // gets 3. Later tests depend on these ids.
            _db.ExecuteNonQuery("CREATE TABLE People (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name VARCHAR(50) NOT NULL, Age INT)");
            _db.Insert("People", new Dictionary<string, object> { { "Name", "Ann" }, { "Age", 30 } });
            _db.Insert("People", new Dictionary<string, object> { { "Name", "Bob" }, { "Age", 40 } });
            _db.Insert("People", new Dictionary<string, object> { { "Name", "Cy" }, { "Age", 50 } });
        }

        // Job 1: parameterised SQL
        [Fact]
        public void ParameterisedSqlRunsAndReadsBack()
        {
            CreatePeople();
            // Only Ann's row matches, so one row is updated.
            Assert.Equal(1, _db.ExecuteNonQuery("UPDATE People SET Age = @Age WHERE Name = @Name", new object[] { "Age", 31, "Name", "Ann" }));
            // This dictionary key carries the @ prefix while the others leave it out, and both
            // forms work.
            Assert.Equal(31L, Convert.ToInt64(_db.ExecuteScalar("SELECT Age FROM People WHERE Name = @Name", new Dictionary<string, object> { { "@Name", "Ann" } })));
            // Age > 35 keeps Bob (40) and Cy (50), ordered by name.
            DataTable table = _db.GetDataTable("SELECT Name FROM People WHERE Age > @Age ORDER BY Name", new Dictionary<string, object> { { "Age", 35 } });
            Assert.Equal(new[] { "Bob", "Cy" }, table.Rows.Cast<DataRow>().Select(o => (string)o["Name"]));
            var filled = new DataTable();
            // FillDataTable fills a table the caller supplies instead of returning a new one.
            _db.FillDataTable(filled, "SELECT * FROM People");
            Assert.Equal(3, filled.Rows.Count);
            List<Dictionary<string, object>> records = _db.Load("SELECT Name, Age FROM People WHERE Name = @Name", new object[] { "Name", "Bob" });
            // The column is read back as "age" although it was selected as Age, so the record
            // dictionaries ignore the case of keys.
            Assert.Equal(40L, Convert.ToInt64(records.Single()["age"]));
            Assert.True(_db.RecordExists("SELECT 1 FROM People WHERE Name = @Name", new Dictionary<string, object> { { "Name", "Cy" } }));
            // There is no Dee, so RecordExists returns false.
            Assert.False(_db.RecordExists("SELECT 1 FROM People WHERE Name = @Name", new Dictionary<string, object> { { "Name", "Dee" } }));
        }

        [Fact]
        public void NameValueParametersMustComeInPairs()
        {
            CreatePeople();
            // A flat parameter array must hold name, value pairs. A lone name makes an odd count
            // and is rejected before anything runs.
            Assert.Throws<ArgumentException>(() => _db.ExecuteScalar("SELECT 1", new object[] { "Name" }));
        }

        // Job 1: transactions, nested
        [Fact]
        public void NestedTransactionsCommitOnlyAtTheOuterLevel()
        {
            CreatePeople();
            _db.BeginTransaction();
            _db.BeginTransaction();
            // Each BeginTransaction raises the nesting by one, so two begins give 2.
            Assert.Equal(2, _db.CurrentTransactionNesting);
            _db.ExecuteNonQuery("DELETE FROM People WHERE Name = 'Ann'");
            // The inner commit only lowers the nesting. The transaction stays open until the outer
            // commit writes the delete, which leaves two rows.
            _db.CommitTransaction();
            Assert.True(_db.IsInTransaction);
            _db.CommitTransaction();
            Assert.False(_db.IsInTransaction);
            Assert.Equal(2L, Convert.ToInt64(_db.ExecuteScalar("SELECT COUNT(*) FROM People")));
        }

        [Fact]
        public void InnerRollbackRollsBackTheWholeTransaction()
        {
            CreatePeople();
            _db.BeginTransaction();
            _db.ExecuteNonQuery("DELETE FROM People WHERE Name = 'Ann'");
            _db.BeginTransaction();
            _db.ExecuteNonQuery("DELETE FROM People WHERE Name = 'Bob'");
            // A rollback at the inner level discards the deletes made at both levels. The outer
            // commit then throws and ends the transaction, so all three rows remain.
            _db.RollbackTransaction();
            Assert.Throws<SqlException>(() => _db.CommitTransaction());
            Assert.False(_db.IsInTransaction);
            Assert.Equal(3L, Convert.ToInt64(_db.ExecuteScalar("SELECT COUNT(*) FROM People")));
            // With no transaction open, a commit throws InvalidOperationException instead of
            // SqlException.
            Assert.Throws<InvalidOperationException>(() => _db.CommitTransaction());
        }

        // Error path
        [Fact]
        public void SqlErrorsCarryTheSql()
        {
            const string sql = "SELECT * FROM NoSuchTable WHERE Id = @Id";
            // The SqlException carries the exact SQL text, and its message names the missing
            // table.
            var ex = Assert.Throws<SqlException>(() => _db.Load(sql, new Dictionary<string, object> { { "Id", 1 } }));
            Assert.Equal(sql, ex.Sql);
            Assert.Contains("NoSuchTable", ex.Message);
        }

        // Job 2: table CRUD with dictionaries
        [Fact]
        public void TableCrudInsertsUpdatesDeletesAndPages()
        {
            CreatePeople();
            object id = _db.Insert("People", new Dictionary<string, object> { { "Name", "Dee" }, { "Age", 60 } });
            // Three rows exist already, so Dee gets id 4.
            Assert.Equal(4L, Convert.ToInt64(id));
            Assert.Equal(1, _db.Update("People", "Id", id, new Dictionary<string, object> { { "Age", 61 } }));
            Assert.Equal(61L, Convert.ToInt64(_db.LoadOne("People", "Id", id)["Age"]));
            // LoadOne can also take a WHERE clause with parameters in place of a key column. Age
            // 40 finds Bob.
            Assert.Equal("Bob", _db.LoadOne("People", "WHERE Age = @Age", new Dictionary<string, object> { { "Age", 40 } })["Name"]);
            // Sorted by age descending, the first two rows are Dee (60) and Cy (50).
            Assert.Equal(new[] { "Dee", "Cy" }, _db.LoadTop("People", "ORDER BY Age DESC", 2).Select(o => o["Name"]));
            Assert.Single(_db.Load("People", "Name", "Cy"));
            // Ordered by Id, page 2 with 3 rows a page holds only the fourth row, Dee.
            List<Dictionary<string, object>> page = _db.LoadPage(new PagingParameters { TableName = "People", OrderByClause = "ORDER BY Id", PageNumber = 2, PageSize = 3 });
            Assert.Equal("Dee", page.Single()["Name"]);
            Assert.Equal(1, _db.Delete("People", "Id", id));
            // The dictionary holds column values that a row must match to be deleted.
            Assert.Equal(1, _db.Delete("People", new Dictionary<string, object> { { "Name", "Ann" } }));
            // Dee and Ann are gone, which leaves Bob and Cy.
            Assert.Equal(2L, _db.CountRecordsInTable("People"));
            // An empty condition dictionary ends in SqlException.
            Assert.Throws<SqlException>(() => _db.Delete("People", new Dictionary<string, object>()));
        }

        // Job 3: object CRUD
        [Fact]
        public void ObjectCrudSavesLoadsAndDeletes()
        {
            _db.CreateTableFromClass<Customer>();
            // Save on a new object inserts it and fills in the identity key, 1 for the first row.
            // A later Save on the same object updates the row.
            var ann = _db.Save(new Customer { Name = "Ann", City = "Oslo", Credit = 12.5m });
            Assert.Equal(1, ann.Id);
            _db.Insert(new Customer { Name = "Bob", City = "Rome" });
            _db.Insert(new Customer { Name = "Cy", City = "Oslo" });
            ann.City = "Bergen";
            _db.Save(ann);
            Assert.Equal("Bergen", _db.LoadByPrimaryKey<Customer>(1).City);
            Assert.Equal(12.5m, _db.LoadByPrimaryKey<Customer>(1).Credit);
            Assert.Equal(3, _db.LoadAll<Customer>().Count);
            // LoadAll takes an ORDER BY expression, so Name DESC gives Cy, Bob, Ann.
            Assert.Equal(new[] { "Cy", "Bob", "Ann" }, _db.LoadAll<Customer>("Name DESC").Select(o => o.Name));
            // Ann moved to Bergen, so Cy is the only customer left in Oslo.
            Assert.Equal("Cy", _db.LoadWhere<Customer>("City = @City", new Dictionary<string, object> { { "City", "Oslo" } }).Single().Name);
            Assert.Equal("Bob", _db.LoadOne<Customer>(new Dictionary<string, object> { { "Name", "Bob" } }).Name);
            Assert.Equal("Rome", _db.LoadByColumn<Customer>("Name", "Bob").Single().City);
            // LoadTop orders by Name and takes the first 2 rows, Ann and Bob.
            Assert.Equal(new[] { "Ann", "Bob" }, _db.LoadTop<Customer>("Name", 2).Select(o => o.Name));
            // Page 2 with 2 rows a page holds only the third customer, Cy.
            Assert.Equal(new[] { "Cy" }, _db.LoadPage<Customer>(2, 2).Select(o => o.Name));
            Assert.Equal(3L, _db.Count<Customer>());
            // The highest key among ids 1 to 3 is 3.
            Assert.Equal(3L, _db.GetMaxPrimaryKey<Customer>());
            Assert.Equal(1, _db.Delete(ann));
            // Loading a deleted key returns null, not an exception.
            Assert.Null(_db.LoadByPrimaryKey<Customer>(1));
            // DeleteByPrimaryKey removes Bob (id 2) and leaves only Cy.
            Assert.Equal(1, _db.DeleteByPrimaryKey<Customer>(2));
            Assert.Equal(1L, _db.Count<Customer>());
        }

        [Fact]
        public void SearchMatchesThePopulatedProperties()
        {
            _db.CreateTableFromClass<Customer>();
            _db.Insert(new Customer { Name = "Ann", City = "Oslo" });
            _db.Insert(new Customer { Name = "Anna", City = "Rome" });
            _db.Insert(new Customer { Name = "Bob", City = "Oslo" });
            // % acts as a LIKE wildcard, so Ann% matches both Ann and Anna.
            Assert.Equal(new[] { "Ann", "Anna" }, _db.Search(new Customer { Name = "Ann%" }, "Name", 10).Select(o => o.Name));
            // Several populated properties combine, so Ann% in Oslo leaves only Ann.
            Assert.Equal("Ann", _db.Search(new Customer { Name = "Ann%", City = "Oslo" }, 10).Single().Name);
            Assert.Equal(2L, _db.SearchCount(new Customer { City = "Oslo" }));
            // The arguments are the order column, the page and the page size. The Oslo rows sorted
            // by Name are Ann and Bob, so page 2 with one row a page is Bob.
            Assert.Equal(new[] { "Bob" }, _db.Search(new Customer { City = "Oslo" }, "Name", 2, 1).Select(o => o.Name));
        }

        [Fact]
        public void LookupMapsTheFirstTextColumnToTheKey()
        {
            _db.CreateTableFromClass<Customer>();
            _db.Insert(new Customer { Name = "Bob" });
            _db.Insert(new Customer { Name = "Ann" });
            // The lookup is keyed by the first text column, Name, and holds the primary key. Ann
            // comes out before Bob, although Bob was inserted first.
            Dictionary<string, object> lookup = _db.LoadLookup(typeof(Customer));
            Assert.Equal(new[] { "Ann", "Bob" }, lookup.Keys);
            // Ann was inserted second, so her id is 2.
            Assert.Equal(2L, Convert.ToInt64(lookup["Ann"]));
            // The generic form returns whole objects in the same order.
            Assert.Equal(new[] { "Ann", "Bob" }, _db.LoadLookup<Customer>().Select(o => o.Name));
        }

        [Fact]
        public void GuidKeysAreMadeOnInsert()
        {
            _db.CreateTableFromClass<Tag>();
            // Id is left as Guid.Empty. Insert makes a new GUID and returns it on the object.
            Tag tag = _db.Insert(new Tag { Label = "red" });
            Assert.NotEqual(Guid.Empty, tag.Id);
            Assert.Equal("red", _db.LoadByPrimaryKey<Tag>(tag.Id).Label);
        }

        /// <summary>
        /// Records each call as table:name. It casts the object to Customer, so it is only hooked
        /// to Customer operations here.
        /// </summary>
        private class CountingHook : IRecordHook
        {
            public readonly List<string> Calls = new List<string>();

            public void ProcessRecordHook(Table table, object objectValue)
            {
                Calls.Add(table.TableName + ":" + ((Customer)objectValue).Name);
            }
        }

        [Fact]
        public void RecordHooksAndMaintenanceFieldsAreApplied()
        {
            _db.CreateTableFromClass<Customer>();
            var hook = new CountingHook();
            // The same hook serves before insert and after read, so one insert and one load give
            // two calls.
            _db.BeforeInsert = hook;
            _db.AfterRead = hook;
            _db.FillInMaintenanceFields = true;
            // Each maintenance field ties a property to a value the helper fills in: the creation
            // time, and the UserName set below.
            _db.MaintenanceFields = new List<MaintenanceField> { new MaintenanceField("CreateDate", MaintenanceFieldType.CreateDate), new MaintenanceField("CreateUser", MaintenanceFieldType.CreateUser) };
            _db.UserName = "tester";
            var ann = _db.Insert(new Customer { Name = "Ann" });
            // CreateUser is filled on the returned object as well as in the stored row.
            Assert.Equal("tester", ann.CreateUser);
            Customer loaded = _db.LoadByPrimaryKey<Customer>(ann.Id);
            Assert.Equal("tester", loaded.CreateUser);
            // The stored creation date must fall within the last five minutes.
            Assert.True(loaded.CreateDate > DateTime.Now.AddMinutes(-5));
            Assert.Equal(new[] { "Customer:Ann", "Customer:Ann" }, hook.Calls);
        }

        // Job 4: object graphs
        [Fact]
        public void ObjectGraphsSaveLoadAndDeleteWithChildren()
        {
            _db.CreateTablesFromNamespace(typeof(Customer).Assembly, typeof(Customer).Namespace);
            // The same AddCustomer the server tests use, here running against SQLite.
            Customer ann = ServerTests.AddCustomer(_db, "Ann", "Oslo", "Tea", "Milk");
            ServerTests.AddCustomer(_db, "Bob", "Rome", "Wine");
            // Saving the children sets each CustomerId to the parent's new key.
            Assert.All(ann.Purchases, o => Assert.Equal(ann.Id, o.CustomerId));

            Customer loaded = _db.LoadWithChildren<Customer>(ann.Id);
            Assert.Equal(new[] { "Milk", "Tea" }, loaded.Purchases.Select(o => o.Product).OrderBy(o => o));
            // The loaded children refer back to the same parent instance.
            Assert.Same(loaded, loaded.Purchases[0].Customer);
            Assert.Equal(2, _db.LoadAllWithChildren<Customer>().Count);

            Purchase order = _db.LoadByColumn<Purchase>("Product", "Wine").Single();
            // A plain load leaves the navigation property null. GetLazyValue loads it on request,
            // from child to parent and from parent to children.
            Assert.Null(order.Customer);
            Assert.Equal("Bob", _db.GetLazyValue(order, o => o.Customer).Name);
            var bare = _db.LoadByPrimaryKey<Customer>(ann.Id);
            Assert.Equal(2, _db.GetLazyValue(bare, o => o.Purchases).Count);

            Assert.True(_db.ForeignKeyExists("Purchase", "CustomerId", "Customer", "Id"));
            // Ann and her two purchases make three deleted rows.
            Assert.Equal(3, _db.DeleteWithChildren<Customer>(ann.Id));
            Assert.Equal(1L, _db.Count<Purchase>());
        }

        [Fact]
        public void SetForeignKeysPointsChildrenAtTheParent()
        {
            var parent = new Customer { Id = 7 };
            var children = new List<Purchase> { new Purchase(), new Purchase() };
            // This works on the objects alone, since no table exists in this test. It copies the
            // parent key 7 into each child, sets the back reference and returns true.
            Assert.True(_db.SetForeignKeys(parent, children));
            Assert.All(children, o => Assert.Equal(7, o.CustomerId));
            Assert.All(children, o => Assert.Same(parent, o.Customer));
        }

        // Job 6: schema
        [Fact]
        public void SchemaIsReadFromTheDatabase()
        {
            _db.CreateTablesFromNamespace(typeof(Customer).Assembly, typeof(Customer).Namespace);
            Assert.True(_db.TableExists("Customer"));
            // TableExists also accepts a class and looks up its mapped table.
            Assert.True(_db.TableExists<Purchase>());
            Assert.False(_db.TableExists("Nothing"));
            List<Table> tables = _db.GetDatabaseTables();
            Table order = tables.Single(o => o.TableName == "Purchase");
            Assert.Equal("Id", order.PrimaryKey.ColumnName);
            Assert.Equal("Customer", order.Fields.Single(o => o.ColumnName == "CustomerId").ForeignKeyTable.TableName);
            Assert.True(_db.IndexExists("Customer", "IX_Customer_Name"));
            // Customer has one index, made from the ColumnIndex attribute on Name, with the single
            // column Name.
            Assert.Equal("Name", _db.GetIndexesForTable("Customer").Single().IndexColumns.Single().ColumnName);
            // A unique, descending index, so reading it back checks both flags.
            var index = new Index { IndexName = "IX_Purchase_Product", IsUnique = true };
            index.IndexColumns.Add(new IndexColumn { ColumnName = "Product", IsAscending = false });
            _db.CreateIndex("Purchase", index);
            Index read = _db.GetIndexesForTable("Purchase").Single(o => o.IndexName == "IX_Purchase_Product");
            Assert.True(read.IsUnique);
            Assert.False(read.IndexColumns.Single().IsAscending);
            // Purchase's foreign key on CustomerId is the only constraint in the database.
            Assert.Equal("CustomerId", _db.GetAllConstraints().Single().ColumnName);
            Assert.True((DateTime.Now - _db.GetDatabaseServerDate()).Duration() < TimeSpan.FromMinutes(5));
            // Without an argument, DatabaseExists checks the connection's own database. With one,
            // it checks the given database file path.
            Assert.True(_db.DatabaseExists());
            string other = Path.Combine(_folder, "other.db");
            Assert.False(_db.DatabaseExists(other));
            _db.CreateDatabase(other);
            Assert.True(_db.DatabaseExists(other));
            // After the switch to the new file, Customer is absent there.
            _db.ChangeDatabase(other);
            Assert.False(_db.TableExists("Customer"));
        }

        // Job 7: DDL from classes
        [Fact]
        public void TablesAreCreatedAndSynchronizedFromClasses()
        {
            string sql = _db.GenerateNamespaceSql(typeof(Customer).Assembly, typeof(Customer).Namespace);
            // Customer is created before Purchase, whose foreign key references it, and table
            // names are written in brackets.
            Assert.True(sql.IndexOf("CREATE TABLE [Customer]") < sql.IndexOf("CREATE TABLE [Purchase]"));
            Assert.Contains("FOREIGN KEY (CustomerId) REFERENCES [Customer] (Id)", sql);

            _db.ExecuteNonQuery("CREATE TABLE Customer (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name VARCHAR(50))");
            // The hand-made Customer table lacks most columns. The upgrade SQL adds them, City
            // among them, and SynchronizeTableStructure applies it.
            Assert.Contains("ALTER TABLE [Customer] ADD COLUMN [City]", _db.GenerateUpgradeTableSql(typeof(Customer)));
            _db.SynchronizeTableStructure<Customer>();
            Assert.Contains(_db.GetDatabaseTables().Single(o => o.TableName == "Customer").Fields, o => o.ColumnName == "City");

            _db.Setup(typeof(Customer).Assembly, typeof(Customer).Namespace);
            Assert.True(_db.TableExists("Purchase"));
            _db.Insert(new Customer { Name = "Ann" });
            // TruncateTable returns the number of rows it removed, 1 here.
            Assert.Equal(1L, _db.TruncateTable<Customer>());
            Assert.Equal(0L, _db.Count<Customer>());

            Table table = _db.GetObjectMap<Customer>();
            // The object map gives the Customer table, and AddColumn adds a nullable text column
            // of length 20 to the live table.
            _db.AddColumn(table, new Field { ColumnName = "Note", DatabaseType = DbType.String, Length = 20, AllowDbNull = true });
            Assert.Contains(_db.GetDatabaseTables().Single(o => o.TableName == "Customer").Fields, o => o.ColumnName == "Note");
            _db.DropTable<Purchase>();
            Assert.False(_db.TableExists("Purchase"));

            // SQL Server: a double is the 8-byte float, a single the 4-byte real, both ways
            var sqlServer = new SqlServerProvider();
            Assert.Equal("Float", sqlServer.GetDatabaseTypeForDbType(DbType.Double, false));
            Assert.Equal(DbType.Double, sqlServer.GetDbType("t", "c", "float"));
            Assert.Equal(typeof(double), sqlServer.GetFieldType("t", "c", "real", false));
        }

        [Fact]
        public void EnumTablesFollowTheEnum()
        {
            // The first false sync creates the table with the enum's rows. A true sync keeps the
            // edited name "Old", while a later false sync resets the names to the enum's, ordered
            // by value.
            _db.SyncTableFromEnum(typeof(Color), false);
            _db.ExecuteNonQuery("UPDATE Color SET Name = 'Old' WHERE Id = 2");
            _db.SyncTableFromEnum(typeof(Color), true);
            Assert.Equal("Old", _db.ExecuteScalar("SELECT Name FROM Color WHERE Id = 2"));
            _db.SyncTableFromEnum(typeof(Color), false);
            Assert.Equal(new[] { "Red", "Green", "Blue" }, _db.Load("SELECT Name FROM Color ORDER BY Id").Select(o => o["Name"]));
        }

        // Job 8: classes from a table
        [Fact]
        public void ClassesAreGeneratedFromATable()
        {
            CreatePeople();
            string csFile = Path.Combine(_folder, "Person.cs");
            // The class is named after the table, People, whatever the file is called, and text
            // columns appear as String.
            _db.CreateClassFromTable("My.Model", "People", csFile);
            string cs = File.ReadAllText(csFile);
            Assert.Contains("namespace My.Model", cs);
            Assert.Contains("public class People", cs);
            Assert.Contains("public String Name", cs);
            string vbFile = Path.Combine(_folder, "Person.vb");
            _db.CreateVbClassFromTable("My.Model", "People", vbFile);
            string vb = File.ReadAllText(vbFile);
            Assert.Contains("Public Class People", vb);
            Assert.Contains("Name", vb);
        }

        // Job 9: LINQ, logging, object map
        [Fact]
        public void LinqQueriesRunOverTheLoadedRows()
        {
            _db.CreateTableFromClass<Customer>();
            _db.Insert(new Customer { Name = "Ann", City = "Oslo" });
            _db.Insert(new Customer { Name = "Bob", City = "Rome" });
            // The query is built once and reads the table each time it runs, so Cy, inserted
            // later, is counted.
            IQueryable<Customer> query = _db.CreateQuery<Customer>();
            Assert.Equal(new[] { "Bob" }, query.Where(o => o.City == "Rome").Select(o => o.Name).ToList());
            _db.Insert(new Customer { Name = "Cy", City = "Rome" });
            Assert.Equal(2, query.Count(o => o.City == "Rome"));
        }

        [Fact]
        public void SqlIsLoggedUntilLoggingStops()
        {
            MemoryStream log = null;
            // Passed a null stream, EnableLogging creates one and hands it back through ref.
            Assert.True(_db.EnableLogging(ref log));
            _db.ExecuteScalar("SELECT @Value", new Dictionary<string, object> { { "Value", 42 } });
            string text = System.Text.Encoding.UTF8.GetString(log.ToArray());
            Assert.Contains("SELECT @Value", text);
            // Parameter values are logged as name = value.
            Assert.Contains("Value = 42", text);
            // ClearLog empties the stream. After DisableLogging, later SQL adds nothing to it.
            Assert.True(_db.ClearLog(ref log));
            Assert.Equal(0, log.Length);
            _db.DisableLogging();
            _db.ExecuteScalar("SELECT 1");
            Assert.Equal(0, log.Length);

            string file = Path.Combine(_folder, "sql.log");
            // File logging records SQL in the same way. It is disabled before the file is read.
            _db.EnableLogging(file);
            _db.ExecuteScalar("SELECT 2");
            _db.DisableLogging();
            Assert.Contains("SELECT 2", File.ReadAllText(file));
            Assert.True(_db.ClearLog(file));
            Assert.Equal(string.Empty, File.ReadAllText(file));
        }

        [Fact]
        public void ObjectMapIsSavedAndLoaded()
        {
            string file = Path.Combine(_folder, "map.xml");
            // Mapping Customer first gives SaveObjectMap something to write.
            _db.Mapper.GetObjectMap(typeof(Customer));
            _db.Mapper.SaveObjectMap(file);
            // After clearing, the mappings can come back only from the file.
            _db.Mapper.ClearMappings();
            Assert.False(_db.Mapper.ObjectMapExists(typeof(Customer)));
            _db.Mapper.LoadObjectMap(file);
            Table customer = _db.Mapper.GetObjectMap(typeof(Customer));
            // The file restores the key column, its identity type, and the link from Purchase's
            // Customer property to the same Table instance as Customer's map.
            Assert.Equal("Id", customer.PrimaryKey.ColumnName);
            Assert.Equal(PrimaryKeyType.Identity, customer.PrimaryKey.KeyType);
            Assert.Same(customer, _db.Mapper.GetObjectMap(typeof(Purchase)).Fields.Single(o => o.PropertyInfo != null && o.PropertyInfo.Name == "Customer").ForeignKeyTable);
            // Tables created after loading the map still take a save and a load.
            _db.CreateTablesFromNamespace(typeof(Customer).Assembly, typeof(Customer).Namespace);
            Assert.Equal("Ann", _db.LoadByPrimaryKey<Customer>(ServerTests.AddCustomer(_db, "Ann", "Oslo", "Tea").Id).Name);
        }

        /// <summary>
        /// A minimal active record with an Id key and one text column. Its Save, Load, Count and
        /// Delete calls go through DataHelper.Session.
        /// </summary>
        public class Note : BaseActiveRecord<Note>
        {
            public int Id { get; set; }

            public string Text { get; set; }
        }

        [Fact]
        public void ActiveRecordsAndWrappersUseTheSessionHelper()
        {
            // Session is static, so it stays set after this test ends.
            DataHelper.Session = _db;
            // The wrapper holds the session's connection open for the block and closes it at the
            // end.
            using (new OpenCloseWrapper())
            {
                Assert.True(_db.IsConnectionOpen);
                _db.CreateTableFromClass<Note>();
                new Note { Text = "first" }.Save();
                new Note { Text = "second" }.Save();
            }
            Assert.False(_db.IsConnectionOpen);
            // Id 1 is the first saved note.
            Note first = new Note().LoadOne(1);
            first.Text = "changed";
            first.Save();
            // Ordered by Id, the texts are "changed" and "second".
            Assert.Equal(new[] { "changed", "second" }, new Note().LoadAll("Id").Select(o => o.Text));
            Assert.Equal(1, new Note().CreateQuery().Count(o => o.Text == "second"));
            first.Delete();
            // Deleting the first note leaves one.
            Assert.Equal(1L, new Note().Count());
        }
    }
}
