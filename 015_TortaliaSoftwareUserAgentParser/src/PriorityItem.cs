using System;

namespace TortaliaSoftware.UserAgentParser
{
    /// <summary>
    /// Used for sorting priorities for browsers and platforms
    /// </summary>
    [Serializable]
    public class PriorityItem
    {
        /// <summary>
        /// The name of the browser/platform
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The priority to use for this name
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// The browser type
        /// </summary>
        public BrowserType BrowserType { get; set; }
    }
}
