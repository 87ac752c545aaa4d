/*
 * Turns strings, memory streams and files into encrypted text and back, using DES, RC2, Rijndael
 * or TripleDES in CBC mode with Base64 output, or a hand-written RC4 routine with hex output for
 * strings only. Every symmetric call first rebuilds the shared alg object through
 * InitializeAlgorithm, which derives the key from Key and Salt and the IV from a fixed character
 * table. The Key, Salt and PaddingMode in effect at each call therefore decide the result, and
 * decryption must use the same values. The stream overloads pass their bytes through the string
 * overloads as UTF-8 text, while the file overloads chain a cipher stream with a Base64 transform.
 * String and stream methods turn failures into empty text or null, while the file methods return
 * false, except that RC4 throws.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
#region "About Encryption"

/*
 This code can used to encrypt and decrypt files/streams and string using either DES, TripleDes, Rijndael (AES) or RC2 algorithms.
 Strings can also be encrypted with RC4.
 The encoding used on the file is Base64 vs. the raw binary that the built in .NET encryption writes
 */

#endregion

namespace KellermanSoftware.Licensing
{
    /// <summary>
    /// This class is DES, TripleDes, or RC2 encryption methods 
    /// </summary>
    internal class Encryption
    {
        #region "Private Variables"

        /// <summary>
        /// Created anew by InitializeAlgorithm on every symmetric call; GetKey and GetIV read its
        /// LegalKeySizes and BlockSize, so it must exist before either runs.
        /// </summary>
        SymmetricAlgorithm alg;
        /// <summary>
        /// Records which cipher alg currently holds; GetIV switches on it.
        /// </summary>
        EncryptionProvider provider;
        /// <summary>
        /// Serves both as the password for key derivation and, unchanged, as the RC4 key. GetKey
        /// truncates or pads it in place, so after a symmetric call the Key property can return a
        /// longer or shorter string, and a later RC4 call uses that adjusted text.
        /// </summary>
        string strKey;
        /// <summary>
        /// Fed as UTF-8 bytes to PasswordDeriveBytes; changing it changes the derived key, so data
        /// encrypted under one salt will not decrypt under another.
        /// </summary>
        string strSalt = "SALTDEFAULT";
        /// <summary>
        /// GetIV takes the first BlockSize/8 of these 16 characters, which covers block sizes up to
        /// 128 bits.
        /// </summary>
        char[] ivChars;

        //These are for RC4
        private const int _n = 256;     // 2^8
        /// <summary>
        /// The RC4 permutation of 0.._n-1; it is rebuilt at the start of every EncryptDecryptRC4
        /// call and then mutated while the keystream is produced.
        /// </summary>
        int[] _sbox;
        /// <summary>
        /// Copied into alg on each InitializeAlgorithm call, so a change takes effect on the next
        /// Encrypt or Decrypt call.
        /// </summary>
        PaddingMode _paddingMode = PaddingMode.ISO10126;

        #endregion

        #region "Constructors"

        /// <summary>
        /// This class is DES, TripleDes, or RC2 encryption methods 
        /// </summary>
        public Encryption()
        {
            // Only the IV table is set here; strKey stays null until Key is assigned, and GetKey
            // then throws on strKey.Length, which the string and stream overloads turn into an
            // empty result or null.
            ivChars = new char[] { 'A', '#', '!', '?', '@', '%', '.', '^', 'f', 'A', '7', '9', '&', '|', ';', 'Z' };
        }

        /// <summary>
        /// This class is DES, TripleDes, or RC2 encryption methods 
        /// </summary>
        /// <param name="strKey"></param>
        /// <param name="strSalt"></param>
        public Encryption(string strKey, string strSalt)
            : this()
        {
            // Neither value is used yet; both are read again on every later Encrypt or Decrypt
            // call.
            this.strKey = strKey;
            this.strSalt = strSalt;
        }

        #endregion

        #region "Public Properties"

