/*
 * Assigns a browser type to a DeviceInformation by scanning the shared Resource's keyword table
 * against the lowercased user agent. The first key found in the agent whose entity passes both its
 * exclusion and inclusion word checks wins, and that entity's BrowserType is written to info. When
 * nothing qualifies, info.BrowserType keeps whatever value it already had.
 */
namespace TortaliaSoftware.UserAgentParser
{
    /// <summary>
    /// Parses a user agent to find the browser type
    /// </summary>
    internal class BrowserTypeLogic
    {
        private readonly Resource _resource;

        public BrowserTypeLogic(Resource resource)
        {
            _resource = resource;
        }

        /// <summary>
        /// Set the browser type found in the user agent
        /// </summary>
        /// <param name="info">The device information</param>
        public void GetBrowserType(DeviceInformation info)
        {
            var agentLower = info.UserAgentLower;

            // Enumeration order of BrowserTypeEntities sets priority. When several keys occur in
            // the agent, the first one that passes its word checks is used and the method returns.
            foreach (var keyValuePair in _resource.BrowserTypeEntities)
            {
                if (Common.FastContains(agentLower, keyValuePair.Key))
                {
                    //Secondary checks include or excludes to option
                    if (ContainsExcluded(agentLower, keyValuePair.Value)) continue;
                    if (!IsIncluded(agentLower, keyValuePair.Value)) continue;

                    //At this point we have found a key that is contained, not excluded nor missing a required inclusion value
                    info.BrowserType = keyValuePair.Value.BrowserType;
                    return;
                }
            }
        }

        /// <summary>
        /// A null list means there is no requirement. An empty non-null list never passes, because
        /// the loop finds nothing. Words are matched against lowercased text, so only lowercase
        /// words can match.
        /// </summary>
        private bool IsIncluded(string userAgentLower, BrowserTypeEntity entity)
        {
            //The inclusion is optional
            if (entity.InclusionWords == null)
                return true;

            //The inclusion list must contain at least one match for a pass
            foreach (var inclusionWord in entity.InclusionWords)
            {
                if (userAgentLower.Contains(inclusionWord))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A null or empty list excludes nothing. One exclusion word anywhere in the agent is
        /// enough to reject the key.
        /// </summary>
        private bool ContainsExcluded(string userAgentLower, BrowserTypeEntity entity)
        {
            //Exclusion is optional
            if (entity.ExclusionWords == null)
                return false;

            //If any of the exclusion words are found exclude
            foreach (var exclusionWord in entity.ExclusionWords)
            {
                if (userAgentLower.Contains(exclusionWord))
                    return true;
            }

            return false;
        }

    }
}
