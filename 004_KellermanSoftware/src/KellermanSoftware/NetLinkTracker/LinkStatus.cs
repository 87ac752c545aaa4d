/*
 * Names the states a link can be in: usable, over a request or IP address limit, expired, or with
 * its file missing.
 */
namespace KellermanSoftware.NetLinkTracker
{
    public enum LinkStatus
    {
        /// <summary>
        /// Listed first, Active has value 0 and is the default for an unset LinkStatus.
        /// </summary>
        Active,
        ExceededRequestLimit,
        ExceededRequestsPerDayLimit,
        ExceededRequestsPerWeekLimit,
        ExceededRequestsPerMonthLimit,
        ExceededRequestsPerYearLimit,
        ExceededMaximumIpAddresses,
        Expired,
        FileNotFound
    }
}
