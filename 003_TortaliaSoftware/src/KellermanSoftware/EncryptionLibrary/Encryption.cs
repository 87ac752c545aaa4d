/*
 * Wraps a Rijndael cipher in CBC mode with ISO10126 padding. Its key is derived once, in the
 * constructor, from a caller string through PasswordDeriveBytes and a literal salt, and its IV
 * comes from a padded literal. EncryptBytesToString encrypts, Base64-encodes and prefixes the
 * result with the marker "|@*". DecryptStringToBytes removes three characters, Base64-decodes and
 * decrypts. IsStringEncrypted tests for the marker. Because the key and IV depend only on the key
 * string, two instances built from the same string can read each other's output.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace KellermanSoftware.EncryptionLibrary
{
    internal sealed class Encryption : IDisposable
    {
        /// <summary>
        /// Set once by Dispose(bool), after which repeated calls return early.
        /// </summary>
        private bool _disposed;
        private SymmetricAlgorithm _alg;
        private Encoding _encodingMethod = Encoding.UTF8;
        private CipherMode _cipherMode = CipherMode.CBC;

        public Encryption(string key)
        {
            _alg = new RijndaelManaged {Padding = PaddingMode.ISO10126, Mode = _cipherMode}; 
            // GetKey and GetIV both read _alg, so the algorithm must be created first.
            _alg.Key = GetKey(key);
            _alg.IV = GetIV();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            lock (this)
            {
                if (_disposed)
                {
                    return;
                }
                _disposed = true;

                if (disposing)
                {
                    // Indicate that the instance has been disposed.
                    GC.SuppressFinalize(this);
                }
            }
        }

        private byte[] GetIV()
        {
            // The literal is padded with '0' to at least 16 characters, and the first BlockSize/8
            // characters are encoded. With Rijndael's default 128-bit block this gives 16 bytes.
            byte[] IVArray = (_encodingMethod.GetBytes(("IV_PLACEHOLDER".PadRight(16, '0')
                ).ToCharArray(), 0, (_alg.BlockSize / 8)));
            return IVArray;
        }

        private byte[] GetKey(string strKey)
        {
            // For RijndaelManaged the legal sizes are 128 to 256 bits in steps of 64. A
            // 10-character key (80 bits) is padded with '*' to 16 characters, and a 20-character
            // key (160 bits) to 24. A 24-character key (192 bits) still becomes 32 characters,
            // because the formula always adds one step. A 40-character key is cut to 32.
            if (_alg.LegalKeySizes.Length > 0)
            {
                // Key sizes are in bits
                int keySize = strKey.Length * 8;
                int minSize = _alg.LegalKeySizes[0].MinSize;
                int maxSize = _alg.LegalKeySizes[0].MaxSize;
                int skipSize = _alg.LegalKeySizes[0].SkipSize;

                if (keySize > maxSize)
                {
                    strKey = strKey.Substring(0, (maxSize / 8));
                }
                else if (keySize < maxSize)
                {
                    // Pad up to the next legal key size
                    int validSize = (keySize <= minSize)
                        ? minSize
                        : (keySize - keySize%skipSize) + skipSize;

                    if (keySize < validSize)
                    {
                        strKey = strKey.PadRight(validSize/8, '*');
                    }
                }
            }

            // The adjusted string is the password, and the number of bytes requested equals its
            // length, so the derived key is 16, 24 or 32 bytes.
            PasswordDeriveBytes pwd = new PasswordDeriveBytes(strKey, _encodingMethod.GetBytes("SALT_PLACEHOLDER"));

            return pwd.GetBytes(strKey.Length);
        }

        public byte[] DecryptStringToBytes(string input)
        {
            // Null or empty input returns null rather than an empty array.
            if (String.IsNullOrEmpty(input))
            {
                return null;
            }

            // Remove prefix code for encrypted text
            input = input.Substring("|@*".Length);

            // The first three characters were removed without checking them, so callers should
            // confirm the marker with IsStringEncrypted before calling.
            byte[] decodedInput = Convert.FromBase64String(input);

            // Decrypt into a memory stream.
            using (MemoryStream ms = new MemoryStream())
            {
                // The ciphertext is written through the decryptor into ms. FlushFinalBlock
                // processes the last block and removes the padding before ms.ToArray reads the
                // plaintext.
                using (CryptoStream cs = new CryptoStream(ms, _alg.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(decodedInput, 0, decodedInput.Length);
                    cs.FlushFinalBlock();

                    return ms.ToArray();
                }
            }
        }

        public string EncryptBytesToString(byte[] bytes)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The data flows from plaintext through cs2 (encrypt), then cs1 (Base64), then
                // into ms.
                using (CryptoStream cs1 = new CryptoStream(ms, new ToBase64Transform(), CryptoStreamMode.Write))
                {
                    using (CryptoStream cs2 = new CryptoStream(cs1, _alg.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        // Encrypt the data.
                        cs2.Write(bytes, 0, bytes.Length);
                        // Flushing cs2 also finishes the inner CryptoStream, so the Base64 tail is
                        // in ms before it is read.
                        cs2.FlushFinalBlock();

                        // Writing left Position at the end, so the stream is rewound before it is
                        // read as text.
                        ms.Seek(0, SeekOrigin.Begin);

                        using (var sr = new StreamReader(ms))
                        { 
                            // return format: |@*Base64CrypText
                            return "|@*" + sr.ReadToEnd();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks if the string has been encrypted
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool IsStringEncrypted(string value)
        {
            // Only the three-character marker is checked. Any string that happens to begin with it
            // counts as encrypted.
            return value.StartsWith("|@*");
        }

    }
}
