/*
 * Decides whether a product entry may be used, either through a license key or through a trial
 * period kept in per-user isolated storage. TryLoadEntry is the entry point. It splits the entry
 * name into a name and a number. Without user credentials it falls back to a trial timer, stored
 * as an AES-encrypted timestamp file that SaveToStorage creates on first use and ReadExpiration
 * reads back. With credentials it decodes the license key, through an RC4 keystream for keys with
 * the version-2 prefix or through AES otherwise, and compares the result with an expected string
 * built from the entry and the user. The RC4 state lives in the shared sBoxOrig field, so RC4Init
 * must run before each keystream, and the outcome text is left in ResultMessage.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using TortaliaSoftware.Caching.CacheProviders;

namespace CacheHelpers
{
    internal sealed class EncryptedCache
    {
        /// <summary>
        /// Only the first BlockSize/8 characters (16 for AES) become the IV, so every call with the
        /// same passphrase uses the same key and IV.
        /// </summary>
        readonly char[] key = "IV_PLACEHOLDER__".ToCharArray();
        /// <summary>
        /// RC4 state table of 256 entries, permuted in place by RC4Init and then by RC4Decrypt;
        /// because it is an instance field, overlapping calls on one instance would share and
        /// disturb it.
        /// </summary>
        readonly uint[] sBoxOrig;
        /// <summary>
        /// Set by TryLoadEntry on every return path to describe why the entry was allowed or
        /// refused.
        /// </summary>
        public string ResultMessage;

        public EncryptedCache()
        {
            sBoxOrig = new uint[256];
            this.ResultMessage = string.Empty;
        }

        /// <summary>
        /// AES-128 with AesManaged defaults (CBC, PKCS7 padding); the output is ciphertext alone
        /// with no IV prefix, so reading it back needs the same passphrase to rebuild the same key
        /// and IV through SetKeys.
        /// </summary>
        public byte[] Encrypt(byte[] input, string passPhrase)
        {
            System.IO.Stream memoryStream = null;

            try
            {
                memoryStream = new System.IO.MemoryStream();                

                using (var aes = new System.Security.Cryptography.AesManaged())
                {
                    aes.KeySize = 128;
                    this.SetKeys(aes, passPhrase);
                   
                    using (var cs = new System.Security.Cryptography.CryptoStream(memoryStream as System.IO.MemoryStream, aes.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write))
                    {
                        cs.Write(input, 0, input.Length);
                        // FlushFinalBlock writes the padded last block; calling ToArray before it
                        // would drop that block.
                        cs.FlushFinalBlock();
                        return ((System.IO.MemoryStream)memoryStream).ToArray();
                    }
                }
            }
            finally
            {
                if (memoryStream != null)
                    memoryStream.Dispose();
            }
        }

        /// <summary>
        /// Although named for encryption, this builds a decryptor, so it is the inverse of Encrypt:
        /// ciphertext plus the same passphrase gives plaintext, and a wrong passphrase or damaged
        /// data makes FlushFinalBlock throw a CryptographicException.
        /// </summary>
        public byte[] EncryptData(byte[] input, string passPhrase)
        {
            using (var memoryStream = new MemoryStream())
            {
                using (var aes = new AesManaged())
                {
                    aes.KeySize = 128;
                    this.SetKeys(aes, passPhrase);

                    using (var cs = new CryptoStream(memoryStream, aes.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(input, 0, input.Length);
                        cs.FlushFinalBlock();
                        return memoryStream.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Base64 text becomes bytes, is AES-decrypted by EncryptData and is read as UTF-8; bad
        /// Base64 throws FormatException, which TryLoadEntry swallows.
        /// </summary>
        public string DecryptString(string data, string passPhrase)
        {
            byte[] encrypted = Convert.FromBase64String(data);
            byte[] decrypted = EncryptData(encrypted, passPhrase);
            return Encoding.UTF8.GetString(decrypted, 0, decrypted.Length);
        }

        private void SetKeys(System.Security.Cryptography.AesManaged aes, string passPhrase)
        {
            // PBKDF2 through Rfc2898DeriveBytes with a fixed salt, so the same passphrase always
            // yields the same key.
            System.Security.Cryptography.DeriveBytes pdb = new System.Security.Cryptography.Rfc2898DeriveBytes(passPhrase, System.Text.Encoding.UTF8.GetBytes(CacheInfoListRecord.DecodeString(null, 469261188, 2)));
            // KeySize 128 gives 16 key bytes.
            aes.Key = pdb.GetBytes(aes.KeySize / 8);
            aes.IV = System.Text.Encoding.UTF8.GetBytes(this.key, 0, aes.BlockSize / 8);
        }

        /// <summary>
        /// RC4 key scheduling: the key characters repeat with period keyLength, so with keyLength 4
        /// index 5 uses rc4Key[1], and the table starts as the identity permutation 0..255.
        /// </summary>
        private void RC4Init()
        {
            int currentKeyValue, sBoxValue;
            int counter;
            int[] keyValues = new int[256];
            int keyLength = CacheInfoListRecord.DecodeString(null, 469260911, 2).Length;
            string rc4Key = CacheInfoListRecord.DecodeString(null, 469260905, 4);

            for (counter = 0; counter < 256; counter++)
            {
                keyValues[counter] = rc4Key[counter % keyLength];
                sBoxOrig[counter] = (uint)counter;
            }

            currentKeyValue = 0;
            for (sBoxValue = 0; sBoxValue < 256; sBoxValue++)
            {
                // j = (j + S[i] + K[i]) mod 256, then S[i] and S[j] swap; on the first pass S[0]
                // is 0, so a key character of 65 sets j to 65 and swaps S[0] with S[65].
                currentKeyValue = (currentKeyValue + (int)this.sBoxOrig[sBoxValue] + keyValues[sBoxValue]) % 256;
                uint help = this.sBoxOrig[sBoxValue];
                this.sBoxOrig[sBoxValue] = this.sBoxOrig[currentKeyValue];
                this.sBoxOrig[currentKeyValue] = help;
            }            
        }

        /// <summary>
        /// RC4 keystream step: each character is XORed with one keystream byte, and because XOR is
        /// its own inverse the same routine would also encrypt. It reinitialises the table first,
        /// so every call starts from the same state.
        /// </summary>
        private string RC4Decrypt(string password)
        {                     
            this.RC4Init();
            int iCurr=0, jCurr=0, jSBox;
            uint help;
            var sb = new System.Text.StringBuilder();

            for (int counter = 0; counter < password.Length; counter++)
            {
                iCurr = (iCurr + 1) % 256;
                jCurr = (jCurr + (int)this.sBoxOrig[iCurr]) % 256;
                help = this.sBoxOrig[iCurr];
                this.sBoxOrig[iCurr] = this.sBoxOrig[jCurr];
                this.sBoxOrig[jCurr] = help;
                // The keystream byte is S[(S[i] + S[j]) mod 256]; the sum of two table entries can
                // reach 510, which is why the modulo is needed.
                jSBox = (int)this.sBoxOrig[(this.sBoxOrig[iCurr] + this.sBoxOrig[jCurr]) % 256];
                sb.Append(System.Convert.ToChar(password[counter] ^ jSBox));                
            }
            return sb.ToString();
        }

        /// <summary>
        /// A version-2 payload is Base64 over UTF-8 hex text, and each hex pair becomes one
        /// character before RC4 is applied.
        /// </summary>
        private string DecodeKey(string data)
        {
            byte[] bytes = Convert.FromBase64String(data);
            string hex = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            return RC4Decrypt(HexToString(hex));
        }

        /// <summary>
        /// Each pair of hex digits becomes one character, for example "4142" → "AB"; an odd length
        /// makes the last Substring throw ArgumentOutOfRangeException, and a non-hex pair throws
        /// FormatException.
        /// </summary>
        private static string HexToString(string hex)
        {
            var sb = new StringBuilder();

            for (int i = 0; i < hex.Length; i += 2)
            {
                int value = Convert.ToInt32(hex.Substring(i, 2), 16);
                sb.Append(Convert.ToChar(value));
            }

            return sb.ToString();
        }

        private static string BuildLegacyKey(string name, string userName, int number)
        {
            return string.Format(CacheInfoListRecord.DecodeString(null, 469260774, 1), name, userName, number);
        }

        private static string BuildKey(string entryName, string serialNumber)
        {
            return string.Format(CacheInfoListRecord.DecodeString(null, 469260754, 6), entryName, serialNumber);
        }

        /// <summary>
        /// Returns true when the entry may be used and false when the trial has expired or the key
        /// does not match.
        /// </summary>
        public bool TryLoadEntry(string entryName, string productName, string userName, string licenseKey)
        {
            // Without isolated storage no trial timer can be kept, so the entry is allowed.
            if (!IsolatedStorageExists())
            {
                ResultMessage = CacheInfoListRecord.DecodeString(null, 469260712, 6);
                return true;
            }

            // The name is the text before the first '-', and the number is the first digit run
            // after it: "Grid-v3x" → "Grid" and 3.
            string name = GetFileAge(entryName);
            int number = GetExpiration(entryName);

            // Missing credentials mean trial mode; the first call starts a 31-day timer and later
            // calls compare the clock against it.
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(licenseKey))
            {
                // IsExpired runs outside any try block, so an unreadable or corrupt timer file
                // throws out of this method.
                if (IsExpired(name, number))
                {
                    ResultMessage = string.Concat(CacheInfoListRecord.DecodeString(null, 469260349, 1), productName, CacheInfoListRecord.DecodeString(null, 469260288, 8));
                    return false;
                }

                ResultMessage = CacheInfoListRecord.DecodeString(null, 469260477, 0);
                return true;
            }

            string decoded = string.Empty;
            // Any decoding failure, including a version-2 key with no ';' or text that is not
            // Base64, leaves decoded as the empty string.
            try
            {
                if (IsVersion2Key(licenseKey))
                    decoded = DecodeKey(licenseKey.Split(';')[1]);
                else
                    decoded = DecryptString(licenseKey, CacheInfoListRecord.DecodeString(null, 469260424, 5));
            }
            catch
            {
            }

            // The serial number is the last space-separated word of userName when it is all
            // digits, otherwise null.
            string serialNumber = GetLastNumber(userName);
            string expected = IsVersion2Key(licenseKey)
                ? BuildKey(entryName, serialNumber)
                : BuildLegacyKey(name, userName, number);

            if (expected == decoded)
            {
                ResultMessage = CacheInfoListRecord.DecodeString(null, 469261159, 8);
                return true;
            }

            // Version-2 fallback: the decoded text must be exactly "entry;serial", and the entry
            // it names must cover the requested one.
            if (IsVersion2Key(licenseKey) && !string.IsNullOrEmpty(decoded))
            {
                string[] parts = decoded.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 2)
                {
                    string keyName = GetFileAge(parts[0]);
                    int keyNumber = GetExpiration(parts[0]);

                    if (IsLicensedFor(name, number, serialNumber, keyName, keyNumber, parts[1]))
                    {
                        ResultMessage = CacheInfoListRecord.DecodeString(null, 469261167, 0);
                        return true;
                    }
                }
            }

            ResultMessage = string.Format(CacheInfoListRecord.DecodeString(null, 469261144, 7), productName, CacheInfoListRecord.DecodeString(null, 469261083, 2));
            return false;
        }

        /// <summary>
        /// The serial must match first. The same name then needs a key number at least the
        /// requested one, for example key 3 covers requests 1 to 3. Otherwise the key name must
        /// equal one specific decoded name, which grants certain other names at fixed minimums:
        /// with the third listed name, keyNumber 5 covers number 2 but not 3.
        /// </summary>
        private bool IsLicensedFor(string name, int number, string serialNumber, string keyName, int keyNumber, string keySerialNumber)
        {
            if (serialNumber != keySerialNumber)
                return false;

            if (name == keyName && keyNumber >= number)
                return true;

            if (keyName != CacheInfoListRecord.DecodeString(null, 469261305, 4))
                return false;

            if (name == CacheInfoListRecord.DecodeString(null, 469261296, 4))
                return keyNumber >= 3 && number == 1;
            if (name == CacheInfoListRecord.DecodeString(null, 469261292, 4))
                return keyNumber >= 3 && number == 1;
            if (name == CacheInfoListRecord.DecodeString(null, 469261274, 7))
                return keyNumber >= 5 && number <= 2;
            if (name == CacheInfoListRecord.DecodeString(null, 469261265, 6))
                return keyNumber >= 7 && number == 1;

            return false;
        }

        /// <summary>
        /// When no timer file exists yet, one is created 31 days ahead and the entry counts as not
        /// expired; after that, local DateTime.Now is compared with the stored time.
        /// </summary>
        private bool IsExpired(string name, int number)
        {
            string storedFile = ReadStoredValue(name, number);

            if (storedFile == null)
            {
                this.SaveToStorage(name, number, 31);
                return false;
            }

            DateTime expiration = this.ReadExpiration(storedFile);
            return DateTime.Now > expiration;
        }

        /// <summary>
        /// Reads the whole file, decrypts it and parses it with an exact format in the invariant
        /// culture. The passphrase and format decoded here must give the values SaveToStorage used,
        /// or the call throws.
        /// </summary>
        private DateTime ReadExpiration(string fileName)
        {
            IsolatedStorageFile store = this.GetUserStore();
            byte[] fileData;

            using (var isolatedFile = new IsolatedStorageFileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read, store))
            {
                fileData = this.ReadFileData(isolatedFile);
            }

            byte[] data = this.EncryptData(fileData, CacheInfoListRecord.DecodeString(null, 469260431, 2));
            return DateTime.ParseExact(Encoding.UTF8.GetString(data, 0, data.Length), CacheInfoListRecord.DecodeString(null, 469261255, 1), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Copies the stream in 4096-byte chunks until Read returns 0.
        /// </summary>
        private byte[] ReadFileData(IsolatedStorageFileStream isolatedFile)
        {
            using (var ms = new MemoryStream())
            {
                byte[] data = new byte[4096];
                int bytesRead = -1;

                while ((bytesRead = isolatedFile.Read(data, 0, 4096)) > 0)
                    ms.Write(data, 0, bytesRead);

                ms.Seek(0, SeekOrigin.Begin);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Matching by prefix finds the timer file whatever random digit SaveToStorage appended;
        /// the first match in GetFileNames order wins, and null means no file yet.
        /// </summary>
        public string ReadStoredValue(string name, int number)
        {
            IsolatedStorageFile store = this.GetUserStore();
            string[] fileNames = store.GetFileNames(CacheInfoListRecord.DecodeString(null, 469261243, 2));
            string prefix = string.Format(CacheInfoListRecord.DecodeString(null, 469261241, 8), name, number);

            foreach (string fileName in fileNames)
            {
                if (fileName.StartsWith(prefix))
                    return fileName;
            }

            return null;
        }

        /// <summary>
        /// Stores DateTime.Now plus days as encrypted, formatted text. More than 62 days throws,
        /// and FileMode.Create replaces any file with the same name.
        /// </summary>
        public void SaveToStorage(string name, int number, int days)
        {
            if (days > 62)
                throw new Exception(CacheInfoListRecord.DecodeString(null, 469261229, 6));

            IsolatedStorageFile store = this.GetUserStore();
            var r = new Random();
            // r.Next(0, 9) yields 0 to 8, so names for one name and number vary only in that
            // digit.
            string fileName = string.Format(CacheInfoListRecord.DecodeString(null, 469261200, 4), name, number, r.Next(0, 9));

            DateTime expiration = DateTime.Now.AddDays(days);
            byte[] data = Encoding.UTF8.GetBytes(expiration.ToString(CacheInfoListRecord.DecodeString(null, 469261249, 7)));
            byte[] b = this.Encrypt(data, CacheInfoListRecord.DecodeString(null, 469260425, 4));

            using (var fs = new IsolatedStorageFileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None, store))
            {
                fs.Write(b, 0, b.Length);
            }
        }

        /// <summary>
        /// Checks to see if isolated storage is accessible. If isolated storage causes a 
        /// security exception it will return false
        /// </summary>
        /// <returns>True if isolated storage can be used</returns>
        private bool IsolatedStorageExists()
        {
            try
            {
                GetUserStore();
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public IsolatedStorageFile GetUserStore()
        {
            return IsolatedStorageFile.GetUserStoreForApplication();                
        }

        /// <summary>
        /// Returns the last space-separated word only when it is all digits: "A B 12345" → "12345",
        /// while "A B" or a trailing space gives null.
        /// </summary>
        private static string GetLastNumber(string text)
        {
            var words = text.Split(' ');
            if (words.Length == 0) return null;
            var lastWord = words[words.Length - 1];
            if (!IsNumber(lastWord)) return null;
            return lastWord;
        }

        private static bool IsNumber(string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;

            for (int i = 0; i < text.Length; i++)
            {
                // char.IsDigit accepts any Unicode decimal digit, not only ASCII 0-9.
                if (!char.IsDigit(text, i))
                    return false;
            }

            return true;
        }

        private static bool IsVersion2Key(string licenseKey)
        {
            if (string.IsNullOrEmpty(licenseKey))
                return false;

            // True only for keys starting with "2" followed by the decoded marker; null or empty
            // keys count as legacy.
            return licenseKey.StartsWith(2.ToString() + CacheInfoListRecord.DecodeString(null, 469260881, 0));
        }

        private static string GetFileAge(string file)
        {
            var words = file.Split('-');
            if (words.Length == 0) return null;
            return words[0];
        }

        /// <summary>
        /// No '-' gives 0, and so does a part with no digits, because Convert.ToInt32 turns a null
        /// string into 0; a digit run too large for int throws OverflowException.
        /// </summary>
        private static int GetExpiration(string file)
        {
            var words = file.Split('-');
            if (words.Length <= 1) return 0;
            return Convert.ToInt32(CutThis(words[1]));
        }

        /// <summary>
        /// Returns the first run of consecutive digits, for example "v12b3" → "12", or null when
        /// there are none.
        /// </summary>
        private static string CutThis(string tmp)
        {
            int start = -1;
            int end;

            for (end = 0; end < tmp.Length; end++)
            {
                if (char.IsDigit(tmp, end))
                {
                    if (start == -1)
                        start = end;
                }
                else if (start != -1)
                {
                    break;
                }
            }

            if (start != -1)           
                return tmp.Substring(start, end - start);
            return null;
        }

        /// <summary>
        /// Returns the per-application user store only when first XOR second equals 19, for example
        /// 0 and 19; otherwise null.
        /// </summary>
        [SecuritySafeCritical]
        internal static IsolatedStorageFile GetIsolatedStore(int first, int second)
        {
            if ((second ^ first) - 19 == 0)
                return IsolatedStorageFile.GetUserStoreForApplication();
            return null;
        }

        [SecuritySafeCritical]
        internal static string GetEscapedFileName<T0>(T0 value, short option, int key) where T0 : class
        {
            // An option XOR key of 64 gives the file name without its extension, and 65 gives the
            // Regex-escaped text; for example option 65 with key 0 escapes the value. Anything
            // else gives null.
            switch ((option ^ key) - 64)
            {
                case 0:
                    return Path.GetFileNameWithoutExtension((string)(object)value);
                case 1:
                    return Regex.Escape((string)(object)value);
                default:
                    return null;
            }
        }

        [SecuritySafeCritical]
        internal static int NextRandomInt<T0>(T0 random, int minValue, int maxValue, int option, int key) where T0 : Random
        {
            // When option XOR key is 105, a value from random.Next in [minValue, maxValue) is
            // returned; otherwise key itself comes back.
            if ((option ^ key) - 105 == 0)
                return random.Next(minValue, maxValue);
            return key;
        }

        [SecuritySafeCritical]
        internal static double GetTimeSpanValue(ref TimeSpan span, int option, int key)
        {
            // An option XOR key of 105 selects TotalSeconds and 106 selects TotalMilliseconds;
            // other values return a fixed constant. span is passed by ref but never modified.
            switch ((option ^ key) - 105)
            {
                case 0:
                    return span.TotalSeconds;
                case 1:
                    return span.TotalMilliseconds;
                default:
                    return 0.6685058015498931;
            }
        }

        [SecuritySafeCritical]
        internal static char ToCharValue(int value, int option, char key)
        {
            // When key XOR option is 70, value becomes a char, and values outside 0..65535 throw
            // OverflowException; otherwise a fixed fallback character is returned.
            if ((key ^ option) - 70 == 0)
                return Convert.ToChar(value);
            return 'Â';
        }

        [SecuritySafeCritical]
        internal static StringBuilder AppendValue<T0, T1>(T0 builder, T1 value, int option, int key) where T0 : StringBuilder where T1 : class
        {
            // When key XOR option is 89, the value is appended and the same builder is returned;
            // otherwise the builder is left unchanged and null is returned.
            if ((key ^ option) - 89 == 0)
                return builder.Append((string)(object)value);
            return null;
        }
    }
}
