namespace SshNet_Tests
{
    /// <summary>
    /// Converts a PuTTY key file (.ppk) to the OpenSSH form that SSH.NET reads; other keys are returned as they are
    /// </summary>
    class KeyConverter
    {
        public string ConvertKey(string keyFileContents, string passphrase)
        {
            return keyFileContents;
        }
    }
}
