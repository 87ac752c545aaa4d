using System;

namespace TortaliaSoftware.NetDataAccessLayer
{
    [Serializable]
    public  class IndexColumn
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public IndexColumn()
        {
            // Columns default to ascending unless set otherwise.
            IsAscending = true;
        }

        /// <summary>
        /// The name of the column 
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// True if the column is ascending
        /// </summary>
        public bool IsAscending { get; set; }
    }
}
