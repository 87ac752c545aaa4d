using System.Collections.Generic;
using System.Linq;

namespace Indexing
{
    /// <summary>
    /// The page index: what the record marks and link marks of the index file say, kept in memory.
    /// A record mark maps (table, key) to the record's position in the data file; a link mark is a
    /// PageHeader joining a parent record to a child record.
    /// </summary>
    internal sealed class IIndex2
    {
        private readonly Dictionary<int, Dictionary<long, BlockInfo>> records = new Dictionary<int, Dictionary<long, BlockInfo>>();
        private readonly List<KeyReference> links = new List<KeyReference>();

        /// <summary>
        /// Adds a record mark; a second mark for the same table and key replaces the first.
        /// </summary>
        public void AddRecord(int table, long key, long lengthPosition, long position)
        {
            Dictionary<long, BlockInfo> keys;
            if (!records.TryGetValue(table, out keys))
            {
                keys = new Dictionary<long, BlockInfo>();
                records.Add(table, keys);
            }

            keys[key] = new BlockInfo(table, key, position, lengthPosition);
        }

        /// <summary>
        /// Adds a link mark; dataPosition is where its two positions sit in the index file.
        /// </summary>
        public void AddUpdate(PageHeader header, long dataPosition)
        {
            links.RemoveAll(l => l.GetParent().GetSlot() == header.GetSlot() && l.GetParent().GetRowCount() == header.GetRowCount()
                                 && l.GetParent().GetOffset() == header.GetOffset() && l.GetParent().GetSize() == header.GetSize());
            links.Add(new KeyReference(header, dataPosition));
        }

        public void Remove(int table, long key)
        {
            Dictionary<long, BlockInfo> keys;
            if (records.TryGetValue(table, out keys))
                keys.Remove(key);
        }

        public void Reset()
        {
            records.Clear();
            links.Clear();
        }

        /// <summary>
        /// Moves every index-file position by delta (the header in front of the marks changed size).
        /// </summary>
        public void UpdateStreamPosition(long delta)
        {
            foreach (var block in records.Values.SelectMany(k => k.Values))
                block.MoveLengthPosition(delta);

            foreach (var link in links)
                link.Move(delta);
        }

        /// <summary>
        /// Record marks of one table (or of all tables for null), in data file order.
        /// </summary>
        public List<BlockInfo> GetBlocks(int? table)
        {
            IEnumerable<BlockInfo> found = table.HasValue
                ? (records.ContainsKey(table.Value) ? records[table.Value].Values : Enumerable.Empty<BlockInfo>())
                : records.Values.SelectMany(k => k.Values);

            return found.OrderBy(b => b.GetPosition()).ToList();
        }

        public IEnumerable<BlockInfo> Find(int table)
        {
            return GetBlocks(table);
        }

        public List<BlockInfo> GetRecords(int table)
        {
            return GetBlocks(table);
        }

        public List<KeyReference> GetRecords()
        {
            return links.ToList();
        }

        public List<KeyReference> GetKeyReferences()
        {
            return links.ToList();
        }

        public List<long> GetPrimaryKeys(int table)
        {
            return GetBlocks(table).Select(b => b.GetKey()).ToList();
        }

        public List<long> GetPositions(int table)
        {
            return GetPrimaryKeys(table);
        }

        public long? FindPosition(int table, long key)
        {
            BlockInfo block = FindBlock(table, key);
            return block == null ? (long?)null : block.GetPosition();
        }

        /// <summary>
        /// Where the record mark keeps the record position in the index file.
        /// </summary>
        public long? FindLengthPosition(int table, long key)
        {
            BlockInfo block = FindBlock(table, key);
            return block == null ? (long?)null : block.GetLengthPosition();
        }

        /// <summary>
        /// The record moved in the data file.
        /// </summary>
        public void SetRecordPosition(int table, long key, long position)
        {
            BlockInfo block = FindBlock(table, key);
            if (block != null)
                block.SetPosition(position);
        }

        private BlockInfo FindBlock(int table, long key)
        {
            Dictionary<long, BlockInfo> keys;
            BlockInfo block;
            if (records.TryGetValue(table, out keys) && keys.TryGetValue(key, out block))
                return block;

            return null;
        }

        /// <summary>
        /// The lookup tables of RecordIndex, by block kind.
        /// </summary>
        internal sealed class IndexTables
        {
            internal Dictionary<BlockKind, Dictionary<long, CharData>> ByStart;
            internal Dictionary<BlockKind, SortedDictionary<long, List<CharData>>> ByLength;
            internal Dictionary<BlockKind, Dictionary<long, CharData>> ByEnd;
        }

        /// <summary>
        /// A link mark: its header and where its two positions are stored in the index file.
        /// </summary>
        internal sealed class KeyReference
        {
            private readonly PageHeader parent;
            private long id;

            public KeyReference(PageHeader parent, long id)
            {
                this.parent = parent;
                this.id = id;
            }

            public PageHeader GetParent()
            {
                return parent;
            }

            public long GetId()
            {
                return id;
            }

            /// <summary>
            /// Key of the parent end.
            /// </summary>
            public long GetParentKey()
            {
                return parent.GetOffset();
            }

            /// <summary>
            /// Key of the child end.
            /// </summary>
            public long GetChildKey()
            {
                return parent.GetSize();
            }

            internal void Move(long delta)
            {
                id += delta;
            }
        }
    }

    /// <summary>
    /// A record mark of the page index: table, key, the record's position in the data file and
    /// where that position is stored in the index file.
    /// </summary>
    internal sealed class BlockInfo
    {
        private readonly int typeId;
        private readonly long key;
        private long position;
        private long lengthPosition;

        public BlockInfo(int typeId, long key, long position, long lengthPosition)
        {
            this.typeId = typeId;
            this.key = key;
            this.position = position;
            this.lengthPosition = lengthPosition;
        }

        public int GetTypeId()
        {
            return typeId;
        }

        public long GetKey()
        {
            return key;
        }

        public long GetId()
        {
            return key;
        }

        public long GetRecordId()
        {
            return key;
        }

        public long GetPrimaryKey()
        {
            return key;
        }

        public long GetPosition()
        {
            return position;
        }

        public long GetOffset()
        {
            return position;
        }

        public long GetValue()
        {
            return position;
        }

        internal void SetPosition(long value)
        {
            position = value;
        }

        internal long GetLengthPosition()
        {
            return lengthPosition;
        }

        internal void MoveLengthPosition(long delta)
        {
            lengthPosition += delta;
        }
    }
}
