using System;

namespace TortaliaSoftware.UserAgentParser
{
    public class BrowserProperty
    {
        /// <summary>
        /// These fields are copied from a FlatBrowserProperty entry for the browser name.
        /// </summary>
        public string Category { get; set; }

        public string CategoryVersion { get; set; }

        public string Capability { get; set; }

        /// <summary>
        /// True when the parsed version is at least that entry's MinimumVersion.
        /// </summary>
        public Boolean HasCapability { get; set; }
    }
}
