using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
 
namespace KellermanSoftware.NinjaWinRTDatabase.Indices
{
	/// <summary>
	/// Contains the logic to handle indexing on a Table
	/// </summary>
	internal sealed class IndexLogic
	{
		//Indices for each database table
		private readonly List<TableIndex> _tableIndices = new List<TableIndex>();
		private readonly NinjaDbPro _ninjaDbPro;

		public IndexLogic(NinjaDbPro ninjaDbPro)
		{
			_ninjaDbPro = ninjaDbPro;
		}

		/// <summary>
		/// Gets a specific index for a database table type
		/// </summary>
		public async Task<IIndex> GetIndexAsync(Int32 tableId, String indexName)
		{
			TableIndex tableIndex = await LoadOrCreateTableIndexAsync(tableId).ConfigureAwait(false);

			IEnumerable<IIndex> indices = from o in tableIndex.Indices
										  where o.IndexName == indexName
										  select o;

			// This public lookup returns null for an unknown name, while the private generic
			// GetIndexAsync throws NinjaDbProException.
			return indices.FirstOrDefault();
		}

		public async Task<IEnumerable<String>> GetIndicesForTypeAsync(Int32 tableId)
		{
			TableIndex tableIndex = await LoadOrCreateTableIndexAsync(tableId).ConfigureAwait(false);

			return tableIndex.Indices.Select(o => o.IndexName);
		}

		/// <summary>
		/// Returns the keys sorted by their index
		/// </summary>
		public async Task<List<Int64>> GetKeysSortedByIndexAsync<T>(String indexName) where T : class, new()
		{
			// An unknown index name throws here instead of returning an empty list.
			IIndex index = await GetIndexAsync<T>(indexName).ConfigureAwait(false);
			return index.GetAllPrimaryKeys();
		}

		/// <summary>
		/// Returns the keys sorted by their index desc
		/// </summary>
		public async Task<List<Int64>> GetKeysSortedByIndexDescendingAsync<T>(String indexName) where T : class, new()
		{
			IIndex index = await GetIndexAsync<T>(indexName).ConfigureAwait(false);
			return index.GetAllPrimaryKeysDescending();
		}

		/// <summary>
		/// Adds a simple single string, float, date, or int index
		/// </summary>
		public Task AddSingleIndexAsync<T, TIndex>(String indexName, String propertyName, IndexStyle indexStyle) where T : class, new()
		{
			SingleIndex<T, TIndex> singleIndex = new SingleIndex<T, TIndex>
													 {
														 IndexName = indexName,
														 PropertyName = propertyName,
														 Style = indexStyle
													 };

			return AddSingleIndexAsync(singleIndex);
		}

		/// <summary>
		/// Adds a single index of your design
		/// </summary>
		public Task AddSingleIndexAsync<T, TIndex>(BaseSingleIndex<T, TIndex> singleIndex) where T : class, new()
		{
			return AddIndexAsync<T>(singleIndex);
		}

		/// <summary>
		/// Adds a composite index for multiple properties
		/// </summary>
		public Task AddCompositeIndexAsync<T>(String indexName, List<String> properties, IndexStyle indexStyle) where T : class, new()
		{
			CompositeIndex<T> compositeIndex = new CompositeIndex<T>
												   {
													   IndexName = indexName,
													   Properties = properties,
													   Style = indexStyle
												   };

			return AddCompositeIndexAsync(compositeIndex);
		}

		/// <summary>
		/// Adds a multi index of your design
		/// </summary>
		public Task AddCompositeIndexAsync<T>(BaseCompositeIndex<T> compositeIndex) where T : class, new()
		{
			return AddIndexAsync<T>(compositeIndex);
		}

		/// <summary>
		/// If lazy loading is true, this will clear all in memory cached values for a specific index
		/// </summary>
		public async Task ClearLazyLoadedValuesAsync<T>(String indexName) where T : class, new()
		{
			IIndex index = await GetIndexAsync<T>(indexName).ConfigureAwait(false);
			index.ClearLazyLoadedValues();
		}

		/// <summary>
		/// Removes a specific type from any indices that it is assigned to
		/// </summary>
		public async Task RemoveTypeFromIndicesAsync(Type type)
		{
			Int32 tableId = _ninjaDbPro.GetTableId(type);

			//Delete all indices for this table
			await _ninjaDbPro.DeleteWithoutLockAsync<TableIndex>(tableId).ConfigureAwait(false);

			// The whole cache is cleared, not only this table's entry. Every table index is loaded
			// from the store again on next use.
			ClearIndexCache(); //Reset the cache since we deleted and indexing the entire table
		}

