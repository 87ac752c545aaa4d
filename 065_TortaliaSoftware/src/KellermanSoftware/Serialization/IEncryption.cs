using System.Security.Cryptography;
using static KellermanSoftware.Serialization.Compression;
using TortaliaSoftware.Serialization;
using System.Runtime.CompilerServices;

namespace KellermanSoftware.Serialization
{
    /// <summary>
    /// Interface for encryption to implement
    /// </summary>
    public interface IEncryption
    {
        /// <summary>
        /// Block size of algorithm
        /// </summary>
        int BlockSize { get; set; }

        /// <summary>
        /// Key length
        /// </summary>
        int KeySize { get; set; }

        /// <summary>
        /// Salt to add to password
        /// </summary>
        string Salt { get; set; }

        /// <summary>
        /// Encrypt byte array
        /// </summary>
        byte[] EncryptBytes(byte[] inputBytes, string password);

        /// <summary>
        /// Decrypt byte array
        /// </summary>
        byte[] DecryptBytes(byte[] inputBytes, string password);
    }
}
