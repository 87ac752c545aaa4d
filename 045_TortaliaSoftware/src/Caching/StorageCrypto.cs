/*
 * Runs a trial or registration check kept in isolated storage and reports the result through a
 * boolean and the Message field. ValidateEntry first confirms that the user store can be opened.
 * With no registration name and no password, it looks for a marker file found by a name prefix. On
 * the first run it writes that file with an encrypted expiry date 31 days ahead; on later runs it
 * compares the decrypted date with now. With credentials, it decrypts the Base64 password and
 * compares the result with a formatted key. Encrypt and Decrypt share SetPassword, which derives
 * the key with PBKDF2 on each call.
 */
using System;
using System.Text;
using System.IO;
using System.IO.IsolatedStorage;
using System.Security.Cryptography;
using System.Linq;
using TortaliaSoftware.NinjaDatabasePro;
using TortaliaSoftware.NinjaDatabasePro.Constraint;

namespace Caching
{

    /// <summary>
    /// Built in encryption routines
    /// </summary>
    internal sealed class StorageCrypto
    {
        /// <summary>
        /// SetPassword UTF-8 encodes the first BlockSize/8 = 16 characters of this array into the
        /// IV, so it must hold at least 16 characters.
        /// </summary>
        private readonly char[] key128 = "PLACEHOLDER_IV16".ToCharArray();

        /// <summary>
        /// ValidateEntry sets this on every return path, and the value stays until the next call.
        /// </summary>
        public string Message = string.Empty;

        /// <summary>
        /// Encrypt a byte array using the Rijndael algorithem
        /// </summary>
        /// <param name="bytes">data to encrypt </param>
        /// <param name="password">password to use for the encryption</param>
        /// <returns>the encrypted array</returns>
        public byte[] Encrypt(byte[] bytes, string password)
        {
            using (var stream = new MemoryStream())
            using (RijndaelManaged rij128 = new RijndaelManaged())
            {

                rij128.BlockSize = 128;
                // BlockSize must be set first because SetPassword sizes the key and IV from it,
                // 128 / 8 = 16 bytes each.
                SetPassword(rij128, password);

                using (CryptoStream cs = new CryptoStream(stream, rij128.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(bytes, 0, bytes.Length);
                    // FlushFinalBlock writes the padded last block, so ToArray returns the
                    // complete ciphertext, a multiple of 16 bytes.
                    cs.FlushFinalBlock();
                    return stream.ToArray();
                }

            }

        }

        private string FormatRegistrationKey(string baseName, string regName, int maxLast)
        {
            // The three arguments fill format items 0, 1 and 2 of the decoded pattern in this
            // order.
            return string.Format(NotNullAttribute.DecodeString(null, 1606787933, 7, null), baseName, regName, maxLast);
        }

        public bool ValidateEntry(string baseName, string productName, int maxLast, string regName, string regPassword)
        {

            //** Begin Free Trial Check

            if (!StoreExists())
            {
                // When the user store can't be obtained, the check is skipped and the entry is
                // accepted.
                Message = Schema.ReadCachedString(7L, null, 1830341870, 1);
                return (true);
            }

            // The trial path runs only when both values are null or empty; if just one is given,
            // the registration comparison below decides.
            if (string.IsNullOrEmpty(regName) && string.IsNullOrEmpty(regPassword))
            {
                // On the first run IsExpired creates the marker file, so this returns false and
                // the trial counts as active.
                if (IsExpired(baseName, maxLast))
                {
                    Message = FileDatabase.DecodeString('»', 1473339802, 1, 'í') + productName + FileDatabase.DecodeString('S', 1473339970, 6, '\u009D');
                    return (false);
                }
                else
                {
                    Message = FileDatabase.DecodeString('x', 1473339915, 2, 'E');
                    return (true);
                }
            }

            string expectedUser = string.Empty;

            try
            {
                // A null password, bad Base64 or a failed decryption throws here and is swallowed,
                // which leaves expectedUser empty.
                expectedUser = DecryptString(regPassword, NotNullAttribute.DecodeString(null, 1606787953, 0, null));
            }
            catch
            {
            }

            // Registration holds only when the decrypted text equals the formatted key exactly, by
            // ordinal string comparison.
            if (FormatRegistrationKey(baseName, regName, maxLast) != expectedUser)
            {
                Message = NinjaDbProException.GetPooledString(13, 0, 1769833483, 2) + productName + NinjaDbProException.GetPooledString(13, 2, 1769833580, maxLast);
                return (false);
            }


            Message = NinjaDbProException.GetPooledString(9, 7, 1769833643, 7);
            return (true);

            //** End Free Trial Check 

        }

        private bool IsExpired(string baseName, int maxLastDays)
        {
            string fileName = FindFileByPrefix(baseName, maxLastDays);

            // A missing marker means the first run: one is written with an expiry of now plus 31
            // days.
            if (fileName == null)
            {
                WriteFile(baseName, maxLastDays, 31);
                return (false);
            }

           // Errors from reading, decrypting or parsing the marker are not caught here and reach
           // the caller of ValidateEntry.
           DateTime expiration = ReadExpiration(fileName);

           // Both sides use local time, because WriteFile stored DateTime.Now.AddDays(days).
           return (DateTime.Now > expiration);

            
        }

        private DateTime ReadExpiration(string fileName)
        {
            IsolatedStorageFile isoFile = GetUserStore();

            byte[] encrypted;

            //Get the file bytes
            using (IsolatedStorageFileStream isoStream = new IsolatedStorageFileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read, isoFile))
            {
                encrypted = ReadFully(isoStream);
            }

            //Decrypt the file bytes
            byte[] decrypted = Decrypt(encrypted, NotNullAttribute.DecodeString(null, 1606787959, 6, null));

            // The exact format must match the text WriteFile produced, otherwise ParseExact throws
            // FormatException.
            DateTime expirationDate = DateTime.ParseExact(Encoding.UTF8.GetString(decrypted, 0, decrypted.Length), FileDatabase.DecodeString('j', 1473339930, 1, '\u009D'), System.Globalization.CultureInfo.InvariantCulture);

            return expirationDate;

        }

