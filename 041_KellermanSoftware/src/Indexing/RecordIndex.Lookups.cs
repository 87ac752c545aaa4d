using System.Collections.Generic;
using System.Linq;

namespace Indexing
{
    /// <summary>
    /// The block map's lookups under the names the engine calls them by: a block starts at its
    /// id, ends at id plus length, and a fit is the smallest block at least as long as asked.
    /// </summary>
    internal sealed partial class RecordIndex
    {
        public void Add(CharData record)
        {
            AddRecord(record);
        }

        public void Remove(CharData record)
        {
            if (record != null)
                RemoveRecord(record);
        }

        public void Reset()
        {
            Clear();
        }

        public int Count()
        {
            return RecordCount();
        }

        public List<CharData> GetAll()
        {
            return Records().ToList();
        }

        public List<CharData> GetByKind(BlockKind kind)
        {
            return FindAllByKey(kind);
        }

        public CharData FindStartingAt(BlockKind kind, long start)
        {
            return FindById(kind, start);
        }

        public CharData FindEndingAt(BlockKind kind, long end)
        {
            return FindByCombinedKey(kind, end);
        }

        public CharData FindFit(BlockKind kind, long length)
        {
            return FindFirstFrom(kind, length);
        }
    }
}
