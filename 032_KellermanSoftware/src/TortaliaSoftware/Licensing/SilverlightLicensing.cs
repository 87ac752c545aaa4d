/*
 * Validates a product license key or runs a time-limited trial, storing the trial's expiry date
 * encrypted in the machine-level isolated storage store. CheckLicense is the entry point. It
 * splits the product code into a short name and a major version. When both user name and key are
 * empty it starts or checks a trial; otherwise it decrypts the key and compares the result with an
 * expected target string. Keys starting with "2-" are decoded through Base64, hex and an RC4
 * keystream, while other keys and the trial file use Rijndael with a password-derived key and a
 * fixed IV. The outcome message is left in AdditionalInfo.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.IO.IsolatedStorage;
using System.Security;
using System.Runtime.CompilerServices;
using System.Globalization;
using TortaliaSoftware.Serialization;
using TortaliaSoftware.Caching.CacheProviders;
using Oracle.DataAccess.Client;


namespace TortaliaSoftware.Licensing
{
    internal sealed partial class SilverlightLicensing
    {                
        /// <summary>
        /// Encrypts with a 128-bit block, and DerrivePasswordAndIv sizes both key and IV from that
        /// block size, so the key is 16 bytes too. The output is only the padded ciphertext, with
        /// no salt or IV prepended, so DecryptBytes needs the same password to reverse it.
        /// </summary>
        public byte[] EncryptBytes(byte[] inputBytes, string password)
        {
            using (Stream output = new MemoryStream())
            {                
                using (Rijndael alg = new RijndaelManaged())
                {
                    
                    SetBlockSize(alg, 128);                    
                    DerrivePasswordAndIv(alg, password);

                    // FlushFinalBlock must run before ToArray; without it the last padded block
                    // would not yet be written to the memory stream.
                    using (var crypt = new CryptoStream(output, alg.CreateEncryptor(), CryptoStreamMode.Write))
                    {                                                                        
                        crypt.Write(inputBytes, 0, inputBytes.Length);                                                
                        crypt.FlushFinalBlock();

                        return ((MemoryStream)output).ToArray();                        
                    }
                }
            }
        }


        

        /// <summary>
        /// Reverses the new-format key encoding: Base64 gives ASCII hex text, each hex pair becomes
        /// one char, and the RC4 keystream XOR restores the plain text. Malformed Base64 or an
        /// odd-length hex string throws, and CheckLicense swallows that.
        /// </summary>
        private string DecryptString(string input)
        {               
            var bInput = Convert.FromBase64String(input);
            return EncryptDecryptRC4(HexStringToString(Encoding.ASCII.GetString(bInput, 0, bInput.Length)));
        }
        

               

        
        /// <summary>
        /// Builds the expected text for old-format keys; for short name "ABC", user "Jo 123" and
        /// version 4 it gives "%ABC%%Jo 123%%4%", since % has no meaning to string.Format.
        /// </summary>
        private static string GetOldTarget(string productShortName, string userName, int majorVersion)
        {
            return string.Format("%{0}%%{1}%%{2}%", productShortName, userName, majorVersion);
        }

        /// <summary>
        /// Expected text for new-format keys; product code "ABC-4" with order number "123" gives
        /// "%ABC-4%|%123%". A null order number becomes an empty field.
        /// </summary>
        private static string GetNewTarget(string productCode, string orderNumber)
        {
            return string.Format("%{0}%|%{1}%", productCode, orderNumber);
        }

        /// <summary>
        /// Supplies the IV. Only the first BlockSize/8 chars are used, which is all 16 at a 128-bit
        /// block, and each encodes to one UTF-8 byte.
        /// </summary>
        private readonly char[] _ivChars = new[] { '~', '#', '!', '?', '@', '%', '.', '^', 'f', 'A', '7', '9', '&', '|', ';', 'Z' };
        public string AdditionalInfo = string.Empty;        

        public bool CheckLicense(string productCode, string productFullName, string userName, string licenseKey)
        {
            // If the machine store cannot be opened, the method returns true with the
            // SilverlightLicense message and performs no key or trial check.
            if (CanWeGetToIsolatedStorage() == false)
            {
                AdditionalInfo = Localization.SilverlightLicense;
                return true;
            }

            var productShortName = GetProductShortName(productCode);
            var majorVersion = GetMajorVersion(productCode);

            // Both values empty means trial mode; on the first call TrialExpired creates a 31-day
            // expiry file.
            if (string.IsNullOrEmpty(userName) && string.IsNullOrEmpty(licenseKey))
            {
                if (TrialExpired(productShortName, majorVersion))
                {
                    AdditionalInfo = Concat(Localization.TrialExpired, productFullName, "info@vendor.example");
                    return false;
                }

                AdditionalInfo = Localization.TrialLicense;
                return true;
            }

            var userDate = string.Empty;
            try
            {
                // New keys have the form "2-...;payload", and only the part after the first ';' is
                // decrypted. A key without ';' or one that fails to decrypt leaves userDate empty.
                var temp = IsNewLicense(licenseKey) ? DecryptString(licenseKey.Split(';')[1]) : DecryptString(licenseKey, "LICENSE_KEY_PASSWORD");
                userDate = temp;
            }
            catch { }


            var orderNumber = GetOrderNumber(userName);
            var target = IsNewLicense(licenseKey) ? GetNewTarget(productCode, orderNumber) : GetOldTarget(productShortName, userName, majorVersion);
            

            //first party license - it is locked to a name and version number
            if (userDate.Equals(target))
            {
                AdditionalInfo = Localization.LicenseKeyValid;
                return true;
            }
            // Old-format keys that did not decrypt fail here. New-format ones fall through, but an
            // empty userDate splits into no entries and also ends in failure.
            if (IsNewLicense(licenseKey) == false && string.IsNullOrEmpty(userDate))
            {
                AdditionalInfo = string.Format(Localization.NotAllowedToCallCheckLicense, productFullName, "info@vendor.example");
                return false;
            }

            // Second-party keys decrypt to "PRODUCTCODE;key". Exactly two non-empty parts are
            // required, and the embedded product code is parsed the same way as the caller's
            // before the six-argument overload checks it.
            var licenses = userDate.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            //second party license - it is locked to the name and version ---------------------
            if (licenses.Length == 2)
            {
                var my2 = GetProductShortName(licenses[0]);
                var major = GetMajorVersion(licenses[0]);
                var key2 = licenses[1];

                if (CheckLicense(productShortName, majorVersion, orderNumber, my2, major, key2))
                {
                    AdditionalInfo =  Localization.LicenseKeyValid;
                    return true;
                }
            }
            
            AdditionalInfo = string.Format(Localization.NotAllowedToCallCheckLicense, productFullName, "info@vendor.example");
            
            return false;
        }


        /// <summary>
        /// Returns true if the date has expired
        /// </summary>        
        private bool TrialExpired(string productShortName, int majorVersion)
        {
            // On first use no file matches, so a 31-day trial file is written and the trial counts
            // as not expired.
            var matchingFile = GetMatchingFile(productShortName, majorVersion);

            if (matchingFile == null)
            {
                GenerateTrialExpirationFile(productShortName, majorVersion, 31);
                return false;
            }

            DateTime fileDate = GetExpirationDate(matchingFile);
            // The stored date has no time part, so the trial ends at local midnight at the start
            // of that day.
            return DateTime.Now > fileDate;
        }

        /// <summary>
        /// Get the expiration date stored in the file
        /// </summary>
        
        private DateTime GetExpirationDate(string matchingFile)
        {
            object bytes = null;

            using (Stream fs = new IsolatedStorageFileStream(matchingFile, FileMode.Open, FileAccess.Read, FileShare.Read, GetIsolatedStorage()))
            {
                bytes = ReadAllBytes(fs as IsolatedStorageFileStream);
            }

            var decryptedBytes = DecryptBytes(bytes as byte[], "TRIAL_FILE_PASSWORD");                       
            // The decrypted text must be exactly "yyyy-MM-dd", or ParseExact throws.
            return DateTime.ParseExact(Encoding.ASCII.GetString(decryptedBytes as byte[], 0, (decryptedBytes as byte[]).Length), "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        private byte[] ReadAllBytes(IsolatedStorageFileStream isoStream)
        {                      
            // Copies the stream in 4096-byte chunks until Read returns 0.
            const int size = 4096;
            var  bytes = new byte[size];
            int numBytes;

            using (Stream mem = new MemoryStream())
            {
                while ((numBytes = isoStream.Read(bytes, 0, size)) > 0)
                {
                    mem.Write(bytes, 0, numBytes);
                }
                mem.Seek(0, SeekOrigin.Begin);                                                
                return ((MemoryStream)mem).ToArray();                
            }            
        }


        /// <summary>
        /// Gets a matching file from Isolated Storage
        /// </summary>
        
        public string GetMatchingFile(string productShortName, int majorVersion)
        {
            var store = GetIsolatedStorage();
            var files = store.GetFileNames("*");
            // The prefix matches names written by GenerateTrialExpirationFile; for "ABC" and
            // version 4 it is "%ABC%_%4%_". The first match in store order is returned, whatever
            // its digit suffix.
            var prefix = string.Format("%{0}%_%{1}%_", productShortName, majorVersion);

            foreach (var file in files)
            {
                if (file.StartsWith(prefix))
                    return file;
            }
            return null;
        }

        /// <summary>
        /// Generate the file in Isolated Storage that tracks the expiration date for the trial
        /// </summary>
        
        public void GenerateTrialExpirationFile(string productShortName, int majorVersion, int expirationDays)
        {
            // Trials longer than 62 days are refused with an exception.
            if (expirationDays > 62)
                throw new Exception(Localization.MaxExpirationDays);                   

            var store = GetIsolatedStorage();

            // Random.Next(0, 9) yields 0 to 8, giving names such as "%ABC%_%4%_%7%.db".
            // FileMode.Create overwrites a file that has the same name.
            var fileName = string.Format("%{0}%_%{1}%_%{2}%.db", productShortName, majorVersion, new Random().Next(0, 9));
         

            // The expiry is taken from the local clock plus the given days, stored as ASCII
            // "yyyy-MM-dd" and then encrypted.
            var data = Encoding.ASCII.GetBytes(DateTime.Now.AddDays(expirationDays).ToString("yyyy-MM-dd"));
            var bytes = EncryptBytes(data, "TRIAL_FILE_PASSWORD");

            using (Stream fs = new IsolatedStorageFileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None, store))
            {
                fs.Write(bytes as byte[], 0, (bytes as byte[]).Length);
            }
        }
        
        /// <summary>
        /// Only checks that the store can be obtained; no file is read or written.
        /// </summary>
        private bool CanWeGetToIsolatedStorage()
        {

            try
            {
                IsolatedStorageFile store = GetIsolatedStorage();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Get the isolated storage used for storage
        /// </summary>
        
        public IsolatedStorageFile GetIsolatedStorage()
        {
            // The store is scoped to the machine and the application domain, so the trial file is
            // shared by every user of that machine.
            return IsolatedStorageFile.GetMachineStoreForDomain();
        }

        /// <summary>
        /// Decrypt the given encrypted string
        /// </summary>
        
        public string DecryptString(string encryptedString, string password)
        {
            // Inverse of Base64-encoding EncryptBytes output; the plain bytes are read back as
            // ASCII.
            var data = this.DecryptBytes(Convert.FromBase64String(encryptedString), password);
            return Encoding.ASCII.GetString(data, 0, data.Length);
        }

        /// <summary>
        /// Decrypt the given encrypted bytes
        /// </summary>
        
        public byte[] DecryptBytes(byte[] inputBytes, string password)
        {
            using (Stream output = new MemoryStream())
            {
                using (Rijndael alg = new RijndaelManaged())
                {
                    
                    SetBlockSize(alg, 128);                    
                    DerrivePasswordAndIv(alg, password);

                    // A wrong password or corrupted input usually fails padding removal in
                    // FlushFinalBlock and throws a CryptographicException.
                    using (var crypt = new CryptoStream(output, alg.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        crypt.Write(inputBytes, 0, inputBytes.Length);
                        crypt.FlushFinalBlock();
                        return ((MemoryStream)output).ToArray();                        
                    }
                }
            }
        }

        private void DerrivePasswordAndIv(Rijndael aes, string password)
        {
            // Uses a fixed salt, so the same password always yields the same key. GetBytes takes
            // BlockSize/8, which is 16 bytes at a 128-bit block.
            Rfc2898DeriveBytes derrived = new Rfc2898DeriveBytes(password, Encoding.ASCII.GetBytes("KEY_DERIVATION_SALT"));
                        
            aes.Key = derrived.GetBytes(aes.BlockSize / 8);
            // The IV is the same fixed bytes on every call, so EncryptBytes and DecryptBytes agree
            // without storing it.
            aes.IV = Encoding.UTF8.GetBytes(_ivChars, 0, aes.BlockSize / 8);
        }

        #region RC4 Encryption
        [SecuritySafeCritical]
        internal static void SetBlockSize(SymmetricAlgorithm s, int size)
        {
            // Exists only to place the BlockSize setter under the SecuritySafeCritical attribute.
            s.BlockSize = size;
        }

        /// <summary>
        /// Instance state rebuilt at the start of each EncryptDecryptRC4 call, so every call
        /// restarts the keystream. Two concurrent calls on one instance would share it.
        /// </summary>
        private int[] _sbox;

        private void InitializeRC4()
        {
            // Key scheduling: the key text is repeated to fill 256 entries, the box starts as the
            // identity permutation, and then each entry is swapped with a key-driven index.
            _sbox = new int[256];
            var key = new int[256];
            var chars = "RC4_KEY_PLACEHOLDER";

            for (int i = 0; i < 256; i++)
            {
                key[i] = chars[i % chars.Length];
                _sbox[i] = i;
            }

            int out1 = 0;
            int tmp;

            for (int i = 0; i < 256; i++)
            {
                out1 = (out1 + _sbox[i] + key[i]) % 256;
                tmp = _sbox[i];
                _sbox[i] = _sbox[out1];
                _sbox[out1] = tmp;
            }
        }

        /// <summary>
        /// The same routine both encrypts and decrypts, because XOR with the same keystream is
        /// self-inverse. Each input char is XORed with one keystream value from 0 to 255.
        /// </summary>
        private string EncryptDecryptRC4(string input)
        {

            InitializeRC4();

            int i = 0;
            int j = 0;
            int current;
            int tmp;
            StringBuilder result = new StringBuilder();

            for (int x = 0; x < input.Length; x++)
            {
                i = (i + 1) % 256;
                j = (j + _sbox[i]) % 256;
                tmp = _sbox[i];
                _sbox[i] = _sbox[j];
                _sbox[j] = tmp;
                current = _sbox[(_sbox[i] + _sbox[j]) % 256];
                result.Append((char)((int)input[x] ^ current));
            }
            return result.ToString();
        }
        #endregion

        /// <summary>
        /// Takes the last space-separated word when it is all digits; "Jo Smith 12345" gives
        /// "12345" and "Jo Smith" gives null.
        /// </summary>
        private string GetOrderNumber(string userName)
        {
            var parts = userName.Split(' ');
            if (parts.Length <= 0)
                return null;

            var orderNumber = parts[parts.Length - 1];

            return IsNumeric(orderNumber) ? orderNumber : null;
        }


        /// <summary>
        /// Reads two hex digits per char, so "4142" becomes "AB".
        /// </summary>
        private static string HexStringToString(string input)
        {
            var result = new StringBuilder();
            for (int i = 0; i < input.Length; i += 2)
            {
                result.Append((char)Convert.ToInt32(input.Substring(i, 2), 16));
            }
            return result.ToString();
        }

        private static bool IsNumeric(string input)
        {
            if (string.IsNullOrEmpty(input))
                return false;

            for (int i = 0; i < input.Length; i++)
            {
                // char.IsDigit also accepts non-ASCII Unicode decimal digits.
                if (!char.IsDigit(input[i]))
                    return false;
            }

            return true;
        }

        private static bool IsNewLicense(string key)
        {
            if (string.IsNullOrEmpty(key))
                return false;

            var version = 2;
            // A key counts as new-format only when it starts with "2-".
            return key.StartsWith(string.Concat(version.ToString(), "-"));
        }

        private static string GetProductShortName(string productCode)
        {
            // "ABC-4" gives "ABC"; a code with no dash is returned whole.
            var parts = productCode.Split('-');
            return parts.Length > 0 ? parts[0] : null;
        }

        private static int GetMajorVersion(string productCode)
        {
            var parts = productCode.Split('-');

            if (parts.Length <= 1)
                return 0;

            // "ABC-v4.2" gives part "v4.2", GetNumber yields "4" and the result is 4. If the part
            // has no digits, GetNumber returns null and Convert.ToInt32 of a null string gives 0.
            return Convert.ToInt32(GetNumber(parts[1]));
        }

        /// <summary>
        /// Returns the first run of consecutive digits, such as "12" from "ab12c3", or null when
        /// there is none.
        /// </summary>
        private static string GetNumber(string input)
        {
            int first = -1;
            int i;

            for (i = 0; i < input.Length; i++)
            {
                if (char.IsDigit(input[i]))
                {
                    if (first == -1)
                        first = i;
                }
                else if (first > -1)
                    break;
            }

            if (first == -1)
                return null;

            return input.Substring(first, i - first);
        }

        /// <summary>
        /// Wraps DateTime.Now under SecuritySafeCritical; the trial code reads DateTime.Now
        /// directly.
        /// </summary>
        internal static DateTime Now
        {
            [SecuritySafeCritical]
            get
            {
                return DateTime.Now;
            }
        }

        [SecuritySafeCritical]
        internal static string GetCurrentCount(object count)
        {
            // Throws if count is null.
            return count.ToString();
        }

        [SecuritySafeCritical]
        internal static void SetCommandType(DbCommand command, CommandType commandType)
        {
            command.CommandType = commandType;
        }

        [SecuritySafeCritical]
        internal static DataTable GetSchema(DbConnection connection, string collectionName, string[] restrictionValues)
        {
            return connection.GetSchema(collectionName, restrictionValues);
        }

        [SecuritySafeCritical]
        internal static OracleParameterCollection GetParameters(OracleCommand command)
        {
            return command.Parameters;
        }


        [SecuritySafeCritical]
        internal static string Concat(string first, string target, string guid)
        {
            // Joins the three strings in the order given; CheckLicense uses it to build the
            // trial-expired message.
            return first + target + guid;
        }

        [SecuritySafeCritical]
        internal static string Concat(object first, object second)
        {
            return string.Concat(first, second);
        }

        [SecuritySafeCritical]
        internal static string ReplaceString(string cacheItemValue, string target, string guid)
        {
            // Replaces every occurrence of target with guid, and throws if cacheItemValue is null.
            return cacheItemValue.Replace(target, guid);
        }
    }
}
