/*
 * Searches one or more SQL Server databases that share a connection string, either for table and
 * column names matching a pattern or for rows whose column values match a search term.
 * SearchDatabases first loads each database's table schema from CacheLogic, or fetches and caches
 * it, and records databases that fail in InvalidDatabases; it then visits each remaining database
 * in turn. For value searches it builds per-table SQL whose WHERE clause ORs one test per
 * type-compatible column, checks the table's row count from partition statistics, runs a
 * parameterized version of the query and records a SearchResult per matching or failing table. All
 * state travels in one SearchParms object: Tables, Database, Db and DataType are overwritten per
 * database before the table searches read them, and Cancelled is polled between databases and
 * tables. Status, progress and grid updates go to optional WinForms controls, or to the console
 * when the status or progress control is absent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using KellermanSoftware.CommonGui;
using KellermanSoftware.ExcelReports;
using KellermanSoftware.NetDataAccessLayer;
using StringBuilder = System.Text.StringBuilder;

namespace KellermanSoftware.DatabaseSearcher
{
    public class SearchLogic
    {
        /// <summary>
        /// Schema cache keyed by the database-specific connection string; GetDatabaseSchema fills
        /// it and SearchDatabases reads it back for each database.
        /// </summary>
        private CacheLogic _cacheLogic = new CacheLogic();

        /// <summary>
        /// Sets the label text when a label is attached and calls Application.DoEvents so queued
        /// window messages, repaints included, are handled while the search keeps running; with no
        /// label the text is printed to the console.
        /// </summary>
        private void UpdateStatus(SearchParms parms, string statusText)
        {
            if (parms.Status != null)
            {
                parms.Status.Text = statusText;
                Application.DoEvents();
            }
            else
                Console.WriteLine(statusText);
                
        }

        /// <summary>
        /// The value goes straight into the bar's Value, so it must stay within the bar's range;
        /// SearchTables sends values from 1 to 100 and SearchDatabases ends with 100.
        /// </summary>
        private void UpdateProgress(SearchParms parms, int percent)
        {
            if (parms.Progress != null)
            {
                parms.Progress.Value = percent;
                Application.DoEvents();
            }
            else
                Console.WriteLine(percent + "% complete");           
        }

        /// <summary>
        /// Results accumulate across every database searched and are not cleared here, so a reused
        /// SearchParms still holds earlier results.
        /// </summary>
        public void SearchDatabases(SearchParms parms)
        {
            // Runs over every database before any search, so each schema is cached and unreachable
            // databases are already in InvalidDatabases when the loop below skips them.
            GetDatabaseSchema(parms);

            foreach (var database in parms.Databases)
            {
                if (parms.Cancelled)
                    break;

                //Sometimes in our production environment we have 10% of databases not able to connect
                if (parms.InvalidDatabases.Contains(database))
                    continue;

                UpdateStatus(parms, "Searching Database: " + database);               

                // Built the same way as in GetDatabaseSchema, so this string is the same cache key
                // and finds the schema stored there.
                string connectionString = BuildDatabaseSpecificConnectionString(parms.ConnectionString, database);
                // Tables is replaced for each database; every later step for this database reads
                // it from parms.
                parms.Tables = _cacheLogic.LoadCache(connectionString);
                parms.Database = database;

                if (parms.SchemaSearch)
                    SearchSchema(parms);
                else
                {
                    // When include filters are set, a database whose cached schema has no matching
                    // table or column is skipped without creating a data helper for it.
                    if (!AnyTablesOrColumnsMatch(parms))
                        continue;

                    // Db is replaced per database and used only inside the using block below,
                    // where SearchTables runs the count and data queries.
                    parms.Db = DatabaseCommon.DataHelperFactory(connectionString);

                    UpdateStatus(parms, "Opening Database: " + database);

                    using (new OpenCloseWrapper(parms.Db))
                    {                        
                        // The data type is decided again for each database from the same term;
                        // BuildTableSql, BuildSqlParameters and FieldTypeMatchesSearchType all
                        // branch on it.
                        parms.DataType = DatabaseCommon.DetermineSearchDataType(parms.ForceStringSearch, parms.FromSearchTerm);
                        SearchTables(parms);
                    }
                }

                if (parms.Cancelled)
                    break;
            }

            // Matches is 0 for timeout and invalid-name results, so the row total counts only rows
            // actually returned.
            var totalRows = parms.Results.Sum(o => o.Matches);
            
            string statusText;

            if (parms.SchemaSearch)
                statusText = $"Finished. {parms.Results.Count} schema matches.";
            else
                statusText = $"Finished. {parms.Results.Count} tables matched. {totalRows} rows matched. ";            
           
            UpdateStatus(parms, statusText);
            UpdateProgress(parms, 100);
        }

        /// <summary>
        /// True when any table name matches any table include filter or, failing that, any column
        /// of any table matches any column include filter. Exclude filters play no part here;
        /// TableShouldBeSearched applies them per table later. Example: filter "cust%" and a table
        /// named "Customer" give true.
        /// </summary>
        private bool AnyTablesOrColumnsMatch(SearchParms parms)
        {
            //If there are no explicit filters then return true (search everything)
            if (!parms.TableIncludeFilter.Any() && !parms.ColumnIncludeFilter.Any())
                return true;

            bool tableFilterFound = false;

            foreach (string tableIncludeFilter in parms.TableIncludeFilter)
            {
                foreach (var table in parms.Tables)
                {
                    if (FilterMatch(table.TableName, tableIncludeFilter))
                    {
                        tableFilterFound = true;
                        break;
                    }
                }
            }

            if (tableFilterFound)
                return true;

            var matchFound = false;

            //Does the database have any filters?
            foreach (string columnIncludeFilter in parms.ColumnIncludeFilter)
            {
                foreach (var table in parms.Tables)
                {
                    foreach (var field in table.Fields)
                    {
                        if (FilterMatch(field.ColumnName, columnIncludeFilter))
                        {
                            matchFound = true;
                            break;
                        }
                    }
                }
            }

            if (matchFound)
                return true;

            return false;
        }

        /// <summary>
        /// Fills the cache for each database whose schema is not yet cached. A database whose
        /// connection or schema read throws is added to InvalidDatabases, and SearchDatabases skips
        /// it. Cancelled is checked only after a successful fetch, so databases already cached are
        /// passed over without a check.
        /// </summary>
        private void GetDatabaseSchema(SearchParms parms)
        {
            foreach (string database in parms.Databases)
            {
                string connection = BuildDatabaseSpecificConnectionString(parms.ConnectionString, database);
                var tables = _cacheLogic.LoadCache(connection);

                if (tables == null)
                {
                    DataHelper db = DatabaseCommon.DataHelperFactory(connection);

                    try
                    {
                        using (new OpenCloseWrapper(db))
                        {
                            UpdateStatus(parms, "Retrieving Database Schema: " + database);
                            tables = db.GetDatabaseTables();
                            // Saved under the database-specific connection string, the same key
                            // SearchDatabases later gives to LoadCache.
                            _cacheLogic.SaveCache(connection, tables);
                        }

                        if (parms.Cancelled)
                            break;
                    }
                    catch (Exception)
                    {
                        //Some databases will not let us connect and their schema
                        parms.InvalidDatabases.Add(database);                        
                    }                    
                }
            }
        }

        /// <summary>
        /// Change the database name in the connect string to the passed in database
        /// </summary>
        /// <param name="originalConnectionString"></param>
        /// <param name="database">Please note: This must be the actual SQL Server database name or you will need to use the database alias</param>
        /// <returns></returns>
        private string BuildDatabaseSpecificConnectionString(string originalConnectionString, string database)
        {
            //Do we already have a database in this connection string? If so then replace it
            string dbNameInConnectString = DatabaseCommon.GetDatabaseNameFromConnectionString(originalConnectionString);

            if (!string.IsNullOrEmpty(dbNameInConnectString))
            {
                // Replaces the "=name;" form, treating a string without a trailing semicolon as if
                // it had one. It also replaces every other value that equals the old name.
                bool hasEnding = originalConnectionString.EndsWith(";");
                // Example: "Server=s;Database=Old" becomes "Server=s;Database=Old;", the replace
                // gives "Server=s;Database=New;", and the added semicolon is cut off again.
                string withEnding = hasEnding ? originalConnectionString : originalConnectionString + ";";
                string replaced = withEnding.Replace("=" + dbNameInConnectString + ";", "=" + database + ";");
                return hasEnding ? replaced : replaced.Substring(0, replaced.Length - 1);
            }

            //The connection string does not have database in it so we will append it - make sure the connection string ends with a semicolon
            string ending = originalConnectionString;
            if (!originalConnectionString.EndsWith(";"))
                ending = ending + ";";
            
            // Example: "Server=s" becomes "Server=s;Database=New".
            return  ending  + "Database=" + database;
        }

        /// <summary>
        /// Adds one result for each table whose name matches the search term and one for each
        /// matching column, each with Matches = 1 and a description in SQL. Table include and
        /// exclude filters gate both kinds; ColumnIncludeFilter is not applied in this method.
        /// </summary>
        private void SearchSchema(SearchParms parms)
        {
            foreach (var table in parms.Tables)
            {
                if (!TableShouldBeSearched(table, parms))
                    continue;
                
                //Is this a match?
                if (FilterMatch(table.TableName, parms.FromSearchTerm))
                {
                    var result = new SearchResult();
                    result.Database = parms.Database;
                    result.Table = table.TableName;
                    result.Matches = 1;
                    result.SQL = "Table Name Match: " + table.TableName;
                    parms.Results.Add(result);
                }

                foreach (var field in table.Fields)
                {
                    //Is this a match?
                    if (FilterMatch(field.ColumnName, parms.FromSearchTerm))
                    {
                        string text = "Column Name Match: " + table.TableName + "." + field.ColumnName;
                        var result = new SearchResult();
                        result.Database = parms.Database;
                        result.Table = table.TableName;
                        result.Matches = 1;
                        result.SQL = text;

                        parms.Results.Add(result);
                    }
                }
            }
        }

        /// <summary>
        /// The table should be searched if it does not match an exclude filter and, when include filters are given, 
        /// matches one of them
        /// </summary>
        /// <param name="table"></param>
        /// <param name="parms"></param>
        /// <returns></returns>
        private bool TableShouldBeSearched(Table table, SearchParms parms)
        {
            // Exclusion wins: a table that matches both an exclude filter and an include filter is
            // skipped.
            if (parms.TableExcludeFilter.Any(filter => FilterMatch(table.TableName, filter)))
                return false;

            if (parms.TableIncludeFilter.Count > 0 && parms.TableIncludeFilter.Any(filter => FilterMatch(table.TableName, filter)) == false)
                return false;

            return true;
        }

        /// <summary>
        /// Case-insensitive match in which % has meaning only at either end. A leading-only or
        /// trailing-only % still tests for containment anywhere, so "%cust" and "cust%" both match
        /// "MyCustomerTable". A lone "%" trims to an empty string and matches every name. A % in
        /// the middle is compared literally, as part of an exact match.
        /// </summary>
        private bool FilterMatch(string value, string filter)
        {
            value = value.ToLower();
            filter = filter.ToLower();

            if (filter.StartsWith("%") && filter.EndsWith("%"))
            {                
                if (value.Contains(filter.TrimStart('%').TrimEnd('%')))
                    return true;

                return false;
            }

            if (filter.StartsWith("%"))
            {
                if (value.Contains(filter.TrimStart('%')))
                    return true;

                return false;
            }

            if (filter.EndsWith("%"))
            {
                if (value.Contains(filter.TrimEnd('%')))
                    return true;

                return false;
            }
            
            return value == filter;
        }

        /// <summary>
        /// Search for the existence of a single string in any column
        /// </summary>
        /// <param name="parms"></param>
        private void SearchTables(SearchParms parms)
        {
            int count = 0;

            foreach (var table in parms.Tables)
            {
                if (parms.Cancelled)
                    break;

                UpdateStatus(parms, $"Searching Table: {parms.Database}..{table.TableName}");                

                count += 1;
                // Decimal division avoids integer division, which would report 0 for every table
                // until the last one.
                decimal percent = (decimal) count/(decimal) parms.Tables.Count;
                int percentInt = (int) (percent*100);
                UpdateProgress(parms, percentInt);

                if (!TableShouldBeSearched(table, parms))
                    continue;

                // Skips tables where no column matches any column include filter, before any SQL
                // is built.
                if (!IsColumnIncluded(table, parms))
                    continue;

                SearchTable(parms, table);
            }
        }

        /// <summary>
        /// Search a single table for the match
        /// </summary>
        /// <param name="parms"></param>
        /// <param name="table"></param>
        private void SearchTable(SearchParms parms, Table table)
        {
            string sql = BuildTableSql(parms, table, false);

            //Why check for this? 
            //  1) Searching by date, then tables without a date will not have any SQL
            //  2) No columns in a table can be matched, in which case we will not have SQL                
            //  3) All columns in table are configured to be excluded
            if (string.IsNullOrEmpty(sql))
                return;

            string countSql = BuildCountSql(table);

            // The count comes from partition statistics, not a table scan. Empty tables are
            // skipped, and so are tables above IgnoreMaxRows when it is set, without running the
            // search query.
            long count = Convert.ToInt64(parms.Db.ExecuteScalar(countSql));

            if (count == 0 || (parms.IgnoreMaxRows != null && count > parms.IgnoreMaxRows.Value))
                return;

            string parameterSql = BuildTableSql(parms, table, true);
            // Parameter values come from the search terms and DataType; the date-range pair is
            // added only if parameterSql names it.
            Dictionary<string, object> parms2 = BuildSqlParameters(parms, parameterSql);
            
            try
            {
                // The result keeps the literal SQL text, not the parameterized query that actually
                // ran.
                DataTable dt = parms.Db.GetDataTable(parameterSql, parms2);

                //Matches
                if (dt.Rows.Count > 0)
                    AddResult(parms, table, dt, sql);
            }
            catch (SqlException ex)
            {                
                if (ex.Message.Contains("Timeout"))
                    AddTimeoutResult(parms, table, sql);
                else if (ex.Message.ToLower().Contains("invalid column name"))
                    AddInvalidColumnNameResult(parms, table, ex, sql);
                else if (ex.Message.ToLower().Contains("invalid object name"))
                    AddInvalidTableNameResult(parms, table, ex, sql);
                else
                    throw;
            }   
        }

        /// <summary>
        /// Records a zero-match result with an empty TableResult, so the table still appears in the
        /// grid with the error message and the query.
        /// </summary>
        private static void AddInvalidColumnNameResult(SearchParms parms, Table table, SqlException ex, string sql)
        {
            parms.Results.Add(new SearchResult
            {
                Database = parms.Database,
                Matches = 0,
                SQL = "Could not find column.  Try clicking Clear Schema Cache. " + ex.Message + " " + sql,
                Table = table.TableName,
                TableResult = new DataTable()
            });

            if (parms.Grid != null)
            {
                // Setting DataSource to a fresh empty list and then back makes the grid rebind,
                // because Results is the same list instance every time.
                parms.Grid.DataSource = new List<SearchResult>();
                parms.Grid.DataSource = parms.Results;
            }
        }

        private static void AddInvalidTableNameResult(SearchParms parms, Table table, SqlException ex, string sql)
        {
            parms.Results.Add(new SearchResult
            {
                Database = parms.Database,
                Matches = 0,
                SQL = "Could not find table.  Try clicking Clear Schema Cache. " + ex.Message + " " + sql,
                Table = table.TableName,
                TableResult = new DataTable()
            });

            if (parms.Grid != null)
            {
                parms.Grid.DataSource = new List<SearchResult>();
                parms.Grid.DataSource = parms.Results;
            }
        }

        /// <summary>
        /// Same shape as the other error results, with advice to narrow the search by date range.
        /// </summary>
        private static void AddTimeoutResult(SearchParms parms, Table table, string sql)
        {
            parms.Results.Add(new SearchResult
            {
                Database = parms.Database,
                Matches = 0,
                SQL = "Timeout error! Search with a date range. " + sql,
                Table = table.TableName,
                TableResult = new DataTable()
            });

            if (parms.Grid != null)
            {
                parms.Grid.DataSource = new List<SearchResult>();
                parms.Grid.DataSource = parms.Results;
            }
        }

        /// <summary>
        /// Matches is the number of rows returned, which TopRows caps when it is set.
        /// </summary>
        private static void AddResult(SearchParms parms, Table table, DataTable dt, string sql)
        {
            parms.Results.Add(new SearchResult
            {
                Database = parms.Database,
                Matches = dt.Rows.Count,
                SQL = sql,
                Table = table.TableName,
                TableResult = dt
            });

            //This forces the binder to refresh
            if (parms.Grid != null)
            {
                parms.Grid.DataSource = new List<SearchResult>();
                parms.Grid.DataSource = parms.Results;
            }        
        }

        /// <summary>
        /// Converts the string search terms into typed values for the parameterized WHERE clauses,
        /// following DataType. A term that cannot be parsed throws from Convert and is not caught
        /// here.
        /// </summary>
        private Dictionary<string, object> BuildSqlParameters(SearchParms parms, string sql)
        {
            var parameterDictionary = new Dictionary<string, object>();

            switch (parms.DataType)
            {
                case SearchDataType.Date:
                    DateTime fromDate  = Convert.ToDateTime(parms.FromSearchTerm);
                    parameterDictionary.Add("@FromSearchTerm", fromDate);

                    if (!String.IsNullOrEmpty(parms.ToSearchTerm))
                    {
                        //User may not have passed 23:59 for To Date, make sure they did
                        DateTime toDate = Convert.ToDateTime(parms.ToSearchTerm);

                        //If time was not specified, pad it with 23:59:59:997
                        if (toDate.Date == toDate)
                            toDate = toDate.AddDays(1).AddMilliseconds(-1);

                        parameterDictionary.Add("@ToSearchTerm", toDate);
                    }
                    else
                    {
                        // With no To term the range spans 24 hours less 1 ms from the From value;
                        // a From at midnight covers exactly that day.
                        DateTime toDate = fromDate.AddDays(1).AddMilliseconds(-1);
                        parameterDictionary.Add("@ToSearchTerm", toDate);
                    }
                    break;

                case SearchDataType.Integer:
                    parameterDictionary.Add("@FromSearchTerm", Convert.ToInt64(parms.FromSearchTerm));
                    // @ToSearchTerm is added under the same condition that makes
                    // AppendParameterMatch write a range, so placeholders and parameters stay in
                    // step.
                    if (!String.IsNullOrEmpty(parms.ToSearchTerm) && parms.FromSearchTerm != parms.ToSearchTerm)
                        parameterDictionary.Add("@ToSearchTerm", Convert.ToInt64(parms.ToSearchTerm));
                    break;

                case SearchDataType.Real:
                    parameterDictionary.Add("@FromSearchTerm", Convert.ToDecimal(parms.FromSearchTerm));
                    if (!String.IsNullOrEmpty(parms.ToSearchTerm) && parms.FromSearchTerm != parms.ToSearchTerm)
                        parameterDictionary.Add("@ToSearchTerm", Convert.ToDecimal(parms.ToSearchTerm));
                    break;

                // String terms pass through unchanged, % included, so LIKE sees the user's
                // wildcards.
                case SearchDataType.String:
                    parameterDictionary.Add("@FromSearchTerm", parms.FromSearchTerm);
                    break;

                default:
                    throw new NotSupportedException("Unknown SearchDataType: " + parms.DataType);                    
            }            

            // The date pair is added only when the SQL names it, which happens only when
            // AddDateRangeFilter found date columns; that method has already filled ToDate if it
            // was missing.
            if (parms.FromDate != null && parms.ToDate != null)
            {
                if (sql.Contains("@FromDate") && sql.Contains("@ToDate"))
                {
                    parameterDictionary.Add("@FromDate", parms.FromDate.Value);
                    parameterDictionary.Add("@ToDate", parms.ToDate.Value);    
                }
            }

            return parameterDictionary;
        }

        /// <summary>
        /// Check to see if this table matches our include filter
        /// </summary>
        /// <param name="table"></param>
        /// <param name="parms"></param>
        /// <returns></returns>
        private bool IsColumnIncluded(Table table, SearchParms parms)
        {
            if (parms.ColumnIncludeFilter.Count == 0)
                return true;

            foreach (string columnIncludeFilter in parms.ColumnIncludeFilter)
            {
                foreach (var field in table.Fields)
                {
                    if (FilterMatch(field.ColumnName, columnIncludeFilter))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Check to see if this field matches our include filter
        /// </summary>
        /// <param name="field"></param>
        /// <param name="parms"></param>
        /// <returns></returns>
        private bool IsColumnIncluded(Field field, SearchParms parms)
        {
            if (parms.ColumnIncludeFilter.Count == 0)
                return true;

            foreach (string columnIncludeFilter in parms.ColumnIncludeFilter)
            {
                if (FilterMatch(field.ColumnName, columnIncludeFilter))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Sums row_count over the heap (index_id 0) or clustered index (index_id 1) rows in
        /// sys.dm_db_partition_stats, so no table scan is needed; COALESCE gives 0 when OBJECT_ID
        /// finds nothing to sum. Single quotes in the name are doubled before it is embedded.
        /// </summary>
        private string BuildCountSql(Table table)
        {
            const string countSql = @"SELECT COALESCE(SUM (row_count),0)
FROM sys.dm_db_partition_stats
WHERE object_id=OBJECT_ID('{0}')   
AND (index_id=0 or index_id=1);";

            string sql = string.Format(countSql, table.TableName.Replace("'","''"));

            return sql;
        }
    
        /// <summary>
        /// Build all the SQL for a single table
        /// </summary>
        /// <param name="parms"></param>
        /// <param name="table"></param>
        /// <param name="parameterized">True to replace user values with parameterized ones</param>
        /// <returns></returns>
        private string BuildTableSql(SearchParms parms, Table table, bool parameterized)
        {
            bool hasMatch = false;

            var sbSql = new StringBuilder();

            if (parms.TopRows != null && parms.TopRows > 0)
                sbSql.AppendFormat("select top {0}{1} * ", parms.TopRows.Value, Environment.NewLine);
            else
                sbSql.AppendLine("select * ");

            sbSql.AppendFormat("from {0}..{1} ", parms.Database, table.GetFullTableName(parms.Db.Provider));

            //For SQL Server - Add a hint not to lock the table while we search
            if (typeof(KellermanSoftware.NetDataAccessLayer.Providers.SqlServerProvider).Name == parms.Db.Provider.GetType().Name)
                sbSql.Append("(nolock) ");

            sbSql.AppendLine();

            //Build a filter for each column
            foreach (var tableField in table.Fields)
            {
                //Column filter
                if (!IsColumnIncluded(tableField, parms))
                    continue;
                
                if (!FieldTypeMatchesSearchType(tableField, parms))
                    continue;

                //If user is searching on wild card - search on all columns
                //If exact search (no wild cards) then ignore long text columns
                //Empty or Null search term with wildcard - ignore long text columns                
                if (!parms.FromSearchTerm.Contains("%") && tableField.IsLongText)
                    continue;
                
                // For string searches, MaxColumnLength (when set) drops columns whose Length
                // exceeds it.
                if (parms.DataType == SearchDataType.String && parms.MaxColumnLength != null && tableField.Length > parms.MaxColumnLength.Value)
                    continue;

                // A string column shorter than the term's text without % can never match it, so it is skipped.
                if (parms.DataType == SearchDataType.String && tableField.Length < parms.FromSearchTerm.Replace("%", "").Length)
                    continue;

                // The first qualifying column opens the WHERE clause and each later one is ORed
                // on, so a row matches when any column matches.
                if (!hasMatch)
                    sbSql.Append("WHERE ");
                else
                    sbSql.AppendFormat("OR ");
                
                if (parameterized)
                    AppendParameterMatch(parms, sbSql, tableField);
                else
                    AppendColumnMatch(parms, sbSql, tableField);

                hasMatch = true;
            }

            if (hasMatch)
            {
                // The date filter is added only when some column test was written, because it
                // rewrites the WHERE built above.
                AddDateRangeFilter(parms, sbSql, table, parameterized);
                return sbSql.ToString();
            }
            
            return string.Empty;
        }

        private void AddDateRangeFilter(SearchParms parms, StringBuilder sbSql, Table table, bool parameterized)
        {
            if (parms.FromDate == null)
                return;

            var dateFields = table.Fields.Where(IsDateField).ToList();

            if (dateFields.Count == 0)
                return;

            // A missing or equal ToDate becomes the end of FromDate's day and is written back to
            // parms, so it persists for later tables and databases.
            if (parms.ToDate == null || parms.ToDate == parms.FromDate)
                parms.ToDate = parms.FromDate.Value.Date.AddDays(1).AddMilliseconds(-1);

            // Wrapping the ORed column tests in parentheses keeps the AND below from binding only
            // to the last test.
            sbSql.Replace("WHERE ", "WHERE (");
            sbSql.AppendLine(")");
            sbSql.Append("AND (");

            bool first = true;

            foreach (var field in dateFields)
            {
                if (!first)
                    sbSql.Append("OR ");

                //This will only be on the first match
                first = false;

                if (parameterized)            
                    sbSql.AppendFormat("([{0}] >= @FromDate AND [{0}] <= @ToDate){1}", field.ColumnName, Environment.NewLine);
                else
                    sbSql.AppendFormat("([{0}] >= '{1}' AND [{0}] <= '{2}'){3}", field.ColumnName, SqlFormattedDate(parms.FromDate.Value), SqlFormattedDate(parms.ToDate.Value), Environment.NewLine);            
            }

            sbSql.AppendLine(")");
        }

        /// <summary>
        /// Writes one column test with placeholders that BuildSqlParameters fills, choosing LIKE,
        /// equality or range in the same way as AppendColumnMatch. For string searches, any % in
        /// the term selects LIKE and otherwise equality is used.
        /// </summary>
        private void AppendParameterMatch(SearchParms parms, StringBuilder sbSql, Field tableField)
        {
            if (parms.FromSearchTerm.Contains("%") && parms.DataType == SearchDataType.String)
                sbSql.AppendFormat("[{0}] like @FromSearchTerm{1}", tableField.ColumnName, Environment.NewLine);                
            else if (parms.DataType == SearchDataType.String)
                sbSql.AppendFormat("[{0}] = @FromSearchTerm{1}", tableField.ColumnName, Environment.NewLine);                
            else if (parms.DataType == SearchDataType.Date)
                sbSql.AppendFormat("([{0}] >= @FromSearchTerm AND [{0}] <= @ToSearchTerm){1}", tableField.ColumnName, Environment.NewLine);     
            else if (parms.DataType == SearchDataType.Integer || parms.DataType == SearchDataType.Real)
            {

                // A missing To term, or one equal to From, gives an equality test, and
                // BuildSqlParameters then adds no @ToSearchTerm.
                if (String.IsNullOrEmpty(parms.ToSearchTerm) || parms.FromSearchTerm == parms.ToSearchTerm)
                    sbSql.AppendFormat("[{0}] = @FromSearchTerm{1}", tableField.ColumnName, Environment.NewLine);
                else
                    sbSql.AppendFormat("([{0}] >= @FromSearchTerm AND [{0}] <= @ToSearchTerm){1}", tableField.ColumnName, Environment.NewLine);            
            }
        }

        /// <summary>
        /// Only Date, DateTime and DateTime2 count as date columns; other DbTypes such as
        /// DateTimeOffset or Time do not.
        /// </summary>
        private bool IsDateField(Field tableField)
        {
            if (tableField.DatabaseType == DbType.Date ||
                tableField.DatabaseType == DbType.DateTime ||
                tableField.DatabaseType == DbType.DateTime2)
                return true;

            return false;
        }

        /// <summary>
        /// Literal counterpart used for the SQL shown with results. String terms have their single
        /// quotes doubled; numeric terms are written exactly as typed.
        /// </summary>
        private void AppendColumnMatch(SearchParms parms, StringBuilder sbSql, Field tableField)
        {
            if (parms.FromSearchTerm.Contains("%") && parms.DataType == SearchDataType.String)
                sbSql.AppendFormat("[{0}] like '{1}'{2}", tableField.ColumnName, parms.FromSearchTerm.Replace("'","''"), Environment.NewLine);                
            else if (parms.DataType == SearchDataType.String)
                sbSql.AppendFormat("[{0}] = '{1}'{2}", tableField.ColumnName, parms.FromSearchTerm.Replace("'", "''"), Environment.NewLine);
            else if (parms.DataType == SearchDataType.Date)
            {
                DateTime fromSearchTerm = Convert.ToDateTime(parms.FromSearchTerm);

                // Example: a single term at 10:00 gives a range from 10:00 through 23:59:59.999 of
                // that day, since toDate is built from the date part while the lower bound keeps
                // the time.
                if (String.IsNullOrEmpty(parms.ToSearchTerm) || parms.FromSearchTerm == parms.ToSearchTerm)
                {
                    //Convert this to a date range                                        
                    DateTime fromDate = fromSearchTerm.Date;
                    DateTime toDate = fromDate.AddDays(1).AddMilliseconds(-1);

                    sbSql.AppendFormat("([{0}] >= '{1}' AND [{0}] <= '{2}'){3}", tableField.ColumnName, SqlFormattedDate(fromSearchTerm), SqlFormattedDate(toDate), Environment.NewLine);
                }
                else
                {
                    DateTime toSearchTerm = Convert.ToDateTime(parms.ToSearchTerm);

                    //Check to see if no time was specified in the To date
                    if (toSearchTerm.Date == toSearchTerm)
                        toSearchTerm = toSearchTerm.AddDays(1).AddMilliseconds(-1);

                    sbSql.AppendFormat("([{0}] >= '{1}' AND [{0}] <= '{2}'){3}", tableField.ColumnName, SqlFormattedDate(fromSearchTerm), SqlFormattedDate(toSearchTerm), Environment.NewLine);                    
                }                
            }
            else if (parms.DataType == SearchDataType.Integer || parms.DataType == SearchDataType.Real)
            {
                
                if (String.IsNullOrEmpty(parms.ToSearchTerm) || parms.FromSearchTerm == parms.ToSearchTerm)
                    sbSql.AppendFormat("[{0}] = {1}{2}", tableField.ColumnName, parms.FromSearchTerm, Environment.NewLine);
                else
                    sbSql.AppendFormat("([{0}] >= {1} AND [{0}] <= {2}){3}", tableField.ColumnName, parms.FromSearchTerm, parms.ToSearchTerm, Environment.NewLine);            
            }
        }

        /// <summary>
        /// Writes dates as year-month-day hour:minute:second.millisecond for the literal SQL.
        /// </summary>
        private string SqlFormattedDate(DateTime date)
        {
            return date.ToString("yyyy-MM-dd HH:mm:ss.fff");
        }

        /// <summary>
        /// Check whether the type of the field can hold the kind of value being searched for
        /// </summary>
        /// <param name="tableField"></param>
        /// <param name="parms"></param>
        /// <returns></returns>
        private bool FieldTypeMatchesSearchType(Field tableField, SearchParms parms)
        {
            //Are we only searching primary keys?
            if (parms.PrimaryKeysOnly && !tableField.IsPrimaryKey)
                return false;
            
            if (parms.DataType == SearchDataType.String)
            {
                if (tableField.DatabaseType == DbType.AnsiString ||
                    tableField.DatabaseType == DbType.String ||
                    tableField.DatabaseType == DbType.AnsiStringFixedLength ||
                    tableField.DatabaseType == DbType.StringFixedLength)
                    return true;
            }

            if (parms.DataType == SearchDataType.Date && IsDateField(tableField))
            {
                return true;
            }

            if (parms.DataType == SearchDataType.Integer)
            {
                if (tableField.DatabaseType == DbType.Int16 ||
                    tableField.DatabaseType == DbType.Int32 ||
                    tableField.DatabaseType == DbType.Int64 ||
                    tableField.DatabaseType == DbType.UInt16 ||
                    tableField.DatabaseType == DbType.UInt32 ||
                    tableField.DatabaseType == DbType.UInt64)
                    return true;
            }

            if (parms.DataType == SearchDataType.Real)
            {
                if (tableField.DatabaseType == DbType.Currency ||
                    tableField.DatabaseType == DbType.Decimal ||
                    tableField.DatabaseType == DbType.Double ||
                    tableField.DatabaseType == DbType.Single)
                    return true;
            }            

            return false;
        }
    }
    
}
