using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace TortaliaSoftware.NinjaDatabasePro
{		
	/// <summary>
	/// An index for a class
	/// </summary>
	public class Index
	{
		#region Fields

		/// <summary>
		/// This will be the class name such as User or Movie
		/// </summary>
		public string Name;
			
		private string _className;
		private string _indexName;
		private bool _isDirty;
		private IndexStyle _style;

		#endregion

		#region Public Properties

		/// <summary>
		/// The properties being used for the composite index. If only one property is named, the index isn't composite.
		/// </summary>
		public List<string> Properties = new List<string>();
		
		/// <summary>
		/// Holds all the non-unique items in a dictionary where the keys hold the primary key of the class and the the
		/// value holds the value if the property you passed to the constructor.
		/// </summary>
		public Dictionary<long, string> NonUniqueItems = new Dictionary<long, string>();
		
		/// <summary>
		/// Holds all the unique items in a dictionary where the keys hold the value of the property you passed
		/// to the constructor and the value holds the primary key of the class
		/// </summary>
		public Dictionary<string, long> UniqueItems = new Dictionary<string, long>();

		#endregion

		/// <summary>
		/// Default constructor. Sorts by unique index.
		/// </summary>
		public Index()
		{
			// New indexes are unique until Style is changed. Changing Style later does not move
			// entries between the two dictionaries.
			Style = IndexStyle.Unique;
		}		

		#region Properties

		/// <summary>
		/// Gets or sets the class name
		/// </summary>
		/// <value>The name of the class.</value>
		/// <remarks>This will get updated to whatever class is currently performing an action against the database</remarks>
		public string ClassName
		{
			get { return _className; }
			set { _className = value; }
		}

		/// <summary>
		/// Gets or sets the name of the index.
		/// </summary>
		/// <value>The name of the index.</value>
		/// <remarks>The index names are building with the name of the class + the index properties</remarks>
		public string IndexName
		{
			get { return _indexName; }
			set { _indexName = value; }
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Builds an error message describing the index violation
		/// </summary>
		public String BuildUniqueIndexViolationMessage(string indexValue, long primaryKey)
		{
			return String.Format("The value \"{0}\" with primary key \"{1}\" violates the unique index constraint for class \"{2}\" with index \"{3}\"",
			                     indexValue, primaryKey, ClassName, IndexName);			
		}	
	
		/// <summary>
		/// Determines if the index has changed and needs to be persisted
		/// </summary>
		public bool IsDirty
		{
			get { return _isDirty; }
			set { _isDirty = value; }
		}

		/// <summary>
		/// The style of the index
		/// </summary>
		public IndexStyle Style
		{
			get { return _style; }
			set { _style = value; }
		}

		/// <summary>
		/// Clears the index
		/// </summary>
		public void Clear()
		{
			// Clearing always marks the index dirty, even when it was already empty.
			IsDirty = true;
			UniqueItems.Clear();
			NonUniqueItems.Clear();
		}

		/// <summary>
		/// Sorts the index in the manner specified by the style
		/// </summary>
		public void SortIndex()
		{
			// The sort rebuilds the dictionary from the ordered pairs and relies on the new
			// dictionary keeping that insertion order when it is enumerated later. Unique indexes
			// order by value; non-unique ones order by value, then by primary key.
			if (Style == IndexStyle.Unique)
				UniqueItems = UniqueItems.OrderBy(pair => pair.Key).ToDictionary(pair => pair.Key, pair => pair.Value);
			else
				NonUniqueItems = NonUniqueItems.OrderBy(pair => pair.Value).ThenBy(pair => pair.Key).ToDictionary(pair => pair.Key, pair => pair.Value);
		}
		
		/// <summary>
		/// Gets all the primary keys in the index
		/// </summary>
		/// <returns>All of the primary keys</returns>
		public List<long> GetAllPrimaryKeys()
		{
			List<long> primaryKeys = new List<long>();

			// Without a prior SortIndex call, the keys come out in dictionary enumeration order.
			if (Style == IndexStyle.Unique)
				primaryKeys.AddRange(UniqueItems.Select(pair => pair.Value));
			else
				primaryKeys.AddRange(NonUniqueItems.Select(pair => pair.Key));

			return primaryKeys;
		}

        /// <summary>
        /// Gets all the primary keys in the index in descending order
        /// </summary>
        /// <returns>All the primary keys sorted in descending order</returns>
        public List<long> GetAllPrimaryKeysDescending()
        {
            List<long> primaryKeys = new List<long>();

            // Keys come out in the reverse of the SortIndex order. For example, unique entries
            // {"a":5, "b":2} give [2, 5].
            if (Style == IndexStyle.Unique)
                primaryKeys.AddRange(UniqueItems.OrderByDescending(pair => pair.Key).ToDictionary(pair => pair.Key, pair => pair.Value).Select(pair => pair.Value));
            else
                primaryKeys.AddRange(NonUniqueItems.OrderByDescending(pair => pair.Value).ThenByDescending(pair => pair.Key).ToDictionary(pair => pair.Key, pair => pair.Value).Select(pair => pair.Key));

            return primaryKeys;
        }

		/// <summary>
		/// Gets the primary keys.
		/// </summary>
		/// <param name="indexValue">The index value.</param>
		/// <returns></returns>
		public List<long> GetPrimaryKeys(string indexValue)
		{
			List<long> primaryKeys = new List<long>();

			if (Style == IndexStyle.Unique)
			{

				// An absent value gives an empty list rather than an exception.
				if (UniqueItems.ContainsKey(indexValue))
					primaryKeys.Add(UniqueItems[indexValue]);

			}
			else
			{
				// A non-unique lookup scans every entry and returns all keys whose value matches
				// exactly, or an empty list when none match.
				primaryKeys.AddRange(NonUniqueItems.Where(pair => pair.Value == indexValue)
												   .Select(pair => pair.Key));
			}
			return primaryKeys;
		}

		/// <summary>
		/// Deletes the specified primary key.
		/// </summary>
		/// <param name="primaryKey">The primary key.</param>
		public void Delete(long primaryKey)
		{
			if (Style == IndexStyle.Unique)
			{
				// The lookup scans all entries for the primary key. FirstOrDefault yields null
				// when nothing matches, which is what the null check relies on.
				var uniqueItem = UniqueItems.Where(pair => pair.Value == primaryKey)
				                     		.Select(pair => pair.Key).FirstOrDefault();
				if (uniqueItem != null)
				{
					UniqueItems.Remove(uniqueItem);
					IsDirty = true;
				}
			}
			else
			{
				// Deleting a key that is not present does nothing and leaves the dirty flag
				// unchanged.
				if (NonUniqueItems.ContainsKey(primaryKey))
				{
					NonUniqueItems.Remove(primaryKey);
					IsDirty = true;
				}
			}

		}
		/// <summary>
		/// Inserts the specified primary key.
		/// </summary>
		/// <param name="primaryKey">The primary key.</param>
		/// <param name="indexValue">The index value.</param>
		/// <exception cref="NinjaDbProException">Thrown when a unique index already contains the index value</exception>
		public void Insert(long primaryKey, string indexValue)
		{
			// The index is marked dirty before the duplicate check, so a rejected insert still
			// flags it for saving.
			IsDirty = true;

			if (Style == IndexStyle.Unique)
			{
				// A duplicate value throws NinjaDbProException, but a non-unique insert of an
				// existing primary key throws from Dictionary.Add instead.
				if (UniqueItems.ContainsKey(indexValue))
					throw new NinjaDbProException(BuildUniqueIndexViolationMessage(indexValue, primaryKey));

				UniqueItems.Add(indexValue, primaryKey);
			}
			else NonUniqueItems.Add(primaryKey, indexValue);
		}

		/// <summary>
		/// Updates the specified primary key.
		/// </summary>
		/// <param name="primaryKey">The primary key.</param>
		/// <param name="indexValue">The index value.</param>
		public void Update(long primaryKey, string indexValue)
		{
			if (Style == IndexStyle.Unique)
				UpdateUniqueIndex(primaryKey, indexValue);
			else
				UpdateNonUniqueIndex(primaryKey, indexValue);
		}

		#endregion

		#region Private Methods

		private void UpdateNonUniqueIndex(long primaryKey, string indexValue)
		{
			if (NonUniqueItems.ContainsKey(primaryKey))
			{
				// An unchanged value leaves the dirty flag alone, so no save is forced.
				if (NonUniqueItems[primaryKey] == indexValue) return;

				IsDirty = true;
				NonUniqueItems[primaryKey] = indexValue;
			}
			else
			{				
				//Allow an update that didn't previously exist
				IsDirty = true;
				// An update of a key that is not yet indexed is treated as an insert.
				NonUniqueItems.Add(primaryKey, indexValue);
			}
		}

		/// <summary>
		/// A unique index holds one value per primary key, so moving a key to a new value removes
		/// its old entry before adding the new one; an unchanged value returns without marking the
		/// index dirty.
		/// </summary>
		private void UpdateUniqueIndex(long primaryKey, string indexValue)
		{					
			if (UniqueItems.ContainsKey(indexValue))
			{
				//If the unique index hasn't changed, make sure there is not a different persistence object with that key
				if (UniqueItems[indexValue] == primaryKey) return;

				// The value already belongs to a different primary key, so the update is rejected
				// and the index is left unchanged.
				throw new NinjaDbProException(BuildUniqueIndexViolationMessage(indexValue, primaryKey));
			}
			else
			{
				//Check to see if we are attempting to update the index to something new. Delete the old index.
				bool itemExists = false;
				string oldValue = null;
				// Finding the old value means scanning every entry, because the dictionary is
				// keyed by value rather than by primary key.
				foreach (KeyValuePair<string, long> pair in UniqueItems)
				{
					if (pair.Value == primaryKey)
					{
						itemExists = true;
						oldValue = pair.Key;
						break;
					}
				}

				if (itemExists)
					UniqueItems.Remove(oldValue);

				//Add the new index and set the dirty flag to force a persist
				UniqueItems.Add(indexValue, primaryKey);
				IsDirty = true;
			}

		}
		#endregion
	}
}
