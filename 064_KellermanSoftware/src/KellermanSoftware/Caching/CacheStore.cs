/*
 * Keeps two in-memory indexes. The first is per-table dictionaries that map a long index to an
 * entry holding two longs. The second is a flat list of AwaitToken items, each pairing a RecordKey
 * with a long offset. AddEntry, SetEntryValue, Remove2, GetKeys, GetAllEntries and the Find
 * methods work on the table side. UpsertItem, GetOwnerValue, GetItems and ClearItems work on the
 * item list, and AddToAll shifts numbers on both sides at once. The constructor creates the item
 * list, and every item method relies on it.
 */
namespace KellermanSoftware.Caching
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;

    internal sealed partial class CacheStore
    {
        /// <summary>
        /// The outer key is the table ID and the inner key is the index within that table; AddEntry
        /// creates inner dictionaries lazily.
        /// </summary>
        readonly Dictionary<int, Dictionary<long, CacheEntry>> tables;
        
        public CacheStore()
        {
            this.tables = new Dictionary<int, Dictionary<long, CacheEntry>>();
            var v = new List<AwaitToken>();
            // ItemStore is a struct held in a field, so assigning Items through the field updates
            // the stored copy; without this list, every item method would hit a null reference.
            this.itemStore.Items = v;
        }
    
        public void AddEntry(int tableID, long index, long offset, long length)
        {
            if (!tables.ContainsKey(tableID))
            {
                tables.Add(tableID,new Dictionary<long, CacheEntry>());
            }

            // An existing index is replaced by a fresh entry rather than updated, so adding (1, 5,
            // 100, 20) then (1, 5, 300, 40) leaves FindCounter returning 300 and FindValue
            // returning 40.
            if (!tables[tableID].ContainsKey(index))
            {
                tables[tableID].Add(index, new CacheEntry(offset,length));
            }
            else
            {
                tables[tableID][index] = new CacheEntry(offset,length);
            }
        }

        public void UpsertItem(RecordKey r, long sortOrder)
        {
            // Items match on key ID, rank, key value and offset together; SingleOrDefault throws
            // if two items share all four.
            var existing = this.itemStore.Items
                .Where(p => p.GetOwner().GetKeyId() == r.GetKeyId() 
                    && p.GetOwner().GetRank() == r.GetRank()
                    && p.GetOwner().GetKeyValue() == r.GetKeyValue()
                    && p.GetOwner().GetOffset() == r.GetOffset()).SingleOrDefault();

            if (existing != null)
            {
                // On a match the stored owner object is kept but takes the new limit and revision,
                // and the item's offset becomes sortOrder.
                existing.GetOwner().SetKeyLimit(r.GetKeyLimit());
                existing.GetOwner().SetRevision(r.GetRevision());
                existing.SetOffset(sortOrder);
            }
            else
            {
                this.itemStore.Items.Add(new AwaitToken(r,sortOrder));
            }            
        }

        public void Remove2(int tableID, long index)
        {
            if (tables.ContainsKey(tableID))
            {
                // A missing index is ignored, since Dictionary.Remove just returns false.
                tables[tableID].Remove(index);
            }
        }

        public void ClearItems()
        {
            itemStore.Items.Clear();
        }

        public List<long> GetKeys(int tableID)
        {
            // Keys are copied into a new list, so callers can change the table while iterating the
            // result.
            var retVal = new List<long>();
            if (tables.ContainsKey(tableID))
            {
                foreach (var v in tables[tableID].Keys)
                {
                    retVal.Add(v);
                }                
            }

            return retVal;
        }

        public long? FindValue(int tableID, long index)
        {
            if (!tables.ContainsKey(tableID))
            {
                return null;
            }

            if (!tables[tableID].ContainsKey(index))
            {
                return null;
            }

            // Returns the number set from AddEntry's length argument or a later SetEntryValue;
            // FindCounter returns the offset argument instead.
            return tables[tableID][index].GetValue();
        }

        public long? FindCounter(int tableID, long index)
        {
            if (!tables.ContainsKey(tableID))
            {
                return null;
            }

            if (!tables[tableID].ContainsKey(index))
            {
                return null;
            }

            return tables[tableID][index].GetWeight();
        }

        public List<RecordHeader> GetAllEntries(int? tableID)
        {
            var retVal = new List<RecordHeader>();
            // A null table ID gathers entries from every table; an unknown ID yields an empty
            // list.
            if (tableID != null)
            {
                if (tables.ContainsKey(tableID.Value))
                {
                    AddEntries(tableID.Value, tables[tableID.Value], retVal);
                }
            }
            else
            {
                foreach (var keyValue in tables)
                {
                    AddEntries(keyValue.Key, keyValue.Value, retVal);
                }
            }

            //Now sort them
            return retVal.OrderBy(x => x.Size).ToList();
        }

        public void SetEntryValue(int tableID, long index, long offset)
        {
            if (tables.ContainsKey(tableID))
            {
                // Unknown tables or indexes are skipped silently; this never creates an entry.
                if (tables[tableID].ContainsKey(index))
                {
                    tables[tableID][index].SetValue(offset);
                }
            }
        }

        public IEnumerable<AwaitToken> GetItems()
        {
            // Returns the live list, so items added or cleared later show through to callers.
            return itemStore.Items;
        }

        public long? GetOwnerValue(RecordKey gg)
        {
            // Matches with the == operator rather than UpsertItem's field-by-field comparison, and
            // returns null when no item matches.
            var ii = itemStore.Items.Where(v => v.GetOwner() == gg).SingleOrDefault();
            return ii == null ? (long?)null : ii.GetOffset();
        }

        /// <summary>
        /// Adds startValue to the weight of every table entry and to the offset of every item; for
        /// example, a weight of 100 with startValue 50 becomes 150, while entry values stay
        /// unchanged.
        /// </summary>
        public void AddToAll(long startValue)
        {
            foreach (var tableIndex in tables.Values)
            {
                foreach (var index in tableIndex.Values)
                {
                    index.SetWeight(index.GetWeight() + startValue);
                }
            }

            foreach (var keyIndex in itemStore.Items)
            {
                keyIndex.SetOffset(keyIndex.GetOffset() + startValue);
            }
        }

        private static void AddEntries(int tableID, Dictionary<long, CacheEntry> indexDictionary, List<RecordHeader> retVal)
        {
            foreach (var index in indexDictionary)
            {
                retVal.Add(new RecordHeader(tableID, index.Key, index.Value.GetValue()));
            }
        }

        ItemStore itemStore;

        /// <summary>
        /// Holds two longs: the offset passed to AddEntry becomes the weight, kept in an
        /// EntryCache.CacheKey's Code, and the length becomes the value.
        /// </summary>
        sealed class CacheEntry
        {
            long storedValue;
            EntryCache.CacheKey key = new EntryCache.CacheKey();

            public CacheEntry(long offset, long length)
            {
                SetWeight(offset);
                SetValue(length);
            }

            public long GetWeight()
            {
                return key.Code;
            }
            public void SetWeight(long p)
            {
                CacheEntry currentInstance = this;
                long value = p;
                currentInstance.key.Code = value;
            }

            public long GetValue()
            {
                return storedValue;
            }

            public void SetValue(long p)
            {
                storedValue = p;
            }
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct ItemStore
        {
            internal List<AwaitToken> Items;
        }
    }
}
