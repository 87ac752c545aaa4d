/*
 * Describes a link between a parent row and a child row, identified by their table ids and primary
 * key values, and carries two offsets that can change.
 */
namespace KellermanSoftware.NinjaWinRTDatabase
{
    internal sealed class ForeignKey
    {
        /// <summary>
        /// Both offsets default to 0, so a key built only to identify a link carries no position.
        /// </summary>
        public ForeignKey(int parentTableId, int childTableId, long parentPrimaryKeyValue, 
            long childPrimaryKeyValue, long parentOffset = 0, long childOffset = 0)
        {
            ParentTableId = parentTableId;
            ChildTableId = childTableId;
            ParentPrimaryKeyValue = parentPrimaryKeyValue;
            ChildPrimaryKeyValue = childPrimaryKeyValue;
            ParentOffset = parentOffset;
            ChildOffset = childOffset;
        }

        /// <summary>
        /// The four identity values can only be set here, and IndexCache.StoreForeignKey matches
        /// entries on them.
        /// </summary>
        public int ParentTableId { get; private set; }
        public int ChildTableId { get; private set; }
        public long ParentPrimaryKeyValue { get; private set; }
        public long ChildPrimaryKeyValue { get; private set; }
        public long ParentOffset { get; set; }
        public long ChildOffset { get; set; }
    }
}
