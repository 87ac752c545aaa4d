// Stand-in for TortaliaSoftware.NetEncryptionLibrary.Encryption (the maker's encryption library, not in
// this code base), used by the code generator to keep saved connections encrypted. Called members only:
// AES-256 (key derived from the password with PBKDF2, random IV written before the cipher text,
// Base64) and keyed SHA-256 hashes in hex.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TortaliaSoftware.NetEncryptionLibrary
{
    /// <summary>The symmetric algorithms the callers name.</summary>
    public enum EncryptionProvider
    {
        Aes256
    }

    /// <summary>The hash algorithms the callers name.</summary>
    public enum HashProvider
    {
        Sha256
    }

    /// <summary>Encrypts and hashes strings.</summary>
    public class Encryption
    {
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("NetEncryptionLibrary.Salt");

        /// <summary>The user name and licence key are kept only: the library's licence is not checked here.</summary>
        public Encryption(string userName, string licenseKey)
        {
            UserName = userName;
            LicenseKey = licenseKey;
        }

        public string UserName { get; private set; }

        public string LicenseKey { get; private set; }

        public string EncryptString(EncryptionProvider provider, string key, string text)
        {
            using (Aes aes = CreateAes(key))
            {
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plain = Encoding.UTF8.GetBytes(text);
                        crypto.Write(plain, 0, plain.Length);
                    }

                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        /// <summary>The decrypted text, or an empty string when the text does not decrypt with the key.</summary>
        public string DecryptString(EncryptionProvider provider, string key, string encrypted)
        {
            try
            {
                return Decrypt(key, Convert.FromBase64String(encrypted));
            }
            catch (Exception ex) when (ex is CryptographicException || ex is FormatException || ex is ArgumentException)
            {
                return string.Empty;
            }
        }

        private static string Decrypt(string key, byte[] data)
        {
            using (Aes aes = CreateAes(key))
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var input = new MemoryStream(data, iv.Length, data.Length - iv.Length))
                using (var crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var reader = new StreamReader(crypto, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>HMAC-SHA256 of the text with the key, in lower-case hex.</summary>
        public string HashStringHex(HashProvider provider, string text, string key)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
            {
                byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(text));
                return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        private static Aes CreateAes(string key)
        {
            Aes aes = Aes.Create();
            aes.KeySize = 256;
            using (var derive = new Rfc2898DeriveBytes(key, Salt, 10000))
                aes.Key = derive.GetBytes(32);
            return aes;
        }
    }
}
