/*
 * Decides whether a product may run, either under a trial tracked by an encrypted expiry file in
 * isolated storage or under a license key matched against a target string built from the product
 * code and user name. The public CheckLicense is the entry point. It splits the product code into
 * a short name and a major version, and takes the trial path when both user name and key are
 * empty. Otherwise it decrypts the key, using AES for keys with the new prefix and a hex-wrapped
 * RC4 scheme for older keys. Every outcome also sets AdditionalInfo, and the AES key and IV always
 * come from DerrivePasswordAndIv.
 */
#pragma warning disable 618
using System;
using System.Linq;
using System.Text;
using System.IO.IsolatedStorage;
using System.IO;
using System.Security.Cryptography;
using System.Globalization;

namespace TortaliaSoftware.Licensing
{
    internal sealed partial class SilverlightLicensing
    {
        /// <summary>
        /// Source of the AES IV. Only the first BlockSize/8 characters are used, which is all 16,
        /// and each encodes to one UTF-8 byte. Encryption and decryption both read this array, so
        /// changing it makes existing trial files and new-style keys undecryptable.
        /// </summary>
        private readonly char[] _ivChars = new char[] { '~', '#', '!', '?', '@', '%', '.', '^', 'f', 'A', '7', '9', '&', '|', ';', 'Z' };
        /// <summary>
        /// RC4 permutation state, rebuilt by InitializeRC4 at the start of every EncryptDecryptRC4
        /// call; concurrent calls on one instance would share it.
        /// </summary>
        private int[] _sbox;
        /// <summary>
        /// Holds the message for the most recent CheckLicense outcome, so callers read it after the
        /// call returns.
        /// </summary>
        public string AdditionalInfo = string.Empty;

