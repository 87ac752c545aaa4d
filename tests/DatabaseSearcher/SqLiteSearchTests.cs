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
    public class SqLiteSearchTests : SearcherTestBase
    {
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "dbsearch" + Guid.NewGuid().ToString("N"));

        public SqLiteSearchTests()
            : base("SqLite", "Data Source=" + Path.Combine(Directory.CreateDirectory(Folder).FullName, Guid.NewGuid().ToString("N") + ".db"))
        {
            Db.ExecuteNonQuery("CREATE TABLE Customer (CustomerId INTEGER PRIMARY KEY, Name VARCHAR(50), Email VARCHAR(100), Balance REAL, Joined DATETIME)");
            Db.ExecuteNonQuery("CREATE TABLE Orders (OrderId INTEGER PRIMARY KEY, CustomerId INTEGER REFERENCES Customer(CustomerId), Note VARCHAR(100), Quantity INTEGER)");
            Db.ExecuteNonQuery("INSERT INTO Customer VALUES (1, 'Ann', 'ann@hotmail.com', 10.5, '2020-01-05 00:00:00')");
            Db.ExecuteNonQuery("INSERT INTO Customer VALUES (2, 'Bob', 'bob@example.com', 20.25, '2021-06-01 00:00:00')");
            Db.ExecuteNonQuery("INSERT INTO Orders VALUES (10, 1, 'sent to ann@hotmail.com', 2)");
            Db.ExecuteNonQuery("INSERT INTO Orders VALUES (11, 2, 'paid', 42)");
        }

        protected override string Database
        {
            get { return Db.Provider.GetDatabaseNameFromConnectionString(); }
        }

        // Job 3: a text with % is searched in every text column of every table
        [Fact]
        public void TextSearchFindsMatchesInEveryTable()
        {
            SearchParms parms = NewParms("%hotmail.com%");
            new SearchLogic().SearchDatabases(parms);

            Assert.Equal(new[] { "Customer", "Orders" }, parms.Results.Select(o => o.TableName).OrderBy(o => o));
            SearchResult customer = parms.Results.Single(o => o.TableName == "Customer");
            Assert.Equal(1, customer.Matches);
            Assert.Equal("Ann", customer.TableResult.Rows[0]["Name"]);
        }
    }
}
