namespace KellermanSoftware.Serialization
{
    /// <summary>
    /// Interface for encrypting methods
    /// </summary>
    public interface IEncryption
    {
        /// <summary>
        /// Size of the block
        /// </summary>
        int BlockSize { get; set; }

        /// <summary>
        /// Size of the key
        /// </summary>
        int KeySize { get; set; }

        /// <summary>
        /// Salt
        /// </summary>
        string Salt { get; set; }

        /// <summary>
        /// Encrypt a byte array
        /// </summary>
        byte[] EncryptBytes(byte[] inputBytes, string password);

        /// <summary>
        /// Decrypt a byte array
        /// </summary>
        byte[] DecryptBytes(byte[] inputBytes, string password);
    }
}