        /// <summary>
        /// Reads a stream to the end
        /// </summary>
        /// <param name="input">stream to read</param>
        /// <returns>the contents as an array</returns>
        private byte[] ReadFully(IsolatedStorageFileStream input)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                Byte[] buffer = new byte[4096];
                Int32 bytesRead;
                // The stream is copied in 4096-byte chunks until Read returns 0 at the end of the
                // stream.
                while ((bytesRead = input.Read(buffer, 0, 4096)) > 0)
                {
                    ms.Write(buffer, 0, bytesRead);
                }

                ms.Seek(0, SeekOrigin.Begin);

                return ms.ToArray();
            }
        }

        public string FindFileByPrefix(string baseName, int maxLastDays)
        {
            IsolatedStorageFile isoFile = GetUserStore();

            // GetFileNames narrows the list by a search pattern, and the loop then keeps only
            // names that start with the prefix.
            var files = isoFile.GetFileNames(IgnoreColumnAttribute.GetCachedString(93572225, 7, typeof(StoredFile)));
            // WriteFile builds names from the same baseName and maxLastDays plus a random digit,
            // so any of those files matches; the first one in listing order is returned.
            string search = string.Format(NotNullAttribute.DecodeString(null, 1606787987, 4, null),
                                          baseName, maxLastDays);
            foreach (string file in files) 
            {
                if (file.StartsWith(search))
                {
                    return file;
                }
            }

            return null;
        }

        public void WriteFile(string baseName, int maxLastDays, int days)
        {

            //Allow the detection to run only X amount of days
            if (days > 62)
            {
                throw (new Exception(NinjaDbProException.GetPooledString(12, 0, 1769833628, 9)));
            }

            IsolatedStorageFile isoFile = GetUserStore();
            Random random = new Random();

            //Generate a random fileName
            var fileName = string.Format(NinjaDbProException.GetPooledString(5, 1, 1769833612, 8), baseName, maxLastDays, random.Next(0, 9));

            //Get the UTF8 bytes of the expiration date as a string
            byte[] bytes = Encoding.UTF8.GetBytes(DateTime.Now.AddDays(days).ToString(FileDatabase.DecodeString('Í', 1473339928, 3, 'Û')));

            //Encrypt the bytes of the date string
            byte[] encrypted = Encrypt(bytes, NotNullAttribute.DecodeString(null, 1606787961, 8, null));

            //Write the bytes to the IsoStore
            using (IsolatedStorageFileStream isoStream = new IsolatedStorageFileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None, isoFile))
            {
                isoStream.Write(encrypted, 0, encrypted.Length);
            }

        }

        private bool StoreExists()
        {

            try
            {
                // Only whether the call throws matters; the returned store is discarded.
                GetUserStore();
                return true;
            }
            catch (Exception)   
            {
                return false;
            }

        }

        public IsolatedStorageFile GetUserStore()
        {
            // The store is scoped to the current user and to the identity of the application
            // domain.
            return IsolatedStorageFile.GetUserStoreForDomain(); 
        }

        /// <summary>
        /// Decrypt a string
        /// </summary>
        /// <param name="cipherText">encrypted string</param>
        /// <param name="password">password to use for the decryption</param>
        /// <returns>the decrypted string</returns>
        public string DecryptString(string cipherText, string password)
        {
            // cipherText must be valid Base64, otherwise FormatException is thrown before
            // decryption starts.
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            byte[] decrypted = Decrypt(cipherBytes, password);
            return (Encoding.UTF8.GetString(decrypted, 0, decrypted.Length));
        }

        /// <summary>
        /// Decrypt an array
        /// </summary>
        /// <param name="bytes">ecrypted data</param>
        /// <param name="password">password to use for the decryption</param>
        /// <returns>the decrypted string</returns>
        public byte[] Decrypt(byte[] bytes, string password)
        {
            using (var stream = new MemoryStream())
            using (RijndaelManaged rij128 = new RijndaelManaged())
            {

                rij128.BlockSize = 128;
                SetPassword(rij128, password);

                // Decryption succeeds only with the same password, salt and IV used to encrypt;
                // otherwise FlushFinalBlock usually throws on invalid padding.
                using (CryptoStream cs = new CryptoStream(stream, rij128.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(bytes, 0, bytes.Length);
                    cs.FlushFinalBlock();
                    return (stream.ToArray());
                }

            }
        }

        private void SetPassword(RijndaelManaged rij, string password)
        {
            // Rfc2898DeriveBytes is PBKDF2 with HMAC-SHA1 and 1000 iterations by default; the salt
            // comes from a pooled string.
            DeriveBytes rfc = new Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes(NinjaDbProException.GetPooledString(7, 7, 1769833720, 15)));
            // The key is BlockSize/8 = 16 bytes, which gives 128-bit Rijndael.
            rij.Key = rfc.GetBytes(rij.BlockSize / 8);
            rij.IV = Encoding.UTF8.GetBytes(key128, 0, rij.BlockSize / 8);

        }

    }
}
