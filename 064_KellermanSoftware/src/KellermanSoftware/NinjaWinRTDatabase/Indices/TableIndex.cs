using System.Collections.Generic;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using System.Security;
using System.Linq;

namespace KellermanSoftware.NinjaWinRTDatabase.Indices
{
    /// <summary>
    /// Groups the indexes kept for one record type so they can be stored and flagged together.
    /// </summary>
    public class TableIndex
    {
        //Parameterless constructor for serialization
        public TableIndex()
        {

            Indices = new List<IIndex>();
        }

        /// <summary>
        /// The primary key
        /// </summary>
        public long Id { set; get; }

        /// <summary>
        /// A list of indices
        /// </summary>
        public List<IIndex> Indices { set; get; }

        /// <summary>
        /// Are any of the indices dirty?
        /// </summary>
        [IgnoreColumn]
        public bool IsDirty
        {
            get
            {
                // True if any single index has unsaved changes; false when the list is empty.
                return Indices.Any(p => p.IsDirty);
            }
            set
            {

                // Writing pushes the flag to every index, so setting false after a save clears
                // them all at once.
                foreach (var item in Indices)
                    item.IsDirty = value;

            }
        }
    }
}
