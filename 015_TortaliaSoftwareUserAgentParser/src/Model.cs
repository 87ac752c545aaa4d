using System;
using System.Collections.Generic;

namespace TortaliaSoftware.UserAgentParser
{
    /// <summary>
    /// Information about a model
    /// </summary>
    [Serializable]
    public class Model
    {
        /// <summary>
        /// Create a new instance
        /// </summary>
        public Model()
        {
            // New models start as Unknown, so a model with no type set leaves the device type open
            // for the fallbacks in detection.
            BrowserType = BrowserType.Unknown;
            ModelProperties = new Dictionary<string, string>();
        }

        /// <summary>
        /// The brand such as iPhone
        /// </summary>
        public string Brand { get; set; }

        /// <summary>
        /// The identifier 
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// The model such as iPhone 4
        /// </summary>
        public string ModelNumber { get; set; }

        /// <summary>
        /// The friendly model name Galaxy Nexus
        /// </summary>
        public string ModelName { get; set; }

        /// <summary>
        /// The operating system such as Android
        /// </summary>
        public string OperatingSystem { get; set; }

        /// <summary>
        /// The browser type
        /// </summary>
        public BrowserType BrowserType { get; set; }

        /// <summary>
        /// The browser name
        /// </summary>
        public string BrowserName { get; set; }

        /// <summary>
        /// Properties of the model
        /// </summary>
        public Dictionary<string, string> ModelProperties { get; set; }

        /// <summary>
        /// Order of the priority
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// The browser type to return if a match is found with a user agent
        /// </summary>
        public BrowserType? OverrideBrowserType { get; set; }
    }
}
