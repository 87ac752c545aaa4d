/*
 * Checks a license string and a stored key, records a readable outcome in StatusMessage and
 * returns whether use is allowed. ValidateEntry drives the flow and passes when isolated storage
 * is unavailable. With no user name and no key it falls back to a trial whose expiry date is kept
 * AES-encrypted in isolated storage. Otherwise it decrypts the stored key (AES for the legacy
 * format; base64, then hex, then RC4 for the newer one) and compares it with text rebuilt from the
 * license. A newer-format mismatch can still pass if the previously stored license covers the
 * current one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using System.IO;
using System.IO.IsolatedStorage;
using System.Security.Cryptography;
using System.Text;

namespace Caching
{
    internal sealed partial class SecureStorageCache
    {
        //Do not change the IV
        private readonly char[] initVector = { '~', '#', '!', '?', '@', '%', '.', '^', 'f', 'A', '7', '9', '&', '|', ';', 'Z' };
        /// <summary>
        /// Permutation table shared by InitializeKeyStream and Rc4Decrypt; it is rebuilt at the
        /// start of every decrypt, so nothing carries over between calls.
        /// </summary>
        private TortaliaSoftware.NinjaDatabasePro.DisableAutoAttribute.Rc4State rc4State;
        /// <summary>
        /// Every return path of ValidateEntry overwrites this, so it always describes the latest
        /// check.
        /// </summary>
        public string StatusMessage = string.Empty;

        /// <summary>
        /// AES with the key and IV from ConfigureAes and the default PKCS7 padding. FlushFinalBlock
        /// writes the padded last block before the buffer is read; without it the output would be
        /// short. For example, 20 input bytes give 32 output bytes.
        /// </summary>
        public byte[] EncryptBytes(byte[] data, string password)
        {
            using (var stream = new MemoryStream())
            {
                using (var aes = new AesManaged())
                {
                    aes.BlockSize = 128;
                    this.ConfigureAes(aes, password);

                    using (var cryptoStream = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(data, 0, data.Length);
                        cryptoStream.FlushFinalBlock();
                        return stream.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Reverses the newer key encoding: base64 to bytes, bytes read as UTF-8 text of hex
        /// digits, hex pairs turned into characters, then RC4 over those characters.
        /// </summary>
        private string DecodeKey(string value)
        {
            var bytes = Convert.FromBase64String(value);
            IEnumerable<char> text = Encoding.UTF8.GetString(bytes, 0, bytes.Length);

            return Rc4Decrypt(HexToString(text as string));
        }

        /// <summary>
        /// The legacy expected text combines edition, user name and user count in one format
        /// string, so a legacy key matches only when all three agree.
        /// </summary>
        private static string FormatLegacyKey(string edition, string userName, int users)
        {
            return string.Format(IndexManager.DecodeString(1689368227, 6, null), edition, userName, users);
        }

        /// <summary>
        /// The newer expected text depends only on the license and the numeric code; a null code is
        /// rendered as empty by string.Format.
        /// </summary>
        private static string FormatKey(string license, string code)
        {
            return string.Format(TortaliaSoftware.NinjaDatabasePro.Constraint.RequiredAttribute.UnscrambleText(6, 939262687, code), license, code);
        }

        public bool ValidateEntry(string license, string productName, string userName, string storedKey)
        {
            if (!IsStorageSupported())
            {
                StatusMessage = TortaliaSoftware.NinjaDatabasePro.IgnoreColumnAttribute.DecodeName(1086178084, 2, typeof(IndexManager2.NamedIndexLocator<>), 2);
                return true; //Return true when not supported since we don't want to throw errors for Silverlight WP7 users
            }

            // For a license such as "X-5", edition is the text before the first dash and users is
            // the first digit run after it, here 5. With no dash, users is 0.
            var edition = GetPrefix(license);
            int users = GetNumberAfterDash(license);

            // Both empty means no key was entered, so only the trial period decides.
            if (string.IsNullOrEmpty(userName) && string.IsNullOrEmpty(storedKey))
            {
                if (IsExpired(edition as string, users))
                {
                    StatusMessage = TortaliaSoftware.NinjaDatabasePro.IgnoreColumnAttribute.DecodeName(1086178112, 4, typeof(TortaliaSoftware.NinjaDatabasePro.Common), 10) + productName + CacheStore.ResolveString(18, 3, typeof(CacheStore), 587874537);
                    return false;
                }

                StatusMessage = IndexManager.DecodeString(1689368243, 3, null);
                return true;
            }

            // Stays empty if any decoding step throws, because the catch below swallows the error,
            // so an undecodable key is compared as an empty string.
            System.IComparable<string> expected = string.Empty;
            try
            {
                string decoded;
                //We put ';' to be able to differentiate from the latter version with the product and code.
                if (!IsNewKeyFormat(storedKey))
                    decoded = DecryptString(storedKey, CacheStore.ResolveString(4, 5, typeof(TortaliaSoftware.NinjaDatabasePro.NinjaDbPro.CompactTargetContext), 587874366));
                else
                {
                    string key = storedKey;
                    // The newer payload follows the first ';'. A key with no ';' makes the index
                    // throw, and the catch absorbs that error.
                    decoded = DecodeKey(key.Split(new[] { ';' })[1]);
                }

                expected = decoded;
            }
            catch
            {
            }

            // A null code, when the last word is not numeric, is passed on unchanged to FormatKey
            // and IsCompatibleLicense.
            var code = GetTrailingNumber(userName);

            string actual;
            if (!IsNewKeyFormat(storedKey))
                actual = FormatLegacyKey(edition, userName, users);
            else
                actual = FormatKey(license, code);

            if (actual != (string)expected)
            {
                //Backwards compatibility with keys stored in the earlier format
                if (IsNewKeyFormat(storedKey) && !string.IsNullOrEmpty(expected as string))
                {
                    string previous = (string)expected;
                    // A decoded value shaped as "license;code" is parsed again, so its edition,
                    // user count and code can be compared with the current license.
                    string[] parts = previous.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 2)
                    {
                        var previousEdition = GetPrefix(parts[0]);
                        int previousUsers = GetNumberAfterDash(parts[0]);
                        var previousCode = parts[1];

                        if (IsCompatibleLicense(edition, users, code as string, previousEdition, previousUsers, previousCode))
                        {
                            StatusMessage = TortaliaSoftware.NinjaDatabasePro.IgnoreColumnAttribute.DecodeTypeName(typeof(ChildValue), 722060047, 6);
                            return true;
                        }
                    }
                }

                StatusMessage = string.Format(CacheStore.ResolveString(29, 7, typeof(TortaliaSoftware.NinjaDatabasePro.IIndex), 587874703), productName, TortaliaSoftware.NinjaDatabasePro.IgnoreColumnAttribute.DecodeName(1086177896, 0, typeof(TortaliaSoftware.NinjaDatabasePro.SingleIndex<,>.ExactIndexMatcher), 7));
                return false;
            }

            StatusMessage = TortaliaSoftware.NinjaDatabasePro.IgnoreColumnAttribute.DecodeTypeName(typeof(TortaliaSoftware.NinjaDatabasePro.FullTextIndex<>.SearchRegexMatcher), 722060043, 2);
            return true;
        }

        /// <summary>
        /// Accepts only a matching code. Then either the same edition with at least as many users
        /// passes, or, for one particular earlier edition, its number is read as months and mapped
        /// to allowed user counts per target edition. For example, months 5 with a target in the
        /// two-name case passes for users 2 but fails for users 3.
        /// </summary>
        private bool IsCompatibleLicense(string edition, int users, string code, string previousEdition, int previousUsers, string previousCode)
        {
            //See if the product/Sha1 match
            if (code != previousCode)
                return false;

            //See if it is less than or equal
            if (previousEdition == edition && previousUsers >= users)
                return true;

            // For this earlier edition, the number after the dash counts months rather than users.
            if (previousEdition == TortaliaSoftware.NinjaDatabasePro.IgnoreColumnAttribute.DecodeName(1086177941, 1, typeof(ChildValue), 6))
            {
                int months = previousUsers;

                switch (edition)
                {
                    // Each case compares edition with a decoded name, and the first match decides.
                    // A break or no matching case falls through to the final return false.
                    case var _ when edition == TortaliaSoftware.NinjaDatabasePro.Constraint.RequiredAttribute.UnscrambleText(8, 939262931, code):
                        if (months >= 3 && users == 1)   //3 Months, 1 User
                            return true;
                        break;

                    case var _ when edition == TortaliaSoftware.NinjaDatabasePro.IgnoreColumnAttribute.DecodeName(1086177935, 2, typeof(IndexManager2.TableIdFilter), previousUsers):
                    case var _ when edition == TortaliaSoftware.NinjaDatabasePro.IgnoreColumnAttribute.DecodeTypeName(typeof(TortaliaSoftware.NinjaDatabasePro.SingleIndex<,>.IndexValueMatcher), 722060260, 1):
                        if (months >= 3 && users == 1) //3 Months, 1 User
                            return true;

                        if (months >= 5 && users <= 2) //5 Months, 2 Users
                            return true;
                        break;

                    case var _ when edition == TortaliaSoftware.NinjaDatabasePro.IsolatedStorageDatabase.UnscrambleString('\u000C', 8, 1848716331, code):
                        if (months >= 7 && users == 1)    //7 Months, 1 Users
                            return true;
                        break;
                }
            }

            return false;
        }

        /// <summary>
        /// The first check for an edition and user count writes a 31-day expiry record and reports
        /// not expired. Later checks read the stored date and compare it with the local time.
        /// </summary>
        private bool IsExpired(string edition, int users)
        {
            var path = FindExpiryFile(edition, users);
            // This is false when FindExpiryFile returns null, which is the case that starts the
            // trial.
            if (!(path is string))
            {
                WriteExpiry(edition, users, 31);
                return false;
            }

            var expiry = ReadExpiry((string)path);

            if (DateTime.Now > expiry)
                return true;

            return false;
        }

        /// <summary>
        /// Reads the whole file, AES-decrypts it with a fixed password and parses the text with an
        /// exact invariant-culture format. A file written by WriteExpiry round-trips. Other content
        /// throws, for example CryptographicException or FormatException.
        /// </summary>
        private DateTime ReadExpiry(string path)
        {
            var store = GetUserStore();
            byte[] encrypted;
            using (
                var stream = new IsolatedStorageFileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, store))
            {
                encrypted = ReadAllBytes(stream);
            }

            var decrypted = DecryptBytes(encrypted, CacheStore.ResolveString(12, 7, typeof(TortaliaSoftware.NinjaDatabasePro.ObjectArrayStringSerializer), 587874364));
            var expiry = DateTime.ParseExact(Encoding.UTF8.GetString((decrypted as byte[]), 0, decrypted.Length), IndexManager.DecodeString(1689368511, 0, null), CultureInfo.InvariantCulture);
            return expiry;
        }

        /// <summary>
        /// Copies the stream in 4096-byte chunks until Read returns 0. ToArray returns every byte
        /// written.
        /// </summary>
        private byte[] ReadAllBytes(IsolatedStorageFileStream source)
        {
            var memoryStream = new MemoryStream();

            using (memoryStream)
            {
                byte[] buffer = new byte[4096];
                int read;

                while ((read = source.Read(buffer, 0, 4096)) > 0)
                {
                    memoryStream.Write(buffer, 0, read);
                }

                memoryStream.Seek(0, SeekOrigin.Begin);
                var bytes = memoryStream.ToArray();
                var result = bytes;

                return result;
            }
        }

        /// <summary>
        /// Any exception while opening the user store counts as unsupported.
        /// </summary>
        private bool IsStorageSupported()
        {
            try
            {
                var store = GetUserStore();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public IsolatedStorageFile GetUserStore()
        {
            return IsolatedStorageFile.GetUserStoreForApplication();
        }

        /// <summary>
        /// Inverse of base64 over EncryptBytes. Invalid base64 throws FormatException, and a wrong
        /// password usually throws CryptographicException at FlushFinalBlock; both reach the
        /// caller.
        /// </summary>
        public string DecryptString(string encrypted, string password)
        {
            var bytes = Convert.FromBase64String(encrypted);

            var decrypted = this.DecryptBytes(bytes, password);

            string text = Encoding.UTF8.GetString(decrypted, 0, decrypted.Length);
            return text;
        }

        public byte[] DecryptBytes(byte[] data, string password)
        {
            using (var stream = new MemoryStream())
            {
                using (var aes = new AesManaged())
                {
                    aes.BlockSize = 128;
                    this.ConfigureAes(aes, password);

                    using (var cryptoStream = new CryptoStream(stream, aes.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(data, 0, data.Length);
                        cryptoStream.FlushFinalBlock();
                        var bytes = stream.ToArray();
                        var result = bytes;
                        return result;
                    }
                }
            }
        }

        /// <summary>
        /// Key and IV sizes both come from BlockSize, so it must be set before this call. With 128
        /// bits, the key is the first 16 bytes of PBKDF2 (Rfc2898DeriveBytes, 1000 iterations by
        /// default). The IV is the UTF-8 encoding of the first 16 characters of initVector.
        /// </summary>
        private void ConfigureAes(AesManaged aes, string password)
        {
            DeriveBytes deriveBytes = new Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes(TortaliaSoftware.NinjaDatabasePro.IsolatedStorageDatabase.UnscrambleString('û', 8, 1848716693, password)));
            aes.Key = (deriveBytes as Rfc2898DeriveBytes).GetBytes(aes.BlockSize / 8);
            aes.IV = Encoding.UTF8.GetBytes(initVector, 0, aes.BlockSize / 8);
        }

        /// <summary>
        /// Periods over 62 days throw. The file name combines edition, users and a random digit
        /// from 0 to 8, because the upper bound of Next is exclusive. CreateNew throws IOException
        /// if that name already exists.
        /// </summary>
        public void WriteExpiry(string edition, int users, int days)
        {
            if (days > 62)
                throw new Exception(TortaliaSoftware.NinjaDatabasePro.IsolatedStorageDatabase.UnscrambleString('´', 1, 1848716339, null));

            var store = GetUserStore();

            Random random = new Random();
            var fileName = string.Format(TortaliaSoftware.NinjaDatabasePro.Constraint.RequiredAttribute.UnscrambleText(5, 939262871, edition), edition, users, random.Next(0, 9));
            var expiry = Encoding.UTF8.GetBytes(DateTime.Now.AddDays(days).ToString(IndexManager.DecodeString(1689368509, 2, null)));
            var encrypted = EncryptBytes(expiry, CacheStore.ResolveString(19, 2, typeof(IndexManager2), 587874361));
            using (var stream = new IsolatedStorageFileStream(fileName, FileMode.CreateNew, FileAccess.Write, FileShare.None, store))
            {
                stream.Write(encrypted, 0, encrypted.Length);
            }
        }

        /// <summary>
        /// RC4 key scheduling: the permutation is filled with 0 to 255, then each i is swapped with
        /// j = (j + S[i] + key[i]) mod 256, where key repeats the key characters cyclically.
        /// </summary>
        private void InitializeKeyStream()
        {
            //Initialize the keystream state.
            rc4State.Permutation = new int[256];

            var key = new int[256];

            var keyLength = TortaliaSoftware.NinjaDatabasePro.Constraint.RequiredAttribute.UnscrambleText(8, 939262832, null).Length; //do not change keys!!!

            //Initializing both arrays with values of password and values of 0 to 255.
            for (int i = 0; i < 256; i++)
            {
                key[i] = TortaliaSoftware.NinjaDatabasePro.Constraint.RequiredAttribute.UnscrambleText(2, 939262842, null)[(i % keyLength)]; //do not change keys!!!
                rc4State.Permutation[i] = i;
            }

            int j = 0;

            for (int i = 0; i < 256; i++)
            {
                j = (j + rc4State.Permutation[i] + key[i]) % 256;

                int swap = rc4State.Permutation[i];
                rc4State.Permutation[i] = rc4State.Permutation[j];
                rc4State.Permutation[j] = swap;
            }
        }

        /// <summary>
        /// RC4 output stage: each character is XORed with the next keystream byte, so applying it
        /// again with the same key restores the input. HexToString only yields characters 0 to 255,
        /// so outputs stay in that range.
        /// </summary>
        private string Rc4Decrypt(string text)
        {
            InitializeKeyStream();

            var i = 0;
            var j = 0;
            int keyByte = 0;

            var result = new StringBuilder();
            for (int index = 0; index < text.Length; index++)
            {
                i = (i + 1) % 256;
                j = (j + rc4State.Permutation[i]) % 256;

                var swap = rc4State.Permutation[i];
                rc4State.Permutation[i] = rc4State.Permutation[j];
                rc4State.Permutation[j] = swap;

                keyByte = rc4State.Permutation[(rc4State.Permutation[i] + rc4State.Permutation[j]) % 256];

                int value = text[index] ^ keyByte;
                result.Append(Convert.ToChar(value));
            }
            return result.ToString();
        }

        /// <summary>
        /// Returns the last space-separated word when it is all numeric. For example, "name 1234"
        /// gives "1234" and "name" gives null.
        /// </summary>
        private string GetTrailingNumber(string text)
        {
            var value = text;
            var parts = value.Split(new[]
		{
			' '
		});

            if (parts.Length <= 0 || !IsNumeric(parts[parts.Length - 1]))
            {
                return null;
            }

            return parts[parts.Length - 1];
        }

        /// <summary>
        /// Reads two hex digits per character. For example, "4142" gives characters with codes 65
        /// and 66. An odd length makes Substring throw on the last digit.
        /// </summary>
        private static string HexToString(string hex)
        {
            var result = new StringBuilder();
            for (int i = 0; i < hex.Length; i += 2)
            {
                var value = Convert.ToInt32(hex.Substring(i, 2), 16);
                result.Append(Convert.ToChar(value));
            }

            string text = result.ToString();
            return text;
        }

        /// <summary>
        /// char.IsNumber accepts any Unicode numeric character, not only 0 to 9.
        /// </summary>
        private static bool IsNumeric(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            for (int i = 0; i < text.Length; i++)
            {
                if (!char.IsNumber(text, i))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Newer keys start with the digit 2 followed by a decoded string; null or empty keys count
        /// as legacy.
        /// </summary>
        private static bool IsNewKeyFormat(string key)
        {
            if (!string.IsNullOrEmpty(key))
                return key.StartsWith((2.ToString() + TortaliaSoftware.NinjaDatabasePro.Constraint.RequiredAttribute.UnscrambleText(4, 939262770, key)));

            return false;
        }

        private static string GetPrefix(string text)
        {
            var value = text;
            var parts = value.Split(new[]
			{
				'-'
			});

            if (parts.Length <= 0)
            {
                return null;
            }

            return parts[0];
        }

        /// <summary>
        /// Uses only the segment after the first dash. For example, "X-10U" gives 10, while "X-"
        /// makes ExtractDigits return null, which Convert.ToInt32 turns into 0.
        /// </summary>
        private static int GetNumberAfterDash(string text)
        {
            var value = text;
            var parts = value.Split(new[]
			{
				'-'
			});

            if (parts.Length <= 1)
            {
                return 0;
            }

            return Convert.ToInt32(ExtractDigits(parts[1]));
        }

        /// <summary>
        /// Returns the first contiguous run of digits or null if there is none. For example,
        /// "ab12c34" gives "12", because the loop breaks at the first non-digit after the run
        /// starts.
        /// </summary>
        private static string ExtractDigits(string text)
        {
            int start = -1;
            int i = 0;
            for (; i < text.Length; i++)
            {
                if (char.IsDigit(text, i))
                {
                    if (start == -1)
                    {
                        start = i;
                    }
                }
                else
                {
                    if (start != -1)
                    {
                        break;
                    }
                }
            }

            if (start != -1)
            {
                return text.Substring(start, i - start);
            }

            return null;
        }
    }
}
