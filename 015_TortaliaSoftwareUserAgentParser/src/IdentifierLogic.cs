/*
 * Extracts device model identifiers from lowercased user agents. GetModelNumber and
 * GetAdvancedModelNumber run a fixed chain of heuristics and return the first non-empty,
 * upper-cased result: the text after a known brand, the text before "build/", and the token after
 * " mobile/". The advanced form adds two more steps, words inside parentheses and finally the
 * agent's first word. GetIdentifier filters the advanced result, keeping long single tokens and
 * otherwise trying the single word before "build/", the first word of a spaced result, the
 * slash-split span around the build token, and the span after the last semicolon. All heuristics
 * share the model-number and version tests and the ignore words from the shared Resource.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace TortaliaSoftware.UserAgentParser
{
    /// <summary>
    /// Logic to parse a device from a user agent.  Typically a model number or device number
    /// </summary>
    internal class IdentifierLogic
    {
        /// <summary>
        /// Minimum length for a candidate to be trusted by GetIdentifier and HandleSlashyWords. A
        /// 4-character value such as "1190" falls through to other strategies.
        /// </summary>
        private const int MIN_SIZE = 5;

        /// <summary>
        /// Result of scanning one parenthesis group. ModelNumber holds the first token that looks
        /// like a model number, and ModelNumberWithSpace holds the last token that did not.
        /// </summary>
        private struct ModelNumberInfo
        {
            public string ModelNumber;
            public string ModelNumberWithSpace;
        }

        private Resource _resource;
        private ResourceLogic _resourceLogic;

        /// <summary>
        /// Matches a run of at least three characters that starts with a digit or lowercase letter
        /// and continues with digits, letters, hyphens, whitespace or underscores. In "(linux;
        /// android 4.4; sm-g900f)" it yields "linux", "android 4" and "sm-g900f"; the lone "4"
        /// after the dot is too short.
        /// </summary>
        private Regex _modelNumberRegex = new Regex(@"[\da-z][\da-z\-\s_]{2,}", RegexOptions.Compiled);
        /// <summary>
        /// Matches innermost groups only: a parenthesised run containing no other parentheses, with
        /// the parentheses included in the match.
        /// </summary>
        private Regex _parenthesisRegex = new Regex(@"\([^()]+\)", RegexOptions.Compiled);

        /// <summary>
        /// SetupResource must run before Factory.GetResource so the ignore words used by
        /// IgnoreWordFound are loaded. Repeated construction does not reload, because setup returns
        /// early once the configuration is marked as set.
        /// </summary>
        public IdentifierLogic()
        {
            _resourceLogic = Factory.GetResourceLogic();
            _resourceLogic.SetupResource();
            _resource = Factory.GetResource();
        }

        /// <summary>
        /// Gets an advanced device number with spaces and slashes
        /// Uses multiple logics to determine the device number
        /// </summary>
        /// <param name="userAgentStringLower">The user agent</param>
        /// <param name="brand">The known brand name (manufacturer name) for the device in lowercase</param>
        /// <returns>The device number</returns>
        public string GetAdvancedModelNumber(string userAgentStringLower, string brand = "")
        {
            // A null brand becomes empty. That makes FindAfterBrand return null, so the chain
            // effectively starts with the build-based step.
            var brandLower = (brand ?? string.Empty).ToLower();
            // Found once and shared by the build step. Any value at or below zero is treated as no
            // usable "build/" marker.
            var buildPosition = Common.FastIndexOf(userAgentStringLower, "build/");

            string modelNumber;

            // The brand step runs first. Each later step is tried only when all earlier ones
            // returned null or empty.
            modelNumber = FindAfterBrand(userAgentStringLower, brandLower);
            if (!string.IsNullOrEmpty(modelNumber))
            {
                return modelNumber;
            }

            modelNumber = FindByBuildWithSpace(userAgentStringLower, buildPosition);
            if (!string.IsNullOrEmpty(modelNumber))
            {
                return modelNumber;
            }

            modelNumber = FindByMobileSlash(userAgentStringLower);
            if (!string.IsNullOrEmpty(modelNumber))
            {
                return modelNumber;
            }

            modelNumber = FindInsideParenthesis(userAgentStringLower);
            if (!string.IsNullOrEmpty(modelNumber))
            {
                return modelNumber;
            }

            // Last resort. It may return null, which GetIdentifier treats as no identifier.
            return GetModelFirstWord(userAgentStringLower);
        }

        private string GetModelFirstWord(string userAgentLower)
        {
            // Splits on Common.SplitCharacters and takes the first piece. An agent with no pieces
            // gives null, which LooksLikeAModelNumber rejects.
            var lastResortModel = userAgentLower.Split(Common.SplitCharacters, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
            if (LooksLikeAModelNumber(lastResortModel))
            {
                return lastResortModel.ToUpper();
            }

            return null;
        }


        /// <summary>
        /// Gets a device number with spaces and slashes
        /// </summary>
        /// <param name="userAgentStringLower">The user agent</param>
        /// <param name="brand">The known brand name (manufacturer name) for the device in lowercase</param>
        /// <returns>The device number</returns>
        public string GetModelNumber(string userAgentStringLower, string brand = "")
        {
            // Runs the same chain as GetAdvancedModelNumber up to the mobile-slash step, without
            // the parenthesis and first-word fallbacks. It returns null or empty when those three
            // steps all fail.
            var brandLower = (brand ?? string.Empty).ToLower();
            var buildPosition = Common.FastIndexOf(userAgentStringLower, "build/");

            string modelNumber;

            modelNumber = FindAfterBrand(userAgentStringLower, brandLower);
            if (!string.IsNullOrEmpty(modelNumber))
            {
                return modelNumber;
            }

            modelNumber = FindByBuildWithSpace(userAgentStringLower, buildPosition);
            if (!string.IsNullOrEmpty(modelNumber))
            {
                return modelNumber;
            }

            if (string.IsNullOrEmpty(modelNumber))
            {
                modelNumber = FindByMobileSlash(userAgentStringLower);
                if (!string.IsNullOrEmpty(modelNumber))
                {
                    return modelNumber;
                }
            }

            return modelNumber;
        }

        /// <summary>
        /// Walks the groups from last to first, so a model-like token in a later group wins. For
        /// example, "(linux; android 4.4; sm-g900f)" gives "SM-G900F" unless that token contains an
        /// ignore word. When no group yields a model-like token, the method falls back to a spaced
        /// candidate.
        /// </summary>
        private string FindInsideParenthesis(string userAgentStringLower)
        { 
            string truckFocus = null;

            var modelMatches = _parenthesisRegex.Matches(userAgentStringLower);

            //Go backwards to get closest match
            for (int j = modelMatches.Count - 1; j >= 0; j--)
            {
                var parenthesisMatch = modelMatches[j].Value;
                var modelInformation = GetInnerMatch(parenthesisMatch);

                if (!string.IsNullOrEmpty(modelInformation.ModelNumber))
                {
                    return modelInformation.ModelNumber.ToUpper();
                }

                // Only the first spaced candidate found while walking backwards is kept, which is
                // the one from the rightmost group that had one.
                if (string.IsNullOrEmpty(truckFocus))
                {
                    truckFocus = modelInformation.ModelNumberWithSpace;
                }
            }

            if (!string.IsNullOrEmpty(truckFocus))
            {
                return truckFocus.ToUpper();
            }
            else
            {
                return truckFocus;
            }
        }

        /// <summary>
        /// Tokens containing an ignore word are skipped entirely. Every other token that fails
        /// LooksLikeAModelNumber, including letter-only words such as "linux", overwrites
        /// ModelNumberWithSpace, so it ends up holding the last such token in the group.
        /// </summary>
        private ModelNumberInfo GetInnerMatch(string parenthesisMatch)
        {
            ModelNumberInfo modelNumberInfo = new ModelNumberInfo();

            var modelMatches = _modelNumberRegex.Matches(parenthesisMatch);
            for (int i = 0; i < modelMatches.Count; i++)
            {
                string value = modelMatches[i].Value;
                if (IgnoreWordFound(value))
                {
                    continue;
                }

                if (LooksLikeAModelNumber(value))
                {
                    //If a model number has was not found yet, set it
                    if (string.IsNullOrEmpty(modelNumberInfo.ModelNumber))
                    {
                        modelNumberInfo.ModelNumber = modelMatches[i].Value;
                    }
                }
                else
                {
                    //If the value contains a space, go with that, might me a device number
                    modelNumberInfo.ModelNumberWithSpace = modelMatches[i].Value;
                }
            }

            return modelNumberInfo;
        }

        /// <summary>
        /// Requires digits and at least one dot but no letters: "4.4.2" is a version, while "v4.4"
        /// and "44" are not. Used to reject a build-prefix result that is only a version.
        /// </summary>
        private bool LooksLikeAVersion(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            return
                !value.Any(char.IsLetter) &&
                value.Any(char.IsNumber) &&
                Common.FastContains(value, ".");
        }

        /// <summary>
        /// Requires at least one letter, one digit and no space: "sm-g900f" passes, while "1190"
        /// and "gt i9300" fail. char.IsLetter and char.IsNumber also accept non-Latin letters and
        /// digits.
        /// </summary>
        private bool LooksLikeAModelNumber(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            return
                value.Any(char.IsLetter) &&
                value.Any(char.IsNumber) &&
                !Common.FastContains(value, " ");
        }

        /// <summary>
        /// This is a substring test, so an ignore word inside a longer token also excludes it. The
        /// first hit ends the scan.
        /// </summary>
        private bool IgnoreWordFound(string value)
        {
            bool ignore = false;

            foreach (var ignoreIdentifierWord in _resource.IgnoreIdentifierWords)
            {
                if (value.Contains(ignoreIdentifierWord))
                {
                    ignore = true;
                    break;
                }
            }

            return ignore;
        }

        /// <summary>
        /// Takes the text from just after the first " mobile/" up to where Common.FindEnd stops
        /// (slash mode on), or to the end of the agent when FindEnd returns a negative value.
        /// Returns null when the marker is absent and the trimmed text, upper-cased, otherwise.
        /// </summary>
        private string FindByMobileSlash(string userAgentLower)
        {
            string deviceNumber = null;

            if (Common.FastContains(userAgentLower, " mobile/"))
            {
                var mobilePosition = Common.FastIndexOf(userAgentLower, " mobile/") + " mobile/".Length;
                var mobileEnd = Common.FindEnd(userAgentLower, mobilePosition, true);
                if (mobileEnd >= 0)
                {
                    deviceNumber = Common.TrimChars(
                        userAgentLower.Substring(mobilePosition, mobileEnd - mobilePosition));
                }
                else
                {
                    deviceNumber = Common.TrimChars(userAgentLower.Substring(mobilePosition));
                }
            }

            if (string.IsNullOrEmpty(deviceNumber))
            {
                return deviceNumber;
            }

            return deviceNumber.ToUpper();
        }

        /// <summary>
        /// Walks backwards from two characters before "build/", skipping the separator just in
        /// front of it, to the nearest ';', space, ')' or '/'. Because a space stops the walk, only
        /// the last word is taken: "; gt i9300 build/jzo54k" gives "I9300".
        /// </summary>
        private string FindByBuildNoSpace(string userAgentLower, int buildPosition)
        {
            string deviceNumber = null;

            if (buildPosition <= 0)
            {
                return deviceNumber;
            }

            int buildStart = -1;

            //Start the first slash or semi-color or paren after build
            for (int i = buildPosition - 2; i >= 0; i--)
            {
                if (userAgentLower[i] == ';' || userAgentLower[i] == ' ' || userAgentLower[i] == ')' || userAgentLower[i] == '/')
                {
                    buildStart = i + 1;
                    break;
                }
            }

            // Requires the span from buildStart to the marker to hold at least one character
            // besides the separator before "build/". Shorter spans give null.
            if (buildStart >= 0 && buildPosition >= 1 && buildPosition - 1 > buildStart)
            {
                deviceNumber = Common.TrimChars(userAgentLower.Substring(buildStart, buildPosition - buildStart));
            }

            if (string.IsNullOrEmpty(deviceNumber))
            {
                return deviceNumber;
            }

            return deviceNumber.ToUpper();
        }

        /// <summary>
        /// Uses the same backward walk as FindByBuildNoSpace, but spaces do not stop it, so "; gt
        /// i9300 build/jzo54k" gives "GT I9300". A result that looks like a version, e.g. from ";
        /// 5.0 build/", is rejected with null so the chain moves on.
        /// </summary>
        private string FindByBuildWithSpace(string userAgentLower, int buildPosition)
        {
            string deviceNumber = null;

            if (buildPosition <= 0)
            {
                return deviceNumber;
            }

            int buildStart = -1;

            //Start the first slash or semi-colon or paren after build
            for (int i = buildPosition - 2; i >= 0; i--)
            {
                if (userAgentLower[i] == ';' || userAgentLower[i] == ')' || userAgentLower[i] == '/')
                {
                    buildStart = i + 1;
                    break;
                }
            }

            if (buildStart >= 0 && buildPosition >= 1 && buildPosition - 1 > buildStart)
            {
                deviceNumber = Common.TrimChars(userAgentLower.Substring(buildStart, buildPosition - buildStart));
            }

            if (string.IsNullOrEmpty(deviceNumber))
            {
                return deviceNumber;
            }

            if (LooksLikeAVersion(deviceNumber))
            {
                return null;
            }

            return deviceNumber.ToUpper();
        }

        /// <summary>
        /// Runs only when the brand appears followed directly by a space or ';'. Extraction starts
        /// one character past the brand's first occurrence and runs to Common.FindEnd, or to the
        /// end of the agent. Results beginning with "build" or "browser" are rejected. An embedded
        /// "build/" is cut off together with the character before it, so "sm-g900f build/kot49h"
        /// becomes "SM-G900F".
        /// </summary>
        private string FindAfterBrand(string userAgentLower, string brandLower)
        {
            string deviceNumber = null;

            if (!string.IsNullOrEmpty(brandLower) && Common.FastContains(userAgentLower, brandLower))
            {
                var hasSpace = Common.FastContains(userAgentLower, brandLower + " ");
                var hasSemi = Common.FastContains(userAgentLower, brandLower + ";");

                if (!hasSpace && !hasSemi)
                {
                    return deviceNumber;
                }

                var startPosition = userAgentLower.IndexOf(brandLower, StringComparison.Ordinal) + brandLower.Length + 1;
                var endPosition = Common.FindEnd(userAgentLower, startPosition, false);

                if (endPosition >= 0)
                {
                    deviceNumber = Common.TrimChars(userAgentLower.Substring(startPosition, endPosition - startPosition));
                }
                else
                {
                    deviceNumber = Common.TrimChars(userAgentLower.Substring(startPosition));
                }

                if (deviceNumber.StartsWith("build"))
                {
                    return null;
                }

                if (deviceNumber.StartsWith("browser"))
                {
                    return null;
                }

                var buildPosition = Common.FastIndexOf(deviceNumber, "build/");
                if (buildPosition > -1)
                {
                    // The StartsWith("build") test above guarantees the marker is not at index 0,
                    // so the length buildPosition - 1 is never negative here.
                    deviceNumber = deviceNumber.Substring(0, buildPosition - 1);
                }
            }

            if (string.IsNullOrEmpty(deviceNumber))
            {
                return deviceNumber;
            }

            return deviceNumber.ToUpper();
        }


        /// <summary>
        /// Works on the original-case info.UserAgent. Returns info.ModelName when the number
        /// contains ';' or the model name contains "iPad". A number directly followed by '(', ')'
        /// or ';' is returned as is. Otherwise the next token after one separator character is
        /// appended with a space, read up to Common.FindEnd, with slash mode on when the number is
        /// followed by '/'.
        /// </summary>
        private string BuildModelNumber(DeviceInformation info, string modelNumber)
        {
            if (modelNumber.IndexOf(';') >= 0)
            {
                return info.ModelName;
            }
            else if (info.ModelName != null && info.ModelName.Contains("iPad"))
            {
                return info.ModelName;
            }
            else
            {
                modelNumber = modelNumber.Trim();

                bool openParen = Common.FastContains(info.UserAgent, modelNumber + "(");
                bool closeParen = Common.FastContains(info.UserAgent, modelNumber + ")");
                bool semi = Common.FastContains(info.UserAgent, modelNumber + ";");
                bool slash = Common.FastContains(info.UserAgent, modelNumber + "/");

                if (openParen || closeParen || semi)
                {
                    return modelNumber;
                }

                var startPosition = info.UserAgent.IndexOf(modelNumber, StringComparison.Ordinal) + modelNumber.Length + 1;

                // The number ends the agent, or only one character follows it, so there is nothing
                // to append.
                if (startPosition > info.UserAgent.Length - 1)
                {
                    return modelNumber;
                }

                var endPosition = Common.FindEnd(info.UserAgent, startPosition, slash);

                string deviceNumber;

                if (endPosition >= 0)
                {
                    deviceNumber = string.Format
                    (
                        "{0} {1}",
                        modelNumber,
                        Common.TrimChars(info.UserAgent.Substring(startPosition, endPosition - startPosition))
                    );
                }
                else
                {
                    deviceNumber = string.Format
                    (
                        "{0} {1}",
                        modelNumber,
                        Common.TrimChars(info.UserAgent.Substring(startPosition))
                    );
                }

                // Cut off trailing tokens
                var likePos = Common.FastIndexOf(deviceNumber, "like");
                // Text from the first "like" onward, even inside a word, is dropped together with
                // the character before it, so "X Y like Z" becomes "X Y".
                if (likePos > 0)
                {
                    deviceNumber = deviceNumber.Substring(0, likePos - 1);
                }

                return deviceNumber;
            }
        }

        /// <summary>
        /// Gets a model number from the user agent
        /// </summary>
        /// <param name="userAgentLower">The user agent lowercase</param>
        /// <returns>The model number</returns>
        public string GetIdentifier(string userAgentLower)
        {
            // Starts from the advanced chain without a brand, so FindAfterBrand never contributes
            // here.
            string modelNumber = GetAdvancedModelNumber(userAgentLower);

            if (string.IsNullOrEmpty(modelNumber))
            {
                return null;
            }

            //Small device numbers are often wrong (i.e. 1190)
            if (modelNumber.Length >= MIN_SIZE && !Common.FastContains(modelNumber, " ") && !Common.FastContains(modelNumber, "+"))
            {
                return modelNumber;
            }

            var buildPosition = Common.FastIndexOf(userAgentLower, "build/");
            // The single word before "build/" is preferred next, when it is long enough,
            // model-like and free of '+'.
            var buildValue = FindByBuildNoSpace(userAgentLower, buildPosition);

            if (!string.IsNullOrEmpty(buildValue) && buildValue.Length >= MIN_SIZE && LooksLikeAModelNumber(buildValue) && 
                !Common.FastContains(buildValue, "+"))
            {
                return buildValue;
            }

            // For a spaced result such as "GT I9300", the first word "GT" is too short, so the
            // search continues.
            if (Common.FastContains(modelNumber, " "))
            {
                var firstWord = modelNumber.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();

                if (LooksLikeAModelNumber(firstWord) && firstWord.Length >= MIN_SIZE)
                {
                    return firstWord;
                }
            }

            // Builds the span from the nearest ';', '(' or ')' before "build/" up to where
            // Common.FindEnd stops after it, so the span can include the build token. Returns null
            // when no start or end is found or the span starts with "BUILD", and the unchanged
            // model number when there is no usable build marker.
            string fullBuildWithSpaces = GetFullBuildWithSpaces(userAgentLower, modelNumber, buildPosition);

            string slashyWord = HandleSlashyWords(fullBuildWithSpaces);
            // HandleSlashyWords returns any non-empty input in some form. The parenthesis step
            // below is therefore reached only when the full build span came back null or empty.
            if (!string.IsNullOrEmpty(slashyWord))
            {
                return slashyWord;
            }

            return HandleParenthesisWords(userAgentLower, modelNumber, buildPosition);
        }

        /// <summary>
        /// Takes the span from just after the nearest ';' before "build/" up to Common.FindEnd,
        /// upper-cased and trimmed. Only the text before its first '(' is kept, and it replaces the
        /// model number only when strictly longer. Without a usable marker the model number is
        /// returned; with no start or end, or a span starting with "BUILD", the result is null.
        /// </summary>
        private string HandleParenthesisWords(string userAgentLower, string modelNumber, int buildPosition)
        {
            if (buildPosition <= 0)
            {
                return modelNumber;
            }

            //Start the first slash or semicolon after ;
            int buildStart = -1;
            for (int i = buildPosition - 2; i >= 0; i--)
            {
                if (userAgentLower[i] == ';')
                {
                    buildStart = i + 1;
                    break;
                }
            }

            int buildEnd = Common.FindEnd(userAgentLower, buildPosition, false);
            if (buildStart < 0 || buildEnd < 0)
            {
                return null;
            }

            var parenthesisWord = userAgentLower.Substring(buildStart, buildEnd - buildStart).ToUpper().Trim();

            if (parenthesisWord.StartsWith("BUILD"))
            {
                return null;
            }

            var parenthesisResult =
                parenthesisWord.Split(new[] { '(' },
                    StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? string.Empty;

            if (parenthesisResult.Length > (modelNumber ?? string.Empty).Length)
            {
                return Common.TrimChars(parenthesisResult);
            }

            return modelNumber;
        }

        /// <summary>
        /// Splits on '/'. With more than one part, the first part is returned when it is at least
        /// MIN_SIZE long and model-like, so "SM-G900F/ABC" gives "SM-G900F". Otherwise the whole
        /// input comes back unchanged.
        /// </summary>
        private string HandleSlashyWords(string fullBuildWithSpaces)
        {
            if (string.IsNullOrEmpty(fullBuildWithSpaces))
            {
                return fullBuildWithSpaces;
            }

            var slashes = fullBuildWithSpaces.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

            if (slashes.Length == 1)
            {
                return fullBuildWithSpaces;
            }

            var firstValue = slashes.First();

            if (firstValue.Length >= MIN_SIZE && LooksLikeAModelNumber(firstValue))
            {
                return firstValue;
            }

            return fullBuildWithSpaces;
        }

        private string GetFullBuildWithSpaces(string userAgentLower, string modelNumber, int buildPosition)
        {
            if (buildPosition <= 0)
            {
                return modelNumber;
            }

            //Start the first slash or paren or semicolon after build
            int buildStart = -1;
            for (int i = buildPosition - 2; i >= 0; i--)
            {
                // Unlike the other backward scans, '(' also stops this one, so the span never
                // reaches back past an opening parenthesis.
                if (userAgentLower[i] == ';' || userAgentLower[i] == '(' || userAgentLower[i] == ')')
                {
                    buildStart = i + 1;
                    break;
                }
            }

            int buildEnd = Common.FindEnd(userAgentLower, buildPosition, false);
            if (buildStart < 0 || buildEnd < 0)
            {
                return null;
            }

            var parenthesisResult = userAgentLower.Substring(buildStart, buildEnd - buildStart).ToUpper().Trim();

            if (parenthesisResult.StartsWith("BUILD"))
            {
                return null;
            }

            return parenthesisResult;
        }
    }
}