        /// <summary>
        /// RijndaelManaged defaults to CBC with PKCS7 padding, so the output is the input rounded
        /// up to the next multiple of 16 bytes: 10 bytes give 16, and 16 bytes give 32.
        /// </summary>
        public byte[] EncryptBytes(byte[] inputBytes, string password)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (RijndaelManaged aes = new RijndaelManaged())
                {
                    aes.BlockSize = 128;

                    DerrivePasswordAndIv(aes, password);

                    using (CryptoStream cs = new CryptoStream(memoryStream, aes.CreateEncryptor(),
                        CryptoStreamMode.Write))
                    {
                        cs.Write(inputBytes, 0, inputBytes.Length);
                        // Writes the padded final block; without it the last block would be
                        // missing when the buffer is read on the next line.
                        cs.FlushFinalBlock();

                        return memoryStream.ToArray();
                    }

                }
            }
        }

        /// <summary>
        /// Decodes an old-style key segment, which is hex twice over. The first hex decode yields
        /// ASCII text that is itself hex, HexStringToString turns that into characters, and RC4
        /// then XORs them. For example, "3431" becomes the bytes 0x34 0x31, that is "41", which
        /// becomes the character 0x41.
        /// </summary>
        private string DecryptString(string input)
        {
            byte[] inputBytes = HexStringToBytes(input);
            Encoding enc = Encoding.ASCII;
            return EncryptDecryptRC4(HexStringToString(enc.GetString(inputBytes, 0, inputBytes.Length)));
        }

        private static string GetOldTarget(string productShortName, string userName, int majorVersion)
        {
            var securityCode = string.Format(LicensingStrings.OldTargetFormat, productShortName, userName, majorVersion);
            return securityCode;
        }

        private static string GetNewTarget(string productCode, string orderNumber)
        {
            var securityCode = string.Format(LicensingStrings.NewTargetFormat, productCode, orderNumber);
            return securityCode;
        }

        public bool CheckLicense
            (string productCode, string productFullName,
            string userName, string licenseKey)
        {

            // When the store cannot be opened, the method returns true without looking at the user
            // name or key.
            if (!CanWeGetToIsolatedStorage())
            {
                AdditionalInfo = LicensingStrings.StorageUnavailableMessage;
                return true;
            }


            string productShortName = GetProductShortName(productCode);
            int majorVersion = GetMajorVersion(productCode);

            // The trial applies only when both values are empty; if just one is empty, the key
            // path below runs.
            if (string.IsNullOrEmpty(userName) && string.IsNullOrEmpty(licenseKey))
            {
                if (TrialExpired(productShortName, majorVersion))
                {
                    AdditionalInfo = string.Format
                        (LicensingStrings.TrialExpiredFormat,
                        productFullName, LicensingStrings.TrialExpiredContact);
                    return false;
                }

                AdditionalInfo = LicensingStrings.TrialActiveMessage;
                return true;
            }

            string decryptUserName = string.Empty;
            try
            {
                // Any decryption failure is swallowed and leaves decryptUserName empty, so the
                // comparison below fails and the method ends with the invalid-license message. The
                // old path uses the second ';'-separated segment, so a key without ';' also lands
                // here.
                decryptUserName = IsNewLicense(licenseKey)
                                      ? DecryptString(licenseKey, LicensingStrings.LicenseKeyPassword)
                                      : DecryptString(licenseKey.Split(new[] { ';' })[1]);
            }
            catch { }

            // userName must be non-null here; the order number is its last space-separated token
            // when that token is all digits, otherwise null.
            var orderNumber = GetOrderNumber(userName);

            var securityCode =
                (IsNewLicense(licenseKey)) ? GetNewTarget(productCode, orderNumber)
                : GetOldTarget(productShortName, userName, majorVersion);

            if (string.Compare(securityCode, decryptUserName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                AdditionalInfo = LicensingStrings.LicenseMatchedMessage;
                return true;
            }

            // Fallback for new keys that decrypt to "productCode;orderNumber": a license for
            // another product or version can still cover this one through the private overload.
            if (IsNewLicense(licenseKey) && !string.IsNullOrEmpty(decryptUserName))
            {
                var licenseInformationArray =
                    decryptUserName.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                if (licenseInformationArray.Length == 2)
                {
                    var licenseProductShortName = GetProductShortName(licenseInformationArray[0]);
                    var licenseMajorVersion = GetMajorVersion(licenseInformationArray[0]);
                    var licenseOrderNumber = licenseInformationArray[1];

                    if (CheckLicense
                        (productShortName, majorVersion,
                         orderNumber, licenseProductShortName,
                         licenseMajorVersion, licenseOrderNumber))
                    {
                        AdditionalInfo = LicensingStrings.LicenseCoveredMessage;
                        return true;

                    }
                }
            }

            AdditionalInfo = string.Format(LicensingStrings.InvalidLicenseFormat, productFullName, LicensingStrings.InvalidLicenseContact);
            return false;
        }

        /// <summary>
        /// Grants access only when the order numbers match. It then accepts either the same product
        /// with an equal or higher licensed major version, or a suite license that meets a
        /// per-component version threshold. For example, a suite license at version 5 covers
        /// ComponentShortName2 at major 2 and ComponentShortName3 at major 1 or 2, but not
        /// ComponentShortName4 at any version.
        /// </summary>
        private bool CheckLicense
            (string productShortName, int majorVersion,
            string orderNumber, string licenseProductShortName,
            int licenseMajorVersion, string licenseOrderNumber)
        {

            if (string.Compare(orderNumber, licenseOrderNumber, StringComparison.OrdinalIgnoreCase) != 0)
                return false;

            if (string.Compare(productShortName, licenseProductShortName, StringComparison.OrdinalIgnoreCase) == 0
                && licenseMajorVersion >= majorVersion)
                return true;

            if (string.Compare(licenseProductShortName, LicensingStrings.SuiteShortName, StringComparison.OrdinalIgnoreCase) != 0)
                return false;

            if (string.Compare(productShortName, LicensingStrings.ComponentShortName1, StringComparison.OrdinalIgnoreCase) == 0)
            {
                if (licenseMajorVersion >= 3 && majorVersion == 1)
                    return true;

                return false;
            }

            if (string.Compare(productShortName, LicensingStrings.ComponentShortName2, StringComparison.OrdinalIgnoreCase) == 0)
            {
                if (licenseMajorVersion >= 3 && majorVersion == 1)
                    return true;

                if (licenseMajorVersion >= 5 && majorVersion <= 2)
                    return true;

                return false;
            }

            if (string.Compare(productShortName, LicensingStrings.ComponentShortName3, StringComparison.OrdinalIgnoreCase) == 0)
            {
                if (licenseMajorVersion >= 5 && majorVersion <= 2)
                    return true;

                return false;
            }

            if (string.Compare(productShortName, LicensingStrings.ComponentShortName4, StringComparison.OrdinalIgnoreCase) == 0)
            {
                if (licenseMajorVersion >= 7 && majorVersion == 1)
                    return true;

                return false;
            }

            return false;
        }


        /// <summary>
        /// On first use no file matches, so a 31-day trial file is created and the trial counts as
        /// active.
        /// </summary>
        private bool TrialExpired(string productShortName, int majorVersion)
        {
            string matchingFile = GetMatchingFile(productShortName, majorVersion);

            if (matchingFile == null)
            {
                GenerateTrialExpirationFile(productShortName, majorVersion, 31);
                return false;
            }

            DateTime expirationDate = GetExpirationDate(matchingFile);

            DateTime now = DateTime.Now;
            // Both writing and reading use local time, so the comparison is in local time.
            return now > expirationDate;
        }

        /// <summary>
        /// Reads the whole trial file, decrypts it with the trial password and parses the text with
        /// the exact read format under the invariant culture. A damaged file throws from decryption
        /// or from ParseExact, and nothing in this class catches that.
        /// </summary>
        private DateTime GetExpirationDate(string matchingFile)
        {

            byte[] buffer;

            IsolatedStorageFile iso = GetIsolatedStorage();
            using (IsolatedStorageFileStream isoStream = new IsolatedStorageFileStream(matchingFile, FileMode.Open,
                                                                                       FileAccess.Read, FileShare.Read, iso))
            {
                buffer = ReadAllBytes(isoStream);
            }

            byte[] decryptedBytes = DecryptBytes(buffer, LicensingStrings.TrialFilePassword);

            var expirationStatement = Encoding.ASCII.GetString(decryptedBytes, 0, decryptedBytes.Length);
            var expirationDate =
                DateTime.ParseExact(expirationStatement, LicensingStrings.ExpirationDateReadFormat, CultureInfo.InvariantCulture);
            return expirationDate;
        }

        /// <summary>
        /// Copies the stream in 4096-byte chunks until Read returns zero, so files of any length
        /// are read completely.
        /// </summary>
        private byte[] ReadAllBytes(IsolatedStorageFileStream isoStream)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                byte[] bytes;
                int count;

                bytes = new byte[4096];

                while (true)
                {
                    count = isoStream.Read(bytes, 0, 4096);

                    if (count <= 0)
                    {
                        break;
                    }

                    memoryStream.Write(bytes, 0, count);
                }

                memoryStream.Seek(0L, SeekOrigin.Begin);

                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Matches by prefix, ignoring case, so the random digit that GenerateTrialExpirationFile
        /// appends still matches. When several files match, the first name returned by GetFileNames
        /// wins, and null means no trial has started.
        /// </summary>
        public string GetMatchingFile(string productShortName, int majorVersion)
        {
            IsolatedStorageFile isoStore = GetIsolatedStorage();

            string[] fileNames = isoStore.GetFileNames(LicensingStrings.TrialFileSearchPattern);
            string expectedFileName = string.Format(LicensingStrings.TrialFileMatchFormat, productShortName, majorVersion);

            foreach (string fileName in fileNames)
            {
                if (fileName.StartsWith(expectedFileName, StringComparison.OrdinalIgnoreCase))
                    return fileName;
            }

            return null;
        }

        public void GenerateTrialExpirationFile(string productShortName, int majorVersion, int expirationDays)
        {
            // Limits a trial to at most 62 days.
            if (expirationDays > 62)
                throw new Exception(LicensingStrings.TrialExpirationTooLong);

            IsolatedStorageFile isoStore = GetIsolatedStorage();

            // Random.Next(0, 9) excludes its upper bound, so the suffix digit is between 0 and 8.
            // FileMode.Create overwrites a file that already has the same name.
            string fileName = string.Format(LicensingStrings.TrialFileNameFormat, productShortName, majorVersion,
                                            new Random().Next(0, 9));
            byte[] buffer = Encoding.ASCII.GetBytes(DateTime.Now.AddDays(expirationDays).ToString(LicensingStrings.ExpirationDateWriteFormat));
            byte[] encryptedBytes = EncryptBytes(buffer, LicensingStrings.TrialFilePassword);

            using (IsolatedStorageFileStream isoStream = new IsolatedStorageFileStream(fileName, FileMode.Create,
                                                                                       FileAccess.Write, FileShare.None, isoStore))
            {
                isoStream.Write(encryptedBytes, 0, encryptedBytes.Length);
            }
        }

        /// <summary>
        /// Probes the store by opening it; any exception counts as unavailable.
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
            // The store is scoped to the user and the assembly, so each assembly keeps separate
            // trial files.
            return IsolatedStorageFile.GetUserStoreForAssembly();
        }

        /// <summary>
        /// New-key path: hex to bytes, AES decryption with the given password, then ASCII text.
        /// </summary>
        public string DecryptString(string encryptedString, string password)
        {
            byte[] inputBytes = HexStringToBytes(encryptedString);
            byte[] resultBytes = DecryptBytes(inputBytes, password);
            return Encoding.ASCII.GetString(resultBytes, 0, resultBytes.Length);
        }

        public byte[] DecryptBytes(byte[] inputBytes, string password)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (RijndaelManaged aes = new RijndaelManaged())
                {
                    aes.BlockSize = 128;

                    DerrivePasswordAndIv(aes, password);

                    using (CryptoStream cs = new CryptoStream(memoryStream, aes.CreateDecryptor(),
                      CryptoStreamMode.Write))
                    {
                        cs.Write(inputBytes, 0, inputBytes.Length);
                        cs.FlushFinalBlock();
                        return memoryStream.ToArray();
                    }

                }
            }
        }

        /// <summary>
        /// Rfc2898DeriveBytes (PBKDF2, 1000 iterations by default) turns the password and fixed
        /// salt into KeySize/8 bytes, which is 32 at the default 256-bit size. The IV never varies,
        /// so the same password always gives the same key and IV, and that is what lets
        /// DecryptBytes reverse EncryptBytes.
        /// </summary>
        private void DerrivePasswordAndIv(RijndaelManaged aes, string password)
        {
            var rfc =
                new Rfc2898DeriveBytes(password, Encoding.ASCII.GetBytes(LicensingStrings.KeyDerivationSalt));

            aes.Key = rfc.GetBytes(aes.KeySize / 8);
            aes.IV = Encoding.UTF8.GetBytes(_ivChars, 0, aes.BlockSize / 8);
        }

        /// <summary>
        /// RC4 key schedule. The permutation starts as the identity, then each position is swapped
        /// with one chosen from a running sum of the permutation value and the key byte; the key
        /// repeats cyclically across the 256 positions.
        /// </summary>
        private void InitializeRC4()
        {
            _sbox = new int[256];
            int length = LicensingStrings.CipherSeed.Length;
            int[] key = new int[256];

            for (int i = 0; i < 256; i++)
            {
                _sbox[i] = i;
                key[i] = LicensingStrings.CipherKey[i % length];
            }
            int index = 0;
            for (int j = 0; j < 256; j++)
            {
                // The modulo keeps the swap index between 0 and 255.
                index = (index + _sbox[j] + key[j]) % 0x100;
                int num4 = _sbox[j];
                _sbox[j] = _sbox[index];
                _sbox[index] = num4;
            }
        }

        /// <summary>
        /// RC4 keystream generation XORs each character with one keystream byte. Because XOR is its
        /// own inverse, the same call both encrypts and decrypts. The keystream byte is below 256,
        /// so a character above 255 keeps its high bits.
        /// </summary>
        private string EncryptDecryptRC4(string input)
        {
            InitializeRC4();
            int offset = 0;
            int a = 0;
            int n;
            int k;
            StringBuilder sb = new StringBuilder();
            for (k = 0; k < input.Length; k++)
            {
                a = (a + 1) % 256;
                offset = (offset + _sbox[a]) % 256;
                n = _sbox[a];
                _sbox[a] = _sbox[offset];
                _sbox[offset] = n;
                int rand = _sbox[(_sbox[a] + _sbox[offset]) % 256];
                int result = input[k] ^ rand;
                sb.Append((char)result);
            }
            return sb.ToString();
        }

        private string GetOrderNumber(string userName)
        {
            var userTokens = userName.Split(new[] { ' ' });
            if (userTokens.Length > 0)
            {
                var last = userTokens[userTokens.Length - 1];
                if (IsNumeric(last))
                {
                    return userTokens[userTokens.Length - 1];
                }
            }

            return null;
        }

        /// <summary>
        /// Turns each pair of hex digits into one character, so "4142" gives "AB"; an odd-length
        /// input makes Substring throw on its last pair.
        /// </summary>
        private static string HexStringToString(string input)
        {
            StringBuilder sb = new StringBuilder();
            for (int n = 0; n < input.Length; n += 2)
            {
                int byteValue = Convert.ToInt32(input.Substring(n, 2), 16);
                sb.Append((char)(byteValue));
            }
            return sb.ToString();
        }

        /// <summary>
        /// char.IsDigit accepts any Unicode decimal digit, not only ASCII 0 to 9. Empty or null
        /// input counts as non-numeric.
        /// </summary>
        private static bool IsNumeric(string input)
        {
            if (string.IsNullOrEmpty(input))
                return false;

            int n = 0;
            while (n < input.Length)
            {
                if (!char.IsDigit(input, n))
                    return false;

                n++;
            }
            return true;
        }

        private static bool IsNewLicense(string key)
        {
            if (string.IsNullOrEmpty(key))
                return false;

            // A new-style key begins with the digit 2 followed by NewLicensePrefix.
            return key.StartsWith(2.ToString() + LicensingStrings.NewLicensePrefix);
        }

        /// <summary>
        /// Split always returns at least one element, so this returns the text before the first
        /// '-': "ABC-V3" gives "ABC".
        /// </summary>
        private static string GetProductShortName(string productCode)
        {
            var productTokens = productCode.Split(new[] { '-' });
            if (productTokens.Length > 0)
                return productTokens[0];

            return null;
        }

        /// <summary>
        /// Takes the first run of digits in the second '-' segment: "ABC-V3.1" gives
        /// GetNumber("V3.1") = "3", so the result is 3. If that segment has no digits, GetNumber
        /// returns null and Convert.ToInt32 turns null into 0; a code without '-' also yields 0.
        /// </summary>
        private static int GetMajorVersion(string productCode)
        {
            var productTokens = productCode.Split(new[] { '-' });
            if (productTokens.Length > 1)
                return Convert.ToInt32(GetNumber(productTokens[1]));

            return 0;
        }

        /// <summary>
        /// Finds the first digit, then extends to the end of that consecutive run, so "x12y3" gives
        /// "12". It returns null when the input has no digit.
        /// </summary>
        private static string GetNumber(string input)
        {
            int numStart = -1;
            int n = 0;

            while (n < input.Length)
            {
                if (char.IsDigit(input, n))
                {
                    numStart = n;
                    break;
                }
                n++;
            }

            if (numStart != -1)
            {
                n = numStart;
                while (n < input.Length)
                {
                    if (!char.IsDigit(input, n))
                        break;

                    n++;
                }

                return input.Substring(numStart, n - numStart);
            }

            return null;
        }

    }
}
