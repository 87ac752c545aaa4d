/*
 * Keeps a flat list of FileSpan entries plus three lookups grouped by FieldType: by Id, by
 * Priority in ascending order, and by the sum Id + Priority. Add2 and Remove update the list and
 * all three lookups together, so every change must go through them for the lookups to stay in step
 * with Entries. Find, FindByIdPriority and GetAllForKey read the hash lookups, while FindNearest
 * walks the sorted priorities to pick the smallest one at or above a requested value.
 */
using System.Collections.Generic;
using System.Linq;

namespace KellermanSoftware.Caching
{
	internal sealed partial class EntryCache
	{
		private readonly Dictionary<FieldType, Dictionary<long, FileSpan>> byId;

		/// <summary>
		/// Sorted so FindNearest can scan priorities in order; each list holds every entry that
		/// shares one priority.
		/// </summary>
		private readonly Dictionary<FieldType, SortedDictionary<long, List<FileSpan>>> byPriority;

		/// <summary>
		/// Keyed by Id + Priority, so distinct entries with equal sums, such as Id 10 with Priority
		/// 5 and Id 12 with Priority 3, share one slot.
		/// </summary>
		private readonly Dictionary<FieldType, Dictionary<long, FileSpan>> byIdAndPriority;

		private RecordKey.ColumnCollection entries;

		public IEnumerable<FileSpan> Entries
		{
			get { return this.entries.Columns; }
		}

		public void Clear()
		{
			this.entries.Columns.Clear();
			this.byId.Clear();
			this.byPriority.Clear();
			this.byIdAndPriority.Clear();
		}

		public void Add2(FileSpan entry)
		{
			this.entries.Columns.Add(entry);

			if (this.byId.ContainsKey(entry.Key))
			{
				Dictionary<long, FileSpan> ids = this.byId[entry.Key];
				// An existing Id is overwritten here, though the flat list keeps both entries.
				ids[entry.Id] = entry;
			}
			else
			{
				Dictionary<long, FileSpan> ids = new Dictionary<long, FileSpan>();
				ids.Add(entry.Id, entry);
				this.byId.Add(entry.Key, ids);
			}

			if (this.byPriority.ContainsKey(entry.Key))
			{
				SortedDictionary<long, List<FileSpan>> priorities = this.byPriority[entry.Key];
				if (priorities.ContainsKey(entry.Priority))
				{
					priorities[entry.Priority].Add(entry);
				}
				else
				{
					List<FileSpan> bucket = new List<FileSpan>();
					bucket.Add(entry);
					priorities.Add(entry.Priority, bucket);
				}
			}
			else
			{
				SortedDictionary<long, List<FileSpan>> priorities = new SortedDictionary<long, List<FileSpan>>();
				List<FileSpan> bucket = new List<FileSpan>();
				bucket.Add(entry);
				priorities.Add(entry.Priority, bucket);
				this.byPriority.Add(entry.Key, priorities);
			}

			if (this.byIdAndPriority.ContainsKey(entry.Key))
			{
				Dictionary<long, FileSpan> combined = this.byIdAndPriority[entry.Key];
				// Indexer assignment, so a later entry with the same sum replaces the earlier one
				// instead of throwing.
				combined[entry.Id + entry.Priority] = entry;
				return;
			}

			Dictionary<long, FileSpan> newCombined = new Dictionary<long, FileSpan>();
			newCombined.Add(entry.Id + entry.Priority, entry);
			this.byIdAndPriority.Add(entry.Key, newCombined);
		}

		public void Remove(FileSpan entry)
		{
			this.entries.Columns.Remove(entry);

			if (this.byId.ContainsKey(entry.Key))
			{
				Dictionary<long, FileSpan> ids = this.byId[entry.Key];
				ids.Remove(entry.Id);
			}

			if (this.byPriority.ContainsKey(entry.Key))
			{
				SortedDictionary<long, List<FileSpan>> priorities = this.byPriority[entry.Key];
				if (priorities.ContainsKey(entry.Priority))
				{
					List<FileSpan> bucket = priorities[entry.Priority];
					// A bucket of one is dropped whole, so no empty list is left among the sorted
					// keys.
					if (bucket.Count == 1)
					{
						priorities.Remove(entry.Priority);
					}
					else
					{
						bucket.Remove(entry);
					}
				}
			}

			if (this.byIdAndPriority.ContainsKey(entry.Key))
			{
				Dictionary<long, FileSpan> combined = this.byIdAndPriority[entry.Key];
				combined.Remove(entry.Id + entry.Priority);
			}
		}

		public List<FileSpan> GetAllForKey(FieldType key)
		{
			List<FileSpan> result = new List<FileSpan>();
			if (this.byId.ContainsKey(key))
			{
				// Returns a new list, which is empty when the key is unknown.
				result.AddRange(this.byId[key].Values);
			}
			return result;
		}

		public FileSpan Find(FieldType key, long id)
		{
			if (!this.byId.ContainsKey(key))
			{
				return null;
			}

			Dictionary<long, FileSpan> ids = this.byId[key];
			if (!ids.ContainsKey(id))
			{
				return null;
			}
			return ids[id];
		}

		public FileSpan FindByIdPriority(FieldType key, long idAndPriority)
		{
			if (!this.byIdAndPriority.ContainsKey(key))
			{
				return null;
			}

			Dictionary<long, FileSpan> combined = this.byIdAndPriority[key];
			if (!combined.ContainsKey(idAndPriority))
			{
				return null;
			}
			return combined[idAndPriority];
		}

		public FileSpan FindNearest(FieldType key, long priority)
		{
			if (!this.byPriority.ContainsKey(key))
			{
				return null;
			}

			SortedDictionary<long, List<FileSpan>> priorities = this.byPriority[key];
			// Copied to a list so it can be indexed from the highest priority downward.
			List<long> keys = new List<long>(priorities.Keys);
			FileSpan nearest = null;

			// With priorities 2, 5 and 9, a request of 4 visits 9, then 5, stops at 2 and returns
			// the first entry at 5; a request of 10 returns null.
			for (int index = keys.Count - 1; index > -1; index--)
			{
				if (keys[index] < priority)
				{
					break;
				}
				nearest = priorities[keys[index]].First();
			}
			return nearest;
		}

		public EntryCache()
		{
			List<FileSpan> list = new List<FileSpan>();
			this.entries.Columns = list;
			this.byId = new Dictionary<FieldType, Dictionary<long, FileSpan>>();
			this.byPriority = new Dictionary<FieldType, SortedDictionary<long, List<FileSpan>>>();
			this.byIdAndPriority = new Dictionary<FieldType, Dictionary<long, FileSpan>>();
		}

		internal sealed class CacheKey
		{
			internal long Code;

			internal CacheKey()
			{
			}
		}
	}
}
