/*
 * Encrypts and decrypts byte arrays with AES in CBC mode with PKCS7 padding, through the Windows
 * Runtime crypto APIs. The key is derived from the password by PBKDF2 with SHA-1, the Salt and
 * 1000 iterations, and is KeySize/8 bytes long; the initialization vector comes from the fixed
 * DefaultAesChars table. Both directions run the same CryptBytes path and differ only in the
 * engine call, so a round trip needs the same password, Salt and KeySize on both sides. Each call
 * reads the current property values.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using Windows.Storage.Streams;

namespace KellermanSoftware.SerializationWinRT
{
    /// <summary>
    /// Encryptor using AES encryption on bytes
    /// </summary>
    public sealed class Encryptor
    {
        private uint _keySize;
        private string _salt;

        /// <summary>
        /// Default char array for AES
        /// </summary>
        private static readonly char[] DefaultAesChars =
        {
            '~', '#', '!', '?', '@', '%', '.', '^', 'f', 'A', '7', '9', '&', '|', ';', 'Z'
        };

        /// <summary>
        /// Constructor
        /// </summary>
        public Encryptor()
        {
            // A decrypting instance must use these same defaults; changing either one afterwards
            // means earlier output no longer decrypts with the new settings.
            KeySize = 128;
            Salt = "holyMoly";
        }

        /// <summary>
        /// The default = 128, Possible values = 128, 192, 256
        /// </summary>
        public uint KeySize
        {
            get
            {
                return _keySize;
            }

            set
            {
                _keySize = value;
            }
        }

        /// <summary>
        /// Salt to use in the password derivation function
        /// </summary>
        public string Salt
        {
            get
            {
                return _salt;
            }

            set
            {
                _salt = value;
            }
        }

        /// <summary>
        /// Encrypts a byte array with the given password
        /// </summary>
        /// <param name="inputBytes">The bytes to encrypt</param>
        /// <param name="password">The password</param>
        /// <returns>Encrypted bytes</returns>
        public byte[] EncryptBytes(byte[] inputBytes, string password)
        {
            return CryptBytes(inputBytes, password, true);
        }

        /// <summary>
        /// Decrypts a byte array with the given password
        /// </summary>
        /// <param name="inputBytes">Bytes to decrypt</param>
        /// <param name="password">Password to decrypt with</param>
        /// <returns></returns>
        public byte[] DecryptBytes(byte[] inputBytes, string password)
        {
            return CryptBytes(inputBytes, password, false);
        }

        /// <summary>
        /// Encrypts or decrypts based on the encrypt flag
        /// </summary>
        /// <param name="inputBytes">Input data</param>
        /// <param name="password">Password to use on the crypt operation</param>
        /// <param name="encrypt">True to Encrypt, False to decrypt</param>
        /// <returns>Encrypted or decrypted bytes</returns>
        private byte[] CryptBytes(byte[] inputBytes, string password, bool encrypt)
        {
            IBuffer dataToEncryptBuffer = CryptographicBuffer.CreateFromByteArray(inputBytes);

            string aes = SymmetricAlgorithmNames.AesCbcPkcs7;

            var symProvider = SymmetricKeyAlgorithmProvider.OpenAlgorithm(aes);
            IBuffer symmetricKeyBuffer = GetPasswordKey(password);

            var symmetricKey = symProvider.CreateSymmetricKey(symmetricKeyBuffer);

            // AES reports a 16-byte block, so the vector is built from the first 16 chars of
            // DefaultAesChars. It is the same on every call, which is how DecryptBytes reproduces
            // the vector EncryptBytes used without the vector being stored in the output.
            IBuffer initializationVectorBuffer = GetInitializationVector(symProvider.BlockLength);

            // With PKCS7, encryption always adds padding up to the next multiple of 16 bytes, so
            // both 20 and 16 input bytes give 32; input to decryption must be a whole number of
            // blocks.
            IBuffer encryptedBuffer = encrypt ? CryptographicEngine.Encrypt(symmetricKey, dataToEncryptBuffer, initializationVectorBuffer) : CryptographicEngine.Decrypt(symmetricKey, dataToEncryptBuffer, initializationVectorBuffer);


            // ToArray copies the buffer into a new byte array for the caller.
            return encryptedBuffer.ToArray();
        }

        /// <summary>
        /// Returns a key based on the password, the current KeySize, and the 
        /// current Salt.  Uses the PKBDF2 derivation function.
        /// </summary>
        /// <param name="password">The password to get the key</param>
        /// <returns></returns>
        private IBuffer GetPasswordKey(string password)
        {
            const BinaryStringEncoding encoding = BinaryStringEncoding.Utf8;

            IBuffer passwordBuffer = CryptographicBuffer.ConvertStringToBinary(password, encoding);
            IBuffer saltBuffer = CryptographicBuffer.ConvertStringToBinary(Salt, encoding);

            var keyDerivationProvider = KeyDerivationAlgorithmProvider.OpenAlgorithm(KeyDerivationAlgorithmNames.Pbkdf2Sha1);

            // The iteration count, salt and hash must match between encrypt and decrypt, or a
            // different key results.
            var parameters = KeyDerivationParameters.BuildForPbkdf2(saltBuffer, 1000);
            CryptographicKey keyOriginal = keyDerivationProvider.CreateKey(passwordBuffer);

            // KeySize is in bits: 128 gives 16 bytes, 192 gives 24 and 256 gives 32, the three key
            // lengths AES accepts.
            IBuffer keyMaterial = CryptographicEngine.DeriveKeyMaterial(keyOriginal, parameters, KeySize / 8);

            return keyMaterial;
        }

        /// <summary>
        /// Returns the initialization vector from the char array
        /// </summary>
        /// <param name="length">Length of the initialization vector converted to bytes</param>
        /// <returns></returns>
        private IBuffer GetInitializationVector(uint length)
        {
            // Each char in the table is ASCII, so each encodes to one UTF-8 byte and 16 chars make
            // the 16-byte vector; a length above the table's 16 chars makes GetBytes throw
            // ArgumentOutOfRangeException.
            byte[] bytes=System.Text.Encoding.UTF8.GetBytes(DefaultAesChars, 0, (int)length);
            IBuffer initializationVectorBuffer = CryptographicBuffer.CreateFromByteArray(bytes);

            return initializationVectorBuffer;
        }

    }
}
