/*
 * Holds one link between a parent row and a child row, each named by a table id and a long primary
 * key value, plus an offset for each side.
 */
namespace KellermanSoftware.NinjaWinRTDatabase
{
    internal sealed class ForeignKey
    {
        /// <summary>
        /// Offsets default to 0, so a link can be built from ids and keys alone.
        /// </summary>
        public ForeignKey(int parentTableId, int childTableId, long parentPrimaryKeyValue, long childPrimaryKeyValue,
            long parentOffset = 0, long childOffset = 0)
        {
            ParentTableId = parentTableId;
            ChildTableId = childTableId;
            ParentPrimaryKeyValue = parentPrimaryKeyValue;
            ChildPrimaryKeyValue = childPrimaryKeyValue;
            ParentOffset = parentOffset;
            ChildOffset = childOffset;
        }

        public int ParentTableId { get; private set; }
        public int ChildTableId { get; private set; }

        public long ParentPrimaryKeyValue { get; private set; }
        public long ChildPrimaryKeyValue { get; private set; }

        /// <summary>
        /// Only these two offsets stay publicly settable after construction.
        /// </summary>
        public long ParentOffset { get; set; }
        public long ChildOffset { get; set; }
    }
}
