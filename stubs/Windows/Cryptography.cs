// Stand-in for Windows.Security.Cryptography and Windows.Security.Cryptography.Core (the members 005's Encryptor
// calls): AES-CBC-PKCS7 and PBKDF2-SHA1, handing on to System.Security.Cryptography.
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using System.Text;
using Windows.Storage.Streams;

namespace Windows.Security.Cryptography
{
    public enum BinaryStringEncoding
    {
        Utf8 = 0,
        Utf16LE = 1,
        Utf16BE = 2
    }

    public static class CryptographicBuffer
    {
        public static IBuffer CreateFromByteArray(byte[] value)
        {
            return ((byte[])value.Clone()).AsBuffer();
        }

        public static IBuffer ConvertStringToBinary(string value, BinaryStringEncoding encoding)
        {
            Encoding enc = encoding == BinaryStringEncoding.Utf8 ? Encoding.UTF8
                : encoding == BinaryStringEncoding.Utf16LE ? Encoding.Unicode : Encoding.BigEndianUnicode;
            return enc.GetBytes(value).AsBuffer();
        }
    }
}

namespace Windows.Security.Cryptography.Core
{
    public static class SymmetricAlgorithmNames
    {
        public static string AesCbcPkcs7 => "AES_CBC_PKCS7";
    }

    public static class KeyDerivationAlgorithmNames
    {
        public static string Pbkdf2Sha1 => "PBKDF2_SHA1";
    }

    public sealed class CryptographicKey
    {
        internal readonly byte[] Material;
        internal CryptographicKey(byte[] material) { Material = material; }
        public uint KeySize => (uint)Material.Length * 8;
    }

    public sealed class SymmetricKeyAlgorithmProvider
    {
        private SymmetricKeyAlgorithmProvider() { }

        public static SymmetricKeyAlgorithmProvider OpenAlgorithm(string algorithm)
        {
            // Only AES_CBC_PKCS7 opens in this stub; other WinRT names, such as AES_ECB or
            // AES_GCM, throw ArgumentException here instead of opening.
            if (algorithm != SymmetricAlgorithmNames.AesCbcPkcs7)
                throw new ArgumentException("Algorithm not supported: " + algorithm);
            return new SymmetricKeyAlgorithmProvider();
        }

        public uint BlockLength => 16;

        public CryptographicKey CreateSymmetricKey(IBuffer keyMaterial)
        {
            // The key length is not checked here, unlike WinRT, which rejects material of a size
            // AES cannot use; in this stub a bad length fails only later, when CreateAes sets
            // Aes.Key.
            return new CryptographicKey(keyMaterial.ToArray());
        }
    }

    public sealed class KeyDerivationParameters
    {
        internal byte[] Salt;
        internal uint IterationCount;

        private KeyDerivationParameters() { }

        public static KeyDerivationParameters BuildForPbkdf2(IBuffer pbkdf2Salt, uint iterationCount)
        {
            return new KeyDerivationParameters { Salt = pbkdf2Salt.ToArray(), IterationCount = iterationCount };
        }
    }

    public sealed class KeyDerivationAlgorithmProvider
    {
        private KeyDerivationAlgorithmProvider() { }

        public static KeyDerivationAlgorithmProvider OpenAlgorithm(string algorithm)
        {
            // Only PBKDF2_SHA1 opens in this stub; WinRT also opens PBKDF2_SHA256 and other
            // derivation algorithms.
            if (algorithm != KeyDerivationAlgorithmNames.Pbkdf2Sha1)
                throw new ArgumentException("Algorithm not supported: " + algorithm);
            return new KeyDerivationAlgorithmProvider();
        }

        public CryptographicKey CreateKey(IBuffer keyMaterial)
        {
            return new CryptographicKey(keyMaterial.ToArray());
        }
    }

    public static class CryptographicEngine
    {
        public static IBuffer Encrypt(CryptographicKey key, IBuffer data, IBuffer iv)
        {
            using (var aes = CreateAes(key, iv))
            using (var transform = aes.CreateEncryptor())
            {
                byte[] input = data.ToArray();
                return transform.TransformFinalBlock(input, 0, input.Length).AsBuffer();
            }
        }

        public static IBuffer Decrypt(CryptographicKey key, IBuffer data, IBuffer iv)
        {
            using (var aes = CreateAes(key, iv))
            using (var transform = aes.CreateDecryptor())
            {
                byte[] input = data.ToArray();
                return transform.TransformFinalBlock(input, 0, input.Length).AsBuffer();
            }
        }

        // PBKDF2-SHA1 (RFC 2898) over HMACSHA1; unlike Rfc2898DeriveBytes, WinRT takes salts shorter than 8 bytes.
        public static IBuffer DeriveKeyMaterial(CryptographicKey key, KeyDerivationParameters parameters, uint desiredKeySize)
        {
            byte[] result = new byte[desiredKeySize];
            using (var hmac = new HMACSHA1(key.Material))
            {
                for (int block = 1, done = 0; done < result.Length; block++)
                {
                    byte[] input = new byte[parameters.Salt.Length + 4];
                    System.Buffer.BlockCopy(parameters.Salt, 0, input, 0, parameters.Salt.Length);
                    input[input.Length - 4] = (byte)(block >> 24);
                    input[input.Length - 3] = (byte)(block >> 16);
                    input[input.Length - 2] = (byte)(block >> 8);
                    input[input.Length - 1] = (byte)block;
                    byte[] u = hmac.ComputeHash(input);
                    byte[] t = (byte[])u.Clone();
                    for (uint i = 1; i < parameters.IterationCount; i++)
                    {
                        u = hmac.ComputeHash(u);
                        for (int j = 0; j < t.Length; j++)
                            t[j] ^= u[j];
                    }
                    int count = Math.Min(t.Length, result.Length - done);
                    System.Buffer.BlockCopy(t, 0, result, done, count);
                    done += count;
                }
            }
            return result.AsBuffer();
        }

        private static Aes CreateAes(CryptographicKey key, IBuffer iv)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = key.Material;
            aes.IV = iv.ToArray();
            return aes;
        }
    }
}
