namespace KellermanSoftware.Licensing
{
    /// <summary>
    /// Values are positional from DES = 0. Reordering changes any stored numeric value.
    /// </summary>
    internal enum EncryptionProvider
    {
        //Weak Encryption - 56 bit key length
        DES,

        //Moderately Strong Encryption - 40 bit key length
        RC2,

        //Strong Encryption - 128/192/256 bit key length
        Rijndael,

        //Very Strong Encryption - 128 bit key length
        TripleDES,

        //Strong Encryption - 128 bit key length
        RC4
    }
}
