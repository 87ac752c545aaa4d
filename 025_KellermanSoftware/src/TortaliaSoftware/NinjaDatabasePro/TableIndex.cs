/*
 * Groups a table's indexes under one Id and reports or sets their dirty state as a whole.
 */
using System.Collections.Generic;
using System.Linq;

namespace TortaliaSoftware.NinjaDatabasePro
{
    public class TableIndex
    {
        public long Id { get; set; }
        public List<IIndex> Indexes = new List<IIndex>();

        /// <summary>
        /// The getter is true if any index is dirty, and false for an empty list. The setter pushes
        /// the same value to every index.
        /// </summary>
        [IgnoreColumn]
        public bool IsDirty
        {
            get { return Indexes.Any(o => o.IsDirty); }

            set
            {
                foreach (var index in Indexes)
                {
                    index.IsDirty = value;
                }
            }
        }
    }
}
