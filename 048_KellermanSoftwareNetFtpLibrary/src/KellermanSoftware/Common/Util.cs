/*
 * Static helpers for string slicing, separator-delimited fields, file system checks and path
 * formatting. Several helpers are built from others: StringBetween chains StringAfter into
 * StringBefore, GetLastWords counts with NumberOfWords, reads each field with GetField and trims
 * with TakeOffEnd, and NumberOfWords uses Right for its trailing-separator test. PathSlash appends
 * DirectorySeparatorChar and shapes the results of GetSystemDrive and GetCurrentDirectory. The
 * only shared state is _locker, which serializes Writable, and no method needs another to be
 * called first.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;
using System.Xml.Serialization;
using System.Diagnostics;

namespace KellermanSoftware.Common
{
    /// <summary>
    /// Summary description for Util.
    /// </summary>
    internal static class Util
    {
        /// <summary>
        /// Taken by Writable on every call, so probes in this process never overlap on the same
        /// fixed test folder name.
        /// </summary>
        private static readonly object _locker = new object();

        /// <summary>
        /// Removes all letters from the string and returns only the numbers
        /// </summary>
        public static string ExtractNumbers(string value)
        {
            // Null and empty input come back unchanged rather than as an empty string.
            if (string.IsNullOrEmpty(value))
                return value;

            StringBuilder sb = new StringBuilder(value.Length);

            foreach (char c in value)
            {
                // char.IsNumber accepts any Unicode number character, not only 0-9, so "a1b2"
                // gives "12" but other numeric symbols are kept as well.
                if (char.IsNumber(c))
                    sb.Append(c);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Check we have a full enough set of rights on the folder to have it act as a TEMP folder
        /// </summary>
        public static bool HasReadPermission(string directoryPath)
        {
            try
            {

                // Gathers both explicit and inherited rules, with identities expressed as account
                // names where the system can translate them.
                AuthorizationRuleCollection arc = new DirectoryInfo(directoryPath).GetAccessControl().GetAccessRules(true, true, typeof(NTAccount));
                WindowsPrincipal w = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                bool IsGranted = false;

                foreach (FileSystemAccessRule rule in arc)
                {
                    // Only rules whose rights share at least one bit with the composite Read flag
                    // are weighed; all others are ignored.
                    if (0 != (rule.FileSystemRights & FileSystemRights.Read))
                    {
                        // "Everyone" rule doesn't have "StartsWith"
                        if (rule.IdentityReference.Value.StartsWith("S-1-"))
                        {
                            // An identity still in SID string form is tested as a
                            // SecurityIdentifier, because the name-based IsInRole overload takes
                            // an account name.
                            SecurityIdentifier s = new SecurityIdentifier(rule.IdentityReference.Value);
                            if (!w.IsInRole(s))
                                continue;
                        }
                        else if (!w.IsInRole(rule.IdentityReference.Value))
                        {
                            continue;
                        }

                        // deny rules takes priority over allow rules
                        // inherited rules are as good as not inherited ones
                        if (rule.AccessControlType == AccessControlType.Deny)
                            return false;
                        else if (rule.AccessControlType == AccessControlType.Allow)
                            IsGranted = true;
                    }
                }

                // True only if some matching Allow rule was seen and no matching Deny rule
                // appeared, whatever order the rules came in.
                return IsGranted;
            }
            catch
            {
                // Any failure, such as a missing folder or unreadable ACL, is reported as no
                // permission.
                return false;
            }

        }

        public static string ExtractFileName(string sFullPath)
        {
            return Path.GetFileName(sFullPath);
        }

        public static string GetSystemDrive()
        {
            // Reads Environment.SystemDirectory through reflection and keeps its root, so
            // "C:\Windows\system32" gives "C:\", which PathSlash leaves as is.
            return PathSlash(Path.GetPathRoot(typeof(Environment)
                         .GetProperty("SystemDirectory", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                         .GetValue(null, null) as string));
        }

        /// <summary>
        /// Get xml from an Object
        /// </summary>
        /// <param name="o">Object to serialize</param>
        /// <returns>XML output</returns>
        public static string GetXMLFromObject(object o)
        {
            // The serializer is built for the runtime type of o, so a derived instance is written
            // with its own members, and a null o throws here.
            XmlSerializer serializer = new XmlSerializer(o.GetType());

            using (StringWriter textWriter = new StringWriter())
            {
                using (var xmlWriter = System.Xml.XmlWriter.Create(textWriter))
                {
                    serializer.Serialize(xmlWriter, o);
                    return textWriter.ToString();
                }
            }
        }

        /// <summary>
        /// Returns everything after one string and before another string
        /// </summary>
        /// <param name="sentence">Sentence</param>
        /// <param name="fromWord">String to start with</param>
        /// <param name="toWord">String to end with</param>
        /// <returns>Everything inbetween</returns>
        public static string StringBetween(string sentence, string fromWord, string toWord)
        {
            // Example: "a[b]c" with "[" and "]" gives "b"; if either marker is missing the result
            // is empty.
            return StringBefore(StringAfter(sentence, fromWord), toWord);
        }


        /// <summary>
        /// Returns everything in the string after a certain point
        /// </summary>
        /// <param name="sentence">Sentence</param>
        /// <param name="word">Word to start at</param>
        /// <returns>Everything after word</returns>
        public static string StringAfter(string sentence, string word)
        {
            // Only the first occurrence counts; "x=1=2" after "=" gives "1=2".
            int iIndex = sentence.IndexOf(word);

            if (iIndex >= 0)
            {
                return sentence.Substring(iIndex + word.Length); // To handle unique strings
            }
            else
            {
                // A missing word yields an empty string, never the whole sentence.
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets everything before a certain position
        /// </summary>
        /// <param name="sentence">Sentence</param>
        /// <param name="word">Word to search for</param>
        /// <returns>All character before the specified string</returns>
        public static string StringBefore(string sentence, string word)
        {
            int iIndex = sentence.IndexOf(word);

            if (iIndex >= 0)
            {
                // Everything up to the first occurrence is returned, and the word itself is
                // dropped.
                return sentence.Substring(0, iIndex);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Are we running in a Windows App or Web App
        /// </summary>
        /// <returns>False when hosted by an ASP.NET worker process, otherwise true</returns>
        public static bool InWinFormApplication()
        {
            string name = Process.GetCurrentProcess().ProcessName;
            // Exactly these two process names return false; every other host is treated as a
            // desktop application.
            if (name.CompareTo("aspnet_wp") == 0)
                return false;
            if (name.CompareTo("w3wp") == 0)
                return false;

            return true;
        }

        /// <summary>
        /// Are we running from internal calls
        /// </summary>
        /// <returns>Internal</returns>
        public static bool InternalCall()
        {
            try
            {
                // Both paths return true, so callers always get true.
                return true;


            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Sets the file attribute to not read only
        /// </summary>
        /// <param name="sFile">File to make writeable</param>
        public static void MakeWritable(string sFile)
        {
            // A missing file is a silent no-op.
            if (File.Exists(sFile))
            {
                if ((File.GetAttributes(sFile) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    // Clears only the ReadOnly bit, so hidden, archive and other attributes are
                    // kept.
                    File.SetAttributes(sFile, File.GetAttributes(sFile) & ~(FileAttributes.ReadOnly));
                }
            }
        }

        /// <summary>
        /// The current directory where the application is running
        /// </summary>
        public static string GetCurrentDirectory()
        {
            // Uses the application base directory, not the process working directory, and ends it
            // with a separator.
            return PathSlash(AppContext.BaseDirectory);
        }


        /// <summary>
        /// Returns the Right iLength characters in the String oString
        /// </summary>
        /// <param name="oString">The string from which to get a substring</param>
        /// <param name="iLength">Number of characters from the right to return</param>
        /// <returns>The substring</returns>
        public static string Right(Object oString, int iLength)
        {
            String sString;
            int iThePlace;

            // A null oString throws here, since ToString is called on it directly.
            sString = oString.ToString();

            // Lengths beyond the string are clamped, and zero or negative lengths give "".
            if (iLength > sString.Length)
            {
                iLength = sString.Length;
            }

            if (iLength <= 0)
            {
                return "";
            }

            // Example: Right("abcdef", 2) starts at 6 - 2 = 4 and returns "ef".
            iThePlace = sString.Length - iLength;

            return sString.Substring(iThePlace, iLength);
        }


        public static string TakeOffEnd(String sIn, String sTakeOff)
        {
            String sNew = sIn;

            if (sIn.Length > 0)
            {
                // Removes at most one trailing copy of sTakeOff, so "a__" minus "_" is "a_"; an
                // empty sIn comes back untouched.
                if (sIn.EndsWith(sTakeOff))
                {
                    sNew = sIn.Substring(0, sIn.Length - sTakeOff.Length);
                }
            }

            return sNew;
        }

        /// <summary>
        /// Gets the words from the start word to the end of the sentence, ie Hello_You_There passing in 2 and _ would return You_There
        /// </summary>
        /// <param name="sSentence">Sentence</param>
        /// <param name="sSeperator">Seperator char</param>
        /// <param name="iStartWord">Start word</param>
        public static string GetLastWords(string sSentence, string sSeperator, int iStartWord)
        {
            string sNew = "";

            int iWords = NumberOfWords(sSentence, sSeperator);

            // Fields are numbered from 1. Tracing "Hello_You_There", "_", 2: three words, so
            // fields 2 and 3 build "You_There_" and TakeOffEnd drops the last "_". A start past
            // the word count leaves "".
            for (int i = iStartWord; i <= iWords; i++)
            {
                sNew = sNew + GetField(sSentence, i, sSeperator) + sSeperator;
            }

            sNew = TakeOffEnd(sNew, sSeperator);

            return sNew;
        }

        /// <summary>
        /// Returns the 1-based field at position, or "" when position is zero, negative or beyond
        /// the last field.
        /// </summary>
        public static string GetField(string sentence, int position, string seperator)
        {
            int oldPosition = 0;
            int iNewPosition;
            int currentPosition = 1;

            string word = "";

            iNewPosition = sentence.IndexOf(seperator, oldPosition);

            while (iNewPosition > -1)
            {
                // Example "Hello_You_There", position 2: the first separator is at 5, old moves to
                // 6, the next is at 9, so Substring(6, 3) gives "You".
                if (currentPosition == position)
                {
                    word = sentence.Substring(oldPosition, iNewPosition - oldPosition);
                    break;
                }

                currentPosition = currentPosition + 1;
                // Steps past the whole separator, so multi-character separators are skipped
                // cleanly.
                oldPosition = iNewPosition + seperator.Length;
                iNewPosition = sentence.IndexOf(seperator, oldPosition);
            }

            // if we didn't hit the seperator and there is something left and we are in the right position... ie there is no ending seperator and the seperator is the first word
            if (iNewPosition == -1 && oldPosition <= sentence.Length && currentPosition == position)
            {
                word = sentence.Substring(oldPosition);
            }


            return word;
        }


        /// <summary>
        /// Gets the number of words in a sentence
        /// </summary>
        /// <param name="sSentence">Sentence</param>
        /// <param name="sSeperator">Seperator</param>
        /// <returns>Number of words</returns>
        public static int NumberOfWords(string sSentence, string sSeperator)
        {
            int iLength = sSentence.Length;
            int iPos = 0;
            int iWords = 0;

            // Counts separator hits, moving only one character past each match; the bound of
            // length - 1 also caps the loop count.
            for (int i = 0; i < (iLength - 1); i++)
            {
                iPos = sSentence.IndexOf(sSeperator, iPos);

                if (iPos <= -1)
                {
                    break;
                }

                iWords = iWords + 1;
                ++iPos;
            }

            if (iLength > 0)
            {
                // Adds one for a final word when the sentence does not end with the separator.
                // Example "a_b_c": two hits plus one gives 3, while "a_b_" stays at 2. Because
                // Right returns one character, a longer separator never matches here, so the final
                // word is always counted for it.
                if (Right(sSentence, 1) != sSeperator)
                {
                    if (iLength > 0)
                    {
                        iWords = iWords + 1;
                    }
                }
            }

            return iWords;
        }

        /// <summary>
        /// Converts a 16 bit short to a high/low byte array
        /// </summary>
        /// <param name="val">Value to convert</param>
        /// <returns>Converted value</returns>
        public static byte[] ShortToByteArray(ushort val)
        {
            // Big-endian order, high byte first: 0x1234 becomes { 0x12, 0x34 }.
            return new byte[] { (byte)(val >> 8), (byte)(val & 0xff) };
        }

        /// <summary>
        /// Fast - Gets the size of a file in ANY folder system
        /// </summary>
        public static long GetFileSize(string path)
        {
            System.IO.FileInfo f = new System.IO.FileInfo(path);
            // FileInfo.Length throws if the file does not exist.
            return f.Length;
        }

        /// <summary>
        /// Is the folder writable by the application
        /// </summary>
        public static bool Writable(string path)
        {
            lock (_locker)
            {
                // Runs before the try, so an empty path throws to the caller instead of returning
                // false, and a null path throws on Length.
                if (path.Length == 0)
                    throw new ArgumentNullException("path");

                string sNewFolder;
                string sNewFile;
                string sNetworkFolder;
                bool bRetval = false;


                try
                {
                    sNewFolder = "TSTDIR";
                    sNetworkFolder = Path.Combine(path, sNewFolder);

                    if (Directory.Exists(sNetworkFolder))
                    {
                        // A leftover test folder from an earlier probe is removed with its
                        // contents so the create step starts from nothing.
                        Directory.Delete(sNetworkFolder, true);
                    }

                    Directory.CreateDirectory(sNetworkFolder);

                    sNewFile = Path.Combine(sNetworkFolder, "TSTFILE.TXT");

                    System.Text.Encoding enc = System.Text.Encoding.GetEncoding(0);

                    // Writing real bytes proves file creation and writing, not just directory
                    // creation.
                    using (FileStream fs = new FileStream(sNewFile, FileMode.OpenOrCreate))
                    {
                        using (StreamWriter w = new StreamWriter(fs, enc))
                        {
                            w.Write("This is a test\n");
                        }
                    }

                    // Cleanup order matters: the file must go before the non-recursive folder
                    // delete can succeed.
                    File.Delete(sNewFile);
                    Directory.Delete(sNetworkFolder);
                    bRetval = true;
                }
                catch
                {
                    // Any failure while creating, writing or deleting counts as not writable.
                    bRetval = false;
                }

                return bRetval;
            }
        }

        /// <summary>
        /// Formats a file path based on an ending slash
        /// </summary>
        /// <param name="path">Path to be converted</param>
        /// <returns>Newly formatted path</returns>
        public static string PathSlash(string path)
        {
            var slash = Convert.ToString(DirectorySeparatorChar);

            //Can't do anything with nothing
            if (path.Length == 0)
                return path;

            if (path.EndsWith(slash))
            {
                return path;
            }
            else
            {
                // Example on Windows: "C:\Temp" becomes "C:\Temp\".
                return path + slash;
            }
        }

        /// <summary>
        /// Gets the path part of the file name
        /// </summary>
        /// <param name="fullPath">Full path</param>
        /// <returns>Path part of the file name</returns>
        public static string ExtractPath(string fullPath)
        {
            if (fullPath.Length == 0)
                throw new ArgumentNullException("fullPath");


            // They passed in a folder (no file name or no extension)
            if (Path.GetFileName(fullPath).Length == 0 || Path.GetExtension(fullPath).Length == 0)
                return fullPath;

            // Returns the parent without a trailing separator: "C:\dir\file.txt" gives "C:\dir".
            return Path.GetDirectoryName(fullPath);
        }

        ///<summary>
        /// Gets the folder separator char
        ///</summary>
        public static char DirectorySeparatorChar
        {
            get
            {
                // Used by PathSlash as the separator it appends.
                return Path.DirectorySeparatorChar;
            }
        }


    }
}
