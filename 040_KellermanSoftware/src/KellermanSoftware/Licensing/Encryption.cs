/*
 * Encrypts and decrypts strings, memory streams and files with DES, RC2, Rijndael, TripleDES or a
 * built-in RC4. For every non-RC4 call, InitializeAlgorithm first builds a fresh algorithm in alg.
 * It derives the key from strKey and strSalt through GetKey and the IV from ivChars through GetIV,
 * so Key, Salt and PaddingMode must be set before the call and must match between encryption and
 * decryption. Block-cipher string results are Base64 and RC4 results are hex. The stream overloads
 * wrap the string ones, and the file overloads stream through Base64 transforms. GetKey may pad or
 * cut strKey in place.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace KellermanSoftware.Licensing
{
    /// <summary>
    ///     Provides encryption utilities
    /// </summary>
    internal class Encryption
    {
        #region | Constructors |

        /// <summary>
        ///     Constructor sets a default Initialization Vector
        /// </summary>
        public Encryption()
        {
            // GetIV takes the first BlockSize/8 characters of this array, so its 16 entries cover
            // block sizes up to 128 bits.
            ivChars = new[] { 'A', '#', '!', '?', '@', '%', '.', '^', 'f', 'A', '7', '9', '&', '|', ';', 'Z' };
        }


        /// <summary>
        ///     Constructor sets a default Initialization Vector
        ///     Also allows setting of strKey
        /// </summary>
        public Encryption(string strKey, string strSalt)
            : this()
        {
            // The key is only stored here. GetKey later fits it to a legal length for whichever
            // algorithm a call selects.
            this.strKey = strKey;
            this.strSalt = strSalt;
        }

        #endregion


        #region | Public |

        /// <summary>
        ///     Paddding mode
        /// </summary>
        public PaddingMode PaddingMode
        {
            get { return _paddingMode; }
            // This value is read by InitializeAlgorithm on every call, so a change takes effect on
            // the next Encrypt or Decrypt. Decryption must use the same mode that encryption used.
            set { _paddingMode = value; }
        }


        /// <summary>
        ///     Password for the encryption
        /// </summary>
        public string Key
        {
            // After any block-cipher call this returns the key as GetKey adjusted it, which may be
            // truncated or padded with '#'.
            get { return strKey; }
            set { strKey = value; }
        }

        /// <summary>
        ///     Salt for the encryption
        /// </summary>
        public string Salt
        {
            get { return strSalt; }
            set { strSalt = value; }
        }

        #endregion

        #region | Private Common |

        /// <summary>
        ///     Generates the IV
        /// </summary>
        /// <returns></returns>
        private byte[] GetIV()
        {
            byte[] ivArray;
            // Both branches compute the same bytes: the first BlockSize/8 characters of ivChars
            // encoded as UTF-8. That is 8 characters for the 64-bit blocks of DES, RC2 and
            // TripleDES, and 16 for Rijndael once InitializeAlgorithm has set its block size to
            // 128.
            if (provider == EncryptionProvider.Rijndael)
            {
                ivArray = Encoding.UTF8.GetBytes(ivChars, 0, alg.BlockSize / 8);
            }
            else
            {
                ivArray = Encoding.UTF8.GetBytes(ivChars, 0, alg.BlockSize / 8);
            }

            return ivArray;
        }


        /// <summary>
        ///     Generates a key based on the key string from the constructor or property
        /// </summary>
        /// <returns></returns>
        private byte[] GetKey()
        {
            //http://msdn2.microsoft.com/en-us/library/system.security.cryptography.symmetricalgorithm.legalkeysizes.aspx
            if (alg.LegalKeySizes.Length > 0)
            {
                // Key sizes
                int keySize = strKey.Length * 8;
                // keySize counts 8 bits per character of strKey. Only the first legal range is
                // consulted, and its bounds decide whether the key is cut or padded below.
                int minSize = alg.LegalKeySizes[0].MinSize;
                int maxSize = alg.LegalKeySizes[0].MaxSize;
                int skipSize = alg.LegalKeySizes[0].SkipSize;

                // Worked example for Rijndael (128 to 256 bits in steps of 64): a 40-character key
                // is 320 bits and is cut to 32 characters. For TripleDES (128 to 192, step 64), a
                // 20-character key is 160 bits, giving 160 - 32 + 64 = 192, so it is padded to 24
                // characters. A key at or below the minimum is padded to the minimum, for example
                // 5 characters become 8 for DES.
                if (keySize > maxSize)
                {
                    // Is too big, cut key to fit into next smaller available key size
                    strKey = strKey.Substring(0, maxSize / 8);
                }
                else if (keySize < maxSize)
                {
                    // Deterine valid key size
                    int validSize = keySize <= minSize ? minSize : keySize - (keySize % skipSize) + skipSize;

                    // The adjusted key is written back to strKey, so the Key property and later
                    // calls see the changed value.
                    if (keySize < validSize)
                    {
                        // Is too short, pad to fit into next valid key size
                        strKey = strKey.PadRight(validSize / 8, '#');
                    }
                }
            }

            // The key bytes are derived from the adjusted key text and the UTF-8 salt. The same
            // key and salt always give the same bytes, which is what lets Decrypt rebuild the key
            // that Encrypt used.
            PasswordDeriveBytes secretKey =
                new PasswordDeriveBytes(strKey, Encoding.UTF8.GetBytes(strSalt));
            // The byte count equals the adjusted character count, which is the legal key size in
            // bytes, for example 24 bytes for a 192-bit TripleDES key.
            return secretKey.GetBytes(strKey.Length);
        }


        /// <summary>
        ///     Setup the encryption algorithm
        /// </summary>
        /// <param name="encryptionType">the encryption type</param>
        private void InitializeAlgorithm(EncryptionProvider encryptionType)
        {
            //Set the provider - You can add new providers here
            switch (encryptionType)
            {
                // RC4 has no case here. Every public method branches off RC4 before reaching
                // InitializeAlgorithm: the string overloads return early and the file overloads
                // throw.
                case EncryptionProvider.DES:
                    alg = new DESCryptoServiceProvider();
                    provider = EncryptionProvider.DES;
                    break;
                case EncryptionProvider.RC2:
                    alg = new RC2CryptoServiceProvider();
                    provider = EncryptionProvider.RC2;
                    break;
                case EncryptionProvider.Rijndael:
                    alg = new RijndaelManaged();
                    provider = EncryptionProvider.Rijndael;

                    // The block size is set before GetIV runs, so the Rijndael IV is 16 bytes
                    // long.
                    alg.BlockSize = 128;
                    break;
                case EncryptionProvider.TripleDES:
                    alg = new TripleDESCryptoServiceProvider();
                    provider = EncryptionProvider.TripleDES;
                    break;
            }

            // Key and IV are assigned last because GetKey reads alg.LegalKeySizes and GetIV reads
            // alg.BlockSize. Both need alg to already hold the chosen algorithm.
            alg.Mode = CipherMode.CBC;
            alg.Padding = _paddingMode;
            alg.Key = GetKey();
            alg.IV = GetIV();
        }

        #endregion


        #region | RC4 |

        /// <summary>
        ///     Initialize the RC4 box
        /// </summary>
        private void InitializeRC4()
        {
            // Rebuilds the RC4 state from scratch. key repeats the characters of strKey cyclically
            // to fill 256 slots, and _sbox starts as the identity permutation and is then shuffled
            // by the key. An empty strKey makes i % keyLength divide by zero.
            _sbox = new int[N];
            int[] key = new int[N];
            int keyLength = strKey.Length;
            int j;

            for (int i = 0; i < N; i++)
            {
                // The characters are UTF-16 code units and can exceed 255. They only feed the j
                // sum, which is reduced modulo N, so every index stays in range.
                key[i] = strKey[i % keyLength];
                _sbox[i] = i;
            }

            j = 0;
            for (int i = 0; i < N; i++)
            {
                j = (j + _sbox[i] + key[i]) % N;
                int swap = _sbox[i];
                _sbox[i] = _sbox[j];
                _sbox[j] = swap;
            }
        }

        /// <summary>
        ///     Does RC4
        /// </summary>
        /// <param name="input">the input</param>
        /// <returns>the results of the encryption</returns>
        private string EncryptDecryptRC4(string input)
        {
            // The box is rebuilt on each call, so every call produces the same keystream for the
            // same key. That is why one routine both encrypts and decrypts: XORing twice with the
            // same stream restores the input.
            InitializeRC4();

            int i = 0;
            int j = 0;
            int k = 0;
            StringBuilder strEncrypt = new StringBuilder();

            for (int x = 0; x < input.Length; x++)
            {
                i = (i + 1) % N;
                j = (j + _sbox[i]) % N;

                int swap = _sbox[i];
                _sbox[i] = _sbox[j];
                _sbox[j] = swap;

                k = _sbox[(_sbox[i] + _sbox[j]) % N];
                // k is in the range 0 to 255, so only the low 8 bits of each character change and
                // any higher bits pass through untouched.
                int cipherBy = input[x] ^ k;
                strEncrypt.Append(Convert.ToChar(cipherBy));
            }

            return strEncrypt.ToString();
        }

        /// <summary>
        ///     Converts a string to hex
        /// </summary>
        /// <param name="input">the string to convert</param>
        /// <returns>the string as hex representation</returns>
        private static string StringToHexString(string input)
        {
            StringBuilder hexOutput = new StringBuilder();

            for (int i = 0; i < input.Length; i++)
            {
                int charValue = Convert.ToInt32(input[i]);
                // Each character becomes uppercase hex of at least two digits, for example 'A'
                // gives "41". Characters up to 0xFF produce exactly two digits, which is the pair
                // width HexStringToString reads back.
                hexOutput.Append($"{charValue:X2}");
            }

            return hexOutput.ToString();
        }


        /// <summary>
        ///     Converts hex to string
        /// </summary>
        /// <param name="input">the hex string</param>
        /// <returns>the non hex string</returns>
        private static string HexStringToString(string input)
        {
            StringBuilder strOutput = new StringBuilder();

            for (int i = 0; i < input.Length; i += 2)
            {
                // The input is read two characters at a time, for example "41" gives 'A'. An odd
                // length or a non-hex pair throws, and the string Decrypt turns that into an empty
                // result.
                int charValue = Convert.ToInt32(input.Substring(i, 2), 16);
                strOutput.Append(Convert.ToChar(charValue));
            }

            return strOutput.ToString();
        }

        #endregion


        #region | Encryption |

        /// <summary>
        ///     Performs the encryption and returns the result as a string
        /// </summary>
        /// <param name="encryptionType">type of encryption</param>
        /// <param name="input">the input as a string</param>
        /// <returns>encrypted value as a string</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public string Encrypt(EncryptionProvider encryptionType, string input)
        {
            try
            {
                // Null or empty input returns empty without touching the key or the algorithm.
                if (string.IsNullOrEmpty(input))
                {
                    return string.Empty;
                }

                if (encryptionType == EncryptionProvider.RC4)
                {
                    // The RC4 output may contain arbitrary characters, so it is returned as hex
                    // text rather than raw.
                    return StringToHexString(EncryptDecryptRC4(input));
                }

                // The algorithm is rebuilt on every call, so the current Key, Salt and PaddingMode
                // are always the ones used.
                InitializeAlgorithm(encryptionType);
                byte[] plainText = Encoding.UTF8.GetBytes(input);

                byte[] cipherBytes;
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(plainText, 0, plainText.Length);
                        // FlushFinalBlock writes the padded last block into ms. Without it,
                        // ToArray would miss the final block.
                        cs.FlushFinalBlock();

                        cipherBytes = ms.ToArray();
                    }
                }

                return Convert.ToBase64String(cipherBytes);
            }
            catch
            {
                // Any failure, such as an unusable key, yields the same empty string that empty
                // input does.
                return string.Empty;
            }
        }


        /// <summary>
        ///     Performs the encryption
        /// </summary>
        /// <param name="encryptionType">type of encryption</param>
        /// <param name="memStream">the input as a memorystream</param>
        /// <returns>encrypted value as a memorystream</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public MemoryStream Encrypt(EncryptionProvider encryptionType, MemoryStream memStream)
        {
            try
            {
                // The stream bytes are decoded as UTF-8 text and encrypted by the string overload.
                // The Base64 or hex text is returned as UTF-8 bytes in a new stream. Any
                // exception, including one from a null stream, gives null.
                byte[] buffer = memStream.ToArray();
                string input = Encoding.UTF8.GetString(buffer);
                return new MemoryStream(Encoding.UTF8.GetBytes(Encrypt(encryptionType, input)));
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        ///     Performs the encryption
        /// </summary>
        /// <param name="encryptionType">type of encryption</param>
        /// <param name="inputFile">the input as an input file</param>
        /// <param name="outputFile">the input as an output file</param>
        /// <returns>true if success</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool Encrypt(EncryptionProvider encryptionType, string inputFile, string outputFile)
        {
            // RC4 is only available for strings. The file path always needs a block cipher.
            if (encryptionType == EncryptionProvider.RC4)
            {
                throw new NotSupportedException();
            }

            bool success = false;
            // The algorithm is set up before the existence check and outside the try, so
            // exceptions from it reach the caller.
            InitializeAlgorithm(encryptionType);

            // A missing input file returns false without creating the output file.
            if (File.Exists(inputFile))
            {
                using (FileStream input = new FileStream(inputFile, FileMode.Open, FileAccess.Read))
                {
                    // FileMode.Create truncates an existing output file.
                    using (FileStream output = new FileStream(outputFile, FileMode.Create, FileAccess.Write))
                    {
                        try
                        {
                            ToBase64Transform ft = new ToBase64Transform();
                            ICryptoTransform encryptor = alg.CreateEncryptor();

                            // Plaintext written to cs is encrypted, and the cipher bytes flow into
                            // the inner Base64 stream, which writes text to output. The file
                            // therefore holds Base64 text, the same form that Decrypt's file
                            // overload expects.
                            CryptoStream cs = new CryptoStream(new CryptoStream(output, ft, CryptoStreamMode.Write), encryptor,
                                CryptoStreamMode.Write);
                            int size = 4096;
                            byte[] data = new byte[size];

                            int bytesRead;
                            do
                            {
                                bytesRead = input.Read(data, 0, size);
                                // The final pass writes zero bytes once Read reports the end of
                                // the input.
                                cs.Write(data, 0, bytesRead);
                            } while (bytesRead != 0);

                            // Closing the outer stream flushes the final padded block through the
                            // Base64 stream into output before the using blocks release the files.
                            cs.Close();

                            success = true;
                        }
                        catch
                        {
                            success = false;
                        }
                    }
                }
            }

            return success;
        }

        #endregion

        #region | Decryption |

        /// <summary>
        ///     Performs the decryption and returns the result as a string
        /// </summary>
        /// <param name="encryptionType">type of encryption</param>
        /// <param name="input">the input as a string</param>
        /// <returns>decrypted value as a string</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public string Decrypt(EncryptionProvider encryptionType, string input)
        {
            try
            {
                if (string.IsNullOrEmpty(input))
                {
                    return string.Empty;
                }

                if (encryptionType == EncryptionProvider.RC4)
                {
                    // This reverses Encrypt's RC4 path: hex back to characters, then the same
                    // keystream XOR.
                    return EncryptDecryptRC4(HexStringToString(input));
                }

                InitializeAlgorithm(encryptionType);

                // Input that is not valid Base64 throws here and ends up as an empty result.
                byte[] cipherText = Convert.FromBase64String(input);
                byte[] plainStream;

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(cipherText, 0, cipherText.Length);
                        // The final block is decrypted and its padding removed here. Key, salt, IV
                        // and PaddingMode must all match those used for encryption.
                        cs.FlushFinalBlock();
                        cs.Close();

                        plainStream = ms.ToArray();
                    }
                }

                // The plaintext bytes are read as UTF-8, mirroring the encoding Encrypt applied.
                return Encoding.UTF8.GetString(plainStream);
            }
            catch
            {
                return string.Empty;
            }
        }


        /// <summary>
        ///     Performs the decryption
        /// </summary>
        /// <param name="encryptionType">type of encryption</param>
        /// <param name="memStream">the input as a memorystream</param>
        /// <returns>decrypted value as a memorystream</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public MemoryStream Decrypt(EncryptionProvider encryptionType, MemoryStream memStream)
        {
            try
            {
                byte[] buffer = memStream.ToArray();
                string input = Encoding.UTF8.GetString(buffer);
                // This mirrors the stream Encrypt: the bytes are taken as Base64 or hex text,
                // decrypted, and returned as UTF-8 bytes. Any exception gives null.
                return new MemoryStream(Encoding.UTF8.GetBytes(Decrypt(encryptionType, input)));
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        ///     Performs the decryption
        /// </summary>
        /// <param name="encryptionType">type of encryption</param>
        /// <param name="inputFile">the input as an input file</param>
        /// <param name="outputFile">the input as an output file</param>
        /// <returns>true if success</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool Decrypt(EncryptionProvider encryptionType, string inputFile, string outputFile)
        {
            if (encryptionType == EncryptionProvider.RC4)
            {
                throw new NotSupportedException();
            }

            bool success = false;
            InitializeAlgorithm(encryptionType);

            // A missing input file returns false without creating the output file.
            if (File.Exists(inputFile))
            {
                using (FileStream input = new FileStream(inputFile, FileMode.Open, FileAccess.Read))
                {
                    using (FileStream output = new FileStream(outputFile, FileMode.Create, FileAccess.Write))
                    {
                        try
                        {
                            FromBase64Transform ft = new FromBase64Transform();
                            ICryptoTransform decryptor = alg.CreateDecryptor();

                            // This reverses the encrypt chain. Reading cs pulls Base64 text from
                            // the file, decodes it in the inner stream and decrypts it in the
                            // outer one.
                            CryptoStream cs = new CryptoStream(new CryptoStream(input, ft, CryptoStreamMode.Read), decryptor,
                                CryptoStreamMode.Read);
                            int size = 4096;
                            byte[] data = new byte[size];

                            int bytesRead;
                            do
                            {
                                // Read returns 0 once the input is exhausted. Padding is stripped
                                // from the last block before it is handed out.
                                bytesRead = cs.Read(data, 0, size);
                                output.Write(data, 0, bytesRead);
                            } while (bytesRead != 0);

                            // A corrupt file or mismatched settings usually surface as an
                            // exception during the reads or this close. The catch then reports
                            // false, and the output file may hold partial data.
                            cs.Close();

                            success = true;
                        }
                        catch
                        {
                            success = false;
                        }
                    }
                }
            }

            return success;
        }

        #endregion


        #region | Private Members |

        /// <summary>
        ///     Paddding mode
        /// </summary>
        private PaddingMode _paddingMode = PaddingMode.ISO10126;

        /// <summary>
        ///     Universal name for all the encryption providers
        /// </summary>
        private SymmetricAlgorithm alg;

        /// <summary>
        ///     This is the encryption key
        /// </summary>
        private string strKey;

        /// <summary>
        ///     This is the encryption type
        /// </summary>
        private EncryptionProvider provider;

        /// <summary>
        ///     This is the salt used to derive the key
        /// </summary>
        private string strSalt = "SALTDEFAULT";

        /// <summary>
        ///     The Initialization Vector
        /// </summary>
        private char[] ivChars;

        #endregion


        #region | RC4 variables |

        /// <summary>
        ///     The number of algorithm cycles
        /// </summary>
        private const int N = 256;

        /// <summary>
        ///     Box to perform algorithm on
        /// </summary>
        private int[] _sbox;

        #endregion
    }
}
