using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using KellermanSoftware.NetFtpLibrary;
using Xunit;

namespace Tests.Ftp
{
    public class TransferTests
    {
        private static byte[] Data(int size)
        {
            byte[] data = new byte[size];
            new Random(size).NextBytes(data);
            return data;
        }

        [Fact]
        public void UploadsAndDownloadsFilesAndStreams()
        {
            string local = FtpServer.TempDirectory();
            byte[] data = Data(300000);
            File.WriteAllBytes(Path.Combine(local, "up.bin"), data);

            using (FTP ftp = FtpServer.Create())
            {
                ftp.CurrentDirectory = "/";
                FtpServer.FreshDirectory(ftp, "transfer");
                ftp.UploadFile(Path.Combine(local, "up.bin"), "/transfer/up.bin");
                Assert.False(ftp.IsConnected); // an implicit connection is closed again

                ftp.DownloadFile(Path.Combine(local, "down.bin"), "/transfer/up.bin");
                Assert.Equal(data, File.ReadAllBytes(Path.Combine(local, "down.bin")));

                ftp.UploadStream(new MemoryStream(data, 0, 1000), "/transfer/stream.bin");
                MemoryStream back = new MemoryStream();
                ftp.DownloadStream(back, "/transfer/stream.bin");
                Assert.Equal(data.Take(1000).ToArray(), back.ToArray());
            }

            // a server that answers PASV with port 0 again after the reconnect: the download fails
            int logins = 0;
            TcpListener zero = FtpServer.StartScripted(IPAddress.Loopback, (command, writer) =>
            {
                if (command.StartsWith("USER"))
                    Interlocked.Increment(ref logins);
                return command == "PASV" ? "227 Entering Passive Mode (127,0,0,1,0,0)" : null;
            });
            using (FTP ftp = FtpServer.Create(zero))
            {
                ftp.ReadWriteTimeout = 2000;
                AggregateException e = Assert.Throws<AggregateException>(() => Task.Run(() => ftp.DownloadStream(new MemoryStream(), "zero.bin")).Wait(30000));
                Assert.IsType<ConnectionException>(e.InnerException);
                Assert.Equal(2, logins);
            }
            zero.Stop();
        }

        [Fact]
        public void ActiveModeTransfersAndLists()
        {
            byte[] data = Data(70000);
            using (FTP ftp = FtpServer.Create())
            {
                ftp.UsePassive = false;
                ftp.Connect();
                FtpServer.FreshDirectory(ftp, "active");
                ftp.UploadStream(new MemoryStream(data), "a.bin");
                Assert.Equal(70000, ftp.GetDirectoryListing().Single(f => f.FileName == "a.bin").SizeInBytes);
                MemoryStream back = new MemoryStream();
                ftp.DownloadStream(back, "a.bin");
                Assert.Equal(data, back.ToArray());
            }

            // a server that opens the data connection only after the timeout finds nobody listening
            IPEndPoint dataPoint = null;
            bool lateConnection = false;
            TcpListener late = FtpServer.StartScripted(IPAddress.Loopback, (command, writer) =>
            {
                string[] p = command.Split(' ', ',');
                if (p[0] == "PORT")
                    dataPoint = new IPEndPoint(IPAddress.Parse(string.Join(".", p, 1, 4)), int.Parse(p[5]) * 256 + int.Parse(p[6]));
                if (p[0] != "RETR")
                    return null;
                writer.WriteLine("150 opening");
                Thread.Sleep(2000);
                try
                {
                    using (TcpClient client = new TcpClient())
                    {
                        client.Connect(dataPoint);
                        lateConnection = true;
                    }
                }
                catch (SocketException)
                {
                }
                return "226 done";
            });
            using (FTP ftp = FtpServer.Create(late))
            {
                ftp.UsePassive = false;
                ftp.Timeout = 1000;
                Assert.Throws<ConnectionException>(() => ftp.DownloadStream(new MemoryStream(), "late.bin"));
                Assert.False(lateConnection);
            }
            late.Stop();
        }

