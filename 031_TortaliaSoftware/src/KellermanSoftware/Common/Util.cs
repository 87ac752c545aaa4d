#region Namespaces

using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

#endregion

namespace KellermanSoftware.Common
{
    internal static class Util
    {
        #region Methods
        /// <summary>
        /// Gets the domain from an email address
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public static string GetDomainForEmail(string email)
        {
            string[] parts = email.Split('@');

            //Return the domain or an empty string
            return (parts.Length == 2 ? parts[1].Trim() : string.Empty);
        }

        /// <summary>
        /// Gets the current directory of the executable running. Also used for .NET Core Applications
        /// This allows you to start the exe from the bin\debug folder with no dll file issues
        /// since Directory.GetCurrentDirectory() will give you the installation folder
        /// where dnx command found the dll instead of the actual folder of the running exe.
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentDirectory()
        {
            return PathSlash(AppContext.BaseDirectory);
        }

        /// <summary>
        /// Ensures a trailing \ on a path. Handles if the path passed in is string.empty
        /// C:\Temp becomes C:\Temp\
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string PathSlash(string path)
        {
            // Uses the separator of the current OS, so on Linux "/tmp" becomes "/tmp/".
            string slash = Convert.ToString(DirectorySeparatorChar);

            // An empty path stays empty instead of becoming a bare separator, which would point at
            // the root.
            if (path.Length == 0)
            {
                return path;
            }

            if (path.EndsWith(slash))
            {
                return path;
            }

            return path + slash;
        }

