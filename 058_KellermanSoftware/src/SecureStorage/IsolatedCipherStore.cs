/*
 * Checks a user-supplied key and name against values derived from a product code, and keeps a
 * per-user dated entry in isolated storage. TryFindEntry is the entry point. It splits the product
 * code into a prefix and a number, then takes one of two paths. With no name and no key, it
 * consults or creates the stored entry through IsExpired. Otherwise it decrypts the key, either by
 * AES with a password-derived key or, for keys starting with the version marker, by base64, hex
 * and an RC4-style stream cipher, and compares the result with text it formats itself. Every
 * outcome leaves a message in statusMessage.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Security.Cryptography;
using System.Text;
using TortaliaSoftware.NinjaDatabaseLite;

namespace SecureStorage
{
    /// <summary>
    /// Not thread-safe: statusMessage and indexTable are instance state that TryFindEntry and
    /// ApplyStreamCipher overwrite on every call.
    /// </summary>
    sealed class IsolatedCipherStore
    {
        /// <summary>
        /// Sixteen ASCII characters, so UTF-8 gives one byte each; ConfigureCipher takes the first
        /// BlockSize/8 of them as the fixed IV for both encryption and decryption.
        /// </summary>
        readonly Char[] ivCharacters;
        /// <summary>
        /// Overwritten on every TryFindEntry call with text describing the outcome, so read it
        /// right after the call.
        /// </summary>
        public String statusMessage;
        /// <summary>
        /// Permutation state for ApplyStreamCipher; InitializeState refills it on each use, so
        /// earlier calls leave nothing behind.
        /// </summary>
        private BaseStorageLogic.IndexTable indexTable;

        /// <summary>
        /// Returns the AES ciphertext of data, with key and IV from ConfigureCipher, so
        /// DecryptBytes with the same password reverses it.
        /// </summary>
        public byte[] EncryptBytes(byte[] data, String password)
        {
            byte[] result;
            using (MemoryStream output = new MemoryStream())
            {
                using (AesManaged aes = new AesManaged())
                {
                    ByteStreamHelpers.ApplyBlockSize<SymmetricAlgorithm>(aes, 128, 339, 'ĕ');
                    ConfigureCipher(aes, password);
                    using (CryptoStream cryptoStream = new CryptoStream(output, IsolatedStorageDatabase.CreateTransform<SymmetricAlgorithm>(aes, 'ǵ', 'Ʒ'), CryptoStreamMode.Write))
                    {
                        ByteStreamHelpers.StreamOperations.WriteBytes<Stream>(cryptoStream, data, 0, data.Length, 175, '\u0097');
                        // The crypto stream is flushed before the output is copied, so the last
                        // padded block is part of the returned bytes.
                        ByteStreamHelpers.StringLookup.FlushCryptoStream<CryptoStream>(cryptoStream, 232, '\u0081');
                        result = ByteStreamHelpers.ToByteArray<MemoryStream>(output, '˫', 678);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reverses the versioned key format in four steps: base64 to bytes, bytes to text, hex
        /// pairs to characters, then the stream cipher.
        /// </summary>
        private String DecodeLegacyKey(String encoded)
        {
            byte[] raw = BaseStorageLogic.DecodeBase64<string>(encoded, 'ș', 559);
            string hexText = ByteStreamHelpers.StringLookup.DecodeBytes<Encoding>(ByteStreamHelpers.StringLookup.ByteTables(437, 449), raw, 0, raw.Length, 819, 775);
            return ApplyStreamCipher(HexToString(hexText));
        }

        private static String FormatKeyText(String prefix, String userName, Int32 number)
        {
            return IsolatedStorageDatabase.FormatString<object, string, object, object>(ByteStreamHelpers.StringLookup.DecodeString(0, '\u0086', 1272036355, 4L), prefix, userName, number, 110, 15);
        }

        private static String FormatLegacyKeyText(String productCode, String token)
        {
            return BaseStorageLogic.FormatString<object, string, object>(ByteStreamHelpers.StringLookup.DecodeString(8, '0', 1272036414, 13L), productCode, token, 398, 464);
        }

        /// <summary>
        /// Returns true in several cases that are not a match, such as an unavailable store, a
        /// mismatch with the expected text, or no name and no key with an unexpired entry;
        /// statusMessage tells these outcomes apart.
        /// </summary>
        public Boolean TryFindEntry(String productCode, String productName, String userName, String licenseKey)
        {
            if (!IsStoreAvailable())
            {
                statusMessage = ByteStreamHelpers.StringLookup.DecodeString(4, '\u0010', 1272036412, 1L);
                return true;
            }

            // For a code like "ABC-12x", prefix is "ABC" and number is 12, since GetNumber keeps
            // only the first run of digits after the dash.
            string prefix = GetPrefix(productCode);
            int number = GetNumber(productCode);

            // With both name and key empty, only the stored entry's date is checked, creating the
            // entry on first use.
            if (ByteStreamHelpers.StreamOperations.IsNullOrEmptyString<string>(userName, '«', 186)
                && ByteStreamHelpers.StreamOperations.IsNullOrEmptyString<string>(licenseKey, 'ϗ', 966))
            {
                if (IsExpired(prefix, number))
                {
                    statusMessage = IsolatedStorageDatabase.ConcatStrings<string, string, string>(ByteStreamHelpers.StringLookup.DecodeString(1, '¸', 1272036443, 8L), productName, ByteStreamHelpers.StringLookup.DecodeString(7, '3', 1272036466, 3L), '̓', 784);
                    return false;
                }
                statusMessage = ByteStreamHelpers.StringLookup.DecodeString(2, '¼', 1272036538, 7L);
                return true;
            }

            // Stays empty if any decoding step throws, for example bad base64 or a versioned key
            // without a ';' part, because the catch below ignores the exception; the comparison
            // further down then sees an empty string.
            string decrypted = string.Empty;
            try
            {
                string text;
                if (HasVersionPrefix(licenseKey))
                {
                    // For versioned keys, only the text after the first ';' is decoded.
                    text = DecodeLegacyKey(ByteStreamHelpers.StringLookup.SplitString<string>(licenseKey, new char[] { ';' }, 975, 'μ')[1]);
                }
                else
                {
                    text = DecryptText(licenseKey, ByteStreamHelpers.StringLookup.DecodeString(6, '>', 1272036520, 0L));
                }
                decrypted = text;
            }
            catch
            {
            }

            // Null unless the last space-separated word of userName is all digits; for "Jane Doe
            // 42" it is "42".
            string token = GetLastToken(userName);
            string expected;
            if (HasVersionPrefix(licenseKey))
            {
                expected = FormatLegacyKeyText(productCode, token);
            }
            else
            {
                expected = FormatKeyText(prefix, userName, number);
            }

            // A mismatch with the expected text ends here with a message, before any edition check
            // runs.
            if (!ByteStreamHelpers.CompareStrings<string, string>(expected, decrypted, 306, 300))
            {
                statusMessage = ByteStreamHelpers.StringLookup.DecodeString(2, '»', 1272036554, 3L);
                return true;
            }

            // Only versioned keys reach the edition rules; a decrypted text must split into
            // exactly two non-empty ';' parts, a code and a token.
            if (HasVersionPrefix(licenseKey)
                && !ByteStreamHelpers.StreamOperations.IsNullOrEmptyString<string>(decrypted, '˶', 743))
            {
                string[] parts = BaseStorageLogic.SplitString<string>(decrypted, new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries, 981, 898);
                if (parts.Length == 2)
                {
                    string keyPrefix = GetPrefix(parts[0]);
                    int keyNumber = GetNumber(parts[0]);
                    if (IsEntryValid(prefix, number, token, keyPrefix, keyNumber, parts[1]))
                    {
                        statusMessage = ByteStreamHelpers.StringLookup.DecodeString(6, 'è', 1272036558, 1L);
                        return true;
                    }
                }
            }

            // Every path that does not return earlier ends here with false and a formatted message
            // naming the product.
            statusMessage = string.Format(ByteStreamHelpers.StringLookup.DecodeString(8, '0', 1272036578, 11L), productName, ByteStreamHelpers.StringLookup.DecodeString(5, 'g', 1272036687, 15L));
            return false;
        }

        /// <summary>
        /// Applies the rules in order: the token must differ from the key's token, the prefixes
        /// must match, a lower key number is allowed only for one decoded prefix, and then the
        /// edition decides the minimum level. Any prefix that matches no edition gives false.
        /// </summary>
        private Boolean IsEntryValid(String prefix, Int32 number, String token, String keyPrefix, Int32 keyNumber, String keyToken)
        {
            if (ByteStreamHelpers.CompareStrings<string, string>(token, keyToken, 655, 657))
            {
                return false;
            }
            if (!ByteStreamHelpers.CompareStrings<string, string>(prefix, keyPrefix, 838, 857))
            {
                return false;
            }
            if (keyNumber < number
                && !ByteStreamHelpers.CompareStrings<string, string>(keyPrefix, ByteStreamHelpers.StringLookup.DecodeString(5, '¼', 1272036766, 9L), 495, 496))
            {
                return false;
            }

            // Level is the number taken from the key's own code; number comes from the product
            // code.
            int level = keyNumber;
            string edition = prefix;
            if (edition == null)
            {
                return false;
            }

            if (ByteStreamHelpers.CompareStrings<string, string>(edition, ByteStreamHelpers.StringLookup.DecodeString(1, 'D', 1272036744, 8L), 515, 540))
            {
                if (level < 3)
                {
                    return false;
                }
                return number == 1;
            }
            // For this edition, level 4 with number 1 passes on the first test, level 4 with
            // number 2 fails on level < 5, and level 6 with number 2 passes.
            if (ByteStreamHelpers.CompareStrings<string, string>(edition, ByteStreamHelpers.StringLookup.DecodeString(2, '`', 1272036782, 10L), 197, 218))
            {
                if (level >= 3 && number == 1)
                {
                    return true;
                }
                if (level < 5)
                {
                    return false;
                }
                return number <= 2;
            }
            if (ByteStreamHelpers.CompareStrings<string, string>(edition, ByteStreamHelpers.StringLookup.DecodeString(3, 'h', 1272036811, 0L), 357, 378))
            {
                if (level < 5)
                {
                    return false;
                }
                return number <= 2;
            }
            if (ByteStreamHelpers.CompareStrings<string, string>(edition, ByteStreamHelpers.StringLookup.DecodeString(7, 'ä', 1272036835, 13L), 456, 471))
            {
                if (level < 7)
                {
                    return false;
                }
                return number == 1;
            }
            return false;
        }

        /// <summary>
        /// When no entry exists yet, one is written with a 31-day expiry and the call reports not
        /// expired, so the first call always starts the period.
        /// </summary>
        private Boolean IsExpired(String prefix, Int32 number)
        {
            string fileName = FindFileName(prefix, number);
            if (fileName == null)
            {
                WriteEntry(prefix, number, 31);
                return false;
            }
            // Throws if the file cannot be decrypted or its text does not match the expected date
            // format.
            DateTime expiry = ReadEntryDate(fileName);
            return IsolatedStorageDatabase.GetCurrentTime(867, 788) > expiry;
        }

        private DateTime ReadEntryDate(String fileName)
        {
            IsolatedStorageFile store = GetStore();
            byte[] data;
            using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read, store))
            {
                data = ReadAllBytes(stream);
            }
            // Uses its own decoded password, so the file decrypts only if WriteEntry encrypted it
            // with matching key material.
            byte[] plain = DecryptBytes(data, ByteStreamHelpers.StringLookup.DecodeString(1, 'R', 1272036527, 6L));
            string text = ByteStreamHelpers.StringLookup.DecodeBytes<Encoding>(ByteStreamHelpers.StringLookup.ByteTables(9, 125), plain, 0, plain.Length, 720, 740);
            // The date must match the exact format string, read with the invariant culture, or
            // ParseExact throws a FormatException.
            return DateTime.ParseExact(text, ByteStreamHelpers.StringLookup.DecodeString(6, '-', 1272036883, 11L), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Copies the stream in 4096-byte chunks until a read returns 0, so files of any size are
        /// read whole.
        /// </summary>
        private byte[] ReadAllBytes(IsolatedStorageFileStream input)
        {
            using (MemoryStream output = new MemoryStream())
            {
                byte[] buffer = new byte[4096];
                int count;
                while ((count = ByteStreamHelpers.ReadFromStream<Stream>(input, buffer, 0, 4096, 693, 'ʝ')) > 0)
                {
                    ByteStreamHelpers.StreamOperations.WriteBytes<Stream>(output, buffer, 0, count, 135, '¿');
                }
                BaseStorageLogic.SeekStream<Stream>(output, 0L, SeekOrigin.Begin, 320, 338);
                return ByteStreamHelpers.ToByteArray<MemoryStream>(output, ',', 97);
            }
        }

        /// <summary>
        /// Returns the first stored name that matches the name formatted from prefix and number, or
        /// null when none does or the listing is empty.
        /// </summary>
        public String FindFileName(String prefix, Int32 number)
        {
            IsolatedStorageFile store = GetStore();
            string[] fileNames = ByteStreamHelpers.StringLookup.ListStorageEntries<string, IsolatedStorageFile>(store, ByteStreamHelpers.StringLookup.DecodeString(3, 'Q', 1272036874, 9L), 568, 545);
            string expected = BaseStorageLogic.FormatString<object, string, object>(ByteStreamHelpers.StringLookup.DecodeString(1, 'ÿ', 1272036912, 0L), prefix, number, 983, 905);
            for (int index = 0; index < fileNames.Length; index++)
            {
                string fileName = fileNames[index];
                if (ByteStreamHelpers.CompareStrings<string, string>(fileName, expected, 727, 759))
                {
                    return fileName;
                }
            }
            return null;
        }

        /// <summary>
        /// Stores now plus days as an encrypted date string. More than 62 days throws before
        /// anything is written.
        /// </summary>
        public void WriteEntry(String prefix, Int32 number, Int32 days)
        {
            if (days > 62)
            {
                throw new Exception(ByteStreamHelpers.StringLookup.DecodeString(0, 'Û', 1272036923, 10L));
            }

            IsolatedStorageFile store = GetStore();
            Random random = new Random();
            // The name also carries a random digit-range value from NextRandom, so repeated calls
            // can create different file names.
            string fileName = IsolatedStorageDatabase.FormatString<object, string, object, object>(ByteStreamHelpers.StringLookup.DecodeString(1, 'Ê', 1272036907, 15L), prefix, number, ByteStreamHelpers.StreamOperations.NextRandom<Random>(random, 0, 9, 281, 'œ'), 202, 171);

            Encoding encoding = ByteStreamHelpers.StringLookup.ByteTables(239, 155);
            DateTime now = IsolatedStorageDatabase.GetCurrentTime(161, 214);
            DateTime expiry = ByteStreamHelpers.StringLookup.AddDaysToDate(ref now, days, 'Ϗ', 994);
            byte[] plain = ByteStreamHelpers.StringLookup.EncodeString<Encoding, string>(encoding, ByteStreamHelpers.StreamOperations.FormatDate<string>(ref expiry, ByteStreamHelpers.StringLookup.DecodeString(2, '$', 1272036887, 7L), 410, 'Ǯ'), 830, 864);
            byte[] encrypted = EncryptBytes(plain, ByteStreamHelpers.StringLookup.DecodeString(6, '&', 1272036520, 7L));

            // FileMode.Create replaces any existing file with the same name.
            using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None, store))
            {
                stream.Write(encrypted, 0, encrypted.Length);
            }
        }

        /// <summary>
        /// The store counts as available only if opening it throws nothing; any exception is
        /// reported as false.
        /// </summary>
        private Boolean IsStoreAvailable()
        {
            try
            {
                GetStore();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public IsolatedStorageFile GetStore()
        {
            return IsolatedStorageDatabase.GetUserStore('ǵ', 457);
        }

        /// <summary>
        /// Reverses an encoding of base64 over the AES ciphertext of text; a malformed base64
        /// string throws before any decryption.
        /// </summary>
        public String DecryptText(String encoded, String password)
        {
            byte[] encrypted = BaseStorageLogic.DecodeBase64<string>(encoded, 'ϓ', 997);
            byte[] plain = DecryptBytes(encrypted, password);
            return ByteStreamHelpers.StringLookup.ByteTables(555, 607).GetString(plain, 0, plain.Length);
        }

        /// <summary>
        /// Mirrors EncryptBytes step for step, with the same block size, ConfigureCipher and flush
        /// before copying, so the same password and the fixed IV restore the plaintext.
        /// </summary>
        public byte[] DecryptBytes(byte[] data, String password)
        {
            byte[] result;
            using (MemoryStream output = new MemoryStream())
            {
                using (AesManaged aes = new AesManaged())
                {
                    ByteStreamHelpers.ApplyBlockSize<SymmetricAlgorithm>(aes, 128, 278, 'Ő');
                    ConfigureCipher(aes, password);
                    using (CryptoStream cryptoStream = new CryptoStream(output, IsolatedStorageDatabase.CreateTransform<SymmetricAlgorithm>(aes, 'Ƒ', 'ǒ'), CryptoStreamMode.Write))
                    {
                        ByteStreamHelpers.StreamOperations.WriteBytes<Stream>(cryptoStream, data, 0, data.Length, 583, 'ɿ');
                        ByteStreamHelpers.StringLookup.FlushCryptoStream<CryptoStream>(cryptoStream, 2, 'k');
                        result = ByteStreamHelpers.ToByteArray<MemoryStream>(output, 'ˠ', 685);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The key comes from PBKDF2 (Rfc2898DeriveBytes) over the password and a fixed decoded
        /// salt, so equal passwords always give equal keys.
        /// </summary>
        private void ConfigureCipher(AesManaged aes, String password)
        {
            byte[] salt = ByteStreamHelpers.StringLookup.EncodeString<Encoding, string>(ByteStreamHelpers.StringLookup.ByteTables(97, 21), ByteStreamHelpers.StringLookup.DecodeString(8, 'Y', 1272036932, 13L), 670, 704);
            Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes(password, salt);
            int keySize = IsolatedStorageDatabase.GetBlockSize<SymmetricAlgorithm>(aes, 820, 768);
            // The size is given in bits and divided by 8 for bytes; 256 bits would request 32
            // derived bytes.
            ByteStreamHelpers.ApplyKey<SymmetricAlgorithm>(aes, IsolatedStorageDatabase.DeriveKeyBytes<DeriveBytes>(deriveBytes, keySize / 8, 890, 869), 367, 287);
            // AES has a 128-bit block, so 128/8 = 16 characters of ivCharacters become the IV.
            aes.IV = Encoding.UTF8.GetBytes(ivCharacters, 0, aes.BlockSize / 8);
        }

        /// <summary>
        /// Follows the RC4 key schedule: start from the identity permutation 0..255, then swap each
        /// slot i with slot j, where j adds the slot value and the key byte mod 256.
        /// </summary>
        private void InitializeState()
        {
            indexTable.Indexes = new int[256];
            int[] key = new int[256];
            int keyLength = ByteStreamHelpers.GetStringLength<string>(ByteStreamHelpers.StringLookup.DecodeString(3, 'T', 1272036966, 8L), 782, 812);
            for (int i = 0; i < 256; i++)
            {
                // Key bytes repeat the decoded key text cyclically via i % keyLength.
                key[i] = BaseStorageLogic.GetCharAt<string>(ByteStreamHelpers.StringLookup.DecodeString(0, '#', 1272036965, 4L), i % keyLength, 'Ζ', 'Ϛ');
                indexTable.Indexes[i] = i;
            }

            int j = 0;
            for (int i = 0; i < 256; i++)
            {
                j = (j + indexTable.Indexes[i] + key[i]) % 256;
                int temp = indexTable.Indexes[i];
                indexTable.Indexes[i] = indexTable.Indexes[j];
                indexTable.Indexes[j] = temp;
            }
        }

        /// <summary>
        /// Generates the RC4 keystream and XORs one keystream value into each character code.
        /// Because XOR reverses itself, applying it twice with a fresh schedule returns the input.
        /// </summary>
        private String ApplyStreamCipher(String text)
        {
            // Resets the permutation first, so each call starts the keystream from the beginning.
            InitializeState();
            int i = 0;
            int j = 0;
            StringBuilder builder = new StringBuilder();
            for (int position = 0; position < text.Length; position++)
            {
                i = (i + 1) % 256;
                j = (j + indexTable.Indexes[i]) % 256;
                int temp = indexTable.Indexes[i];
                indexTable.Indexes[i] = indexTable.Indexes[j];
                indexTable.Indexes[j] = temp;
                // The output value sits at the slot given by the sum of the two swapped entries,
                // mod 256.
                int k = indexTable.Indexes[(indexTable.Indexes[i] + indexTable.Indexes[j]) % 256];
                int value = BaseStorageLogic.GetCharAt<string>(text, position, '˴', 'ʸ') ^ k;
                BaseStorageLogic.AppendChar<StringBuilder>(builder, IsolatedStorageDatabase.ConvertToChar(value, 368, 378), 'Θ', 'ϲ');
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns null for an empty split or a non-numeric last word, which later makes the token
        /// comparison and key formatting work with null.
        /// </summary>
        private String GetLastToken(String text)
        {
            string[] tokens = ByteStreamHelpers.StringLookup.SplitString<string>(text, new char[] { ' ' }, 171, 'Ø');
            if (tokens.Length <= 0)
            {
                return null;
            }
            string last = tokens[tokens.Length - 1];
            if (!IsNumber(last))
            {
                return null;
            }
            return last;
        }

        /// <summary>
        /// Reads two hex digits at a time as one character code; "4A42" becomes codes 74 and 66.
        /// </summary>
        static String HexToString(String hexText)
        {
            StringBuilder builder = new StringBuilder();
            for (int index = 0; index < hexText.Length; index += 2)
            {
                int value = ByteStreamHelpers.StringLookup.ParseInt<string>(ByteStreamHelpers.StreamOperations.SubstringOf<string>(hexText, index, 2, 373, 295), 16, '˅', 658);
                BaseStorageLogic.AppendChar<StringBuilder>(builder, IsolatedStorageDatabase.ConvertToChar(value, 985, 979), 'Ί', 'Ϡ');
            }
            return builder.ToString();
        }

        /// <summary>
        /// Null or empty gives false; otherwise every character must pass IsNumericString.
        /// </summary>
        static Boolean IsNumber(String text)
        {
            if (ByteStreamHelpers.StreamOperations.IsNullOrEmptyString<string>(text, 'ŀ', 337))
            {
                return false;
            }
            for (int index = 0; index < text.Length; index++)
            {
                if (!IsolatedStorageDatabase.IsNumericString<string>(text, index, 35, 80))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks that the text starts with "2" joined to a decoded marker; null or empty text
        /// gives false.
        /// </summary>
        static Boolean HasVersionPrefix(String text)
        {
            if (ByteStreamHelpers.StreamOperations.IsNullOrEmptyString<string>(text, 'ƫ', 442))
            {
                return false;
            }
            int version = 2;
            return text.StartsWith(BaseStorageLogic.CombinePaths<string, string>(version.ToString(), ByteStreamHelpers.StringLookup.DecodeString(7, 'n', 1272037077, 1L), 152, 'º'));
        }

        /// <summary>
        /// Returns the text before the first '-', or the whole text when there is no dash.
        /// </summary>
        static String GetPrefix(String text)
        {
            string[] parts = ByteStreamHelpers.StringLookup.SplitString<string>(text, new char[] { '-' }, 504, 'Ƌ');
            if (parts.Length > 0)
            {
                return parts[0];
            }
            return null;
        }

        /// <summary>
        /// Without a dash it returns 0. With no digits after the dash, ExtractDigits gives null and
        /// Convert.ToInt32 of a null string is 0, so "ABC-x" also yields 0.
        /// </summary>
        static Int32 GetNumber(String text)
        {
            string[] parts = ByteStreamHelpers.StringLookup.SplitString<string>(text, new char[] { '-' }, 473, 'ƪ');
            if (parts.Length > 1)
            {
                return Convert.ToInt32(ExtractDigits(parts[1]));
            }
            return 0;
        }

        /// <summary>
        /// Returns the first run of consecutive digits, or null if there is none. For "v12b3", the
        /// run starts at 1 and stops at 'b' at position 3, giving "12". A run that reaches the end,
        /// as in "x45", ends when the loop does.
        /// </summary>
        static String ExtractDigits(String text)
        {
            int start = -1;
            int position = 0;
            while (position < ByteStreamHelpers.GetStringLength<string>(text, 397, 431))
            {
                if (IsolatedStorageDatabase.IsNumericString<string>(text, position, 396, 504))
                {
                    if (start == -1)
                    {
                        start = position;
                    }
                }
                else
                {
                    if (start != -1)
                    {
                        break;
                    }
                }
                position++;
            }
            if (start == -1)
            {
                return null;
            }
            return text.Substring(start, position - start);
        }

        /// <summary>
        /// Sets up the IV characters, an empty status message and the permutation holder before any
        /// method uses them.
        /// </summary>
        public IsolatedCipherStore()
        {
            indexTable = new BaseStorageLogic.IndexTable();
            ivCharacters = new Char[] { '~', '#', '!', '?', '@', '%', '.', '^', 'f', 'A', '7', '9', '&', '|', ';', 'Z' };
            statusMessage = String.Empty;
        }
    }
}