        [Fact]
        public void TwoProgressHandlersAsciiAccentsAndARefusedUpload()
        {
            string text = "Grüße aus Köln, café" + Environment.NewLine;
            using (FTP ftp = FtpServer.Create())
            {
                ftp.Connect();
                FtpServer.FreshDirectory(ftp, "ascii");
                int progress = 0;
                ftp.FileProgressEvent += (s, e) => Interlocked.Increment(ref progress);
                ftp.FileProgressEvent += (s, e) => Interlocked.Increment(ref progress);
                ftp.UploadStream(new MemoryStream(Data(1000)), "binary.bin");
                Assert.True(progress >= 2);

                ftp.UseBinary = false;
                ftp.UploadStream(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text)), "accents.txt");
                MemoryStream back = new MemoryStream();
                ftp.DownloadStream(back, "accents.txt");
                Assert.Equal(text, System.Text.Encoding.UTF8.GetString(back.ToArray()));

                ftp.CreateDirectory("taken");
                DateTime start = DateTime.Now;
                Assert.Throws<FtpException>(() => ftp.UploadStream(new MemoryStream(new byte[] { 65 }), "taken"));
                Assert.True((DateTime.Now - start).TotalSeconds < 10);
            }
        }

        [Fact]
        public void AsyncUploadReportsProgressAndCompletion()
        {
            string local = FtpServer.TempDirectory();
            File.WriteAllBytes(Path.Combine(local, "async.bin"), Data(500000));

            using (FTP ftp = FtpServer.Create())
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                FtpServer.FreshDirectory(ftp, "async");
                int progress = 0;
                TransferCompletedEventArgs completed = null;
                ftp.OverallProgressEvent += (s, e) => Interlocked.Increment(ref progress);
                ftp.TransferCompleteEvent += (s, e) => { completed = e; done.Set(); };

                ftp.UploadFileAsync(Path.Combine(local, "async.bin"), "async.bin", "mine");
                Assert.True(done.WaitOne(30000));

                Assert.Null(completed.LastException);
                Assert.Equal("mine", completed.CustomObject);
                Assert.True(progress > 0);
                Assert.False(ftp.AsyncInProgress);
                Assert.Equal(500000, ftp.GetFileSize("/async/async.bin"));
            }
        }

        [Fact]
        public void CancelStopsAThrottledDownload()
        {
            string local = FtpServer.TempDirectory();
            File.WriteAllBytes(Path.Combine(local, "slow.bin"), Data(400000));

            using (FTP ftp = FtpServer.Create())
            using (ManualResetEvent cancelled = new ManualResetEvent(false))
            {
                FtpServer.FreshDirectory(ftp, "cancel");
                ftp.UploadFile(Path.Combine(local, "slow.bin"), "slow.bin");

                ftp.KiloBytePerSecThrottle = 50;
                ftp.TransferCancelEvent += (s, e) => cancelled.Set();
                ftp.DownloadFileAsync(Path.Combine(local, "partial.bin"), "slow.bin");
                Thread.Sleep(1000);
                ftp.Cancel();

                Assert.True(cancelled.WaitOne(20000));
                for (int i = 0; i < 100 && ftp.AsyncInProgress; i++)
                    Thread.Sleep(100);
                Assert.True(new FileInfo(Path.Combine(local, "partial.bin")).Length < 400000);
            }
        }

        [Fact]
        public void ThrottleLimitsTheRate()
        {
            string local = FtpServer.TempDirectory();
            File.WriteAllBytes(Path.Combine(local, "rate.bin"), Data(200 * 1024));

            using (FTP ftp = FtpServer.Create())
            {
                ftp.Connect();
                FtpServer.FreshDirectory(ftp, "throttle");
                ftp.KiloBytePerSecThrottle = 100;
                DateTime start = DateTime.Now;
                ftp.UploadFile(Path.Combine(local, "rate.bin"), "rate.bin");
                Assert.True((DateTime.Now - start).TotalSeconds >= 1.5);
            }
        }

        [Fact]
        public void ResumesUploadsAndDownloads()
        {
            string local = FtpServer.TempDirectory();
            byte[] data = Data(100000);
            File.WriteAllBytes(Path.Combine(local, "full.bin"), data);

            using (FTP ftp = FtpServer.Create())
            {
                ftp.Connect();
                FtpServer.FreshDirectory(ftp, "resume");

                ftp.UploadStream(new MemoryStream(data, 0, 40000), "full.bin");
                ftp.ResumeUploadFile(Path.Combine(local, "full.bin"), "full.bin");
                Assert.Equal(100000, ftp.GetFileSize("full.bin"));

                File.WriteAllBytes(Path.Combine(local, "part.bin"), data.Take(30000).ToArray());
                ftp.ResumeDownloadFile(Path.Combine(local, "part.bin"), "full.bin");
                Assert.Equal(data, File.ReadAllBytes(Path.Combine(local, "part.bin")));
            }
        }

        [Fact]
        public void UploadFileUniqueNumbersTakenNames()
        {
            string local = FtpServer.TempDirectory();
            File.WriteAllText(Path.Combine(local, "u.txt"), "unique");

            using (FTP ftp = FtpServer.Create())
            {
                ftp.Connect();
                FtpServer.FreshDirectory(ftp, "unique");
                Assert.Equal("u.txt", ftp.UploadFileUnique(Path.Combine(local, "u.txt"), "u.txt"));
                Assert.Equal("[0]u.txt", ftp.UploadFileUnique(Path.Combine(local, "u.txt"), "u.txt"));
                Assert.Equal("[1]u.txt", ftp.UploadFileUnique(Path.Combine(local, "u.txt"), "u.txt"));
            }
        }

        [Fact]
        public void ChunkedDownloadFetchesOnlyTheChunk()
        {
            byte[] data = Data(50000);

            using (FTP ftp = FtpServer.Create())
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                ftp.Connect();
                FtpServer.FreshDirectory(ftp, "chunk");
                ftp.UploadStream(new MemoryStream(data), "chunk.bin");

                MemoryStream chunk = new MemoryStream();
                ftp.TransferCompleteEvent += (s, e) => done.Set();
                ftp.DownloadChunkAsync(chunk, "chunk.bin", 10000, 5000, null);
                Assert.True(done.WaitOne(20000));
                Assert.Equal(data.Skip(10000).Take(5000).ToArray(), chunk.ToArray());
            }
        }
    }
}

