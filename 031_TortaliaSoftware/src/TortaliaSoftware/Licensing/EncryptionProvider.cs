namespace TortaliaSoftware.Licensing
{
    /// <summary>
    /// Members take implicit values in declaration order, from DES as 0 through RC4 as 4. Inserting
    /// or reordering members changes the number behind every later choice, so any stored or passed
    /// integer would then select a different provider.
    /// </summary>
    internal enum EncryptionProvider : int
    {
        /// <summary>
        /// Data Encryption Standard.
        /// It is the USA gov standard encryption.
        /// It is not very secure since it uses 64 bit keys and has two weak keys.
        /// </summary>
        DES,
        /// <summary>
        /// Rivest Cipher 2.
        /// </summary>
        RC2,
        /// <summary>
        /// Advanced Encryption Standard.
        /// It uses a 128 bit block size verse the Rijndael ‘s variable block size.
        /// </summary>
        Rijndael,
        /// <summary>
        /// Triple Data Encryption Standard.
        /// It is based off DES using 3 individual keys.
        /// It is slow but secure.
        /// </summary>
        TripleDES,
        /// <summary>
        /// Rivest Cipher 4.
        /// </summary>
        RC4
    } // enum EncryptionProvider
}
