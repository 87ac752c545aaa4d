namespace KellermanSoftware.NinjaWinRTDatabase.Indices
{
	#region Using

	using System;
	using System.Collections.Generic;

	#endregion

	/// <summary>
    /// Defines an Index interface.
    /// Indices track how to determine which primary keys correspond to index values (secondary keys). Conceptually think of an index as
    /// a sorted dictionary: SortedDictionary&lt;object,List&lt;long&gt;&gt;
	/// </summary>
	public interface IIndex
	{
		// ReSharper disable UnusedMember.Global
		/// <summary>
        /// The name of the index.
		/// </summary>
		/// <value>The name of the index.</value>
		string IndexName
		{
			// Identifies the index within its class; together with ClassName it names what the
			// index covers.
			get;
			set;
		}

		/// <summary>
        /// The name of the class that contains the properties that correspond to the index.
		/// </summary>
		/// <value>The name of the class.</value>
		string ClassName
		{
			get;
			set;
		}

		/// <summary>
        /// Indicates if the index needs written to storage
		/// </summary>
		/// <value>
        /// Returns true if the index needs written to storage
		/// </value>
		bool IsDirty
		{
			// Set when the in-memory contents differ from what storage holds, so writers can skip
			// clean indexes.
			get;
			set;
		}

		// ReSharper restore UnusedMember.Global
		/// <summary>
        /// The indices to be defined, unique or non unique
		/// </summary>
		/// <value>The style.</value>
		IndexStyle Style
		{
			// With Unique, at most one primary key may share a value; NonUnique allows many.
			get;
			set;
		}

		/// <summary>
        /// Indicates if the index needs sorted
		/// </summary>
		/// <value><c>true</c> if [needs sorted]; otherwise, <c>false</c>.</value>
		bool NeedsSorted
		{
			// When true, the sorted getters may return keys out of order until SortIndex runs.
			get;
			set;
		}

		/// <summary>
        /// Holds a reference to the database
		/// </summary>
		/// <value>The database reference.</value>
		NinjaDbPro DatabaseReference
		{
			get;
			set;
		}

		/// <summary>
        /// Clears lazy loaded values when lazy loading is on
		/// </summary>
		void ClearLazyLoadedValues();

		/// <summary>
        /// Used to clear all indices.
		/// </summary>
		void Clear();

		/// <summary>
        /// Returns all primary keys sorted by index from highest to lowest value
		/// </summary>
		/// <returns>List&lt;System.Int64&gt;.</returns>
		List<long> GetAllPrimaryKeysDescending();

		/// <summary>
        /// Deletes the specified primary key from the index.
		/// </summary>
		/// <param name="primaryKey">The primary key.</param>
		void Delete(long primaryKey);

		/// <summary>
        /// Gets the primary keys. The size of the array can never be guaranteed because multiple records can have the same indexed value
		/// </summary>
		/// <param name="indexValue">The index value.</param>
		/// <returns>List&lt;System.Int64&gt;.</returns>
		List<long> GetPrimaryKeys(object indexValue);

		/// <summary>
        /// Returns all primary keys sorted by index from lowest to highest value
		/// </summary>
		/// <returns>List&lt;System.Int64&gt;.</returns>
		List<long> GetAllPrimaryKeys();

		/// <summary>
        /// Sorts the index
		/// </summary>
		void SortIndex();
	}
}