namespace Tests.Ftp
{
    public class RetryAndSiteToSiteTests
    {
        [Fact]
        public void FailedAsyncDownloadCanBeRetried()
        {
            string local = FtpServer.TempDirectory();
            using (FTP ftp = FtpServer.Create())
            using (System.Threading.AutoResetEvent done = new System.Threading.AutoResetEvent(false))
            {
                ftp.Connect();
                FtpServer.FreshDirectory(ftp, "retry");
                ftp.UploadStream(new System.IO.MemoryStream(System.Text.Encoding.ASCII.GetBytes("arrived")), "later.txt");
                SiteCommand(ftp, "SITE CHMOD 000 later.txt");

                TransferCompletedEventArgs completed = null;
                ftp.TransferCompleteEvent += (s, e) => { completed = e; done.Set(); };
                ftp.DownloadFileAsync(System.IO.Path.Combine(local, "later.txt"), "later.txt");
                Assert.True(done.WaitOne(20000));
                Assert.IsType<FtpException>(completed.LastException);

                SiteCommand(ftp, "SITE CHMOD 644 later.txt");
                completed.Retry();
                Assert.True(done.WaitOne(20000));
                Assert.Null(completed.LastException);
                Assert.Equal("arrived", System.IO.File.ReadAllText(System.IO.Path.Combine(local, "later.txt")));
            }
        }

        private static void SiteCommand(FTP ftp, string command)
        {
            // a plain FTP client on the side: the library has no SITE command
            using (System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient(FtpServer.Host, FtpServer.Port))
            {
                System.IO.StreamReader reader = new System.IO.StreamReader(client.GetStream());
                System.IO.StreamWriter writer = new System.IO.StreamWriter(client.GetStream()) { NewLine = "\r\n", AutoFlush = true };
                reader.ReadLine();
                foreach (string line in new[] { "USER " + FtpServer.User, "PASS " + FtpServer.Password, "CWD /retry", command, "QUIT" })
                {
                    writer.WriteLine(line);
                    string reply = reader.ReadLine();
                    Assert.True(reply.StartsWith("2") || reply.StartsWith("3"), reply);
                }
            }
        }

        [Fact]
        public void SiteToSiteCopiesBetweenSessions()
        {
            byte[] data = new byte[200000];
            new System.Random(7).NextBytes(data);
            using (FTP source = FtpServer.Create())
            using (FTP destination = FtpServer.Create())
            {
                source.Connect();
                destination.Connect();
                FtpServer.FreshDirectory(source, "s2s-from");
                FtpServer.FreshDirectory(destination, "s2s-to");
                source.UploadStream(new System.IO.MemoryStream(data), "file.bin");

                source.SiteToSiteTransferFile(destination, "file.bin", "copy.bin");

                System.IO.MemoryStream back = new System.IO.MemoryStream();
                destination.DownloadStream(back, "copy.bin");
                Assert.Equal(data, back.ToArray());
            }
        }
    }
}
