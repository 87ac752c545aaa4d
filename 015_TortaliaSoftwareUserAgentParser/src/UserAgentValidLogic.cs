using System;
using System.Web;

namespace TortaliaSoftware.UserAgentParser
{
    public class UserAgentValidLogic
    {
        private readonly EmailValidationLogic _emailValidationLogic = new EmailValidationLogic();

        /// <summary>
        /// Determines if a user agent is valid. This is very basic, the main purpose is to determine if the user agent
        /// is much different than expected.  We are avoiding aggressive checking because many devices, spambots, crawlers,etc
        /// do not completely adhere to RFC standards
        /// </summary>
        /// <param name="userAgent">The user agent</param>
        /// <returns>A empty string if the user agent is valid OR a string of the reason it is not valid</returns>
        public string UserAgentValid(string userAgent)
        {
            //Normalize the input string
            userAgent = (userAgent ?? string.Empty).Trim().ToLower();

            // Empty text, or text that is all whitespace before trimming, ends up here.
            if (string.IsNullOrEmpty(userAgent))
            {
                return "The User Agent is null or empty";
            }

            //Min length for a valid user agent
            if (userAgent.Length <= 3)
            {
                return "The User Agent has less than three characters. Valid existing user agents are all more than three characters.";
            }

            // Per RFC 7231 Section-5.5.3 the product name must be at the start
            if (userAgent.StartsWith("http:") || userAgent.StartsWith("https:"))
            {
                return "The User Agent is a URL not a user agent. Per RFC 7231 Section-5.5.3 it must begin with a product name.";
            }

            // Per RFC 7231 Section-5.5.3 the product name cannot be an email address
            if (_emailValidationLogic.IsEmailSyntaxValid(userAgent))
            {
                return "The User Agent is an email address not a user agent. Per RFC 7231 Section-5.5.3 it must begin with a product name.";
            }

            //Two single quotes in a row 
            if (userAgent.Contains("''"))
            {
                return "The User Agent is not well formatted, it contains two apostrophes in a row.";
            }

            // Checked on the trimmed, lower-cased text.
            if (userAgent.StartsWith("\""))
            {
                return "The User Agent is not well formatted, cannot start with a \".  Per RFC 7231 Section-5.5.3 it must begin with a product name.";
            }

            // Per RFC 7231 Section-5.5.3 the product version must be valid or omitted, x.x is always used as version
            if (Common.FastContains(userAgent, "x.x"))
            {
                return "The User Agent Product Version is not well formatted. Per RFC 7231 Section-5.5.3 it must begin with a product name followed by an optional version number.";
            }

            /*
            * Bots, spiders, crawlers and link checkers are accepted
            */
            if (Common.FastContains(userAgent, "bot") || Common.FastContains(userAgent, "spider") || Common.FastContains(userAgent, "crawler") || Common.FastContains(userAgent, "link"))
            {
                return string.Empty;
            }

            // Safe to index because the length is known to be over three.
            if (!char.IsLetter(userAgent[0]))
            {
                return "The User Agent must begin with a letter. Per RFC 7231 Section-5.5.3 it must begin with a product name.";
            }

            //Should be some values per RFC 7231 Section-5.5.3
            /* User-Agent = product *( RWS ( product / comment ) )
                product = token ["/" product-version]
                comment = DQUOTE *( ctext / quoted-pair ) DQUOTE
                * Check for a sentence, which is not a product */
            if (IsASentence(userAgent))
            {
                return "The User Agent has a period but it is missing the Product Version. Per RFC 7231 Section-5.5.3 it must begin with a product name followed by an optional version number.";
            }

            // Any entity that decodes to something else, such as &amp;, marks the text as encoded.
            if (HttpUtility.HtmlDecode(userAgent) != userAgent)
            {
                return "The User Agent is not well formatted, it contains HTML encoded strings.";
            }

            if (!ParenthesisMatch(userAgent))
            {
                return "The User Agent is not well formatted, there is a mismatch of parenthesis. Per RFC 7231 Section-5.5.3 comments should be enclosed in parenthesis.";
            }

            if (!SquareBracketMatch(userAgent))
            {
                return "The User Agent is not well formatted, there is a mismatch of square brackets. It looks like the user agent was cut off.";
            }

            return string.Empty;
        }

        /// <summary>
        /// Only compares counts, not order or nesting: "][" counts as matched.
        /// </summary>
        private bool SquareBracketMatch(string userAgent)
        {
            int openingBrackets = 0;
            int closingBrackets = 0;

            foreach (char c in userAgent)
            {
                if (c == '[')
                {
                    openingBrackets++;
                }
                else if (c == ']')
                {
                    closingBrackets++;
                }
            }

            return openingBrackets == closingBrackets;
        }

        /// <summary>
        /// Counts only, so ")(" is accepted.
        /// </summary>
        private bool ParenthesisMatch(string userAgent)
        {
            int openingParenthesis = 0;
            int closingParenthesis = 0;

            foreach (char c in userAgent)
            {
                if (c == '(')
                {
                    openingParenthesis++;
                }
                else if (c == ')')
                {
                    closingParenthesis++;
                }
            }

            return openingParenthesis == closingParenthesis;
        }

        /// <summary>
        /// True only for text with a period made up only of letters, spaces and periods, such as
        /// "hello there." A digit, slash or other symbol makes it false.
        /// </summary>
        private bool IsASentence(string userAgent)
        {
            if (!userAgent.Contains("."))
            {
                return false;
            }

            bool onlyLettersSpacesOrPeriods = true;
            foreach (char c in userAgent)
            {
                if (!char.IsLetter(c) && c != ' ' && c != '.')
                {
                    onlyLettersSpacesOrPeriods = false;
                    break;
                }
            }

            return onlyLettersSpacesOrPeriods;
        }
    }
}