        /// <summary>
        /// Specifies how many bytes were added to invalid-sized data buffers by an encryption algorithm. Default is ISO10126.
        /// </summary>
        public PaddingMode PaddingMode { get { return _paddingMode; } set { _paddingMode = value; } }

        /// <summary>
        /// Encryption key
        /// </summary>
        public string Key { get { return strKey; } set { strKey = value; } }

        /// <summary>
        /// Salt used to encrypt the key.  Default is SALTDEFAULT
        /// </summary>
        public string Salt { get { return this.strSalt; } set { this.strSalt = value; } }

        #endregion

        #region "Private Methods"

        /// <summary>
        /// Slices BlockSize/8 characters, e.g. 64/8 = 8 for DES, RC2 and TripleDES and 128/8 = 16
        /// for Rijndael, so the IV length matches the block length that alg.IV requires.
        /// </summary>
        private byte[] GetIV()
        {
            byte[] ivResult;

            switch (provider)
            {
                case EncryptionProvider.DES:
                case EncryptionProvider.RC2:
                case EncryptionProvider.Rijndael:
                case EncryptionProvider.TripleDES:
                    ivResult =
                        Encoding.UTF8.GetBytes(ivChars, 0, alg.BlockSize / 8);
                    break;
                default:
                    ivResult =
                        Encoding.UTF8.GetBytes(ivChars, 0, alg.BlockSize / 8);
                    break;
            }
            // The same IV is produced for a given provider on every call, which is what lets
            // Decrypt rebuild the IV that Encrypt used.
            return ivResult;
        }

        /// <summary>
        /// Gets the key based on how big we can have it based on the block size
        /// </summary>
        /// <returns></returns>
        private byte[] GetKey()
        {
            //Verify the key length
            if (alg.LegalKeySizes.Length > 0)
            {
                //Key bits
                int keyBits = strKey.Length * 8;
                // Only the first LegalKeySizes entry is consulted; the key length is measured in
                // characters times 8, not in UTF-8 bytes.
                int minSize = alg.LegalKeySizes[0].MinSize;
                int maxSize = alg.LegalKeySizes[0].MaxSize;
                int skipSize = alg.LegalKeySizes[0].SkipSize;

                // A key over the maximum is cut to maxSize/8 characters, e.g. a 40-character
                // Rijndael key (320 bits, maximum 256) becomes its first 32 characters.
                if (keyBits > maxSize)
                {
                    strKey = strKey.Substring(0, maxSize / 8);
                }
                else if (keyBits < maxSize)
                {
                    //Size is to small
                    int validSize = (keyBits <= minSize) ? minSize : (keyBits - (keyBits % skipSize) + skipSize);

                    // Keys at or under the minimum are padded up to it, and keys between minimum
                    // and maximum round up to the next step above. For Rijndael (128 to 256 in
                    // steps of 64), 20 characters (160 bits) give 160 - 32 + 64 = 192, so the key
                    // is padded to 24 characters. An exact multiple such as 24 characters (192
                    // bits) still rounds up, to 256 bits or 32 characters, and a 16-character key
                    // stays unchanged.
                    if (keyBits < validSize)
                    {
                        // Padding with '#' changes strKey itself; the adjusted length is already
                        // legal, so a second call leaves it unchanged.
                        strKey = strKey.PadRight(validSize / 8, '#');
                    }
                }
            }

            // Derives the key bytes from the adjusted key text and the UTF-8 salt; the same key
            // and salt always yield the same bytes, which Decrypt relies on.
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(strKey, Encoding.UTF8.GetBytes(strSalt));

            // Asks for strKey.Length bytes, which after the adjustment above equals a legal key
            // size in bytes, e.g. 24 characters give a 192-bit key.
            return (pdb.GetBytes(strKey.Length));
        }

