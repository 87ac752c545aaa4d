namespace KellermanSoftware.Licensing
{
    /// <summary>
    /// Supported encryption methods
    /// </summary>
    internal enum EncryptionProvider
    {
        /// <summary>
        /// Fast encryption using Key and IV
        /// </summary>
        DES,

        /// <summary>
        /// RC2 block cipher
        /// </summary>
        RC2,

        /// <summary>
        /// The .NET Compact Framework 3.5 does not contain classes for the managed implementation of the Rijndael algorithm.
        /// The .NET Compact Framework uses platform invoke to access these classes.
        /// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/netcomp/html/netcomprjndaelmanaged.asp
        /// 32-bit key is needed for this implementation - slowest, best security
        /// </summary>
        Rijndael,

        /// <summary>
        /// Middle level security
        /// </summary>
        TripleDES,

        /// <summary>
        /// RC4/ARC4/ARCFOUR - very fast, but less secure
        /// http://en.wikipedia.org/wiki/RC4
        /// </summary>
        RC4
    }
}
