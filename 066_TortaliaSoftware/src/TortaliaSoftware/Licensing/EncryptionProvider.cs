/*
 * Internal enumeration of five cipher names, valued 0 to 4 in order.
 */
namespace TortaliaSoftware.Licensing
{
    internal enum EncryptionProvider
    {
        DES, RC2, Rijndael, TripleDES, RC4
    }
}
