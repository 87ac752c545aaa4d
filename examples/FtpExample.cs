/*
 * Exercises an FTP server end to end, with host, user and password from the arguments and an
 * optional port. It connects, uploads a freshly written temp file as ftp-example.txt and lists the
 * current directory. It then downloads the file to a second local path, deletes the remote file
 * and both local copies, and disconnects. Every step uses the one FTP object, so the connection
 * settings are assigned before Connect.
 */
using System;
using System.IO;
using KellermanSoftware.NetFtpLibrary;

namespace Examples
{
    /// <summary>
    /// ftp host user password [port]: logs in, uploads a small file, lists the directory, downloads the file back,
    /// deletes it and disconnects.
    /// </summary>
    internal static class FtpExample
    {
        public static void Run(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: Examples.exe ftp <host> <user> <password> [port]");
                return;
            }

            using (FTP ftp = new FTP())
            {
                ftp.HostAddress = args[0];
                ftp.UserName = args[1];
                ftp.Password = args[2];
                // The port is set only when a fourth argument is given; int.Parse throws if it is
                // not a number.
                if (args.Length > 3)
                    ftp.Port = int.Parse(args[3]);

                ftp.Connect();
                Console.WriteLine("Connected to " + ftp.HostAddress + ":" + ftp.Port);

                string local = Path.GetTempFileName();
                // The current time in the content makes each run's upload distinguishable.
                File.WriteAllText(local, "Hello from the FTP example " + DateTime.Now);
                // UploadFile takes the local path first and the remote name second; DownloadFile
                // below also takes the local target first.
                ftp.UploadFile(local, "ftp-example.txt");
                Console.WriteLine("Uploaded ftp-example.txt");

                foreach (FTPFileInfo item in ftp.GetDirectoryListing())
                    Console.WriteLine("  {0,-30} {1,10} {2}", item.FileName + (item.IsDirectory ? "/" : ""), item.SizeInBytes, item.Modified);

                // A separate local file, so the printed text comes from the server rather than
                // from the file just written.
                string back = local + ".back";
                ftp.DownloadFile(back, "ftp-example.txt");
                Console.WriteLine("Downloaded: " + File.ReadAllText(back));

                ftp.DeleteFile("ftp-example.txt");
                File.Delete(local);
                File.Delete(back);
                ftp.Disconnect();
                Console.WriteLine("Disconnected");
            }
        }
    }
}
