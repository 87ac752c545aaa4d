using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KellermanSoftware.NetFtpLibrary;
using Xunit;

namespace Tests.Ftp
{
    public class DirectoryTests
    {
        private static string MakeTree()
        {
            string root = FtpServer.TempDirectory();
            Directory.CreateDirectory(Path.Combine(root, "sub", "deeper"));
            File.WriteAllText(Path.Combine(root, "top.txt"), "top");
            File.WriteAllText(Path.Combine(root, "sub", "mid.txt"), "middle");
            File.WriteAllText(Path.Combine(root, "sub", "deeper", "low.txt"), "low");
            return root;
        }

        [Fact]
        public void MakesChecksAndDeletesDirectories()
        {
            using (FTP ftp = FtpServer.Create())
            {
                ftp.Connect();
                FtpServer.FreshDirectory(ftp, "dirs");
                Assert.True(ftp.CreateDirectory("made"));
                Assert.True(ftp.DirectoryExists("made"));
                Assert.True(ftp.DirectoryExists("/dirs/made"));
                Assert.False(ftp.DirectoryExists("missing"));

                ftp.UploadStream(new MemoryStream(new byte[] { 1, 2, 3 }), "/dirs/made/file.bin");
                ftp.CurrentDirectory = "/dirs/";
                Assert.True(ftp.DeleteDirectory("made"));
                Assert.False(ftp.DirectoryExists("made"));
            }
        }

        [Fact]
        public void UploadsAndDownloadsATree()
        {
            string tree = MakeTree();
            string target = FtpServer.TempDirectory();

            using (FTP ftp = FtpServer.Create())
            {
                ftp.Connect();
                FtpServer.FreshDirectory(ftp, "tree");
                ftp.IgnoreDirectoriesWithNoPermission = true;
                List<TransferInfo> up = ftp.UploadDirectory(tree, "/tree/copy");
                Assert.Equal(3, up.Count);
                Assert.True(ftp.DirectoryExists("/tree/copy/sub/deeper"));

                ftp.CurrentDirectory = "/";
                ftp.DownloadDirectory(target, "/tree/copy");
                Assert.Equal("low", File.ReadAllText(Path.Combine(target, "copy", "sub", "deeper", "low.txt")));
                Assert.Equal("top", File.ReadAllText(Path.Combine(target, "copy", "top.txt")));

                string dated = FtpServer.TempDirectory();
                ftp.DownloadDirectory(dated, "/tree/copy", false, DateTime.MinValue, DateTime.MaxValue);
                Assert.True(File.Exists(Path.Combine(dated, "copy", "top.txt")));
                Assert.False(Directory.Exists(Path.Combine(dated, "copy", "sub")));

                Assert.True(ftp.DirectoriesEqual(tree, Path.Combine(target, "copy")));
                File.WriteAllText(Path.Combine(target, "copy", "sub", "mid.txt"), "changed");
                Assert.False(ftp.DirectoriesEqual(tree, Path.Combine(target, "copy")));
            }
        }

        [Fact]
        public void SynchronizesWithAndWithoutDelete()
        {
            string tree = MakeTree();

            using (FTP ftp = FtpServer.Create())
            {
                ftp.Connect();
                FtpServer.FreshDirectory(ftp, "sync");
                ftp.UploadDirectory(tree, "/sync/");
                ftp.UploadStream(new MemoryStream(new byte[] { 9 }), "/sync/extra.bin");

                // Only the changed file is sent, the extra remote file stays
                File.WriteAllText(Path.Combine(tree, "top.txt"), "top, longer now");
                List<TransferInfo> sent = ftp.SynchronizeUpload(tree, "/sync/");
                Assert.Equal(new[] { "top.txt" }, sent.Select(t => t.FileInfo.FileName).ToArray());
                Assert.True(ftp.FileExists("/sync/extra.bin"));

                // With delete the remote file missing locally goes
                ftp.SynchronizeUploadWithDelete(tree, "/sync/");
                Assert.False(ftp.FileExists("/sync/extra.bin"));
                Assert.True(ftp.FileExists("/sync/top.txt"));

                // Download sync with delete removes a local file the server lacks
                string local = FtpServer.TempDirectory();
                ftp.CurrentDirectory = "/";
                ftp.DownloadDirectory(local, "/sync");
                File.WriteAllText(Path.Combine(local, "sync", "stray.txt"), "x");
                File.WriteAllText(Path.Combine(local, "sync", "sub", "kept.txt"), "x");
                ftp.CurrentDirectory = "/";
                ftp.SynchronizeDownloadWithDelete(local, "/sync");
                Assert.False(File.Exists(Path.Combine(local, "sync", "stray.txt")));
                Assert.True(File.Exists(Path.Combine(local, "sync", "sub", "mid.txt")));
                // the two-argument form leaves subdirectories alone; with subDirectories it goes into them
                Assert.True(File.Exists(Path.Combine(local, "sync", "sub", "kept.txt")));
                ftp.CurrentDirectory = "/";
                ftp.SynchronizeDownloadWithDelete(local, "/sync", true);
                Assert.False(File.Exists(Path.Combine(local, "sync", "sub", "kept.txt")));
            }
        }
    }
}
