namespace KellermanSoftware.NinjaWinRTDatabase.Indices
{
	#region Using

	using System;

	#endregion

	/// <summary>
    /// Defines a Single Index interface. Single indices track a single index value for objects.
	/// </summary>
	public interface ISingleIndex : IIndex
	{
		// ReSharper disable UnusedMethodReturnValue.Global
		/// <summary>
        /// The single property in the class that corresponds to the index
		/// </summary>
		/// <value>The name of the property.</value>
		string PropertyName
		{
			// Values passed to Insert and Update are the current values of this property on the
			// stored object.
			get;
			set;
		}

		/// <summary>
        /// Inserts the specified primary key.
		/// </summary>
        /// <param name="primaryKey">The primary key.</param>
        /// <param name="indexValue">The index value.</param>
		// ReSharper restore UnusedMethodReturnValue.Global
		void Insert(long primaryKey, object indexValue);

		/// <summary>
        /// Updates the specified primary key.
		/// </summary>
		/// <param name="primaryKey">The primary key.</param>
        /// <param name="indexValue">The index value.</param>
		void Update(long primaryKey, object indexValue);
	}
}
