/*
 * Checks the SFTP class's file system calls against the loopback server, each test inside a fresh
 * directory. Covered are creating, renaming, testing and deleting entries, sizes and dates, the
 * clock offset, wildcard and date-range deletion, a failed download, and logging. Each test
 * connects explicitly and uses paths relative to the current directory FreshDirectory leaves it
 * in. Put is the shared way to place small ASCII files.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using TortaliaSoftware.NetSFtpLibrary;
using Xunit;

namespace Tests.Sftp
{
    public class OperationTests
    {
        /// <summary>
        /// Text is sent as ASCII bytes, so the remote size equals the string length. A relative
        /// name such as e/inside.txt is resolved from the current directory.
        /// </summary>
        private static void Put(SFTP sftp, string name, string text)
        {
            sftp.UploadStream(new MemoryStream(Encoding.ASCII.GetBytes(text)), name);
        }

        [Fact]
        public void MakesRenamesChecksAndDeletes()
        {
            using (SFTP sftp = SftpServer.Create())
            {
                sftp.Connect();
                string dir = SftpServer.FreshDirectory(sftp, "ops");
                Assert.True(sftp.CreateDirectory("d"));
                // Creating the same directory a second time returns false rather than throwing.
                Assert.False(sftp.CreateDirectory("d"));
                Put(sftp, "f.txt", "x");

                Assert.True(sftp.DirectoryExists("d"));
                // FileExists and DirectoryExists tell the two kinds apart: each is false for an
                // entry of the other kind.
                Assert.False(sftp.FileExists("d"));
                Assert.True(sftp.FileExists("f.txt"));
                Assert.False(sftp.DirectoryExists("f.txt"));

                sftp.RenameFile("f.txt", "g.txt");
                sftp.RenameDirectory("d", "e");
                // The names are sorted before comparing, so the listing's own order does not
                // matter; e sorts before g.txt.
                Assert.Equal(new[] { "e", "g.txt" }, sftp.GetDirectoryListing().Select(f => f.FileName).OrderBy(n => n));
                Assert.True(sftp.GetDirectoryListing().Single(f => f.FileName == "e").IsDirectory);

                sftp.DeleteFile("g.txt");
                Assert.False(sftp.FileExists("g.txt"));
                // A file is put inside e so the DeleteDirectory that follows has to remove a
                // non-empty directory.
                Put(sftp, "e/inside.txt", "y");
                sftp.DeleteDirectory("e");
                Assert.Empty(sftp.GetDirectoryListing());

                // A missing file gives size -1 instead of an exception, and the server's status is
                // kept in LastFtpResponse, checked here as code 2.
                Assert.Equal(-1, sftp.GetFileSize("missing.txt"));
                Assert.Equal(2, sftp.LastFtpResponse.Code);
                // Deleting the same missing file throws, unlike GetFileSize.
                Assert.ThrowsAny<Exception>(() => sftp.DeleteFile("missing.txt"));
                sftp.CurrentDirectory = sftp.ParentDirectory;
                sftp.DeleteDirectory(dir);
            }
        }

        [Fact]
        public void ReportsSizesAndDates()
        {
            using (SFTP sftp = SftpServer.Create())
            {
                sftp.Connect();
                string dir = SftpServer.FreshDirectory(sftp, "sizes");
                // A minute of slack on either side absorbs the time the uploads take and small
                // clock differences.
                DateTime before = DateTime.Now.AddMinutes(-1);
                Put(sftp, "a.txt", "12345");
                sftp.CreateDirectory("sub");
                Put(sftp, "sub/b.txt", "123");

                Assert.Equal(5, sftp.GetFileSize("a.txt"));
                DateTime date = sftp.GetFileDate("a.txt");
                Assert.InRange(date, before, DateTime.Now.AddMinutes(1));
                // The listing entry must report the same 5 bytes as GetFileSize.
                Assert.Equal(5, sftp.GetDirectoryListing().Single(f => f.FileName == "a.txt").SizeInBytes);

                sftp.CurrentDirectory = sftp.ParentDirectory;
                // Called from the parent with dir as the name. It counts subdirectories too:
                // a.txt's 5 bytes plus sub/b.txt's 3 make 8.
                Assert.Equal(8, sftp.GetDirectorySize(dir));
            }
        }

        [Fact]
        public void MeasuresTheServerClockOffset()
        {
            using (SFTP sftp = SftpServer.Create())
            {
                sftp.Connect();
                SftpServer.FreshDirectory(sftp, "clock");
                // Seeded with 5, so a result near zero proves CalcHourDifference replaced the
                // value.
                sftp.HourDifference = 5;
                sftp.CalcHourDifference();
                // the server is this machine: no offset, and the probe file is gone again
                Assert.InRange(sftp.HourDifference, -0.05, 0.05);
                Assert.Empty(sftp.GetDirectoryListing());
            }
        }

        [Fact]
        public void DeletesByWildcardInSubdirectories()
        {
            using (SFTP sftp = SftpServer.Create())
            {
                sftp.Connect();
                SftpServer.FreshDirectory(sftp, "wild");
                Put(sftp, "a.log", "1");
                Put(sftp, "a.txt", "2");
                sftp.CreateDirectory("sub");
                Put(sftp, "sub/b.log", "3");

                // true makes the deletion reach sub/b.log as well, while the sub directory itself
                // stays.
                sftp.DeleteByWildcard("*.log", true);
                Assert.Equal(new[] { "a.txt", "sub" }, sftp.GetDirectoryListing().Select(f => f.FileName).OrderBy(n => n));
                Assert.False(sftp.FileExists("sub/b.log"));
            }
        }

        [Fact]
        public void DeletesByDateRange()
        {
            using (SFTP sftp = SftpServer.Create())
            {
                sftp.Connect();
                SftpServer.FreshDirectory(sftp, "dates");
                Put(sftp, "new.txt", "1");
                // A range that ended a year ago cannot contain a file written just now, so new.txt
                // must survive.
                sftp.DeleteByDateRange(DateTime.Now.AddYears(-2), DateTime.Now.AddYears(-1), false);
                Assert.True(sftp.FileExists("new.txt"));
                // A two-hour window around now contains the upload time, so this call removes the
                // file.
                sftp.DeleteByDateRange(DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), false);
                Assert.False(sftp.FileExists("new.txt"));
            }
        }

        [Fact]
        public void DownloadOfAMissingFileNamesIt()
        {
            using (SFTP sftp = SftpServer.Create())
            {
                sftp.Connect();
                SftpServer.FreshDirectory(sftp, "missing");
                string local = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
                // The missing remote file is reported synchronously as an IOException naming it.
                // AsyncInProgress stays false, so a failed start does not leave the object marked
                // busy.
                IOException ex = Assert.Throws<IOException>(() => sftp.DownloadFileAsync(local, "nothere.txt"));
                Assert.Contains("nothere.txt", ex.Message);
                Assert.False(sftp.AsyncInProgress);
            }
        }

        [Fact]
        public void LogsToAStringBuilder()
        {
            using (SFTP sftp = SftpServer.Create())
            {
                var log = new StringBuilder();
                // The builder is attached before Connect so the connect line is captured. The log
                // holds the host and port, and ls for a listing.
                sftp.EnableLogging(log);
                sftp.Connect();
                sftp.GetDirectoryListing();
                Assert.Contains("Connect 127.0.0.1:2222", log.ToString());
                Assert.Contains("ls", log.ToString());
            }
        }
    }
}
