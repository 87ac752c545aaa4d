/*
 * Keeps in memory the index-file and data-file positions of primary keys for each table, along
 * with a list of foreign-key links and their index positions. Primary keys are grouped by table
 * id, and each key value maps to an index offset and a data offset. Foreign keys sit in a flat
 * list and are matched on four identifying fields. Store methods insert or overwrite entries, and
 * Get methods return null or an empty list for unknown tables or keys. SeekIndexOffsets shifts
 * every cached index offset by one amount.
 */
using System.Collections.Generic;
using System.Linq;

namespace KellermanSoftware.NinjaWinRTDatabase.Cache
{
    internal sealed class IndexCache
    {
        /// <summary>
        /// The outer key is the table id and the inner key is the primary key value; inner
        /// dictionaries are created on first store and are never removed, even when
        /// DeletePrimaryKey empties them.
        /// </summary>
        private readonly Dictionary<int, Dictionary<long, CacheItem>> _primaryKeysCache = new Dictionary<int, Dictionary<long, CacheItem>>();
        private readonly List<ForeignKeyCacheItem> _foreignKeysCache = new List<ForeignKeyCacheItem>();

        /// <summary>
        /// Mutable, so UpdatePrimaryKeyDataOffset and SeekIndexOffsets can change offsets in place
        /// without replacing the dictionary entry.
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
        /// Adds or overwrites: storing table 3, key 7 twice leaves one entry holding the second
        /// call's offsets.
        /// </summary>
        public void StorePrimaryKey(int tableId, long primaryKeyValue, long indexOffset, long dataOffset)
        {
            if (!_primaryKeysCache.ContainsKey(tableId))
            {
                _primaryKeysCache.Add(tableId, new Dictionary<long, CacheItem>());
            }

            if (_primaryKeysCache[tableId].ContainsKey(primaryKeyValue))
            {
                _primaryKeysCache[tableId][primaryKeyValue] = new CacheItem(indexOffset, dataOffset);
            }
            else
            {
                _primaryKeysCache[tableId].Add(primaryKeyValue, new CacheItem(indexOffset, dataOffset));
            }
        }

        public void StoreForeignKey(ForeignKey foreignKey, long indexOffset)
        {
            // Matches on the four identifying fields only and ignores offsets, so a key arriving
            // with new offsets finds its earlier entry.
            var result = from item in _foreignKeysCache
                         where item.Key.ParentTableId == foreignKey.ParentTableId
                         && item.Key.ChildTableId == foreignKey.ChildTableId
                         && item.Key.ParentPrimaryKeyValue == foreignKey.ParentPrimaryKeyValue
                         && item.Key.ChildPrimaryKeyValue == foreignKey.ChildPrimaryKeyValue
                         select item;

            // SingleOrDefault throws if two entries match; the update branch keeps one entry per
            // combination as long as every add goes through this method.
            var cacheItem = result.SingleOrDefault();
            if (cacheItem == null)
            {
                _foreignKeysCache.Add(new ForeignKeyCacheItem(foreignKey, indexOffset));
            }
            else
            {
                // The first stored ForeignKey instance stays in the cache and receives the new
                // offsets; the caller's instance is not stored in this branch.
                cacheItem.Key.ParentOffset = foreignKey.ParentOffset;
                cacheItem.Key.ChildOffset = foreignKey.ChildOffset;
                cacheItem.IndexOffset = indexOffset;
            }
        }

        public void DeletePrimaryKey(int tableId, long primaryKeyValue)
        {
            if (_primaryKeysCache.ContainsKey(tableId))
            {
                // Removing a value that is not present does nothing, so unknown keys are ignored.
                _primaryKeysCache[tableId].Remove(primaryKeyValue);
            }
        }

        public void DeleteForeignKeys()
        {
            _foreignKeysCache.Clear();
        }

        /// <summary>
        /// Returns a new list of the key values in dictionary enumeration order, or an empty list
        /// for an unknown table.
        /// </summary>
        public List<long> GetPrimaryKeysValues(int tableId)
        {
            var result = new List<long>();
            if (_primaryKeysCache.ContainsKey(tableId))
            {
                foreach (var key in _primaryKeysCache[tableId].Keys)
                {
                    result.Add(key);
                }
            }

            return result;
        }

        public long? GetPrimaryKeyDataOffset(int tableId, long primaryKeyValue)
        {
            if (_primaryKeysCache.ContainsKey(tableId) && _primaryKeysCache[tableId].ContainsKey(primaryKeyValue))
            {
                return _primaryKeysCache[tableId][primaryKeyValue].DataOffset;
            }

            return null;
        }

        /// <summary>
        /// Uses the same lookup as GetPrimaryKeyDataOffset but yields the index position instead;
        /// returns null when the table or value is not cached.
        /// </summary>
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
        /// A null tableId gathers keys from every table, and the merged list is sorted by Offset,
        /// so keys from different tables interleave.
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
            else
            {
                foreach (var keyPair in _primaryKeysCache)
                {
                    LoadPrimaryKeys(keyPair.Key, keyPair.Value, result);
                }
            }

            return result.OrderBy(key => key.Offset).ToList();
        }

        /// <summary>
        /// Changes only an existing entry; an unknown table or value is skipped, not added.
        /// </summary>
        public void UpdatePrimaryKeyDataOffset(int tableId, long primaryKeyValue, long newDataOffset)
        {
            if (_primaryKeysCache.ContainsKey(tableId) && _primaryKeysCache[tableId].ContainsKey(primaryKeyValue))
            {
                _primaryKeysCache[tableId][primaryKeyValue].DataOffset = newDataOffset;
            }
        }

        /// <summary>
        /// Returns the internal list itself, so later Store or Delete calls change what the caller
        /// holds, and modifying it during enumeration makes the enumerator throw.
        /// </summary>
        public IEnumerable<ForeignKeyCacheItem> GetForeignKeys()
        {
            return _foreignKeysCache;
        }

        public long? GetForeignKeyIndexOffset(ForeignKey foreignKey)
        {
            // ForeignKey defines no equality operator, so == compares references and only the
            // exact cached instance is found; a new instance with equal values gets null.
            var item = _foreignKeysCache.Where(x => x.Key == foreignKey).SingleOrDefault();
            if (item != null)
            {
                return item.IndexOffset;
            }

            return null;
        }

        /// <summary>
        /// Adds seek to every cached index offset in both caches and leaves data offsets untouched;
        /// for example, a seek of -16 moves an index offset of 100 to 84.
        /// </summary>
        public void SeekIndexOffsets(long seek)
        {
            //Keys
            foreach (var keyCacheValues in _primaryKeysCache.Values)
            {
                foreach (var keyValue in keyCacheValues.Values)
                {
                    keyValue.IndexOffset += seek;
                }
            }

            //ForeignKeys
            foreach (var key in _foreignKeysCache)
            {
                key.IndexOffset += seek;
            }
        }

        /// <summary>
        /// Each PrimaryKey is built with the entry's data offset, not its index offset.
        /// </summary>
        private static void LoadPrimaryKeys(int tableId, Dictionary<long, CacheItem> keys, List<PrimaryKey> result)
        {
            foreach (var keyPair in keys)
            {
                result.Add(new PrimaryKey(tableId, keyPair.Key, keyPair.Value.DataOffset));
            }
        }
    }
}
