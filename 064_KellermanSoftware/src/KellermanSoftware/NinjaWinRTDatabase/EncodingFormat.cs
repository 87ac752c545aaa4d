namespace KellermanSoftware.NinjaWinRTDatabase
{
	#region Using


	#endregion

	/// <summary>
	/// Indicates if the file should be encrypted, compressed or both.
	/// </summary>
	public enum EncodingFormat
	{
		/// <summary>
        /// No encryption or compression takes place
		/// </summary>
		Plain,

		/// <summary>
        /// Encryption and Compression takes place
		/// </summary>
	EncryptedAndCompressed,

		/// <summary>
        /// Encryption takes place
		/// </summary>
	Encrypted,

		/// <summary>
        /// Compression takes place
		/// </summary>
	Compressed
	}
}
