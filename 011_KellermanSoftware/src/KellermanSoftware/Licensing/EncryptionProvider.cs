/*
 * Names five symmetric cipher algorithms that code can select between.
 */
namespace KellermanSoftware.Licensing
{    
    internal enum EncryptionProvider
    {
        DES,
        RC2,
        Rijndael,
        TripleDES,
        RC4
    };
}
