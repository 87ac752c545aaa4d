using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using PuttyVersion3ToOpenSSH;

namespace SshNet_Tests
{
    /// <summary>
    /// Converts a PuTTY key file (.ppk, versions 2 and 3, ssh-ed25519 and ssh-rsa keys) to the OpenSSH form
    /// ("openssh-key-v1") that SSH.NET reads; other keys are returned as they are.
    /// </summary>
    class KeyConverter
    {
        private const string PuttyHeader = "PuTTY-User-Key-File-";

        public string ConvertKey(string keyFileContents, string passphrase)
        {
            if (!keyFileContents.TrimStart().StartsWith(PuttyHeader))
                return keyFileContents;

            Dictionary<string, string> fields = ReadFields(keyFileContents, out int version);
            string keyType = fields[PuttyHeader + version];
            byte[] publicBlob = Convert.FromBase64String(fields["Public-Lines"]);
            byte[] privateBlob = Convert.FromBase64String(fields["Private-Lines"]);

            PpkCipherInfo cipherInfo = PpkCiphers.Get(fields["Encryption"]);
            if (cipherInfo.KeyLength > 0)
            {
                if (version != 2)
                    throw new NotSupportedException("Encrypted PuTTY key files of version " + version + " (Argon2 key derivation) are not supported");

                // Version 2: the key is SHA-1(0, passphrase) + SHA-1(1, passphrase), the IV zero
                byte[] key = DeriveVersion2Key(passphrase ?? string.Empty).Take(cipherInfo.KeyLength).ToArray();
                privateBlob = cipherInfo.Create().Decrypt(key, new byte[cipherInfo.IvLength], privateBlob);
            }

            fields.TryGetValue("Comment", out string comment);
            return ToOpenSsh(keyType, publicBlob, privateBlob, comment ?? string.Empty);
        }

        private static Dictionary<string, string> ReadFields(string contents, out int version)
        {
            var fields = new Dictionary<string, string>();
            version = 0;
            string[] lines = contents.Replace("\r", string.Empty).Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(": ", StringComparison.Ordinal);
                if (colon < 0)
                    continue;

                string name = lines[i].Substring(0, colon);
                string value = lines[i].Substring(colon + 2).Trim();
                if (name.StartsWith(PuttyHeader))
                    version = int.Parse(name.Substring(PuttyHeader.Length));

                if (name.EndsWith("-Lines"))
                {
                    int count = int.Parse(value);
                    value = string.Concat(lines.Skip(i + 1).Take(count)).Trim();
                    i += count;
                }
                fields[name] = value;
            }
            return fields;
        }

        private static byte[] DeriveVersion2Key(string passphrase)
        {
            byte[] secret = Encoding.UTF8.GetBytes(passphrase);
            using (SHA1 sha1 = SHA1.Create())
            {
                byte[] first = sha1.ComputeHash(new byte[] { 0, 0, 0, 0 }.Concat(secret).ToArray());
                byte[] second = sha1.ComputeHash(new byte[] { 0, 0, 0, 1 }.Concat(secret).ToArray());
                return first.Concat(second).ToArray();
            }
        }

        /// <summary>
        /// Writes the key as an unencrypted "openssh-key-v1" file
        /// </summary>
        private static string ToOpenSsh(string keyType, byte[] publicBlob, byte[] privateBlob, string comment)
        {
            var pub = new SshReader(publicBlob);
            var priv = new SshReader(privateBlob);
            pub.ReadString();

            var section = new SshWriter();
            int check = new Random().Next();
            section.WriteUInt32((uint)check);
            section.WriteUInt32((uint)check);
            section.WriteString(keyType);

            switch (keyType)
            {
                case "ssh-ed25519":
                    byte[] publicKey = pub.ReadString();
                    byte[] seed = priv.ReadString();
                    section.WriteString(publicKey);
                    section.WriteString(seed.Concat(publicKey).ToArray());
                    break;
                case "ssh-rsa":
                    byte[] e = pub.ReadString();
                    byte[] n = pub.ReadString();
                    byte[] d = priv.ReadString();
                    byte[] p = priv.ReadString();
                    byte[] q = priv.ReadString();
                    byte[] iqmp = priv.ReadString();
                    foreach (byte[] value in new[] { n, e, d, iqmp, p, q })
                        section.WriteString(value);
                    break;
                default:
                    throw new NotSupportedException("PuTTY key type not supported: " + keyType);
            }

            section.WriteString(Encoding.UTF8.GetBytes(comment));
            for (byte pad = 1; section.Length % 8 != 0; pad++)
                section.WriteByte(pad);

            var file = new SshWriter();
            file.WriteBytes(Encoding.ASCII.GetBytes("openssh-key-v1\0"));
            file.WriteString("none");
            file.WriteString("none");
            file.WriteString(new byte[0]);
            file.WriteUInt32(1);
            file.WriteString(publicBlob);
            file.WriteString(section.ToArray());

            string base64 = Convert.ToBase64String(file.ToArray());
            var text = new StringBuilder("-----BEGIN OPENSSH PRIVATE KEY-----\n");
            for (int i = 0; i < base64.Length; i += 70)
                text.Append(base64.Substring(i, Math.Min(70, base64.Length - i))).Append('\n');
            text.Append("-----END OPENSSH PRIVATE KEY-----\n");
            return text.ToString();
        }

        /// <summary>Reads SSH wire strings (uint32 length, bytes)</summary>
        private class SshReader
        {
            private readonly byte[] _data;
            private int _offset;

            public SshReader(byte[] data)
            {
                _data = data;
            }

            public byte[] ReadString()
            {
                int length = (_data[_offset] << 24) | (_data[_offset + 1] << 16) | (_data[_offset + 2] << 8) | _data[_offset + 3];
                byte[] value = new byte[length];
                Buffer.BlockCopy(_data, _offset + 4, value, 0, length);
                _offset += 4 + length;
                return value;
            }
        }

        /// <summary>Writes SSH wire values</summary>
        private class SshWriter
        {
            private readonly MemoryStream _stream = new MemoryStream();

            public long Length => _stream.Length;

            public void WriteUInt32(uint value)
            {
                WriteBytes(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
            }

            public void WriteString(string value)
            {
                WriteString(Encoding.ASCII.GetBytes(value));
            }

            public void WriteString(byte[] value)
            {
                WriteUInt32((uint)value.Length);
                WriteBytes(value);
            }

            public void WriteByte(byte value)
            {
                _stream.WriteByte(value);
            }

            public void WriteBytes(byte[] value)
            {
                _stream.Write(value, 0, value.Length);
            }

            public byte[] ToArray() => _stream.ToArray();
        }
    }
}
