namespace KellermanSoftware.NinjaWinRTDatabase.Indices
{
	#region Using


	#endregion

	/// <summary>
    /// Defines indices to be unique or non unique
	/// </summary>
	public enum IndexStyle
	{
		/// <summary>
        /// The index is unique, so only 1 primary key can be associated with the value.
		/// </summary>
		Unique,

		/// <summary>
        /// The index is non-unique, so many primary keys can be associated with the same value.
		/// </summary>
		NonUnique
	}
}
