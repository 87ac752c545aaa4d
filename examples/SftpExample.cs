using System;
using System.IO;
using System.Text;
using TortaliaSoftware.NetSFtpLibrary;

namespace Examples
{
    /// <summary>
    /// sftp host user password|keyfile [port]: connects over SSH (a readable file as the third argument is taken as a
    /// private key), uploads a small file, prints the remote listing with sizes and dates, reads the file back,
    /// deletes it and disconnects.
    /// </summary>
    internal static class SftpExample
    {
        public static void Run(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: Examples.exe sftp <host> <user> <password|private key file> [port]");
                return;
            }

            using (SFTP sftp = new SFTP { HostAddress = args[0], UserName = args[1] })
            {
                if (File.Exists(args[2]))
                    sftp.SshKeyFile = args[2];
                else
                    sftp.Password = args[2];
                sftp.Port = args.Length > 3 ? int.Parse(args[3]) : 22;

                Console.WriteLine("Server: " + sftp.Connect());
                Console.WriteLine("Directory: " + sftp.CurrentDirectory);

                byte[] text = Encoding.UTF8.GetBytes("Hello from the SFTP example " + DateTime.Now);
                sftp.UploadStream(new MemoryStream(text), "sftp-example.txt");
                foreach (var entry in sftp.GetDirectoryListing())
                    Console.WriteLine("  {0}{1}  {2} bytes  {3:u}", entry.FileName, entry.IsDirectory ? "/" : string.Empty, entry.SizeInBytes, entry.Modified);

                var back = new MemoryStream();
                sftp.DownloadStream(back, "sftp-example.txt");
                Console.WriteLine("Read back: " + Encoding.UTF8.GetString(back.ToArray()));
                sftp.DeleteFile("sftp-example.txt");
                sftp.Disconnect();
            }
        }
    }
}
