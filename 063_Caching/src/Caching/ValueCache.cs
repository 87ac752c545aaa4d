/*
 * Stores long values with a timestamp under an int group and a long key, in nested dictionaries,
 * alongside a separate set of ColumnBinding objects with offsets kept in recordSet. Put, SetValue
 * and Remove3 change the values; GetValue, GetTimestamp, GetKeys and GetRows read them back.
 * Upsert, FindRecordId, GetRecords and ClearRecords work only on the bindings. Shift is the one
 * method that touches both stores, moving every timestamp and every offset by the same amount.
 */
namespace Caching {
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;
    using TortaliaSoftware.NinjaDatabasePro;
    using System.Runtime.CompilerServices;
    
    internal sealed class ValueCache {
        private TortaliaSoftware.NinjaDatabasePro.Field.RecordSet recordSet;
        
        /// <summary>
        /// The outer key is the group and the inner key is the entry key. Put creates an inner
        /// dictionary on first use, and nothing here removes it, even after Remove3 empties it.
        /// </summary>
        private readonly Dictionary<int, Dictionary<long, CacheEntry>> entries;
        
        /// <summary>
        /// An existing key gets a new CacheEntry, so its timestamp and value are both replaced
        /// rather than merged.
        /// </summary>
        public void Put(int group, long key, long timestamp, long value) {
            if ((this.entries.ContainsKey(group) == false)) {
                this.entries.Add(group, new Dictionary<long, CacheEntry>());
            }
            if ((this.entries[group].ContainsKey(key) == true)) {
                this.entries[group][key] = new CacheEntry(timestamp, value);
            }
            else {
                this.entries[group].Add(key, new CacheEntry(timestamp, value));
            }
        }
        
        public void Upsert(ChildValue column, long offset) {
			ColumnBinding existing;
			// A binding matches only when all four compared accessors of its ColumnInfo equal
			// those of column. SingleOrDefault throws if more than one binding matches, so at most
			// one binding may exist per combination.
			existing = this.recordSet.Ⴈ.Where(binding=> ((((binding.ColumnInfo().Ⴄ() == column.Ⴄ()) 
							&& (binding.ColumnInfo().Ⴈ() == column.Ⴈ())) 
							&& (binding.ColumnInfo().ႷႤ() == column.ႷႤ())) 
							&& (binding.ColumnInfo().ႷႳ() == column.ႷႳ()))).SingleOrDefault();
            if ((existing == null)) {
                this.recordSet.Ⴈ.Add(new ColumnBinding(column, offset));
            }
            else {
                // On a match, only these two properties and the offset change. The existing
                // ColumnInfo object stays in the binding and is not swapped for column.
                existing.ColumnInfo().ႷႠ(column.ႷႣ());
                existing.ColumnInfo().ႷႰ(column.ႷႨ());
                existing.SetOffset(offset);
            }
        }
        
        /// <summary>
        /// If the group or the key is missing, nothing happens.
        /// </summary>
        public void Remove3(int group, long key) {
            if ((this.entries.ContainsKey(group) == true)) {
                this.entries[group].Remove(key);
            }
        }
        
        public void ClearRecords() {
            this.recordSet.Ⴈ.Clear();
        }
        
        /// <summary>
        /// Returns a new list that callers may change freely. It is empty when the group is
        /// unknown.
        /// </summary>
        public List<long> GetKeys(int group) {
            List<long> keys = new List<long>();
            if ((this.entries.ContainsKey(group) == true)) {
                foreach (long key in this.entries[group].Keys) {
                    keys.Add(key);
                }
            }
            return keys;
        }
        
        /// <summary>
        /// Returns null when either the group or the key is absent.
        /// </summary>
        public long? GetValue(int group, long key) {
            long? result;
			result = null;
            if (((this.entries.ContainsKey(group) == true) 
                        && (this.entries[group].ContainsKey(key) == true))) {
				result = this.entries[group][key].GetValue();
            }
            return result;
        }
        
        public long? GetTimestamp(int group, long key) {
            long? result;
			result = null;
            if (((this.entries.ContainsKey(group) == true) 
                        && (this.entries[group].ContainsKey(key) == true))) {
				result = this.entries[group][key].GetTimestamp();
            }
            return result;
        }
        
