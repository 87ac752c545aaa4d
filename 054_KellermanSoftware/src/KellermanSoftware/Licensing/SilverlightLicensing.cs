/*
 * Decides whether a product may run by checking a license key or, when neither a user name nor a
 * key is given, a trial period kept in isolated storage. CheckLicense drives the flow: it splits
 * the product code into a short name and a major version and decrypts the key. Keys in the "2"
 * format are decrypted with RC4 over hex text; older keys use AES with a password-derived key. It
 * then builds an expected target string and compares the two. Keys in the new format that miss the
 * exact target get a second chance through the private overload, which checks order numbers and
 * version or cross-product rules. Trial state is an AES-encrypted expiration date in a file whose
 * name starts with the product and version.
 */
using KellermanSoftware.Licensing;

using System;
using System.IO.IsolatedStorage;
using System.IO;
using System.Security.Cryptography;
using System.Text;


namespace KellermanSoftware.Licensing
{
    /// <summary>
    /// Provides validation for this software for Silverlight.
    /// </summary>
    internal sealed partial class SilverlightLicensing
    {
        /// <summary>
        /// Encrypts with AES-128 under the library's default mode and padding. Key and IV both come
        /// from DerrivePasswordAndIv, so a given password always yields the same key and IV, and
        /// DecryptBytes can reverse the output.
        /// </summary>
        public byte[] EncryptBytes(byte[] inputBytes, string password)
        {
            byte[] outputBytes = null;
            using (MemoryStream ms = new MemoryStream())
            {
                using (AesManaged aes = new AesManaged())
                {
                    //You can try to get smaller or larger keys, but the .net AES may not support it. 
                    //Minimum 128 (16byte) or maximum 256 (32byte)
                    aes.KeySize = 128;

                    DerrivePasswordAndIv(aes, password);

                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(inputBytes, 0, inputBytes.Length);
                        // FlushFinalBlock pads and writes the last block into ms; without it the
                        // tail of the ciphertext would be missing from the array.
                        cs.FlushFinalBlock();
                        outputBytes = ms.ToArray() as byte[];
                    }
                }
            }
            return outputBytes;
        }

        /// <summary>
        /// Decodes keys in the new format: Base64 gives UTF-16 text made of hex digits, each digit
        /// pair becomes one char, and the RC4 keystream is XORed over those chars. For example, the
        /// hex "4142" becomes 'A','B' before RC4.
        /// </summary>
        private string DecryptString(string input)
        {
            var inputBytes = Convert.FromBase64String(input);
            var byteInput = HexStringToString(Encoding.Unicode.GetString(inputBytes, 0, inputBytes.Length));
            return EncryptDecryptRC4(byteInput);
        }

        /// <summary>
        /// Expected decrypted text for keys in the older format, built from the short name, user
        /// name and major version.
        /// </summary>
        private static string GetOldTarget(string productShortName, string userName, int majorVersion) => string.Format("((int)2249)", productShortName, userName,
            majorVersion);

        /// <summary>
        /// Expected decrypted text for keys in the new format, built from the full product code and
        /// the order number taken from the user name.
        /// </summary>
        private static string GetNewTarget(string productCode, string orderNumber) => string.Format("((int)2587)", productCode, orderNumber);

