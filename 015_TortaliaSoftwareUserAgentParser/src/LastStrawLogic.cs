/*
 * Fallback that fills info.BrowserName, and where possible info.BrowserVersion, from the raw user
 * agent. It first searches the shared Resource's browser dictionary for a key at a word boundary.
 * Failing that, it parses by position. For agents starting with "Mozilla/5.0" it takes the last
 * word when the agent ends in a digit, and otherwise the first name after the prefix, skipping
 * "compatible". For other agents it takes the leading token. A resulting name of "Version" is
 * replaced by the browser logic's default, and an empty name becomes the whole trimmed agent.
 */
using System;
using System.Linq;

namespace TortaliaSoftware.UserAgentParser
{
    internal class LastStrawLogic
    {
        private const string MOZILLA5 = "Mozilla/5.0";
        private const string COMPATIBLE = "compatible";

        public void BrowserNameLastStraw(DeviceInformation info)
        {
            string userAgent = Common.TrimChars(info.UserAgent);

            if (!BrowserSetBySearch(info))
            {
                // An agent that is exactly "Mozilla/5.0" falls to the else branch and is parsed by
                // its leading token.
                if (userAgent.StartsWith(MOZILLA5) && userAgent.Length != MOZILLA5.Length)
                {
                    // Example: in "Mozilla/5.0 (X11) Foo/2.1" the last space precedes "Foo" and
                    // the separator is the '/'. The name is therefore "Foo" and the version "2.1".
                    if (char.IsNumber(userAgent[userAgent.Length - 1]))
                    {
                        int lastSpace = userAgent.LastIndexOf(' ', userAgent.Length - 1);

                        if (lastSpace >= 0)
                        {
                            int versionPosition = FindVersionSeparator(userAgent, lastSpace);
                            if (versionPosition > 0)
                            {
                                info.BrowserName = Common.TrimChars(userAgent.Substring(lastSpace, versionPosition - lastSpace));

                                if ((versionPosition + 1) < userAgent.Length)
                                {
                                    info.BrowserVersion = userAgent.Substring(versionPosition + 1);
                                }
                            }
                        }
                    }
                    else
                    {
                        // The search starts right after the prefix. With "Mozilla/5.0 (compatible;
                        // Foo 3; ...)" the first separator is the ';' after "compatible".
                        int startPosition = MOZILLA5.Length;
                        int versionPosition = FindVersionSeparator(userAgent, startPosition);

                        if (versionPosition > 0)
                        {
                            int browserStart = Common.FindStartAfterSemi(userAgent, versionPosition - 1);

                            string firstWord = userAgent.Substring(browserStart, versionPosition - browserStart);

                            if (firstWord == COMPATIBLE)
                            {
                                // Skips "compatible" plus the two characters after it, such as ";
                                // ". The next search in "Foo 3;" then stops at the space before
                                // the digit, so the name becomes "Foo".
                                startPosition = userAgent.IndexOf(COMPATIBLE, StringComparison.InvariantCulture) + COMPATIBLE.Length + 2;
                                versionPosition = FindVersionSeparator(userAgent, startPosition);
                                browserStart = Common.FindStartAfterSemi(userAgent, versionPosition - 1);
                                info.BrowserName = userAgent.Substring(browserStart, versionPosition - browserStart);

                                Common.SetBrowserVersion(info, userAgent, versionPosition);
                            }
                            else
                            {
                                info.BrowserName = firstWord;
                                Common.SetBrowserVersion(info, userAgent, versionPosition);
                            }
                        }
                    }
                }
                else
                {
                    var endLastResortBrowser = Common.FindBrowserEnd(userAgent, 0);
                    if (endLastResortBrowser > 0)
                    {
                        info.BrowserName = Common.TrimChars(userAgent.Substring(0, endLastResortBrowser));

                        // A one-character name is replaced by the whole agent, and no version is
                        // set.
                        if (info.BrowserName.Length == 1)
                        {
                            info.BrowserName = userAgent;
                        }
                        else
                        {
                            Common.SetBrowserVersion(info, userAgent, endLastResortBrowser);
                        }
                    }
                }
            }

            // A name of "Version" is not kept. Name and version are cleared first so
            // SetByDefaultBrowser starts from an empty state.
            if (info.BrowserName == "Version")
            {
                var logic = Factory.GetBrowserLogic();
                info.BrowserName = null;
                info.BrowserVersion = null;
                logic.SetByDefaultBrowser(info);
            }

            if (string.IsNullOrEmpty(info.BrowserName))
            {
                info.BrowserName = userAgent;
            }
        }

        /// <summary>
        /// Find semi, close paren, slash and then first  number
        /// </summary>
        /// <param name="userAgent">The user agent</param>
        /// <param name="start">Starting position</param>
        /// <returns>Where the version starts</returns>
        private int FindVersionSeparator(string userAgent, int start)
        {
            // Returns the index of the first ';', ')' or '/', or of the space just before a digit,
            // or the agent length when neither occurs. In "Foo 3;" searched from 0 it returns 3,
            // the space.
            char lastCharacter = '\0';
            for (var i = start; i < userAgent.Length; i++)
            {
                var current = userAgent[i];

                if (current == ';' || current == ')' || current == '/')
                {
                    return i;
                }

                if (char.IsNumber(current) && lastCharacter == ' ')
                {
                    return i - 1;
                }

                lastCharacter = current;
            }

            return userAgent.Length;
        }

        /// <summary>
        /// Dictionary order sets priority. Only each key's first occurrence is checked, and it
        /// counts only at the start of the agent or right after one of Common.SplitCharacters, so a
        /// key embedded in a longer word does not match. On a hit, the version is set from that
        /// index, and the entry's BrowserType is used only if no type was set before.
        /// </summary>
        private bool BrowserSetBySearch(DeviceInformation info)
        {
            var resource = Factory.GetResource();
            foreach (var browser in resource.AllBrowsersDictionary)
            {
                int index = Common.FastIndexOf(info.UserAgentLower, browser.Key);
                if (index >= 0)
                {
                    if (index > 0)
                    {
                        var charBefore = info.UserAgentLower[index - 1];

                        if (!Common.SplitCharacters.Any(splitCharacter => charBefore == splitCharacter))
                        {
                            continue;
                        }
                    }

                    info.BrowserName = Common.TrimChars(browser.Value.Name);

                    Factory.GetBrowserLogic().SetBrowserVersion(info, index);

                    if (info.BrowserType == BrowserType.Unknown)
                    {
                        info.BrowserType = browser.Value.BrowserType;
                    }

                    return true;
                }
            }

            return false;
        }
    }
}
