/*
 * Fills a fresh SQLite file with two linked tables, Customer and Orders (Orders.CustomerId
 * references Customer), then drives SearchLogic through text, integer, real, date and GUID
 * searches, the table, column and row filters, schema search, parent and child loading and schema
 * caching. Each test builds a SearchParms, calls SearchDatabases or a load method on a new
 * SearchLogic, and reads parms.Results, which holds one SearchResult per matching table with its
 * rows in TableResult. xUnit runs the constructor again for every test, so each test starts from
 * the same four rows in its own file. Tests that need another table create it before searching.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using KellermanSoftware.DatabaseSearcher.Logic;
using TortaliaSoftware.DatabaseSearcher.Entities;
using Xunit;

namespace Tests.DatabaseSearcher
{
    /// <summary>
    /// Data and schema search over a SQLite file the test fills.
    /// </summary>
    [Collection("DatabaseSearcher")]
    public class SqLiteSearchTests : SearcherTestBase
    {
        /// <summary>
        /// Static, so every test in the class shares one temporary folder; the random suffix keeps
        /// it apart from other runs. The folder is only created in the constructor.
        /// </summary>
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "dbsearch" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Each instance gets a randomly named database file, so a test sees only the rows it and
        /// the constructor insert. Directory.CreateDirectory returns the folder even when it
        /// already exists, which lets the path be built inside the base call.
        /// </summary>
        public SqLiteSearchTests()
            : base("SqLite", "Data Source=" + Path.Combine(Directory.CreateDirectory(Folder).FullName, Guid.NewGuid().ToString("N") + ".db"))
        {
            // Email and Note are the text columns that hold addresses, and the REFERENCES clause
            // is the link that LoadParents and LoadChildrenByParents follow.
            Db.ExecuteNonQuery("CREATE TABLE Customer (CustomerId INTEGER PRIMARY KEY, Name VARCHAR(50), Email VARCHAR(100), Balance REAL, Joined DATETIME)");
            Db.ExecuteNonQuery("CREATE TABLE Orders (OrderId INTEGER PRIMARY KEY, CustomerId INTEGER REFERENCES Customer(CustomerId), Note VARCHAR(100), Quantity INTEGER)");
            // Ann's email also appears in her order's note, Bob's key is 2, and order 10 has a
            // quantity of 2, so one value can match in several tables, or in key and non-key
            // columns.
            Db.ExecuteNonQuery("INSERT INTO Customer VALUES (1, 'Ann', 'ann@hotmail.com', 10.5, '2020-01-05 00:00:00')");
            Db.ExecuteNonQuery("INSERT INTO Customer VALUES (2, 'Bob', 'bob@example.com', 20.25, '2021-06-01 00:00:00')");
            Db.ExecuteNonQuery("INSERT INTO Orders VALUES (10, 1, 'sent to ann@hotmail.com', 2)");
            Db.ExecuteNonQuery("INSERT INTO Orders VALUES (11, 2, 'paid', 42)");
        }

        /// <summary>
        /// Taken from the connection string, so it names this test's own file;
        /// SchemaIsCachedUntilCleared joins it to the connection name to look up the cache entry.
        /// </summary>
        protected override string Database
        {
            get { return Db.Provider.GetDatabaseNameFromConnectionString(); }
        }

        // Job 3: a text with % is searched in every text column of every table
        [Fact]
        public void TextSearchFindsMatchesInEveryTable()
        {
            // Code holds at most 3 characters. Tag has no hotmail text, so the first search must
            // skip it; the second search depends on how that limit is applied.
            Db.ExecuteNonQuery("CREATE TABLE Tag (TagId INTEGER PRIMARY KEY, Code VARCHAR(3))");
            Db.ExecuteNonQuery("INSERT INTO Tag VALUES (1, 'ab1')");
            SearchParms parms = NewParms("%hotmail.com%");
            new SearchLogic().SearchDatabases(parms);

            // Ann's email matches in Customer and in the Orders note. Results come in no fixed
            // order, hence the sort.
            Assert.Equal(new[] { "Customer", "Orders" }, parms.Results.Select(o => o.TableName).OrderBy(o => o));
            SearchResult customer = parms.Results.Single(o => o.TableName == "Customer");
            // Only Ann's row contains the text, so the Customer result has one match and its first
            // row is Ann.
            Assert.Equal(1, customer.Matches);
            Assert.Equal("Ann", customer.TableResult.Rows[0]["Name"]);

            // the % signs don't count against a column's length
            parms = NewParms("%b1%");
            new SearchLogic().SearchDatabases(parms);
            // '%b1%' is four characters, one more than Code's limit of 3, yet Tag is still
            // searched; 'b1' alone fits.
            Assert.Equal("Tag", parms.Results.Single().TableName);
        }

        // Job 3: an integer with "primary keys only" matches the key columns alone
        [Fact]
        public void IntegerSearchWithPrimaryKeysOnlyMatchesKeysOnly()
        {
            // Without the switch, 2 matches Customer by key (Bob), and Orders through order 11's
            // CustomerId of 2 or order 10's Quantity of 2.
            SearchParms parms = NewParms("2");
            new SearchLogic().SearchDatabases(parms);
            Assert.Equal(new[] { "Customer", "Orders" }, parms.Results.Select(o => o.TableName).OrderBy(o => o));

            parms = NewParms("2");
            // Only key columns are compared now: Customer has key 2, while the Orders keys are 10
            // and 11, so Orders drops out.
            parms.PrimaryKeysOnly = true;
            new SearchLogic().SearchDatabases(parms);
            SearchResult customer = parms.Results.Single();
            Assert.Equal("Customer", customer.TableName);
            Assert.Equal("Bob", customer.TableResult.Rows[0]["Name"]);
        }

        // Job 3: a range of real numbers
        [Fact]
        public void RealRangeSearchFindsValuesInside()
        {
            // Balances are 10.5 and 20.25; only 20.25 lies between 20.0 and 21.0, so Bob is the
            // single hit.
            SearchParms parms = NewParms("20.0");
            parms.ToSearchTerm = "21.0";
            new SearchLogic().SearchDatabases(parms);
            Assert.Equal("Bob", parms.Results.Single().TableResult.Rows[0]["Name"]);
        }

        // Job 3: a date range
        [Fact]
        public void DateRangeSearchFindsDatesInside()
        {
            // Ann joined 2020-01-05 and Bob 2021-06-01, so only Ann falls inside 2020.
            SearchParms parms = NewParms("2020-01-01");
            parms.ToSearchTerm = "2020-12-31";
            new SearchLogic().SearchDatabases(parms);
            Assert.Equal("Ann", parms.Results.Single().TableResult.Rows[0]["Name"]);
        }

        // Job 3: a GUID (braces allowed) is matched in text columns outside SQL Server
        [Fact]
        public void GuidSearchMatchesTextColumns()
        {
            // Value is a text column, not a GUID type. The second row holds a different GUID that
            // must not match.
            Db.ExecuteNonQuery("CREATE TABLE Token (TokenId INTEGER PRIMARY KEY, Value VARCHAR(36))");
            Db.ExecuteNonQuery("INSERT INTO Token VALUES (1, '6f9619ff-8b86-d011-b42d-00c04fc964ff')");
            Db.ExecuteNonQuery("INSERT INTO Token VALUES (2, '00000000-0000-0000-0000-000000000001')");

            // The term has braces but the stored text does not, so the match depends on the braces
            // being accepted; only row 1 may come back.
            SearchParms parms = NewParms("{6f9619ff-8b86-d011-b42d-00c04fc964ff}");
            new SearchLogic().SearchDatabases(parms);
            SearchResult token = parms.Results.Single();
            Assert.Equal("Token", token.TableName);
            Assert.Equal(1L, Convert.ToInt64(token.TableResult.Rows[0]["TokenId"]));
        }

        // Job 3: table exclude, table include, column, max column length and big-table filters, top N
        [Fact]
        public void FiltersLimitTablesColumnsAndRows()
        {
            // Each block below starts from fresh parms, so only one filter is in force at a time.
            // Cust% excludes Customer, leaving the Orders note as the only hit.
            SearchParms parms = NewParms("%hotmail.com%");
            parms.TableExcludeFilter.Add("Cust%");
            new SearchLogic().SearchDatabases(parms);
            Assert.Equal("Orders", parms.Results.Single().TableName);

            parms = NewParms("%hotmail.com%");
            // Naming Customer as the only table to include drops Orders, even though its note
            // matches too.
            parms.TableIncludeFilter.Add("Customer");
            new SearchLogic().SearchDatabases(parms);
            Assert.Equal("Customer", parms.Results.Single().TableName);

            parms = NewParms("%hotmail.com%");
            // Only columns named Note are searched, and only Orders has one.
            parms.ColumnIncludeFilter.Add("Note");
            new SearchLogic().SearchDatabases(parms);
            Assert.Equal("Orders", parms.Results.Single().TableName);

            parms = NewParms("%hotmail.com%");
            // Email and Note are both declared with 100 characters, over the limit of 50, so
            // neither is searched and no address is found.
            parms.MaxColumnLength = 50;
            new SearchLogic().SearchDatabases(parms);
            Assert.Empty(parms.Results);

            parms = NewParms("%hotmail.com%");
            // Customer and Orders both have two rows, more than the limit of 1, so both are
            // skipped.
            parms.IgnoreMaxRows = 1;
            new SearchLogic().SearchDatabases(parms);
            Assert.Empty(parms.Results);

            parms = NewParms("%o%");
            // Both Customer rows contain an o in their emails, so a top of 1 must cut that result
            // to one row.
            parms.TopRows = 1;
            new SearchLogic().SearchDatabases(parms);
            Assert.All(parms.Results, o => Assert.Equal(1, o.TableResult.Rows.Count));

            // a top N of 0 means no limit
            parms = NewParms("%o%");
            parms.TopRows = 0;
            new SearchLogic().SearchDatabases(parms);
            // The same search with TopRows at 0 must still return both tables.
            Assert.Equal(new[] { "Customer", "Orders" }, parms.Results.Select(o => o.TableName).OrderBy(o => o));
        }

        // Job 4: schema search matches table and column names
        [Fact]
        public void SchemaSearchMatchesTableAndColumnNames()
        {
            // '%mail%' matches the Email column name, which only Customer has. Orders must not
            // appear even though its note contains hotmail, so row data is not what matches here.
            SearchParms parms = NewParms("%mail%");
            parms.SchemaSearch = true;
            new SearchLogic().SearchDatabases(parms);
            Assert.Equal("Customer", parms.Results.Single().TableName);
        }

        // Job 5: parent rows of the matched child rows
        [Fact]
        public void LoadParentsFindsTheParentRows()
        {
            // 'paid' appears only in order 11, whose CustomerId is 2, so its parent is Bob.
            SearchParms search = NewParms("paid");
            new SearchLogic().SearchDatabases(search);
            SearchResult orders = search.Results.Single();

            // LoadParents starts from the selected database, table, result and row indexes; index
            // 0 picks the single Orders row found above.
            SearchParms parms = NewParms(string.Empty);
            parms.SelectedDatabase = orders.DatabaseName;
            parms.SelectedTable = orders.Table;
            parms.SelectedSearchResult = orders;
            parms.SelectedRows = new List<int> { 0 };
            new SearchLogic().LoadParents(parms);

            SearchResult customer = parms.Results.Single();
            Assert.Equal("Customer", customer.TableName);
            Assert.Equal("Bob", customer.TableResult.Rows[0]["Name"]);
        }

        // Job 5: child rows of the matched parent rows
        [Fact]
        public void LoadChildrenFindsTheChildRows()
        {
            // 'Ann' matches only Customer row 1, whose one order is 10.
            SearchParms search = NewParms("Ann");
            new SearchLogic().SearchDatabases(search);
            SearchResult customer = search.Results.Single();

            SearchParms parms = NewParms(string.Empty);
            parms.SelectedDatabase = customer.DatabaseName;
            parms.SelectedTable = customer.Table;
            parms.SelectedSearchResult = customer;
            parms.SelectedRows = new List<int> { 0 };
            new SearchLogic().LoadChildrenByParents(parms);

            SearchResult orders = parms.Results.Single();
            Assert.Equal("Orders", orders.TableName);
            Assert.Equal(10L, Convert.ToInt64(orders.TableResult.Rows[0]["OrderId"]));
        }

        // Job 7: the schema read by a search is cached until the cache is cleared
        [Fact]
        public void SchemaIsCachedUntilCleared()
        {
            // The search reads the schema, and a separate CacheLogic then finds it under the
            // connection name joined to the database name.
            new SearchLogic().SearchDatabases(NewParms("Ann"));
            CacheLogic cache = new CacheLogic();
            Assert.NotNull(cache.LoadCache(Connection.ConnectionName + Database, Db.Provider));

            // After ClearCache, even a fresh CacheLogic finds nothing under the same key.
            cache.ClearCache();
            Assert.Null(new CacheLogic().LoadCache(Connection.ConnectionName + Database, Db.Provider));
        }
    }
}
