/*
 * Encrypts and decrypts byte arrays with AES in CBC mode with PKCS7 padding through the Windows
 * Runtime crypto APIs. Each call derives the key from the password by PBKDF2-SHA1 over the Salt
 * string with 1000 iterations, and takes the IV from a fixed character array. DecryptBytes
 * reverses EncryptBytes only when password, Salt and KeySize are the same for both calls.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using Windows.Storage.Streams;
using SymmetricAlgorithmNames = Windows.Security.Cryptography.Core.SymmetricAlgorithmNames;

namespace TortaliaSoftware.SerializationWinRT
{
    public sealed class Encryptor
    {
        SerializerException.Token keySizeHolder = new SerializerException.Token();
        string salt;
        public uint KeySize
        {
            [System.Runtime.CompilerServices.SpecialName]
            get
            {
                return keySizeHolder.Sequence;
            }

            [System.Runtime.CompilerServices.SpecialName]
            set
            {
                this.keySizeHolder.Sequence = value;
            }
        }

        public string Salt
        {
            [System.Runtime.CompilerServices.SpecialName]
            get
            {
                return salt;
            }

            [System.Runtime.CompilerServices.SpecialName]
            set
            {
                salt = value;
            }
        }

        public Encryptor()
        {
            // KeySize is in bits and is divided by 8 to get the key byte count, so the default 128
            // gives a 16-byte key. AES keys must be 16, 24 or 32 bytes.
            KeySize = 128;
            Salt = ReflectionHelpers.StringTable.DecodeString(3, 1226136205, 7);
        }

        public byte[] EncryptBytes(byte[] inputBytes, string password)
        {
            return Transform(inputBytes, password, true);
        }

        public byte[] DecryptBytes(byte[] inputBytes, string password)
        {
            return Transform(inputBytes, password, false);
        }

        IBuffer DeriveKey(string password)
        {
            var be = BinaryStringEncoding.Utf8;
            IBuffer bf = CryptographicBuffer.ConvertStringToBinary(password, be);
            IBuffer bg = CryptographicBuffer.ConvertStringToBinary(this.Salt, be);
            string bh = KeyDerivationAlgorithmNames.Pbkdf2Sha1;
            KeyDerivationAlgorithmProvider bi = KeyDerivationAlgorithmProvider.OpenAlgorithm(bh);
            KeyDerivationParameters bj = KeyDerivationParameters.BuildForPbkdf2(bg, 1000);
            CryptographicKey bk = bi.CreateKey(bf);
            // Values that are not a multiple of 8 are truncated by the integer division. For
            // example, 130 yields 16 bytes.
            return CryptographicEngine.DeriveKeyMaterial(bk, bj, this.KeySize / 8);
        }

        IBuffer GetInitializationVector(uint length)
        {
            // Takes the first length characters, which is the algorithm's block length (16 for
            // AES). The array has exactly 16 ASCII characters, so length must not exceed 16 and
            // each character encodes to one byte.
            byte[] be = System.Text.Encoding.UTF8.GetBytes(initializationVector, 0, (int)length);
            return CryptographicBuffer.CreateFromByteArray(be);
        }

        static readonly char[] initializationVector = new char[] { 'I', 'V', '_', 'P', 'L', 'A', 'C', 'E', 'H', 'O', 'L', 'D', 'E', 'R', '_', '1' };

        byte[] Transform(byte[] input, string password, bool encrypt)
        {
            IBuffer bg = CryptographicBuffer.CreateFromByteArray(input);
            string bh = SymmetricAlgorithmNames.AesCbcPkcs7;
            SymmetricKeyAlgorithmProvider bi = SymmetricKeyAlgorithmProvider.OpenAlgorithm(bh);
            IBuffer bj = DeriveKey(password);
            CryptographicKey bk = bi.CreateSymmetricKey(bj);
            IBuffer bl = GetInitializationVector(bi.BlockLength);
            // The same key and IV are rebuilt on both paths, which is what lets decryption invert
            // encryption.
            IBuffer bm = encrypt ? CryptographicEngine.Encrypt(bk, bg, bl) : CryptographicEngine.Decrypt(bk, bg, bl);
            return bm.ToArray();
        }
    }
}
