using System.Collections.Generic;
using System.Linq;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// This class keeps track of the Indexes on the database regardless of type
    /// </summary>
    public class TableIndex
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TableIndex()
        {
           
        }

        /// <summary>
        /// Id of the database cell
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// List of indexes on the database
        /// </summary>
        public List<IIndex> Indexes = new List<IIndex>();

        /// <summary>
        /// Indicates if we need to update the disk
        /// </summary>
        [IgnoreColumn()]
        public bool IsDirty
        {
            get
            {
                // One dirty index is enough to mark the whole set as needing a write; an empty
                // list reads as clean.
                return Indexes.Any(x => x.IsDirty == true);
                
            }
            set
            {
                // Setting the flag pushes the same value to every index, so setting false marks
                // all of them clean at once. With an empty list it does nothing, and IsDirty still
                // reads false afterwards.
                foreach (object item in Indexes)
                {
                    var index = item as IIndex;
                    index.IsDirty = value;
                }
            }
        }
    }
}
