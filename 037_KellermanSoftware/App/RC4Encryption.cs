using System.Text;

namespace KellermanSoftware.DatabaseSearcher.Logic
{
    /// <summary>
    /// RC4 with a text password: Encrypt gives the cipher bytes of the UTF-8 text as hex, Decrypt
    /// takes that hex back to the text.
    /// </summary>
    class RC4Encryption
    {
        public string Encrypt(string text, string password)
        {
            byte[] data = Transform(Encoding.UTF8.GetBytes(text ?? string.Empty), password);
            StringBuilder sb = new StringBuilder(data.Length * 2);
            foreach (byte b in data)
                sb.Append(b.ToString("X2"));
            return sb.ToString();
        }

        public string Decrypt(string hex, string password)
        {
            hex = hex ?? string.Empty;
            byte[] data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; i++)
                data[i] = System.Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return Encoding.UTF8.GetString(Transform(data, password));
        }

        private static byte[] Transform(byte[] input, string password)
        {
            byte[] key = Encoding.UTF8.GetBytes(password);
            byte[] s = new byte[256];
            for (int i = 0; i < 256; i++)
                s[i] = (byte)i;

            for (int i = 0, j = 0; i < 256; i++)
            {
                j = (j + s[i] + key[i % key.Length]) & 255;
                byte t = s[i]; s[i] = s[j]; s[j] = t;
            }

            byte[] output = new byte[input.Length];
            for (int n = 0, i = 0, j = 0; n < input.Length; n++)
            {
                i = (i + 1) & 255;
                j = (j + s[i]) & 255;
                byte t = s[i]; s[i] = s[j]; s[j] = t;
                output[n] = (byte)(input[n] ^ s[(s[i] + s[j]) & 255]);
            }
            return output;
        }
    }
}
