namespace PuttyVersion3ToOpenSSH
{
    /// <summary>
    /// A cipher that protects the private part of a PuTTY key file
    /// </summary>
    interface IPpkCipher
    {
        byte[] Decrypt(byte[] key, byte[] iv, byte[] data);
        byte[] Encrypt(byte[] key, byte[] iv, byte[] data);
    }
}
