using System;
using System.Collections.Generic;

namespace TortaliaSoftware.UserAgentParser
{

    /// <summary>
    /// Describes a browser type by words that must appear and words that must not appear.
    /// </summary>
    [Serializable]
    public class BrowserTypeEntity
    {
        public BrowserType BrowserType { get; set; }

        public List<string> InclusionWords { get; set; }

        public List<string> ExclusionWords { get; set; }
    }
}
