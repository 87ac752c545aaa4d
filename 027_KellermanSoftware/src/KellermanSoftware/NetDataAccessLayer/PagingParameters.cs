using System.Collections.Generic;

namespace KellermanSoftware.NetDataAccessLayer
{
    /// <summary>
    /// One page of a table. PageNumber starts at 1; WhereClause and OrderByClause hold their
    /// keywords (WHERE ..., ORDER BY ...).
    /// </summary>
    public class PagingParameters
    {
        public PagingParameters()
        {
            PageNumber = 1;
            PageSize = 10;
            Parameters = new Dictionary<string, object>();
        }

        public string TableName { get; set; }
        public string PrimaryKeyName { get; set; }
        public string WhereClause { get; set; }
        public Dictionary<string, object> Parameters { get; set; }
        public string OrderByClause { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
    }
}
