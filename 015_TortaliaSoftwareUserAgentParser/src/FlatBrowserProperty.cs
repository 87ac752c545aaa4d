/*
 * Plain data holder pairing a category and its version with a capability and minimum version.
 */
namespace TortaliaSoftware.UserAgentParser
{
    internal class FlatBrowserProperty
    {
        public string Category { get; set; }
        public string CategoryVersion { get; set; }
        public string Capability { get; set; }
        public decimal MinimumVersion { get; set; }
    }
}