        public bool CheckLicense(string productCode, string productFullName, string userName, string licenseKey)
        {
            // If the store cannot be opened, the check passes at once and no key or trial is
            // examined.
            if (!CanWeGetToIsolatedStorage())
            {
                AdditionalInfo = "((int)2692)";
                return true;
            }

            string productShortName = GetProductShortName(productCode);
            int majorVersion = GetMajorVersion(productCode);

            // The trial path runs only when both the user name and the key are empty; if either is
            // present, control goes to key validation.
            if ((string.IsNullOrEmpty(userName)) && (string.IsNullOrEmpty(licenseKey)))
            {
                // On first use TrialExpired writes a 31-day trial file and reports not expired, so
                // the trial clock starts at the first check.
                if ((TrialExpired(productShortName, majorVersion)))
                {
                    AdditionalInfo = string.Format("((int)2360)", productFullName, "((int)3657)");
                    return false;
                }

                AdditionalInfo = "((int)2279)";
                return true;
            }

            string key = string.Empty;
            // Any decryption failure (bad Base64, bad hex, wrong padding, or no ';' in the key) is
            // swallowed and leaves key empty, so the comparison below fails instead of throwing.
            try
            {
                if ((IsNewLicense(licenseKey)))
                {
                    // Only the segment after the first ';' of the key is decrypted.
                    key = DecryptString(licenseKey.Split(';')[1]);
                }
                else
                {
                    key = DecryptString(licenseKey, "LICENSE_PASSWORD_PLACEHOLDER");
                }
            }
            catch
            {
            }

            // userName must be non-null when a key is given, since it is split here outside the
            // try.
            string orderNumber = GetOrderNumber(userName);

            string target;
            if ((IsNewLicense(licenseKey)))
            {
                target = GetNewTarget(productCode, orderNumber);
            }
            else
            {
                target = GetOldTarget(productShortName, userName, majorVersion);
            }

            // An exact match with the target accepts the key in either format.
            if (string.Equals(target, key))
            {
                AdditionalInfo = "((int)2995)";
                return true;
            }

            if ((IsNewLicense(licenseKey)))
            {
                if ((string.IsNullOrEmpty(key)))
                {
                    return false;
                }

                // The decrypted text must hold exactly two non-empty parts, a product code and an
                // order number. For example, "ABC-v3;1234" gives short name "ABC", version 3 and
                // order "1234".
                string[] licenseArray = key.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                if (licenseArray.Length == 2)
                {
                    string licenseProductShortName = GetProductShortName(licenseArray[0]);
                    int licenseMajorVersion = GetMajorVersion(licenseArray[0]);
                    string licenseOrderNumber = licenseArray[1];

                    if (CheckLicense(productShortName, majorVersion, orderNumber, licenseProductShortName, licenseMajorVersion,
                                     licenseOrderNumber))
                    {
                        AdditionalInfo = "((int)3305)";
                        return true;
                    }
                }
            }

            AdditionalInfo = string.Format("((int)3146)", productFullName, "((int)3091)");
            return false;
        }

