/*
 * Keeps an in-memory map from each table's primary key values to an index offset and a data
 * offset, plus a flat list of foreign key links with their index offsets. Store methods insert or
 * overwrite entries. Get methods return null or an empty list on a miss. Delete methods drop a
 * single primary key or all foreign keys. SeekIndexOffsets shifts every stored index offset by one
 * amount and leaves data offsets alone. The class holds no lock.
 */
using System.Collections.Generic;
using System.Linq;
using KellermanSoftware.WindowsPhoneSerialization;

namespace KellermanSoftware.NinjaWinRTDatabase.Cache
{
    /// <summary>
    /// Cache objects to avoid disk hits
    /// </summary>
    internal sealed class IndexCache
    {
        /// <summary>
        /// The outer key is the table id and the inner key is the primary key value; each value
        /// pairs the index offset and the data offset.
        /// </summary>
        private readonly Dictionary<int, Dictionary<long, CacheItem>> _primaryKeysCache = new Dictionary<int, Dictionary<long, CacheItem>>(); 
        /// <summary>
        /// A list rather than a map, so lookups scan it linearly. StoreForeignKey matches on four
        /// key fields; GetForeignKeyIndexOffset matches with == against the key passed in.
        /// </summary>
        private readonly List<ForeignKeyCacheItem> _foreignKeysCache = new List<ForeignKeyCacheItem>(); 
        
        /// <summary>
        /// Upsert: creates the table's inner map on first use, then replaces or adds the entry for
        /// the key value.
        /// </summary>
        public void StorePrimaryKey(int tableId, long primaryKeyValue, long indexOffset, long dataOffset)
        {
            if (!_primaryKeysCache.ContainsKey(tableId))
                _primaryKeysCache.Add(tableId, new Dictionary<long, CacheItem>());

            if (_primaryKeysCache[tableId].ContainsKey(primaryKeyValue))
            {
                // An existing key gets a fresh CacheItem, so both of its offsets are overwritten.
                _primaryKeysCache[tableId][primaryKeyValue] = new CacheItem(indexOffset, dataOffset);
                return;
            }

            _primaryKeysCache[tableId].Add(primaryKeyValue, new CacheItem(indexOffset, dataOffset));
        }

        public void StoreForeignKey(ForeignKey foreignKey, long indexOffset)
        {
            // A link is identified by the parent and child table ids and the parent and child
            // primary key values; the offsets are not part of the match.
            var links = _foreignKeysCache.Where(item =>
                item.Key.ParentTableId == foreignKey.ParentTableId &&
                item.Key.ChildTableId == foreignKey.ChildTableId &&
                item.Key.ParentPrimaryKeyValue == foreignKey.ParentPrimaryKeyValue &&
                item.Key.ChildPrimaryKeyValue == foreignKey.ChildPrimaryKeyValue);

            // SingleOrDefault throws if two cached items match these four fields; the upsert below
            // never adds a second matching item.
            var link = links.SingleOrDefault();

            if (link == null)
            {
                _foreignKeysCache.Add(new ForeignKeyCacheItem(foreignKey, indexOffset));
                return;
            }

            // On a match, the existing ForeignKey object is changed in place rather than replaced,
            // so any holder of that Key reference sees the new offsets.
            link.Key.ParentOffset = foreignKey.ParentOffset;
            link.Key.ChildOffset = foreignKey.ChildOffset;
            link.IndexOffset = indexOffset;

        }

        /// <summary>
        /// Removing an absent table or key does nothing. A table's inner map stays in place even
        /// after it becomes empty.
        /// </summary>
        public void DeletePrimaryKey(int tableId, long primaryKeyValue)
        {
            if (_primaryKeysCache.ContainsKey(tableId))
            {
                _primaryKeysCache[tableId].Remove(primaryKeyValue);
            }
        }

        public void DeleteForeignKeys()
        {
            _foreignKeysCache.Clear();
        }

        /// <summary>
        /// Builds a new list, so callers can change it without affecting the cache; an unknown
        /// table gives an empty list.
        /// </summary>
        public List<long> GetPrimaryKeysValues(int tableId)
        {
            var result = new List<long>();

            if (_primaryKeysCache.ContainsKey(tableId))
            {
                foreach (var primaryKey in _primaryKeysCache[tableId].Keys)
                {
                    result.Add(primaryKey);
                }
            }

            return result;
        }

