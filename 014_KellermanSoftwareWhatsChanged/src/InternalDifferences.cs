/*
 * Groups the mutable state of a source-versus-destination comparison: DiffIn and DiffOut lists per
 * side, an index and find position per side, and a difference count.
 */
using System.Collections.Generic;

namespace KellermanSoftware.WhatsChanged
{
    internal class InternalDifferences
    {
        public InternalDifferences()
        {
            SourceOut = new List<DiffOut>();
            DestOut = new List<DiffOut>();

            Differences = 0;
            SourceIndex = 0;
            DestIndex = 0;

            // Find positions start at -1, outside any list index range.
            FindSource = -1;
            FindDest = -1;
        }

        public int SourceIndex { get; set; }
        public int DestIndex { get; set; }

        public int FindSource { get; set; }
        public int FindDest { get; set; }
        public int Differences { get; set; }
        /// <summary>
        /// Not set by the constructor; null until assigned.
        /// </summary>
        public List<DiffIn> SourceIn { get; set; }
        public List<DiffIn> DestIn { get; set; }
        public List<DiffOut> SourceOut { get; set; }
        public List<DiffOut> DestOut { get; set; }
    }
}
