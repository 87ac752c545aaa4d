/*
 * Exercises link creation, lookup, request processing, status reporting and deletion against a
 * fresh database file and base folder built for each test. The constructor wires a
 * LinkTrackerDatabaseLogic into LinkLogic and points BaseDirectory at the temp folder, so bare
 * file names returned by NewFile resolve there, and Dispose removes the folder afterwards. Several
 * tests follow one cycle: create a link, read it back by its GUID with a request context, pass it
 * to ProcessLink, then read it again to see the counters and details the store kept. Request
 * contexts come from WebRequest objects built with a client IP, whose Status, Headers and Body
 * show the response.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using KellermanSoftware.NetLinkTracker;
using Xunit;

namespace Tests.LinkTracker
{
    /// <summary>
    /// The link tracker's jobs through LinkLogic over its SQLite store in a temp folder.
    /// </summary>
    public class LinkLogicTests : IDisposable
    {
        /// <summary>
        /// A GUID in format N makes the folder name unique, so tests running side by side do not
        /// share a database or files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "linktracker-" + Guid.NewGuid().ToString("N"));
        private readonly LinkLogic _logic;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with an empty store in
        /// its own folder.
        /// </summary>
        public LinkLogicTests()
        {
            // The folder has to exist before the database file and the test files are created in
            // it.
            Directory.CreateDirectory(_folder);
            _logic = new LinkLogic();
            _logic.DatabaseLogic = new LinkTrackerDatabaseLogic(Path.Combine(_folder, "links.db"));
            _logic.BaseDirectory = _folder;
        }

        public void Dispose()
        {
            // The recursive delete removes the database file and any files a test wrote; xUnit
            // calls Dispose after each test.
            Directory.Delete(_folder, true);
        }

        private string NewFile(string name, string text)
        {
            File.WriteAllText(Path.Combine(_folder, name), text);
            // Only the bare name is returned, because downloads are found relative to
            // BaseDirectory, as the missing-file case shows.
            return name;
        }

        [Fact]
        public void CreateLinkStoresLimitsAndChecksTheUrl()
        {
            // A local HttpListener answers the verification request that CreateLink sends when
            // VerifyUrls is set.
            using (var listener = new HttpListener())
            {
                int port = FreePort();
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                string method = null;
                // The thread records the HTTP method of the last request and answers 200 only for
                // the path /ok, 404 for anything else. Stopping the listener makes GetContext
                // throw, which ends the loop through the catch; IsBackground keeps the thread from
                // holding the process open.
                var server = new Thread(() =>
                {
                    while (listener.IsListening)
                    {
                        try
                        {
                            var context = listener.GetContext();
                            method = context.Request.HttpMethod;
                            context.Response.StatusCode = context.Request.Url.AbsolutePath == "/ok" ? 200 : 404;
                            context.Response.Close();
                        }
                        catch (Exception)
                        {
                            return;
                        }
                    }
                }) { IsBackground = true };
                server.Start();

                _logic.BaseUrl = "127.0.0.1:" + port;
                var parms = new LinkParms
                {
                    IsUrl = true, FilePathOrUrl = "/ok", VerifyUrls = true, Description = "doc", AlternateLinkId = 42, AlternateLinkText = "alt",
                    MaxRequests = 5, MaxRequestsPerDay = 4, MaxRequestsPerWeek = 3, MaxRequestsPerMonth = 2, MaxRequestsPerYear = 1, MaxIpAddresses = 6,
                    ExpirationDate = new DateTime(2100, 1, 2, 3, 4, 5)
                };
                var created = _logic.CreateLink(parms);
                // The check is made with a HEAD request, which the server thread records.
                Assert.Equal("HEAD", method);

                var link = _logic.GetLinkByGuid(new WebRequest("127.0.0.1").Context, created.LinkGuid);
                Assert.True(link.IsUrl);
                // 32 characters is a GUID written without hyphens, the same format N used below to
                // make a GUID that is not stored.
                Assert.Equal(32, link.LinkGuid.Length);
                // Values are compared as boxed objects, so each expected value must have the
                // property's type: AlternateLinkId is a long (42L) and the limits are ints; a
                // plain 42 would not equal a boxed long.
                Assert.Equal(new object[] { "/ok", "doc", 42L, "alt", 5, 4, 3, 2, 1, 6, new DateTime(2100, 1, 2, 3, 4, 5) },
                    new object[] { link.FilePathOrUrl, link.Description, link.AlternateLinkId, link.AlternateLinkText, link.MaxRequests, link.MaxRequestsPerDay,
                        link.MaxRequestsPerWeek, link.MaxRequestsPerMonth, link.MaxRequestsPerYear, link.MaxIpAddresses, link.ExpirationDate });
                // A URL link carries no file hash; only downloads get an MD5.
                Assert.Null(link.MD5);

                parms.FilePathOrUrl = "/missing";
                // A 404 from the server makes CreateLink throw WebException, and its message names
                // the full URL that was checked.
                var error = Assert.Throws<WebException>(() => _logic.CreateLink(parms));
                Assert.Contains("http://127.0.0.1:" + port + "/missing", error.Message);
                // Stopping the listener unblocks the server thread's GetContext so the thread
                // exits.
                listener.Stop();
            }
        }

        [Fact]
        public void CreateDownloadKeepsTheFileMd5AndRefusesWhatIsMissing()
        {
            var name = NewFile("setup.txt", "installer bytes");
            var link = _logic.CreateExpiringDownload(name, 3);

            using (var md5 = MD5.Create())
            {
                // BitConverter gives uppercase hex pairs joined by hyphens, such as 4A-0F;
                // removing the hyphens yields the 32-character form the link stores.
                Assert.Equal(BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(Path.Combine(_folder, name)))).Replace("-", null), link.MD5);
            }

            Assert.False(link.IsUrl);
            // Three days ahead is compared with two days from now, which leaves room for time
            // passing during the test.
            Assert.True(link.ExpirationDate > DateTime.Now.AddDays(2));
            // A non-expiring download stores a null ExpirationDate.
            Assert.Null(_logic.CreateNonExpiringDownload(name).ExpirationDate);
            // A name absent from BaseDirectory fails with FileNotFoundException and no link is
            // made.
            Assert.Throws<FileNotFoundException>(() => _logic.CreateNonExpiringDownload("nothere.txt"));
            // A LinkParms with only FilePathOrUrl set, and IsUrl left false, is expected to be
            // rejected with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => _logic.CreateLink(new LinkParms { FilePathOrUrl = name }));
        }

        [Fact]
        public void LinksAreFoundByGuidOrAlternateId()
        {
            var context = new WebRequest("127.0.0.1").Context;
            var first = _logic.CreateLink(new LinkParms { IsUrl = true, FilePathOrUrl = "http://a.example/1", AlternateLinkId = 7 });
            // Two links share alternate ID 7 and one has 8, so the lookup must return exactly the
            // first two.
            _logic.CreateLink(new LinkParms { IsUrl = true, FilePathOrUrl = "http://a.example/2", AlternateLinkId = 7 });
            _logic.CreateLink(new LinkParms { IsUrl = true, FilePathOrUrl = "http://a.example/3", AlternateLinkId = 8 });

            var links = _logic.GetTrackedLinksByAlternateLinkId(context, 7);
            // Sorting the URLs makes the comparison independent of the order the lookup returns.
            Assert.Equal(new[] { "http://a.example/1", "http://a.example/2" }, links.Select(o => o.FilePathOrUrl).OrderBy(o => o));
            // Each returned link is expected to carry one detail record, for the IP of the context
            // passed in.
            Assert.All(links, o => Assert.Equal("127.0.0.1", o.TrackedLinkDetails.Single().IpAddress));
            Assert.Equal("http://a.example/1", _logic.GetLinkByGuid(context, first.LinkGuid).FilePathOrUrl);
            // A GUID that was never stored yields null, not an exception.
            Assert.Null(_logic.GetLinkByGuid(context, Guid.NewGuid().ToString("N")));
        }

        [Fact]
        public void PeriodCountersResetWhenTheLastRequestIsOld()
        {
            var created = _logic.CreateNonExpiringUrl("http://a.example/");
            var link = _logic.GetLinkByGuid(new WebRequest("127.0.0.1").Context, created.LinkGuid);
            // One request sets the total and all four period counters to 1.
            _logic.ProcessLink(new WebRequest("127.0.0.1").Context, link);

            link = _logic.GetLinkByGuid(new WebRequest("127.0.0.1").Context, created.LinkGuid);
            Assert.Equal(new[] { 1, 1, 1, 1, 1 }, new[] { link.RequestCount, link.RequestsToday, link.RequestsThisWeek, link.RequestsThisMonth, link.RequestsThisYear });

            // Moves LastRequest to one minute before the Monday that starts the current week.
            // (DayOfWeek + 6) % 7 counts days since Monday: on a Wednesday (3) it is 2, so Today
            // minus 2 days is Monday midnight and minus a minute is Sunday 23:59; on a Sunday (0)
            // it is 6. Reading back should then show today and this-week counters at 0 while the
            // total stays 1. Month and year are not checked because that Sunday can fall in the
            // current month.
            link.LastRequest = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7)).AddMinutes(-1);
            // Saving through the database logic changes LastRequest without counting a request.
            _logic.DatabaseLogic.SaveTrackedLink(link);
            link = _logic.GetLinkByGuid(new WebRequest("127.0.0.1").Context, created.LinkGuid);
            Assert.Equal(new[] { 1, 0, 0 }, new[] { link.RequestCount, link.RequestsToday, link.RequestsThisWeek });

            // A year back puts the last request in an earlier day, week, month and year, so all
            // four period counters read 0 while RequestCount keeps its value.
            link.LastRequest = DateTime.Now.AddYears(-1);
            _logic.DatabaseLogic.SaveTrackedLink(link);
            link = _logic.GetLinkByGuid(new WebRequest("127.0.0.1").Context, created.LinkGuid);
            Assert.Equal(new[] { 1, 0, 0, 0, 0 }, new[] { link.RequestCount, link.RequestsToday, link.RequestsThisWeek, link.RequestsThisMonth, link.RequestsThisYear });
        }

        [Fact]
        public void ProcessUrlCountsEachIpAndRedirects()
        {
            var created = _logic.CreateNonExpiringUrl("http://a.example/page");
            // The repeated IP checks that the same visitor adds requests without adding a new IP.
            foreach (var ip in new[] { "192.0.2.1", "192.0.2.1", "192.0.2.2" })
            {
                var request = new WebRequest(ip);
                _logic.ProcessLink(request.Context, _logic.GetLinkByGuid(request.Context, created.LinkGuid));
                // A URL link answers with a 302 redirect whose Location is the stored URL.
                Assert.Equal(302, request.Status);
                Assert.Equal("http://a.example/page", request.Headers["Location"]);
            }

            var link = _logic.GetLinkByGuid(new WebRequest("192.0.2.1").Context, created.LinkGuid);
            Assert.Equal(3, link.RequestCount);
            // Three requests from two distinct IPs give RequestCount 3 and IpAddressCount 2.
            Assert.Equal(2, link.IpAddressCount);
            // The link was read with the first IP's context, so its single detail is that IP,
            // which made 2 of the 3 requests.
            Assert.Equal(2, link.TrackedLinkDetails.Single().RequestCount);
            Assert.NotNull(link.FirstRequest);
        }

        [Fact]
        public void ProcessDownloadStreamsTheFileAsAttachment()
        {
            var created = _logic.CreateNonExpiringDownload(NewFile("report.csv", "a,b\n1,2\n"));
            var request = new WebRequest("127.0.0.1");
            _logic.ProcessLink(request.Context, _logic.GetLinkByGuid(request.Context, created.LinkGuid));

            // The response body holds the file's bytes unchanged.
            Assert.Equal("a,b\n1,2\n", System.Text.Encoding.ASCII.GetString(request.Body.ToArray()));
            Assert.Equal("attachment; filename=\"report.csv\"", request.Headers["Content-Disposition"]);
            Assert.Equal("application/octet-stream", request.Headers["Content-Type"]);

            // A second visitor downloads while another still reads the file.
            using (File.OpenRead(Path.Combine(_folder, "report.csv")))
            {
                // File.OpenRead shares the file for reading only, so this second download succeeds
                // only if the logic opens the file without asking for write access.
                var second = new WebRequest("127.0.0.2");
                _logic.ProcessLink(second.Context, _logic.GetLinkByGuid(second.Context, created.LinkGuid));
                Assert.Equal("a,b\n1,2\n", System.Text.Encoding.ASCII.GetString(second.Body.ToArray()));
            }
        }

        [Fact]
        public void StatusNamesTheLimitReached()
        {
            // MaxRequests 2 and MaxRequestsPerDay 1 let one request reach the daily limit and a
            // second reach the total.
            var link = _logic.CreateLink(new LinkParms { IsUrl = true, FilePathOrUrl = "http://a.example/", MaxRequests = 2, MaxRequestsPerDay = 1 });
            Assert.Equal(LinkStatus.Active, _logic.CheckLinkStatus(link));
            Assert.Equal("The link is active", _logic.GetFriendlyStatus(link));

            // After one request the daily count 1 meets its limit while the total 1 is still under
            // 2, so only the daily status applies.
            _logic.ProcessLink(Local(), _logic.GetLinkByGuid(Local(), link.LinkGuid));
            link = _logic.GetLinkByGuid(Local(), link.LinkGuid);
            Assert.Equal(LinkStatus.ExceededRequestsPerDayLimit, _logic.CheckLinkStatus(link));
            Assert.Contains("maximum of 1 requests per day", _logic.GetFriendlyStatus(link));

            // Both limits are reached after this request and the expected status is
            // ExceededRequestLimit, so the total limit is reported ahead of the daily one; the
            // total can only be 2 if ProcessLink still counted this request.
            _logic.ProcessLink(Local(), link);
            Assert.Equal(LinkStatus.ExceededRequestLimit, _logic.CheckLinkStatus(_logic.GetLinkByGuid(Local(), link.LinkGuid)));

            var ips = _logic.CreateLink(new LinkParms { IsUrl = true, FilePathOrUrl = "http://a.example/", MaxIpAddresses = 1 });
            _logic.ProcessLink(Local(), _logic.GetLinkByGuid(Local(), ips.LinkGuid));
            // One IP on a link with MaxIpAddresses 1 reaches the IP limit.
            Assert.Contains("maximum of 1 IP Addresses", _logic.GetFriendlyStatus(_logic.GetLinkByGuid(Local(), ips.LinkGuid)));

            // A negative day count puts the expiration date in the past.
            var expired = _logic.CreateExpiringUrl("http://a.example/", -1);
            Assert.Equal(LinkStatus.Expired, _logic.CheckLinkStatus(expired));
            Assert.Contains("The last day to request the link was", _logic.GetFriendlyStatus(expired));
            // A null link, as a lookup by an unknown GUID returns, is reported as expired.
            Assert.Equal("The link is expired.", _logic.GetFriendlyStatus(null));

            var file = _logic.CreateNonExpiringDownload(NewFile("gone.txt", "x"));
            File.Delete(Path.Combine(_folder, "gone.txt"));
            // The file is deleted after its link was made, so the status check reads the file's
            // presence when it runs.
            Assert.Equal(LinkStatus.FileNotFound, _logic.CheckLinkStatus(file));
        }

        [Fact]
        public void DeleteRemovesOneLinkOrTheExpiredOnes()
        {
            var context = new WebRequest("127.0.0.1").Context;
            var kept = _logic.CreateExpiringUrl("http://a.example/kept", 5);
            var expired = _logic.CreateExpiringUrl("http://a.example/old", -1);
            var never = _logic.CreateNonExpiringUrl("http://a.example/never");
            // Processing the expired link gives it request history, so deletion is shown to remove
            // a link that has tracked details.
            _logic.ProcessLink(context, _logic.GetLinkByGuid(context, expired.LinkGuid));

            // Only the link dated in the past is deleted: the future one and the one without an
            // expiration date stay, so 1 is returned.
            Assert.Equal(1, _logic.DeleteExpiredLinks());
            Assert.Null(_logic.GetLinkByGuid(context, expired.LinkGuid));
            Assert.NotNull(_logic.GetLinkByGuid(context, kept.LinkGuid));

            // DeleteLink removes only the given link, leaving the others.
            _logic.DeleteLink(never);
            Assert.Null(_logic.GetLinkByGuid(context, never.LinkGuid));
            Assert.NotNull(_logic.GetLinkByGuid(context, kept.LinkGuid));
        }

        private static System.Web.HttpContext Local()
        {
            return new WebRequest("127.0.0.1").Context;
        }

        private static int FreePort()
        {
            // Binding to port 0 lets the OS pick a free port; it is read back and released for the
            // HttpListener to use.
            var socket = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }
    }
}
