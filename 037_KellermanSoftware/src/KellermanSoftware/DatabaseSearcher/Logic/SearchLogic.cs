/*
 * Runs searches of one or more databases on a connection and collects the hits into the shared
 * SearchParms, which carries the settings, filters, cached table metadata, running totals, cancel
 * flag, log and results. SearchDatabases first loads or fetches the schema of every listed
 * database, then for each valid one either matches table and column names against the search term,
 * or builds a parameterised SELECT per table and runs it. LoadParents and LoadChildrenByParents
 * run the same setup for the single selected database and hand the table search to other classes.
 * Status, progress and result rows go to optional form controls or, when those are absent, to the
 * console.
 */
using KellermanSoftware.DatabaseSearcher.Entities;
using KellermanSoftware.Common;
using KellermanSoftware.NetDataAccessLayer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Forms;
// ReSharper disable InconsistentNaming

namespace KellermanSoftware.DatabaseSearcher.Logic
{
    /// <summary>
    /// Keeps only the schema cache as its own state; everything about a run lives in the
    /// SearchParms passed to each call, so one instance can serve repeated searches.
    /// </summary>
    public class SearchLogic
    {
        #region Private Members
        /// <summary>
        /// Table metadata is read and written under the key ConnectionName + database name, so the
        /// same database reached through two connection names is cached twice.
        /// </summary>
        private CacheLogic _cacheLogic = new CacheLogic();
        #endregion

        #region Public Methods
        /// <summary>
        /// Show the status text and write it to the process log
        /// </summary>
        internal void UpdateStatus(SearchParms parms, string statusText)
        {
            // With no status control the text goes only to the console and is not added to the
            // process log.
            if (parms.Status != null)
            {
                parms.Status.Text = statusText;
                parms.ProcessLog.AppendLine(statusText);
                // Pumps pending window messages so the form repaints and handles input while the
                // search runs on the calling thread.
                Application.DoEvents();
            }
            else
            {
                Console.WriteLine(statusText);
            }
        }

        /// <summary>
        /// Show the progress percentage
        /// </summary>
        internal void UpdateProgress(SearchParms parms, int percent)
        {
            // Without a progress control the percentage is written to the console, for example
            // "37% complete".
            if (parms.Progress != null)
            {
                parms.Progress.Value = percent;
                Application.DoEvents();
            }
            else
            {
                Console.WriteLine(percent + @"% complete");
            }
        }

        /// <summary>
        /// Load the child records of the parents in the selected database
        /// </summary>
        public void LoadChildrenByParents(SearchParms parms)
        {
            // Elapsed time in the final status is measured from here to EndDate, so it includes
            // cache loading and opening the connection.
            parms.StartDate = DateTime.Now;
            
            UpdateStatus(parms, @"Searching Database: " + parms.SelectedDatabase);
            // The provider rewrites the connection string to point at the selected database; it
            // must be set before the cache load and before the connection is opened.
            string newConnectionString = parms.Db.Provider.BuildDatabaseSpecificConnectionString(parms.SelectedDatabase);
            parms.Db.ConnectionString = newConnectionString;

            // Tables comes from the schema cache only; this method does not query the database for
            // its schema.
            parms.Tables = _cacheLogic.LoadCache(parms.ConnectionName + parms.SelectedDatabase, parms.Db.Provider);
            parms.Database = parms.SelectedDatabase;            
            // TotalTables is added to, not reset, so totals keep growing across calls unless the
            // caller clears them.
            parms.TotalTables += parms.Tables.Count;

            UpdateStatus(parms, @"Opening Database: " + parms.SelectedDatabase);
            // The connection is open only inside this using block and is closed when the wrapper
            // is disposed, even if the search throws.
            using (new OpenCloseWrapper(parms.Db))
            {
                // The child search itself is done by LoadChildrenLogic, which receives this
                // instance along with the parms.
                LoadChildrenLogic logic = new LoadChildrenLogic(this);

                logic.SearchChildTables(parms);
            }

            // Counts rows across every result, including rows left by earlier searches on the same
            // parms; error results add 0.
            int totalMatches = parms.Results.Sum(o => o.Matches);

            parms.EndDate = DateTime.Now;

            // The TimeSpan is cut to whole milliseconds before being turned into readable text.
            string elapsed = DateUtil.MillisecondsToTimeLapse((long)(parms.EndDate - parms.StartDate).TotalMilliseconds);

            // For example, 3 result tables out of 120 and 45 matched rows out of 9,000 read gives
            // "There were 3 of 120 tables matched. There were 45 of 9,000 records matched." after
            // the elapsed time.
            string statusText = "Finished in " + elapsed + ". " +
                string.Format("There were {0:N0} of {1:N0} tables matched. ", parms.Results.Count, parms.TotalTables) +
                string.Format("There were {0:N0} of {1:N0} records matched.", totalMatches, parms.TotalRecords);


            UpdateStatus(parms, statusText);            
            // Progress ends at 100 whatever the table loop last reported.
            UpdateProgress(parms, 100);
        }

