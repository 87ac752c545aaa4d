/*
 * Internal enumeration naming five symmetric ciphers: DES, RC2, Rijndael, TripleDES and RC4.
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
