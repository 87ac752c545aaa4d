/*
 * Records where a stored object lives: its table, its key value and its offset. All three are set
 * once, in the constructor.
 */
namespace TortaliaSoftware.NinjaDatabasePro
{
    // Stores location and type of record
    internal sealed class PrimaryKey
    {
        public PrimaryKey(int tableId, long value, long offset)
        {
            TableId = tableId;
            Value = value;
            Offset = offset;
        }

        public int TableId { get; private set; }

        public long Value { get; private set; }

        public long Offset { get; private set; }
    }
}