        /// <summary>
        /// Gets the DirectorySeparatorChar such as / or \ the OS uses
        /// </summary>
        public static char DirectorySeparatorChar
        {
            get
            {
                return Path.DirectorySeparatorChar;
            }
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
        /// <param name="host"></param>
        /// <returns></returns>
        public static IPAddress ResolveHostName(string host)
        {
            // The local names are mapped to the loopback address so they never go to DNS. The
            // comparison ignores case.
            if (host.ToLower() == "localhost" || host.ToLower() == Environment.MachineName.ToLower())
            {
                host = "127.0.0.1";
            }

            IPAddress ipAddress;
            // When parsing fails, ipAddress is left null, which sends the lookup to DNS. Only the
            // first address DNS returns is used.
            IPAddress.TryParse(host, out ipAddress);

            //Not on the machine, look it up
            return ipAddress ?? Dns.GetHostEntryAsync(host).Result.AddressList[0];
        }        

        /// <summary>
        /// Takes a stream and reads the data into a string
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static string GetStringFromStream(Stream stream)
        {
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Determines if a directory is writable
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool Writable(string path)
        {
            // Every call uses the same TSTDIR folder name, so calls are serialised to stop one
            // call deleting another's test folder.
            lock (_locker)
            {
                if (path.Length == 0)
                {
                    throw new ArgumentNullException("path");
                }

                bool writable = false;
                try
                {
                    //Does not throw on directory does not exist
                    string path_t = System.IO.Path.Combine(path, "TSTDIR");

                    // A TSTDIR left over from an earlier run is removed recursively, together with
                    // its contents.
                    if (System.IO.Directory.Exists(path_t))
                    {
                        System.IO.Directory.Delete(path_t, true);
                    }

                    System.IO.Directory.CreateDirectory(path_t);

                    string tfile = System.IO.Path.Combine(path_t, "TSTFILE.TXT");
                    Encoding e = Encoding.GetEncoding(0);

                    using (FileStream f = new FileStream(tfile, System.IO.FileMode.OpenOrCreate))
                    {
                        using (StreamWriter s = new StreamWriter(f, e))
                        {
                            s.Write("This is a test\n");
                        }
                    }

                    System.IO.File.Delete(tfile);
                    System.IO.Directory.Delete(path_t);
                    writable = true;
                }
                catch
                {
                    writable = false;
                }

                return writable;
            }
        }


        /// <summary>
        /// Extracts a path from a file as long as there is an extension on the filename.
        /// calling this on a directory such as C:\temp will return string.empty while
        /// C:\temp\file.txt will return C:\temp
        /// </summary>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public static string ExtractPath(string fullPath)
        {
            if (fullPath.Length == 0)
            {
                throw new ArgumentNullException("fullPath");
            }

            // A path is returned unchanged when it has no file name or no extension. So
            // "C:\temp\file.txt" gives "C:\temp", but "C:\temp\file" gives itself back.
            if (Path.GetFileName(fullPath).Length == 0 || Path.GetExtension(fullPath).Length == 0)
            {
                return fullPath;
            }

            return Path.GetDirectoryName(fullPath);
            
        }

        public static bool MoreThanThreePeriods(string input)
        {
            // Input is upper-cased so the title checks below match regardless of case.
            input = input.ToUpper();

            //Don't flag these as invalid
            if (input.StartsWith("DR") || input.EndsWith("JR") || input.EndsWith("SR"))
            {
                return false;
            }

            // Matches four or more letter runs at the start, each followed by a period.
            // "A.B.C.D.SMITH" is flagged, but "A.B.C" is not.
            Regex validate = new Regex("^([A-Za-z]+\\.){4,}");

            return validate.IsMatch(input);
        }

        public static bool ExcessiveConsonants(string input)
        {
            // Flags nine or more characters in a row that are not vowels, digits, '.', '_', '-' or
            // '@'. 'y' and other symbols such as '+' count toward the run, so "bcdfghjkl" is
            // flagged.
            Regex validate = new Regex("[^_\\-@0123456789\\.aeiouAEIOU]{9,}");

            return validate.IsMatch(input);
        }

        public static bool ContainsNumbersAndLetters(string input)
        {
            Regex hasLetters = new Regex("[a-zA-Z]");
            Regex hasNumbers = new Regex("[\\d]");

            return hasLetters.IsMatch(input) && hasNumbers.IsMatch(input);
        }

        public static bool IsNumeric(string input)
        {
            return _numericRegex.IsMatch(input);
        }
        public static bool ContainsVowelsOrY(string input)
        {
            return _vowelOrYRegex.IsMatch(input);
        }

        public static bool AllSameLetter(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return false;
            }

            // The empty case was handled above, so index 0 always exists here.
            char first = input.ToCharArray()[0];

            foreach (char c in input)
            {
                if (c != first) return false;
            }
            return true;
        }

        public static string LowerAlphaNumericSentence(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            // Lower-casing happens first because the replacement regex only keeps a-z and 0-9.
            input = input.ToLower();
            // The padding puts a space before the first word and after the last. "Hi, Bob" becomes
            // " hi  bob " at this point and " hi bob " after the next line.
            input = " " + _notAlphaNumeric.Replace(input, " ") + " ";
            input = input.Replace("  ", " ");
            return input;
        }

        public static int RandomInt(int min, int max)
        {
            //MSDN states random is not thread safe
            lock (randomGen)
            {
                // The upper bound is exclusive, so RandomInt(1, 6) returns 1 to 5.
                return randomGen.Next(min, max);
            }
        }

        public static string GetEnumDescription(Enum value)
        {
            string description = string.Empty;

            if (value != null)
            {
                DisplayAttribute[] attributes = (DisplayAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DisplayAttribute), false);

                // Falls back to the enum member name when it has no DisplayAttribute. A null value
                // gives an empty string.
                description = attributes.Length > 0 ? attributes[0].Description : value.ToString();
            }

            return description;

        }
        #endregion

        #region Members
        private static readonly object _locker = new object();
        private static Random randomGen = new Random();
        private static Regex _notAlphaNumeric = new Regex("[^a-z0-9]", RegexOptions.Compiled);
        private static Regex _vowelOrYRegex = new Regex("[aeiouyAEIOUY]", RegexOptions.Compiled);
        private static Regex _numericRegex = new Regex(@"^\d+$", RegexOptions.Compiled);
        #endregion

    }
}
