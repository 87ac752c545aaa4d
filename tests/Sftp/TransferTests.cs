/*
 * Exercises bulk transfers between a per-instance temp folder and fresh remote directories.
 * Covered are single files by path and stream, transfers resumed from an offset, and asynchronous
 * transfers with progress, completion and cancel. It also covers recursive directory upload and
 * download, synchronization both ways and unique-name uploads. xUnit creates a new TransferTests
 * for every test, so each gets its own _local folder, which Dispose deletes. LocalFile and
 * LocalTree build the inputs, and each assertion compares what came back with what was written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using TransferInfo = KellermanSoftware.NetFtpLibrary.TransferInfo;
using SynchronizationMode = KellermanSoftware.NetFtpLibrary.SynchronizationMode;
using TortaliaSoftware.NetSFtpLibrary;
using Xunit;

namespace Tests.Sftp
{
    public class TransferTests : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name keeps parallel and earlier runs apart.
        /// </summary>
        private readonly string _local = Path.Combine(Path.GetTempPath(), "sftp-" + Guid.NewGuid().ToString("N"));

        public TransferTests()
        {
            Directory.CreateDirectory(_local);
        }

        public void Dispose()
        {
            // The recursive delete also removes whatever the test downloaded into the folder.
            Directory.Delete(_local, true);
        }

        /// <summary>
        /// Overwrites any file of the same name, which UploadsUnderAUniqueName relies on to send
        /// different text from one local path.
        /// </summary>
        private string LocalFile(string name, string text)
        {
            string path = Path.Combine(_local, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>A local tree: top.txt, sub/inner.txt, sub/deep/deep.log</summary>
        private string LocalTree(string name)
        {
            // The three files hold 3, 5 and 4 bytes, 12 in all, which the directory-size checks
            // expect. Creating sub/deep creates sub as well.
            string root = Path.Combine(_local, name);
            Directory.CreateDirectory(Path.Combine(root, "sub", "deep"));
            File.WriteAllText(Path.Combine(root, "top.txt"), "top");
            File.WriteAllText(Path.Combine(root, "sub", "inner.txt"), "inner");
            File.WriteAllText(Path.Combine(root, "sub", "deep", "deep.log"), "deep");
            return root;
        }

        [Fact]
        public void UploadsAndDownloadsFiles()
        {
            using (SFTP sftp = SftpServer.Create())
            {
                // implicit connection: each call connects and disconnects by itself
                string dir = SftpServer.FreshDirectory(sftp, "files");
                sftp.UploadFile(LocalFile("up.txt", "file content"), "up.txt");
                Assert.False(sftp.IsConnected);

                string back = Path.Combine(_local, "back.txt");
                // The remote path is built as CurrentDirectory plus the name, so the test relies
                // on CurrentDirectory ending with a separator.
                sftp.DownloadFile(back, sftp.CurrentDirectory + "up.txt");
                Assert.Equal("file content", File.ReadAllText(back));

                MemoryStream stream = new MemoryStream();
                sftp.DownloadStream(stream, "up.txt");
                Assert.Equal("file content", Encoding.ASCII.GetString(stream.ToArray()));
            }
        }

        [Fact]
        public void ResumesUploadAndDownloadFromTheOffset()
        {
            using (SFTP sftp = SftpServer.Create())
            {
                sftp.Connect();
                SftpServer.FreshDirectory(sftp, "resume");
                // The remote file starts with the first five bytes, 01234.
                sftp.UploadStream(new MemoryStream(Encoding.ASCII.GetBytes("01234")), "r.txt");
                // Offset 5 skips the first five local bytes and sends 56789 after the remote
                // 01234, giving the 10 bytes checked next.
                sftp.UploadFile(LocalFile("full.txt", "0123456789"), "r.txt", 5);
                Assert.Equal(10, sftp.GetFileSize("r.txt"));

                string part = LocalFile("part.txt", "012");
                // part.txt already holds 012, so the download resumes at remote offset 3 and
                // appends 3456789, which makes the full ten characters.
                sftp.ResumeDownloadFile(part, "r.txt");
                Assert.Equal("0123456789", File.ReadAllText(part));
            }
        }

        [Fact]
        public void UploadsAsynchronouslyWithProgressAndCompletion()
        {
            // 300 KiB is large enough for more than one progress report, and the fixed seed makes
            // the data the same on every run.
            byte[] data = new byte[300 * 1024];
            new Random(1).NextBytes(data);
            string local = Path.Combine(_local, "big.bin");
            File.WriteAllBytes(local, data);

            using (SFTP sftp = SftpServer.Create())
            {
                sftp.Connect();
                SftpServer.FreshDirectory(sftp, "async");
                var progress = new List<long>();
                TransferCompletedEventArgs completed = null;
                var done = new ManualResetEventSlim();
                // Both handlers are attached before the transfer starts, so no event is missed.
                // The progress list is read only after the completion event has set done.
                sftp.FileProgressEvent += (s, e) => progress.Add(e.BytesTransferred);
                sftp.TransferCompleteEvent += (s, e) => { completed = e; done.Set(); };

                // 0 is the start offset. The last argument comes back unchanged as CustomObject in
                // the completion event, which lets a caller tell transfers apart.
                sftp.UploadFileAsync(local, "big.bin", 0, "mine");
                Assert.True(done.Wait(30000));
                Assert.Null(completed.LastException);
                Assert.Equal("mine", completed.CustomObject);
                Assert.False(sftp.AsyncInProgress);
                // The last progress value is cumulative and so equals the file length.
                Assert.Equal(data.Length, progress.Last());
                Assert.True(progress.Count > 1);
                Assert.Equal(data.Length, sftp.GetFileSize("big.bin"));
            }
        }

        [Fact]
        public void AsynchronousFailureEndsWithTheException()
        {
            using (SFTP sftp = SftpServer.Create())
            {
                TransferCompletedEventArgs completed = null;
                var done = new ManualResetEventSlim();
                sftp.TransferCompleteEvent += (s, e) => { completed = e; done.Set(); };
                // implicit connection; the server refuses to write into /
                sftp.UploadFileAsync(LocalFile("denied.txt", "x"), "/denied.txt");
                Assert.True(done.Wait(30000));
                Assert.NotNull(completed.LastException);
                Assert.False(sftp.AsyncInProgress);
                // The implicit session is closed after the failure, possibly a little later than
                // the completion event, so the test polls for up to five seconds.
                Assert.True(SpinWait.SpinUntil(() => !sftp.IsConnected, 5000));
            }
        }

        [Fact]
        public void CancelStopsAnAsynchronousDownload()
        {
            // 2 MiB of zeros produces many progress callbacks, so the transfer can be stopped
            // partway.
            byte[] data = new byte[2 * 1024 * 1024];
            using (SFTP sftp = SftpServer.Create())
            {
                sftp.Connect();
                SftpServer.FreshDirectory(sftp, "cancel");
                sftp.UploadStream(new MemoryStream(data), "big.bin");

                var done = new ManualResetEventSlim();
                // Cancel is called from the first progress callback. The completion event still
                // fires, IsCancelled is set, and the local file stays shorter than the remote one.
                sftp.FileProgressEvent += (s, e) => sftp.Cancel();
                sftp.TransferCompleteEvent += (s, e) => done.Set();
                string local = Path.Combine(_local, "big.bin");
                sftp.DownloadFileAsync(local, "big.bin");
                Assert.True(done.Wait(30000));
                Assert.True(sftp.IsCancelled);
                Assert.True(new FileInfo(local).Length < data.Length);
            }
        }

        [Fact]
        public void UploadsAndDownloadsDirectoryTrees()
        {
            string tree = LocalTree("tree");
            using (SFTP sftp = SftpServer.Create())
            {
                sftp.Connect();
                SftpServer.FreshDirectory(sftp, "trees");
                string current = sftp.CurrentDirectory;
                // Copies the tree into a new remote directory, copy, recreating its
                // subdirectories. It returns one TransferInfo per file, 3 here.
                List<TransferInfo> up = sftp.UploadDirectory(tree, "copy");
                Assert.Equal(3, up.Count);
                Assert.True(sftp.FileExists("copy/sub/deep/deep.log"));

                string target = Path.Combine(_local, "down");
                Directory.CreateDirectory(target);
                // Recreates copy under target. The returned list may also hold directory entries,
                // which is why only non-directory items are counted.
                List<TransferInfo> down = sftp.DownloadDirectory(target, "copy");
                Assert.Equal("inner", File.ReadAllText(Path.Combine(target, "copy", "sub", "inner.txt")));
                Assert.Equal("deep", File.ReadAllText(Path.Combine(target, "copy", "sub", "deep", "deep.log")));
                Assert.Equal(3, down.Count(t => !t.FileInfo.IsDirectory));
                // The recursive walk must leave the remote current directory where it started.
                Assert.Equal(current, sftp.CurrentDirectory);

                string flat = Path.Combine(_local, "flat");
                Directory.CreateDirectory(flat);
                // With recursion off and the *.txt mask, only top.txt from the top level of copy
                // is fetched.
                Assert.Equal(new[] { "top.txt" }, sftp.DownloadDirectory(flat, "copy", false, "*.txt").Select(t => t.FileInfo.FileName));

                // Compares two local trees. Rewriting inner.txt from inner to changed makes them
                // differ.
                Assert.True(sftp.DirectoriesEqual(tree, Path.Combine(target, "copy")));
                File.WriteAllText(Path.Combine(target, "copy", "sub", "inner.txt"), "changed");
                Assert.False(sftp.DirectoriesEqual(tree, Path.Combine(target, "copy")));
            }
        }

        [Fact]
        public void UploadsADirectoryAsynchronously()
        {
            string tree = LocalTree("atree");
            using (SFTP sftp = SftpServer.Create())
            {
                sftp.Connect();
                SftpServer.FreshDirectory(sftp, "adir");
                var done = new ManualResetEventSlim();
                TransferCompletedEventArgs completed = null;
                long overall = 0;
                // The overall progress event carries a running total across all files, so its last
                // value is the tree's byte sum.
                sftp.OverallProgressEvent += (s, e) => overall = e.BytesTransferred;
                sftp.TransferCompleteEvent += (s, e) => { completed = e; done.Set(); };
                sftp.UploadDirectoryAsync(tree, "a");
                Assert.True(done.Wait(30000));
                Assert.Null(completed.LastException);
                // The three files are reported; directories are not counted.
                Assert.Equal(3, completed.FilesTransfered.Count);
                Assert.Equal("top".Length + "inner".Length + "deep".Length, overall);
                Assert.Equal(12, sftp.GetDirectorySize("a"));
            }
        }

        [Fact]
        public void SynchronizesUpAndDown()
        {
            string tree = LocalTree("sync");
            using (SFTP sftp = SftpServer.Create())
            {
                sftp.Connect();
                SftpServer.FreshDirectory(sftp, "sync");
                // In this mode a file is copied only when its size differs, so the second run
                // sends nothing.
                sftp.SynchronizationMode = SynchronizationMode.CopyOnlyIfSizeIsDifferent;
                Assert.Equal(3, sftp.SynchronizeUpload(tree, "s").Count);
                Assert.Empty(sftp.SynchronizeUpload(tree, "s"));
                // Growing top.txt from 3 to 12 bytes makes it the only file the third run sends.
                File.WriteAllText(Path.Combine(tree, "top.txt"), "changed size");
                Assert.Equal("top.txt", sftp.SynchronizeUpload(tree, "s").Single().FileInfo.FileName);

                string target = Path.Combine(_local, "mirror");
                // The mirror already holds s with a file the server lacks.
                // SynchronizeDownloadWithDelete must bring in the changed top.txt and remove
                // stale.txt.
                Directory.CreateDirectory(Path.Combine(target, "s"));
                File.WriteAllText(Path.Combine(target, "s", "stale.txt"), "not on the server");
                sftp.SynchronizeDownloadWithDelete(target, "s");
                Assert.Equal("changed size", File.ReadAllText(Path.Combine(target, "s", "top.txt")));
                Assert.False(File.Exists(Path.Combine(target, "s", "stale.txt")));
            }
        }

        [Fact]
        public void UploadsUnderAUniqueName()
        {
            using (SFTP sftp = SftpServer.Create())
            {
                sftp.Connect();
                SftpServer.FreshDirectory(sftp, "unique");
                // Both calls ask for the same remote name, and each returns the name actually
                // written, which must differ for the second.
                string first = sftp.UploadFileUnique(LocalFile("u.txt", "one"), sftp.CurrentDirectory + "u.txt");
                string second = sftp.UploadFileUnique(LocalFile("u.txt", "two"), sftp.CurrentDirectory + "u.txt");
                Assert.NotEqual(first, second);
                // Two entries end in u.txt, so the unique name keeps that ending.
                Assert.Equal(2, sftp.GetDirectoryListing(new Regex("u\\.txt$"), false).Count);
            }
        }
    }
}
