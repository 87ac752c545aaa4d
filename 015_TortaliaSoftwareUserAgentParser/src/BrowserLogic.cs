/*
 * Identifies the browser in a parsed user agent, then derives its version and capability flags.
 * GetBrowser first checks known multi-word browser names and keeps the highest-priority match.
 * Only if none matches does it check single words and then the Internet Explorer 11 rule, which
 * can overwrite name and version. A match passes its position in the lower-case agent to
 * SetBrowserVersion, which reads the version from the original agent. SetBrowserProperties needs
 * name and version already set; it compares the leading numeric part of the version with each
 * stored minimum version.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System;
using System.Globalization;

namespace TortaliaSoftware.UserAgentParser
{
    internal class BrowserLogic
    {
        private Resource _resource;
        /// <summary>
        /// Matches a leading number of up to six digits with an optional single fraction, so
        /// "29.0.1547" yields "29.0" and "beta" yields no match.
        /// </summary>
        readonly Regex _browserPropertyRegex = new Regex(@"^\d{1,6}(\.\d{1,6})?", RegexOptions.Compiled);

        public BrowserLogic(Resource resource)
        {
            _resource = resource;
        }

        public void GetBrowser(DeviceInformation info)
        {
            //Get the known browsers with spaces
            var wordsWithSpaces = info.BrowserWordsWithSpaces.Intersect(_resource.AllBrowsersWithSpaces);

            // Get the browser based on the highest priority
            // Scan with spaces
            int priority = -1;
            // priority starts at -1 and stays there until an item with priority 0 or more wins, so
            // it also serves as the "found" flag; on equal priority the earlier word keeps the
            // win.
            string browser = null;
            string bsearch = null;
            BrowserType browserType = info.BrowserType;

            foreach (var s in wordsWithSpaces)
            {
                // The intersection is taken against AllBrowsersWithSpaces, not the dictionary's
                // keys, so each word is checked before lookup.
                if (_resource.AllBrowsersDictionary.ContainsKey(s))
                {
                    PriorityItem item = _resource.AllBrowsersDictionary[s];

                    if (item.Priority > priority)
                    {
                        priority = item.Priority;
                        browser = item.Name;
                        bsearch = s;
                        browserType = item.BrowserType;
                    }
                }
            }

            if (priority > -1)
            {
                info.BrowserName = browser;

                // In this pass the type changes only when it is still Unknown and the match is not
                // Desktop.
                if (info.BrowserType == BrowserType.Unknown && browserType != BrowserType.Desktop)
                {
                    info.BrowserType = browserType;
                }

                // The index is found in UserAgentLower but used on UserAgent, so both strings must
                // line up character for character.
                int position = Common.FastIndexOf(info.UserAgentLower, bsearch);

                SetBrowserVersion(info, position);
                // Returning here skips both the single-word pass and the Internet Explorer 11
                // check.
                return;
            }

            //Get the known browsers with no spaces
            var words = info.UserAgentWords.Intersect(_resource.AllBrowsersHashSet);

            // priority is still -1 here because the multi-word pass found nothing.
            foreach (var s in words)
            {
                if (_resource.AllBrowsersDictionary.ContainsKey(s))
                {
                    PriorityItem item = _resource.AllBrowsersDictionary[s];

                    if (item.Priority > priority)
                    {
                        priority = item.Priority;
                        browser = item.Name;
                        bsearch = s;
                        browserType = item.BrowserType;
                    }
                }
            }

            if (priority > -1)
            {
                info.BrowserName = browser;

                // Unlike the multi-word pass, any known non-Desktop type replaces the current
                // type, even one already set.
                if (browserType != BrowserType.Desktop && browserType != BrowserType.Unknown)
                {
                    info.BrowserType = browserType;
                }

                int position = Common.FastIndexOf(info.UserAgentLower, bsearch);

                SetBrowserVersion(info, position);
            }

            //You have to handle IE11 separately
            InternetExplorer11(info);
        }

        /// <summary>
        /// Set the results based on default values for this browser
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public bool SetByDefaultBrowser(DeviceInformation info)
        {
            // Returns true when some default browser word was found and applied, otherwise false
            // with info unchanged.
            return SetByList(info, _resource.DefaultBrowsers, _resource.DefaultBrowsersLower);

        }

        public void SetBrowserVersion(DeviceInformation info, int position)
        {
            // An agent that is exactly as long as the browser name has no text left that could
            // hold a version.
            if (info.UserAgent.Length == info.BrowserName.Length)
            {
                return;
            }

            int start;

            // For Safari, Opera and BlackBerry the version follows the first "Version/" rather
            // than the name, so "... Version/8.0 Mobile Safari/600" reads from the "8".
            if (Common.FastContains(info.UserAgent, "Version/")
                    && (info.BrowserName == "Safari"
                    || info.BrowserName == "Opera"
                    || info.BrowserName == "BlackBerry"))
            {
                position = info.UserAgent.IndexOf("Version/", StringComparison.Ordinal);
                start = position + "Version/".Length;
            }
            else
            {
                // Skips the name and one separator: "Chrome" found at 50 gives start 57, the
                // character after "Chrome/".
                start = position + info.BrowserName.Length + 1;

                if (start > info.UserAgent.Length - 1)
                {
                    return;
                }

                // A digit directly after the name marks where the version begins, so start moves
                // back onto it.
                if (start > 0 && char.IsNumber(info.UserAgent[start - 1]))
                {
                    start--;
                }
                else
                {
                    // A ';' right after the name ends the token, and a following URL ("http",
                    // "+http", "www") is not a version.
                    if (start == 0 || start > info.UserAgent.Length || info.UserAgent[start - 1] == ';')
                    {
                        return;
                    }

                    if (info.UserAgent.Substring(start).StartsWith("http"))
                    {
                        return;
                    }

                    if (info.UserAgent.Substring(start).StartsWith("+http"))
                    {
                        return;
                    }

                    if (info.UserAgent.Substring(start).StartsWith("www"))
                    {
                        return;
                    }

                    // Scans from the separator character itself, which may be '/' or '_'.
                    start = FindVersionStart(info.UserAgent, start - 1);
                }
            }

            // A start of 0 or less, including -1 from FindVersionStart, leaves BrowserVersion
            // unset.
            if (start > 0)
            {
                // A negative end makes the whole remainder of the agent the version, without
                // trimming.
                int end = Common.FindEnd(info.UserAgent, start, true);

                if (end >= 0)
                {
                    info.BrowserVersion = Common.TrimChars(info.UserAgent.Substring(start, end - start));
                }
                else
                {
                    info.BrowserVersion = info.UserAgent.Substring(start);
                }

                // A version such as "Mobile/12.1" has its slash before its first dot, so only
                // "12.1" is kept.
                int firstSlash = info.BrowserVersion.IndexOf("/", StringComparison.Ordinal);

                if (firstSlash >= 0 && firstSlash < (info.BrowserVersion.Length - 1))
                {
                    int firstDot =
                        info.BrowserVersion.IndexOf(".", StringComparison.Ordinal);

                    //www.whatever.com/index.html might at first look like a version but can't be since there is a . before the /
                    if (firstDot > 0 && firstDot > firstSlash)
                    {
                        info.BrowserVersion = info.BrowserVersion.Substring(firstSlash + 1);
                    }
                }
            }
        }

        public void SetBrowserProperties(DeviceInformation info)
        {
            // The list is always replaced, so a missing name, version or table entry leaves an
            // empty list.
            List<BrowserProperty> props = new List<BrowserProperty>();

            if (!string.IsNullOrEmpty(info.BrowserName) && !string.IsNullOrEmpty(info.BrowserVersion))
            {
                Match m = _browserPropertyRegex.Match(info.BrowserVersion);

                if (m.Success)
                {
                    string s = info.BrowserName.ToLower();
                    // Invariant culture keeps '.' as the decimal separator, so "29.0" becomes 29.0
                    // whatever the locale is.
                    decimal browserVersion = Convert.ToDecimal(m.Value, CultureInfo.InvariantCulture);

                    if (_resource.FlatBrowserProperties.ContainsKey(s))
                    {
                        List<FlatBrowserProperty> browserProperty = _resource.FlatBrowserProperties[s];

                        for (int i = 0; i < browserProperty.Count; i++)
                        {
                            // Each stored property becomes one result; version 29.0 against a
                            // minimum of 30 gives HasCapability false.
                            BrowserProperty bp = new BrowserProperty
                            {
                                Category = browserProperty[i].Category,
                                CategoryVersion = browserProperty[i].CategoryVersion,
                                Capability = browserProperty[i].Capability,
                                HasCapability = browserVersion >= browserProperty[i].MinimumVersion
                            };

                            props.Add(bp);
                        }
                    }

                }
            }

            info.BrowserProperties = props;
        }

        /// <summary>
        /// All three exact words must be present; the version comes from the text after "rv:".
        /// </summary>
        private void InternetExplorer11(DeviceInformation info)
        {
            //As of March 2015:
            //http://msdn.microsoft.com/en-us/library/ie/Dn342015%28v=vs.85%29.aspx?f=255&MSPPError=-2147217396
            //mozilla/5.0 (windows nt 6.3; wow64; trident/7.0; rv:11.0) like gecko

            if (info.UserAgentWords.Contains("windows")
                && info.UserAgentWords.Contains("trident")
                && info.UserAgentWords.Contains("rv:11.0"))
            {
                info.BrowserName = "Internet Explorer";

                //http://msdn.microsoft.com/en-us/library/ie/ms537503(v=vs.85).aspx
                //The version of Trident equals the IE version version minus 4 
                //i.e. Trident/4.0 is IE8, Trident/5.0 is IE9
                int start = info.UserAgentLower.IndexOf("rv:", StringComparison.Ordinal) + "rv:".Length;

                // The offset comes from the lower-case agent and is applied to the original; a
                // negative end leaves BrowserVersion unchanged, and underscores become dots, so
                // "11_0" gives "11.0".
                int end = Common.FindEnd(info.UserAgent, start, true);

                if (end >= 0)
                {
                    info.BrowserVersion = Common.TrimChars(info.UserAgent.Substring(start, end - start)).Replace('_', '.');
                }
            }
        }

        /// <summary>
        /// list and listLower are parallel by index: the first lower-case entry found among the
        /// agent's words wins, and the display name comes from list at the same index.
        /// </summary>
        private bool SetByList(DeviceInformation info, List<string> list, List<string> listLower)
        {
            for (int i = 0; i < listLower.Count; i++)
            {
                if (info.UserAgentWords.Contains(listLower[i]))
                {
                    int position = Common.FastIndexOf(info.UserAgentLower, listLower[i]);

                    info.BrowserName = list[i];

                    SetBrowserVersion(info, position);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the index where a version begins, or -1. "//" or '@' mean a URL or address; '/'
        /// not followed by 'v', or '_', gives the next index; a digit gives its own index. For
        /// "Name/v2" the "/v" is passed over and the '2' is returned.
        /// </summary>
        private int FindVersionStart(string userAgentString, int start)
        {
            for (int i = start; i < userAgentString.Length; i++)
            {
                if (userAgentString[i] == '/' && ((i + 1) < userAgentString.Length) && userAgentString[i + 1] == '/')
                {
                    return -1;
                }

                if (userAgentString[i] == '@')
                {
                    return -1;
                }

                if (userAgentString[i] == '/' && ((i + 1) < userAgentString.Length) && userAgentString[i + 1] != 'v')
                {
                    return i + 1;
                }

                if (userAgentString[i] == '_')
                {
                    return i + 1;
                }

                if (Char.IsNumber(userAgentString[i]))
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
