/*
 * Records a block kind, a position and a record id; the nested IndexTables holds entries three
 * ways: a flat list, lists grouped by kind, and per-kind lookups by position.
 */
using System.Collections.Generic;
using TortaliaSoftware.NinjaDatabasePro;

#pragma warning disable 1591

namespace Caching
{
    internal sealed class IndexEntry
    {
        private readonly long _recordId;

        public BlockKind Key { get; private set; }

        public long Position { get; private set; }

        public long RecordId
        {
            get { return _recordId; }
        }

        public IndexEntry(BlockKind key, long position, long recordId)
        {
            Key = key;
            Position = position;
            _recordId = recordId;
        }

        internal sealed class IndexTables
        {
            internal List<IndexEntry> Records;

            internal Dictionary<BlockKind, List<IndexEntry>> RecordsByKey;

            internal Dictionary<BlockKind, Dictionary<long, IndexEntry>> RecordsByKeyAndPosition;

            /// <summary>
            /// All three fields stay null until the caller assigns them.
            /// </summary>
            internal IndexTables()
            {
            }
        }
    }
}
