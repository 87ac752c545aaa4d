/*
 * Runs one data-access round trip against SQLite, MySQL or PostgreSQL, chosen by the first
 * argument. It rebuilds the Author and Book tables from the classes, saves an author together with
 * its books and inserts a second author. It then loads, pages, counts and searches before dropping
 * both tables. All steps share one DataHelper opened with the chosen provider and connection
 * string, and because the tables are dropped before they are created, the example can be rerun on
 * the same database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KellermanSoftware.NetDataAccessLayer;
using KellermanSoftware.NetDataAccessLayer.Providers;

namespace Examples
{
    /// <summary>
    /// Data access library: dal [sqlite|mysql|postgresql] [connection string].
    /// Creates two tables from classes, saves an object graph, loads it back with its children,
    /// pages, searches and queries with LINQ, then drops the tables.
    /// </summary>
    internal static class DalExample
    {
        /// <summary>
        /// Books carries the children that SaveWithChildren writes and LoadWithChildren returns; Id
        /// is read after saving, so the save must leave the stored key on the object.
        /// </summary>
        public class Author
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public List<Book> Books { get; set; }
        }

        /// <summary>
        /// The example never sets AuthorId; the books are linked only by sitting in an author's
        /// Books list when that author is saved.
        /// </summary>
        public class Book
        {
            public int Id { get; set; }
            public int AuthorId { get; set; }
            public string Title { get; set; }
            public int Year { get; set; }
            public Author Author { get; set; }
        }

        public static void Run(string[] args)
        {
            // Any kind other than mysql or postgresql, including a missing argument, falls through
            // to SQLite.
            string kind = args.Length > 0 ? args[0].ToLower() : "sqlite";
            BaseDatabaseProvider provider;
            string connectionString;
            switch (kind)
            {
                case "mysql":
                    provider = new MySqlProvider();
                    connectionString = args.Length > 1 ? args[1] : "Server=127.0.0.1;Port=3306;Database=daltest;Uid=dal;Pwd=dal;SslMode=None;AllowPublicKeyRetrieval=true";
                    break;
                case "postgresql":
                    provider = new PostgreSqlProvider();
                    connectionString = args.Length > 1 ? args[1] : "Host=127.0.0.1;Port=5432;Database=daltest;Username=dal;Password=dal";
                    break;
                default:
                    provider = new SqLiteProvider();
                    // For SQLite the optional second argument is a file path, not a full
                    // connection string, and it is wrapped in "Data Source="; the other providers
                    // take the second argument as the whole connection string.
                    connectionString = "Data Source=" + (args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "dal-example.db"));
                    break;
            }

            using (var db = new DataHelper(provider) { ConnectionString = connectionString })
            {
                // Book is dropped before Author, the reverse of creation order, so the child table
                // goes before the parent.
                db.DropTableIfExists("Book");
                db.DropTableIfExists("Author");
                db.CreateTableFromClass<Author>();
                db.CreateTableFromClass<Book>();
                // Names are compared case-insensitively and filtered to the two example tables, so
                // other tables are not listed and a provider that reports names in another case
                // still matches.
                Console.WriteLine("Provider: " + db.ProviderName + ", tables: " + string.Join(", ", db.GetDatabaseTables().Select(o => o.TableName).Where(o => o.Equals("Author", StringComparison.OrdinalIgnoreCase) || o.Equals("Book", StringComparison.OrdinalIgnoreCase))));

                var author = new Author { Name = "Ada", Books = new List<Book> { new Book { Title = "Notes", Year = 1843 }, new Book { Title = "Letters", Year = 1840 } } };
                db.SaveWithChildren(author);
                db.Insert(new Author { Name = "Bea" });

                // author.Id is read only after SaveWithChildren and serves as the key to reload
                // the same graph.
                Author loaded = db.LoadWithChildren<Author>(author.Id);
                // Books are sorted by Year before printing, so the output reads Letters, Notes
                // whatever order the rows come back in.
                Console.WriteLine(loaded.Name + " wrote " + string.Join(", ", loaded.Books.OrderBy(o => o.Year).Select(o => o.Title)));
                Console.WriteLine("Page 2 of authors: " + string.Join(", ", db.LoadPage<Author>("Name", 2, 1).Select(o => o.Name)));
                // Of the saved books only Notes (1843) is later than 1841; Letters (1840) is not,
                // so the expected count is 1.
                Console.WriteLine("Books after 1841: " + db.CreateQuery<Book>().Count(o => o.Year > 1841));
                // The template author's Name, B%, is used as a search pattern; of the two authors,
                // Ada and Bea, only Bea begins with B.
                Console.WriteLine("Authors named B%: " + db.SearchCount(new Author { Name = "B%" }));

                db.DropTable("Book");
                db.DropTable("Author");
            }
        }

        /// <summary>
        /// Extension helper that checks TableExists first, so a missing table is skipped instead of
        /// being passed to DropTable.
        /// </summary>
        private static void DropTableIfExists(this DataHelper db, string tableName)
        {
            if (db.TableExists(tableName))
                db.DropTable(tableName);
        }
    }
}
