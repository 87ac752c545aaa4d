/*
 * Holds the search screen settings and the saved connection list as plain properties. The
 * constructor seeds every field so nothing starts null, and the numeric limits are kept as text.
 */
using System.Collections.Generic;

namespace TortaliaSoftware.DatabaseSearcher.Entities
{
    public class Config
    {
        /// <summary>
        /// Every string starts empty rather than null and the connection list starts empty, so code
        /// reading a new Config needs no null checks.
        /// </summary>
        public Config()
        {
            Connections = new List<ConnectionEntity>();
            txtFrom = string.Empty;
            txtTo = string.Empty;
            txtFromDate = string.Empty;
            txtToDate = string.Empty;
            txtExcludeTableNames = string.Empty;
            txtMatchTableNames = string.Empty;
            txtMatchColumnNames = string.Empty;
            // Numeric limits are stored as strings, so callers must parse them; the defaults are
            // 8000, 10000000 and 100.
            txtMaxColumnLength = "8000";
            txtIgnoreMaxTableRows = "10000000";
            txtTopResult = "100";
            chkForceStringSearch = false;
            chkPrimaryKeySearch = false;
            chkSchemaSearch = false;
            selectedConnectionName = string.Empty;
        }

        public List<ConnectionEntity> Connections { get; set; }

        public string selectedConnectionName { get; set; }

        public string txtFrom { get; set; }

        public string txtTo { get; set; }

        public string txtFromDate { get; set; }

        public string txtToDate { get; set; }

        public string txtExcludeTableNames { get; set; }

        public string txtMatchTableNames { get; set; }

        public string txtMatchColumnNames { get; set; }

        public string txtMaxColumnLength { get; set; }

        public string txtIgnoreMaxTableRows { get; set; }

        public string txtTopResult { get; set; }

        public bool chkForceStringSearch { get; set; }

        public bool chkPrimaryKeySearch { get; set; }

        public bool chkSchemaSearch { get; set; }
    }
}
