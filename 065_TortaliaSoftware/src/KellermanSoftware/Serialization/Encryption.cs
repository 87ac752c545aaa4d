using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace KellermanSoftware.Serialization
{
    /// <summary>
    /// AES (Rijndael) encryption of byte arrays, the key derived from the password and the Salt (PBKDF2, 1000 iterations)
    /// </summary>
    public class Encryption : IEncryption
    {
        /// <summary>
        /// Default char array for the initialization vector
        /// </summary>
        private static readonly char[] DefaultAesChars =
        {
            '~', '#', '!', '?', '@', '%', '.', '^', 'f', 'A', '7', '9', '&', '|', ';', 'Z'
        };

        /// <summary>
        /// Constructor
        /// </summary>
        public Encryption()
        {
            BlockSize = 128;
            KeySize = 128;
            Salt = "holyMoly";
        }

        /// <summary>
        /// Block size of algorithm, default 128
        /// </summary>
        public int BlockSize { get; set; }

        /// <summary>
        /// The default = 128, Possible values = 128, 192, 256
        /// </summary>
        public int KeySize { get; set; }

        /// <summary>
        /// Salt to use in the password derivation function
        /// </summary>
        public string Salt { get; set; }

        /// <summary>
        /// Encrypts a byte array with the given password
        /// </summary>
        public byte[] EncryptBytes(byte[] inputBytes, string password)
        {
            return CryptBytes(inputBytes, password, true);
        }

        /// <summary>
        /// Decrypts a byte array with the given password
        /// </summary>
        public byte[] DecryptBytes(byte[] inputBytes, string password)
        {
            return CryptBytes(inputBytes, password, false);
        }

        /// <summary>
        /// Encrypts or decrypts based on the encrypt flag
        /// </summary>
        private byte[] CryptBytes(byte[] inputBytes, string password, bool encrypt)
        {
            using (var aes = new RijndaelManaged())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.BlockSize = BlockSize;
                aes.KeySize = KeySize;

                using (var keyDerivation = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(password), Encoding.UTF8.GetBytes(Salt), 1000))
                {
                    aes.Key = keyDerivation.GetBytes(KeySize / 8);
                }

                aes.IV = Encoding.UTF8.GetBytes(DefaultAesChars, 0, BlockSize / 8);

                using (var ms = new MemoryStream())
                using (var transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                using (var cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                {
                    cs.Write(inputBytes, 0, inputBytes.Length);
                    cs.FlushFinalBlock();
                    return ms.ToArray();
                }
            }
        }
    }
}
