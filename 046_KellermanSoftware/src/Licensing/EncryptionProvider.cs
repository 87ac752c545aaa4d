/*
 * Names five encryption algorithms available as an internal licensing choice.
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
