using System.Collections.Generic;
using System.Linq;

namespace KellermanSoftware.Caching
{
	/// <summary>
	/// Keeps every entry in one list plus three per-key lookups: by id, by sorted priority buckets,
	/// and by id plus priority.
	/// </summary>
	internal sealed partial class EntryCache
	{
		private readonly Dictionary<FieldType, Dictionary<long, CacheEntry2>> byId;

		private readonly Dictionary<FieldType, SortedDictionary<long, List<CacheEntry2>>> byPriority;

		private readonly Dictionary<FieldType, Dictionary<long, CacheEntry2>> byIdAndPriority;

		private RecordKey.ColumnCollection entries;

		public IEnumerable<CacheEntry2> Entries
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

		/// <summary>
		/// Adding the same id twice under a key replaces the id lookup entry but leaves both copies
		/// in the list and priority bucket.
		/// </summary>
		public void Add2(CacheEntry2 entry)
		{
			this.entries.Columns.Add(entry);

			if (this.byId.ContainsKey(entry.Key))
			{
				Dictionary<long, CacheEntry2> ids = this.byId[entry.Key];
				ids[entry.Id] = entry;
			}
			else
			{
				Dictionary<long, CacheEntry2> ids = new Dictionary<long, CacheEntry2>();
				ids.Add(entry.Id, entry);
				this.byId.Add(entry.Key, ids);
			}

			if (this.byPriority.ContainsKey(entry.Key))
			{
				SortedDictionary<long, List<CacheEntry2>> priorities = this.byPriority[entry.Key];
				if (priorities.ContainsKey(entry.Priority))
				{
					priorities[entry.Priority].Add(entry);
				}
				else
				{
					List<CacheEntry2> bucket = new List<CacheEntry2>();
					bucket.Add(entry);
					priorities.Add(entry.Priority, bucket);
				}
			}
			else
			{
				SortedDictionary<long, List<CacheEntry2>> priorities = new SortedDictionary<long, List<CacheEntry2>>();
				List<CacheEntry2> bucket = new List<CacheEntry2>();
				bucket.Add(entry);
				priorities.Add(entry.Priority, bucket);
				this.byPriority.Add(entry.Key, priorities);
			}

			if (this.byIdAndPriority.ContainsKey(entry.Key))
			{
				Dictionary<long, CacheEntry2> combined = this.byIdAndPriority[entry.Key];
				// The combined key is a plain sum, so id 3 with priority 5 and id 5 with priority
				// 3 both map to 8; the later one wins.
				combined[entry.Id + entry.Priority] = entry;
				return;
			}

			Dictionary<long, CacheEntry2> newCombined = new Dictionary<long, CacheEntry2>();
			newCombined.Add(entry.Id + entry.Priority, entry);
			this.byIdAndPriority.Add(entry.Key, newCombined);
		}

		/// <summary>
		/// Removal relies on reference equality in the list and bucket; a different instance with
		/// equal fields is not removed from them.
		/// </summary>
		public void Remove(CacheEntry2 entry)
		{
			this.entries.Columns.Remove(entry);

			if (this.byId.ContainsKey(entry.Key))
			{
				Dictionary<long, CacheEntry2> ids = this.byId[entry.Key];
				ids.Remove(entry.Id);
			}

			if (this.byPriority.ContainsKey(entry.Key))
			{
				SortedDictionary<long, List<CacheEntry2>> priorities = this.byPriority[entry.Key];
				if (priorities.ContainsKey(entry.Priority))
				{
					List<CacheEntry2> bucket = priorities[entry.Priority];
					// A bucket with one entry is dropped whole so empty priority levels never
					// remain in the sorted dictionary.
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
				Dictionary<long, CacheEntry2> combined = this.byIdAndPriority[entry.Key];
				combined.Remove(entry.Id + entry.Priority);
			}
		}

		public List<CacheEntry2> GetAllForKey(FieldType key)
		{
			List<CacheEntry2> result = new List<CacheEntry2>();
			if (this.byId.ContainsKey(key))
			{
				result.AddRange(this.byId[key].Values);
			}
			return result;
		}

		public CacheEntry2 Find(FieldType key, long id)
		{
			if (!this.byId.ContainsKey(key))
			{
				return null;
			}

			Dictionary<long, CacheEntry2> ids = this.byId[key];
			if (!ids.ContainsKey(id))
			{
				return null;
			}
			return ids[id];
		}

		public CacheEntry2 FindByIdPriority(FieldType key, long idAndPriority)
		{
			if (!this.byIdAndPriority.ContainsKey(key))
			{
				return null;
			}

			Dictionary<long, CacheEntry2> combined = this.byIdAndPriority[key];
			if (!combined.ContainsKey(idAndPriority))
			{
				return null;
			}
			return combined[idAndPriority];
		}

		/// <summary>
		/// Walks priorities from highest down and stops below the requested value, so the result is
		/// the first entry of the lowest priority that is at least the one given, or null if none.
		/// </summary>
		public CacheEntry2 FindNearest(FieldType key, long priority)
		{
			if (!this.byPriority.ContainsKey(key))
			{
				return null;
			}

			SortedDictionary<long, List<CacheEntry2>> priorities = this.byPriority[key];
			// Keys are copied into a list so they can be indexed from the end.
			List<long> keys = new List<long>(priorities.Keys);
			CacheEntry2 nearest = null;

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

		/// <summary>
		/// The id and priority dictionaries start empty, so lookups return null or an empty list
		/// until entries are added.
		/// </summary>
		public EntryCache()
		{
			List<CacheEntry2> list = new List<CacheEntry2>();
			this.entries.Columns = list;
			this.byId = new Dictionary<FieldType, Dictionary<long, CacheEntry2>>();
			this.byPriority = new Dictionary<FieldType, SortedDictionary<long, List<CacheEntry2>>>();
			this.byIdAndPriority = new Dictionary<FieldType, Dictionary<long, CacheEntry2>>();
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