        /// <summary>
        /// Initialize the algorithm
        /// </summary>
        /// <param name="encryptionType"></param>
        private void InitializeAlgorithm(EncryptionProvider encryptionType)
        {
            // RC4 has no case because every caller routes it away before calling this method.
            switch (encryptionType)
            {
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
                    // Set before GetIV runs at the end of this method, so the Rijndael IV is taken
                    // as 16 characters.
                    alg.BlockSize = 128;
                    break;
                case EncryptionProvider.TripleDES:
                    alg = new TripleDESCryptoServiceProvider();
                    provider = EncryptionProvider.TripleDES;
                    break;
            }

            // CBC chains blocks from the IV, so encryption and decryption must share the IV and
            // the padding mode set here.
            alg.Mode = CipherMode.CBC;
            alg.Padding = _paddingMode;
            // Key comes before IV and after the switch, because GetKey and GetIV both read
            // properties of the newly created alg.
            alg.Key = GetKey();
            alg.IV = GetIV();
        }

        /// <summary>
        /// Initialize the arrays used in RC4
        /// </summary>
        void InitializeRC4()
        {
            // Initialize the sbox
            // http://en.wikipedia.org/wiki/S-box
            _sbox = new int[_n];

            // Use the key to fill sbox
            int[] key = new int[_n];
            // An empty key makes the i % key_length below throw DivideByZeroException, which the
            // string Encrypt and Decrypt overloads turn into an empty result.
            int key_length = strKey.Length;

            int i = 0;
            while (i < _n)
            {
                // Repeats the key's character codes cyclically to fill 256 slots, e.g. a
                // 3-character key fills slots 0, 3, 6, ... with its first character.
                key[i] = strKey[i % key_length];
                _sbox[i] = i;
                ++i;
            }

            i = 0;
            int j = 0;
            while (i < _n)
            {
                // Character codes can exceed 255, but the sum is taken modulo _n, so j always
                // stays a valid index.
                j = (j + _sbox[i] + key[i]) % _n;

                int tmp = _sbox[i];
                _sbox[i] = _sbox[j];
                _sbox[j] = tmp;

                ++i;
            }

        }

        /// <summary>
        /// Converts each character of a string to a two digit hex value
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        static string StringToHexString(string input)
        {
            // Each character code below 256 becomes exactly two upper-case hex digits, e.g. 'A'
            // (65) becomes "41", so "abc" gives six digits.
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < input.Length; i++)
            {
                // Convert the characters to their equivalent integer_16 value
                int number = Convert.ToInt32(input[i]);
                // Codes above 0xFF format with more than two digits.
                sb.Append(string.Format("{0:X2}", number));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Converts a string of two digit hex values back to characters
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        static string HexStringToString(string input)
        {
            StringBuilder sb = new StringBuilder();

            // Reads the input two digits at a time; an odd-length input makes Substring throw,
            // which Decrypt turns into an empty result.
            for (int i = 0; i < input.Length; i += 2)
            {
                // Extract the current hex pair from this string
                string value = input.Substring(i, 2);

                // Convert that string to an integer in base 16, then 
                // return the corresponding integer value for that character
                int number = Convert.ToInt32(value, 16);

                // Finally, convet that integer to a printable character
                sb.Append(Convert.ToChar(number));
            }

            // Each pair becomes one character, so the output is half the input length.
            return sb.ToString();
        }

        /// <summary>
        /// Do the RC4 Stream
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private string EncryptDecryptRC4(string input)
        {
            // Rebuilding the permutation restarts the keystream on every call, so running this
            // method twice with the same key returns the original text, which is how Decrypt
            // reuses it.
            InitializeRC4();

            int i = 0;
            int j = 0;
            int t = 0;
            StringBuilder sb = new StringBuilder();


            for (int k = 0; k < input.Length; ++k)
            {
                // i and j stay within 0..255 by taking each step modulo _n.
                i = (i + 1) % _n;
                j = (j + _sbox[i]) % _n;

                int tmp = _sbox[i];
                _sbox[i] = _sbox[j];
                _sbox[j] = tmp;

                // t is one keystream value and is always below 256.
                t = _sbox[(_sbox[i] + _sbox[j]) % _n];

                // XOR with t changes only the low eight bits of the character code; for inputs
                // below 256 the result also stays below 256 but may be a control character, which
                // is why Encrypt hex-encodes it.
                int xoredString = input[k] ^ t;
                sb.Append(Convert.ToChar(xoredString));
            }

            return sb.ToString();
        }

        #endregion

        #region "Public Methods"

        /// <summary>
        /// Encrypts a string. For RC4, the string returned is in HEX but, not Base64.  
        /// </summary>
        /// <param name="encryptionType"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        public string Encrypt(EncryptionProvider encryptionType, string input)
        {
            try
            {
                // The catch below also returns empty, so an empty result means either empty input
                // or a failure.
                if (String.IsNullOrEmpty(input))
                {
                    return string.Empty;
                }

                if (encryptionType != EncryptionProvider.RC4)
                {
                    // Rebuilds the cipher from the current Key, Salt and PaddingMode for this call
                    // only.
                    InitializeAlgorithm(encryptionType);

                    var inputBytes = Encoding.UTF8.GetBytes(input);

                    byte[] outputBytes;

                    //create output stream, crypto stream and encryptor
                    using (MemoryStream msEncrypt = new MemoryStream())
                    {
                        // FlushFinalBlock writes the padded last block before ToArray reads the
                        // buffer; without it the final block would be missing. With the default
                        // ISO10126 padding, DES turns 5 input bytes into 8 and 8 input bytes into
                        // 16, and 8 cipher bytes become 12 Base64 characters.
                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, alg.CreateEncryptor(),
                            CryptoStreamMode.Write))
                        {
                            //encode the data
                            csEncrypt.Write(inputBytes, 0, inputBytes.Length);
                            csEncrypt.FlushFinalBlock();

                            //get the output
                            outputBytes = msEncrypt.ToArray();
                        }
                    }

                    //Convert from byte[] to string
                    return Convert.ToBase64String(outputBytes);
                }
                else
                {
                    // RC4 output is hex-encoded, so its length doubles, e.g. 3 characters become 6
                    // hex digits.
                    return StringToHexString(this.EncryptDecryptRC4(input));
                }
            }
            catch
            {
                // Any exception, such as a null Key, becomes an empty string instead of
                // propagating.
                return String.Empty;
            }
        }