        /// <summary>
        /// A null group collects rows from every group, while an unknown group gives an empty list.
        /// </summary>
        public List<RowRecord> GetRows(int? group) {
            List<RowRecord> rows = new List<RowRecord>();
            if ((group != null)) {
                if ((this.entries.ContainsKey(group.Value) == true)) {
                    AddRows(group.Value, this.entries[group.Value], rows);
                }
            }
            else {
                foreach (KeyValuePair<int, Dictionary<long, CacheEntry>> pair in this.entries) {
                    AddRows(pair.Key, pair.Value, rows);
                }
            }
            // OrderBy is stable, so rows with equal Timestamp() keep the order in which the
            // dictionaries were enumerated.
            return rows.OrderBy(row=> row.Timestamp()).ToList();
        }
        
        /// <summary>
        /// Updates only entries that already exist and leaves their timestamp unchanged. An unknown
        /// key is ignored, not added.
        /// </summary>
        public void SetValue(int group, long key, long value) {
            if (((this.entries.ContainsKey(group) == true) 
                        && (this.entries[group].ContainsKey(key) == true))) {
                this.entries[group][key].SetValue(value);
            }
        }
        
        /// <summary>
        /// Hands out the stored collection itself rather than a copy, so later Upsert or
        /// ClearRecords calls show through it.
        /// </summary>
        public IEnumerable<ColumnBinding> GetRecords() {
            return this.recordSet.Ⴈ;
        }
        
        public long? FindRecordId(ChildValue column) {
			ColumnBinding binding;
			// Matches by reference identity, unlike Upsert's four-part comparison. A ChildValue
			// that is equal in those parts but is a different object is not found.
			binding = this.recordSet.Ⴈ.Where(item=> ReferenceEquals(item.ColumnInfo(), column)).SingleOrDefault();
            if ((binding != null)) {
				return binding.Offset();
            }
            return null;
        }
        
        /// <summary>
        /// Adds amount to every entry timestamp and every binding offset, leaving the values
        /// untouched. For example, timestamp 100 and offset 40 with amount -10 become 90 and 30.
        /// </summary>
        public void Shift(long amount) {
            foreach (Dictionary<long, CacheEntry> groupEntries in this.entries.Values) {
                foreach (CacheEntry entry in groupEntries.Values) {
                    entry.SetTimestamp((entry.GetTimestamp() + amount));
                }
            }
            foreach (ColumnBinding binding in this.recordSet.Ⴈ) {
                binding.SetOffset((binding.Offset() + amount));
            }
        }
        
        private static void AddRows(int group, Dictionary<long, CacheEntry> groupEntries, List<RowRecord> rows) {
            foreach (KeyValuePair<long, CacheEntry> pair in groupEntries) {
                rows.Add(new RowRecord(group, pair.Key, pair.Value.GetValue()));
            }
        }
        
        public ValueCache() {
            this.entries = new Dictionary<int, Dictionary<long, CacheEntry>>();
            this.recordSet.Ⴈ = new List<ColumnBinding>();
        }

        /// <summary>
        /// Holds one value, with its timestamp kept in a ValueBox instead of a plain field.
        /// </summary>
        private sealed class CacheEntry {

            private long value;

            private ConstraintValidator.ValueBox timestampBox = new ConstraintValidator.ValueBox();

            /// <summary>
            /// Goes through the setters, so the timestamp lands in timestampBox.
            /// </summary>
            public CacheEntry(long timestamp, long value) {
                this.SetTimestamp(timestamp);
                this.SetValue(value);
            }

            [SpecialName]
            public long GetTimestamp() {
                return timestampBox.Value;
            }

            [SpecialName]
            public void SetTimestamp(long timestamp) {
                CacheEntry entry = this;
                long newTimestamp = timestamp;
                entry.timestampBox.Value = newTimestamp;
            }

            [SpecialName]
            public long GetValue() {
                return this.value;
            }

            [SpecialName]
            public void SetValue(long value) {
                this.value = value;
            }
        }
    }
}