        /// <summary>
        /// Null means the key is not cached, which keeps a miss distinct from a real offset of 0.
        /// </summary>
        public long? GetPrimaryKeyDataOffset(int tableId, long primaryKeyValue)
        {
            if (_primaryKeysCache.ContainsKey(tableId) && _primaryKeysCache[tableId].ContainsKey(primaryKeyValue))
            {
                return _primaryKeysCache[tableId][primaryKeyValue].DataOffset;
            }

            return null;
        }

        public long? GetPrimaryKeyIndexOffset(int tableId, long primaryKeyValue)
        {
            long? result = null;

            if (_primaryKeysCache.ContainsKey(tableId) && _primaryKeysCache[tableId].ContainsKey(primaryKeyValue))
            {
                result = _primaryKeysCache[tableId][primaryKeyValue].IndexOffset;
            }

            return result;
        }

        /// <summary>
        /// A null tableId gathers keys from every table. The merged list is sorted by each
        /// PrimaryKey's Offset rather than by key value.
        /// </summary>
        public List<PrimaryKey> GetPrimaryKeys(int? tableId)
        {
            var result = new List<PrimaryKey>();

            if (tableId.HasValue)
            {
                if (_primaryKeysCache.ContainsKey(tableId.Value))
                {
                    LoadPrimaryKeys(tableId.Value, _primaryKeysCache[tableId.Value], result);
                }
            }
            else //Copy all tables
            {
                foreach (KeyValuePair<int, Dictionary<long, CacheItem>> pair in _primaryKeysCache)
                {
                    LoadPrimaryKeys(pair.Key, pair.Value, result);
                }
            }

            return result.OrderBy(key => key.Offset).ToList();
        }

        private static void LoadPrimaryKeys(int tableId, Dictionary<long, CacheItem> keys, List<PrimaryKey> result)
        {
            foreach (var keyValue in keys)
            {
                result.Add(new PrimaryKey(tableId, keyValue.Key, keyValue.Value.DataOffset));
            }
        }

        /// <summary>
        /// Properties are settable so that UpdatePrimaryKeyDataOffset and SeekIndexOffsets can
        /// adjust offsets in place.
        /// </summary>
        private sealed class CacheItem
        {
            public CacheItem(long indexOffset, long dataOffset)
            {
                IndexOffset = indexOffset;
                DataOffset = dataOffset;
            }

            public long IndexOffset { get; set; }

            public long DataOffset { get; set; }
        }

        /// <summary>
        /// Keys that are not cached are ignored; the index offset is left unchanged.
        /// </summary>
        public void UpdatePrimaryKeyDataOffset(int tableId, long primaryKeyValue, long newDataOffset)
        {
            if (_primaryKeysCache.ContainsKey(tableId) && _primaryKeysCache[tableId].ContainsKey(primaryKeyValue))
            {
                _primaryKeysCache[tableId][primaryKeyValue].DataOffset = newDataOffset;
            }
        }
        /// <summary>
        /// Returns the live list, not a copy. Enumerating it while StoreForeignKey adds an item
        /// throws InvalidOperationException.
        /// </summary>
        public IEnumerable<ForeignKeyCacheItem> GetForeignKeys()
        {
            return _foreignKeysCache;
        }

        public long? GetForeignKeyIndexOffset(ForeignKey foreignKey)
        {
            var links = _foreignKeysCache.Where(x => x.Key == foreignKey);
            // Throws if more than one cached item matches.
            var link = links.SingleOrDefault();
            if (link != null)
                return link.IndexOffset;


            return null;
        }

        /// <summary>
        /// Adds seek to every primary key and foreign key index offset; for example, a seek of -100
        /// moves an offset of 500 to 400. Data offsets are not touched.
        /// </summary>
        public void SeekIndexOffsets(long seek)
        {
            foreach (var dictionary in _primaryKeysCache.Values)
            {
                foreach (var value in dictionary.Values)
                {
                    value.IndexOffset += seek;
                }
            }

            foreach (var cache in _foreignKeysCache)
            {
                cache.IndexOffset += seek;
            }
        }

    }
}
