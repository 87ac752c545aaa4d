using System.ComponentModel;
using System.Data;

namespace KellermanSoftware.DatabaseSearcher
{
    public class SearchResult
    {
        public SearchResult()
        {

        }

        public string Database { get; set; }
        public string Table { get; set; }
        /// <summary>
        /// Zero on rows that report a timeout or a missing column or table.
        /// </summary>
        public int Matches { get; set; }
        public string SQL { get; set; }

        /// <summary>
        /// Hidden from the grid columns; holds the matched rows.
        /// </summary>
        [Browsable(false)]
        public DataTable TableResult { get; set; }
    }
}
