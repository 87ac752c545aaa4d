using System;
using TortaliaSoftware.NetSFtpLibrary;

namespace Tests.Sftp
{
    /// <summary>
    /// The loopback sshd of .ci/setup.d/sftp.sh: 127.0.0.1:2222 (password, key, keyboard-interactive),
    /// 127.0.0.1:2223 (keyboard-interactive only), SOCKS5 proxy on 127.0.0.1:1081, user sftptest / sftptest.
    /// </summary>
    internal static class SftpServer
    {
        public const string Host = "127.0.0.1";
        public const string KeyFile = "/etc/sftptest/id_ed25519";
        public const string PuttyKeyFile = "/etc/sftptest/id_ed25519.ppk";

        public static SFTP Create(int port = 2222)
        {
            return new SFTP { HostAddress = Host, Port = port, UserName = "sftptest", Password = "sftptest" };
        }

        /// <summary>A new empty directory under the login directory, made the current one</summary>
        public static string FreshDirectory(SFTP sftp, string name)
        {
            string dir = name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Xunit.Assert.True(sftp.CreateDirectory(dir));
            sftp.CurrentDirectory = dir;
            return dir;
        }
    }
}
