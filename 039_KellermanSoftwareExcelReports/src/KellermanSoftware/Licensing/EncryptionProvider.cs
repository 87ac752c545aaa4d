namespace KellermanSoftware.Licensing
{
	/// <summary>
	/// Encryption Providers available in .NET
	/// </summary>
	internal enum EncryptionProvider
	{
		/// <summary>
		/// Data Encryption Standard (DES) Encryption Provider
		/// </summary>
		DES,

		/// <summary>
		/// RC2 was designed by Ron Rivest in 1987 as 40-bit strong encryption
		/// </summary>
		RC2,

		/// <summary>
		/// Rijindael was designed by Joan Daemen and Vincent Rijmen in 1998 as AES (Advanced Encryption Standard)
		/// </summary>
		Rijndael,

		/// <summary>
		/// Triple DES was designed by IBM in the 1970s as 56/64-bit strong encryption
		/// </summary>
		TripleDES,

		/// <summary>
		/// RC4 is a stream cipher and variable-length key algorithm developed by Ron Rivest for RSA Security.
		/// </summary>
		RC4
	}
}
