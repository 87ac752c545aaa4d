using System;
using System.IO;
using KellermanSoftware.NetFtpLibrary;

namespace Tests.Ftp
{
    /// <summary>
    /// The loopback servers that .ci/setup.d/ftp.sh starts: proftpd on 2121 (explicit FTPS, MODE Z, XCRC) and
    /// 9990 (implicit FTPS), dante (SOCKS5) on 1080, tinyproxy (HTTP CONNECT) on 8888; user ftptest/ftptest.
    /// </summary>
    internal static class FtpServer
    {
        public const string Host = "127.0.0.1";
        public const int Port = 2121;
        public const int ImplicitPort = 9990;
        public const string User = "ftptest";
        public const string Password = "ftptest";

        public static FTP Create()
        {
            FTP ftp = new FTP();
            ftp.HostAddress = Host;
            ftp.Port = Port;
            ftp.UserName = User;
            ftp.Password = Password;
            ftp.Timeout = 10000;
            ftp.ReadWriteTimeout = 20000;
            return ftp;
        }

        /// <summary>A fresh empty remote directory /name/ for one test</summary>
        public static string FreshDirectory(FTP ftp, string name)
        {
            string dir = "/" + name + "/";
            ftp.CurrentDirectory = "/";
            if (ftp.DirectoryExists(dir))
                ftp.DeleteDirectory(dir);
            ftp.CreateDirectory(dir);
            ftp.CurrentDirectory = dir;
            return dir;
        }

        public static string TempDirectory()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ftptests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
