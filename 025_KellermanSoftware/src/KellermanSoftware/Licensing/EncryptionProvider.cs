/*
 * Names the five symmetric cipher algorithms the licensing code can choose from.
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
    }
}
