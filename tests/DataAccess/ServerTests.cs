/*
 * Runs the same data access checks against two database servers, one through the MySQL provider
 * and one through PostgreSQL. One abstract fixture holds the tests, and each subclass supplies a
 * provider and a connection string. The constructor and Dispose both drop the test tables, so each
 * test starts and ends without Purchase, Customer, Tag or People. Where SQL or behaviour differs
 * by server, the base class calls members that each subclass answers: procedure creation,
 * parameter spelling, the analyze command, the name to count and the database switch. AddCustomer
 * is static so the SQLite tests can use it too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KellermanSoftware.NetDataAccessLayer;
using KellermanSoftware.NetDataAccessLayer.Providers;
using TortaliaSoftware.NetDataAccessLayer;
using Tests.DataAccess.Model;
using Tests.DataAccess.GuidModel;
using Xunit;

namespace Tests.DataAccess
{
    /// <summary>
    /// The provider-specific jobs against the servers .ci/setup.d/dal.sh starts (database daltest, user dal).
    /// </summary>
    public abstract class ServerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new fixture for each test, so each test gets its own helper bound to the
        /// subclass's provider and server.
        /// </summary>
        protected readonly DataHelper Db;

        protected ServerTests(BaseDatabaseProvider provider, string connectionString)
        {
            Db = new DataHelper(provider) { ConnectionString = connectionString };
            // Dropping first clears tables left by an earlier run that never reached Dispose.
            // Otherwise the table creation in the tests would meet existing tables.
            DropTables();
        }

        public void Dispose()
        {
            DropTables();
            Db.Dispose();
        }

        private void DropTables()
        {
            // Purchase comes before Customer because its foreign key references Customer, and a
            // server that enforces the key refuses to drop the parent first.
            foreach (string table in new[] { "Purchase", "Customer", "Tag", "People" })
            {
                // Only tables that exist are dropped, so a test that never created one does not
                // fail here.
                if (Db.TableExists(table))
                    Db.DropTable(table);
            }
        }

        /// <summary>Procedures dal_add_customer(p_name), dal_count_customers(), dal_customers_in(p_city).</summary>
        protected abstract void CreateProcedures();

        /// <summary>
        /// Gives the spelling of a parameter inside a raw WHERE clause passed to LoadTop. The
        /// PostgreSQL subclass lower-cases it.
        /// </summary>
        protected abstract string ParameterName(string name);

        /// <summary>
        /// The second database that SchemaOfTheServer creates when it is missing and then uses for
        /// the switch.
        /// </summary>
        protected abstract string TestDatabase { get; }

        /// <summary>Saves a customer with one purchase per product, through SaveWithChildren.</summary>
        internal static Customer AddCustomer(DataHelper db, string name, string city, params string[] products)
        {
            // Each Quantity is the product name's length, for example 3 for Tea, so no purchase
            // keeps the default value.
            var customer = new Customer { Name = name, City = city, Purchases = new List<Purchase>() };
            foreach (string product in products)
                customer.Purchases.Add(new Purchase { Product = product, Quantity = product.Length });
            // SaveWithChildren returns the saved customer, and callers read its generated Id from
            // it.
            return db.SaveWithChildren(customer);
        }

        [Fact]
        public void ParameterisedSqlAndTransactions()
        {
            Db.CreateTableFromClass<Customer>();
            // Insert returns the object with its generated key. Consecutive inserts get
            // consecutive ids, so Bob's id is Ann's plus one.
            Customer ann = Db.Insert(new Customer { Name = "Ann", City = "Oslo", Credit = 3.25m });
            Customer bob = Db.Insert(new Customer { Name = "Bob", City = "Rome" });
            Assert.Equal(ann.Id + 1, bob.Id);
            // A flat object array is read as name, value pairs: City is Bergen and Id is ann.Id.
            Assert.Equal(1, Db.ExecuteNonQuery("UPDATE Customer SET City = @City WHERE Id = @Id", new object[] { "City", "Bergen", "Id", ann.Id }));
            Assert.Equal("Bergen", Db.ExecuteScalar("SELECT City FROM Customer WHERE Name = @Name", new object[] { "Name", "Ann" }));
            Assert.Equal(2, Db.GetDataTable("SELECT * FROM Customer").Rows.Count);
            // Convert.ToDecimal absorbs the server's numeric type for the column, but the value
            // 3.25 must survive exactly.
            Assert.Equal(3.25m, Convert.ToDecimal(Db.Load("SELECT Credit FROM Customer WHERE Id = @Id", new object[] { "Id", ann.Id }).Single()["Credit"]));
            Assert.True(Db.RecordExists("SELECT 1 FROM Customer WHERE City = @City", new Dictionary<string, object> { { "City", "Rome" } }));

            // The delete of Bob runs at the outer level and the insert of Cy at the inner level.
            // The inner rollback undoes both, the outer commit then throws SqlException, and Ann
            // and Bob remain, two rows.
            Db.BeginTransaction();
            Db.Delete(bob);
            Db.BeginTransaction();
            Db.Insert(new Customer { Name = "Cy" });
            Db.RollbackTransaction();
            Assert.Throws<SqlException>(() => Db.CommitTransaction());
            Assert.Equal(2L, Db.Count<Customer>());

            // The SqlException keeps the failing statement in its Sql property.
            var ex = Assert.Throws<SqlException>(() => Db.ExecuteNonQuery("UPDATE NoSuchTable SET X = 1"));
            Assert.Equal("UPDATE NoSuchTable SET X = 1", ex.Sql);
        }

        [Fact]
        public void TableCrudTopAndPaging()
        {
            Db.CreateTableFromClass<Customer>();
            // A dictionary insert returns the new key as an object, which Update, LoadOne and
            // Delete take back unchanged.
            object id = Db.Insert("Customer", new Dictionary<string, object> { { "Name", "Ann" }, { "City", "Oslo" } });
            Db.Insert("Customer", new Dictionary<string, object> { { "Name", "Bob" }, { "City", "Rome" } });
            Db.Insert("Customer", new Dictionary<string, object> { { "Name", "Cy" }, { "City", "Oslo" } });
            Assert.Equal(1, Db.Update("Customer", "Id", id, new Dictionary<string, object> { { "City", "Bergen" } }));
            Assert.Equal("Bergen", Db.LoadOne("Customer", "Id", id)["City"]);
            // The raw ORDER BY sorts names descending, so the top 2 rows are Cy and Bob.
            Assert.Equal(new[] { "Cy", "Bob" }, Db.LoadTop("Customer", "ORDER BY Name DESC", 2).Select(o => o["Name"]));
            // Ann moved to Bergen above, so Cy is the only customer left in Oslo.
            Assert.Equal(new[] { "Cy" }, Db.LoadTop<Customer>("City = " + ParameterName("City"), new Dictionary<string, object> { { "City", "Oslo" } }, "Name", 5).Select(o => o.Name));
            // Ordered by Name, the rows are Ann, Bob and Cy, so page 2 with 2 rows a page holds
            // only Cy.
            Assert.Equal(new[] { "Cy" }, Db.LoadPage<Customer>("Name", 2, 2).Select(o => o.Name));
            // Search matches the populated properties of the example object, and the % in "Ro%"
            // acts as a LIKE wildcard that matches Rome.
            Assert.Equal(new[] { "Bob" }, Db.Search(new Customer { City = "Ro%" }, "Name", 1, 10).Select(o => o.Name));
            // Deleting Ann leaves Bob and Cy, a count of 2.
            Assert.Equal(1, Db.Delete("Customer", "Id", id));
            Assert.Equal(2L, Db.Count<Customer>());

            // A GUID key left out of the values is made on insert
            Db.CreateTableFromClass<Tag>();
            // The returned key is the GUID made by the insert, and it finds the row again.
            object tagId = Db.Insert("Tag", new Dictionary<string, object> { { "Label", "red" } });
            Assert.Equal("red", Db.LoadOne("Tag", "Id", tagId)["Label"]);
        }

        [Fact]
        public void ObjectGraphsWithForeignKeys()
        {
            // Creating every table of the model namespace at once also creates the foreign key
            // from Purchase to Customer.
            Db.CreateTablesFromNamespace(typeof(Customer).Assembly, typeof(Customer).Namespace);
            Customer ann = AddCustomer(Db, "Ann", "Oslo", "Tea", "Milk");
            AddCustomer(Db, "Bob", "Rome", "Wine");
            Customer loaded = Db.LoadWithChildren<Customer>(ann.Id);
            // The order of the children is not asserted, so the products are sorted before the
            // comparison.
            Assert.Equal(new[] { "Milk", "Tea" }, loaded.Purchases.Select(o => o.Product).OrderBy(o => o));
            Assert.True(Db.ForeignKeyExists("Purchase", "CustomerId", "Customer", "Id"));
            var orphan = new Purchase { CustomerId = 999, Product = "Nothing" };
            // CustomerId 999 matches no customer, so the foreign key makes the insert fail.
            Assert.Throws<SqlException>(() => Db.Insert(orphan));
            // DeleteWithChildren returns the rows it deleted: Ann and her two purchases make 3,
            // and Bob's one purchase remains.
            Assert.Equal(3, Db.DeleteWithChildren<Customer>(ann.Id));
            Assert.Equal(1L, Db.Count<Purchase>());
        }

        [Fact]
        public void StoredProcedures()
        {
            Db.CreateTableFromClass<Customer>();
            // The subclass builds the three routines after the Customer table exists, because they
            // refer to it.
            CreateProcedures();
            Assert.True(Db.StoredProcedureExists("dal_add_customer"));
            Assert.False(Db.StoredProcedureExists("dal_no_such_procedure"));
            // Parameters may come as a dictionary or as a flat name, value array.
            Db.ExecuteNonQuerySproc("dal_add_customer", new Dictionary<string, object> { { "p_name", "Ann" }, { "p_city", "Oslo" } });
            Db.ExecuteNonQuerySproc("dal_add_customer", new object[] { "p_name", "Bob", "p_city", "Rome" });
            // Convert.ToInt64 absorbs whatever numeric type each server returns for COUNT(*).
            Assert.Equal(2L, Convert.ToInt64(Db.ExecuteScalarSproc("dal_count_customers")));
            // LoadFromSproc returns dictionary rows. The generic overload below maps the same rows
            // to Customer objects.
            Assert.Equal("Bob", Db.LoadFromSproc("dal_customers_in", new Dictionary<string, object> { { "p_city", "Rome" } }).Single()["Name"]);
            Assert.Equal("Ann", Db.LoadFromSproc<Customer>("dal_customers_in", new Dictionary<string, object> { { "p_city", "Oslo" } }).Single().Name);
        }

        [Fact]
        public void SchemaOfTheServer()
        {
            Db.CreateTablesFromNamespace(typeof(Customer).Assembly, typeof(Customer).Namespace);
            // The database named in the connection string is among those the server lists.
            Assert.Contains(Db.GetDatabases(), o => o == "daltest");
            Assert.True(Db.TableExists("Customer"));
            // Table and column names are compared without regard to case, because PostgreSQL
            // stores unquoted names in lower case.
            Table purchase = Db.GetDatabaseTables().Single(o => o.TableName.Equals("Purchase", StringComparison.OrdinalIgnoreCase));
            Assert.Equal("id", purchase.PrimaryKey.ColumnName.ToLower());
            Assert.Equal("customer", purchase.Fields.Single(o => o.ColumnName.Equals("CustomerId", StringComparison.OrdinalIgnoreCase)).ForeignKeyTable.TableName.ToLower());
            // This index comes from the ColumnIndex attribute on Customer.Name.
            Assert.True(Db.IndexExists("Customer", "IX_Customer_Name"));
            var index = new Index { IndexName = "IX_Purchase_Product" };
            index.IndexColumns.Add(new IndexColumn { ColumnName = "Product" });
            Db.CreateIndex("Purchase", index);
            Assert.Contains(Db.GetIndexesForTable("Purchase"), o => o.IndexName.Equals("IX_Purchase_Product", StringComparison.OrdinalIgnoreCase));
            // The server clock may differ from the local one by up to 1.1 days, so a server in
            // another time zone still passes.
            Assert.True((DateTime.Now - Db.GetDatabaseServerDate()).Duration() < TimeSpan.FromDays(1.1));
            Db.Insert(new Customer { Name = "Ann" });
            // The Replace swaps in the subclass's analyze command before the count of the single
            // row is checked.
            Db.ExecuteNonQuery("ANALYZE TABLE Customer".Replace("ANALYZE TABLE", AnalyzeCommand));
            Assert.Equal(1L, Db.CountRecordsInTable(CountTableName("Customer")));

            Assert.True(Db.DatabaseExists("daltest"));
            // The second database may survive from an earlier run, so it is created only when
            // missing. Creating it a second time must then fail.
            if (!Db.DatabaseExists(TestDatabase))
                Db.CreateDatabase(TestDatabase);
            Assert.True(Db.DatabaseExists(TestDatabase));
            Assert.ThrowsAny<Exception>(() => Db.CreateDatabase(TestDatabase));
            // The connection is closed here, and Count still works afterwards.
            Db.CloseConnection();
            Assert.Equal(1L, Db.Count<Customer>());
            // The switch is left to the subclass because the PostgreSQL provider refuses it.
            ChangeToTestDatabase();
        }

        protected virtual void ChangeToTestDatabase()
        {
            // Customer does not exist in the second database. Switching back to daltest matters
            // because Dispose drops the tables in whichever database is current.
            Db.ChangeDatabase(TestDatabase);
            Assert.False(Db.TableExists("Customer"));
            Db.ChangeDatabase("daltest");
        }

        protected abstract string AnalyzeCommand { get; }

        /// <summary>
        /// The name passed to CountRecordsInTable. By default it is returned unchanged.
        /// </summary>
        protected virtual string CountTableName(string tableName)
        {
            return tableName;
        }

        [Fact]
        public void TablesFromClassesAndBack()
        {
            string sql = Db.GenerateNamespaceSql(typeof(Customer).Assembly, typeof(Customer).Namespace);
            // The generated SQL creates Customer before Purchase, the table whose key it
            // references.
            Assert.True(sql.IndexOf("Customer", StringComparison.OrdinalIgnoreCase) < sql.IndexOf("Purchase", StringComparison.OrdinalIgnoreCase));
            // A cut-down Customer table is made by hand, so the synchronization has to add the
            // missing columns such as City.
            Db.ExecuteNonQuery("CREATE TABLE Customer (Id INT NOT NULL PRIMARY KEY, Name VARCHAR(50))");
            Db.SynchronizeTableStructure<Customer>();
            Assert.Contains(Db.GetDatabaseTables().Single(o => o.TableName.Equals("Customer", StringComparison.OrdinalIgnoreCase)).Fields, o => o.ColumnName.Equals("City", StringComparison.OrdinalIgnoreCase));
            // Setup creates the Purchase table, which is still missing.
            Db.Setup(typeof(Customer).Assembly, typeof(Customer).Namespace);
            Assert.True(Db.TableExists("Purchase"));
            Db.TruncateTable<Purchase>();
            Db.DropTable<Purchase>();
            Assert.False(Db.TableExists("Purchase"));

            // A string key with no Length set
            var people = new Table { TableName = "People" };
            // A string key of type AnsiString with no Length set. The create SQL for it must still
            // be accepted by each server.
            people.Fields.Add(new Field { ColumnName = "Code", Table = people, FieldType = typeof(string), DatabaseType = System.Data.DbType.AnsiString, IsPrimaryKey = true });
            foreach (string statement in Db.Provider.GetCreateTableSql(people))
                Db.ExecuteNonQuery(statement);
            Assert.True(Db.TableExists("People"));

            // A unique temp folder for the generated class file, removed in the finally block even
            // when an assertion fails.
            string folder = Path.Combine(Path.GetTempPath(), "dal" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // The class is generated from the hand-made and synchronized Customer table. Its
                // key column gives a [Key] attribute, and the INT Id gives an int.
                Db.CreateClassFromTable("My.Model", "Customer", Path.Combine(folder, "Customer.cs"));
                string cs = File.ReadAllText(Path.Combine(folder, "Customer.cs"));
                Assert.Contains("[Key]", cs);
                Assert.Contains("int", cs);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }

    public class MariaDbTests : ServerTests
    {
        public MariaDbTests()
            : base(new MySqlProvider(), "Server=127.0.0.1;Port=3306;Database=daltest;Uid=dal;Pwd=dal;SslMode=None;AllowPublicKeyRetrieval=true")
        {
        }

        protected override string TestDatabase
        {
            get { return "daltest2"; }
        }

        protected override string AnalyzeCommand
        {
            get { return "ANALYZE TABLE"; }
        }

        protected override string ParameterName(string name)
        {
            return "@" + name;
        }

        protected override void CreateProcedures()
        {
            // Dropping first lets the procedures be created again on a server that kept them from
            // an earlier run.
            foreach (string name in new[] { "dal_add_customer", "dal_count_customers", "dal_customers_in" })
                Db.ExecuteNonQuery("DROP PROCEDURE IF EXISTS " + name);
            // p_name and p_city match the keys that StoredProcedures passes in both its dictionary
            // and array calls.
            Db.ExecuteNonQuery("CREATE PROCEDURE dal_add_customer(IN p_name VARCHAR(50), IN p_city VARCHAR(50)) BEGIN INSERT INTO Customer (Name, City) VALUES (p_name, p_city); END");
            Db.ExecuteNonQuery("CREATE PROCEDURE dal_count_customers() BEGIN SELECT COUNT(*) FROM Customer; END");
            Db.ExecuteNonQuery("CREATE PROCEDURE dal_customers_in(IN p_city VARCHAR(50)) BEGIN SELECT * FROM Customer WHERE City = p_city; END");
        }
    }

    public class PostgreSqlTests : ServerTests
    {
        public PostgreSqlTests()
            : base(new PostgreSqlProvider(), "Host=127.0.0.1;Port=5432;Database=daltest;Username=dal;Password=dal")
        {
        }

        protected override string TestDatabase
        {
            get { return "daltest2"; }
        }

        protected override string AnalyzeCommand
        {
            // PostgreSQL's ANALYZE takes the table name without the TABLE keyword.
            get { return "ANALYZE"; }
        }

        protected override void ChangeToTestDatabase()
        {
            // The provider does not change databases on an open connection.
            Assert.Throws<NotSupportedException>(() => Db.ChangeDatabase(TestDatabase));
        }

        protected override string CountTableName(string tableName)
        {
            // The estimate is read from pg_class by the stored (lower case) name.
            return tableName.ToLower();
        }

        protected override string ParameterName(string name)
        {
            // The name is lower-cased, so City becomes @city.
            return "@" + name.ToLower();
        }

        [Fact]
        public void DecimalsKeepTheirDigits()
        {
            // A credit with three decimal places must come back exactly after the insert and must
            // work as an exact search value. Rounding 3.125 to two places would break both
            // asserts.
            Db.CreateTableFromClass<Customer>();
            Customer ann = Db.Insert(new Customer { Name = "Ann", Credit = 3.125m });
            Assert.Equal(3.125m, Db.LoadByPrimaryKey<Customer>(ann.Id).Credit);
            Assert.Equal(new[] { "Ann" }, Db.Search(new Customer { Credit = 3.125m }, "Name", 1, 10).Select(o => o.Name));
        }

        protected override void CreateProcedures()
        {
            // The routines are SQL functions with lower-case names, matching the stored customer
            // table. CREATE OR REPLACE lets a rerun recreate them. dal_customers_in returns named
            // columns id, name and city.
            Db.ExecuteNonQuery("CREATE OR REPLACE FUNCTION dal_add_customer(p_name VARCHAR, p_city VARCHAR) RETURNS void AS $$ INSERT INTO customer (name, city) VALUES (p_name, p_city) $$ LANGUAGE sql");
            Db.ExecuteNonQuery("CREATE OR REPLACE FUNCTION dal_count_customers() RETURNS bigint AS $$ SELECT COUNT(*) FROM customer $$ LANGUAGE sql");
            Db.ExecuteNonQuery("CREATE OR REPLACE FUNCTION dal_customers_in(p_city VARCHAR) RETURNS TABLE (id integer, name varchar, city varchar) AS $$ SELECT c.id, c.name, c.city FROM customer c WHERE c.city = p_city $$ LANGUAGE sql");
        }
    }
}
