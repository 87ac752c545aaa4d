using System;

namespace TortaliaSoftware.UserAgentParser
{
    /// <summary>
    /// A browser and minimum version
    /// </summary>
    [Serializable]
    public class Browser
    {
        /// <summary>
        /// Name of the browser
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Example 29.0
        /// </summary>
        public decimal MinimumVersion { get; set; }
    }
}
