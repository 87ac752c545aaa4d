using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TortaliaSoftware.NetDataAccessLayer
{
    [Serializable]
    public class Index
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public Index()
        {
            // Starts with an empty list so callers can add columns without a null check.
            IndexColumns = new List<IndexColumn>();
        }

        /// <summary>
        /// The name of the index
        /// </summary>
        public string IndexName { get; set; }

        /// <summary>
        /// True if the index is unique
        /// </summary>
        public bool IsUnique { get; set; }

        /// <summary>
        /// Any additional where clause
        /// </summary>
        public string WhereClause { get; set; }

        /// <summary>
        /// A list of columns for a multi-column index
        /// </summary>
        public List<IndexColumn> IndexColumns { get; set; }

        /// <summary>
        /// True if this is a column level index
        /// </summary>
        public bool IsColumnIndex { get; set; }

    }
}
