using System.Collections.Generic;
using System.Linq;
using App.Indexing;


#pragma warning disable 1591

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// This class tracks the indexes on a per table level
    /// </summary>
    public class TableIndex
    {
        /// <summary>
        /// Holds the ID for this index
        /// </summary>
        private TableDefinition.IdHolder _idHolder;

        /// <summary>
        /// The ID for this index
        /// </summary>
        public long Id
        {
            // The ID lives in a separate holder object, so the getter and setter read and write
            // its field rather than a field of this class.
            get { return _idHolder.Value; }
            set { _idHolder.Value = value; }
        }

        /// <summary>
        /// A list of the indexes for this table
        /// </summary>
        public List<IIndex> Indexes;

        /// <summary>
        /// Determines if the index is dirty
        /// </summary>
        [IgnoreColumn()]
        public bool IsDirty
        {
            // An empty index list reports false, so a table with no indexes never counts as dirty.
            get { return Indexes.Any(x => x.IsDirty); }
            set
            {
                // Setting the flag pushes the same value to every index, so setting false marks
                // all of them clean at once.
                foreach (var o in Indexes)
                {
                    (o as IIndex).IsDirty = value;
                }
            }
        }

        /// <summary>
        /// The constructor
        /// </summary>
        public TableIndex()
        {
            // The holder must exist before Id is read or set, because both accessors dereference
            // it.
            _idHolder = new TableDefinition.IdHolder();
            Indexes = new List<IIndex>();
        }
    }

}
#pragma warning restore 1591
