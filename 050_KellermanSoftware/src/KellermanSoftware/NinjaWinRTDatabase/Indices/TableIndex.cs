using System.Collections.Generic;
using System.Linq;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;

namespace KellermanSoftware.NinjaWinRTDatabase.Indices
{
    /// <summary>
    /// Table level index
    /// </summary>
    public class TableIndex
    {
	    /// <summary>
        /// Indentifier for the database
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Keeps track of indicies
        /// </summary>
        public List<IIndex> Indices { get; set; }

        /// <summary>
        /// Determines if the db is dirty
        /// </summary>
        [IgnoreColumn]
        public bool IsDirty
        {
            // Setting false marks every index as saved. Setting true marks all of them dirty, not
            // only the changed ones.
            set
            {
                foreach (var index in Indices)
                {
                    index.IsDirty = value;
                }
            }
            // Dirty if any single index is dirty. With no indices this is false.
            get { return Indices.Any(x => x.IsDirty); }
        }

        /// <summary>
        /// Default ctor
        /// </summary>
        public TableIndex()
        {
            Indices = new List<IIndex>();
        }
    }
}
