/*
 * Carries every input, per-database working value and output of a search through SearchLogic,
 * which reads and overwrites it in place. The constructor creates the filter, database, result and
 * invalid-database lists empty, so callers add to them. Tables, Db, Database and DataType are set
 * by SearchLogic for each database. The internal Status, Progress and Grid controls are optional;
 * when Status or Progress is null, that output goes to the console.
 */
using System;
using System.Collections.Generic;
using KellermanSoftware.NetDataAccessLayer;
using System.Windows.Forms;

namespace KellermanSoftware.DatabaseSearcher
{
    public class SearchParms
    {
        public List<Table> Tables { get; set; }
        public DataHelper Db { get; set; }
        public string Database { get; set; }
        public string ConnectionString { get; set; }
        public string FromSearchTerm { get; set; }
        public string ToSearchTerm { get; set; }
        public DateTime? FromDate { get; set; }
        /// <summary>
        /// SearchLogic fills ToDate from FromDate when it is missing and date columns exist.
        /// </summary>
        public DateTime? ToDate { get; set; }
        public bool SchemaSearch { get; set; }
        public bool ForceStringSearch { get; set; }
        public bool Cancelled { get; set; }
        //The user should be searching by wildcards or it will be an exact search
        public List<string> TableIncludeFilter { get; set; }
        public List<string> TableExcludeFilter { get; set; }
        public List<string> ColumnIncludeFilter { get; set; }
        /// <summary>
        /// Tables whose row count exceeds IgnoreMaxRows are skipped.
        /// </summary>
        public long? IgnoreMaxRows { get; set; }
        /// <summary>
        /// When positive, TopRows caps the rows returned per table.
        /// </summary>
        public int? TopRows { get; set; }
        public int? MaxColumnLength { get; set; }
        public List<string> Databases { get; set; }
        public bool PrimaryKeysOnly { get; set; }
        public SearchDataType DataType { get; set; }

        public List<SearchResult> Results { get; set; }
        internal ToolStripStatusLabel Status { get; set; }
        internal ToolStripProgressBar Progress { get; set; }
        internal DataGridView Grid { get; set; }
        public List<string> InvalidDatabases { get; set; }
        
        public SearchParms()
        {
            TableIncludeFilter = new List<string>();
            TableExcludeFilter = new List<string>();
            ColumnIncludeFilter = new List<string>();
            Databases = new List<string>();
            Results = new List<SearchResult>();
            InvalidDatabases = new List<string>();
        }
    }
}