        /// <summary>
        /// Encrypts a stream
        /// </summary>
        /// <param name="encryptionType"></param>
        /// <param name="memStream"></param>
        /// <returns></returns>
        public MemoryStream Encrypt(EncryptionProvider encryptionType, MemoryStream memStream)
        {
            try
            {
                //Convert to string
                byte[] bIn = memStream.ToArray();
                // The bytes are read as UTF-8 text and encrypted through the string overload, so
                // the returned stream holds the UTF-8 bytes of Base64 or hex text.
                string encodedText = Encoding.UTF8.GetString(bIn);

                //Encrypt
                byte[] bOut = Encoding.UTF8.GetBytes(Encrypt(encryptionType, encodedText));

                //Create new stream
                MemoryStream memOStream = new MemoryStream(bOut);

                // The new stream starts at position 0; if the string overload failed it is empty
                // rather than null.
                return memOStream;
            }
            catch
            {
                // Null is returned only when an exception escapes the steps above, such as a null
                // memStream.
                return null;
            }
        }


        /// <summary>
        /// Encrypts a file
        /// </summary>
        /// <param name="encryptionType"></param>
        /// <param name="inputFile">File to read in</param>
        /// <param name="outputFile">Output file location</param>
        /// <returns></returns>
        public bool Encrypt(EncryptionProvider encryptionType, string inputFile, string outputFile)
        {
            // RC4 throws here instead of returning false, unlike the other failure paths.
            if (encryptionType == EncryptionProvider.RC4)
            {
                throw new NotSupportedException("RC4 is not supported for file encryption.");
            }
            else
            {
                //Flag for results
                bool fResults = false;

                //Initialize the encryption algorithm
                InitializeAlgorithm(encryptionType);

                //Ensure we see the file to encrypt
                if (File.Exists(inputFile))
                {
                    // A missing input file skips this block and returns false without creating the
                    // output file; an existing output file is truncated by FileMode.Create.
                    using (FileStream fsIn = new FileStream(inputFile, FileMode.Open, FileAccess.Read))
                    {
                        //Create a file stream to write to
                        using (FileStream fsOut = new FileStream(outputFile,
                            FileMode.Create, FileAccess.Write))
                        {
                            try
                            {
                                // Data flows encryptor, then Base64 transform, then the file,
                                // which is the reverse of the order the streams are built in.
                                ICryptoTransform b64Transform = new ToBase64Transform();
                                ICryptoTransform encryptor = alg.CreateEncryptor();

                                //Create a b64 stream to write to
                                CryptoStream b64Stream = new CryptoStream(fsOut,
                                    b64Transform, CryptoStreamMode.Write);

                                //Create an encrypt stream to write to
                                CryptoStream encryptStream = new CryptoStream(b64Stream,
                                    encryptor, CryptoStreamMode.Write);

                                //Get the buffer, 4096 is the default
                                int bufferLen = 4096;
                                // The buffer size limits only how much is read per pass; the
                                // result is the same for any size.
                                byte[] byteBuffer = new byte[bufferLen];

                                //Keep track of the amount we read
                                int bytesRead;

                                // The last pass writes zero bytes after Read returns 0, which
                                // leaves the output unchanged.
                                do
                                {
                                    //Read the file in
                                    bytesRead = fsIn.Read(byteBuffer, 0, bufferLen);

                                    //Encrypt to the output file
                                    encryptStream.Write(byteBuffer, 0, bytesRead);

                                } while (bytesRead != 0);

                                // Closing writes the final padded block and the trailing Base64
                                // characters and closes the inner streams; it must come before
                                // fResults is set, or the file would be cut short.
                                encryptStream.Close();

                                //Success!
                                fResults = true;
                            }
                            catch
                            {
                                // An error partway through leaves whatever was already written in
                                // outputFile.
                                fResults = false;
                            }
                        }
                    }
                }

                // False means the input file was missing or a stream or cipher step failed; errors
                // in InitializeAlgorithm are not caught here and reach the caller.
                return fResults;
            }
        }

