/*
 * Lists cipher algorithms that licensing code can choose between.
 */
namespace TortaliaSoftware.Licensing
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
