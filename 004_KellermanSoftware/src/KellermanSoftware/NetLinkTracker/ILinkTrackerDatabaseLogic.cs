using System.Collections.Generic;
using KellermanSoftware.NetLinkTracker.Entities;

namespace KellermanSoftware.NetLinkTracker
{
    /// <summary>
    /// Storage of the tracked links
    /// </summary>
    public interface ILinkTrackerDatabaseLogic
    {
        /// <summary>
        /// Create the store if it does not exist
        /// </summary>
        void Setup();

        /// <summary>
        /// Insert or update the link and its details
        /// </summary>
        TrackedLink SaveTrackedLink(TrackedLink link);

        /// <summary>
        /// Delete the links whose expiration date has passed, returning how many were deleted
        /// </summary>
        int DeleteExpiredLinks();

        /// <summary>
        /// Links with the alternate link id, each holding the detail of the IP address if there is one
        /// </summary>
        List<TrackedLink> GetTrackedLinksByAlternateLinkId(long alternateLinkId, string ipAddress);

        /// <summary>
        /// The link with the GUID holding the detail of the IP address if there is one, or null
        /// </summary>
        TrackedLink GetTrackedLinkByGuid(string linkGuid, string ipAddress);

        /// <summary>
        /// Delete the link and its details
        /// </summary>
        void DeleteLink(TrackedLink link);
    }
}