        /// <summary>
        /// Order numbers must be equal first; two nulls count as equal. A license for the same
        /// short name with a major version at least the requested one passes, for example license 4
        /// for version 3. Otherwise only a license with one particular short name can cover other
        /// products, using the thresholds in the switch.
        /// </summary>
        private bool CheckLicense(string productShortName, int majorVersion, string orderNumber, string licenseProductShortName,
                                  int licenseMajorVersion, string licenseOrderNumber)
        {
            if (orderNumber != licenseOrderNumber)
            {
                return false;
            }

            if (licenseMajorVersion >= majorVersion && productShortName == licenseProductShortName)
            {
                return true;
            }

            if (licenseProductShortName != "((int)2849)")
            {
                return false;
            }

            switch (productShortName)
            {
                case "((int)2995)":
                    // For example, a license at version 3 or higher covers version 1 of this
                    // product, but not version 2.
                    if (licenseMajorVersion >= 3 && majorVersion == 1)
                    {
                        return true;
                    }
                    break;
                case "((int)2251)":
                    if (licenseMajorVersion >= 3 && majorVersion == 1)
                    {
                        return true;
                    }
                    // A license at version 5 or higher covers versions up to 2, so version 4 only
                    // reaches version 1 through the test above.
                    if (licenseMajorVersion >= 5 && majorVersion <= 2)
                    {
                        return true;
                    }
                    break;
                case "((int)2737)":
                    if (licenseMajorVersion >= 5 && majorVersion <= 2)
                    {
                        return true;
                    }
                    break;
                case "((int)2267)":
                    if (licenseMajorVersion >= 7 && majorVersion == 1)
                    {
                        return true;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// A missing file means first use, so a new trial file is written and the trial counts as
        /// running. Otherwise the stored date is compared with the local time now.
        /// </summary>
        private bool TrialExpired(string productShortName, int majorVersion)
        {
            var filename = GetMatchingFile(productShortName, majorVersion);
            if (filename == null)
            {
                GenerateTrialExpirationFile(productShortName, majorVersion, 31);
                return false;
            }

            DateTime expirationDate = GetExpirationDate(filename);
            return (DateTime.Now) > expirationDate;

        }

        /// <summary>
        /// Copies the stream in 4096-byte chunks until Read returns 0. ToArray copies the whole
        /// buffer whatever the position, so the Seek does not change the result.
        /// </summary>
        private byte[] ReadAllBytes(IsolatedStorageFileStream isoStream)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                byte[] buffer = new byte[4096];
                int read;
                while (true)
                {
                    read = isoStream.Read(buffer, 0, 4096);

                    if (read > 0)
                    {
                        ms.Write(buffer, 0, read);
                        continue;
                    }

                    ms.Seek(0, SeekOrigin.Begin);
                    break;
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Returns the first name from the store listing that starts with the
        /// short-name-and-version prefix, or null if none does. If several files match, the listing
        /// order decides which one is used.
        /// </summary>
        public string GetMatchingFile(string productShortName, int majorVersion)
        {
            var isoStore = GetIsolatedStorage();
            var fileNames = isoStore.GetFileNames("((int)3298)");
            var prefix = string.Format("((int)2760)", productShortName, majorVersion);

            foreach (string name in fileNames)
            {
                if (name.StartsWith(prefix))
                {
                    return name;
                }
            }

            return null;
        }

        public void GenerateTrialExpirationFile(string productShortName, int majorVersion, int expirationDays)
        {
            // Periods longer than 62 days are refused with an exception; there is no lower bound.
            if (expirationDays > 62)
            {
                throw new Exception("((int)2360)");
            }

            var isoStore = GetIsolatedStorage();

            Random rand = new Random();
            // Next(0, 9) excludes its upper bound, so the suffix is a digit from 0 to 8.
            // FileMode.Create below overwrites a file that already has this name.
            var filename = string.Format("((int)3713)", productShortName, majorVersion, rand.Next(0, 9));

            // The date is formatted as text, encoded as UTF-16 and AES-encrypted. Reading it back
            // needs the same password and date format.
            var data = EncryptBytes(Encoding.Unicode.GetBytes(DateTime.Now.AddDays(expirationDays).ToString("((int)3451)")), "((int)3331)");

            using (
                IsolatedStorageFileStream stream = new IsolatedStorageFileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None, isoStore))
            {
                stream.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Any exception while opening the store counts as no access.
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

        public IsolatedStorageFile GetIsolatedStorage()
        {
            return IsolatedStorageFile.GetUserStoreForApplication();
        }

        /// <summary>
        /// Reverses Base64 and then AES, and reads the plaintext as UTF-16. A wrong password
        /// usually fails at the padding check in FlushFinalBlock and throws.
        /// </summary>
        public string DecryptString(string encryptedString, string password)
        {
            var decryptedBytes = DecryptBytes(Convert.FromBase64String(encryptedString), password);
            return Encoding.Unicode.GetString(decryptedBytes, 0, decryptedBytes.Length);
        }

        public byte[] DecryptBytes(byte[] inputBytes, string password)
        {
            var outputBytes = default(byte[]);
            using (MemoryStream ms = new MemoryStream())
            {
                using (AesManaged aes = new AesManaged())
                {
                    aes.KeySize = 128;

                    DerrivePasswordAndIv(aes, password);
                    // With the decryptor in write mode, ciphertext goes into cs and plaintext
                    // collects in ms.
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(inputBytes, 0, inputBytes.Length);
                        cs.FlushFinalBlock();
                        outputBytes = ms.ToArray();
                    }
                }
            }
            return outputBytes;
        }


        /// <summary>
        /// The IV is the first BlockSize/8 chars encoded as UTF-8: for AES's 128-bit block that is
        /// 16 bytes, so this array must hold at least 16 chars.
        /// </summary>
        private readonly char[] _ivChars = "IV_PLACEHOLDER16".ToCharArray();

        /// <summary>
        /// Uses PBKDF2 with a fixed salt and the default iteration count, so the key depends only
        /// on the password. With KeySize 128 it takes 16 bytes.
        /// </summary>
        private void DerrivePasswordAndIv(AesManaged aes, string password)
        {
            var key = new Rfc2898DeriveBytes(password, Encoding.Unicode.GetBytes("((int)3302)"));
            aes.Key = key.GetBytes(aes.KeySize / 8);
            aes.IV = Encoding.UTF8.GetBytes(_ivChars, 0, aes.BlockSize / 8);
        }

        /// <summary>
        /// This keystream state is shared by InitializeRC4 and EncryptDecryptRC4. It is rebuilt on
        /// every call, so each string starts from the same keystream.
        /// </summary>
        private int[] _sbox;
        /// <summary>
        /// RC4 key scheduling repeats the key chars to fill 256 slots; for a 10-char key, slot 12
        /// takes char 2. The modulo keeps j within 0 to 255 even for char values above 255.
        /// </summary>
        private void InitializeRC4()
        {
            _sbox = new int[256];
            int[] key = new int[256];

            string rc4Key = "RC4_KEY_PLACEHOLDER";
            int iLen = rc4Key.Length;
            for (int i = 0; i < 256; i++)
            {
                key[i] = rc4Key[i % iLen];
                _sbox[i] = i;
            }
            int j = 0;
            for (int i = 0; i < 256; i++)
            {
                j = (j + _sbox[i] + key[i]) % 256;
                var temp = _sbox[i];
                _sbox[i] = _sbox[j];
                _sbox[j] = temp;
            }
        }
        /// <summary>
        /// XORs each char with the next RC4 keystream byte. Because the keystream restarts each
        /// call, running the output through again gives back the input. Keystream values are 0 to
        /// 255, so only the low byte of each char changes.
        /// </summary>
        private string EncryptDecryptRC4(string input)
        {
            InitializeRC4();
            int i = 0;
            int j = 0;

            int outputerLiteral = 0;

            StringBuilder result = new StringBuilder();

            for (int n = 0; n < input.Length; n++)
            {
                i = (i + 1) % 256;
                j = (j + _sbox[i]) % 256;

                var temp = _sbox[i];
                _sbox[i] = _sbox[j];
                _sbox[j] = temp;

                outputerLiteral = _sbox[(_sbox[i] + _sbox[j]) % 256];

                int a = input[n];
                int b = outputerLiteral;

                result.Append((char)(a ^ b));
            }

            return result.ToString();

        }

        /// <summary>
        /// The order number is the last space-separated word if it is all numeric; "user 12345"
        /// gives "12345". Any other user name gives null.
        /// </summary>
        private string GetOrderNumber(string userName)
        {
            string[] usr = userName.Split(' ');

            if (usr.Length > 0)
            {
                if ((IsNumeric(usr[usr.Length - 1])))
                {
                    return usr[usr.Length - 1];
                }
            }

            return null;
        }

        /// <summary>
        /// Each two hex digits become one char. An odd-length input throws in Substring, and a
        /// non-hex pair throws in Convert.
        /// </summary>
        private static string HexStringToString(string input)
        {
            StringBuilder result = new StringBuilder();

            for (int n = 0; n < input.Length; n += 2)
            {
                int val = Convert.ToInt32(input.Substring(n, 2), 16);
                result.Append(((char)(val)));
            }

            return result.ToString();
        }

        /// <summary>Expose additional information regarding the validation</summary>
        public string AdditionalInfo = string.Empty;

        /// <summary>
        /// char.IsNumber accepts any Unicode numeric char, not only the ASCII digits 0 to 9.
        /// </summary>
        private static bool IsNumeric(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return false;
            }

            for (int i = 0; i < input.Length; i++)
            {
                if ((!(char.IsNumber(input, i))))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A key is in the new format when it starts with "2" followed by a fixed marker. Null or
        /// empty keys are never new.
        /// </summary>
        private static bool IsNewLicense(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }

            int version = 2;
            return key.StartsWith(version.ToString() + "((int)2311)");
        }

        private static string GetProductShortName(string productCode)
        {
            string[] val = productCode.Split('-');

            if (val.Length > 0)
            {
                return val[0];
            }
            return null;
        }

        /// <summary>
        /// Reads the first run of digits after the first '-'; "ABC-v12x" gives 12. With no '-' the
        /// result is 0, and with no digits GetNumber returns null, which Convert.ToInt32 turns into
        /// 0.
        /// </summary>
        private static int GetMajorVersion(string productCode)
        {
            string[] val = productCode.Split('-');

            if (val.Length <= 1)
            {
                return 0;
            }

            return Convert.ToInt32(GetNumber(val[1]));
        }

        /// <summary>
        /// Returns the first run of consecutive digits, stopping at the first non-digit after it;
        /// "v12.3" gives "12".
        /// </summary>
        private static string GetNumber(string input)
        {
            int start = -1;
            int i = 0;

            for (; i < input.Length; i++)
            {
                if ((System.Char.IsDigit(input, i)))
                {
                    if (start == -1)
                    {
                        start = i;
                    }
                }
                else if (start != -1)
                {
                    break;
                }
            }

            if (start == -1)
            {
                return null;
            }

            return input.Substring(start, i - start);
        }
    }
}
