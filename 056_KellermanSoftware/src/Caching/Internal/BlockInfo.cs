/*
 * Holds a fixed table id, start position and length, each set once by the constructor through
 * private setters; Length is kept in the Marker field of a NotNullAttribute.NotNullState value
 * rather than in a field of its own.
 */
using KellermanSoftware.NinjaDatabasePro.Constraint;

namespace Caching.Internal
{
  internal sealed class BlockInfo
  {
    private int tableId;
    private long start;
    private NotNullAttribute.NotNullState lengthState;

    public BlockInfo(int tableId, long start, long length)
    {
      TableId = tableId;
      Start = start;
      Length = length;
    }

    public int TableId
    {
      get { return tableId; }
      private set { tableId = value; }
    }

    public long Start
    {
      get { return start; }
      private set { start = value; }
    }

    public long Length
    {
      get { return lengthState.Marker; }
      private set { lengthState.Marker = value; }
    }
  }
}
