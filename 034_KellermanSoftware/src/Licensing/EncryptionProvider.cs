/*
 * Names five symmetric cipher algorithms as choices for the licensing code.
 */
namespace KellermanSoftware.Licensing
{
    enum EncryptionProvider
    {
        DES,
        RC2,
        Rijndael,
        TripleDES,
        RC4,
    }
}
