using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

namespace TortaliaSoftware.NameParser
{
    /// <summary>
    /// Logic to tell if two names match using a name parser 
    /// and a nickname/root name lookup table
    /// </summary>
    internal sealed class NameMatchingLogic
    {
        /// <summary>
        /// Male Name Roots
        /// </summary>
        private const string _maleRootsFileName = "Male_Roots.xml";

        /// <summary>
        /// Female Name Roots
        /// </summary>
        private const string _femaleRootsFileName = "Female_Roots.xml";

        /// <summary>
        /// Lookup root names to nicknames 
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> _maleRootsToNicknames = new Dictionary<string, HashSet<string>>();

        /// <summary>
        /// Lookup root names to nicknames 
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> _femaleRootsToNicknames = new Dictionary<string, HashSet<string>>();

        /// <summary>
        /// Lookup nicknames to root names
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> _maleNicknamesToRoots = new Dictionary<string, HashSet<string>>();

        /// <summary>
        /// Lookup nicknames to root names
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> _femaleNicknamesToRoots = new Dictionary<string, HashSet<string>>();

        /// <summary>
        /// Compare two name parse results - return true if we feel the names are 'a match'
        /// </summary>
        /// <param name="nameParts1">Name Part 1</param>
        /// <param name="nameParts2">Name Part 2</param>
        /// <returns>True if the name matches</returns>
        public bool NameMatch(NameParts nameParts1, NameParts nameParts2)
        {
            //First name is blank for one and not the other
            if (string.IsNullOrEmpty(nameParts1.FirstName) ^ string.IsNullOrEmpty(nameParts2.FirstName))
            {
                // A name with a first name never matches one without.
                return false;
            }

            //Checked for exact match first
            if ((nameParts1.IsMale == nameParts2.IsMale && nameParts1.IsMale != null) ||
                (nameParts1.IsMale == null && nameParts2.IsMale == null))
            {
                // An exact first and last name match counts only when both genders agree, either
                // both set to the same value or both unknown.
                if (string.Equals(nameParts1.FirstName, nameParts2.FirstName, StringComparison.CurrentCultureIgnoreCase)
                    && string.Equals(nameParts1.LastName, nameParts2.LastName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }

            // With the same last name, "Bob Smith" and "Robert Smith" match through a shared root
            // name; "Robert Jones" does not.
            return string.Equals(nameParts1.LastName, nameParts2.LastName, StringComparison.CurrentCultureIgnoreCase)
                && CheckFirstNames(nameParts1, nameParts2);
        }

        /// <summary>
        /// Return a list of the 'root' names for a name parse result
        /// </summary>
        /// <param name="nameParts"></param>
        /// <returns></returns>
        public List<string> GetRootNames(NameParts nameParts)
        {
            // Empty input gives an empty list, which intersects with nothing.
            if (string.IsNullOrEmpty(nameParts.FirstName)) return new List<string>();

            // Loads the lookup tables on first use. The instance holds no lock, so two threads
            // making the first call on the same instance can both start filling the dictionaries.
            Initialize();
            // Keys in the tables are upper case and trimmed, so the first name is upper cased here
            // to match. It is not trimmed.
            string rootName = nameParts.FirstName.ToUpper();

            // A male or unknown name is looked up in the male tables first. When IsMale is null, a
            // male root or nickname hides any female entry for the same name.
            if ((nameParts.IsMale == true || nameParts.IsMale == null))
            {
                if (_maleRootsToNicknames.ContainsKey(rootName))
                {
                    // A name that is itself a root returns only that root, even if it also appears
                    // as a nickname of other roots.
                    return new List<string> { rootName };
                }

                if (_maleNicknamesToRoots.ContainsKey(rootName))
                {
                    return _maleNicknamesToRoots[rootName].ToList();
                }
            }

            if ((nameParts.IsMale == false || nameParts.IsMale == null))
            {
                if (_femaleRootsToNicknames.ContainsKey(rootName))
                {
                    return new List<string> { rootName };
                }

                if (_femaleNicknamesToRoots.ContainsKey(rootName))
                {
                    return _femaleNicknamesToRoots[rootName].ToList();
                }
            }

            // A name in no table acts as its own root, so two unknown names still match when they
            // are equal apart from case.
            return new List<string> { rootName };
        }

        /// <summary>
        /// Setup all the internal dictionaries
        /// </summary>
        private void Initialize()
        {
            // The male root table is used as the flag for "already loaded". If the male file gives
            // no roots, both files are read again on every call.
            if (!_maleRootsToNicknames.Any())
            {
                ReadRootNames(_maleRootsFileName, _maleRootsToNicknames, _maleNicknamesToRoots);
                ReadRootNames(_femaleRootsFileName, _femaleRootsToNicknames, _femaleNicknamesToRoots);
            }
        }

        /// <summary>
        /// Average match of first name to root name and also look up its sound code (SOUNDEX)
        /// and compare that
        /// </summary>
        /// <param name="nameParts1"></param>
        /// <param name="nameParts2"></param>
        /// <returns></returns>
        private bool CheckFirstNames(NameParts nameParts1, NameParts nameParts2)
        {

            List<string> names1 = GetRootNames(nameParts1);
            List<string> names2 = GetRootNames(nameParts2);

            //Are any of the root names the same
            if (names1.Intersect(names2).Any())
            {
                return true;
            }

            //Check the SOUND of the name
            string sound1 = Soundex(nameParts1.FirstName);
            if (sound1.Length > 0 && sound1 == Soundex(nameParts2.FirstName))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Utilty method to take an embedded resource and read it line by line into a Dictionary
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="rootToNicknames"></param>
        /// <param name="nicknamesToRoots"></param>
        private static void ReadRootNames(string fileName, Dictionary<string, HashSet<string>> rootToNicknames,
            Dictionary<string, HashSet<string>> nicknamesToRoots)
        {

            fileName = "TortaliaSoftware.NameParser.Content." + fileName;
            var executingAssembly = Assembly.GetExecutingAssembly();
            // A nickname belongs to the most recent root element read before it, so the XML must
            // list each root's nicknames after its root element.
            string sRoot = null;

            using (var s = executingAssembly.GetManifestResourceStream(fileName))
            {
                using (var reader = XmlReader.Create(s))
                {
                    while (reader.Read())
                    {
                        if (reader.IsStartElement("root"))
                        {
                            // A root with no name attribute sets sRoot to empty, and the nicknames
                            // that follow are then stored with no root.
                            sRoot = (reader["name"] ?? string.Empty).ToUpper().Trim();

                            if (!string.IsNullOrEmpty(sRoot) && !rootToNicknames.ContainsKey(sRoot))
                            {
                                rootToNicknames.Add(sRoot, new HashSet<string>());
                            }
                        }
                        else if (reader.IsStartElement("nickname"))
                        {
                            // ReadElementContentAsString moves the reader past the element, and
                            // the next Read then skips one more node. This works with the usual
                            // layout of one nickname element per line.
                            string nickname = (reader.ReadElementContentAsString() ?? string.Empty).ToUpper().Trim();

                            if (!string.IsNullOrEmpty(nickname))
                            {
                                if (!nicknamesToRoots.ContainsKey(nickname))
                                {
                                    nicknamesToRoots.Add(nickname, new HashSet<string>());
                                }

                                // The two tables are filled together, so each nickname-to-root
                                // link is stored in both directions.
                                if (!string.IsNullOrEmpty(sRoot) && !nicknamesToRoots[nickname].Contains(sRoot))
                                {
                                    nicknamesToRoots[nickname].Add(sRoot);
                                }

                                // Indexing rootToNicknames is only safe because a non-empty sRoot
                                // was added as a key when its root element was read.
                                if (!string.IsNullOrEmpty(sRoot) && !rootToNicknames[sRoot].Contains(nickname))
                                {
                                    rootToNicknames[sRoot].Add(nickname);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Return a "sound" value for a name
        /// </summary>
        /// <param name="word">Name to return the SOUNDEX on </param>
        /// <returns>A string representing how the word sounds -- 4 characters</returns>
        private static string Soundex(string word)
        {
            string retVal = string.Empty;
            int wordLen = word == null ? 0 : word.Length;

            // Words shorter than two letters return an empty string, not a four character code.
            if (wordLen > 1)
            {
                word = word.ToUpper();
                char[] arrWord = word.ToCharArray();
                StringBuilder sb = new StringBuilder();
                sb.Length = 0;
                int iWordVal = 0;
                int iLastDigit = 0;
                // The first character is kept unchanged and is not coded. Because of this, names
                // that start with different letters never get the same code, even when they sound
                // the same.
                sb.Append(arrWord[0]);
                for (int i = 1; i < wordLen; i++)
                {
                    // Characters not listed, such as digits, spaces, hyphens or accented letters,
                    // leave iWordVal unchanged and act like a repeat of the letter before them.
                    switch (arrWord[i])
                    {
                        case 'A':
                            iWordVal = 0;
                            break;
                        case 'E':
                            iWordVal = 0;
                            break;
                        case 'I':
                            iWordVal = 0;
                            break;
                        case 'O':
                            iWordVal = 0;
                            break;
                        case 'U':
                            iWordVal = 0;
                            break;
                        case 'H':
                            iWordVal = 0;
                            break;
                        case 'W':
                            iWordVal = 0;
                            break;
                        case 'Y':
                            iWordVal = 0;
                            break;
                        case 'B':
                            iWordVal = 1;
                            break;
                        case 'F':
                            iWordVal = 1;
                            break;
                        case 'P':
                            iWordVal = 1;
                            break;
                        case 'V':
                            iWordVal = 1;
                            break;
                        case 'C':
                            iWordVal = 2;
                            break;
                        case 'G':
                            iWordVal = 2;
                            break;
                        case 'J':
                            iWordVal = 2;
                            break;
                        case 'K':
                            iWordVal = 2;
                            break;
                        case 'Q':
                            iWordVal = 2;
                            break;
                        case 'S':
                            iWordVal = 2;
                            break;
                        case 'X':
                            iWordVal = 2;
                            break;
                        case 'Z':
                            iWordVal = 2;
                            break;
                        case 'D':
                            iWordVal = 3;
                            break;
                        case 'T':
                            iWordVal = 3;
                            break;
                        case 'L':
                            iWordVal = 4;
                            break;
                        case 'M':
                            iWordVal = 5;
                            break;
                        case 'N':
                            iWordVal = 5;
                            break;
                        case 'R':
                            iWordVal = 6;
                            break;
                    }

                    // A code is not added when it repeats the one before it. Vowels, H, W and Y
                    // reset the last code, so a repeat on either side of them is added again:
                    // "TATE" gives "T300"? No, T is the kept first letter; "BOBBY" gives "B100".
                    if ((iWordVal != iLastDigit) && (iWordVal != 0))
                    {
                        sb.Append(iWordVal);
                    }


                    iLastDigit = iWordVal;


                    // Stops once the first letter plus three digits are built.
                    if (sb.Length == 4)
                    {
                        break;
                    }
                }

                wordLen = sb.Length;
                if (wordLen < 4)
                {
                    // Short codes are padded with zeros to four characters: "LEE" gives "L000".
                    sb.Append('0', 4 - wordLen);
                }
                retVal = sb.ToString();
            }

            return retVal;
        }
    }
}
