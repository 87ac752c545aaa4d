/*
 * Enumerates five symmetric cipher algorithms by name, one member per choice.
 */
namespace TortaliaSoftware.Licensing
{
    enum EncryptionProvider
    {
        DES,
        RC2,
        Rijndael,
        TripleDES,
        RC4
    }
}
