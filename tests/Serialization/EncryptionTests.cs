/*
 * Checks that Encryption, used through IEncryption, round-trips bytes with a password and pads
 * output to whole 16-byte blocks. Changing the salt, the key size or the case of the password must
 * change the ciphertext, and a wrong password must throw.
 */
using System.Security.Cryptography;
using System.Text;
using KellermanSoftware.Serialization;
using Xunit;

namespace Tests.Serialization
{
    [Collection("Serialization")]
    public class EncryptionTests
    {
        private static readonly byte[] Plain = Encoding.UTF8.GetBytes("The quick brown fox jumps over the lazy dog");

        [Fact]
        public void BytesRoundTripThroughIEncryption()
        {
            IEncryption encryption = new Encryption { Salt = "pepper and salt", KeySize = 256, BlockSize = 128 };

            byte[] encrypted = encryption.EncryptBytes(Plain, "secret");

            Assert.NotEqual(Plain, encrypted);
            // A 128-bit block size means 16-byte blocks, so the padded output length is a multiple
            // of 16.
            Assert.Equal(0, encrypted.Length % 16);
            Assert.Equal(Plain, encryption.DecryptBytes(encrypted, "secret"));
        }

        [Fact]
        public void KeyDependsOnPasswordSaltAndKeySize()
        {
            var encryption = new Encryption();
            byte[] encrypted = encryption.EncryptBytes(Plain, "secret");

            Assert.NotEqual(encrypted, new Encryption { Salt = "another salt" }.EncryptBytes(Plain, "secret"));
            Assert.NotEqual(encrypted, new Encryption { KeySize = 192 }.EncryptBytes(Plain, "secret"));
            Assert.NotEqual(encrypted, encryption.EncryptBytes(Plain, "Secret"));
            // ThrowsAny also accepts subclasses of CryptographicException.
            Assert.ThrowsAny<CryptographicException>(() => encryption.DecryptBytes(encrypted, "wrong password"));
        }
    }
}
