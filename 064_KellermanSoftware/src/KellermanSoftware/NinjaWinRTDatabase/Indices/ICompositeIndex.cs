namespace KellermanSoftware.NinjaWinRTDatabase.Indices
{
	#region Using

	using System.Collections.Generic;

	#endregion

	/// <summary>
    /// Defines a composite index interface. Composite indices track multiple properties, but not the object itself
	/// </summary>
	public interface ICompositeIndex : IIndex
	{
		// ReSharper disable UnusedMethodReturnValue.Global
		/// <summary>
        /// Properties with the index. Their order determines the order of index values in other overloads
		/// </summary>
		/// <value>The properties.</value>
		List<string> Properties
		{
			// Every values list passed to Insert or Update is matched to these names by position,
			// so reordering it changes what each value means.
			get;
			set;
		}

		/// <summary>
        /// Inserts the specified primary key.
		/// </summary>
		/// <param name="primaryKey">The primary key.</param>
        /// <param name="indexValues">The index values in same order as the Properties list.</param>
		void Insert(long primaryKey, List<object> indexValues);

		/// <summary>
        /// Updates the specified primary key.
		/// </summary>
		/// <param name="primaryKey">The primary key.</param>
        /// <param name="indexValues">The index values in same order as the Properties list.</param>
		void Update(long primaryKey, List<object> indexValues);
		// ReSharper restore UnusedMethodReturnValue.Global
	}
}
