/*
 * Carries the settings that CreateLink copies into a new TrackedLink. IsUrl must be set and
 * FilePathOrUrl must be non-empty, or CreateLink throws. A null limit means no limit, and an
 * ExpirationDate left at DateTime.MinValue is stored as null, so the link never expires.
 */
using System;

namespace KellermanSoftware.NetLinkTracker
{
    /// <summary>
    /// Parameters for creating a new tracked link
    /// </summary>
    public class LinkParms
    {
        public bool? IsUrl { get; set; }

        public string FilePathOrUrl { get; set; }

        public string Description { get; set; }

        public int? MaxIpAddresses { get; set; }

        public int? MaxRequests { get; set; }

        public int? MaxRequestsPerDay { get; set; }

        public int? MaxRequestsPerWeek { get; set; }

        public int? MaxRequestsPerMonth { get; set; }

        public int? MaxRequestsPerYear { get; set; }

        public long? AlternateLinkId { get; set; }

        public string AlternateLinkText { get; set; }

        public DateTime ExpirationDate { get; set; }

        /// <summary>
        /// Designates whether CreateLink should check if a URL is valid.  May be
        /// slow if a network connection is required.  Defaults to false
        /// </summary>
        public bool VerifyUrls { get; set; }
    }
}