		/// <summary>
		/// Reads all the items and rebuilds their indices
		/// </summary>
		public async Task ReIndexAsync<T>(String indexName) where T : class, new()
		{
			IIndex index = await GetIndexAsync<T>(indexName).ConfigureAwait(false);

			Type type = typeof(T);
			Int32 tableId = _ninjaDbPro.GetTableId(type);
			TableIndex tableIndex = await LoadOrCreateTableIndexAsync(tableId).ConfigureAwait(false);

			//This is super inefficient, but it will be rare that you need to do this operation. When in doubt, use existing tools
			//not our own
			PropertyInfo primaryKeyInfo = TypeHelper.GetPrimaryKeyProperty(type);

			List<T> values = await _ninjaDbPro.LoadAllWithoutLockAsync<T>().ConfigureAwait(false);
			// The index is emptied before every stored object is inserted again, so entries of
			// objects that no longer exist do not remain.
			index.Clear();

			// At most one of these two casts is used. Single indexes are tried first, as in
			// InsertObjectToIndicesAsync.
			ISingleIndex singleIndex = index as ISingleIndex;
			ICompositeIndex compositeIndex = index as ICompositeIndex;

			foreach (T objectInstance in values)
			{
				// The primary key value has to convert to Int64. For example, an Int32 key of 5
				// becomes 5L.
				Int64 primaryKey = Convert.ToInt64(primaryKeyInfo.GetValue(objectInstance, null));

				if (singleIndex != null)
				{
					InsertIntoSingleIndex(singleIndex, type, objectInstance, primaryKey);
				}
				else
					if (compositeIndex != null)
					{
						InsertIntoMultiIndex(compositeIndex, type, objectInstance, primaryKey);
					}
			}

			// The index was changed in memory, so the table index is marked dirty to make the save
			// below write it.
			tableIndex.IsDirty = true;

			await SaveTableIndexIfDirtyAsync(tableId).ConfigureAwait(false);
		}

		/// <summary>
		/// Removes a specific index
		/// </summary>
		public async Task RemoveIndexAsync(Type type, String indexName)
		{
			Int32 tableId = _ninjaDbPro.GetTableId(type);
			TableIndex tableIndex = await LoadOrCreateTableIndexAsync(tableId).ConfigureAwait(false);

			IIndex indexToRemove = tableIndex.Indices.FirstOrDefault(o => o.IndexName == indexName);

			if (indexToRemove != null)
			{
				tableIndex.Indices.Remove(indexToRemove);
				// The record is saved or deleted right below, so nothing is left dirty for a later
				// save.
				tableIndex.IsDirty = false;

				// After the last index is removed, the stored record is deleted. The now empty
				// table index stays in the cache.
				if (tableIndex.Indices.Any())
				{
					await _ninjaDbPro.SaveWithoutLockAsync(tableIndex).ConfigureAwait(false);
				}
				else
				{
					//No more indexes for this type
					//Remove the table index record from this type 
					await _ninjaDbPro.DeleteWithoutLockAsync(tableIndex).ConfigureAwait(false);
				}
			}
		}

		/// <summary>
		/// Once indices have been created and are part of a query an in memory index entry (which is a dictionary) will be created for that index for performance.
		/// Use this method to delete these indexes from memory.
		/// </summary>
		public void ClearIndexCache()
		{
			_tableIndices.Clear();
		}

		/// <summary>
		/// Creates an optimized select query based on the indices that are associated with the value
		/// </summary>
		public async Task<List<SingleIndexRecord<T, TIndex>>> CreateIndexQueryAsync<T, TIndex>(String indexName)
			where T : class, new()
		{
			IIndex index = await GetIndexAsync<T>(indexName).ConfigureAwait(false);

			BaseSingleIndex<T, TIndex> singleIndex = index as BaseSingleIndex<T, TIndex>;

			if (singleIndex == null)
			{
				String err = String.Format(
					"Index {0} is not of type SingleIndex. Use CreatCompositeIndexQuery for querying CompositeIndexes values.",
					indexName);
				throw new NinjaDbProException(err);
			}

			return singleIndex.Query();
		}

