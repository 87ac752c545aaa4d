namespace TortaliaSoftware.UserAgentParser
{
    /// <summary>
    /// Allows for the processing (mapping) of browser name and version
    /// </summary>
    internal class PostProcessingLogic
    {
        Resource _resource;

        public PostProcessingLogic(Resource resource)
        {
            _resource = resource;
        }

        /// <summary>
        /// Processes a list of verbose browser names, for example Skype for Linux Public preview, and maps them to the
        /// correct browser.
        /// </summary>
        /// <param name="info"></param>
        public void ProcessVerboseBrowserName(DeviceInformation info)
        {
            // The first entry whose key equals the name exactly (case sensitive) wins and stops
            // the search.
            foreach (var entry in _resource.VerboseBrowserNames)
            {
                if (info.BrowserName == entry.Key)
                {
                    info.BrowserName = entry.Value;
                    return;
                }
            }
        }

        /// <summary>
        /// Checks for a bad browser version that contains a URL. I have seen cases like http://www.facebook.com/externalhit_uatext.php matching to 80 as a browser version
        /// </summary>
        /// <param name="info"></param>
        public void ProcessBrowserVersion(DeviceInformation info)
        {
            // A version that holds URL text is dropped to null rather than trimmed.
            if (Common.ContainsUrlKeywords(info.BrowserVersion))
                info.BrowserVersion = null;
        }
    }
}
