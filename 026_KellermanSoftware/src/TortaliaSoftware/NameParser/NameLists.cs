/*
 * Loads fixed word lists from gzip-compressed resources embedded in this assembly and caches each
 * one in a static field. On its first get, each public property takes the one shared lock, checks
 * its field again and calls a reader. The reader turns the logical ".txt" name into a resource
 * name, decompresses the whole resource into memory and parses it as UTF-8 lines. Plain lists
 * become HashSets of whole lines; name-count lists become dictionaries keyed by the first
 * comma-separated field with a long count. Later gets return the cached instance without locking.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;

namespace TortaliaSoftware.NameParser
{
    /// <summary>
    /// Static Lists of names needed for the INameParser
    /// </summary>
    static class NameLists
    {
        /// <summary>
        /// Each list name is a logical file name; the readers swap ".txt" for ".gz" and prefix
        /// "TortaliaSoftware.NameParser.Content.", so "Suffix.txt" loads the embedded resource
        /// "TortaliaSoftware.NameParser.Content.Suffix.gz".
        /// </summary>
        private const string _companyIdentifiersFileName = "Company_Identifiers.txt";
        /// <summary>
        /// Four of these lists (male, female, unisex and last names) are read as "name,count" lines
        /// into dictionaries; the rest are read as one entry per line into sets.
        /// </summary>
        private const string _maleNamesFileName = "Male_Names.txt";
        private const string _femaleNamesFileName = "Female_Names.txt";
        private const string _lastNamePrefixesFileName = "Last_Name_Prefixes.txt";
        private const string _maleHonorificsFileName = "MaleHonorific.txt";
        private const string _femaleHonorificsFileName = "FemaleHonorific.txt";
        private const string _neutralHonorificsFileName = "NeutralHonorific.txt";
        private const string _suffixesFileName = "Suffix.txt";
        private const string _rankFileName = "MilitaryRanks.txt";
        private const string _femaleHispanicFileName = "Female_Hispanic.txt";
        private const string _maleHispanicFileName = "Male_Hispanic.txt";
        private const string _conjunctionsFileName = "Conjunctions.txt";
        private const string _unisexFileName = "Unisex_Names.txt";
        private const string _maleDoubleFirstFileName = "Male_Double_First.txt";
        private const string _femaleDoubleFirstFileName = "Female_Double_First.txt";
        private const string _lastNamesFileName = "LastNames.txt";

        /// <summary>
        /// Last names that should NOT be classified as a military rank
        /// Example:  Major = rank, Major =  last name
        /// </summary>
        private const string _lastNamesOverideMilitaryRanksFileName = "LastNamesOverideMilitaryRanks.txt";

        /// <summary>
        /// First names that should NOT be classified as a military rank
        /// </summary>
        private const string _firstNamesOverrideMilitaryRanksFileName = "FirstNamesOverideMilitaryRanks.txt";

        /// <summary>
        /// Each field stays null until the first get of its property, and a null field is what
        /// makes that getter load the resource, so setting one back to null makes the next get read
        /// the resource again.
        /// </summary>
        private static Dictionary<string, long> _lastNames;
        private static HashSet<string> _companyIdentifiers;
        private static Dictionary<string, long> _maleNames;
        private static Dictionary<string, long> _femaleNames;
        private static HashSet<string> _lastNamePrefixes;
        private static HashSet<string> _maleHonorifics;
        private static HashSet<string> _femaleHonorifics;
        private static HashSet<string> _neutralHonorifics;
        private static HashSet<string> _suffixes;
        private static HashSet<string> _ranks;        
        private static HashSet<string> _maleHispanic;        
        private static HashSet<string> _femaleHispanic;
        private static HashSet<string> _conjunctions;
        private static Dictionary<string, long> _unisexNames;        
        private static HashSet<string> _maleDoubleFirstNames;
        private static HashSet<string> _femaleDoubleFirstNames;
        private static HashSet<string> _lastNamesOverrideMilitaryRanks;
        private static HashSet<string> _firstNamesOverrideMilitaryRanks;

        /// <summary>
        /// One lock object is shared by every list, so while one thread loads any list, first loads
        /// of all the other lists wait for it; gets of lists already loaded skip the lock entirely.
        /// </summary>
        private static readonly object _locker = new object();

        /// <summary>
        /// Company Identifier names
        /// </summary>
        public static HashSet<string> CompanyIdentifiers
        {
            get
            {
                // Fast path: once loaded, the field is non-null and the getter returns without
                // locking.
                if (_companyIdentifiers == null)
                {
                    lock (_locker)
                    {
                        // Checked again inside the lock because another thread may have loaded the
                        // set while this one waited; without it the resource would be read a
                        // second time and the field replaced.
                        if (_companyIdentifiers == null)
                        {
                            // If reading throws, for example on a missing resource, the exception
                            // leaves this getter with the field still null, so the next get tries
                            // again.
                            _companyIdentifiers = ReadResourceIntoHashSet(_companyIdentifiersFileName);
                        }
                    }
                }
                // This returns the cached instance itself, so anything a caller adds or removes is
                // seen by every later caller.
                return _companyIdentifiers;
            }
            set
            {
                // The setter replaces the cached set without taking the lock; assigning a set
                // means the resource is never read, and assigning null makes the next get load it
                // from the resource again.
                _companyIdentifiers = value;
            }
        }

        /// <summary>
        /// Male names with their count
        /// </summary>
        public static Dictionary<string, long> MaleNames
        {
            get
            {
                if (_maleNames == null)
                {
                    lock (_locker)
                    {
                        if (_maleNames == null)
                        {
                            // Unlike the set-backed lists, this one comes back as a dictionary
                            // from name to the count in the line's second field; FemaleNames,
                            // UnisexNames and LastNames follow the same pattern.
                            _maleNames = ReadResourceIntoDictionary(_maleNamesFileName);
                        }
                    }
                }

                return _maleNames;
            }
        }

        /// <summary>
        /// Female names with their count
        /// </summary>
        public static Dictionary<string, long> FemaleNames
        {
            get
            {
                if (_femaleNames == null)
                {
                    lock (_locker)
                    {
                        if (_femaleNames == null)
                        {
                            _femaleNames = ReadResourceIntoDictionary(_femaleNamesFileName);
                        }
                    }
                }

                return _femaleNames;
            }
        }

        /// <summary>
        /// Names before last name "van, von, de"
        /// </summary>
        public static HashSet<string> LastNamePrefixes
        {
            get
            {
                if (_lastNamePrefixes == null)
                {
                    lock (_locker)
                    {
                        if (_lastNamePrefixes == null)
                        {
                            _lastNamePrefixes = ReadResourceIntoHashSet(_lastNamePrefixesFileName);
                        }
                    }
                }

                return _lastNamePrefixes;
            }
        }

        /// <summary>
        /// Male titles Mr, Sir, Lord
        /// </summary>
        public static HashSet<string> MaleHonorifics
        {
            get
            {
                if (_maleHonorifics == null)
                {
                    lock (_locker)
                    {
                        if (_maleHonorifics == null)
                        {
                            _maleHonorifics = ReadResourceIntoHashSet(_maleHonorificsFileName);
                        }
                    }
                }

                return _maleHonorifics;
            }
        }

        /// <summary>
        /// Female titles Madam, Madame, Mrs, Ms, Mme, Miss, Miz, Lady
        /// </summary>
        public static HashSet<string> FemaleHonorifics
        {
            get
            {
                if (_femaleHonorifics == null)
                {
                    lock (_locker)
                    {
                        if (_femaleHonorifics == null)
                        {
                            _femaleHonorifics = ReadResourceIntoHashSet(_femaleHonorificsFileName);
                        }
                    }
                }

                return _femaleHonorifics;
            }
        }

        /// <summary>
        /// Neutral titles Dr, Prof, Supt
        /// </summary>
        public static HashSet<string> NeutralHonorifics
        {
            get
            {
                if (_neutralHonorifics == null)
                {
                    lock (_locker)
                    {
                        if (_neutralHonorifics == null)
                        {
                            _neutralHonorifics = ReadResourceIntoHashSet(_neutralHonorificsFileName);
                        }
                    }
                }

                return _neutralHonorifics;
            }
        }

        /// <summary>
        /// Suffixes such as PhD, JD, MD
        /// </summary>
        public static HashSet<string> Suffixes
        {
            get
            {
                if (_suffixes == null)
                {
                    lock (_locker)
                    {
                        if (_suffixes == null)
                        {
                            _suffixes = ReadResourceIntoHashSet(_suffixesFileName);
                        }
                    }
                }

                return _suffixes;
            }
        }

        /// <summary>
        /// List of military ranks
        /// </summary>
        public static HashSet<string> Ranks
        {
            get
            {
                if (_ranks == null)
                {
                    lock (_locker)
                    {
                        if (_ranks == null)
                        {
                            // Ranks and the two override lists below are loaded from separate
                            // resources and nothing here relates them, so a word can appear both
                            // in Ranks and in an override set.
                            _ranks = ReadResourceIntoHashSet(_rankFileName);
                        }
                    }
                }

                return _ranks;
            }
        }             

        /// <summary>
        /// Hispanic Male names Ramon, Miguel
        /// </summary>
        public static HashSet<string> MaleHispanic
        {
            get
            {
                if (_maleHispanic == null)
                {
                    lock (_locker)
                    {
                        if (_maleHispanic == null)
                        {
                            _maleHispanic = ReadResourceIntoHashSet(_maleHispanicFileName);
                        }
                    }
                }

                return _maleHispanic;
            }
        }

        /// <summary>
        /// Hispanic female names Pilar, Maria
        /// </summary>
        public static HashSet<string> FemaleHispanic
        {
            get
            {
                if (_femaleHispanic == null)
                {
                    lock (_locker)
                    {
                        if (_femaleHispanic == null)
                        {
                            _femaleHispanic = ReadResourceIntoHashSet(_femaleHispanicFileName);
                        }
                    }
                }

                return _femaleHispanic;
            }
        }

        /// <summary>
        /// Parts of Speech     for companies
        /// </summary>
        public static HashSet<string> Conjunctions
        {
            get
            {
                if (_conjunctions == null)
                {
                    lock (_locker)
                    {
                        if (_conjunctions == null)
                        {
                            _conjunctions = ReadResourceIntoHashSet(_conjunctionsFileName);
                        }
                    }
                }

                return _conjunctions;
            }
        }

        /// <summary>
        /// Unisex names Robin, Kim, Dana
        /// </summary>
        public static Dictionary<string, long> UnisexNames
        {
            get
            {
                if (_unisexNames == null)
                {
                    lock (_locker)
                    {
                        if (_unisexNames == null)
                        {
                            _unisexNames = ReadResourceIntoDictionary(_unisexFileName);
                        }
                    }
                }
                return _unisexNames;
            }
        }

        /// <summary>
        /// Male double first names Billy Ray, Clay Bob
        /// </summary>
        public static HashSet<string> MaleDoubleFirstNames
        {
            get
            {
                if (_maleDoubleFirstNames == null)
                {
                    lock (_locker)
                    {
                        if (_maleDoubleFirstNames == null)
                        {
                            _maleDoubleFirstNames = ReadResourceIntoHashSet(_maleDoubleFirstFileName);
                        }
                    }
                }

                return _maleDoubleFirstNames;
            }
        }

        /// <summary>
        /// Female double first names  Ann Lauren, June Eloyse  
        /// </summary>
        public static HashSet<string> FemaleDoubleFirstNames
        {
            get
            {
                if (_femaleDoubleFirstNames == null)
                {
                    lock (_locker)
                    {
                        if (_femaleDoubleFirstNames == null)
                        {
                            _femaleDoubleFirstNames = ReadResourceIntoHashSet(_femaleDoubleFirstFileName);
                        }
                    }
                }

                return _femaleDoubleFirstNames;
            }
        }

        /// <summary>
        /// Last name dictionary with last name and count
        /// </summary>
        public static Dictionary<string, long> LastNames
        {
            get
            {
                if (_lastNames == null)
                {
                    lock (_locker)
                    {
                        if (_lastNames == null)
                        {
                            _lastNames = ReadResourceIntoDictionary(_lastNamesFileName);
                        }
                    }
                }

                return _lastNames;
            }
        }

        /// <summary>
        /// Last names that override an identified military rank
        /// For example:  Major is also a last name
        /// </summary>
        public static HashSet<string> LastNamesOverideMiltaryRanks
        {
            get
            {
                if (_lastNamesOverrideMilitaryRanks == null)
                {
                    lock (_locker)
                    {
                        if (_lastNamesOverrideMilitaryRanks == null)
                        {
                            _lastNamesOverrideMilitaryRanks =
                                ReadResourceIntoHashSet(_lastNamesOverideMilitaryRanksFileName);
                        }
                    }
                }

                return _lastNamesOverrideMilitaryRanks;
            }
        }

        /// <summary>
        /// First names that override an identified military rank
        /// </summary>
        public static HashSet<string> FirstNamesOverideMiltaryRanks
        {
            get
            {
                if (_firstNamesOverrideMilitaryRanks == null)
                {
                    lock (_locker)
                    {
                        if (_firstNamesOverrideMilitaryRanks == null)
                        {
                            _firstNamesOverrideMilitaryRanks =
                                ReadResourceIntoHashSet(_firstNamesOverrideMilitaryRanksFileName);
                        }
                    }
                }

                return _firstNamesOverrideMilitaryRanks;
            }
        }

        /// <summary>
        /// Utilty method to take an embedded resource and read it line by line to create a List
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private static HashSet<string> ReadResourceIntoHashSet(string fileName)
        {
            // Every set goes through the compressed reader, so each list must be embedded as a
            // ".gz" resource; no path here reads an uncompressed resource.
            return ReadCompressedResourceIntoHashSet(fileName);
        }

        /// <summary>
        /// Utilty method to take an embedded resource and read it line by line into a Dictionary
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private static Dictionary<string, long> ReadResourceIntoDictionary(string fileName)
        {
            // The count lists are forwarded the same way and likewise must be gzip-compressed
            // resources.
            return ReadCompressedResourceIntoDictionary(fileName);
        }

        /// <summary>
        /// Utilty method to take a compressed embedded resource and read it line by line to create a List
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private static HashSet<string> ReadCompressedResourceIntoHashSet(string fileName)
        {
            // The default string comparer makes membership case-sensitive and ordinal: a lookup
            // for "jr" misses an entry stored as "Jr".
            HashSet<string> names = new HashSet<string>();
            // Replace changes every ".txt" in the name, not only the extension, and is
            // case-sensitive; each constant above holds exactly one, at the end, so "Suffix.txt"
            // becomes "Suffix.gz".
            fileName = fileName.Replace(".txt", ".gz");
            fileName = "TortaliaSoftware.NameParser.Content." + fileName;
            // The executing assembly is the one containing this class, so the resources must be
            // embedded in that same assembly.
            var executingAssembly = Assembly.GetExecutingAssembly();

            // If no resource has this name, GetManifestResourceStream returns null and the
            // GZipStream constructor below throws ArgumentNullException, which surfaces from the
            // property getter.
            using (Stream resourceStream = executingAssembly.GetManifestResourceStream(fileName))
            using (MemoryStream outputStream = new MemoryStream())
            using (GZipStream decompress = new GZipStream(resourceStream, CompressionMode.Decompress))
            {
                // Decompresses the whole resource into memory before any line is parsed, so memory
                // use during loading grows with the uncompressed size of the list.
                CopyStream(decompress, outputStream);

                // CopyStream leaves the position at the end; without rewinding, EndOfStream would
                // be true at once and the set would come back empty.
                outputStream.Seek(0, SeekOrigin.Begin);
                // Disposing this reader also closes outputStream. UTF-8 is the assumed encoding,
                // but a byte order mark at the start is still detected.
                using (StreamReader reader = new StreamReader(outputStream, Encoding.UTF8))
                {
                    while (!reader.EndOfStream)
                    {
                        // ReadLine splits on \n, \r or \r\n and drops the terminator, so files
                        // with any of these line endings give the same entries.
                        var line = reader.ReadLine();

                        // Blank lines are skipped, but nothing is trimmed, so a line holding only
                        // spaces, or a name with a trailing space, is stored with its whitespace.
                        if (!string.IsNullOrEmpty(line))
                        {
                            string name = line;

                            // A line that repeats is stored only once.
                            if (!names.Contains(name))
                            {
                                names.Add(name);
                            }
                        }
                    }
                }
            }


            // An empty or all-blank resource gives an empty set, not null.
            return names;
        }

        /// <summary>
        /// Utilty method to take a compressed embedded resource and read it line by line into a Dictionary
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private static Dictionary<string, long> ReadCompressedResourceIntoDictionary(string fileName)
        {
            // Keys use the default comparer, so "ANNA" and "Anna" would be separate entries with
            // separate counts.
            Dictionary<string, long> names = new Dictionary<string, long>();
            fileName = fileName.Replace(".txt", ".gz");
            fileName = "TortaliaSoftware.NameParser.Content." + fileName;
            var executingAssembly = Assembly.GetExecutingAssembly();

            using (Stream resourceStream = executingAssembly.GetManifestResourceStream(fileName))
            using (MemoryStream outputStream = new MemoryStream())
            using (GZipStream decompress = new GZipStream(resourceStream, CompressionMode.Decompress))
            {
                CopyStream(decompress, outputStream);

                outputStream.Seek(0, SeekOrigin.Begin);
                using (StreamReader reader = new StreamReader(outputStream, Encoding.UTF8))
                {
                    while (!reader.EndOfStream)
                    {
                        var line = reader.ReadLine();

                        if (!string.IsNullOrEmpty(line))
                        {
                            // Splits on every comma: "ANNA,120" gives ["ANNA", "120"]. Only the
                            // first field becomes the key, so a name that itself contains a comma
                            // cannot be represented.
                            string[] values = line.Split(',');

                            // A line with no comma gives one field and is skipped silently; fields
                            // after the second are ignored, so "ANNA,120,X" still yields ANNA
                            // mapped to 120.
                            if (values.Length >= 2)
                            {
                                string name = values[0];
                                // Convert.ToInt64 accepts surrounding whitespace and a sign. A
                                // non-numeric or out-of-range count throws FormatException or
                                // OverflowException and aborts the whole load of this list; an
                                // empty second field, as in "ANNA,", also throws.
                                long count = Convert.ToInt64(values[1]);

                                // On a repeated name the first line wins: "ANNA,120" followed by
                                // "ANNA,95" keeps 120, and counts are never summed.
                                if (!names.ContainsKey(name))
                                {
                                    names.Add(name, count);
                                }
                            }
                        }
                    }
                }
            }

            return names;
        }

        /// <summary>
        /// Copy a stream to another stream
        /// </summary>
        /// <param name="input"></param>
        /// <param name="output"></param>
        private static void CopyStream(Stream input, Stream output)
        {
            // The 32768-byte buffer only limits how many bytes each Read may return; it does not
            // affect the copied result.
            byte[] buffer = new byte[32768];
            int read;

            // Read can return fewer bytes than asked, so each pass writes only the bytes read. The
            // loop ends when Read returns 0 at end of stream, and an empty input writes nothing.
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, read);
            }
        }

    }
}
