/*
 * Keeps cache segments in a flat list plus three per-owner maps, so a segment can be found by
 * start offset, by end position (offset plus size), or as the smallest size at or above a request.
 * Add2 and Remove2 update the list and all three maps together, and Clear empties them all. The
 * maps stay in step only while every change goes through these methods.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Xml.Serialization;
using System.Linq;

namespace App.Indexing {
	internal sealed class IndexedRecordList
	{
		private readonly List<CacheSegment> rows;
		/// <summary>
		/// Per owner, maps a segment's end position (Offset() + Size()) to that segment.
		/// </summary>
		private readonly Dictionary<BlockKind, Dictionary<long, CacheSegment>> rowsByCompositeKey;
		internal static char[] separators;
		/// <summary>
		/// Holds the per-owner offset map (RowsByKey) and the per-owner size-sorted map
		/// (SortedRowsByKey).
		/// </summary>
		private TortaliaSoftware.NinjaDatabasePro.Constraint.DefaultValueAttribute.RowIndex rowIndex;

		/// <summary>
		/// Gets the number of rows in the index
		/// </summary>
		public int Count
		{
			get { return rows.Count; }
		}

		/// <summary>
		/// Gets an enumerable of the rows in this index
		/// </summary>
		public IEnumerable<CacheSegment> Items
		{
			get { return rows; }
		}

		public void Clear()
		{
			// Every map is cleared with the list, so lookups cannot return segments no longer in
			// rows.
			rows.Clear();
			rowIndex.RowsByKey.Clear();
			rowIndex.SortedRowsByKey.Clear();
			rowsByCompositeKey.Clear();
		}

		/// <summary>
		/// The owner's inner maps are created on first use. A later segment with the same owner and
		/// offset, or the same end position, replaces the earlier one in that map, while rows keeps
		/// both.
		/// </summary>
		public void Add2(CacheSegment x) {
			rows.Add(x);
			if (rowIndex.RowsByKey.ContainsKey(x.Owner())) {
				object y = rowIndex.RowsByKey[x.Owner()];
				(y as Dictionary<long, CacheSegment>)[x.Offset()] = x;
			} else {
				rowIndex.RowsByKey.Add(x.Owner(), new Dictionary<long, CacheSegment>() { { x.Offset(), x } });
			}
			if (rowIndex.SortedRowsByKey.ContainsKey(x.Owner()))
			{
				object y = rowIndex.SortedRowsByKey[x.Owner()];
				// Segments of equal size share one list in insertion order, and FindFirstAtOrAfter
				// takes the head of that list.
				if ((y as global::System.Collections.Generic.SortedDictionary<long, global::System.Collections.Generic.List<CacheSegment>>).ContainsKey(x.Size()))
				{
					(y as global::System.Collections.Generic.SortedDictionary<long, global::System.Collections.Generic.List<CacheSegment>>)[x.Size()].Add(x);
				}
				else
				{
					(y as global::System.Collections.Generic.SortedDictionary<long, global::System.Collections.Generic.List<CacheSegment>>).Add(x.Size(), new List<CacheSegment>() { x });
				}
			}
			else
			{
				rowIndex.SortedRowsByKey.Add(x.Owner(), new SortedDictionary<long, List<CacheSegment>> { { x.Size(), new List<CacheSegment>() { x } } });
			}
			if (rowsByCompositeKey.ContainsKey(x.Owner())) {
				Dictionary<long, CacheSegment> y = rowsByCompositeKey[x.Owner()];
				y[x.Offset() + x.Size()] = x;
			} else {
				rowsByCompositeKey.Add(x.Owner(), new Dictionary<long, CacheSegment>() { { x.Offset() + x.Size(), x } });
			}
		}

		public void Remove2(CacheSegment x) {
			rows.Remove(x);
			if (rowIndex.RowsByKey.ContainsKey(x.Owner())) {
				object y = rowIndex.RowsByKey[x.Owner()];
				(y as Dictionary<long, CacheSegment>).Remove(x.Offset());
			}
			if (rowIndex.SortedRowsByKey.ContainsKey(x.Owner()))
			{
				object y = rowIndex.SortedRowsByKey[x.Owner()];
				if ((y as global::System.Collections.Generic.SortedDictionary<long, global::System.Collections.Generic.List<CacheSegment>>).ContainsKey(x.Size()))
				{
					var z = (y as global::System.Collections.Generic.SortedDictionary<long, global::System.Collections.Generic.List<CacheSegment>>)[x.Size()];
					// Dropping the size key with its last segment keeps empty lists out of the
					// map, since First() on an empty list would throw.
					if ((z as global::System.Collections.Generic.List<CacheSegment>).Count == 1)
					{
						(y as global::System.Collections.Generic.SortedDictionary<long, global::System.Collections.Generic.List<CacheSegment>>).Remove(x.Size());
					}
					else
					{
						(z as global::System.Collections.Generic.List<CacheSegment>).Remove(x);
					}
				}
			}
			if (rowsByCompositeKey.ContainsKey(x.Owner())) {
				Dictionary<long, CacheSegment> y = rowsByCompositeKey[x.Owner()];
				y.Remove(x.Offset() + x.Size());
			}
		}

		/// <summary>
		/// Copies the owner's segments into a new list, so callers can change it without touching
		/// the index; the list is empty for an unknown owner.
		/// </summary>
		public List<CacheSegment> GetAllForKey(BlockKind x) {
			List<CacheSegment> y = new List<CacheSegment>();
			if (rowIndex.RowsByKey.ContainsKey(x)) {
				y.AddRange(rowIndex.RowsByKey[x].Values);
			}
			return y;
		}

		public CacheSegment FindByKeyAndId(BlockKind x, long y) {
			if (rowIndex.RowsByKey.ContainsKey(x)) {
				object z = rowIndex.RowsByKey[x];
				if ((z as Dictionary<long, CacheSegment>).ContainsKey(y))
				{
					return (z as Dictionary<long, CacheSegment>)[y];
				}
			}
			return null;
		}

		/// <summary>
		/// For a segment at offset 40 with size 24, the key is 64.
		/// </summary>
		public CacheSegment FindByCompositeKey(BlockKind x, long y) {
			if (rowsByCompositeKey.ContainsKey(x))
			{
				object z = rowsByCompositeKey[x];
				if ((z as global::System.Collections.Generic.Dictionary<long, CacheSegment>).ContainsKey(y))
				{
					return (z as Dictionary<long, CacheSegment>)[y];
				}
			}
			return null;
		}

		public CacheSegment FindFirstAtOrAfter(BlockKind x, long y)
		{
			if (rowIndex.SortedRowsByKey.ContainsKey(x)) {
				object z = rowIndex.SortedRowsByKey[x];
				List<long> zz = new List<long>((z as global::System.Collections.Generic.SortedDictionary<long, global::System.Collections.Generic.List<CacheSegment>>).Keys);
				CacheSegment result = null;
				// The loop walks sizes from largest down and overwrites result until it meets a
				// size below y. With sizes 4, 8, 16 and y = 6, it takes 16, then 8, and stops at
				// 4, so the head of size 8 is returned. With y = 20 it stops at once and returns
				// null.
				for (int i = zz.Count - 1; i > -1; i--)
				{
					if (zz[i] < y)
						break;

					result = (z as global::System.Collections.Generic.SortedDictionary<long, global::System.Collections.Generic.List<CacheSegment>>)[zz[i]].First();
				}
				return result;
			}
			
			return null;
		}

		public IndexedRecordList()
		{
			rowIndex = new TortaliaSoftware.NinjaDatabasePro.Constraint.DefaultValueAttribute.RowIndex();
			rows = new List<CacheSegment>();
			rowIndex.RowsByKey = new Dictionary<BlockKind, Dictionary<long, CacheSegment>>();
			rowIndex.SortedRowsByKey = new Dictionary<BlockKind, SortedDictionary<long, List<CacheSegment>>>();
			rowsByCompositeKey = new Dictionary<BlockKind, Dictionary<long, CacheSegment>>();
		}
	}
}
