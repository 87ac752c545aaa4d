namespace CyreVan
{
    /// <summary>
    /// Captions of the dialogs
    /// </summary>
    public static class CaptionResources
    {
        /// <summary>
        /// Copyright line: {0} the year, {1} the company name
        /// </summary>
        public const string Copyright = "Copyright \u00A9 {0} {1}";
    }
}
