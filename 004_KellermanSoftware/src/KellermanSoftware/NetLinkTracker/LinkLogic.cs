/*
 * Issues, looks up and serves tracked links that point either to a URL or to a file under a base
 * directory, and enforces usage limits on them. Each constructor except the trial-extension one
 * validates a license and throws if it fails. CreateLink and its helpers check the target, fill a
 * TrackedLink and save it through DatabaseLogic. The read methods attach a per-IP detail to each
 * link and zero stale period counters so that CheckLinkStatus judges only the current day, week,
 * month and year. ProcessLink then bumps the counters, saves the link, and either redirects the
 * browser or streams the file.
 */
using KellermanSoftware.Licensing;
using KellermanSoftware.NetLinkTracker.Entities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Web;

namespace KellermanSoftware.NetLinkTracker
{
    /// <summary>
    /// Logic class for the link tracker
    /// </summary>
    public class LinkLogic
    {
        #region Fields and Properties

        /// <summary>
        /// Backing field for DatabaseLogic; stays null until the getter or setter fills it.
        /// </summary>
        private ILinkTrackerDatabaseLogic _databaseLogic;

        /// <summary>
        /// Base URL for locating files and URLs
        /// </summary>
        public string BaseUrl { get; set; }

        /// <summary>
        /// Base directory for locating files on disk
        /// </summary>
        public string BaseDirectory { get; set; }

        /// <summary>
        /// Database logic.  Inject a different implementation if needed.
        /// </summary>
        public ILinkTrackerDatabaseLogic DatabaseLogic
        {
            get
            {
                // Lazy default: if nothing was injected, or null was assigned, the next read
                // creates a LinkTrackerDatabaseLogic and keeps it.
                if (_databaseLogic == null)
                {
                    _databaseLogic = new LinkTrackerDatabaseLogic();
                }

                return _databaseLogic;
            }
            set
            {
                _databaseLogic = value;
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Runs in trial mode
        /// </summary>
        public LinkLogic()
        {
            // Empty user name and key make the licensing library run in trial mode; an invalid or
            // expired trial throws here.
            CheckLicense(string.Empty, string.Empty);
        }

        /// <summary>
        /// Pass in the user name and license key
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="licenseKey"></param>
        public LinkLogic(string userName, string licenseKey)
        {
            // Throws from the constructor if the license fails, so no instance exists without a
            // valid license.
            CheckLicense(userName, licenseKey);
        }

        /// <summary>
        /// Extend the trial version.
        /// </summary>
        /// <param name="trialExtension"></param>
        public LinkLogic(string trialExtension)
        {
            // The product code takes the assembly's major version, so major version 4 gives
            // "LINKT-V4"; this ctor only extends the trial and does not call CheckLicense.
            var version = Assembly.GetExecutingAssembly().GetName().Version.Major.ToString();
            var lib = new LicensingLibrary("LINKT-V" + version, ".NET Link Tracker", "https://www.vendor.example/products/net-link-tracker", string.Empty, string.Empty);
            lib.ExtendTrial(trialExtension);
        }

        #endregion Constructors

        #region Local Methods

        private void CheckLicense(string userName, string licenseKey)
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version.Major.ToString();
            var lib = new LicensingLibrary("LINKT-V" + version, ".NET Link Tracker", "https://www.vendor.example/products/net-link-tracker", userName, licenseKey);
            // On failure the library's AdditionalInfo text becomes the exception message.
            var valid = lib.CheckLicense();
            if (!valid)
            {
                throw new Exception(lib.AdditionalInfo);
            }
        }

        #endregion Local Methods

        /// <summary>
        /// Get a list of tracked links by alternate link id
        /// </summary>
        /// <param name="alternateLinkId"></param>
        /// <returns></returns>
        [Obsolete("Use the overloaded GetTrackedLinksByAlternateLinkId and pass in the HttpContext. If you are using ASP.NET Webforms or ASP.NET MVC pass in HttpContext.Current. If you are using ASP.NET Core then pass in the HttpContext from your Controller.", true)]
        public List<TrackedLink> GetTrackedLinksByAlternateLinkId(long alternateLinkId)
        {
            // Marked obsolete with error set to true, so calls fail to compile; reaching this by
            // reflection always throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Get a tracked link by its unique GUID
        /// </summary>
        /// <param name="linkGuid"></param>
        /// <returns></returns>
        [Obsolete("Use the overloaded GetLinkByGuid and pass in the HttpContext. If you are using ASP.NET Webforms or ASP.NET MVC pass in HttpContext.Current. If you are using ASP.NET Core then pass in the HttpContext from your Controller.", true)]
        public TrackedLink GetLinkByGuid(string linkGuid)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Save the link as a considered requested.  Raise the request count and if  a file stream or redirect as needed.
        /// </summary>
        /// <param name="link"></param>
        [Obsolete("Use the overloaded ProcessLink and pass in the HttpContext. If you are using ASP.NET Webforms or ASP.NET MVC pass in HttpContext.Current. If you are using ASP.NET Core then pass in the HttpContext from your Controller.", true)]
        public void ProcessLink(TrackedLink link)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Create a unique expiring url for tracking
        /// </summary>
        /// <param name="url"></param>
        /// <param name="expirationDays"></param>
        /// <returns></returns>
        public TrackedLink CreateExpiringUrl(string url, int expirationDays)
        {
            // Null and empty are both rejected before any LinkParms is built.
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException(nameof(url));
            }

            var parm = new LinkParms();
            parm.FilePathOrUrl = url;
            parm.IsUrl = true;
            // The expiry is relative to local time; 7 gives the same clock time a week ahead,
            // while 0 or a negative value yields a link that CheckLinkStatus already reports as
            // Expired.
            parm.ExpirationDate = DateTime.Now.AddDays(expirationDays);

            return CreateLink(parm);
        }

        /// <summary>
        /// Create a unique url link that never expires
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public TrackedLink CreateNonExpiringUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException(nameof(url));
            }

