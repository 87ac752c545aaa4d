/*
 * Records the kind of a block with its length and position. The constructor fixes these values and
 * the getter methods read them. Values are stored as given, with no range checks. A nested holder
 * carries a MemoryStream field.
 */
using System.IO;

namespace Caching
{
    internal sealed class StorageEntry
    {
        private BlockKind area;
        private long length;
        private long position;

        public StorageEntry(BlockKind area, long length, long position)
        {
            this.area = area;
            this.length = length;
            this.position = position;
        }

        public BlockKind GetArea()
        {
            return area;
        }

        public long GetLength()
        {
            return length;
        }

        public long GetPosition()
        {
            return position;
        }

        internal sealed class PayloadHolder
        {
            internal MemoryStream Stream;
        }
    }
}
