namespace KellermanSoftware.NinjaWinRTDatabase.Storages
{
	#region Using


	#endregion

	/// <summary>
	/// Enumerates file modes
	/// </summary>
	public enum FileMode
	{
		/// <summary>
        /// Creates a new file if it does not exist
		/// </summary>
		Create,

		/// <summary>
        /// Opens an existing file
		/// </summary>
		Open,

		/// <summary>
        /// Creates a file if it does not exist. If it exists the file is opened.
		/// </summary>
	OpenOrCreate
	}
}
