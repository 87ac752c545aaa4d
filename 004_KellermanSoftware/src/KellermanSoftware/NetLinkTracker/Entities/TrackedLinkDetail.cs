using System;

namespace KellermanSoftware.NetLinkTracker.Entities
{
    /// <summary>
    /// The requests of one IP address for a tracked link
    /// </summary>
    public class TrackedLinkDetail
    {
        public TrackedLinkDetail(TrackedLink trackedLink)
        {
            TrackedLink = trackedLink;
        }

        /// <summary>
        /// The link the detail belongs to
        /// </summary>
        public TrackedLink TrackedLink { get; private set; }

        /// <summary>
        /// Zero until the detail is saved
        /// </summary>
        public long TrackedLinkDetailId { get; set; }

        public string IpAddress { get; set; }

        public int RequestCount { get; set; }

        public DateTime? FirstRequest { get; set; }

        public DateTime? LastRequest { get; set; }
    }
}