        /// <summary>
        /// Decrypts a string
        /// </summary>
        /// <param name="encryptionType"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        public string Decrypt(EncryptionProvider encryptionType, string input)
        {
            try
            {
                // Empty input returns empty without touching the cipher, matching what Encrypt
                // returns for empty input.
                if (String.IsNullOrEmpty(input))
                {
                    return String.Empty;
                }

                // Text that is not valid Base64 makes Convert.FromBase64String throw, and the
                // catch returns empty.
                if (encryptionType != EncryptionProvider.RC4)
                {
                    //Initialize the encryption algorithm
                    InitializeAlgorithm(encryptionType);

                    //Convert from base64 back to ascii bytes
                    byte[] base64decryptBytes = Convert.FromBase64String(input);

                    //Create the byte[] for the in and out memory stream
                    byte[] outputBytes;

                    // The decryptor is used in write mode, so the plain bytes gather in msDecrypt.
                    using (MemoryStream msDecrypt = new MemoryStream())
                    {
                        using (CryptoStream csEncrypt = new CryptoStream(msDecrypt, alg.CreateDecryptor(),
                            CryptoStreamMode.Write))
                        {
                            csEncrypt.Write(base64decryptBytes, 0, base64decryptBytes.Length);
                            // FlushFinalBlock strips the padding; a wrong key, salt or padding
                            // mode can make it throw, which the catch turns into empty.
                            csEncrypt.FlushFinalBlock();
                            // Closing also closes msDecrypt, but MemoryStream.ToArray still works
                            // on a closed stream.
                            csEncrypt.Close();

                            //Get the output
                            outputBytes = msDecrypt.ToArray();
                        }
                    }
                    //Convert to a string
                    return Encoding.UTF8.GetString(outputBytes);
                }
                else
                {
                    // Undoes the hex encoding first, then runs the same RC4 routine, which
                    // recovers the text because the keystream restarts on each call.
                    return EncryptDecryptRC4(HexStringToString(input));
                }
            }
            catch
            {
                // Callers cannot tell a decryption failure from an empty plaintext.
                return String.Empty;
            }
        }

