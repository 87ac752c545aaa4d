using System;
using System.Collections.Generic;
using System.Linq;

namespace KellermanSoftware.NinjaDatabasePro
{
	/// <summary>
	/// Object to store multiple values of a column in memory.  
	/// Removes need to store entire object or deserialize from db.
	/// </summary>
	public class CompositeIndex<T>:BaseCompositeIndex<T> where T: class, new()
	{
		#region Properties

		/// <summary>
		/// Gets or sets the serialized dictionary to save the index to.
		/// </summary>
		/// <value>The serialized dictionary.</value>
		public override Dictionary<long, string> SerializedDictionary
		{
			get
			{
				// ToDictionary throws if two records share a primary key, so NonUniqueItems must
				// hold each primary key at most once.
				var result = NonUniqueItems.ToDictionary(x => x.PrimaryKey, x => x.GetIndexKey());
				return result;
			}
			set
			{
				// Rebuilds both collections from scratch, so any pending lazy values and prior
				// entries are dropped.
				NonUniqueItems = new List<CompositeIndexRecord<T>>(value.Count);

				if (Style == CompositeIndexStyle.UniqueAndNonUnique)
					UniqueItems = new Dictionary<string, CompositeIndexRecord<T>>(value.Count);


				foreach (var index in  value
					.Select(x => new CompositeIndexRecord<T>(this, x.Key, x.Value)))  
				{
					NonUniqueItems.Add(index);

					if (Style == CompositeIndexStyle.UniqueAndNonUnique)
						UniqueItems.Add(index.GetIndexKey(), index);
				}
			}
		}
		#endregion

		#region Private Fields
		protected Dictionary<string, CompositeIndexRecord<T>> UniqueItems = new Dictionary<string, CompositeIndexRecord<T>>();
		protected List<CompositeIndexRecord<T>> NonUniqueItems= new List<CompositeIndexRecord<T>>();
		#endregion

		#region Public Methods

		/// <summary>
		/// Clears the lazy values in the list
		/// </summary>
		public override void ClearLazyLoadedValues()
		{
			foreach (var item in NonUniqueItems)
				item.LazyValue = null;
		}

		/// <summary>
		/// Clears all index values
		/// </summary>
		public override void Clear()
		{
			IsDirty = true;
			// An emptied list has nothing to order, so no sort is owed.
			NeedsSorted = false;
			UniqueItems.Clear();
			NonUniqueItems.Clear();
		}

		/// <summary>
		/// Adds a value to the index
		/// </summary>
		public override void Insert(long primaryKey, List<object> indexValues)
		{
			string values = ObjectArrayStringSerializer.Serialize(indexValues);

			if (Style == CompositeIndexStyle.UniqueAndNonUnique)
			{
				// The check runs on the serialized string, so two value lists count as equal only
				// when they serialize identically.
				if (UniqueItems.ContainsKey(values))
					throw new NinjaDbProException(Common.BuildUniqueIndexViolationMessage(indexValues, primaryKey, ClassName, IndexName));
			}

			ProcessInsert(primaryKey, values);

		}

		/// <summary>
		/// Callers check uniqueness first; here UniqueItems.Add would throw on a duplicate key
		/// anyway.
		/// </summary>
		private void ProcessInsert(long primaryKey, string values)
		{
			var value = new CompositeIndexRecord<T>(this, primaryKey, values);

			IsDirty = true;
			// Appending breaks any ordering, so a sort is flagged on every insert.
			NeedsSorted = true;

			if (Style == CompositeIndexStyle.UniqueAndNonUnique)
				UniqueItems.Add(values, value);
			

			NonUniqueItems.Add(value);
		}

		/// <summary>
		/// Updates a value in the index
		/// </summary>
		public override void Update(long primaryKey, List<object> indexValues)
		{
			string values = (string)ObjectArrayStringSerializer.Serialize(indexValues);

			ProcessUpdate(primaryKey, values);

		}

		private void ProcessUpdate(long primaryKey, string values)
		{
			if (Style == CompositeIndexStyle.UniqueAndNonUnique)
				ProcessUniqueUpdate(primaryKey, values);

			ProcessNonUniqueUpdate(primaryKey, values);
		}

