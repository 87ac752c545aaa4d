using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using KellermanSoftware.NetLinkTracker;

namespace Examples
{
    /// <summary>
    /// Link tracker: linktracker [file or http url].
    /// Creates a tracked link that expires in 7 days (a download for a file, a redirect for a URL) in the default
    /// store App_Data/LinkTracker.db, looks it up by GUID, serves it to a request (the file's bytes go to the console,
    /// a redirect prints its location), prints its counts and status, then deletes it.
    /// </summary>
    internal static class LinkTrackerExample
    {
        public static void Run(string[] args)
        {
            string target = args.Length > 0 ? args[0] : null;
            if (target == null)
            {
                target = Path.Combine(Path.GetTempPath(), "linktracker-example.txt");
                File.WriteAllText(target, "Hello from a tracked download" + Environment.NewLine);
            }

            bool isUrl = target.StartsWith("http", StringComparison.OrdinalIgnoreCase);
            var logic = new LinkLogic();
            var created = isUrl ? logic.CreateExpiringUrl(target, 7) : logic.CreateExpiringDownload(Path.GetFullPath(target), 7);
            Console.WriteLine("Link {0} -> {1} (MD5 {2}), expires {3}", created.LinkGuid, created.FilePathOrUrl, created.MD5 ?? "-", created.ExpirationDate);

            var request = new SimpleWorkerRequest("/", Path.GetTempPath(), "link.ashx", "id=" + created.LinkGuid, Console.Out);
            var context = new HttpContext(request);
            var link = logic.GetLinkByGuid(context, created.LinkGuid);
            Console.WriteLine("Status: {0}", logic.GetFriendlyStatus(link));
            Console.WriteLine("Serving to {0}:", context.Request.UserHostAddress);
            logic.ProcessLink(context, link);
            Console.Out.Flush();
            if (link.IsUrl)
            {
                Console.WriteLine("{0} redirect to {1}", context.Response.StatusCode, context.Response.RedirectLocation);
            }

            link = logic.GetLinkByGuid(new HttpContext(new SimpleWorkerRequest("/", Path.GetTempPath(), "link.ashx", string.Empty, new StringWriter())), created.LinkGuid);
            Console.WriteLine("Requests: {0}, IP addresses: {1}, last request {2}", link.RequestCount, link.IpAddressCount, link.LastRequest);
            Console.WriteLine("Status: {0} ({1})", logic.CheckLinkStatus(link), logic.GetFriendlyStatus(link));

            logic.DeleteLink(link);
            Console.WriteLine("Deleted; {0} expired links removed", logic.DeleteExpiredLinks());
        }
    }
}
