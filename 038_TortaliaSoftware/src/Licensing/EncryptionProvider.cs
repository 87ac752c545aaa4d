/*
 * Symmetric cipher choices visible only within this assembly, numbered implicitly from zero in
 * declared order.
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
