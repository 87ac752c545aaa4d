/*
 * Holds the indexes stored for one table and reports whether any of them is dirty.
 */
using System.Collections.Generic;
using System.Linq;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    ///     The indexes stored for a table.
    /// </summary>
    public class TableIndex
    {
        public long Id { get; set; }

        public List<IIndex> Indexes = new List<IIndex>();

        /// <summary>
        /// Reads true when any index is dirty, so an empty list reads as clean; setting writes the
        /// same value to every index.
        /// </summary>
        [IgnoreColumn]
        public bool IsDirty
        {
            get
            {
                return Indexes.Any(m => m.IsDirty);
            }
            set
            {
                foreach (var index in Indexes) index.IsDirty = value;
            }
        }
    }
}
