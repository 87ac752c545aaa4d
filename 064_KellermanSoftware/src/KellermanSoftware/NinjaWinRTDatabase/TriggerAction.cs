namespace KellermanSoftware.NinjaWinRTDatabase
{
	#region Using


	#endregion

	/// <summary>
	/// Used to call an event before or after an insertion, deletion or update takes place
	/// </summary>
	public enum TriggerAction
	{
		/// <summary>
        /// Triggers before an instance is inserted
		/// </summary>
		BeforeInsert = 0,

		/// <summary>
        /// Triggers after an instance is inserted
		/// </summary>
		AfterInsert = 1,

		/// <summary>
        /// Triggers before an instance is updated
		/// </summary>
		BeforeUpdate = 2,

		/// <summary>
        /// Triggers after an instance has been updated
		/// </summary>
		AfterUpdate = 3,

		/// <summary>
		/// Triggers after an instance has been deleted
		/// </summary>
	AfterDelete = 4
	}
}
