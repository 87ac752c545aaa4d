using System;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace KellermanSoftware.Common
{
    /// <summary>
    ///     The members of 031's Util (031_TortaliaSoftware/src/KellermanSoftware/Common/Util.cs) that the e-mail
    ///     validation library calls and 040's copy lacks; the string and enum helpers are called as extensions there
    /// </summary>
    public static partial class Util
    {
        private static Random randomGen = new Random();
        private static Regex _notAlphaNumeric = new Regex("[^a-z0-9]", RegexOptions.Compiled);
        private static Regex _vowelOrYRegex = new Regex("[aeiouyAEIOUY]", RegexOptions.Compiled);
        private static Regex _numericRegex = new Regex(@"^\d+$", RegexOptions.Compiled);

        /// <summary>
        /// Gets the domain from an email address
        /// </summary>
        public static string GetDomainForEmail(string email)
        {
            string[] parts = email.Split('@');

            //Return the domain or an empty string
            return (parts.Length == 2 ? parts[1].Trim() : string.Empty);
        }

        /// <summary>
        /// Determines if there is a network adapter that is valid
        /// </summary>
        public static bool ConnectedToInternet()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        ///  Returns the IP address for a hostname
        /// </summary>
        public static IPAddress ResolveHostName(string host)
        {
            if (host.ToLower() == "localhost" || host.ToLower() == Environment.MachineName.ToLower())
            {
                host = "127.0.0.1";
            }

            IPAddress ipAddress;
            IPAddress.TryParse(host, out ipAddress);

            //Not on the machine, look it up
            return ipAddress ?? Dns.GetHostEntryAsync(host).Result.AddressList[0];
        }

        public static bool MoreThanThreePeriods(this string input)
        {
            input = input.ToUpper();

            //Don't flag these as invalid
            if (input.StartsWith("DR") || input.EndsWith("JR") || input.EndsWith("SR"))
            {
                return false;
            }

            Regex validate = new Regex("^([A-Za-z]+\\.){4,}");

            return validate.IsMatch(input);
        }

        public static bool ExcessiveConsonants(this string input)
        {
            Regex validate = new Regex("[^_\\-@0123456789\\.aeiouAEIOU]{9,}");

            return validate.IsMatch(input);
        }

        public static bool ContainsNumbersAndLetters(this string input)
        {
            Regex hasLetters = new Regex("[a-zA-Z]");
            Regex hasNumbers = new Regex("[\\d]");

            return hasLetters.IsMatch(input) && hasNumbers.IsMatch(input);
        }

        public static bool IsNumeric(this string input)
        {
            return _numericRegex.IsMatch(input);
        }

        public static bool ContainsVowelsOrY(this string input)
        {
            return _vowelOrYRegex.IsMatch(input);
        }

        public static bool AllSameLetter(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return false;
            }

            char first = input.ToCharArray()[0];

            foreach (char c in input)
            {
                if (c != first) return false;
            }
            return true;
        }

        public static string LowerAlphaNumericSentence(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            input = input.ToLower();
            input = " " + _notAlphaNumeric.Replace(input, " ") + " ";
            input = input.Replace("  ", " ");
            return input;
        }

        public static int RandomInt(int min, int max)
        {
            //MSDN states random is not thread safe
            lock (randomGen)
            {
                return randomGen.Next(min, max);
            }
        }

        /// <summary>
        /// The Description of the value's Display attribute, else its name
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            string description = string.Empty;

            if (value != null)
            {
                DisplayAttribute[] attributes = (DisplayAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DisplayAttribute), false);

                description = attributes.Length > 0 ? attributes[0].Description : value.ToString();
            }

            return description;
        }
    }
}
