namespace KellermanSoftware.CheapReportsForShopify.Properties
{
    /// <summary>
    /// The program's texts (product name and code, trial days, contacts)
    /// </summary>
    internal static class Resources
    {
        internal static string ProductName { get { return "Cheap Reports for Shopify"; } }
        internal static string ProductVersion { get { return "1.0"; } }
        /// <summary>Licence product code; {0} is the major version</summary>
        internal static string ProductCode { get { return "CHEAPREPORTS-V{0}"; } }
        internal static string TrialDays { get { return "30"; } }
        internal static string CompanyName { get { return "Kellerman Software"; } }
        internal static string SalesEmail { get { return "sales@vendor.example"; } }
        internal static string SalesPhone { get { return "555-0100"; } }
        internal static string SupportEmail { get { return "support@vendor.example"; } }
        internal static string WebSite { get { return "https://vendor.example/"; } }
    }
}
