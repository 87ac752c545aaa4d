/*
 * Implements licence and trial checks backed by per-application isolated storage, with symmetric
 * AES and RC4 routines for protecting stored data and strings. A trial starts when TrialExpired
 * finds no file for a product and version: GenerateTrialExpirationFile writes an AES-encrypted
 * timestamp there, and later calls read it back through GetMatchingFile and GetExpirationDate.
 * EncryptBytes and DecryptBytes both build their key and IV through DerrivePasswordAndIv, so a
 * given password always yields the same key and IV. That is what lets one method reverse the
 * other. The remaining helpers split product codes and user names into the short name, major
 * version and order number that CheckLicense compares.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.IO.IsolatedStorage;
using KellermanSoftware.Caching.CacheProviders;
using System.Globalization;
using KellermanSoftware.Caching;

namespace KellermanSoftware.Licensing
{
    internal sealed partial class SilverlightLicensing
    {
        public string AdditionalInfo = string.Empty;

        private readonly char[] _ivChars = new char[] { '~', '#', '!', '?', '@', '%', '.', '^', 'f', 'A', '7', '9', '&', '|', ';', 'Z' };

        #region Encryption

        /// <summary>
        /// Encrypt the byte array
        /// </summary>
        public byte[] EncryptBytes(byte[] inputBytes, string password)
        {
            // Read only after FlushFinalBlock has written the padded last block, so it holds the
            // whole ciphertext; a 14-byte timestamp from GenerateTrialExpirationFile comes out as
            // one 16-byte block.
            byte[] encryptedBytes;

            using (MemoryStream ms = new MemoryStream())
            {
                using (AesManaged aes = new AesManaged())
                {
                    aes.BlockSize = 128;
                    DerrivePasswordAndIv(aes, password);

                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(inputBytes, 0, inputBytes.Length);
                        cs.FlushFinalBlock();
                        encryptedBytes = ms.ToArray();
                    }
                }
            }

            return encryptedBytes;
        }

        private string DecryptString(string input)
        {
            // Two hex layers: the bytes FromHex returns are read as UTF-8 text that is itself hex,
            // and HexStringToString turns that into the characters the RC4 pass reverses.
            byte[] bytes = FromHex(input);
            string hex = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            return EncryptDecryptRC4(HexStringToString(hex));
        }

        private static string GetOldTarget(string productShortName, string userName, int majorVersion)
        {
            // Joins the short name, user name and major version with '|' after a fixed prefix,
            // e.g. "PRODUCT1", "user", 3 gives that prefix followed by "|PRODUCT1|user|3".
            string obj = "BWTITI|" + productShortName + "|" + userName + "|" +
            majorVersion;
            return obj;
        }

        private static string GetNewTarget(string productCode, string orderNumber)
        {
            // Joins the product code and order number with ':' after a fixed prefix.
            string obj = "SPAGHETTI:" + productCode + ":" + orderNumber;
            return obj;
        }

        private bool CheckLicense(string productShortName, int majorVersion, string orderNumber, string licenseProductShortName, int licenseMajorVersion, string licenseOrderNumber)
        {
            // Nothing passes without an exact order-number match. After that, either the licence
            // is for the same product at an equal or higher major version, or it is an "ALL"
            // licence that covers older versions of the listed products.
            if (orderNumber == licenseOrderNumber)
            {
                if (productShortName == licenseProductShortName)
                {
                    if (licenseMajorVersion >= majorVersion)
                        return true;
                }

                if (licenseProductShortName == "ALL")
                {
                    switch (productShortName)
                    {
                        case "PRODUCT1":
                            // An "ALL" licence covers these products only up to a fixed version,
                            // e.g. PRODUCT2 at version 2 needs licence version 5 or more, while
                            // version 1 is already covered from licence version 3.
                            if (licenseMajorVersion >= 3 && majorVersion == 1)
                                return true;
                            break;
                        case "PRODUCT2":
                            if (licenseMajorVersion >= 3 && majorVersion == 1)
                                return true;
                            if (licenseMajorVersion >= 5 && majorVersion <= 2)
                                return true;
                            break;
                        case "PRODUCT3":
                            if (licenseMajorVersion >= 5 && majorVersion <= 2)
                                return true;
                            break;
                        case "PRODUCT4":
                            if (licenseMajorVersion >= 7 && majorVersion == 1)
                                return true;
                            break;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// On first creation return false allowing the trial.  Read the file after with all existing files.  Find the matching 
        /// product 
        /// </summary>
        private bool TrialExpired(string productShortName, int majorVersion)
        {
            // Any string result means a trial file already exists; null means this is the first
            // run for the product and version.
            object obj = GetMatchingFile(productShortName, majorVersion);

            if (obj is string)
            {
                return DateTime.Now > GetExpirationDate(obj as string);
            }

            // The first call creates a 31-day trial and reports it as not expired, so the trial
            // always starts on first check.
            GenerateTrialExpirationFile(productShortName, majorVersion, 31);
            return false;
        }

        private DateTime GetExpirationDate(string matchingFile)
        {
            byte[] buffer;
            using (IsolatedStorageFileStream isoStream = new IsolatedStorageFileStream(matchingFile,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read, GetIsolatedStorage()))
            {
                buffer = ReadAllBytes(isoStream);
            }

            // The password must match the one GenerateTrialExpirationFile used, because both
            // derive the same key and IV from it.
            byte[] bytes = DecryptBytes(buffer, "TRIAL_FILE_PASSWORD");

            // ParseExact throws if the decrypted text is not exactly in the 14-digit format
            // written at creation.
            return DateTime.ParseExact(Encoding.UTF8.GetString(bytes, 0, bytes.Length), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }

        private byte[] ReadAllBytes(IsolatedStorageFileStream isoStream)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                byte[] buffer = new byte[4096];
                int numRead;

                // Copies in 4096-byte chunks until Read returns 0, so files of any length are read
                // whole.
                while ((numRead = isoStream.Read(buffer, 0, 4096)) > 0)
                {
                    ms.Write(buffer, 0, numRead);
                }

                ms.Seek(0L, SeekOrigin.Begin);
                byte[] myData = ms.ToArray();
                return myData;
            }
        }

        /// <summary>
        /// Find the matching product file
        /// </summary>
        public string GetMatchingFile(string productShortName, int majorVersion)
        {
            string[] allFiles = GetIsolatedStorage().GetFileNames("*");
            // The trailing underscore keeps, say, PRODUCT1 version 1 ("PRODUCT11_") from matching
            // a file for version 11 ("PRODUCT111_..."). The first match in the store's listing
            // wins.
            string checkFor = string.Format("{0}{1}_", productShortName, majorVersion);

            foreach (string str in allFiles)
            {
                if (str.StartsWith(checkFor))
                    return str;
            }

            return null;
        }

        public void GenerateTrialExpirationFile(string productShortName, int majorVersion, int expirationDays)
        {
            // Caps the trial at 62 days; the creation path above always asks for 31.
            if (expirationDays > 62)
            {
                throw new Exception("The trial period may not exceed 62 days.");
            }

            IsolatedStorageFile isoStore = GetIsolatedStorage();
            Random rnd = new Random();
            // Names the file "{short}{major}_{n}.dat" with n from Random.Next(0, 9), i.e. 0 to 8,
            // which is the prefix GetMatchingFile searches for.
            string isoStoreName = string.Format("{0}{1}_{2}.dat", productShortName, majorVersion, rnd.Next(0, 9));
            byte[] toEncrypt = Encoding.UTF8.GetBytes(DateTime.Now.AddDays(expirationDays).ToString("yyyyMMddHHmmss"));

            byte[] toWrite = EncryptBytes(toEncrypt, "TRIAL_FILE_PASSWORD");

            // FileMode.Create replaces any existing file of the same name.
            using (IsolatedStorageFileStream isoStream = new IsolatedStorageFileStream(isoStoreName,
                    FileMode.Create,
                    FileAccess.Write,
                    FileShare.None, isoStore))
            {
                isoStream.Write(toWrite, 0, toWrite.Length);
            }
        }

        private bool CanWeGetToIsolatedStorage()
        {
            // Any exception while opening the store counts as unavailable, not only security
            // errors.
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
            return System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication();
        }

        public string DecryptString(string encryptedString, string password)
        {
            // Reverses a hex-encoded AES ciphertext made with the same password and reads the
            // plaintext as UTF-8.
            byte[] bytesToBeDecrypted = FromHex(encryptedString);
            byte[] decryptedBytes = DecryptBytes(bytesToBeDecrypted, password);
            return Encoding.UTF8.GetString(decryptedBytes, 0, decryptedBytes.Length);
        }

        /// <summary>
        /// Decrypt the byte array
        /// </summary>
        public byte[] DecryptBytes(byte[] inputBytes, string password)
        {
            byte[] decryptedBytes;

            using (MemoryStream ms = new MemoryStream())
            {
                using (AesManaged aes = new AesManaged())
                {
                    aes.BlockSize = 128;

                    DerrivePasswordAndIv(aes, password);

                    // Decryption also runs through a write-mode stream, so padding is checked and
                    // stripped at FlushFinalBlock, which throws on a wrong password or damaged
                    // data.
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(inputBytes, 0, inputBytes.Length);
                        cs.FlushFinalBlock();

                        decryptedBytes = ms.ToArray();
                    }
                }
            }

            return decryptedBytes;
        }

        private void DerrivePasswordAndIv(AesManaged aes, string password)
        {
            // The fixed salt makes the key depend only on the password.
            Rfc2898DeriveBytes derrive = new Rfc2898DeriveBytes(password, System.Text.Encoding.UTF8.GetBytes("spaghetti"));

            // Takes KeySize / 8 bytes, e.g. 32 bytes for a 256-bit key.
            aes.Key = derrive.GetBytes(aes.KeySize / 8);

            // Uses the first 16 characters of _ivChars (BlockSize 128 / 8), all single-byte in
            // UTF-8, so the IV is always 16 bytes and the same on every call.
            aes.IV = System.Text.Encoding.UTF8.GetBytes(_ivChars, 0, aes.BlockSize / 8);
        }

        private int[] _sBox;

        private void InitializeRC4()
        {
            // Standard RC4 key scheduling: the key repeats cyclically over 256 slots, then each
            // slot is swapped with one chosen by the running sum j.
            _sBox = new int[256];
            int[] keyArray = new int[256];
            string key = "RC4_KEY_PLACEHOLDER";
            int keyLength = key.Length;

            for (int i = 0; i < 256; i++)
            {
                keyArray[i] = key[i % keyLength];
                _sBox[i] = i;
            }

            int j = 0;
            for (int i = 0; i < 256; i++)
            {
                j = (j + _sBox[i] + keyArray[i]) % 256;
                int temp = _sBox[i];
                _sBox[i] = _sBox[j];
                _sBox[j] = temp;
            }
        }

        private string EncryptDecryptRC4(string input)
        {
            // Rescheduling on every call restarts the keystream, so running a result through again
            // gives back the original text.
            InitializeRC4();

            int i = 0, j = 0, k = 0;
            StringBuilder sb = new StringBuilder();

            for (int n = 0; n < input.Length; n++)
            {
                i = (i + 1) % 256;
                j = (j + _sBox[i]) % 256;

                int temp = _sBox[i];
                _sBox[i] = _sBox[j];
                _sBox[j] = temp;
                k = _sBox[(_sBox[i] + _sBox[j]) % 256];

                // Each character is XORed with one keystream byte; bits above the low 8 are left
                // unchanged.
                int value = (int)input[n] ^ k;
                sb.Append(Convert.ToChar(value));
            }

            return sb.ToString();
        }
        #endregion

        private string GetOrderNumber(string userName)
        {
            // The order number is the last space-separated token when it is all digits, e.g. "User
            // 12345" gives "12345", while "User" gives null.
            string[] splitter = userName.Split(new char[] { ' ' });

            if (splitter.Length > 0)
                if (IsNumeric(splitter[splitter.Length - 1]))
                    return splitter[splitter.Length - 1];

            return null;
        }

        private static string HexStringToString(string input)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < input.Length; i += 2)
            {
                // Reads two hex digits per character, e.g. "4142" gives "AB"; an odd-length input
                // makes Substring throw on the last pair.
                int value = Convert.ToInt32(input.Substring(i, 2), 16);
                sb.Append(Convert.ToChar(value));
            }

            return sb.ToString();
        }

        private static bool IsNumeric(string input)
        {
            if (string.IsNullOrEmpty(input))
                return false;

            for (int i = 0; i < input.Length; i++)
            {
                // Char.IsNumber also accepts non-ASCII numerals and characters such as fractions,
                // not only 0 to 9.
                if (!Char.IsNumber(input[i]))
                    return false;
            }

            return true;
        }

        private static bool IsNewLicense(string key)
        {
            // Keys that begin with "2-" are treated as the newer format.
            if (string.IsNullOrEmpty(key) || !key.StartsWith(2.ToString() + "-"))
                return false;

            return true;
        }

        private static string GetProductShortName(string productCode)
        {
            // Takes the text before the first '-', e.g. "PRODUCT1-v3" gives "PRODUCT1".
            string[] splitter = productCode.Split(new char[] { '-' });

            if (splitter.Length > 0)
                return splitter[0];

            return null;
        }

        private static int GetMajorVersion(string productCode)
        {
            string[] splitter = productCode.Split(new char[] { '-' });

            if (splitter.Length > 1)
                return Convert.ToInt32(GetNumber(splitter[1]));

            return 0;
        }

        private static string GetNumber(string input)
        {
            int start = -1;
            int length = 0;

            // Finds the first run of digits. length counts every character up to the first
            // non-digit after that run, so the run length is length - start. With "v12x", start =
            // 1 and length = 3, giving "12".
            for (int i = 0; i < input.Length; i++)
            {
                if (Char.IsDigit(input[i]))
                {
                    if (start == -1)
                        start = i;
                }
                else if (start != -1)
                {
                    break;
                }

                length++;
            }

            if (start != -1)
                return input.Substring(start, length - start);

            return null;
        }
    }
}
