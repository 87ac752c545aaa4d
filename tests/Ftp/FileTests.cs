/*
 * Tests remote file operations of the FTP client against a live test server: deleting by wildcard
 * and by date range, renaming, and querying size, existence and date, plus UTF-8 names and CRC
 * checks. Each test gets a client from the FtpServer helper, connects and works inside a directory
 * prepared by FtpServer.FreshDirectory. Assertions on whole listings assume that directory starts
 * empty. The CRC test runs its local checks before connecting, so those checks need no server.
 */
using System;
using System.IO;
using System.Linq;
using KellermanSoftware.NetFtpLibrary;
using Xunit;

namespace Tests.Ftp
{
    public class FileTests
    {
        [Fact]
        public void DeletesByWildcardAndDateRange()
        {
            using (FTP ftp = FtpServer.Create())
            {
                ftp.Connect();
                FtpServer.FreshDirectory(ftp, "wild");
                // One byte per file is enough, because only the names matter to the wildcard and
                // date deletes.
                foreach (string name in new[] { "a.log", "b.log", "keep.txt" })
                    ftp.UploadStream(new MemoryStream(new byte[] { 1 }), name);

                Assert.True(ftp.FileExistsByWildcard("*.log"));
                ftp.DeleteByWildcard("*.log", false);
                Assert.Equal(new[] { "keep.txt" }, ftp.GetDirectoryListing().Select(f => f.FileName).ToArray());

                // A one-day window a year back contains no file uploaded moments ago, so keep.txt
                // survives. The window from yesterday to tomorrow covers the upload time and
                // removes it. This assumes the server's file times are close to the local clock.
                ftp.DeleteByDateRange(DateTime.Now.AddYears(-1), DateTime.Now.AddYears(-1).AddDays(1), false);
                Assert.True(ftp.FileExists("keep.txt"));
                ftp.DeleteByDateRange(DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1), false);
                Assert.False(ftp.FileExists("keep.txt"));
            }
        }

        [Fact]
        public void RenamesAndReadsSizeExistenceAndDate()
        {
            using (FTP ftp = FtpServer.Create())
            {
                ftp.Connect();
                FtpServer.FreshDirectory(ftp, "rename");
                // The 1234 zero bytes are there only to give the size query below a known answer.
                ftp.UploadStream(new MemoryStream(new byte[1234]), "old.bin");

                Assert.True(ftp.RenameFile("old.bin", "new.bin"));
                Assert.False(ftp.FileExists("old.bin"));
                Assert.True(ftp.FileExists("new.bin"));
                Assert.Equal(1234, ftp.GetFileSize("new.bin"));
                // Five minutes of slack covers clock drift between the server and the test
                // machine.
                Assert.True(Math.Abs((ftp.GetFileDate("new.bin") - DateTime.Now).TotalMinutes) < 5);
                // Asking for the size of a file that does not exist must throw FtpException.
                Assert.Throws<FtpException>(() => ftp.GetFileSize("missing.bin"));
            }
        }

        [Fact]
        public void Utf8ModeKeepsNonAsciiNames()
        {
            using (FTP ftp = FtpServer.Create())
            {
                // The mode is set before Connect, so it is in place for the whole session, login
                // included.
                ftp.Utf8Mode = Utf8Mode.SendAfterLogin;
                ftp.Connect();
                FtpServer.FreshDirectory(ftp, "utf8");
                ftp.UploadStream(new MemoryStream(new byte[] { 1, 2 }), "caf\u00e9.txt");
                Assert.Equal("caf\u00e9.txt", ftp.GetDirectoryListing().Single().FileName);
                Assert.Equal(2, ftp.GetFileSize("caf\u00e9.txt"));
            }
        }

        [Fact]
        public void ComparesCrcsLocallyAndWithTheServer()
        {
            string local = FtpServer.TempDirectory();
            File.WriteAllText(Path.Combine(local, "one.txt"), "same text");
            File.WriteAllText(Path.Combine(local, "two.txt"), "same text");
            File.WriteAllText(Path.Combine(local, "three.txt"), "other text");

            using (FTP ftp = FtpServer.Create())
            {
                // Two files with identical text must compare equal, and a file with different text
                // must not.
                Assert.True(ftp.CrcEqualLocal(Path.Combine(local, "one.txt"), Path.Combine(local, "two.txt")));
                Assert.False(ftp.CrcEqualLocal(Path.Combine(local, "one.txt"), Path.Combine(local, "three.txt")));
                Assert.Equal("cbf43926", ftp.GetCrcLocal(WriteCheck(local)));

                ftp.Connect();
                FtpServer.FreshDirectory(ftp, "crc");
                // CheckXCrc is switched on only after the local checks, so just the round trip
                // below runs with it set.
                ftp.CheckXCrc = true;
                ftp.UploadFile(Path.Combine(local, "one.txt"), "one.txt");
                ftp.DownloadFile(Path.Combine(local, "back.txt"), "one.txt");
                Assert.Equal("same text", File.ReadAllText(Path.Combine(local, "back.txt")));
            }
        }

        /// <summary>
        /// Writes the nine-character check string into dir, replacing any earlier check.txt, and
        /// returns the path for GetCrcLocal.
        /// </summary>
        private static string WriteCheck(string dir)
        {
            // the standard CRC-32 check value of "123456789" is cbf43926
            string path = Path.Combine(dir, "check.txt");
            File.WriteAllText(path, "123456789");
            return path;
        }
    }
}
