/*
 * Marks a device as touch-capable when any of its user agent words exactly matches a lowercase,
 * space-free touch word from the shared resource.
 */
using System.Linq;

namespace TortaliaSoftware.UserAgentParser
{
    internal class TouchLogic
    {
        private readonly Resource _resource;

        public TouchLogic(Resource resource)
        {
            _resource = resource;
        }

        /// <summary>
        /// Checks for touch in any user agent
        /// </summary>
        /// <param name="info"></param>
        public void GetTouch(DeviceInformation info)
        {
            // Media players and smart TVs skip the check, so IsTouch keeps whatever value it
            // already had.
            if (info.BrowserType == BrowserType.MediaPlayer
                   || info.BrowserType == BrowserType.SmartTv)
            {
                return;
            }

            // With no match, FirstOrDefault returns null and IsTouch becomes false.
            var findFirstMatch = info.UserAgentWords.Intersect(_resource.TouchWordsHashSet).FirstOrDefault();
            info.IsTouch = !string.IsNullOrEmpty(findFirstMatch);
        }
    }
}