        /// <summary>
        /// Decrypts a stream
        /// </summary>
        /// <param name="encryptionType"></param>
        /// <param name="memStream"></param>
        /// <returns></returns>
        public MemoryStream Decrypt(EncryptionProvider encryptionType, MemoryStream memStream)
        {
            try
            {
                //Convert to string
                byte[] bIn = memStream.ToArray();
                // Expects the UTF-8 bytes of the Base64 or hex text that the stream Encrypt
                // produced.
                string encodedText = Encoding.UTF8.GetString(bIn);

                //Decrypt
                byte[] bOut = Encoding.UTF8.GetBytes(Decrypt(encryptionType, encodedText));

                //Create new stream
                MemoryStream memOStream = new MemoryStream(bOut);

                // Holds the UTF-8 bytes of the decrypted text, or nothing if the string overload
                // failed.
                return memOStream;
            }
            catch
            {
                // Null appears only when an exception escapes, such as a null memStream.
                return null;
            }
        }


        /// <summary>
        /// Decrypts a file
        /// </summary>
        /// <param name="encryptionType"></param>
        /// <param name="inputFile">File to read in</param>
        /// <param name="outputFile">File to write the decrypted data to</param>
        /// <returns></returns>
        public bool Decrypt(EncryptionProvider encryptionType, string inputFile, string outputFile)
        {
            // As with file encryption, RC4 throws rather than returning false.
            if (encryptionType == EncryptionProvider.RC4)
            {
                throw new NotSupportedException("RC4 is not supported for file decryption.");
            }
            else
            {
                //Flag for results
                bool fResults = false;

                //Initialize the encryption algorithm
                InitializeAlgorithm(encryptionType);

                //Ensure we see the file to decrypt
                if (File.Exists(inputFile))
                {
                    //Create a file stream to read from
                    using (FileStream fsIn = new FileStream(inputFile,
                        FileMode.Open, FileAccess.Read))
                    {
                        //Create a file stream to write to
                        using (FileStream fsOut = new FileStream(outputFile,
                            FileMode.Create, FileAccess.Write))
                        {
                            try
                            {
                                // Here the streams are read: the file is decoded from Base64 and
                                // then decrypted. FromBase64Transform ignores whitespace by
                                // default.
                                ICryptoTransform b64Transform = new FromBase64Transform();
                                ICryptoTransform decyptor = alg.CreateDecryptor();

                                //Create a 64 stream to read from
                                CryptoStream b64Stream = new CryptoStream(fsIn,
                                b64Transform, CryptoStreamMode.Read);

                                // Reading from decryptStream pulls data through b64Stream from
                                // fsIn, so only the outer stream is read in the loop.
                                CryptoStream decryptStream = new CryptoStream(b64Stream,
                                    decyptor, CryptoStreamMode.Read);

                                //Get the buffer, 4096 is the default
                                int bufferLen = 4096;
                                byte[] byteBuffer = new byte[bufferLen];

                                //This is how much we have read in so far
                                int bytesRead;

                                // Loops until Read returns 0 at the end of input; the final pass
                                // writes nothing.
                                do
                                {
                                    //Read the encrypted file in
                                    bytesRead = decryptStream.Read(byteBuffer, 0, bufferLen);

                                    //Write the decrypted file
                                    fsOut.Write(byteBuffer, 0, bytesRead);

                                } while (bytesRead != 0);

                                // Closes the chain, including fsIn; a bad final block surfaces as
                                // an exception during the reads above.
                                decryptStream.Close();

                                //Success!
                                fResults = true;
                            }
                            catch
                            {
                                // A failure partway through leaves a partial plaintext in
                                // outputFile.
                                fResults = false;
                            }
                        }
                    }
                }

                // Errors in InitializeAlgorithm are not caught here and reach the caller.
                return fResults;
            }
        }

        #endregion

    }

}
