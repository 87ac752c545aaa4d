namespace KellermanSoftware.NinjaWinRTDatabase
{
	#region Using


	#endregion

	/// <summary>
	/// When a relationship is expected to be one to many this enum is used to indicate if the two tables are parent / child
	/// </summary>
	public enum Relationship
	{
		/// <summary>
        /// The parent class
		/// </summary>
		Parent,

		/// <summary>
        /// The child class
		/// </summary>
		Child
	}
}