		private void ProcessUniqueUpdate(long primaryKey, string values)
		{
			// Same values already owned by this key means nothing changes; owned by another key is
			// a violation.
			if (UniqueItems.ContainsKey(values))
			{
				if (UniqueItems[values].PrimaryKey == primaryKey)
					return;

				throw new NinjaDbProException(Common.BuildUniqueIndexViolationMessage(values, primaryKey, ClassName, IndexName));
			}

			bool found = false;
			object keyToRemove = null;

			// UniqueItems is keyed by value, so finding the old entry for this key needs a full
			// scan.
			foreach (KeyValuePair<string, CompositeIndexRecord<T>> x in UniqueItems)
			{
				if (x.Value.PrimaryKey == primaryKey)
				{
					found = true;
					keyToRemove = x.Key;
					break;
				}
			}

			if (found)
			{
				// The old entry is removed before the new one is added so one key never holds two
				// unique entries.
				UniqueItems.Remove((string)keyToRemove);
			}

			var value =new CompositeIndexRecord<T>(this, primaryKey, values);
			UniqueItems.Add(values, value);
			IsDirty = true;
		}

		private void ProcessNonUniqueUpdate(long primaryKey, string values)
		{
			var existingVal = NonUniqueItems.FirstOrDefault(x=>x.PrimaryKey == primaryKey);
			// An update for an unknown key acts as an insert into the list.
			if (existingVal == null)
			{
				existingVal = new CompositeIndexRecord<T>(this,primaryKey, values);
				NonUniqueItems.Add(existingVal);
				IsDirty = true;
				NeedsSorted = true;
			}
			else if (existingVal.GetIndexKey() != values)
			{
				IsDirty = true;
				NeedsSorted = true;
				existingVal.SetIndexKey(values);
				// The cached record is dropped since its index values no longer match the stored
				// key.
				existingVal.LazyValue = null;
			}
		}

		/// <summary>
		/// Deletes a value from the index
		/// </summary>
		public override void Delete(long primaryKey)
		{
			if (Style == CompositeIndexStyle.UniqueAndNonUnique)
			{
				// Both lookups scan the dictionary, so a unique delete costs two linear passes.
				if (UniqueItems.Any(x => x.Value.PrimaryKey == primaryKey))
				{
					var itemToRemove = UniqueItems.First(x => x.Value.PrimaryKey == primaryKey).Key;
					UniqueItems.Remove(itemToRemove);
					IsDirty = true;
					NeedsSorted = true;
				}
			}

			var nonUnique = NonUniqueItems.FirstOrDefault(x => x.PrimaryKey == primaryKey);
			if (nonUnique != null)
			{
				NonUniqueItems.Remove(nonUnique);
				IsDirty = true;
				NeedsSorted = true;
			}
		}

		/// <summary>
		/// Gets the primary keys of the items with the matching index value
		/// </summary>
		/// <param name="indexValue">The index value</param>
		/// <returns>A list of the primary keys</returns>
		public override List<long> GetPrimaryKeys(object indexValue)
		{
			// Matching uses Common.Compare on the whole serialized key rather than plain string
			// equality.
			var searchString = (string) Common.ChangeType(indexValue, typeof (object), typeof (string));

			var matches = NonUniqueItems.Where(x => Common.Compare(x.GetIndexKey(), searchString))
				.Select(x => x.PrimaryKey).ToList();

			return matches;
		}


		/// <summary>
		/// Returns all of the primary keys in the index
		/// </summary>
		/// <returns>List of primary keys</returns>
		public override List<long> GetAllPrimaryKeys()
		{
		    var matches = NonUniqueItems
		        .Select(x => x.PrimaryKey).ToList();

			return matches;
		}




		/// <summary>
		/// Returns all of the items in the index
		/// </summary>
		/// <returns>List of CompositeIndexRecords</returns>	
		public override List<CompositeIndexRecord<T>> Query()
		{
			// Returns the live list, so callers that change it change the index directly.
			return NonUniqueItems;
		}

        /// <summary>
        /// Returns a matching list of CompositeIndexRecord
        /// </summary>
        /// <param name="indexValues">The index values to find</param>
        /// <returns>List of CompositeIndexRecord.  Empty if not found</returns>
        public override List<CompositeIndexRecord<T>> GetIndexRecordExactMatch(List<object> indexValues)
        {
            List<CompositeIndexRecord<T>> results = new List<CompositeIndexRecord<T>>();

            var value = ObjectArrayStringSerializer.Serialize(indexValues);

            if (Style == CompositeIndexStyle.UniqueAndNonUnique)
            {
                // A unique index holds at most one record per value, so this yields zero or one
                // item.
                if (UniqueItems.ContainsKey(value))
                    results.Add(UniqueItems[value]);
            }
            else
            {
                results.AddRange(NonUniqueItems.Where(x => x.GetIndexKey() == value));
            }

            return results;
        }
		#endregion

	}
}
