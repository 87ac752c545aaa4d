/*
 * Describes one capability within a category and category version, with the browsers and minimum
 * versions that support it; the browser list starts empty.
 */
using System;
using System.Collections.Generic;

namespace TortaliaSoftware.UserAgentParser
{
    [Serializable]
    public class BrowserCapability
    {
        public BrowserCapability()
        {
            Browsers = new List<Browser>();
        }

        public string Category { get; set; }

        public string CategoryVersion { get; set; }

        public string Capability { get; set; }

        public List<Browser> Browsers { get; set; }
    }
}
