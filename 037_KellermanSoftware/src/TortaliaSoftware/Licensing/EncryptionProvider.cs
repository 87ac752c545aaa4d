/*
 * Lists five cipher choices; members take implicit values 0 through 4 in declaration order.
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