        /// <summary>
        /// Load the parent records in the selected database
        /// </summary>
        public void LoadParents(SearchParms parms)
        {
            parms.StartDate = DateTime.Now;

            UpdateStatus(parms, @"Searching Database: " + parms.SelectedDatabase);
            string newConnectionString = parms.Db.Provider.BuildDatabaseSpecificConnectionString(parms.SelectedDatabase);
            parms.Db.ConnectionString = newConnectionString;

            parms.Tables = _cacheLogic.LoadCache(parms.ConnectionName + parms.SelectedDatabase, parms.Db.Provider);
            parms.Database = parms.SelectedDatabase;
            parms.TotalTables += parms.Tables.Count;

            UpdateStatus(parms, @"Opening Database: " + parms.SelectedDatabase);
            using (new OpenCloseWrapper(parms.Db))
            {
                // Same setup as LoadChildrenByParents; only the helper that searches the tables
                // differs.
                LoadParentLogic logic = new LoadParentLogic(this);

                logic.SearchParents(parms);
            }

            int totalMatches = parms.Results.Sum(o => o.Matches);

            parms.EndDate = DateTime.Now;

            string elapsed = DateUtil.MillisecondsToTimeLapse((long)(parms.EndDate - parms.StartDate).TotalMilliseconds);

            string statusText = "Finished in " + elapsed + ". " +
                string.Format("There were {0:N0} of {1:N0} tables matched. ", parms.Results.Count, parms.TotalTables) +
                string.Format("There were {0:N0} of {1:N0} records matched.", totalMatches, parms.TotalRecords);


            UpdateStatus(parms, statusText);
            UpdateProgress(parms, 100);
        }