		/// <summary>
		/// Creates an optimized select query based on the indices that are associated with the value
		/// </summary>
		public async Task<List<CompositeIndexRecord<T>>> CreateCompositeIndexQueryAsync<T>(String indexName)
			where T : class, new()
		{
			IIndex index = await GetIndexAsync<T>(indexName).ConfigureAwait(false);

			BaseCompositeIndex<T> compositeIndex = index as BaseCompositeIndex<T>;

			if (compositeIndex == null)
			{
				String err = String.Format(
					"Index {0} is not of type CompositeIndex. Use CreatIndexQuery for querying single values.",
					indexName);

				throw new NinjaDbProException(err);
			}

			return compositeIndex.Query();
		}

		/// <summary>
		/// Creates an optimized LIKE select query based on the indices that are associated with the value
		/// </summary>
		public async Task<List<SingleIndexRecord<T, TIndex>>> CreateMatchingIndexQueryAsync<T, TIndex>(
			String indexName, TIndex valueToFind) where T : class, new()
		{
			IIndex index = await GetIndexAsync<T>(indexName).ConfigureAwait(false);

			BaseSingleIndex<T, TIndex> singleIndex = index as BaseSingleIndex<T, TIndex>;

			if (singleIndex == null)
			{
				String err = String.Format(
					"Index {0} is not of type SingleIndex. Use CreateMatchingCompositeIndexQuery for querying CompositeIndexes values.",
					indexName);
				throw new NinjaDbProException(err);
			}

			// Only exact matches for valueToFind are returned.
			return singleIndex.GetIndexRecordExactMatch(valueToFind);
		}

		/// <summary>
		/// Creates an optimized LIKE select query based on the indices that are associated with the value
		/// </summary>
		public async Task<List<CompositeIndexRecord<T>>> CreateMatchingCompositeIndexQueryAsync<T>(
			String indexName, List<Object> valuesToFind) where T : class, new()
		{
			IIndex index = await GetIndexAsync<T>(indexName).ConfigureAwait(false);

			BaseCompositeIndex<T> compositeIndex = index as BaseCompositeIndex<T>;

			if (compositeIndex == null)
			{
				String err = String.Format(
					"Index {0} is not of type compositeIndex. Use CreateMatchingIndexQuery for querying single values.",
					indexName);
				throw new NinjaDbProException(err);
			}

			// valuesToFind must line up with the composite index Properties in order.
			return compositeIndex.GetIndexRecordExactMatch(valuesToFind);
		}

		/// <summary>
		/// Called after an insert of an object to keep all indexes up to date
		/// </summary>
		public async Task InsertObjectToIndicesAsync(Type type, Object objectValue, Int64 primaryKey)
		{
			Int32 tableId = _ninjaDbPro.GetTableId(type);

			TableIndex tableIndex = await LoadOrCreateTableIndexAsync(tableId).ConfigureAwait(false);

			// Every index of the table gets the new object. Nothing is saved here; the caller
			// saves through SaveTableIndexIfDirtyAsync or SaveAllDirtyIndicesAsync.
			foreach (IIndex index in tableIndex.Indices)
			{
				ISingleIndex singleIndex = index as ISingleIndex;

				if (singleIndex != null)
				{
					InsertIntoSingleIndex(singleIndex, type, objectValue, primaryKey);
				}
				else
				{
					ICompositeIndex compositeIndex = index as ICompositeIndex;

					if (compositeIndex != null)
					{
						InsertIntoMultiIndex(compositeIndex, type, objectValue, primaryKey);
					}
				}
			}
		}

		/// <summary>
		/// Called after an update of an object to keep all indexes up to date
		/// </summary>
		public async Task UpdateObjectToIndicesAsync(Int32 tableId, Type type, Object objectValue, Int64 primaryKey)
		{
			TableIndex tableIndex = await LoadOrCreateTableIndexAsync(tableId).ConfigureAwait(false);

			// Only the in-memory indexes are updated here. Saving is left to the caller.
			foreach (IIndex index in tableIndex.Indices)
			{
				ISingleIndex singleIndex = index as ISingleIndex;

				if (singleIndex != null)
				{
					UpdateSingleIndex(singleIndex, type, objectValue, primaryKey);
				}
				else
				{
					ICompositeIndex compositeIndex = index as ICompositeIndex;

					if (compositeIndex != null)
					{
						UpdateMultiIndex(compositeIndex, type, objectValue, primaryKey);
					}
				}
			}
		}

		/// <summary>
		/// Called when an object is deleted to keep the indices up to date
		/// </summary>
		public async Task RemoveObjectFromIndicesAsync(Int32 tableId, Int64 primaryKey)
		{
			TableIndex tableIndex = await LoadOrCreateTableIndexAsync(tableId).ConfigureAwait(false);

			foreach (IIndex index in tableIndex.Indices)
			{
				// Delete is called on every index of the table, including indexes that may never
				// have held this key.
				index.Delete(primaryKey);
			}
		}

