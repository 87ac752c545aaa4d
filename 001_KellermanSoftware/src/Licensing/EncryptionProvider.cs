/*
 * Names five symmetric cipher algorithms as constants, with no behavior defined here.
 */
using System.Security.Cryptography;

namespace KellermanSoftware.Licensing
{
    internal enum EncryptionProvider
    {
        DES,
        RC2,
        Rijndael,
        TripleDES,
        RC4,
    }
}
