/*
 * Extracts a language tag such as "en" or "en-us" from the lowercased user agent. It stores the
 * tag in info.Culture only when its language part appears in Resource.Cultures; otherwise info is
 * left as it was.
 */
using System.Text.RegularExpressions;

namespace TortaliaSoftware.UserAgentParser
{
    /// <summary>
    /// Parses a users culture from a user agent
    /// </summary>
    internal class CultureLogic
    {
        private readonly Resource _resource;
        /// <summary>
        /// Matches two letters, optionally followed by a hyphen and two or more letters. The tag
        /// must be preceded by '(', whitespace, ';' or '[' and followed by ';', ')' or ']'. Only
        /// the first match in the agent is used, e.g. "; en-us)".
        /// </summary>
        private Regex _cultureRegex = new Regex(@"[\(\s;\[][a-z]{2}([-][a-z]{2,})?[;\)\]]", RegexOptions.Compiled);

        public CultureLogic(Resource resource)
        {
            _resource = resource;
        }

        /// <summary>
        /// Gets the culture from a user agent if possible
        /// </summary>
        /// <param name="info">The device information</param>
        public void GetCulture(DeviceInformation info)
        {
            Match match = _cultureRegex.Match(info.UserAgentLower);

            if (!match.Success)
            {
                return;
            }

            var cultureValue = Common.TrimChars(match.Value);
            // For "en-us" (length 5) the lookup key is the part before the hyphen, "en", while the
            // stored culture is the full trimmed match.
            if (cultureValue.Length > 2)
            {
                cultureValue = cultureValue.Split(new[] { '-' })[0];
            }

            if (_resource.Cultures.Contains(cultureValue))
            {
                info.Culture = Common.TrimChars(match.Value);
            }
        }
    }
}
