/*
 * Keeps two indexes. The first maps a table number and a key to a mutable slot of two longs,
 * primary and secondary. The second is a list of ColumnMappings that tie list elements to offsets.
 * SetLink and LinkEntity insert or update entries. GetRecords flattens the slots into
 * ExpiringEntry records. OffsetAll shifts every primary value and every mapping offset by one
 * delta and leaves secondary values alone. Clear empties only the mappings; the links survive.
 */
namespace Caching
{
    using System.Collections.Generic;
    using System.Linq;
	
	internal sealed class RelationIndex{
		
		private readonly Dictionary<int, Dictionary<long, LinkSlot>> links = new Dictionary<int, Dictionary<long, LinkSlot>>();
		private readonly List<ColumnMapping> mappings = new List<ColumnMapping>();
		
		/// <summary>
		/// This inserts or replaces the link. A replaced key gets a fresh LinkSlot rather than an
		/// edit to the old one.
		/// </summary>
		public void SetLink(int table, long key, long primary, long secondary) {
			if (!this.links.ContainsKey(table))
				this.links.Add(table, new Dictionary<long, LinkSlot>());
			if (this.links[table].ContainsKey(key))
				this.links[table][key] = new LinkSlot(primary, secondary);
			else
				this.links[table].Add(key, new LinkSlot(primary, secondary));
		}
		
		public void LinkEntity(ListElement element, long offset) {
			// A mapping matches when its owner has the same parent type, parent key, child type
			// and child key. SingleOrDefault would throw on two matches, but this method adds only
			// when nothing matches, so it never creates such duplicates itself.
			var matches = this.mappings.Where(m => m.GetOwner().ParentType() == element.ParentType() && m.GetOwner().ParentKey() == element.ParentKey() && m.GetOwner().ChildType() == element.ChildType() && m.GetOwner().ChildKey() == element.ChildKey());
			var mapping = matches.SingleOrDefault();
			if (mapping == null)
				this.mappings.Add(new ColumnMapping(element, offset));
			else {
				// On a match the original owner object stays, and only its Value and Data are
				// copied from the new element. FindValue compares by reference, so it still finds
				// the first element and not this one.
				mapping.GetOwner().Value(element.Value());
				mapping.GetOwner().Data(element.Data());
				mapping.SetOffset(offset);
			}
		}
		
		/// <summary>
		/// Removing a missing key does nothing. The table's inner dictionary remains even when it
		/// becomes empty.
		/// </summary>
		public void RemoveLink(int table, long key) {
			if (this.links.ContainsKey(table))
				this.links[table].Remove(key);
		}
		
		public void Clear() {
			this.mappings.Clear();
		}
		
		public List<long> GetLinkedKeys(int table) {
			var keys = new List<long>();
			if (this.links.ContainsKey(table))
				foreach (long key in this.links[table].Keys)
					keys.Add(key);
			return keys;
		}
		
		/// <summary>
		/// This returns the slot's secondary value, while GetLinkOther returns the primary. Both
		/// give null when the table or key is absent.
		/// </summary>
		public long? GetLinkValue(int table, long key) {
			var result = default(long?);
			if (this.links.ContainsKey(table) && this.links[table].ContainsKey(key))
				result = links[table][key].Secondary();
			return result;
		}
		
		public long? GetLinkOther(int table, long key) {
			var result = default(long?);
			if (this.links.ContainsKey(table) && this.links[table].ContainsKey(key))
				result = links[table][key].Primary();
			return result;
		}
		
		/// <summary>
		/// A null table gathers records from every table. An unknown table yields an empty list.
		/// </summary>
		public List<ExpiringEntry> GetRecords(int? table) {
			var records = new List<ExpiringEntry>();
			if (table.HasValue) {
				if (this.links.ContainsKey(table.Value))
					AddRecords(table.Value, this.links[table.Value], records);
			} else {
				foreach (KeyValuePair<int, Dictionary<long, LinkSlot>> kvp in this.links)
					AddRecords(kvp.Key, kvp.Value, records);
			}
			// The sort is ascending by End. OrderBy is stable, so ties keep their dictionary
			// enumeration order.
			return (records.OrderBy(entry => entry.End())).ToList();
		}
		
		private static void AddRecords(int table, Dictionary<long, LinkSlot> slots, List<ExpiringEntry> records) {
			foreach (KeyValuePair<long, LinkSlot> kvp in slots)
				records.Add(new ExpiringEntry(table, kvp.Key, kvp.Value.Secondary()));
		}
		
		/// <summary>
		/// An unknown table or key is ignored without error.
		/// </summary>
		public void UpdateLinkOther(int table, long key, long value) {
			if (this.links.ContainsKey(table) && this.links[table].ContainsKey(key))
				this.links[table][key].Secondary(value);
		}
		
		/// <summary>
		/// This hands out the internal list itself, so callers see later additions and Clear.
		/// </summary>
		public IEnumerable<ColumnMapping> GetEntities() {
			return this.mappings;
		}
		
		public long? FindValue(ListElement element) {
			var mapping = this.mappings.Where(delegate(ColumnMapping m) {
				return object.ReferenceEquals(m.GetOwner(), element);
			}).SingleOrDefault();
			if (mapping != null)
				return mapping.GetOffset();
			return null;
		}
		
		/// <summary>
		/// For example, a primary of 100 with a delta of -40 becomes 60, and a mapping offset of
		/// 500 becomes 460.
		/// </summary>
		public void OffsetAll(long delta) {
			foreach (Dictionary<long, LinkSlot> slots in this.links.Values) {
				foreach (LinkSlot slot in slots.Values) {
					slot.Primary(slot.Primary() + delta);
				}
			}
			foreach (ColumnMapping mapping in this.mappings)
				mapping.SetOffset(mapping.GetOffset() + delta);
		}
		
		/// <summary>
		/// Slots are mutable so that OffsetAll and UpdateLinkOther can change values in place
		/// without reinserting them.
		/// </summary>
		private sealed class LinkSlot {
			
			private long primary;
			private long secondary;
			
			public LinkSlot(long primary, long secondary) {
				this.Primary(primary);
				Secondary(secondary);
			}
			
			public long Primary() {
				return this.primary;
			}
			
			public void Primary(long value) {
				this.primary = value;
			}
			
			public long Secondary() {
				return this.secondary;
			}
			
			public void Secondary(long value) {
				this.secondary = value;
			}
		}
	}
}
