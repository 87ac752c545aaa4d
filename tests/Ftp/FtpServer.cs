using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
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

        /// <summary>A client of a server that StartScripted started</summary>
        public static FTP Create(TcpListener scripted)
        {
            FTP ftp = Create();
            ftp.HostAddress = ((IPEndPoint)scripted.LocalEndpoint).Address.ToString();
            ftp.Port = ((IPEndPoint)scripted.LocalEndpoint).Port;
            return ftp;
        }

        /// <summary>
        /// A loopback FTP server for replies proftpd never gives: answer gets each command line and the control
        /// writer and returns the reply, or null for the usual one (log in, PWD /, CWD, SIZE 10, QUIT, else 200)
        /// </summary>
        public static TcpListener StartScripted(IPAddress address, Func<string, TextWriter, string> answer)
        {
            TcpListener listener = new TcpListener(address, 0);
            listener.Start();
            Task.Run(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    Task.Run(() =>
                    {
                        using (client)
                        {
                            StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                            StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                            writer.WriteLine("220 ready");
                            for (string line; (line = reader.ReadLine()) != null;)
                            {
                                string verb = line.Split(' ')[0];
                                writer.WriteLine(answer(line, writer) ?? (verb == "USER" ? "331 password" : verb == "PASS" ? "230 logged in"
                                    : verb == "PWD" ? "257 \"/\"" : verb == "CWD" ? "250 ok" : verb == "SIZE" ? "213 10" : verb == "QUIT" ? "221 bye" : "200 ok"));
                            }
                        }
                    });
                }
            });
            return listener;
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
