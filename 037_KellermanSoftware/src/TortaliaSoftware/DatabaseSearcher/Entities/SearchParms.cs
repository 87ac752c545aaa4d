/*
 * Gathers what one search run needs and what it produces: connection and database targets, search
 * terms and filters, limits, progress counters, results and the user's current selection. It also
 * holds a WinForms status label, progress bar and grid, so the code running the search can report
 * progress through them. The constructor creates only the filter, database, result and
 * invalid-database lists and the log. Tables, SelectedRows and SelectedPrimaryKeys stay null until
 * assigned.
 */
using TortaliaSoftware.NetDataAccessLayer;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace TortaliaSoftware.DatabaseSearcher.Entities
{
    public class SearchParms
    {
        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public int TotalTables { get; set; }

        public long TotalRecords { get; set; }

        public List<Table> Tables { get; set; }

        public DataHelper Db { get; set; }

        public string Database { get; set; }

        public string FromSearchTerm { get; set; }

        public string ToSearchTerm { get; set; }

        /// <summary>
        /// FromDate and ToDate are nullable, so an unset bound is distinct from any real date.
        /// </summary>
        public DateTime? FromDate { get; set; }

        public DateTime? ToDate { get; set; }

        public bool SchemaSearch { get; set; }

        public bool ForceStringSearch { get; set; }

        public bool Cancelled { get; set; }

        public List<string> TableIncludeFilter { get; set; }

        public List<string> TableExcludeFilter { get; set; }

        public List<string> ColumnIncludeFilter { get; set; }

        /// <summary>
        /// IgnoreMaxRows, TopRows and MaxColumnLength are nullable, so each limit can be left
        /// unset.
        /// </summary>
        public long? IgnoreMaxRows { get; set; }

        public int? TopRows { get; set; }

        public int? MaxColumnLength { get; set; }
     
        public List<string> Databases { get; set; }

        public bool PrimaryKeysOnly { get; set; }

        public SearchDataType DataType { get; set; }

        public List<SearchResult> Results { get; set; }

        /// <summary>
        /// These UI controls are internal, so only code in this assembly can reach them.
        /// </summary>
        internal ToolStripStatusLabel Status { get; set; }

        internal ToolStripProgressBar Progress { get; set; }

        internal DataGridView Grid { get; set; }

        public List<String> InvalidDatabases { get; set; }

        public string ConnectionName { get; set; }

        public Table SelectedTable { get; set; }

        public SearchResult SelectedSearchResult { get; set; }

        public string SelectedDatabase { get; set; }

        public List<int> SelectedRows { get; set; }

        public List<String> SelectedPrimaryKeys { get; set; }
     
        public StringBuilder ProcessLog { get; set; }

        public SearchParms()
        {
            TableIncludeFilter = new List<string>();
            TableExcludeFilter = new List<string>();
            ColumnIncludeFilter = new List<string>();
            Databases = new List<string>();
            Results = new List<SearchResult>();
            InvalidDatabases = new List<string>();
            ProcessLog = new StringBuilder();
        }

    }
}