        /// <summary>
        /// Search against all databases
        /// </summary>
        public void SearchDatabases(SearchParms parms)
        {
            // The start is taken before the schema fetch, so time spent loading schemas counts in
            // the reported elapsed time.
            parms.StartDate = DateTime.Now;

            // Fetching every schema up front fills the cache and marks databases that cannot be
            // read as invalid before the main loop reaches them.
            GetDatabaseSchema(parms);

            foreach (var database in parms.Databases)
            {
                if (parms.Cancelled)
                    break;

                // Databases that failed during the schema fetch are logged and skipped instead of
                // being opened again.
                if (parms.InvalidDatabases.Contains(database))
                {
                    parms.ProcessLog.AppendLine(database + " was skipped because it was in the list of Invalid Databases");
                    continue;
                }

                UpdateStatus(parms, @"Searching Database: " + database);
                string newConnectionString = parms.Db.Provider.BuildDatabaseSpecificConnectionString(database);
                parms.Db.ConnectionString = newConnectionString;
                // Replaces the table list from the previous database; Database is updated to match
                // so results are tagged with the right name.
                parms.Tables = _cacheLogic.LoadCache(parms.ConnectionName + database, parms.Db.Provider);
                parms.Database = database;
                parms.TotalTables += parms.Tables.Count;

                // A schema search only compares names against the cached metadata and never opens
                // a connection.
                if (parms.SchemaSearch)
                {                                                            
                    SearchSchema(parms);                                       
                }
                else
                {
                    //No need to open the db if none of the tables or columns match
                    if (!AnyTablesOrColumnsMatch(parms))
                    {
                        continue;
                    }

                    UpdateStatus(parms, @"Opening Database: " + database);
                    using (new OpenCloseWrapper(parms.Db))
                    {                        
                        // Decides from the search term (or the force-string option) whether to
                        // compare as text, number, date or GUID; BuildTableSql and
                        // BuildSqlParameters both depend on it.
                        parms.DataType = DatabaseCommon.DetermineSearchDataType(parms.ForceStringSearch, parms.FromSearchTerm);
                        SearchTables(parms);
                    }
                }

                // Checked again after a database so a cancel raised during the table loop stops
                // the outer loop too.
                if (parms.Cancelled)
                {
                    parms.ProcessLog.AppendLine("The database search was cancelled.");
                    break;
                }
            }

            int totalMatches = parms.Results.Sum(o => o.Matches);

            parms.EndDate = DateTime.Now;

            string elapsed = DateUtil.MillisecondsToTimeLapse((long)(parms.EndDate - parms.StartDate).TotalMilliseconds);

            string statusText;
            
            // Schema results have one entry per matching name, so only their count is reported;
            // record totals are not collected in that mode.
            if (parms.SchemaSearch)
            {
                statusText = string.Format("Finished in {0}. There were {1} schema matches.",elapsed, parms.Results.Count);
            }
            else
            {
                statusText = "Finished in " + elapsed + ". " +
                             string.Format("There were {0:N0} of {1:N0} tables matched. ", parms.Results.Count, parms.TotalTables) +
                             string.Format("There were {0:N0} of {1:N0} records matched.", totalMatches, parms.TotalRecords);
            }

            UpdateStatus(parms, statusText);
            UpdateProgress(parms, 100);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Decides whether a database holds any table or column that the include filters could
        /// select, so it can be skipped without connecting. With both include filters empty every
        /// database qualifies.
        /// </summary>
        private bool AnyTablesOrColumnsMatch(SearchParms parms)
        {
            if (!parms.TableIncludeFilter.Any() && !parms.ColumnIncludeFilter.Any())
            {
                return true;
            }

            bool match = false;            
            
            // Any table name matching any table include pattern is enough to return true; column
            // filters are then not looked at.
            foreach (string includeFilter in parms.TableIncludeFilter)
            {
                foreach (Table table in parms.Tables)
                {
                    if (FilterMatch(table.TableName, includeFilter))
                    {
                        match = true;
                        break;
                    }
                }                
            }

            if (match)
            {
                return true;
            }

            match = false;

            // Falls back to column names across all tables when no table name matched, which lets
            // a column filter alone select a database.
            foreach (string includeFilter in parms.ColumnIncludeFilter)
            {
                foreach (Table table in parms.Tables)
                {
                    foreach (Field field in table.Fields)
                    {
                        if (FilterMatch(field.ColumnName, includeFilter))
                        {
                            match = true;
                            break;
                        }        
                    }                    
                }
            }

            if (match)
            {
                return true;
            }

            // Reached only when at least one include filter is set and nothing matched; the caller
            // then skips opening this database.
            parms.ProcessLog.AppendLine("No Tables or Columns matched the Table Include Filter and the Column Include Filter.");
            return false;
        }

        /// <summary>
        /// Loads or fetches the table metadata for every database in the list and stores fresh
        /// schemas in the cache. A database whose schema fetch throws is added to InvalidDatabases
        /// and the loop moves on to the next one.
        /// </summary>
        private void GetDatabaseSchema(SearchParms parms)
        {
            string origCS = parms.Db.ConnectionString;

            foreach (var database in parms.Databases)
            {
                string newConnectionString = parms.Db.Provider.BuildDatabaseSpecificConnectionString(database);
                // The database-specific string is set on the provider here, while the callers set
                // it on Db.
                parms.Db.Provider.ConnectionString = newConnectionString;

                List<Table> tables = _cacheLogic.LoadCache(parms.ConnectionName + database, parms.Db.Provider);
                // A null from the cache means nothing is stored for this key, so only then is the
                // database queried.
                if (tables == null)
                {
                    try
                    {
                        using (new OpenCloseWrapper(parms.Db))
                        {
                            UpdateStatus(parms, @"Retrieving Database Schema: " + database);
                            Stopwatch st = new Stopwatch();
                            st.Start();

                            //One super fast call to retrieve the schema instead
                            //of many calls for each table
                            tables = parms.Db.GetDatabaseTablesWithoutIndexesOrForeignKeys();

                            st.Stop();
                            // Saved straight after the fetch so later runs and the main loop read
                            // the schema from the cache.
                            _cacheLogic.SaveCache(parms.ConnectionName + database, parms.Db.Provider, tables);
                        }

                        // Cancel is checked only after a database whose schema was just fetched;
                        // cached databases pass through without a check.
                        if (parms.Cancelled)
                        {
                            parms.ProcessLog.AppendLine("The database search was cancelled.");
                            break;
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception, whether from opening, reading the schema or saving the
                        // cache, marks the database invalid for the rest of the run.
                        parms.InvalidDatabases.Add(database);
                    }
                }
            }

            // Puts back the connection string that Db held on entry once all databases have been
            // handled.
            parms.Db.Provider.ConnectionString = origCS;
        }

        /// <summary>
        /// Adds a result with Matches 1 for each table name and each column name that matches the
        /// search term as a filter pattern. Table include and exclude filters apply; column filters
        /// do not.
        /// </summary>
        private void SearchSchema(SearchParms parms)
        {
            foreach (var table in parms.Tables)
            {
                if (!TableShouldBeSearched(table, parms))
                    continue;

                // The search term is used as a pattern, so "%cust%" finds "Customer" and
                // "Customers" while "cust" finds only a name equal to it.
                if (FilterMatch(table.TableName, parms.FromSearchTerm))
                {
                   parms.Results.Add(new SearchResult
                   {
                       DatabaseName = parms.Database,
                       TableName = table.TableName,
                       Matches = 1,
                       SQL = "Table Name Match: " + table.TableName
                   });
                }

                foreach (var field in table.Fields)
                {
                    if (FilterMatch(field.ColumnName, parms.FromSearchTerm))
                    {
                        string sql = "Column Name Match: " + table.TableName + "." + field.ColumnName;
                        parms.Results.Add(new SearchResult
                        {
                            DatabaseName = parms.Database,
                            TableName = table.TableName,
                            Matches = 1,
                            SQL = sql
                        });
                    }    
                }
            }
        }

        /// <summary>
        /// Exclude filters are checked first, so a table matching both an exclude and an include
        /// pattern is left out. An empty include list lets every table that is not excluded
        /// through.
        /// </summary>
        private bool TableShouldBeSearched(Table table, SearchParms parms)
        {
            if (parms.TableExcludeFilter.Any(filter => FilterMatch(table.TableName, filter)))
            {
                parms.ProcessLog.AppendLine(table.TableName + " is Excluded");
                return false;
            }

            if (parms.TableIncludeFilter.Count > 0 && !parms.TableIncludeFilter.Any(filter => FilterMatch(table.TableName, filter)))
            {
                parms.ProcessLog.AppendLine(table.TableName + " is Not Included");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Case-insensitive name match where % marks a wildcard only at the ends. Both values go
        /// through ToLower, so neither may be null.
        /// </summary>
        private bool FilterMatch(string value, string filter)
        {
            value = value.ToLower();
            filter = filter.ToLower();

            // A pattern with % on both ends, and also a lone trailing %, becomes a substring test:
            // "%cust%" and "cust%" each match "OldCustomer". Only a leading % without a trailing
            // one reaches the next test.
            if (filter.StartsWith("%") && filter.EndsWith("%"))
            {
                //%Customer%
                if (value.Contains(filter.TrimStart('%').TrimEnd('%')))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            if (filter.StartsWith("%"))
            {
                //%ustomer
                if (value.Contains(filter.TrimStart('%')))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            // Only one trailing % is stripped before testing; "cust%" matches "customer" and also
            // "oldcustomer", because Contains is used.
            if (filter.EndsWith("%"))
            {           
                //Customer%
                if (value.Contains(filter.TrimEnd('%')))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            //Customer
            return value == filter;
        }


        /// <summary>
        /// Runs a data search over every table of the current database, reporting status and
        /// progress per table and stopping at the start of the next table once cancel is set.
        /// </summary>
        private void SearchTables(SearchParms parms)
        {
            int tableNum = 0;


            foreach (Table table in parms.Tables)
            {
                if (parms.Cancelled)
                {
                    parms.ProcessLog.AppendLine("The database search was cancelled.");
                    return;
                }

                tableNum++;
                UpdateStatus(parms, @"Searching Table: " + parms.Database + @"." + table.TableName);
                // Decimal maths keeps the fraction until the cast: table 3 of 8 gives 3 / 8 * 100
                // = 37.5, shown as 37.
                int percent = (int)((((decimal)tableNum / (decimal)parms.Tables.Count) * 100));
                UpdateProgress(parms, percent);

                // Progress is advanced before the filters, so skipped tables still move the bar.
                if (!TableShouldBeSearched(table, parms))
                    continue;


                if (!IsColumnIncluded(table, parms))
                    continue;


                SearchTable(parms, table);

            }
        }

        /// <summary>
        /// Builds the query, counts rows to decide whether the table is worth reading, then runs it
        /// and records any rows that come back. Timeouts and missing column or table errors become
        /// zero-match results; other SQL errors propagate.
        /// </summary>
        private void SearchTable(SearchParms parms, Table table)
        {
            // This first build is the text that is logged and stored in the result; an empty
            // string means no column passed the type, length and filter checks.
            string sqlClean = BuildTableSql(parms, table);

            if (string.IsNullOrEmpty(sqlClean))
            {
                parms.ProcessLog.AppendLine(table.TableName + " no column data types match.");
                return;
            }

            try
            {
                long rowCount = parms.Db.CountRecordsInTable(table.TableName);

                // Tables with no rows are skipped, as are tables over IgnoreMaxRows when that
                // limit is set and not 0; for example a limit of 50,000 skips a table of 80,000
                // rows.
                if (rowCount == 0 || parms.IgnoreMaxRows != null && parms.IgnoreMaxRows != 0 && rowCount > parms.IgnoreMaxRows)
                {
                    parms.ProcessLog.AppendLine($"Skipping {table.TableName} because it has a total of {rowCount} which is more than the maximum of {parms.IgnoreMaxRows}.");
                    return;
                }
                else
                {
                    // Only tables that will actually be queried add to TotalRecords, which is the
                    // denominator in the final status.
                    parms.TotalRecords += rowCount;
                }

            }
            catch (Exception ex)
            {
                //Table is not readable, no rights?
                parms.ProcessLog.AppendLine($"Exception while counting records for table {table.TableName}: {ex}");
                return;
            }

            // Built a second time for execution; BuildSqlParameters then checks this text for the
            // FromDate and ToDate names before adding them.
            string sqlWithParameters = BuildTableSql(parms, table);

            var sqlParms = BuildSqlParameters(parms, sqlWithParameters);

            try
            {
                // Every search value goes in as a named parameter, not as text in the query.
                DataTable dt = parms.Db.GetDataTable(sqlWithParameters, sqlParms);

                if (dt.Rows.Count > 0)
                {
                    AddResult(parms, table, dt, sqlClean);
                }

                parms.ProcessLog.AppendLine($"Found {dt.Rows.Count} matching rows for {table.TableName}.");
                parms.ProcessLog.AppendLine(sqlClean);
            }
            catch (SqlException ex)
            {
                // Errors are told apart by message text; "Timeout" is matched case-sensitively,
                // the other two after lowering the message.
                if (ex.Message.Contains("Timeout"))
                {
                    AddTimeoutResult(parms, table, sqlClean);
                }
                else if (ex.Message.ToLower().Contains("invalid column name"))
                {
                    AddInvalidColumnNameResult(parms, table, ex, sqlClean);
                }
                else if (ex.Message.ToLower().Contains("invalid object name"))
                {
                    AddInvalidTableNameResult(parms, table, ex, sqlClean);
                }
                else
                {
                    // Any other SQL error ends the whole search for the caller to handle.
                    throw;
                }
            }
        }

        /// <summary>
        /// Adds a zero-match row with an empty DataTable whose SQL text explains the missing
        /// column, so the problem appears in the results grid with the query that failed.
        /// </summary>
        internal void AddInvalidColumnNameResult(SearchParms parms, Table table, SqlException ex, string sql)
        {
            parms.Results.Add(new SearchResult() {
                DatabaseName = parms.Database,
                Matches = 0,
                SQL = "Could not find column.  Try clicking Clear Schema Cache. " + ex.Message + " " + sql,
                TableName = table.TableName,
                TableResult = new DataTable()
            });

            if (parms.Grid != null)
            {
                // Setting a different list first and then the results again makes the grid rebind
                // and show the row just added.
                parms.Grid.DataSource = new List<SearchResult>();
                parms.Grid.DataSource = parms.Results;
            }
        }

        /// <summary>
        /// Same as the invalid-column result, with a message about the missing table.
        /// </summary>
        internal void AddInvalidTableNameResult(SearchParms parms, Table table, SqlException ex, string sql)
        {
            parms.Results.Add(new SearchResult() {
                DatabaseName = parms.Database,
                Matches = 0,
                SQL = "Could not find table.  Try clicking Clear Schema Cache. " + ex.Message + " " + sql,
                TableName = table.TableName,
                TableResult = new DataTable()
            });

            if (parms.Grid != null)
            {
                parms.Grid.DataSource = new List<SearchResult>();
                parms.Grid.DataSource = parms.Results;
            }
        }

        /// <summary>
        /// Records a timed-out table as a zero-match result with advice to narrow the search by
        /// date.
        /// </summary>
        internal void AddTimeoutResult(SearchParms parms, Table table, string sql)
        {
            parms.Results.Add(new SearchResult() {
                DatabaseName = parms.Database,
                Matches = 0,
                SQL = "Timeout error! Search with a date range. " + sql,
                TableName = table.TableName,
                TableResult = new DataTable()
            });

            if (parms.Grid != null)
            {
                parms.Grid.DataSource = new List<SearchResult>();
                parms.Grid.DataSource = parms.Results;
            }
        }

        /// <summary>
        /// Stores the matching rows with their table and query; Matches is the row count, which the
        /// final status sums.
        /// </summary>
        internal void AddResult(SearchParms parms, Table table, DataTable dt, string sql)
        {
            parms.Results.Add(new SearchResult()
            {
                DatabaseName = parms.Database,
                Matches = dt.Rows.Count,
                SQL = sql,
                TableName = table.TableName,
                Table = table,
                TableResult = dt
            });

            if (parms.Grid != null)
            {
                parms.Grid.DataSource = new List<SearchResult>();
                parms.Grid.DataSource = parms.Results;
            }
        }

        /// <summary>
        /// Turns the search terms into typed query parameters named without a prefix, matching the
        /// prefix-plus-name placeholders that BuildTableSql writes. Conversion errors from bad
        /// terms are not caught here.
        /// </summary>
        private Dictionary<string, object> BuildSqlParameters(SearchParms parms, string sql)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();

            switch (parms.DataType)
            {
                case SearchDataType.Date:
                    // Without a ToSearchTerm the range is the whole day of the start value,
                    // measured from its exact time: 10:00 runs to 09:59:59.999 the next day.
                    DateTime from = Convert.ToDateTime(parms.FromSearchTerm);
                    dict.Add("FromSearchTerm", from);
                    if (!string.IsNullOrEmpty(parms.ToSearchTerm))
                    {
                        var to = Convert.ToDateTime(parms.ToSearchTerm);
                        // A To value at exactly midnight is taken as a whole day, so it moves to
                        // 23:59:59.999 of that day; a value with a time is used as given.
                        if (to.Date == to)
                        {
                            to = to.AddDays(1).AddMilliseconds(-1);
                        }

                        dict.Add("ToSearchTerm", to);
                    }
                    else
                    {
                        dict.Add("ToSearchTerm", from.AddDays(1).AddMilliseconds(-1));
                    }
                    break;
                case SearchDataType.Integer:
                    dict.Add("FromSearchTerm", Convert.ToInt64(parms.FromSearchTerm));
                    // ToSearchTerm is added only when a real range was asked for; this matches
                    // AddNumberMatch, which writes an equality test in the other case.
                    if (!string.IsNullOrEmpty(parms.ToSearchTerm) && parms.FromSearchTerm != parms.ToSearchTerm)
                    {
                        dict.Add("ToSearchTerm", Convert.ToInt64(parms.ToSearchTerm));
                    }
                    break;
                case SearchDataType.Real:
                    dict.Add("FromSearchTerm", Convert.ToDecimal(parms.FromSearchTerm));
                    if (!string.IsNullOrEmpty(parms.ToSearchTerm) && parms.FromSearchTerm != parms.ToSearchTerm)
                    {
                        dict.Add("ToSearchTerm", Convert.ToDecimal(parms.ToSearchTerm));
                    }
                    break;
                // Text searches use only the start term; wildcards in it stay in the value and are
                // handled by a LIKE in the query.
                case SearchDataType.String:
                    dict.Add("FromSearchTerm", parms.FromSearchTerm);
                    break;
                case SearchDataType.GUID:
                    // ReSharper disable once StringLiteralTypo
                    if (parms.FromSearchTerm.StartsWith("{"))
                        parms.FromSearchTerm = parms.FromSearchTerm.TrimStart('{');

                    // ReSharper disable once StringLiteralTypo
                    if (parms.FromSearchTerm.EndsWith("}"))
                        parms.FromSearchTerm = parms.FromSearchTerm.TrimEnd('}');

                    // The braces are removed from the shared parms, so the term stays without them
                    // for every later table and database in the run.
                    dict.Add("FromSearchTerm", parms.FromSearchTerm);
                    break;

                default:
                    // Reached only for a data type this switch has no case for.
                    throw new NotSupportedException("Unknown SearchDataType: " + parms.DataType);
            }

            // The range is added only when FromDate and ToDate are both set and the query names
            // both; AddDateRangeFilter has already filled ToDate when it wrote the range into the
            // query.
            if (parms.FromDate != null)
            {
                if (parms.ToDate != null)
                {
                    //Only add this data range if the sql actually contains the parameter
                    if (sql.Contains("FromDate") && sql.Contains("ToDate"))
                    {
                        dict.Add("FromDate", parms.FromDate.Value);
                        dict.Add("ToDate", parms.ToDate.Value);
                    }
                }
            }

            return dict;
        }

        /// <summary>
        /// Table-level column check: true if any field of the table matches any column include
        /// pattern, or if no pattern is set.
        /// </summary>
        private bool IsColumnIncluded(Table table, SearchParms parms)
        {
            if (parms.ColumnIncludeFilter.Count == 0)
                return true;

            foreach (var filter in parms.ColumnIncludeFilter)
            {
                foreach (var field in table.Fields)
                {
                    if (FilterMatch(field.ColumnName, filter))
                    {
                        return true;
                    }
                }
            }

            parms.ProcessLog.AppendLine(table.TableName + " has no matching columns in the Column Include Filter.");
            return false;
        }

        /// <summary>
        /// Field-level form of the column check, used while picking the columns that go into the
        /// WHERE clause.
        /// </summary>
        private bool IsColumnIncluded(Field field, SearchParms parms)
        {
            if (parms.ColumnIncludeFilter.Count == 0)
                return true;

            foreach (string filter in parms.ColumnIncludeFilter)
            {
                if (FilterMatch(field.ColumnName, filter))
                {
                    return true;
                }
            }

            return false;
        }

        private string BuildTableSql(SearchParms parms, Table table)
        {
            bool colIncluded = false;
            //The first column does not have an OR clause            

            StringBuilder sbSqlText = new StringBuilder();
            sbSqlText.Append("select");

            // A TopRows of null or 0 means no row limit; the TOP form is used only by providers
            // that supply one.
            if (parms.TopRows != null && parms.TopRows > 0)
            {
                if (parms.Db.Provider is ITopProvider provider)
                {
                    sbSqlText.Append(" ");
                    sbSqlText.Append(provider.GetTopClause(parms.TopRows.Value));
                }
            }

            sbSqlText.AppendLine(" * ");
          

            // The provider decides how the table name is qualified and quoted.
            sbSqlText.Append($"from {table.GetFullTableName(parms.Db.Provider)}");
            // Some providers add a clause that reads without waiting on locks; others leave it
            // empty and nothing is added.
            if (!string.IsNullOrEmpty(parms.Db.Provider.DirtyReadClause))
            {
                sbSqlText.Append(" " + parms.Db.Provider.DirtyReadClause + " ");
            }
            sbSqlText.AppendLine();

            
            // Each column must pass the include filter, the type check, the long-text rule and the
            // length rules before it gets a test in the WHERE clause.
            foreach (Field field in table.Fields)
            {
                if (!IsColumnIncluded(field, parms)) 
                    continue;
                
                if (!FieldTypeMatchesSearchType(field, parms))
                    continue;
                
                //Longtext fields cannot be searched in sql server.  Unless there is 
                //a wildcard in the expression then it can be searched
                if (!parms.FromSearchTerm.Contains("%") && field.IsLongText)
                {
                    continue;
                }

                //Skip string fields that are longer than the maximum column length
                if (parms.DataType == SearchDataType.String)
                {
                    // A MaxColumnLength of null, 0 or 999999999 means no limit; otherwise, with a
                    // limit of 255, a text column of length 4000 is skipped.
                    if (parms.MaxColumnLength != null && parms.MaxColumnLength != 0 && parms.MaxColumnLength != 999999999
                        && field.Length > parms.MaxColumnLength)
                    {
                        continue;
                    }
                }

                //If the field is shorter than the search term without % then do not search this field
                if (parms.DataType == SearchDataType.String && field.Length < parms.FromSearchTerm.Replace("%", "").Length)
                {
                    // For example, the term "%abcd%" is 4 characters without wildcards, so a text
                    // column of length 3 cannot hold it and is skipped.
                    continue;
                }

                // The first test opens the WHERE clause and each later one is joined with OR, so
                // one matching column is enough for a row.
                if (!colIncluded)
                {
                    //First time
                    sbSqlText.Append("WHERE ");
                }
                else
                {
                    sbSqlText.AppendFormat("OR ");
                }

                

                AppendParameterMatch(parms, sbSqlText, field);
                colIncluded = true;
            }

            // Date range and limit are added only when a WHERE clause exists, which keeps them
            // from being appended to a query with no column tests.
            if (colIncluded)
            {
                //At least one OR was created above using the columns

                //Look for a from and todate filter and only add columns that are dates, datetimes or datetime2
                AddDateRangeFilter(parms, sbSqlText, table);

                // As with the TOP clause, a TopRows of 0 means no limit, so no limit clause is
                // added on ILimitProvider providers.
                if (parms.TopRows != null && parms.TopRows > 0)
                {
                    // Providers that limit rows at the end of the query get the clause here, after
                    // the WHERE and date range.
                    if (parms.Db.Provider is ILimitProvider lp)
                    {
                        sbSqlText.AppendLine();
                        sbSqlText.Append(lp.GetLimitClause(parms.TopRows.Value));
                    }
                }

                return sbSqlText.ToString();
            }

            // An empty string tells the caller there is no column to search in this table.
            return string.Empty;
        }

        /// <summary>
        /// ANDs a FromDate to ToDate range over the table's date columns onto the column tests, any
        /// one date column being enough. Does nothing without a FromDate or when the table has no
        /// date column.
        /// </summary>
        private void AddDateRangeFilter(SearchParms parms, StringBuilder sbSql, Table table)
        {
            if (parms.FromDate == null)
            {
                return;
            }

            string prefix = parms.Db.Provider.ParameterPrefix;

            var provider = parms.Db.Provider;

            // Only Date, DateTime and DateTime2 columns count, and every one of them is used,
            // whatever the column include filter says.
            List<Field> dateFields = table.Fields.Where(IsDateField).ToList();

            //No date fields
            if (dateFields.Count == 0)
                return;

            // A missing ToDate, or one equal to FromDate, becomes the end of FromDate's day. This
            // is written back into parms, so it holds for every later table.
            if (parms.ToDate == null || parms.ToDate.Value == parms.FromDate)
            {
                parms.ToDate = parms.FromDate.Value.Date.AddDays(1).AddMilliseconds(-1);                
            }

            //enclose all the exist matches in a typical parenthesis for and and or matches
            sbSql.Replace("WHERE ", "WHERE (");
            // With the opening bracket added after WHERE, the OR tests become one group, giving
            // "WHERE (a = @p OR b = @p) AND ((d >= @FromDate AND d <= @ToDate) OR ...)".
            sbSql.AppendLine(")");
            sbSql.Append("AND (");

            // Starts true so the first date column gets no OR in front of it.
            bool addedColumn = true; //No OR before the first column

            foreach (var field in dateFields)
            {
                if (!addedColumn)
                {
                    sbSql.Append("OR ");
                }
                addedColumn = false;
                // Both ends are inclusive, which is why the day end is 23:59:59.999 and not the
                // next midnight.
                sbSql.AppendFormat("(" + provider.Wrap(field.ColumnName) + " >= " + prefix + "FromDate AND " + provider.Wrap(field.ColumnName) + " <= " + prefix + "ToDate)");
                sbSql.AppendLine();
            }

            sbSql.AppendLine(")");
        }

        /// <summary>
        /// Writes the comparison for one column. The order of the tests matters: a text term with %
        /// gets LIKE before the plain text case can turn it into an equality.
        /// </summary>
        private void AppendParameterMatch(SearchParms parms, StringBuilder sbSql, Field tableField)
        {            
            string prefix = parms.Db.Provider.ParameterPrefix;

            if (parms.FromSearchTerm.Contains("%") && parms.DataType == SearchDataType.String)
            {
                AddLikeStringMatch(parms.Db.Provider, sbSql, tableField, prefix);
                return;
            }

            if (parms.DataType == SearchDataType.GUID)
            {
                AddGuidMatch(parms.Db.Provider, sbSql, tableField, prefix);
                return;
            }

            if (parms.DataType == SearchDataType.String)
            {                
                AddStringMatch(parms.Db.Provider, sbSql, tableField, prefix);
                return;
            }

            if (parms.DataType == SearchDataType.Date)
            {
                AddDateMatch(parms.Db.Provider, sbSql, tableField, prefix);
                return;
            }

            if (parms.DataType == SearchDataType.Integer || parms.DataType == SearchDataType.Real)
            {
                AddNumberMatch(parms.Db.Provider, parms, sbSql, tableField, prefix);
            }
        }

        /// <summary>
        /// With no ToSearchTerm, or one equal to the start term, writes an equality; otherwise an
        /// inclusive range, so 10 to 20 matches 10 and 20.
        /// </summary>
        private static void AddNumberMatch(BaseDatabaseProvider provider, SearchParms parms, StringBuilder sbSql, Field tableField, string prefix)
        {
            if (string.IsNullOrEmpty(parms.ToSearchTerm) ||
                               parms.FromSearchTerm == parms.ToSearchTerm)
            {
                sbSql.AppendFormat(provider.Wrap(tableField.ColumnName) + " = " + prefix + "FromSearchTerm");
            }
            else
            {
                sbSql.AppendFormat("(" + provider.Wrap(tableField.ColumnName) + " >= " + prefix + "FromSearchTerm AND " + provider.Wrap(tableField.ColumnName) +
                    " <= " + prefix + "ToSearchTerm)");
            }

            sbSql.AppendLine();
        }

        /// <summary>
        /// Always a range, because BuildSqlParameters always supplies ToSearchTerm for dates.
        /// </summary>
        private static void AddDateMatch(BaseDatabaseProvider provider, StringBuilder sbSql, Field tableField, string prefix)
        {
            sbSql.AppendFormat("(" + provider.Wrap(tableField.ColumnName) + " >= " + prefix + "FromSearchTerm AND " + provider.Wrap(tableField.ColumnName) +
                               " <= " + prefix + "ToSearchTerm)");
            sbSql.AppendLine();
        }

        private static void AddGuidMatch(BaseDatabaseProvider provider, StringBuilder sbSql, Field tableField, string prefix)
        {
            // ReSharper disable once StringLiteralTypo
            if (provider.GetType() == typeof(NetDataAccessLayer.Providers.SqlServerProvider))
            {
                // On SQL Server the text parameter is cast so it compares with uniqueidentifier
                // columns; other providers compare the GUID as text.
                sbSql.AppendFormat(provider.Wrap(tableField.ColumnName) + " = CAST(" + prefix + "FromSearchTerm as uniqueidentifier)");
                sbSql.AppendLine();
            }
            else
            {
                AddStringMatch(provider, sbSql, tableField, prefix);
            }
        }

        private static void AddStringMatch(BaseDatabaseProvider provider, StringBuilder sbSql, Field tableField, string prefix)
        {
            sbSql.AppendFormat(provider.Wrap(tableField.ColumnName) + " = " + prefix + "FromSearchTerm");
            sbSql.AppendLine();
        }

        /// <summary>
        /// The wildcards in the search term pass into LIKE unchanged inside the parameter value.
        /// </summary>
        private static void AddLikeStringMatch(BaseDatabaseProvider provider, StringBuilder sbSql, Field tableField, string prefix)
        {
            sbSql.AppendFormat(provider.Wrap(tableField.ColumnName) + " like " + prefix + "FromSearchTerm");
            sbSql.AppendLine();
        }

        /// <summary>
        /// Only these three DbType values count as dates, both for date searches and for the date
        /// range filter.
        /// </summary>
        private bool IsDateField(Field tableField)
        {
            return
                tableField.DatabaseType == DbType.Date ||
                tableField.DatabaseType == DbType.DateTime ||
                tableField.DatabaseType == DbType.DateTime2;
        }

        /// <summary>
        /// Decides whether a column's type can hold the search value. The primary-key-only option
        /// is checked first and excludes every other column whatever its type.
        /// </summary>
        private bool FieldTypeMatchesSearchType(Field tableField, SearchParms parms)
        {
            if (parms.PrimaryKeysOnly && !tableField.IsPrimaryKey)
            {
                return false;
            }

            if (parms.DataType == SearchDataType.GUID)
            {
                // On SQL Server only real GUID columns are searched; elsewhere GUIDs are looked
                // for in text columns.
                if (parms.Db.Provider.GetType() == typeof(NetDataAccessLayer.Providers.SqlServerProvider))
                {
                    if (tableField.DatabaseType == DbType.Guid)
                    {
                        return true;
                    }
                }
                else
                {
                    //Convert the GUID to a string for non SQL Server databases
                    if (tableField.DatabaseType == DbType.AnsiString
                        || tableField.DatabaseType == DbType.String
                        || tableField.DatabaseType == DbType.AnsiStringFixedLength
                        || tableField.DatabaseType == DbType.StringFixedLength
                        )
                    {
                        return true;
                    }
                }
            }

            if (parms.DataType == SearchDataType.String)
            {
                if (tableField.DatabaseType == DbType.AnsiString
                    || tableField.DatabaseType == DbType.String
                    || tableField.DatabaseType == DbType.AnsiStringFixedLength
                    || tableField.DatabaseType == DbType.StringFixedLength
                    )
                {
                    return true;
                }
            }

            if (parms.DataType == SearchDataType.Date && IsDateField(tableField))
            {
                return true;
            }

            // An integer term is also compared against decimal and floating-point columns, so 5
            // can match 5.0.
            if (parms.DataType == SearchDataType.Integer)
            {
                if (tableField.DatabaseType == DbType.Int16
                    || tableField.DatabaseType == DbType.Int32
                    || tableField.DatabaseType == DbType.Int64
                    || tableField.DatabaseType == DbType.UInt16
                    || tableField.DatabaseType == DbType.UInt32
                    || tableField.DatabaseType == DbType.UInt64
                    || tableField.DatabaseType == DbType.Currency
                    || tableField.DatabaseType == DbType.Decimal
                    || tableField.DatabaseType == DbType.Double
                    || tableField.DatabaseType == DbType.Single

                    )
                {
                    return true;
                }
            }

            // A term with a fractional part is compared only with decimal, money and
            // floating-point columns, not with integer ones.
            if (parms.DataType == SearchDataType.Real)
            {
                if (tableField.DatabaseType == DbType.Currency
                    || tableField.DatabaseType == DbType.Decimal
                    || tableField.DatabaseType == DbType.Double
                    || tableField.DatabaseType == DbType.Single)
                {
                    return true;
                }
            }
            // Types outside these lists, such as binary or boolean columns, are never searched.
            return false;
        }

        #endregion
    }
}
