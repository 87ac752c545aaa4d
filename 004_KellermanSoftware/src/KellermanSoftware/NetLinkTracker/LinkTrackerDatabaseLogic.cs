/*
 * Persists tracked links and their per-IP request details in two SQLite tables, opening a fresh
 * connection for every public call and closing it when the call returns. Setup creates the
 * directory, tables and indexes and must have run before the save and read methods, which do not
 * call it; DeleteExpiredLinks calls it itself. Writes run inside one transaction so a link row and
 * its detail rows change together. Every parameter passes through CreateCommand as a flat
 * name/value array, and nullable dates and numbers become ticks and SQL NULL on the way in and
 * come back on the way out.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using KellermanSoftware.NetLinkTracker.Entities;

namespace KellermanSoftware.NetLinkTracker
{
    /// <summary>
    /// Default storage of the tracked links: a SQLite database file, by default App_Data\LinkTracker.db
    /// under the application's base directory.  Dates are stored as ticks.
    /// </summary>
    public class LinkTrackerDatabaseLogic : ILinkTrackerDatabaseLogic
    {
        /// <summary>
        /// Column order here is the ordinal order ReadLinks relies on (LinkGuid is 0, LastRequest
        /// is 21). The INSERT in SaveTrackedLink builds its parameter list from this string, so
        /// adding or reordering a column means changing ReadLinks and LinkValues to match.
        /// </summary>
        private const string LinkColumns = "LinkGuid, IsUrl, AlternateLinkId, AlternateLinkText, ExpirationDate, MaxRequests, MaxRequestsPerDay, MaxRequestsPerWeek, MaxRequestsPerMonth, MaxRequestsPerYear, MaxIpAddresses, FilePathOrUrl, Description, MD5, RequestCount, RequestsToday, RequestsThisWeek, RequestsThisMonth, RequestsThisYear, IpAddressCount, FirstRequest, LastRequest";

        /// <summary>
        /// Use the database App_Data\LinkTracker.db under the application's base directory
        /// </summary>
        public LinkTrackerDatabaseLogic()
            : this(Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data"), "LinkTracker.db"))
        {
        }

        /// <summary>
        /// Use the database file at the path given
        /// </summary>
        public LinkTrackerDatabaseLogic(string databasePath)
        {
            // The path is neither checked nor created here; Setup creates its directory.
            DatabasePath = databasePath;
        }

        /// <summary>
        /// Path of the SQLite database file
        /// </summary>
        public string DatabasePath { get; private set; }

        /// <summary>
        /// Can run on every start: each statement uses IF NOT EXISTS, so existing tables, indexes
        /// and rows are left as they are.
        /// </summary>
        public void Setup()
        {
            // GetFullPath comes first so that a relative DatabasePath still yields a directory.
            // The directory must already exist because opening the connection creates only the
            // file, not its folders.
            var directory = Path.GetDirectoryName(Path.GetFullPath(DatabasePath));
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            using (var connection = Open())
            {
                Execute(connection, null, "CREATE TABLE IF NOT EXISTS TrackedLink (LinkGuid TEXT PRIMARY KEY, IsUrl INTEGER NOT NULL, AlternateLinkId INTEGER, AlternateLinkText TEXT, ExpirationDate INTEGER, MaxRequests INTEGER, MaxRequestsPerDay INTEGER, MaxRequestsPerWeek INTEGER, MaxRequestsPerMonth INTEGER, MaxRequestsPerYear INTEGER, MaxIpAddresses INTEGER, FilePathOrUrl TEXT NOT NULL, Description TEXT, MD5 TEXT, RequestCount INTEGER NOT NULL, RequestsToday INTEGER NOT NULL, RequestsThisWeek INTEGER NOT NULL, RequestsThisMonth INTEGER NOT NULL, RequestsThisYear INTEGER NOT NULL, IpAddressCount INTEGER NOT NULL, FirstRequest INTEGER, LastRequest INTEGER)");
                Execute(connection, null, "CREATE INDEX IF NOT EXISTS IX_TrackedLink_AlternateLinkId ON TrackedLink (AlternateLinkId)");
                // Detail rows are tied to a link only by the LinkGuid text and there is no foreign
                // key, so DeleteLink and DeleteExpiredLinks remove the details themselves before
                // removing the link.
                Execute(connection, null, "CREATE TABLE IF NOT EXISTS TrackedLinkDetail (TrackedLinkDetailId INTEGER PRIMARY KEY AUTOINCREMENT, LinkGuid TEXT NOT NULL, IpAddress TEXT, RequestCount INTEGER NOT NULL, FirstRequest INTEGER, LastRequest INTEGER)");
                // This composite index serves ReadDetails, which filters on both LinkGuid and
                // IpAddress.
                Execute(connection, null, "CREATE INDEX IF NOT EXISTS IX_TrackedLinkDetail_LinkGuid ON TrackedLinkDetail (LinkGuid, IpAddress)");
            }
        }

        /// <summary>
        /// Upserts the link and every detail currently in link.TrackedLinkDetails in one
        /// transaction. If any statement throws, the transaction is disposed without Commit and
        /// nothing is kept. Returns the same instance, with any new detail ids filled in.
        /// </summary>
        public TrackedLink SaveTrackedLink(TrackedLink link)
        {
            using (var connection = Open())
            using (var transaction = connection.BeginTransaction())
            {
                var values = LinkValues(link);
                // The UPDATE runs first and an INSERT follows only when no row carries this
                // LinkGuid. Either way the row stays keyed by the caller's guid, whether the link
                // is new or not.
                var updated = Execute(connection, transaction, "UPDATE TrackedLink SET IsUrl = @IsUrl, AlternateLinkId = @AlternateLinkId, AlternateLinkText = @AlternateLinkText, ExpirationDate = @ExpirationDate, MaxRequests = @MaxRequests, MaxRequestsPerDay = @MaxRequestsPerDay, MaxRequestsPerWeek = @MaxRequestsPerWeek, MaxRequestsPerMonth = @MaxRequestsPerMonth, MaxRequestsPerYear = @MaxRequestsPerYear, MaxIpAddresses = @MaxIpAddresses, FilePathOrUrl = @FilePathOrUrl, Description = @Description, MD5 = @MD5, RequestCount = @RequestCount, RequestsToday = @RequestsToday, RequestsThisWeek = @RequestsThisWeek, RequestsThisMonth = @RequestsThisMonth, RequestsThisYear = @RequestsThisYear, IpAddressCount = @IpAddressCount, FirstRequest = @FirstRequest, LastRequest = @LastRequest WHERE LinkGuid = @LinkGuid", values);
                if (updated == 0)
                {
                    // The VALUES list comes from LinkColumns: "LinkGuid, IsUrl, ..." becomes
                    // "@LinkGuid, @IsUrl, ..." by prefixing the first name and every name after a
                    // comma-space. These are the parameter names LinkValues supplies.
                    Execute(connection, transaction, "INSERT INTO TrackedLink (" + LinkColumns + ") VALUES (" + LinkColumns.Replace("LinkGuid", "@LinkGuid").Replace(", ", ", @") + ")", values);
                }

                foreach (var detail in link.TrackedLinkDetails)
                {
                    // @TrackedLinkDetailId is passed even to the INSERT, which leaves it unused.
                    // LinkGuid is taken from the parent link, not from the detail.
                    var detailValues = new object[]
                    {
                        "@TrackedLinkDetailId", detail.TrackedLinkDetailId,
                        "@LinkGuid", link.LinkGuid,
                        "@IpAddress", detail.IpAddress,
                        "@RequestCount", detail.RequestCount,
                        "@FirstRequest", ToTicks(detail.FirstRequest),
                        "@LastRequest", ToTicks(detail.LastRequest)
                    };

                    // An id of 0 marks a detail that has not been stored yet; any other value is
                    // treated as an existing row to overwrite. A detail with a nonzero id whose
                    // row no longer exists updates nothing and is not inserted again.
                    if (detail.TrackedLinkDetailId == 0)
                    {
                        Execute(connection, transaction, "INSERT INTO TrackedLinkDetail (LinkGuid, IpAddress, RequestCount, FirstRequest, LastRequest) VALUES (@LinkGuid, @IpAddress, @RequestCount, @FirstRequest, @LastRequest)", detailValues);
                        // LastInsertRowId is read on the same connection right after the INSERT,
                        // so it is this row's AUTOINCREMENT key. Writing it back makes a later
                        // save of the same object take the UPDATE path.
                        detail.TrackedLinkDetailId = connection.LastInsertRowId;
                    }
                    else
                    {
                        Execute(connection, transaction, "UPDATE TrackedLinkDetail SET LinkGuid = @LinkGuid, IpAddress = @IpAddress, RequestCount = @RequestCount, FirstRequest = @FirstRequest, LastRequest = @LastRequest WHERE TrackedLinkDetailId = @TrackedLinkDetailId", detailValues);
                    }
                }

                transaction.Commit();
            }

            return link;
        }

        /// <summary>
        /// Removes links whose ExpirationDate is at or before the current local time in ticks,
        /// together with their details, and returns how many link rows were deleted. Links with a
        /// null ExpirationDate never expire.
        /// </summary>
        public int DeleteExpiredLinks()
        {
            // Setup runs here so the statements below find the tables even on a fresh database.
            Setup();

            using (var connection = Open())
            using (var transaction = connection.BeginTransaction())
            {
                var now = new object[] { "@Now", DateTime.Now.Ticks };
                // Details are deleted first, while the subquery can still find the expiring links.
                // If the links went first, their details would be left behind with nothing to
                // select them by.
                Execute(connection, transaction, "DELETE FROM TrackedLinkDetail WHERE LinkGuid IN (SELECT LinkGuid FROM TrackedLink WHERE ExpirationDate IS NOT NULL AND ExpirationDate <= @Now)", now);
                var deleted = Execute(connection, transaction, "DELETE FROM TrackedLink WHERE ExpirationDate IS NOT NULL AND ExpirationDate <= @Now", now);
                transaction.Commit();
                return deleted;
            }
        }

        /// <summary>
        /// Returns every link carrying this AlternateLinkId, or an empty list when there is none.
        /// Each link has only the detail rows for ipAddress loaded.
        /// </summary>
        public List<TrackedLink> GetTrackedLinksByAlternateLinkId(long alternateLinkId, string ipAddress)
        {
            using (var connection = Open())
            {
                // ReadLinks finishes and disposes its reader before the detail queries below, so
                // each link's details are then read one after another on the same connection.
                var links = ReadLinks(connection, "SELECT " + LinkColumns + " FROM TrackedLink WHERE AlternateLinkId = @AlternateLinkId", "@AlternateLinkId", alternateLinkId);
                foreach (var link in links)
                {
                    ReadDetails(connection, link, ipAddress);
                }

                return links;
            }
        }

        /// <summary>
        /// Returns null when no row has this guid. LinkGuid is the primary key, so at most one row
        /// comes back.
        /// </summary>
        public TrackedLink GetTrackedLinkByGuid(string linkGuid, string ipAddress)
        {
            using (var connection = Open())
            {
                var links = ReadLinks(connection, "SELECT " + LinkColumns + " FROM TrackedLink WHERE LinkGuid = @LinkGuid", "@LinkGuid", linkGuid);
                if (links.Count == 0)
                {
                    return null;
                }

                ReadDetails(connection, links[0], ipAddress);
                return links[0];
            }
        }

        /// <summary>
        /// Deletes by link.LinkGuid only; the in-memory object and its TrackedLinkDetails list are
        /// left unchanged.
        /// </summary>
        public void DeleteLink(TrackedLink link)
        {
            using (var connection = Open())
            using (var transaction = connection.BeginTransaction())
            {
                var key = new object[] { "@LinkGuid", link.LinkGuid };
                Execute(connection, transaction, "DELETE FROM TrackedLinkDetail WHERE LinkGuid = @LinkGuid", key);
                Execute(connection, transaction, "DELETE FROM TrackedLink WHERE LinkGuid = @LinkGuid", key);
                transaction.Commit();
            }
        }

        #region Local Methods

        /// <summary>
        /// The caller owns the returned open connection and disposes of it through a using block.
        /// </summary>
        private SQLiteConnection Open()
        {
            var connection = new SQLiteConnection("Data Source=" + DatabasePath);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Run a statement; values are pairs of parameter name and value
        /// </summary>
        private static int Execute(SQLiteConnection connection, SQLiteTransaction transaction, string sql, params object[] values)
        {
            using (var command = CreateCommand(connection, sql, values))
            {
                // Statements run inside the transaction when one is given; Setup passes null, so
                // each of its statements runs on its own. The affected-row count returned here is
                // what SaveTrackedLink tests and DeleteExpiredLinks reports.
                command.Transaction = transaction;
                return command.ExecuteNonQuery();
            }
        }

        private static SQLiteCommand CreateCommand(SQLiteConnection connection, string sql, object[] values)
        {
            var command = new SQLiteCommand(sql, connection);
            // Reads values two at a time as a name and a value. A trailing name with no value is
            // skipped because i + 1 must be in range: for example, {"@A", 1, "@B"} adds only @A.
            for (var i = 0; i + 1 < values.Length; i += 2)
            {
                // A null value becomes DBNull.Value, which stores SQL NULL. Every name element
                // must be a string, or the cast throws.
                command.Parameters.AddWithValue((string)values[i], values[i + 1] ?? DBNull.Value);
            }

            return command;
        }

        /// <summary>
        /// Builds the name/value pairs used by both the UPDATE and the INSERT of a link. The bool
        /// becomes 1 or 0 and the dates become ticks or null, the same forms that ReadLinks turns
        /// back.
        /// </summary>
        private static object[] LinkValues(TrackedLink link)
        {
            return new object[]
            {
                "@LinkGuid", link.LinkGuid,
                "@IsUrl", link.IsUrl ? 1 : 0,
                "@AlternateLinkId", link.AlternateLinkId,
                "@AlternateLinkText", link.AlternateLinkText,
                "@ExpirationDate", ToTicks(link.ExpirationDate),
                "@MaxRequests", link.MaxRequests,
                "@MaxRequestsPerDay", link.MaxRequestsPerDay,
                "@MaxRequestsPerWeek", link.MaxRequestsPerWeek,
                "@MaxRequestsPerMonth", link.MaxRequestsPerMonth,
                "@MaxRequestsPerYear", link.MaxRequestsPerYear,
                "@MaxIpAddresses", link.MaxIpAddresses,
                "@FilePathOrUrl", link.FilePathOrUrl,
                "@Description", link.Description,
                "@MD5", link.MD5,
                "@RequestCount", link.RequestCount,
                "@RequestsToday", link.RequestsToday,
                "@RequestsThisWeek", link.RequestsThisWeek,
                "@RequestsThisMonth", link.RequestsThisMonth,
                "@RequestsThisYear", link.RequestsThisYear,
                "@IpAddressCount", link.IpAddressCount,
                "@FirstRequest", ToTicks(link.FirstRequest),
                "@LastRequest", ToTicks(link.LastRequest)
            };
        }

        /// <summary>
        /// Maps each row by ordinal, so the SQL passed in must select LinkColumns in that order.
        /// Returns an empty list when no row matches, and does not fill detail lists.
        /// </summary>
        private static List<TrackedLink> ReadLinks(SQLiteConnection connection, string sql, params object[] values)
        {
            var links = new List<TrackedLink>();
            using (var command = CreateCommand(connection, sql, values))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var link = new TrackedLink();
                    link.LinkGuid = reader.GetString(0);
                    link.IsUrl = reader.GetInt64(1) != 0;
                    link.AlternateLinkId = reader.IsDBNull(2) ? (long?)null : reader.GetInt64(2);
                    link.AlternateLinkText = reader.IsDBNull(3) ? null : reader.GetString(3);
                    link.ExpirationDate = ToDate(reader, 4);
                    link.MaxRequests = ToInt(reader, 5);
                    link.MaxRequestsPerDay = ToInt(reader, 6);
                    link.MaxRequestsPerWeek = ToInt(reader, 7);
                    link.MaxRequestsPerMonth = ToInt(reader, 8);
                    link.MaxRequestsPerYear = ToInt(reader, 9);
                    link.MaxIpAddresses = ToInt(reader, 10);
                    link.FilePathOrUrl = reader.GetString(11);
                    link.Description = reader.IsDBNull(12) ? null : reader.GetString(12);
                    link.MD5 = reader.IsDBNull(13) ? null : reader.GetString(13);
                    // These columns are NOT NULL in the table, so .Value never meets a null for
                    // rows written by this class.
                    link.RequestCount = ToInt(reader, 14).Value;
                    link.RequestsToday = ToInt(reader, 15).Value;
                    link.RequestsThisWeek = ToInt(reader, 16).Value;
                    link.RequestsThisMonth = ToInt(reader, 17).Value;
                    link.RequestsThisYear = ToInt(reader, 18).Value;
                    link.IpAddressCount = ToInt(reader, 19).Value;
                    link.FirstRequest = ToDate(reader, 20);
                    link.LastRequest = ToDate(reader, 21);
                    links.Add(link);
                }
            }

            return links;
        }

        /// <summary>
        /// Adds to link.TrackedLinkDetails the rows for this link and exactly this ipAddress. A
        /// null ipAddress loads no rows, because SQL never treats IpAddress = NULL as true.
        /// </summary>
        private static void ReadDetails(SQLiteConnection connection, TrackedLink link, string ipAddress)
        {
            using (var command = CreateCommand(connection, "SELECT TrackedLinkDetailId, IpAddress, RequestCount, FirstRequest, LastRequest FROM TrackedLinkDetail WHERE LinkGuid = @LinkGuid AND IpAddress = @IpAddress", new object[] { "@LinkGuid", link.LinkGuid, "@IpAddress", ipAddress }))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Each detail is constructed with its parent link.
                    var detail = new TrackedLinkDetail(link);
                    detail.TrackedLinkDetailId = reader.GetInt64(0);
                    detail.IpAddress = reader.IsDBNull(1) ? null : reader.GetString(1);
                    detail.RequestCount = ToInt(reader, 2).Value;
                    detail.FirstRequest = ToDate(reader, 3);
                    detail.LastRequest = ToDate(reader, 4);
                    link.TrackedLinkDetails.Add(detail);
                }
            }
        }

        /// <summary>
        /// Dates become DateTime.Ticks, so ordering and the &lt;= comparison in DeleteExpiredLinks
        /// work on plain integers. Null stays null, and CreateCommand turns it into SQL NULL.
        /// </summary>
        private static object ToTicks(DateTime? date)
        {
            return date.HasValue ? (object)date.Value.Ticks : null;
        }

        /// <summary>
        /// Rebuilds the DateTime from the stored ticks; the result has DateTimeKind.Unspecified,
        /// whatever kind was saved.
        /// </summary>
        private static DateTime? ToDate(SQLiteDataReader reader, int ordinal)
        {
            return reader.IsDBNull(ordinal) ? (DateTime?)null : new DateTime(reader.GetInt64(ordinal));
        }

        private static int? ToInt(SQLiteDataReader reader, int ordinal)
        {
            // The stored 64-bit value is cast to int, which keeps only the low 32 bits of any
            // value outside the int range.
            return reader.IsDBNull(ordinal) ? (int?)null : (int)reader.GetInt64(ordinal);
        }

        #endregion Local Methods
    }
}
