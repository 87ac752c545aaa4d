/*
 * Validates a product license key, or else enforces a trial period, using isolated storage as the
 * only place it keeps state. CheckLicense is the entry point: it falls back to the trial when no
 * user name or key is given, and decodes a key in one of two formats. A key starting with "2;" is
 * Base64 of hex text decrypted with RC4; any other key is Base64 of AES output. The decoded text
 * is compared with a target built from the product code and user name. The trial expiry date is
 * written once, AES-encrypted, to a .dat file named after the product and major version, and read
 * back on later checks.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Globalization;
using KellermanSoftware.Serialization;
using KellermanSoftware.NinjaDatabaseLite;

namespace KellermanSoftware.Licensing
{
    /// <summary>
    /// Licensing provider
    /// </summary>
    internal sealed class SilverlightLicensing
    {
        #region Private Fields
        /// <summary>
        /// Source of the AES IV: DerrivePasswordAndIv takes its first BlockSize/8 characters, which
        /// for AES's 128-bit block is all 16.
        /// </summary>
        private readonly char[] _ivChars = { '~', '#', '!', '?', '@', '%', '.', '^', 'f', 'A', '7', '9', '&', '|', ';', 'Z' };
        /// <summary>
        /// RC4 state table of 256 entries, built by InitializeRC4 and permuted in place by
        /// EncryptDecryptRC4, which rebuilds it before each use.
        /// </summary>
        private int[] _sbox;

        #endregion

        #region Public Fields
        /// <summary>
        /// Message describing the outcome of the last CheckLicense call, set on every return path
        /// so callers can read it after the call.
        /// </summary>
        public string AdditionalInfo = string.Empty;
        #endregion

        #region Public Methods

        /// <summary>
        /// AES-128 encrypts inputBytes under a key and IV derived from password; DecryptBytes with
        /// the same password reverses it.
        /// </summary>
        public byte[] EncryptBytes(byte[] inputBytes, string password)
        {
            using (var ms = new MemoryStream())
            {
                using (var aes = new AesManaged())
                {
                    aes.KeySize = 128;

                    DerrivePasswordAndIv(aes, password);

                    using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(inputBytes, 0, inputBytes.Length);
                        // Closing the CryptoStream flushes the final padded block into ms, so
                        // ToArray must come after it or the output would be short by up to one
                        // block.
                        cs.Close();
                        return ms.ToArray();
                    }
                }
            }
        }


        /// <summary>
        /// Checks a license key to see if it is valid
        /// </summary>
        /// <param name="productCode">Your product code such as LIC-ECOM</param>
        /// <param name="productFullName">What the product is called.  Used in AdditionalInfo</param>
        /// <param name="userName">Must match exactly with what was entered in key creation utility</param>
        /// <param name="licenseKey">License key</param>
        /// <returns>True/false</returns>
        /// <remarks>If IsolatedStorage is not available the license is assumed to be valid.
        /// If neither a user name nor a license key is given, the trial is checked against
        /// the TrialExpiration file in isolated storage.
        /// </remarks>
        public bool CheckLicense(string productCode, string productFullName, string userName, string licenseKey)
        {
            //In some applications no user has the ability to put files in IsolatedStorage.
            if (!CanWeGetToIsolatedStorage())
            {
                // When isolated storage cannot be opened, no trial file can be kept, so the check
                // passes rather than blocking the user.
                AdditionalInfo = "Checking license failed, but we could not generate " +
                                 "TrialExpiration.dat because we lack additional permission";
                return true;
            }

            // For a code such as "ABC-V5" these give the short name "ABC" and major version 5.
            string productShortName = GetProductShortName(productCode);
            int majorVersion = GetMajorVersion(productCode);

            //Without a user name and a license key we are running as a trial
            if (string.IsNullOrEmpty(userName) && string.IsNullOrEmpty(licenseKey))
            {
                //See if trial expired the hard way (TrialExpiration.dat exists)
                if (TrialExpired(productShortName, majorVersion))
                {
                    // The trial file stores an expiry date, not a start date, so an expired trial
                    // stays expired until that file is removed.
                    AdditionalInfo = string.Concat("The trial period for ", productFullName, " has expired.");
                    return false;
                }

                AdditionalInfo = "Trial version";
                return true;
            }

            string licenseData = string.Empty;

            // Any failure while decoding the key (bad Base64, bad hex, a wrong AES padding) is
            // swallowed, leaving licenseData empty so the comparisons below fail and the key is
            // reported invalid.
            try
            {
                if (IsNewLicense(licenseKey))
                    licenseData = DecryptString(licenseKey.Split(';')[1]);
                else
                    licenseData = DecryptString(licenseKey, "LICENSE_PASSWORD");
            }
            catch
            {
            }

            // Null when the user name does not end in a numeric word; a new-format target then
            // ends in just ";".
            string orderNumber = GetOrderNumber(userName);

            string target;

            // New keys are bound to the product code and order number, old keys to the short name,
            // the full user name and the major version, joined with semicolons.
            if (IsNewLicense(licenseKey))
                target = GetNewTarget(productCode, orderNumber);
            else
                target = GetOldTarget(productShortName, userName, majorVersion);

            if (target == licenseData)
            {
                AdditionalInfo = "The license is valid.";
                return true;
            }

            // The exact match failed, so a new key may still cover this product under the upgrade
            // and bundle rules in the private CheckLicense.
            if (IsNewLicense(licenseKey) && !string.IsNullOrEmpty(licenseData))
            {
                // Decoded new-format data is expected to be "PRODUCTCODE;ORDERNUMBER"; any other
                // number of parts is rejected.
                string[] parts = licenseData.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                if (parts.Length == 2)
                {
                    string licenseProductShortName = GetProductShortName(parts[0]);
                    int licenseMajorVersion = GetMajorVersion(parts[0]);
                    string licenseOrderNumber = parts[1];

                    if (CheckLicense(productShortName, majorVersion, orderNumber, licenseProductShortName,
                                     licenseMajorVersion, licenseOrderNumber))
                    {
                        AdditionalInfo = "The license is valid for this product.";
                        return true; //Success!!
                    }
                }
            }

            AdditionalInfo = string.Format("The license specified for Product:{0} is invalid. {1}",
                                           productFullName, "Please verify the user name and license key.");
            return false;
        }

        /// <summary>
        /// Decides whether a license for one product and version covers another; the order numbers
        /// must always match. Example: a license for short name "ABC" at major 4 covers "ABC" at
        /// major 3, because the license version is at least the product's.
        /// </summary>
        private bool CheckLicense(string productShortName, int majorVersion, string orderNumber, string licenseProductShortName,
                                                             int licenseMajorVersion, string licenseOrderNumber)
        {
            if (orderNumber != licenseOrderNumber)
                return false;

            if (productShortName == licenseProductShortName && licenseMajorVersion >= majorVersion)
                return true;

            // Beyond an exact product match, only a license with this one short name grants other
            // products, and only within the fixed version pairs below.
            if (licenseProductShortName != "FreeDatabaseLite")
                return false;

            int licenseVersion = licenseMajorVersion;

            if (productShortName == "NinjaDatabase")
            {
                if (licenseVersion >= 3 && majorVersion == 1)
                    return true;
            }
            else if (productShortName == "NinjaDatabaseLite")
            {
                if (licenseVersion >= 3 && majorVersion == 1)
                    return true;

                if (licenseVersion >= 5 && majorVersion <= 2)
                    return true;
            }
            else if (productShortName == "NinjaSockets")
            {
                if (licenseVersion >= 5 && majorVersion <= 2)
                    return true;
            }
            else if (productShortName == "NinjaSerialization")
            {
                if (licenseVersion >= 7 && majorVersion == 1)
                    return true;
            }

            return false;
        }

    /// <summary>
        /// Have to store the expiration on file because the user can
        /// easily set the system clock back.  We want to discourage
        /// this as it is not a fair use of resources.
        /// </summary>
        /// <param name="productShortName"></param>
        /// <param name="majorVersion"></param>
        /// <returns></returns>
        private bool TrialExpired(string productShortName, int majorVersion)
        {
            // The first check creates a 31-day trial file and reports not expired; later checks
            // read the date back from that file.
            var matchingFile = GetMatchingFile(productShortName, majorVersion);

            if (matchingFile == null)
            {
                GenerateTrialExpirationFile(productShortName, majorVersion,31);
                return false;
            }
            // Compared against local time, the same clock GenerateTrialExpirationFile used when it
            // wrote the date.
            DateTime expiration = GetExpirationDate(matchingFile);
            return (DateTime.Now > expiration);
        }

        private DateTime GetExpirationDate(string matchingFile)
        {
            IsolatedStorageFile myIsoFile = GetIsolatedStorage();

            // Read-only with shared read access, so two checks can read the same trial file at
            // once.
            using (var isoStream = new IsolatedStorageFileStream(matchingFile, FileMode.Open, FileAccess.Read, FileShare.Read, myIsoFile))
            {
                byte[] encyptedBytes = ReadAllBytes(isoStream);
                // Must use the same password as GenerateTrialExpirationFile, and the parse pattern
                // must match the one used there character for character or ParseExact throws.
                var bytes = DecryptBytes(encyptedBytes, "Firefly");
                return DateTime.ParseExact(Encoding.UTF8.GetString(bytes, 0, bytes.Length), "MM/dd/yyyy HH:mm:sss", CultureInfo.InvariantCulture);
            }

        }

        /// <summary>
        /// Copies the whole stream into memory in 4096-byte chunks until Read returns 0.
        /// </summary>
        private byte[] ReadAllBytes(IsolatedStorageFileStream isoStream)
        {
            using (var output = new MemoryStream())
            {
                byte[] buffer = new byte[4096];
                int bytes;
                while ((bytes = isoStream.Read(buffer, 0, 4096)) > 0)
                {
                    output.Write(buffer, 0, bytes);
                }

                output.Seek(0, System.IO.SeekOrigin.Begin);
                return output.ToArray();
            }

        }
      
        /// <summary>
        /// Returns the path if a matching file was found with the specified product name
        /// </summary>
        /// <param name="productShortName"></param>
        /// <param name="majorVersion"></param>
        /// <returns></returns>
        public string GetMatchingFile(string productShortName, int majorVersion)
        {
            // Every .dat file in the application's store is a candidate; the first whose name has
            // the product/version prefix wins.
            IsolatedStorageFile myIsoFile = GetIsolatedStorage();
            string[] files = myIsoFile.GetFileNames("*.dat");
            // The trailing dash keeps major version 1 from matching a file for version 12:
            // "ABC-1-" is not a prefix of "ABC-12-3.dat".
            string fileName = string.Format("{0}-{1}-", productShortName, majorVersion);

            foreach (string file in files)
            {
                if (file.StartsWith(fileName))
                    return file;
            }

            return null;
        }

        /// <summary>
        /// Writes an AES-encrypted expiry date, now plus expirationDays, to a new .dat file named
        /// by short name, major version and a random digit from 0 to 8.
        /// </summary>
        public void GenerateTrialExpirationFile(string productShortName, int majorVersion, int expirationDays)
        {
            // Refuses trial lengths over 62 days by throwing.
            if (expirationDays > 62)
                throw new Exception("There is a security bug if the expirationDays is more than 62 days.");

            IsolatedStorageFile myIsoFile = GetIsolatedStorage();
              // GetMatchingFile ignores the random digit and matches only the prefix, so any of
              // the nine possible names is found.
              string file = string.Format("{0}-{1}-{2}.dat", productShortName, majorVersion, new Random().Next(0, 9));
            DateTime expiration = DateTime.Now.AddDays(expirationDays);

            var encoding = Encoding.UTF8;  

            byte[] bytes = encoding.GetBytes(expiration.ToString("MM/dd/yyyy HH:mm:sss", CultureInfo.InvariantCulture));
            var encrypted = EncryptBytes(bytes, "Firefly");
               
            // FileMode.Create overwrites an existing file of the same name.
            using (var isoStream = new IsolatedStorageFileStream(file, FileMode.Create, FileAccess.Write, FileShare.None, myIsoFile))
            {
                isoStream.Write(encrypted, 0, encrypted.Length);
            }
        }



        /// <summary>
        /// Checks if we can open the IsolatedStorageFile
        /// </summary>
        /// <returns></returns>
        private bool CanWeGetToIsolatedStorage()
        {
            try
            {
                // Only the attempt to open the store matters; any exception it throws means the
                // store is unavailable.
                GetIsolatedStorage();

                // return the result
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns our IsolatedStorageFile
        /// </summary>
        /// <returns></returns>
        public IsolatedStorageFile GetIsolatedStorage()
        {
            // The store is per user and per application, so each user of the application gets a
            // separate trial file.
            return IsolatedStorageFile.GetUserStoreForApplication();
        }


        #endregion

        #region License Methods

        /// <summary>
        /// Decrypts a Base64 string with a password
        /// </summary>
        /// <param name="encryptedString">Base64 string</param>
        /// <param name="password">The password used to perform the encryption</param>
        /// <returns>Decrypted string</returns>
        public string DecryptString(string encryptedString, string password)
        {
            // Throws FormatException on invalid Base64; CheckLicense relies on its catch block to
            // absorb this.
            byte[] encrypted = Convert.FromBase64String(encryptedString);
            byte[] decrypted = DecryptBytes(encrypted, password);
            return Encoding.UTF8.GetString(decrypted, 0, decrypted.Length);
        }

        /// <summary>
        /// Decrypts a license string in the new format
        /// </summary>
        /// <param name="input">Base64 string holding the hexadecimal encrypted data</param>
        /// <returns>Decrypted string</returns>
        private string DecryptString(string input)
        {
            // The Base64 text decodes to a hex string, each two hex digits give one character, and
            // that character string is run through RC4.
            byte[] bytes = Convert.FromBase64String(input);
            string hex = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            return EncryptDecryptRC4(HexStringToString(hex));
        }

        /// <summary>
        /// Example: short name "ABC", user "Jane Doe 123", version 5 gives "ABC;Jane Doe 123;5".
        /// </summary>
        private static string GetOldTarget(string productShortName, string userName, int majorVersion)
        {
            return string.Format("{0};{1};{2}", productShortName, userName, majorVersion);
        }

        /// <summary>
        /// Example: code "ABC-V5" with order number "123" gives "ABC-V5;123".
        /// </summary>
        private static string GetNewTarget(string productCode, string orderNumber)
        {
            return string.Format("{0};{1}", productCode, orderNumber);
        }


        /// <summary>
        /// Decrypts a byte array with a password
        /// </summary>
        /// <param name="inputBytes"> </param>
        /// <param name="password">The password used to perform the encryption</param>
        /// <returns>Decrypted byte array</returns>
        public byte[] DecryptBytes(byte[] inputBytes, string password)
        {
            using (var ms = new MemoryStream())
            {
                using (var aes = new AesManaged())
                {
                    aes.KeySize = 128;
                    DerrivePasswordAndIv(aes, password);

                    // A wrong password or corrupt input usually makes the padding check fail when
                    // cs is closed, which throws a CryptographicException.
                    using (var cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(inputBytes, 0, inputBytes.Length);
                        cs.Close();
                        return ms.ToArray();
                    }
                }
            }
        }


        private void DerrivePasswordAndIv(AesManaged aes, string password)
        {
            // Rfc2898DeriveBytes (PBKDF2) turns the password and a fixed salt into key bytes, so
            // the same password always yields the same key.
            DeriveBytes derBytes = new Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes("jhjkehrkjhfkjdshfkjud"));
            // KeySize 128 gives a 16-byte key.
            aes.Key = derBytes.GetBytes(aes.KeySize / 8);
            // The IV is the same fixed value for every call; only the password changes the key.
            aes.IV = Encoding.UTF8.GetBytes(_ivChars, 0, aes.BlockSize / 8);
        }

        /// <summary>
        /// Initializes the _sbox with our table
        /// </summary>
        private void InitializeRC4()
        {
            // Standard RC4 key scheduling: the identity permutation is shuffled by a key made by
            // repeating a fixed string across 256 entries.
            _sbox = new int[256];
            int[] key = new int[256];

            //write 256 bytes to our byte table all with the value of our counter
            //Write the value of the position in our key array to each 
            for (int counter = 0; counter < 256; counter++)
            {
                // The character's code is used as the key byte, repeated cyclically: entry 7
                // reuses entry 0's character when the string has 7 characters.
                key[counter] = "NinjaDB"[counter % "NinjaDB".Length];
                _sbox[counter] = counter;
            }

            //now mix things up a bit.  We swap values from position 
            //i and j and go up to 256 times
            for (int counter = 0, j = 0; counter < 256; counter++)
            {
                //  Add the value of the byte in the sbox, and the 
                //  value in the array key and mod it 256, 
                //  then add to the value of j
                j = (j + _sbox[counter] + key[counter]) % 256;

                //swap i and j
                int byteInTable = _sbox[counter];
                _sbox[counter] = _sbox[j];
                _sbox[j] = byteInTable;
            }
        }

        /// <summary>
        /// Encrypt or decrypt another string.  If you encrypt a string two times, then it is now 
        /// decrypted.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private string EncryptDecryptRC4(string input)
        {
            // Resetting the table first makes every call start from the same state, which is why
            // one call decrypts what another encrypted.
            InitializeRC4();

            int i = 0;
            int j = 0;
            int currentByte = 0;
            StringBuilder sb = new StringBuilder();
            for (int counter = 0; counter < input.Length; counter++)
            {
                // RC4 output step: advance i, mix j, swap, then the byte at the sum of the two
                // swapped values is the keystream byte.
                i = (i + 1) % 256;
                j = (j + _sbox[i]) % 256;
                int byteInTable = _sbox[i];
                _sbox[i] = _sbox[j];
                _sbox[j] = byteInTable;
                currentByte = _sbox[(_sbox[i] + _sbox[j]) % 256];
                // Input characters here come from HexStringToString and are 0 to 255, so XOR with
                // a keystream byte stays within one byte per character.
                int result = input[counter] ^ currentByte;
                sb.Append((char)result);
            }
            return sb.ToString();
        }


        /// <summary>
        /// Gets the order number on the end of a string of words
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        private string GetOrderNumber(string userName)
        {
            // Example: "Jane Q Doe 12345" splits on spaces and gives "12345"; a user name ending
            // in a space gives an empty last word and null.
            if (userName == null)
                return null;

            //First word are last name, middle name, and first name
            //Last word is the order number
            string[] words = userName.Split(' ');

            if (words.Length <= 0)
                return null;

            //Be sure last token is a number only!
            if (!IsNumeric(words[words.Length - 1]))
                return null;

            // The order number is returned as text, so leading zeros are kept for the string
            // comparisons in CheckLicense.
            return words[words.Length - 1];
        }

        /// <summary>
        /// Convert a hexidecimal string to a string of ASCII chars
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private static string HexStringToString(string input)
        {
            StringBuilder sb = new StringBuilder();
            // Reads two hex digits per character: "4142" gives the characters with codes 0x41 and
            // 0x42; an odd-length string makes Substring throw on the last pair.
            for (int i = 0; i < input.Length; i += 2)
            {
                int value = Convert.ToInt32(input.Substring(i, 2), 16);
                sb.Append((char)value);
            }
            return sb.ToString();
        }

        private static bool IsNumeric(string input)
        {
            // Null and empty both count as non-numeric, so GetOrderNumber returns null for them.
            if (string.IsNullOrEmpty(input))
                return false;

            for (int i = 0; i < input.Length; i++)
            {
                if (!char.IsNumber(input[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// True if the key starts with a 2 to specify we are using the new
        /// license format
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private static bool IsNewLicense(string key)
        {
            if (string.IsNullOrEmpty(key))
                return false;

            // Example: "2;QUJD" is new format; "20;..." and "2xyz" are not, because the whole "2;"
            // prefix must match.
            return key.StartsWith(2.ToString() + ";");
        }

        private static string GetProductShortName(string productCode)
        {
            // A code without a dash yields the whole code as the short name.
            string[] items = productCode.Split('-');
            return items.Length > 0 ? items[0] : null;
        }

        private static int GetMajorVersion(string productCode)
        {
            string[] items = productCode.Split('-');

            // A code with no version part, such as "ABC", gives version 0.
            if (items.Length <= 1)
                return 0;

            // GetNumber returns null when there are no digits, and Convert.ToInt32 turns a null
            // string into 0.
            return Convert.ToInt32(GetNumber(items[1]));
        }

        /// <summary>
        /// Returns the first run of digits: "v12b3" starts at index 1, stops at the "b" at index 3,
        /// and gives "12".
        /// </summary>
        private static string GetNumber(string input)
        {
            int start = -1;
            int count = 0;

            while (count < input.Length)
            {
                if (char.IsNumber(input[count]))
                {
                    if (start == -1)
                        start = count;
                }
                else if (start != -1)
                {
                    break;
                }
                count++;
            }

            if (start != -1)
                return input.Substring(start, count - start);
            return null;
        }

    #endregion
}
}
