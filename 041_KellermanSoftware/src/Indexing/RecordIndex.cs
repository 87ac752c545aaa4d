using System.Collections.Generic;
using System.Linq;

namespace Indexing {
	/// <summary>
	/// Keeps a flat list of records plus three lookups per kind: by id, by position (sorted,
	/// several records per position) and by id plus position added together.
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
			tables.Ⴈ.Clear();
			tables.Ⴗ.Clear();
			tables.Ⴅ.Clear();
		}

		public void Add2(CharData record)
		{
			records.Add(record);

			if (tables.Ⴈ.ContainsKey(record.Ⴅ())) {
				Dictionary<long, CharData> byId = tables.Ⴈ[record.Ⴅ()];
				// A second record of the same kind and id replaces the first here, while the flat
				// list keeps both.
				byId[record.Ⴓ()] = record;
			} else {
				Dictionary<long, CharData> byId = new Dictionary<long, CharData>();
				byId.Add(record.Ⴓ(), record);
				tables.Ⴈ.Add(record.Ⴅ(), byId);
			}

			if (tables.Ⴗ.ContainsKey(record.Ⴅ())) {
				SortedDictionary<long, List<CharData>> byPosition = tables.Ⴗ[record.Ⴅ()];
				if (byPosition.ContainsKey(record.Ⴃ())) {
					byPosition[record.Ⴃ()].Add(record);
				} else {
					List<CharData> list = new List<CharData>();
					list.Add(record);
					byPosition.Add(record.Ⴃ(), list);
				}
			} else {
				SortedDictionary<long, List<CharData>> byPosition = new SortedDictionary<long, List<CharData>>();
				List<CharData> list = new List<CharData>();
				list.Add(record);
				byPosition.Add(record.Ⴃ(), list);
				tables.Ⴗ.Add(record.Ⴅ(), byPosition);
			}

			if (tables.Ⴅ.ContainsKey(record.Ⴅ())) {
				Dictionary<long, CharData> byCombinedKey = tables.Ⴅ[record.Ⴅ()];
				// The key is the sum of id and position, so two records with different pairs but
				// the same sum share one slot and the later one replaces the earlier.
				byCombinedKey[record.Ⴓ() + record.Ⴃ()] = record;
				return;
			}
			Dictionary<long, CharData> newByCombinedKey = new Dictionary<long, CharData>();
			newByCombinedKey.Add(record.Ⴓ() + record.Ⴃ(), record);
			tables.Ⴅ.Add(record.Ⴅ(), newByCombinedKey);
		}

		public void Remove2(CharData record)
		{
			records.Remove(record);

			if (tables.Ⴈ.ContainsKey(record.Ⴅ())) {
				Dictionary<long, CharData> byId = tables.Ⴈ[record.Ⴅ()];
				byId.Remove(record.Ⴓ());
			}

			if (tables.Ⴗ.ContainsKey(record.Ⴅ())) {
				SortedDictionary<long, List<CharData>> byPosition = tables.Ⴗ[record.Ⴅ()];
				if (byPosition.ContainsKey(record.Ⴃ())) {
					List<CharData> list = byPosition[record.Ⴃ()];
					// Dropping the whole entry when only one record is left keeps no empty lists
					// in the position table.
					if (list.Count == 1) {
						byPosition.Remove(record.Ⴃ());
					} else {
						list.Remove(record);
					}
				}
			}

			if (tables.Ⴅ.ContainsKey(record.Ⴅ())) {
				Dictionary<long, CharData> byCombinedKey = tables.Ⴅ[record.Ⴅ()];
				byCombinedKey.Remove(record.Ⴓ() + record.Ⴃ());
			}
		}

		public List<CharData> FindAllByKey(BlockKind kind)
		{
			List<CharData> list = new List<CharData>();
			if (tables.Ⴈ.ContainsKey(kind)) {
				list.AddRange(tables.Ⴈ[kind].Values);
			}
			return list;
		}

		public CharData FindById(BlockKind kind, long id)
		{
			if (tables.Ⴈ.ContainsKey(kind)) {
				Dictionary<long, CharData> dictionary = tables.Ⴈ[kind];
				if (dictionary.ContainsKey(id)) {
					return dictionary[id];
				}
			}
			return null;
		}

		public CharData FindByCombinedKey(BlockKind kind, long key)
		{
			if (tables.Ⴅ.ContainsKey(kind)) {
				Dictionary<long, CharData> dictionary = tables.Ⴅ[kind];
				if (dictionary.ContainsKey(key)) {
					return dictionary[key];
				}
			}
			return null;
		}

		public CharData FindFirstFrom(BlockKind kind, long position)
		{
			if (tables.Ⴗ.ContainsKey(kind)) {
				SortedDictionary<long, List<CharData>> dictionary = tables.Ⴗ[kind];
				// The keys are copied so the loop can index them by number.
				List<long> keys = new List<long>(dictionary.Keys);
				CharData found = null;
				// Walks positions from highest down and stops at the first one below the position
				// asked for, so the last record kept is the first one at the smallest position at
				// or above it.
				for (int i = keys.Count - 1; i > -1; i--) {
					if (keys[i] < position) {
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
			tables.Ⴈ = new Dictionary<BlockKind, Dictionary<long, CharData>>();
			tables.Ⴗ = new Dictionary<BlockKind, SortedDictionary<long, List<CharData>>>();
			tables.Ⴅ = new Dictionary<BlockKind, Dictionary<long, CharData>>();
		}
	}
}
