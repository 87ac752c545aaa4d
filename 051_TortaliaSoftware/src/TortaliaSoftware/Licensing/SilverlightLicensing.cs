/*
 * Decides whether a product may be used, either by checking a user name and license key or, when
 * both are empty, by tracking a trial period in the application's isolated storage. CheckLicense
 * splits the product code into a short name and a major version and decrypts the key: AES with a
 * password-derived key for old keys, and RC4 over a doubly hex-encoded payload for keys with the
 * new prefix. It then builds the target string the key should decrypt to and compares the two. A
 * new key can also cover another product or an older version through the private CheckLicense
 * overload. The trial path keeps one AES-encrypted expiry date per product and major version, in a
 * file whose name starts with that pair. AdditionalInfo is overwritten by each check, and the RC4
 * table _sbox is instance state rebuilt on every RC4 call.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Security.Cryptography;
using System.Text;
using System.Globalization;
using TortaliaSoftware.Caching;
using TortaliaSoftware.Caching.Properties;

namespace TortaliaSoftware.Licensing
{
    /// <summary>
    /// Used to check for valid licenses and for the trial period
    /// </summary>
    /// <example>
    /// You need to provide two items in your Silverlight application. LicenseKey and UserName
    /// </example>
    internal sealed class SilverlightLicensing
    {
        #region Private Methods
        /// <summary>
        /// Initializes the initialization vector characters and the additional information
        /// </summary>
        public SilverlightLicensing()
        {
            // DerrivePasswordAndIv takes the IV from the first 16 of these characters, so the
            // array must hold at least that many.
            _password = "PLACEHOLDER_KEY!".ToCharArray();
            // Starts empty so that callers reading it before any check get a non-null string.
            AdditionalInfo = string.Empty;
        }

        /// <summary>
        /// The characters used to build the initialization vector
        /// </summary>
        private char[] _password;

        /// <summary>
        /// The additional information about the license
        /// </summary>
        public string AdditionalInfo;
        #endregion //Private Methods

        #region License Check
        /// <summary>
        /// Checks the license for a product, or the trial period when no license is given
        /// </summary>
        /// <param name="productCode">The product code</param>
        /// <param name="productFullName">The full name of the product</param>
        /// <param name="userName">The users name</param>
        /// <param name="licenseKey">The license key</param>
        /// <returns>True if the product may be used</returns>
        public bool CheckLicense(string productCode, string productFullName, string userName, string licenseKey)
        {
            // When the user store cannot be opened, the method returns true before the name or key
            // are looked at.
            if (!CanWeGetToIsolatedStorage())
            {
                AdditionalInfo = "Turn on isolated storage";
                return true;
            }

            // For example, productCode "ABC-V3.1" gives short name "ABC", and GetMajorVersion
            // reads the first digit run of "V3.1", giving 3.
            var productShortName = GetProductShortName(productCode);
            var majorVersion = GetMajorVersion(productCode);

            // The trial is used only when both values are empty; supplying just one of them sends
            // the call down the license path.
            if (string.IsNullOrEmpty(userName) && string.IsNullOrEmpty(licenseKey))
            {
                // The first call for a product and version writes a 31-day trial file and counts
                // as not expired.
                if (TrialExpired(productShortName, majorVersion))
                {
                    AdditionalInfo = string.Format(Constants.KErrorString, productFullName, Constants.KSerial);
                    return false;
                }

                AdditionalInfo = "KErrorStringKey";
                return true;
            }

            // Stays empty if decryption throws on bad hex, wrong padding or a missing second
            // field, so the comparison below fails instead of the exception escaping.
            string orderNumber = string.Empty;
            try
            {
                // A new key is decrypted from its second ';'-separated field only, with RC4; an
                // old key is decrypted whole with AES.
                if (IsNewLicense(licenseKey))
                {
                    var keyData = licenseKey.Split(new char[] { ';' })[1];
                    orderNumber = DecryptString(keyData);
                }
                else
                {
                    orderNumber = DecryptString(licenseKey, "LICENSE_PASSWORD_PLACEHOLDER");
                }
            }
            catch
            {
            }

            // The order number is the last space-separated word of the user name when it is all
            // digits, otherwise null; e.g. "Some User 12345" gives "12345".
            var orderNumberFromUserName = GetOrderNumber(userName);
            // A new key must decrypt to the product code combined with the order number. An old
            // key must decrypt to the short name, the full user name and the major version, each
            // through a format from Constants.
            var target = IsNewLicense(licenseKey) ? GetNewTarget(productCode, orderNumberFromUserName) : GetOldTarget(productShortName, userName, majorVersion);

            if (target.Equals(orderNumber))
            {
                AdditionalInfo = Constants.KLicenseNotExpired;
                return true;
            }

            // When the exact target does not match, a new key's decrypted text is read as
            // "productCode;orderNumber" and may still license this product through the version
            // rules.
            if (IsNewLicense(licenseKey) && !string.IsNullOrEmpty(orderNumber))
            {
                // RemoveEmptyEntries lets "A;;B" still yield two parts, while "A;B;C" yields three
                // and is rejected by the length check.
                var strings = orderNumber.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                if (strings.Length == 2)
                {
                    var shortName = GetProductShortName(strings[0]);
                    var majorVer = GetMajorVersion(strings[0]);

                    // Passes the requested product's short name and version with the licensed
                    // ones, so the order numbers must match exactly and only the product and
                    // version may differ.
                    if (CheckLicense(productShortName, majorVersion, orderNumberFromUserName, shortName, majorVer, strings[1]))
                    {
                        AdditionalInfo = Constants.KLicenseNotExpired;
                        return true;
                    }
                }
            }

            // Reached for keys that failed to decrypt, did not match the target or were not
            // covered by the version rules.
            AdditionalInfo = string.Format(Constants.KErrorString, productFullName, Constants.KSerial);
            return false;
        }

        /// <summary>
        /// Checks if a license for one product and version covers another product and version
        /// </summary>
        private bool CheckLicense(string productShortName, int majorVersion, string orderNumber, string licenseProductShortName, int licenseMajorVersion, string licenseOrderNumber)
        {
            // Value comparison of strings; a null order number from a user name with no numeric
            // last word never equals a decrypted one.
            if (orderNumber != licenseOrderNumber)
                return false;

            // A license for the same product covers its own major version and every older one;
            // e.g. a v4 license covers a request for v2 but not for v5.
            if (productShortName == licenseProductShortName && licenseMajorVersion >= majorVersion)
                return true;

            // Only a license whose short name equals Constants.KSerialShortName grants other
            // products, each with fixed thresholds. For example, for KProductShortName2 a v5
            // license covers requested v1 and v2, while a v3 or v4 license covers only v1.
            if (licenseProductShortName == Constants.KSerialShortName)
            {
                switch (productShortName)
                {
                    case Constants.KProductShortName1:
                        if (licenseMajorVersion >= 3 && majorVersion == 1)
                            return true;
                        break;
                    case Constants.KProductShortName2:
                        if (licenseMajorVersion >= 3 && majorVersion == 1)
                            return true;
                        if (licenseMajorVersion >= 5 && majorVersion <= 2)
                            return true;
                        break;
                    case Constants.KProductShortName3:
                        if (licenseMajorVersion >= 5 && majorVersion <= 2)
                            return true;
                        break;
                    case Constants.KProductShortName4:
                        if (licenseMajorVersion >= 7 && majorVersion == 1)
                            return true;
                        break;
                }
            }

            return false;
        }

        private static string GetOldTarget(string productShortName, string userName, int majorVersion)
        {
            return string.Format(Constants.KOldTargetFormat, productShortName, userName, majorVersion);
        }

        /// <summary>
        /// The product code goes in whole, version suffix included, so a new key only matches the
        /// exact code it was issued for unless the version rules apply.
        /// </summary>
        private static string GetNewTarget(string productCode, string orderNumber)
        {
            return string.Format(Constants.KNewTargetFormat, productCode, orderNumber);
        }
        #endregion //License Check

        #region Trial
        /// <summary>
        /// Trial state is keyed by short name and major version, so each new major version finds no
        /// file and starts its own trial.
        /// </summary>
        private bool TrialExpired(string productShortName, int majorVersion)
        {
            string matchingFile = GetMatchingFile(productShortName, majorVersion);
            if (matchingFile == null)
            {
                GenerateTrialExpirationFile(productShortName, majorVersion, 31);
                return false;
            }

            // A file that cannot be read, decrypted or parsed throws from here, and TrialExpired
            // does not catch it.
            DateTime expirationDate = GetExpirationDate(matchingFile);
            // Compares local time against the stored local date written by
            // GenerateTrialExpirationFile.
            return DateTime.Now > expirationDate;
        }

        /// <summary>
        /// Reverses GenerateTrialExpirationFile: reads the bytes, decrypts them with the same
        /// password, decodes them as ASCII and parses them with the same Constants.KDateFormat.
        /// </summary>
        private DateTime GetExpirationDate(string matchingFile)
        {
            byte[] bytes;
            using (var isoStream = new IsolatedStorageFileStream(matchingFile, FileMode.Open, FileAccess.Read, FileShare.Read, GetIsolatedStorage()))
            {
                bytes = ReadAllBytes(isoStream);
            }

            var decrypted = DecryptBytes(bytes, "TRIAL_PASSWORD_PLACEHOLDER");
            return DateTime.ParseExact(Encoding.ASCII.GetString(decrypted, 0, decrypted.Length), Constants.KDateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Copies the stream into memory in 4096-byte chunks until Read returns 0, so files of any
        /// length are read whole.
        /// </summary>
        private byte[] ReadAllBytes(IsolatedStorageFileStream isoStream)
        {
            using (var memstore = new MemoryStream())
            {
                var buffer = new byte[4096];
                int read;
                while ((read = isoStream.Read(buffer, 0, 4096)) > 0)
                {
                    memstore.Write(buffer, 0, read);
                }

                memstore.Seek(0, SeekOrigin.Begin);
                return memstore.ToArray();
            }
        }

        /// <summary>
        /// Returns the first file name starting with "shortName, delimiter, version, delimiter";
        /// the closing delimiter keeps version 1 from matching files for version 10.
        /// </summary>
        public string GetMatchingFile(string productShortName, int majorVersion)
        {
            var isoFile = GetIsolatedStorage();
            var start = productShortName + Constants.KDelimiterString + majorVersion + Constants.KDelimiterString;
            var arrFiles = isoFile.GetFileNames();

            for (int i = 0; i < arrFiles.Length; i++)
            {
                var file = arrFiles[i];
                if (file.StartsWith(start))
                {
                    return file;
                }
            }

            return null;
        }

        public void GenerateTrialExpirationFile(string productShortName, int majorVersion, int expirationDays)
        {
            // Requests longer than 62 days throw instead of writing a file.
            if (expirationDays > 62)
            {
                throw new Exception(Resources.SilverlightLicensing_GenerateTrialExpirationFile_Day_Trial_only);
            }

            var isoStore = GetIsolatedStorage();
            var rand = new Random();
            // Random.Next(0, 9) excludes its upper bound, so the name gets a digit from 0 to 8;
            // GetMatchingFile only looks at the prefix before it.
            var file = string.Format(Constants.KTrialFileName, productShortName, majorVersion, rand.Next(0, 9));
            var strDateOut = DateTime.Now.AddDays(expirationDays).ToString(Constants.KDateFormat);
            var inputBytes = Encoding.ASCII.GetBytes(strDateOut);
            var encrypted = EncryptBytes(inputBytes, "TRIAL_PASSWORD_PLACEHOLDER");

            // FileMode.Create replaces an existing file with the same name.
            using (var isoStream = new IsolatedStorageFileStream(file, FileMode.Create, FileAccess.Write, FileShare.None, isoStore))
            {
                isoStream.Write(encrypted, 0, encrypted.Length);
            }
        }

        /// <summary>
        /// Any exception from opening the store counts as no access; nothing is kept or written
        /// here.
        /// </summary>
        private bool CanWeGetToIsolatedStorage()
        {
            try
            {
                GetIsolatedStorage();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The per-user, per-application store holds every trial file this class reads or writes.
        /// </summary>
        public IsolatedStorageFile GetIsolatedStorage()
        {
            return IsolatedStorageFile.GetUserStoreForApplication();
        }
        #endregion //Trial

        #region Encrypt and Decrypt
        /// <summary>
        /// Encrypts an array of bytes
        /// </summary>
        /// <param name="inputBytes">The bytes to encrypt</param>
        /// <param name="password">The password to encrypt the bytes with</param>
        /// <returns>The encrypted byte array</returns>
        public byte[] EncryptBytes(byte[] inputBytes, string password)
        {
            byte[] ret;

            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (AesManaged AesCipher = new AesManaged())
                {
                    // KeySize must be set before DerrivePasswordAndIv, which sizes the key from
                    // it: 128 / 8 gives 16 bytes.
                    AesCipher.KeySize = 128;
                    DerrivePasswordAndIv(AesCipher, password);
                    //Encrypt the data 

                    using (CryptoStream encryptor = new CryptoStream(memoryStream, AesCipher.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        encryptor.Write(inputBytes, 0, inputBytes.Length);
                        // Closing the CryptoStream writes the final padded block into
                        // memoryStream; ToArray is taken afterwards so that block is included, and
                        // MemoryStream.ToArray still works once the stream is closed.
                        encryptor.Close();

                        //Return the encrypted data in an array of bytes 
                        ret = memoryStream.ToArray();
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Decrypts a license string using RC4
        /// </summary>
        /// <param name="input">The string to decrypt</param>
        /// <returns>The decrypted string</returns>
        private string DecryptString(string input)
        {
            // Two hex layers are undone before RC4: input hex becomes ASCII text, which is itself
            // hex; e.g. "3431" gives bytes 0x34 0x31, text "41", then the character 0x41.
            byte[] bytes = input.HexStringToBytes();
            string hex = Encoding.ASCII.GetString(bytes, 0, bytes.Length);
            return EncryptDecryptRC4(HexStringToString(hex));
        }

        /// <summary>
        /// Decrypts an encrypted string with a given password
        /// </summary>
        /// <param name="encryptedString">The string to decrypt</param>
        /// <param name="password">The password to decrypt the string with</param>
        /// <returns>The decrypted string</returns>
        public string DecryptString(string encryptedString, string password)
        {
            // Expects a hex string; the bytes are AES-decrypted and read back as ASCII, so the
            // license must have been encrypted from ASCII text.
            byte[] decrypted = DecryptBytes(encryptedString.HexStringToBytes(), password);
            return Encoding.ASCII.GetString(decrypted, 0, decrypted.Length);
        }

        /// <summary>
        /// Decrypts a byte array
        /// </summary>
        /// <param name="inputBytes">The bytes to decrypt</param>
        /// <param name="password">The password to decrypt the bytes</param>
        /// <returns>The decrypted bytes</returns>
        public byte[] DecryptBytes(byte[] inputBytes, string password)
        {
            byte[] ret;

            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (AesManaged AesCipher = new AesManaged())
                {
                    AesCipher.KeySize = 128;
                    DerrivePasswordAndIv(AesCipher, password);
                    //Decrypt the data 

                    using (CryptoStream decryptor = new CryptoStream(memoryStream, AesCipher.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        decryptor.Write(inputBytes, 0, inputBytes.Length);
                        // Close processes the last block and removes the padding; a wrong password
                        // or truncated input throws a CryptographicException at this point.
                        decryptor.Close();

                        //Return the decrypted data in an array of bytes 
                        ret = memoryStream.ToArray();
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Derives the key from a password and sets the Initialization Vector
        /// </summary>
        /// <param name="aes">The AesManaged class to use</param>
        /// <param name="password">The password to generate it from</param>
        void DerrivePasswordAndIv(AesManaged aes, string password)
        {
            // The key comes from PBKDF2 over the password with Resources.Salt and the class's
            // default iteration count, so the same password always yields the same key.
            var rfc2898 = new Rfc2898DeriveBytes(password, Encoding.ASCII.GetBytes(Resources.Salt));

            // For a 128-bit key this takes the first 16 derived bytes.
            aes.Key = rfc2898.GetBytes(aes.KeySize / 8);

            // The 128-bit block size gives 16 characters, and AES needs exactly 16 IV bytes, so
            // each of these characters must encode to a single UTF-8 byte.
            aes.IV = Encoding.UTF8.GetBytes(_password, 0, aes.BlockSize / 8);

        }
        #endregion // Encrypt and Decrypt

        #region RC4
        /// <summary>
        /// The state table
        /// </summary>
        int[] _sbox = new int[256];

        /// <summary>
        /// Program for Key-scheduling algorithm to initialize the s-box
        /// </summary>
        void InitializeRC4()
        {
            /***********************************************************
             * Key-scheduling algorithm
             * 
             * for i from 0 to 255
             * S[i] := i
             * endfor
             * j := 0
             * for i from 0 to 255
             * j := (j + S[i] + key[i mod keylength]) mod 256
             * swap values of S[i] and S[j]
             * endfor
             * 
             * *********************************************************/

            _sbox = new int[256];
            // The key repeats cyclically over 256 slots; a 5-character key fills key[0..255] as
            // k0, k1, k2, k3, k4, k0, and so on.
            int keysize = Resources.SilverSerialKey.Length;
            int[] key = new int[256];
            for (int i = 0; i < 256; i++)
            {
                // Each entry takes the key character's numeric code, which the swap step adds to j
                // modulo 256.
                key[i] = Resources.SilverSerialKey[i % keysize];
                _sbox[i] = i;
            }

            int j = 0;
            for (int i = 0; i < 256; i++)
            {
                // j stays within 0 to 255 because of the modulo, so every swap index is valid.
                j = (j + _sbox[i] + key[i]) % 256;
                //swap values of S[i] and S[j]
                int tmp = _sbox[i];
                _sbox[i] = _sbox[j];
                _sbox[j] = tmp;
            }
        }

        /// <summary>
        /// Encrypt or decrypt a message using RC4
        /// </summary>
        /// <param name="input">Thing to encrypt/decrypt</param>
        /// <returns>The resulting output</returns>
        private string EncryptDecryptRC4(string input)
        {
            /***********************************************************
             * 
             * Pseudo-random generation algorithm
             * 
             * i := 0
             * j := 0
             * while GeneratingOutput:
             * i := (i + 1) mod 256
             * j := (j + S[i]) mod 256
             * swap values of S[i] and S[j]
             * K := S[(S[i] + S[j]) mod 256]
             * output K
             * endwhile
             * 
             * *********************************************************/

            InitializeRC4();
            // The table was just rebuilt, so every call starts the keystream from the beginning;
            // the same call therefore both encrypts and decrypts, since XOR with the same stream
            // undoes itself.
            int i = 0;
            int j = 0;
            int t = 0;

            StringBuilder sb = new StringBuilder();

            while (t < input.Length)
            {
                i = (i + 1) % 256;
                j = (j + _sbox[i]) % 256;
                int temp = _sbox[i];
                _sbox[i] = _sbox[j];
                _sbox[j] = temp;
                // k is a table value from 0 to 255, so it only changes the low byte of each
                // character.
                int k = _sbox[(_sbox[i] + _sbox[j]) % 256];
                // One keystream byte is used per character, so the output has the same length as
                // the input.
                sb.Append((char)(input[t] ^ k));
                t++;
            }

            return sb.ToString();
        }
        #endregion //RC4

        /// <summary>
        /// Finds the order number from a username (nick name)
        /// </summary>
        /// <param name="userName">The users name</param>
        /// <returns>Null if there is no order number</returns>
        private string GetOrderNumber(string userName)
        {
            //Split by the spaces
            string[] temp = userName.Split(new char[] { ' ' });

            // Split always returns at least one element; e.g. an empty user name gives [""], which
            // is not numeric and yields null.
            if (temp.Length > 0)
            {
                //The order number is at the end of the nick name
                string lastWord = temp[temp.Length - 1];
                return IsNumeric(lastWord) == false ? null : lastWord;
            }

            return null;
        }

        /// <summary>
        /// Convert a HEX string to a string
        /// </summary>
        /// <param name="input">The string to convert</param>
        /// <returns>The normal string</returns>
        private static string HexStringToString(string input)
        {
            StringBuilder sb = new StringBuilder();
            // Reads two hex digits at a time; an odd-length input makes Substring throw on the
            // last character, and a non-hex pair makes Convert.ToInt32 throw.
            for (int i = 0; i < input.Length; i += 2)
                sb.Append((char)Convert.ToInt32(input.Substring(i, 2), 16));

            return sb.ToString();
        }

        /// <summary>
        /// Checks for an numeric string
        /// </summary>
        /// <param name="input">The string to check</param>
        /// <returns>True if it is numeric</returns>
        private static bool IsNumeric(string input)
        {
            /* Only light enough to check for the order number
             * Won't catch floating point numbers */
            if (string.IsNullOrEmpty(input))
                return false;

            // char.IsDigit also accepts non-ASCII Unicode decimal digits, not just '0' to '9'.
            for (int i = 0; i < input.Length; i++)
            {
                if (!char.IsDigit(input[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Check to see if a key is new or old based on the key prefix
        /// </summary>
        /// <param name="key">The key to check</param>
        /// <returns>True if it is a new license</returns>
        private static bool IsNewLicense(string key)
        {
            // Null or empty keys are treated as old-style keys.
            if (string.IsNullOrEmpty(key))
                return false;

            // A new key must start with "2" followed by Constants.KErrorStringKey.
            return key.StartsWith("2" + Constants.KErrorStringKey);
        }

        private static string GetProductShortName(string productCode)
        {
            string[] arr = productCode.Split(new char[] { '-' });
            // Split always returns at least one element, so a code with no '-' is returned whole
            // as the short name.
            return arr.Length > 0 ? arr[0] : null;
        }

        private static int GetMajorVersion(string productCode)
        {
            string[] arr = productCode.Split(new char[] { '-' });
            // Without a '-' the version is 0. If the second part has no digits, GetNumber returns
            // null and Convert.ToInt32 of a null string also gives 0.
            if (arr.Length > 1)
                return Convert.ToInt32(GetNumber(arr[1]));

            return 0;
        }

        private static string GetNumber(string input)
        {
            // Holds the index of the first digit of the first digit run, or -1 while none has been
            // seen.
            int start = -1;

            for (int i = 0; i < input.Length; i++)
            {
                if (char.IsDigit(input[i]))
                {
                    //If this is the first number found
                    start = start == -1 ? i : start;
                }
                else
                {
                    if (start != -1)
                    {
                        // Stops at the first non-digit after a run; e.g. "V12.3" returns "12".
                        return input.Substring(start, i - start);
                    }
                }
            }

            // Handles a run that reaches the end of the input; e.g. "R7" returns "7".
            if (start != -1)
                return input.Substring(start, input.Length - start);

            return null;
        }
    }
}