		/// <summary>
		/// Saves the indices if they are marked as dirty
		/// </summary>
		public async Task SaveTableIndexIfDirtyAsync(Int32 tableId)
		{
			TableIndex tableIndex = await LoadOrCreateTableIndexAsync(tableId).ConfigureAwait(false);

			if (tableIndex.IsDirty)
			{
				// The flag is reset before the save is awaited.
				tableIndex.IsDirty = false;
				await _ninjaDbPro.SaveWithoutLockAsync(tableIndex).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Saves all indices if any are marked dirty
		/// </summary>
		public async Task SaveAllDirtyIndicesAsync()
		{
			//Need to prevent exceptions when the collection changes
			foreach (TableIndex tableIndex in _tableIndices.ToList())
			{
				if (tableIndex.IsDirty)
				{
					tableIndex.IsDirty = false;
					await _ninjaDbPro.SaveWithoutLockAsync(tableIndex).ConfigureAwait(false);
				}
			}
		}

		/// <summary>
		/// Adds a new index
		/// </summary>
		private async Task AddIndexAsync<T>(IIndex index) where T : class, new()
		{
			Type type = typeof(T);
			Int32 tableId = _ninjaDbPro.GetTableId(type);

			TableIndex tableIndex = await LoadOrCreateTableIndexAsync(tableId).ConfigureAwait(false);

			// The name check runs after the table index is loaded, so a blank name still leaves
			// that table index in the cache.
			if (String.IsNullOrEmpty(index.IndexName))
				throw new NinjaDbProException("Index Name Blank");

			// Don't allow an index with the same name
			if (tableIndex.Indices.Any(o => o.IndexName == index.IndexName))
			{
				// If you get this, use RemoveIndex first
				String err = String.Format("Index {0} already exists for {1}", index.IndexName, type.Name);
				throw new NinjaDbProException(err);
			}

			//Ensure all declared index properties exist
			String[] properties = null;

			ISingleIndex singleIndex = index as ISingleIndex;

			if (singleIndex != null)
			{
				// A single index is checked as a one-element property list, so both kinds share
				// VerifyAllPropertiesExist.
				properties = new[] {singleIndex.PropertyName};
			}
			else
			{
				ICompositeIndex compositeIndex = index as ICompositeIndex;
				if (compositeIndex != null)
				{
					properties = compositeIndex.Properties.ToArray();
				}
			}

			// An index that is neither single nor composite is neither added nor saved, and no
			// error is raised.
			if (properties == null)
				return;

			VerifyAllPropertiesExist(index, type, properties);
			
			// ClassName holds the short type name, without the namespace.
			index.ClassName = type.Name;
			index.DatabaseReference = _ninjaDbPro;
			tableIndex.Indices.Add(index);

			// The whole table index is saved just below, so the dirty flag is cleared here to keep
			// a later dirty save from writing the same data again.
			tableIndex.IsDirty = false;

			//The first index of a table has no stored table index record yet, so it must be inserted
			bool isFirstIndex = tableIndex.Indices.Count() == 1;

			// ForceInsert is switched on only around the save of a table's first index and
			// switched back off after it. Later saves of the same record go through as normal
			// saves.
			if (isFirstIndex)
				_ninjaDbPro.ForceInsert = true;

			await _ninjaDbPro.SaveWithoutLockAsync(tableIndex).ConfigureAwait(false);

			if (isFirstIndex)
				_ninjaDbPro.ForceInsert = false;
		}

		/// <summary>
		/// Loads or creates a table index
		/// </summary>
		private async Task<TableIndex> LoadOrCreateTableIndexAsync(int tableId)
		{
			TableIndex tableIndex = _tableIndices.FirstOrDefault(o => o.Id == tableId);

			if (tableIndex != null)
				return tableIndex;

			tableIndex = await _ninjaDbPro.LoadWithoutLockAsync<TableIndex>(tableId).ConfigureAwait(false);

			// If nothing loaded, create a new one
			if (tableIndex == null)
			{
				// The new table index is not written to the store here. It is stored only once an
				// index is added and saved.
				tableIndex = new TableIndex {Id = tableId};
			}
			else
			{
				//Restore non serializable references
				foreach (var index in tableIndex.Indices)
				{
					// DatabaseReference is not restored by loading, so each loaded index has it
					// set again here before anything uses the index.
					index.DatabaseReference = _ninjaDbPro;
				}
			}

			// The table index is cached even when it was just created empty and never stored.
			// Later calls for the same table id then share this instance and its Indices list.
			_tableIndices.Add(tableIndex);

			return tableIndex;
		}
		
		/// <summary>
		/// Checks if all properties exist for a particular class type
		/// </summary>
		private void VerifyAllPropertiesExist(IIndex index, Type type, params String[] properties)
		{
			foreach (String property in properties)
			{
				if (string.IsNullOrEmpty(property))
				{
					String allowedValues = string.Format("Blank Index Property for class type of {0} for index {1}",
														 type.Name,
														 index.IndexName);

					throw new NinjaDbProException(allowedValues);
				}

				// Get a list of all writable properties names on this type
				PropertyInfo propertyInfo = TypeHelper.GetPropertyInfoByName(type, property);

				if (propertyInfo == null)
				{
					String allowedValues = string.Format("Property {0} does not exist for class type of {1} for index {2}",
														 property,
														 type.Name,
														 index.IndexName);

					throw new NinjaDbProException(allowedValues);
				}
			}
		}

		/// <summary>
		/// Returns an index for a specific table type
		/// </summary>
		private async Task<IIndex> GetIndexAsync<T>(String indexName) where T : class, new()
		{
			Type type = typeof(T);
			Int32 tableId = _ninjaDbPro.GetTableId(type);

			TableIndex tableIndex = await LoadOrCreateTableIndexAsync(tableId).ConfigureAwait(false);

			IIndex index = tableIndex.Indices.FirstOrDefault(o => o.IndexName == indexName);

			if (index == null)
			{
				String err = String.Format("Index does not exist {0}.{1}", type.Name, indexName);
				throw new NinjaDbProException(err);
			}

			return index;
		}

		/// <summary>
		/// Inserts an item into the single index
		/// </summary>
		private static void InsertIntoSingleIndex(ISingleIndex singleIndex, Type type, Object objectValue, Int64 primaryKey)
		{
			//Get the property from the name
			Object obValue = TypeHelper.GetPropertyValue(type,
														   objectValue,
														   singleIndex.PropertyName);

			singleIndex.Insert(primaryKey, obValue);
		}

		/// <summary>
		/// Updates an item to the single index
		/// </summary>
		private static void UpdateSingleIndex(ISingleIndex singleIndex, Type type, Object objectValue, Int64 primaryKey)
		{
			//Get the property from the name
			Object obValue = TypeHelper.GetPropertyValue(type,
														   objectValue,
														   singleIndex.PropertyName);

			singleIndex.Update(primaryKey, obValue);
		}

		/// <summary>
		/// Inserts an item into a composite index
		/// </summary>
		private static void InsertIntoMultiIndex(ICompositeIndex compositeIndex, Type type, Object objectValue, Int64 primaryKey)
		{
			// If they only pass in a single property name we still want to treat must as a list
			List<Object> values = GetMultiIndexValues(compositeIndex, type, objectValue);

			compositeIndex.Insert(primaryKey, values);
		}

		/// <summary>
		/// Updates an item in a composite index
		/// </summary>
		private static void UpdateMultiIndex(ICompositeIndex compositeIndex, Type type, Object objectValue, Int64 primaryKey)
		{
			// If they only pass in a single property name we still want to treat must as a list
			List<Object> values = GetMultiIndexValues(compositeIndex, type, objectValue);

			compositeIndex.Update(primaryKey, values);
		}

		/// <summary>
		/// Returns all values for a composite index
		/// </summary>
		public static List<Object> GetMultiIndexValues(ICompositeIndex compositeIndex, Type type, Object objectValue)
		{
			//Get each property to build up the list of values to insert
			var query = from property in compositeIndex.Properties
						select GetPropertyValue(type, objectValue, property);

			// The values follow the order of Properties. For example, Properties ["Last", "First"]
			// gives [lastValue, firstValue], and exact-match lookups must pass their values in
			// that same order.
			return query.ToList();
		}

		/// <summary>
		/// Returns a property value by reflection
		/// </summary>
		private static Object GetPropertyValue(Type type, Object value, String propertyName)
		{
			PropertyInfo propertyInfo = TypeHelper.GetPropertyInfoByName(type, propertyName);
			// A property that cannot be found gives null, so the index stores null for it instead
			// of failing. AddIndexAsync checks names only when the index is added.
			return propertyInfo != null ? propertyInfo.GetValue(value, null) : null;
		}
	}
}
