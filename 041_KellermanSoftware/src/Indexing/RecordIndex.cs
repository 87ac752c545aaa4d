using System.Collections.Generic;
using System.Linq;

namespace Indexing {
	/// <summary>
	/// Keeps a flat list of records plus three lookups per kind: by start, by length (sorted,
	/// several records per length) and by start plus length added together (the end).
	/// </summary>
	internal sealed partial class RecordIndex
	{
		private readonly List<CharData> records;

		private IIndex2.IndexTables tables;

		public IEnumerable<CharData> Records()
		{
			return records;
		}

		public int RecordCount()
		{
			return records.Count;
		}

		public void Clear()
		{
			records.Clear();
			tables.ByStart.Clear();
			tables.ByLength.Clear();
			tables.ByEnd.Clear();
		}

		public void AddRecord(CharData record)
		{
			records.Add(record);

			if (tables.ByStart.ContainsKey(record.GetKind())) {
				Dictionary<long, CharData> byStart = tables.ByStart[record.GetKind()];
				// A second record of the same kind and start replaces the first here, while the flat
				// list keeps both.
				byStart[record.GetStart()] = record;
			} else {
				Dictionary<long, CharData> byStart = new Dictionary<long, CharData>();
				byStart.Add(record.GetStart(), record);
				tables.ByStart.Add(record.GetKind(), byStart);
			}

			if (tables.ByLength.ContainsKey(record.GetKind())) {
				SortedDictionary<long, List<CharData>> byLength = tables.ByLength[record.GetKind()];
				if (byLength.ContainsKey(record.GetLength())) {
					byLength[record.GetLength()].Add(record);
				} else {
					List<CharData> list = new List<CharData>();
					list.Add(record);
					byLength.Add(record.GetLength(), list);
				}
			} else {
				SortedDictionary<long, List<CharData>> byLength = new SortedDictionary<long, List<CharData>>();
				List<CharData> list = new List<CharData>();
				list.Add(record);
				byLength.Add(record.GetLength(), list);
				tables.ByLength.Add(record.GetKind(), byLength);
			}

			if (tables.ByEnd.ContainsKey(record.GetKind())) {
				Dictionary<long, CharData> byEnd = tables.ByEnd[record.GetKind()];
				// The key is the sum of start and length, so two records with different pairs but
				// the same sum share one slot and the later one replaces the earlier.
				byEnd[record.GetStart() + record.GetLength()] = record;
				return;
			}
			Dictionary<long, CharData> newByEnd = new Dictionary<long, CharData>();
			newByEnd.Add(record.GetStart() + record.GetLength(), record);
			tables.ByEnd.Add(record.GetKind(), newByEnd);
		}

		public void RemoveRecord(CharData record)
		{
			records.Remove(record);

			if (tables.ByStart.ContainsKey(record.GetKind())) {
				Dictionary<long, CharData> byStart = tables.ByStart[record.GetKind()];
				byStart.Remove(record.GetStart());
			}

			if (tables.ByLength.ContainsKey(record.GetKind())) {
				SortedDictionary<long, List<CharData>> byLength = tables.ByLength[record.GetKind()];
				if (byLength.ContainsKey(record.GetLength())) {
					List<CharData> list = byLength[record.GetLength()];
					// Dropping the whole entry when only one record is left keeps no empty lists
					// in the length table.
					if (list.Count == 1) {
						byLength.Remove(record.GetLength());
					} else {
						list.Remove(record);
					}
				}
			}

			if (tables.ByEnd.ContainsKey(record.GetKind())) {
				Dictionary<long, CharData> byEnd = tables.ByEnd[record.GetKind()];
				byEnd.Remove(record.GetStart() + record.GetLength());
			}
		}

		public List<CharData> FindAllByKey(BlockKind kind)
		{
			List<CharData> list = new List<CharData>();
			if (tables.ByStart.ContainsKey(kind)) {
				list.AddRange(tables.ByStart[kind].Values);
			}
			return list;
		}

		public CharData FindById(BlockKind kind, long id)
		{
			if (tables.ByStart.ContainsKey(kind)) {
				Dictionary<long, CharData> dictionary = tables.ByStart[kind];
				if (dictionary.ContainsKey(id)) {
					return dictionary[id];
				}
			}
			return null;
		}

		public CharData FindByCombinedKey(BlockKind kind, long key)
		{
			if (tables.ByEnd.ContainsKey(kind)) {
				Dictionary<long, CharData> dictionary = tables.ByEnd[kind];
				if (dictionary.ContainsKey(key)) {
					return dictionary[key];
				}
			}
			return null;
		}

		public CharData FindFirstFrom(BlockKind kind, long length)
		{
			if (tables.ByLength.ContainsKey(kind)) {
				SortedDictionary<long, List<CharData>> dictionary = tables.ByLength[kind];
				// The keys are copied so the loop can index them by number.
				List<long> keys = new List<long>(dictionary.Keys);
				CharData found = null;
				// Walks lengths from highest down and stops at the first one below the length
				// asked for, so the last record kept is the first one at the smallest length at
				// or above it.
				for (int i = keys.Count - 1; i > -1; i--) {
					if (keys[i] < length) {
						break;
					}
					found = dictionary[keys[i]].First();
				}
				return found;
			}
			return null;
		}

		public RecordIndex()
		{
			tables = new IIndex2.IndexTables();
			records = new List<CharData>();
			tables.ByStart = new Dictionary<BlockKind, Dictionary<long, CharData>>();
			tables.ByLength = new Dictionary<BlockKind, SortedDictionary<long, List<CharData>>>();
			tables.ByEnd = new Dictionary<BlockKind, Dictionary<long, CharData>>();
		}
	}
}
