using System;
using System.Collections.Generic;

namespace KellermanSoftware.NetLinkTracker.Entities
{
    /// <summary>
    /// A unique link to a URL or a file, with its limits and request counters
    /// </summary>
    public class TrackedLink
    {
        public TrackedLink()
        {
            TrackedLinkDetails = new List<TrackedLinkDetail>();
        }

        /// <summary>
        /// True for a redirect to a URL, false for a file download
        /// </summary>
        public bool IsUrl { get; set; }

        /// <summary>
        /// Unique key of the link
        /// </summary>
        public string LinkGuid { get; set; }

        public long? AlternateLinkId { get; set; }

        public string AlternateLinkText { get; set; }

        public DateTime? ExpirationDate { get; set; }

        public int? MaxRequests { get; set; }

        public int? MaxRequestsPerDay { get; set; }

        public int? MaxRequestsPerWeek { get; set; }

        public int? MaxRequestsPerMonth { get; set; }

        public int? MaxRequestsPerYear { get; set; }

        public int? MaxIpAddresses { get; set; }

        public string FilePathOrUrl { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// MD5 of the file (null for a URL)
        /// </summary>
        public string MD5 { get; set; }

        /// <summary>
        /// Requests per IP address
        /// </summary>
        public List<TrackedLinkDetail> TrackedLinkDetails { get; set; }

        public int RequestCount { get; set; }

        public int RequestsToday { get; set; }

        public int RequestsThisWeek { get; set; }

        public int RequestsThisMonth { get; set; }

        public int RequestsThisYear { get; set; }

        public int IpAddressCount { get; set; }

        public DateTime? FirstRequest { get; set; }

        public DateTime? LastRequest { get; set; }
    }
}