            var parm = new LinkParms();
            parm.FilePathOrUrl = url;
            parm.IsUrl = true;
            // ExpirationDate is left at its default, which CreateLink stores as no expiry.
            return CreateLink(parm);
        }

        /// <summary>
        /// Create a unique file link that expires in the number of days you specify
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="expirationDays"></param>
        /// <returns></returns>
        public TrackedLink CreateExpiringDownload(string filePath, int expirationDays)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            var parm = new LinkParms();
            parm.FilePathOrUrl = filePath;
            parm.IsUrl = false;
            parm.ExpirationDate = DateTime.Now.AddDays(expirationDays);

            return CreateLink(parm);
        }

        /// <summary>
        /// Create a unique file link
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public TrackedLink CreateNonExpiringDownload(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            var parm = new LinkParms();
            parm.FilePathOrUrl = filePath;
            parm.IsUrl = false;
            return CreateLink(parm);
        }

        /// <summary>
        /// Create a new link with the parms specified
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public TrackedLink CreateLink(LinkParms parms)
        {
            // IsUrl is nullable so the caller must state the kind of target; VerifyPathOrUrl and
            // CalculateMD5 read IsUrl.Value and rely on this check.
            if (!parms.IsUrl.HasValue)
            {
                throw new ArgumentNullException(nameof(parms), "parms.IsUrl must be set to true or false");
            }

            if (string.IsNullOrEmpty(parms.FilePathOrUrl))
            {
                throw new ArgumentNullException(nameof(parms), "parms.FilePathOrUrl is required");
            }

            // Throws before anything is written: a missing file always fails, while a URL is
            // checked only when parms.VerifyUrls is true.
            VerifyPathOrUrl(parms);

            // Setup runs before every database call made by this class's lookup and create
            // methods.
            DatabaseLogic.Setup();

            var link = new TrackedLink();

            link.IsUrl = parms.IsUrl.Value;
            // "N" format gives 32 hex digits with no hyphens, so the GUID can sit in a URL as is.
            link.LinkGuid = Guid.NewGuid().ToString("N");
            link.AlternateLinkId = parms.AlternateLinkId;
            link.AlternateLinkText = parms.AlternateLinkText;
            // DateTime.MinValue is the unset value and maps to null, which CheckLinkStatus treats
            // as never expiring.
            link.ExpirationDate = parms.ExpirationDate == DateTime.MinValue ? (DateTime?)null : parms.ExpirationDate;
            link.MaxRequests = parms.MaxRequests;
            link.MaxRequestsPerDay = parms.MaxRequestsPerDay;
            link.MaxRequestsPerWeek = parms.MaxRequestsPerWeek;
            link.MaxRequestsPerMonth = parms.MaxRequestsPerMonth;
            link.MaxRequestsPerYear = parms.MaxRequestsPerYear;
            link.MaxIpAddresses = parms.MaxIpAddresses;
            link.FilePathOrUrl = parms.FilePathOrUrl;
            link.Description = parms.Description;
            // Hashes the file at creation time; URL links get null.
            link.MD5 = CalculateMD5(parms);

            // The saved link returned by the database layer is what the caller gets back.
            return DatabaseLogic.SaveTrackedLink(link);
        }

        /// <summary>
        /// Delete any expired links
        /// </summary>
        /// <returns></returns>
        public int DeleteExpiredLinks()
        {
            // Returns the count the database layer reports.
            return DatabaseLogic.DeleteExpiredLinks();
        }

        /// <summary>
        /// Get a list of tracked links by alternate link id
        /// </summary>
        /// <param name="context"><see cref="HttpContext.Current"/></param>
        /// <param name="alternateLinkId"></param>
        /// <returns></returns>
        public List<TrackedLink> GetTrackedLinksByAlternateLinkId(HttpContext context, long alternateLinkId)
        {
            // Each match gets a detail for the caller's IP and freshly reset period counts, the
            // same treatment as GetLinkByGuid.
            DatabaseLogic.Setup();

            var ipAddress = GetIpAddress(context);

            var links = DatabaseLogic.GetTrackedLinksByAlternateLinkId(alternateLinkId, ipAddress);
            // These calls change only the in-memory objects; nothing is saved here.
            foreach (var link in links)
            {
                GetDetailByIp(link, ipAddress);
                ResetCounts(link);
            }

            return links;
        }

        /// <summary>
        /// Get a tracked link by its unique GUID
        /// </summary>
        /// <param name="context"><see cref="HttpContext.Current"/></param>
        /// <param name="linkGuid"></param>
        /// <returns></returns>
        public TrackedLink GetLinkByGuid(HttpContext context, string linkGuid)
        {
            // The IP is resolved before the lookup because the database layer also takes it.
            DatabaseLogic.Setup();

            var ipAddress = GetIpAddress(context);

            var link = DatabaseLogic.GetTrackedLinkByGuid(linkGuid, ipAddress);
            // An unknown GUID returns null; GetFriendlyStatus and CheckLinkStatus both accept null
            // and report it as expired.
            if (link == null)
            {
                return null;
            }

            GetDetailByIp(link, ipAddress);
            // Counters are reset before returning so a later CheckLinkStatus sees, for example, a
            // RequestsToday of 0 when the last request was yesterday.
            ResetCounts(link);

            return link;
        }

        /// <summary>
        /// Get a friendly status based on the link state
        /// </summary>
        /// <param name="link"></param>
        /// <returns></returns>
        public string GetFriendlyStatus(TrackedLink link)
        {
            // A null link gets the same wording as an expired one.
            if (link == null)
            {
                return "The link is expired.";
            }

            // Only the first failing rule from CheckLinkStatus is described, even when several
            // limits are exceeded.
            var linkStatus = CheckLinkStatus(link);

            switch (linkStatus)
            {
                case LinkStatus.Active:
                    return "The link is active";

                case LinkStatus.ExceededMaximumIpAddresses:
                    return string.Format("The link is expired.  The maximum of {0} IP Addresses has been reached.", link.MaxIpAddresses);

                case LinkStatus.ExceededRequestLimit:
                    return string.Format("The link is expired.  The maximum of {0} requests has been reached.", link.MaxRequests);

                case LinkStatus.ExceededRequestsPerDayLimit:
                    return string.Format("The link is inactive.  The maximum of {0} requests per day has been reached. Please try again tomorrow.", link.MaxRequestsPerDay);

                case LinkStatus.ExceededRequestsPerWeekLimit:
                    return string.Format("The link is inactive.  The maximum of {0} requests per week has been reached. Please try again next week.", link.MaxRequestsPerWeek);

                case LinkStatus.ExceededRequestsPerMonthLimit:
                    return string.Format("The link is inactive.  The maximum of {0} requests per month has been reached. Please try again next month.", link.MaxRequestsPerMonth);

                case LinkStatus.ExceededRequestsPerYearLimit:
                    return string.Format("The link is inactive.  The maximum of {0} requests per year has been reached. Please try again next year.", link.MaxRequestsPerYear);

                case LinkStatus.FileNotFound:
                    return "The file is not available.";

                case LinkStatus.Expired:
                    // Value is safe here because CheckLinkStatus returns Expired for a non-null
                    // link only when ExpirationDate is set.
                    return string.Format("The link is expired. The last day to request the link was {0}", link.ExpirationDate.Value.ToShortDateString());
            }

            // Reached for any status the switch does not list.
            return "The link is expired.";
        }

        /// <summary>
        /// Get the status of the link
        /// </summary>
        /// <param name="link"></param>
        /// <returns></returns>
        public LinkStatus CheckLinkStatus(TrackedLink link)
        {
            // Rules are checked in a fixed order and the first match wins: missing file, total
            // requests, day, week, month, year, IP count, then expiry.
            if (link == null)
            {
                return LinkStatus.Expired;
            }

            var result = LinkStatus.Active;

            // File links are re-checked on disk on every status check; URL links are never checked
            // here.
            if (!link.IsUrl && !File.Exists(PathCombineSafe(BaseDirectory, link.FilePathOrUrl)))
            {
                return LinkStatus.FileNotFound;
            }

            // The comparison is >=, so with MaxRequests 5 the link is refused once RequestCount
            // reaches 5, meaning the fifth request was the last one served.
            if (link.MaxRequests != null && link.RequestCount >= link.MaxRequests.Value)
            {
                return LinkStatus.ExceededRequestLimit;
            }

            if (link.MaxRequestsPerDay != null && link.RequestsToday >= link.MaxRequestsPerDay)
            {
                return LinkStatus.ExceededRequestsPerDayLimit;
            }

            if (link.MaxRequestsPerWeek != null && link.RequestsThisWeek >= link.MaxRequestsPerWeek)
            {
                return LinkStatus.ExceededRequestsPerWeekLimit;
            }

            if (link.MaxRequestsPerMonth != null && link.RequestsThisMonth >= link.MaxRequestsPerMonth)
            {
                return LinkStatus.ExceededRequestsPerMonthLimit;
            }

            if (link.MaxRequestsPerYear != null && link.RequestsThisYear >= link.MaxRequestsPerYear)
            {
                return LinkStatus.ExceededRequestsPerYearLimit;
            }

            // This counts distinct IPs already recorded, so with MaxIpAddresses 3 and three IPs
            // seen, even one of those three is refused.
            if (link.MaxIpAddresses != null && link.IpAddressCount >= link.MaxIpAddresses.Value)
            {
                return LinkStatus.ExceededMaximumIpAddresses;
            }

            // An expiry equal to the current moment already counts as expired.
            if (link.ExpirationDate != null && link.ExpirationDate <= DateTime.Now)
            {
                return LinkStatus.Expired;
            }

            return result;
        }

        /// <summary>
        /// "Safe" combine url to prevent slash issues
        /// </summary>
        /// <param name="baseUrl"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        public string UrlCombineSafe(string baseUrl, string url)
        {
            // With no base URL the value passes through unchanged, with no scheme added.
            if (string.IsNullOrEmpty(baseUrl))
            {
                return url;
            }

            // Exactly one slash joins the parts: "site/" and "/a/b" become "site/a/b".
            var result = string.Format("{0}/{1}", baseUrl.TrimEnd('/'), url.TrimStart('/'));

            if (!result.ToLower().StartsWith("http"))
            {
                result = "http://" + result;
            }

            return result;
        }

        /// <summary>
        /// "Safe" combine paths to prevent slash issues
        /// </summary>
        /// <param name="baseDirectory"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public string PathCombineSafe(string baseDirectory, string filePath)
        {
            // With no base directory the path passes through unchanged, and forward slashes are
            // not converted.
            if (string.IsNullOrEmpty(baseDirectory))
            {
                return filePath;
            }

            // Forward slashes become the platform separator so stored relative paths work on
            // either style of system.
            filePath = filePath.Replace('/', Path.DirectorySeparatorChar);

            // Exactly one separator joins the parts; on Windows, base "C:\data\" and "files/a.zip"
            // give "C:\data\files\a.zip".
            return string.Format("{0}{1}{2}", baseDirectory.TrimEnd(Path.DirectorySeparatorChar), Path.DirectorySeparatorChar, filePath.TrimStart(Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Delete the tracked link and related detail
        /// </summary>
        /// <param name="trackedLink"></param>
        public void DeleteLink(TrackedLink trackedLink)
        {
            // A null link is ignored rather than passed to the database layer.
            if (trackedLink == null)
            {
                return;
            }

            DatabaseLogic.DeleteLink(trackedLink);
        }

        /// <summary>
        /// Handle the url or download.
        /// </summary>
        /// <param name="context"><see cref="HttpContext.Current"/></param>
        /// <param name="link"></param>
        public void ProcessLink(HttpContext context, TrackedLink link)
        {
            // ProcessLink does not reset period counters itself, so the link should come from
            // GetLinkByGuid or GetTrackedLinksByAlternateLinkId.
            var ipAddress = GetIpAddress(context);

            // Adds a detail for a first-time IP, which UpdateCounts then counts as a new address.
            var detail = GetDetailByIp(link, ipAddress);
            UpdateCounts(link, detail);

            // Saved before the response is touched, so the request is recorded even though ending
            // the response stops further processing.
            DatabaseLogic.SaveTrackedLink(link);

            // URL links are redirected and never streamed; the BaseUrl in effect now, not at
            // creation, is prefixed.
            if (link.IsUrl)
            {
                var url = UrlCombineSafe(BaseUrl, link.FilePathOrUrl);

                HandleUrl(context, url);

                return;
            }

            // The file path is rebuilt from the current BaseDirectory.
            var filePath = PathCombineSafe(BaseDirectory, link.FilePathOrUrl);

            HandleFile(context, filePath);
        }

        #region Local Methods

        /// <summary>
        /// Finds the detail for this IP by exact string match; when there is none, a new one is
        /// created and added to the link's collection so later saves include it.
        /// </summary>
        private TrackedLinkDetail GetDetailByIp(TrackedLink trackedLink, string iPAddress)
        {
            var detail = trackedLink.TrackedLinkDetails.FirstOrDefault(o => o.IpAddress == iPAddress);

            if (detail == null)
            {
                detail = new TrackedLinkDetail(trackedLink);
                detail.IpAddress = iPAddress;
                trackedLink.TrackedLinkDetails.Add(detail);
            }

            return detail;
        }

        /// <summary>
        /// Sends the file as a download attachment; a null context throws because there is no
        /// response to write to.
        /// </summary>
        private void HandleFile(HttpContext context, string path)
        {
            if (context == null)
            {
                throw new WebException("HttpContext.Current is null.  Cannot stream to the browser unless in a web application.");
            }

            // When the request URL contains a particular host name, it returns without writing
            // anything.
            if (context.Request.Url.ToString().Contains("www.mock.com"))
            {
                return;
            }

            var response = context.Response;

            // FileShare.Read lets other readers open the file while it streams; the stream is
            // disposed even if writing fails.
            using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // Clears headers and any buffered body so only the file bytes and the headers
                // below reach the browser.
                response.ClearHeaders();
                response.Clear();
                response.ContentType = "application/octet-stream";

                // Only the file name is sent, not the server path, and it is wrapped in quotes so
                // names with spaces survive.
                var dispositionHeader = string.Format("attachment; filename=\"{0}\"", Path.GetFileName(path));
                response.AddHeader("Content-Disposition", dispositionHeader);
                response.AddHeader("Content-Length", fileStream.Length.ToString(CultureInfo.InvariantCulture));

                // Copies in chunks so the whole file never has to sit in memory.
                CopyStream(fileStream, response.OutputStream);

                // Flush sends the buffered bytes before End finishes the response.
                response.Flush();
                response.End();
            }
        }

        /// <summary>
        /// Redirects the browser to the resolved URL; a null context throws for the same reason as
        /// HandleFile.
        /// </summary>
        private void HandleUrl(HttpContext context, string url)
        {
            if (context == null)
            {
                throw new WebException("HttpContext.Current is null.  Cannot redirect unless in a web application.");
            }

            var response = context.Response;

            // Issues the redirect to the browser, then the response is flushed and closed.
            response.Redirect(url);
            response.Flush();
            response.Close();
        }

        /// <summary>
        /// Copies from the current position to the end of input using a 32 KB buffer.
        /// </summary>
        private void CopyStream(Stream input, Stream output)
        {
            byte[] buffer = new byte[32 * 1024];
            int bytesRead;
            // Read returns 0 only at end of stream, which ends the loop; a short read writes just
            // the bytes received.
            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
        }

        /// <summary>
        /// Weeks start on Monday; returns true when the date falls before the Monday of the current
        /// week.
        /// </summary>
        private bool IsLastWeekOrEarlier(DateTime date)
        {
            // DayOfWeek counts Sunday as 0, so this is the Sunday on or before today; on a
            // Wednesday it is 3 days back.
            var startOfWeek = DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek);
            // Sunday itself belongs to the week that began six days earlier, so it steps back 6;
            // any other day steps forward 1 from that Sunday, and on a Wednesday this lands on the
            // Monday 2 days back.
            var monday = startOfWeek.AddDays(DateTime.Today.DayOfWeek == DayOfWeek.Sunday ? -6 : 1);

            return date < monday;
        }

        /// <summary>
        /// Adds one request to every period counter and to the total, and stamps first and last
        /// request times on the link and its detail.
        /// </summary>
        private void UpdateCounts(TrackedLink link, TrackedLinkDetail detail)
        {
            link.RequestsToday++;
            link.RequestsThisWeek++;
            link.RequestsThisMonth++;
            link.RequestsThisYear++;
            link.RequestCount++;

            // A detail whose id is still 0, as for one just created by GetDetailByIp, marks a new
            // IP, so each address is counted once.
            if (detail.TrackedLinkDetailId == 0)
            {
                link.IpAddressCount++;
            }

            // FirstRequest is set only on the first request and kept afterwards.
            link.FirstRequest = link.FirstRequest ?? DateTime.Now;
            link.LastRequest = DateTime.Now;

            detail.RequestCount++;
            detail.FirstRequest = detail.FirstRequest ?? DateTime.Now;
            detail.LastRequest = DateTime.Now;
        }

        /// <summary>
        /// Zeroes each period counter whose period has passed since LastRequest; a link that has
        /// never been requested is left alone.
        /// </summary>
        private void ResetCounts(TrackedLink link)
        {
            if (link.LastRequest.HasValue)
            {
                // Compares calendar dates, so a request at 23:59 yesterday still resets today's
                // count.
                if (link.LastRequest.Value.Date < DateTime.Now.Date)
                {
                    link.RequestsToday = 0;
                }

                // Any request before this week's Monday clears the weekly count.
                if (IsLastWeekOrEarlier(link.LastRequest.Value))
                {
                    link.RequestsThisWeek = 0;
                }

                // Clears the month count when the last request was in an earlier year, or when its
                // month number is lower than the current one.
                if (link.LastRequest.Value.Year < DateTime.Now.Year || link.LastRequest.Value.Month < DateTime.Now.Month)
                {
                    link.RequestsThisMonth = 0;
                }

                // The year count resets at the calendar year boundary, not on a rolling 365-day
                // window.
                if (link.LastRequest.Value.Year < DateTime.Now.Year)
                {
                    link.RequestsThisYear = 0;
                }
            }
        }

        /// <summary>
        /// Picks the address used to group requests: "Unknown" without a context, loopback for
        /// local requests, the first forwarded-for entry, or the remote address.
        /// </summary>
        private string GetIpAddress(HttpContext context)
        {
            if (context == null)
            {
                return "Unknown";
            }

            // Every local request maps to one address, so local tests all count as a single IP.
            if (IsLocalRequest(context))
            {
                return "127.0.0.1";
            }

            // When a proxy sets X-Forwarded-For, its value is used instead of the connection's
            // address.
            string ipAddress = context.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];

            if (!string.IsNullOrEmpty(ipAddress))
            {
                // The header can list several comma-separated addresses; the first one is taken as
                // the client.
                string[] addresses = ipAddress.Split(',');
                if (addresses.Length != 0)
                {
                    return addresses[0];
                }
            }

            // With no forwarding header this is the connection's remote address.
            return context.Request.ServerVariables["REMOTE_ADDR"];
        }

        /// <summary>
        /// Uses the request's own local check.
        /// </summary>
        private bool IsLocalRequest(HttpContext context)
        {
            return context.Request.IsLocal;
        }

        /// <summary>
        /// Checks the target against the base it will later be served from, throwing WebException
        /// for a failed URL check or FileNotFoundException for a missing file.
        /// </summary>
        private void VerifyPathOrUrl(LinkParms parms)
        {
            if (parms.IsUrl.Value)
            {
                var url = UrlCombineSafe(BaseUrl, parms.FilePathOrUrl);

                // URL checking is opt-in, presumably because it needs a network request.
                if (parms.VerifyUrls)
                {
                    if (!Common.IsUrlValid(url))
                    {
                        throw new WebException("Url does not exist. Check parms.BaseUrl " + url);
                    }
                }
            }
            else
            {
                // The same combined path is used later by CalculateMD5, CheckLinkStatus and
                // ProcessLink.
                var path = PathCombineSafe(BaseDirectory, parms.FilePathOrUrl);

                if (!File.Exists(path))
                {
                    throw new FileNotFoundException("File not found. Check parms.BaseDirectory", path);
                }
            }
        }

        /// <summary>
        /// Returns the MD5 of a file target as a hex string, or null for URLs.
        /// </summary>
        private string CalculateMD5(LinkParms parms)
        {
            // IsUrl.Value is safe because CreateLink rejected a null IsUrl earlier.
            if (parms.IsUrl.Value)
            {
                return null;
            }

            var path = PathCombineSafe(BaseDirectory, parms.FilePathOrUrl);

            using (var md5 = MD5.Create())
            {
                using (var stream = File.OpenRead(path))
                {
                    // BitConverter gives uppercase pairs joined by hyphens; removing them leaves
                    // 32 hex characters for the 16-byte hash.
                    return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", null);
                }
            }
        }

        #endregion  Local Methods
    }
}
