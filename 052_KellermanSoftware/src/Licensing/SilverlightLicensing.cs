/*
 * Decides whether a product may run, from a user name and license key, and keeps a per-product
 * trial deadline in the site's isolated storage. The public CheckLicense sends an empty name and
 * key to the trial path, which finds or creates an AES-encrypted expiry file. Otherwise it
 * decrypts the key and compares the result with a target built from the product code and user
 * name: keys starting "2;" go through hex and RC4, older keys through AES. Every path records its
 * outcome in AdditionalInfo, and all AES calls use the IV characters set by the constructor.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System;
using System.Globalization;

namespace KellermanSoftware.Licensing
{
    internal sealed class SilverlightLicensing
    {
        /// <summary>
        /// Each return path of the public CheckLicense overwrites this with a message describing
        /// the outcome.
        /// </summary>
        public string AdditionalInfo;

        /// <summary>
        /// RC4 permutation of 0..255. InitializeRC4 rebuilds it at the start of every
        /// EncryptDecryptRC4 call, and the keystream loop then keeps reshuffling it.
        /// </summary>
        private int[] S;
        /// <summary>
        /// Sixteen ASCII characters whose UTF-8 bytes become the AES IV, exactly the 16 bytes a
        /// 128-bit block needs.
        /// </summary>
        private char[] initializationVector;

        /// <summary>
        /// AES-128 encryption with a key and IV derived from the password; DecryptBytes with the
        /// same password reverses it.
        /// </summary>
        public byte[] EncryptBytes(byte[] inputBytes, string password)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            using (AesManaged aes = new AesManaged())
            {
                aes.KeySize = 128;

                // The derived key is BlockSize/8 = 16 bytes, which matches the 128-bit size set
                // above.
                DerrivePasswordAndIv(aes, password);

                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    cryptoStream.Write(inputBytes, 0, inputBytes.Length);
                    // Writes the padded last block; reading the memory stream before this would
                    // lose up to a block of output.
                    cryptoStream.FlushFinalBlock();
                    return memoryStream.ToArray().ToArray();
                }
            }
        }

        /// <summary>
        /// Decodes a new-format key body: the bytes from ToBytes are read as UTF-8 hex text, each
        /// hex pair becomes one character, and RC4 recovers the plain "productCode;order" text.
        /// </summary>
        private string DecryptString(string input)
        {
            byte[] bytes = input.ToBytes();
            string hex = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            string result = EncryptDecryptRC4(HexStringToString(hex));
            return result;
        }

        /// <summary>
        /// Plain concatenation, e.g. "ProductB", "User 12345" and 2 give "ProductBUser 123452".
        /// </summary>
        private static string GetOldTarget(string productShortName, string userName, int majorVersion)
        {
            return string.Format("{0}{1}{2}", productShortName, userName, majorVersion);
        }

        /// <summary>
        /// For example, "ProductB-2" and "12345" give "ProductB-212345"; a null order number
        /// formats as empty.
        /// </summary>
        private static string GetNewTarget(string productCode, string orderNumber)
        {
            return string.Format("{0}{1}", productCode, orderNumber);
        }

        /// <summary>
        /// Expects a product code shaped "ShortName-Version" and a user name ending in an order
        /// number. The checks run in order: storage access, the trial path, an exact target match,
        /// then version and bundle rules.
        /// </summary>
        public bool CheckLicense(string productCode, string productFullName, string userName, string licenseKey)
        {
            // Without isolated storage no trial file can be kept, and the run is allowed with the
            // reason recorded.
            if (!CanWeGetToIsolatedStorage())
            {
                AdditionalInfo = "Program could not save to isolated storage.";
                return true;
            }

            string productShortName = GetProductShortName(productCode);
            int majorVersion = GetMajorVersion(productCode);

            // Only when both are empty does the trial path apply; a name without a key goes on to
            // the key checks.
            if (string.IsNullOrEmpty(userName) && string.IsNullOrEmpty(licenseKey))
            {
                // TrialExpired writes a 31-day file on first use, so the first call here never
                // reports expiry.
                if (TrialExpired(productShortName, majorVersion))
                {
                    AdditionalInfo = string.Format("Trial version of {0} has expired. {1}", productFullName, "Please purchase a license.");
                    return false;
                }

                AdditionalInfo = "Trial version. No license key";
                return true;
            }

            // Stays empty if decryption throws, which also skips the version and bundle check
            // further down.
            string decryptedKey = string.Empty;

            //if decryption throws, the key is treated as invalid
            try
            {
                if (IsNewLicense(licenseKey))
                {
                    // New keys look like "2;payload"; only the text between the first and second
                    // semicolons is decrypted.
                    decryptedKey = DecryptString(licenseKey.Split(';')[1]);
                }
                else
                {
                    // Keys without the "2;" prefix are AES-decrypted whole with a fixed password.
                    decryptedKey = DecryptString(licenseKey, "LICENSE_KEY_PASSWORD_PLACEHOLDER");
                }
            }
            catch
            {
            }

            // The last space-separated word of the user name, e.g. "User 12345" gives "12345".
            string orderNumber = GetOrderNumber(userName);
            string target;

            if (IsNewLicense(licenseKey))
            {
                target = GetNewTarget(productCode, orderNumber);
            }
            else
            {
                target = GetOldTarget(productShortName, userName, majorVersion);
            }

            // An exact match covers only this product and version.
            if (target == decryptedKey)
            {
                AdditionalInfo = "Program authorized with a perpetual license";
                return true;
            }

            // A new-format key that decrypts but does not match exactly may still cover this
            // product through a later version or a bundle.
            if (IsNewLicense(licenseKey) && !string.IsNullOrEmpty(decryptedKey))
            {
                // Must yield exactly two non-empty parts, e.g. "ProductBundle-5;12345"; anything
                // else ends in the failure message.
                string[] productSplit = decryptedKey.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                if (productSplit.Length == 2)
                {
                    string licenseProductShortName = GetProductShortName(productSplit[0]);
                    int licenseMajorVersion = GetMajorVersion(productSplit[0]);

                    string licensedUserOrOrderNumber = productSplit[1];

                    //Verify if individual, enterprise, trial, etc.
                    if (CheckLicense(productShortName, majorVersion, orderNumber, licenseProductShortName, licenseMajorVersion, licensedUserOrOrderNumber))
                    {
                        AdditionalInfo = "Program authorized";
                        return true;
                    }
                }
            }

            AdditionalInfo = string.Format("Invalid licensed product {0} for {1}.", productFullName, "userName");
            return false;
        }

        /// <summary>
        /// The order number must match. A license for the same product covers its own version and
        /// earlier ones; otherwise only a "ProductBundle" license helps, under per-product
        /// thresholds. Example: running ProductB 2 under bundle 5 passes the second ProductB rule,
        /// while bundle 4 fails because the first rule needs version 1.
        /// </summary>
        private bool CheckLicense(string productShortName, int majorVersion, string orderNumber, string licenseProductShortName, int licenseMajorVersion, string licenseOrderNumber)
        {

            // A key issued for another order is rejected before any product rule is tried.
            if (orderNumber != licenseOrderNumber)
            {
                return false;
            }

            // For example, license ProductA-3 covers running ProductA 1, 2 or 3 but not 4.
            if (productShortName == licenseProductShortName && licenseMajorVersion >= majorVersion)
            {
                return true;
            }

            if (licenseProductShortName != "ProductBundle")
            {
                return false;
            }

            // Products not listed here get no coverage from the bundle.
            switch (productShortName)
            {
                case "ProductA":
                    if (licenseMajorVersion >= 3 && majorVersion == 1)
                    {
                        return true;
                    }
                    break;
                case "ProductB":
                    if (licenseMajorVersion >= 3 && majorVersion == 1)
                    {
                        return true;
                    }
                    if (licenseMajorVersion >= 5 && majorVersion <= 2)
                    {
                        return true;
                    }
                    break;
                case "ProductC":
                    if (licenseMajorVersion >= 5 && majorVersion <= 2)
                    {
                        return true;
                    }
                    break;
                case "ProductD":
                    if (licenseMajorVersion >= 7 && majorVersion == 1)
                    {
                        return true;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// No matching file means a first run, so a 31-day file is written and the trial counts as
        /// live. Otherwise the stored deadline is compared with local time.
        /// </summary>
        private bool TrialExpired(string productShortName, int majorVersion)
        {
            string matchingFile = GetMatchingFile(productShortName, majorVersion);

            if (matchingFile == null)
            {
                GenerateTrialExpirationFile(productShortName, majorVersion, 31);
                return false;
            }

            // This call is outside CheckLicense's try, so a file that fails to decrypt or parse
            // leaves CheckLicense by exception.
            DateTime expirationDate = GetExpirationDate(matchingFile);

            return expirationDate < DateTime.Now;

        }

        /// <summary>
        /// Decrypts the whole file with the trial password and parses the UTF-8 text with the "s"
        /// pattern and invariant culture, the format GenerateTrialExpirationFile writes.
        /// </summary>
        private DateTime GetExpirationDate(string matchingFile)
        {
            byte[] expirationBytes;
            IsolatedStorageFile isoStore = GetIsolatedStorage();
            using (var fileStream = new IsolatedStorageFileStream(matchingFile, FileMode.Open, FileAccess.Read, FileShare.Read, isoStore))
            {
                byte[] encryptedExpirationBytes = ReadAllBytes(fileStream);
                expirationBytes = DecryptBytes(encryptedExpirationBytes, "TRIAL_FILE_PASSWORD_PLACEHOLDER");
            }

            DateTime expirationDate = DateTime.ParseExact(Encoding.UTF8.GetString(expirationBytes, 0, expirationBytes.Length), "s", CultureInfo.InvariantCulture);

            return expirationDate;
        }

        /// <summary>
        /// Copies in 4096-byte chunks until Read returns 0, so a file of any length is read whole.
        /// </summary>
        private byte[] ReadAllBytes(IsolatedStorageFileStream isoStream)
        {
            byte[] bytearr;
            using (MemoryStream memstm = new MemoryStream())
            {
                var count = 0;
                var buffer = new byte[4096];
                while ((count = isoStream.Read(buffer, 0, 4096)) > 0)
                {
                    memstm.Write(buffer, 0, count);
                }
                memstm.Seek(0, SeekOrigin.Begin);
                bytearr = memstm.ToArray();
            }

            return bytearr;
        }

        public string GetMatchingFile(string productShortName, int majorVersion)
        {
            IsolatedStorageFile isoStore = GetIsolatedStorage();
            string[] fileNames = isoStore.GetFileNames("*.");

            // The trailing underscore keeps "ProductB_1_" from matching a "ProductB_12_" file; the
            // first match wins.
            string target = string.Format("{0}_{1}_", productShortName, majorVersion);
            foreach (string file in fileNames)
            {
                string currFile = file;
                if (currFile.StartsWith(target))
                    return file;
            }

            return null;
        }

        /// <summary>
        /// The file name ends in a random digit 0 to 8, since Next excludes its upper bound. Its
        /// content is the encrypted deadline, now plus expirationDays, and FileMode.Create replaces
        /// any file of the same name.
        /// </summary>
        public void GenerateTrialExpirationFile(string productShortName, int majorVersion, int expirationDays)
        {
            // Requests above 62 days throw before anything is written.
            if (expirationDays > 62)
            {
                throw new Exception("One time trial exceeds 62 days!");
            }

            IsolatedStorageFile isoStore = GetIsolatedStorage();
            string fileName = string.Format("{0}_{1}_{2}", productShortName, majorVersion, new Random().Next(0, 9));

            // The "s" pattern gives a culture-independent timestamp that GetExpirationDate parses
            // back exactly.
            var expirationBytes = Encoding.UTF8.GetBytes(DateTime.Now.AddDays(expirationDays).ToString("s"));
            var encryptedExpirationBytes = EncryptBytes(expirationBytes, "TRIAL_FILE_PASSWORD_PLACEHOLDER");

            using (var fileStream = new IsolatedStorageFileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None, isoStore))
            {
                fileStream.Write(encryptedExpirationBytes, 0, encryptedExpirationBytes.Length);
            }
        }


        /// <summary>
        /// Any exception from opening the store counts as unavailable; the store that was opened is
        /// not used.
        /// </summary>
        private bool CanWeGetToIsolatedStorage()
        {
            try
            {
                IsolatedStorageFile file = GetIsolatedStorage();
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Each call opens the per-user store scoped to the hosting site, so trial files are shared
        /// by applications from that site.
        /// </summary>
        public IsolatedStorageFile GetIsolatedStorage()
        {
            return IsolatedStorageFile.GetUserStoreForSite();
        }



        /// <summary>
        /// Old-format counterpart of the one-argument DecryptString: the bytes from ToBytes are
        /// AES-decrypted and read as UTF-8.
        /// </summary>
        public string DecryptString(string encryptedString, string password)
        {
            var inputBytes = encryptedString.ToBytes();
            var resultBytes = DecryptBytes(inputBytes, password);
            return Encoding.UTF8.GetString(resultBytes, 0, resultBytes.Length);
        }

        /// <summary>
        /// Mirrors EncryptBytes with a decryptor; FlushFinalBlock removes the padding and throws
        /// when the key or data is wrong.
        /// </summary>
        public byte[] DecryptBytes(byte[] inputBytes, string password)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            using (AesManaged aes = new AesManaged())
            {
                aes.KeySize = 128;

                DerrivePasswordAndIv(aes, password);

                using (var cryptoStream = new CryptoStream(memoryStream, aes.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    cryptoStream.Write(inputBytes, 0, inputBytes.Length);
                    cryptoStream.FlushFinalBlock();
                    var result = memoryStream.ToArray().ToArray();
                    return result;

                }
            }
        }

        /// <summary>
        /// Both AES directions call this, so one password always yields the same key and IV. The
        /// key is the first 16 bytes of PBKDF2 output over the password and a fixed salt. The IV
        /// comes from initializationVector and is the same for every password.
        /// </summary>
        private void DerrivePasswordAndIv(AesManaged aes, string password)
        {
            var deriveBytes = new Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes("SALT_PLACEHOLDER"));
            aes.Key = deriveBytes.GetBytes(aes.BlockSize / 8);
            aes.IV = Encoding.UTF8.GetBytes(initializationVector, 0, aes.BlockSize / 8);
        }

        /// <summary>
        /// Initializes the keystream array with the key.
        /// </summary>
        private void InitializeRC4()
        {
            // Key scheduling: S starts as the identity, T repeats the key characters to 256
            // entries, and each step swaps S[i] with S[j], where j accumulates S[i] + T[i] mod
            // 256.
            this.S = new int[256];
            int[] T = new int[256];

            // Key length, used to wrap the key through i % padding.
            var padding = "RC4_KEY_PLACEHOLDER".Length;

            for (int i = 0; i < 256; i++)
            {
                T[i] = "RC4_KEY_PLACEHOLDER"[i % padding];
                this.S[i] = i;
            }

            int j = 0;
            for (int i = 0; i < 256; i++)
            {
                j = (j + this.S[i] + T[i]) % 256;
                int temp = this.S[i];
                this.S[i] = this.S[j];
                this.S[j] = temp;
            }
        }

        // Encrypts or Decrypts with given Data String and Key
        private string EncryptDecryptRC4(string input)
        {
            // Reinitialising restarts the keystream, so one call both encrypts and decrypts,
            // because XOR with the same stream undoes itself.
            InitializeRC4();

            int i = 0, j = 0, index = 0;

            StringBuilder result = new StringBuilder();
            for (int x = 0; x < input.Length; x++)
            {
                i = (i + 1) % 256;
                j = (j + this.S[i]) % 256;
                int temp = this.S[i];
                this.S[i] = this.S[j];
                this.S[j] = temp;
                // The keystream value is below 256, so the XOR changes only the low 8 bits of each
                // char.
                index = this.S[(this.S[i] + this.S[j]) % 256];
                result.Append((char)(input[x] ^ index));
            }

            return result.ToString();
        }

        /// <summary>
        /// Returns null for a null user name or when the last word is not numeric, e.g. "User"
        /// alone.
        /// </summary>
        private string GetOrderNumber(string userName)
        {
            if (userName == null)
            {
                return null;
            }

            string[] split = userName.Split(' ');

            if (split.Length <= 0)
            {
                return null;
            }

            if (!IsNumeric(split.Last()))
            {
                return null;
            }

            return split.Last();

        }

        /// <summary>
        /// Hex the string to string.
        /// </summary>
        /// <returns>The string to string.</returns>
        /// <param name="input">Input.</param>
        private static string HexStringToString(string input)
        {
            
            // Each pair of hex digits becomes one char, e.g. "4142" gives "AB"; an odd length
            // makes the last Substring throw, which CheckLicense catches.
            StringBuilder data = new StringBuilder();
            for (int i = 0; i < input.Length; i += 2)
            {
                int t = Convert.ToInt32(input.Substring(i, 2), 16);
                data.Append((char)t);
            }

            return data.ToString();
        }

        /// <summary>
        /// Null or empty is not numeric; char.IsNumber accepts any Unicode numeric character, not
        /// only 0-9.
        /// </summary>
        private static bool IsNumeric(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return false;
            }

            for (int i = 0; i < input.Length; i++)
            {
                if (!char.IsNumber(input, i))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool IsNewLicense(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }

            // The "2;" prefix marks new-format keys.
            int version = 2;
            return key.StartsWith(version.ToString() + ";");
        }

        /// <summary>
        /// Returns the text before the first '-', e.g. "ProductB-2" gives "ProductB"; a code with
        /// no '-' comes back whole.
        /// </summary>
        private static string GetProductShortName(string productCode)
        {
            string[] split = productCode.Split('-');

            if (split.Length > 0)
            {
                return split[0];
            }

            return null;
        }

        /// <summary>
        /// For example, "ProductB-v12beta" yields 12; a code with no '-' yields 0, as does a
        /// version part without digits, because Convert.ToInt32 turns null into 0.
        /// </summary>
        private static int GetMajorVersion(string productCode)
        {
            string[] split = productCode.Split('-');

            if (split.Length > 1)
            {
                return Convert.ToInt32(GetNumber(split[1]));
            }

            return 0;
        }

        /// <summary>
        /// Returns the first run of digits, e.g. "v12beta" gives "12"; the loop stops at the first
        /// non-digit after the run or at the end.
        /// </summary>
        private static string GetNumber(string input)
        {
            int start = -1;
            int i;

            for (i = 0; i < input.Length; i++)
            {
                if (char.IsDigit(input, i))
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

        /// <summary>
        /// Sets the IV characters that DerrivePasswordAndIv needs for every AES call.
        /// </summary>
        public SilverlightLicensing()
        {
            initializationVector = new char[] { '~', '#', '!', '?', '@', '%', '.', '^', 'f', 'A', '7', '9', '&', '|', ';', 'Z' };
            AdditionalInfo = string.Empty;
        }
    }
}
