/*
 * Matches text against wildcard patterns, expands folder tags in paths, estimates the ASP.NET
 * trust level of the running code, and escapes text for CSV and XML output. The trust check is a
 * chain: IsMediumTrust is true only when the process name looks like an IIS worker and
 * IsMediumTrustOrLess reports Medium or lower. IsMediumTrustOrLess gets that level from
 * GetCurrentTrustLevel, which demands permissions from the highest level down. The other helpers
 * stand alone and share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace KellermanSoftware.Common
{
    /// <summary>
    ///     The members of 066's Util (066_TortaliaSoftware/src/KellermanSoftware/Common/Util.cs) that 040's copy lacks
    /// </summary>
    public static partial class Util
    {
        //Determine if a string matches a specific file name pattern 
        public static bool MatchWildcard(string text, string wildcardPattern)
        {
            // An empty pattern is the base case of the recursion and matches only empty text.
            if (wildcardPattern.Length == 0)
            {
                return text.Length == 0;
            }

            // A leading '*' may match nothing, so empty text drops it and tries the rest: ""
            // against "**" reduces to "" against "", which gives true.
            if (text.Length == 0 && wildcardPattern[0] == '*')
            {
                return MatchWildcard(text, wildcardPattern.Substring(1));
            }

            // Empty text with a pattern character other than '*' left cannot match.
            if (text.Length == 0)
            {
                return false;
            }

            if (wildcardPattern[0] == '*' && wildcardPattern.Length > 1)
            {
                // Tries each suffix of the text against the rest of the pattern, letting '*' take
                // 0 to Length-1 characters: "abc" against "*c" tries "abc", "bc", then "c", which
                // matches; when none matches, control reaches the final false.
                for (int count = 0; count < text.Length; count++)
                {
                    if (MatchWildcard(text.Substring(count), wildcardPattern.Substring(1)))
                    {
                        return true;
                    }
                }
            }
            else if (wildcardPattern[0] == '*')
            {
                // A trailing lone '*' matches whatever non-empty text remains.
                return true;
            }
            else if ((wildcardPattern[0] == text[0]) || (wildcardPattern[0] == '?'))
            {
                // Literal characters compare case-sensitively, and '?' consumes exactly one
                // character.
                return MatchWildcard(text.Substring(1), wildcardPattern.Substring(1));
            }

            return false;
        }

        //Replace file path tags
        public static string ReplaceFilePathTags(string filePath)
        {
            if (String.IsNullOrEmpty(filePath))
            {
                return filePath;
            }

            string resultPath = filePath;

            if (resultPath.Contains("|DataDirectory|"))
            {
                // Convert.ToString turns an unset DataDirectory into an empty string, so the tag
                // then simply disappears.
                resultPath = resultPath.Replace("|DataDirectory|", Convert.ToString(AppDomain.CurrentDomain.GetData("DataDirectory")));
            }

            // Each tag is replaced independently, at every occurrence, matching case exactly.
            if (resultPath.Contains("%ApplicationData%"))
            {
                resultPath = resultPath.Replace("%ApplicationData%", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            }

            if (resultPath.Contains("%CommonApplicationData%"))
            {
                resultPath = resultPath.Replace("%CommonApplicationData%", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            }

            if (resultPath.Contains("%LocalApplicationData%"))
            {
                resultPath = resultPath.Replace("%LocalApplicationData%", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            }

            if (resultPath.Contains("%MyDocuments%"))
            {
                resultPath = resultPath.Replace("%MyDocuments%", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
            }

            return resultPath;
        }

        //Check if in medium trust
        public static bool IsMediumTrust()
        {
            return !InWinFormApplication() && IsMediumTrustOrLess();
        }

        public static bool InWinFormApplication()
        {
            List<string> iisProcessNames = new List<string>();
            iisProcessNames.Add("aspnet_wp");
            iisProcessNames.Add("w3wp");
            iisProcessNames.Add("iis");

            // The lowered process name is searched for each entry as a substring, so any name
            // containing "iis" or "w3wp" counts as IIS.
            string currentProcess = System.Diagnostics.Process.GetCurrentProcess().ProcessName.ToLower();
            bool isIIS = iisProcessNames.Any(o => currentProcess.Contains(o));

            return !isIIS;
        }

        public static bool InWebService()
        {
            return false;
        }

        public static bool IsMediumTrustOrLess()
        {
            var trustLevel = GetCurrentTrustLevel();

            return trustLevel == System.Web.AspNetHostingPermissionLevel.Medium ||
                   trustLevel == System.Web.AspNetHostingPermissionLevel.Low ||
                   trustLevel == System.Web.AspNetHostingPermissionLevel.Minimal ||
                   trustLevel == System.Web.AspNetHostingPermissionLevel.None;
        }

        public static System.Web.AspNetHostingPermissionLevel GetCurrentTrustLevel()
        {
            // Levels run from highest to lowest, so the first demand that succeeds gives the
            // highest level granted.
            foreach (System.Web.AspNetHostingPermissionLevel trustLevel in new System.Web.AspNetHostingPermissionLevel[] {
                    System.Web.AspNetHostingPermissionLevel.Unrestricted,
                    System.Web.AspNetHostingPermissionLevel.High,
                    System.Web.AspNetHostingPermissionLevel.Medium,
                    System.Web.AspNetHostingPermissionLevel.Low,
                    System.Web.AspNetHostingPermissionLevel.Minimal }
            )
            {
                try
                {
                    // Demand throws SecurityException when the level is not granted; any other
                    // exception propagates to the caller.
                    new System.Web.AspNetHostingPermission(trustLevel).Demand();
                }
                catch (System.Security.SecurityException)
                {
                    continue;
                }

                return trustLevel;
            }

            return System.Web.AspNetHostingPermissionLevel.None;
        }

        public static string EscapeCsvCharacters(string input)
        {
            // Null input gives an empty string rather than null.
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            // Newlines become "|" so a value stays on one line, and quotes are doubled before
            // wrapping: a"b,c becomes "a""b,c".
            input = input.Replace(Environment.NewLine, "|");
            input = input.Replace("\"", "\"\"");

            if (input.Contains(",") || input.Contains("\""))
            {
                input = string.Format(System.Globalization.CultureInfo.InvariantCulture, "\"{0}\"", input);
            }

            return input;
        }

        public static string ReplaceXMLCharacters(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            System.Text.StringBuilder work = new System.Text.StringBuilder(input);

            // The ampersand must be escaped first. Otherwise the entities added below would be escaped
            // again, e.g. "<" would become "&amp;lt;".
            work.Replace("&", "&amp;");
            work.Replace("<", "&lt;");
            work.Replace(">", "&gt;");
            work.Replace("'", "&apos;");
            work.Replace("\"", "&quot;");

            // For example, a<b & 'c' comes back as a&lt;b &amp; &apos;c&apos;.
            return work.ToString();
        }
    }
}
