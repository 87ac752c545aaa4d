/*
 * Tests how the FTP client builds and parses directory listings. One test uploads two files of
 * different sizes and a subdirectory to the live server. It then checks sizes, directory flags,
 * sorting, date and size filters, XML output, the name list and the MLSD listing. The other tests
 * need no connection. They pass raw Unix, DOS and VMS listing text to ParseDirectoryListing and
 * check what strict parsing does with a line it cannot read.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KellermanSoftware.NetFtpLibrary;
using Xunit;

namespace Tests.Ftp
{
    public class ListingTests
    {
        [Fact]
        public void ListsSortsAndWritesXml()
        {
            string local = FtpServer.TempDirectory();
            using (FTP ftp = FtpServer.Create())
            {
                ftp.Connect();
                FtpServer.FreshDirectory(ftp, "listing");
                // Sizes of 200 and 10 bytes give a size order that is the reverse of the name
                // order, so the sort below is checked on size rather than name.
                File.WriteAllText(Path.Combine(local, "b.txt"), new string('b', 200));
                File.WriteAllText(Path.Combine(local, "a.txt"), new string('a', 10));
                ftp.UploadFile(Path.Combine(local, "b.txt"), "b.txt");
                ftp.UploadFile(Path.Combine(local, "a.txt"), "a.txt");
                ftp.CreateDirectory("sub");

                List<FTPFileInfo> listing = ftp.GetDirectoryListing();
                Assert.Equal(10, listing.Single(f => f.FileName == "a.txt").SizeInBytes);
                Assert.True(listing.Single(f => f.FileName == "sub").IsDirectory);

                // The expected order puts the directory first, then b.txt (200 bytes) before a.txt
                // (10 bytes), so files run from largest to smallest.
                List<FTPFileInfo> sorted = ftp.SortDirectoryListing(listing, true, FtpSortColumn.SizeInBytes, false);
                Assert.Equal(new[] { "sub", "b.txt", "a.txt" }, sorted.Select(f => f.FileName).ToArray());

                // date and size ranges leave directories out unless they are asked for
                Assert.DoesNotContain(ftp.GetDirectoryListing(System.DateTime.MinValue, System.DateTime.MaxValue, false), f => f.IsDirectory);
                Assert.DoesNotContain(ftp.GetDirectoryListing(0, long.MaxValue, false), f => f.IsDirectory);

                Assert.Contains("a.txt", ftp.GetDirectoryListingAsXML(listing));
                Assert.Contains("b.txt", ftp.GetNameList());

                ftp.UseStandardDirectoryListing = true; // MLSD
                // The second listing route must report the same size and directory flag as the
                // first.
                List<FTPFileInfo> standard = ftp.GetDirectoryListing();
                Assert.Equal(10, standard.Single(f => f.FileName == "a.txt").SizeInBytes);
                Assert.True(standard.Single(f => f.FileName == "sub").IsDirectory);
            }
        }

        [Fact]
        public void ParsesUnixDosAndVmsListings()
        {
            // A client that never connects is enough, because parsing works only on the text it is
            // given.
            FTP ftp = new FTP();

            // The total line gives no entry, the name with a space is kept whole, and the link
            // line splits into its own name and its target.
            List<FTPFileInfo> unix = ftp.ParseDirectoryListing(
                "total 8\r\n" +
                "drwxr-xr-x   2 user group     4096 Jan  5  2021 docs\r\n" +
                "-rw-r--r--   1 user group     1234 Mar 14  2020 report final.txt\r\n" +
                "lrwxrwxrwx   1 user group        4 Mar 14  2020 latest -> docs\r\n");
            Assert.Equal(3, unix.Count);
            Assert.True(unix[0].IsDirectory);
            Assert.Equal("report final.txt", unix[1].FileName);
            Assert.Equal(1234, unix[1].SizeInBytes);
            // A line that shows a year instead of a time must give midnight of that day.
            Assert.Equal(new System.DateTime(2020, 3, 14), unix[1].Modified);
            Assert.True(unix[2].IsLinked);
            Assert.Equal("docs", unix[2].LinkedName);

            // DOS lines use a two-digit year and a 12-hour clock, so 10:20PM must become hour 22.
            // The <DIR> marker stands where a size would be and flags a directory.
            List<FTPFileInfo> dos = ftp.ParseDirectoryListing(
                "01-15-21  10:20PM       <DIR>          folder\r\n" +
                "02-03-22  09:05AM                 5120 data.bin\r\n");
            Assert.True(dos[0].IsDirectory);
            Assert.Equal(new System.DateTime(2021, 1, 15, 22, 20, 0), dos[0].Modified);
            Assert.Equal(5120, dos[1].SizeInBytes);

            // The header, blank lines and total line give no entries. The version suffix after the
            // semicolon is cut from each name, and a .DIR name is read as a directory.
            List<FTPFileInfo> vms = ftp.ParseDirectoryListing(
                "Directory DISK$USER:[SMITH]\r\n\r\n" +
                "LOGIN.COM;2           3/4     15-JAN-2021 10:20:30  [GROUP,SMITH]  (RWED,RWED,RE,)\r\n" +
                "MAIL.DIR;1            1/3     16-FEB-2021 08:00:00  [GROUP,SMITH]  (RWE,RWE,,)\r\n" +
                "\r\nTotal of 2 files, 4/7 blocks.\r\n");
            Assert.Equal(2, vms.Count);
            Assert.Equal("LOGIN.COM", vms[0].FileName);
            Assert.Equal(new System.DateTime(2021, 1, 15, 10, 20, 30), vms[0].Modified);
            Assert.True(vms[1].IsDirectory);
        }

        [Fact]
        public void StrictParsingRejectsUnknownLines()
        {
            FTP ftp = new FTP();
            // By default an unreadable line is dropped, which leaves an empty list. With strict
            // parsing on, the same text must throw, and ThrowsAny accepts any exception type.
            Assert.Empty(ftp.ParseDirectoryListing("this is no listing line"));
            ftp.StrictDirectoryParsing = true;
            Assert.ThrowsAny<System.Exception>(() => ftp.ParseDirectoryListing("this is no listing line"));
        }
    }
}
