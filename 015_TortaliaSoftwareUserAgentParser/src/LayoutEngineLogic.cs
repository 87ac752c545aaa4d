using System.Linq;

namespace TortaliaSoftware.UserAgentParser
{
    /// <summary>
    /// Used to determine the layout engine used for this device
    /// </summary>
    internal class LayoutEngineLogic
    {
        private readonly Resource _resource;

        /// <summary>
        /// Used to determine the layout engine used for this device
        /// </summary>
        /// <param name="resource"></param>
        public LayoutEngineLogic(Resource resource)
        {
            _resource = resource;
        }

        /// <summary>
        /// Used to determine the layout engine used for this device
        /// </summary>
        /// <param name="info"></param>
        public void GetRenderer(DeviceInformation info)
        {
            //Generate a list of words that match in both the user agent and the layout HashSet
            var results = info.UserAgentWords.Intersect(_resource.LayoutHashSet);

            // Minus one marks that no layout engine matched; real priorities start at 1.
            int priority = -1;
            string layout = null;
            string identifier = null;

            //This will only return results like Gecko, Trident, etc. So we need to find the right one in our HashSet
            var savedBrowserType = info.BrowserType;
            // Highest priority wins; on equal priority the first result seen is kept.
            foreach (var result in results)
            {
                if (_resource.LayoutDictionary.ContainsKey(result))
                {
                    var item = _resource.LayoutDictionary[result];

                    //Find the layout item with the highest priority and save it if better...
                    if (item.Priority > priority)
                    {
                        priority = item.Priority;
                        layout = item.Name;
                        identifier = result;
                    }
                }
            }

            //Save the layout engine
            if (priority > -1)
            {
                info.LayoutEngine = layout;
                // Restores the type saved before the loop; nothing in the loop changes it.
                info.BrowserType = savedBrowserType;

                //We will attempt to parse the version for the layout engine.  For example Gecko/20100101 would give us 20100101
                //Attempting to find layoutEngine/ or find between Kit/ and ; for example KHTML/4.2.0 (like Gecko) Maemo Browser/0.1
                //Would give us the version 4.2.0
                int layoutEnginePosition = Common.FastIndexOf(info.UserAgentLower, identifier) + info.LayoutEngine.Length + 1;
                // The offset is the match index plus the engine name length plus one for the
                // separator. For "gecko/20100101" found at 40 the version starts at 46. A zero sum
                // is a guard for the not found case, and a ';' just before the start means there
                // is no version.
                if (layoutEnginePosition == 0 || layoutEnginePosition > info.UserAgent.Length || info.UserAgent[layoutEnginePosition - 1] == ';')
                {
                    return;
                }

                // A negative end means the version runs to the end of the text.
                int layoutEngineEnd = Common.FindEnd(info.UserAgent, layoutEnginePosition, true);
                info.LayoutEngineVersion =
                    layoutEngineEnd < 0
                        ? Common.TrimChars(info.UserAgent.Substring(layoutEnginePosition))
                        : Common.TrimChars(info.UserAgent.Substring(layoutEnginePosition, layoutEngineEnd - layoutEnginePosition));
            }
        }
    }
}
