/*
 * Loads name word lists from gzip-compressed resources embedded in the assembly and keeps each in
 * a static collection, built on first access and then reused. Every public property uses the same
 * double-checked pattern around one shared lock, then hands off to a reader that builds the
 * resource name, decompresses the whole resource into memory and parses it line by line. Plain
 * lists become hash sets of non-empty lines. Ranked lists become dictionaries parsed from
 * "name,number" lines. The rank list is further sorted longest-first into a List.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;

namespace KellermanSoftware.NameParser
{
   internal static class NameLists
   {
      private const string _companyIdentifiersFileName = "Company_Identifiers.txt";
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
      /// Each backing field stays null until its property is first read, and null is the only
      /// signal that a list still needs loading.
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
      private static List<string> _ranks;
      private static HashSet<string> _maleHispanic;
      private static HashSet<string> _femaleHispanic;
      private static HashSet<string> _conjunctions;
      private static Dictionary<string, long> _unisexNames;
      private static Dictionary<string, long> _maleDoubleFirstNames;
      private static Dictionary<string, long> _femaleDoubleFirstNames;
      /// <summary>
      /// One lock object guards every list, so the first load of one list makes first readers of
      /// any other list wait until it finishes.
      /// </summary>
      private static readonly object _locker = new object();

      /// <summary>
      /// Reads the field once without the lock so later calls skip locking, then checks again
      /// inside the lock. A thread that waited while another thread loaded the list then finds it
      /// set and does not read the resource a second time.
      /// </summary>
      public static HashSet<string> CompanyIdentifiers
      {
         get
         {
            if (_companyIdentifiers == null)
            {
               lock (_locker)
               {
                  if (_companyIdentifiers == null)
                  {
                     _companyIdentifiers = ReadResourceIntoHashSet(_companyIdentifiersFileName);
                  }
               }
            }

            return _companyIdentifiers;
         }
      }

      /// <summary>
      /// Keys are the text before the first comma on each resource line, and values are the number
      /// after it. Lookups use the default comparer, so they are case-sensitive.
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
                     _maleNames = ReadResourceIntoDictionary(_maleNamesFileName);
                  }
               }
            }

            return _maleNames;
         }
      }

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
      /// Unlike the other sets, ranks are returned as a list sorted by descending length, so a
      /// caller scanning in order meets a 10-character entry before a 7-character one. The hash set
      /// is built first, so duplicate lines are already removed before sorting.
      /// </summary>
      public static List<string> Ranks
      {
         get
         {
            if (_ranks == null)
            {
               lock (_locker)
               {
                  if (_ranks == null)
                  {
                     _ranks = ReadResourceIntoHashSet(_rankFileName).OrderByDescending(o => o.Length).ToList();
                  }
               }
            }

            return _ranks;
         }
      }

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

      public static Dictionary<string, long> MaleDoubleFirstNames
      {
         get
         {
            if (_maleDoubleFirstNames == null)
            {
               lock (_locker)
               {
                  if (_maleDoubleFirstNames == null)
                  {
                     _maleDoubleFirstNames = ReadResourceIntoDictionary(_maleDoubleFirstFileName);
                  }
               }
            }

            return _maleDoubleFirstNames;
         }
      }

      public static Dictionary<string, long> FemaleDoubleFirstNames
      {
         get
         {
            if (_femaleDoubleFirstNames == null)
            {
               lock (_locker)
               {
                  if (_femaleDoubleFirstNames == null)
                  {
                     _femaleDoubleFirstNames = ReadResourceIntoDictionary(_femaleDoubleFirstFileName);
                  }
               }
            }

            return _femaleDoubleFirstNames;
         }
      }

      /// <summary>
      /// Loaded the same way as the first-name dictionaries; the value for each surname is the
      /// second comma-separated field of its line.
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
      /// Keeps the property code apart from how the resource is stored; it only forwards to the
      /// compressed reader.
      /// </summary>
      private static HashSet<string> ReadResourceIntoHashSet(string fileName)
      {
         return ReadCompressedResourceIntoHashSet(fileName);
      }

      private static Dictionary<string, long> ReadResourceIntoDictionary(string fileName)
      {
         return ReadCompressedResourceIntoDictionary(fileName);
      }

      /// <summary>
      /// Builds a set of every distinct non-empty line of the named resource. No trimming or case
      /// change is applied, so "Mr" and "MR" would both be kept.
      /// </summary>
      private static HashSet<string> ReadCompressedResourceIntoHashSet(string fileName)
      {
         var result = new HashSet<string>();

         // Maps the logical text name to the embedded resource name, e.g. "Suffix.txt" becomes
         // "KellermanSoftware.NameParserCore.Content.Suffix.gz". The prefix must match the
         // assembly's manifest resource names exactly, or no stream is found.
         fileName = fileName.Replace(".txt", ".gz");
         fileName = "KellermanSoftware.NameParserCore.Content." + fileName;

         using (Stream stream = typeof(NameLists).GetTypeInfo().Assembly.GetManifestResourceStream(fileName))
         {
            using (var gzipInputBuffer = new MemoryStream())
            {
               // Decompresses the entire resource into memory before reading any lines.
               using (var gzip = new GZipStream(stream, CompressionMode.Decompress))
               {
                  // Write the uncompressed version to a memory stream
                  CopyStream(gzip, gzipInputBuffer);
                  // The copy leaves the memory stream positioned at its end; without rewinding,
                  // the reader would report end of stream at once and the set would be empty.
                  gzipInputBuffer.Seek(0, SeekOrigin.Begin);

                  // Read it from the memory stream
                  using (var sr = new StreamReader(gzipInputBuffer))
                  {
                     while (!sr.EndOfStream)
                     {
                        string line = sr.ReadLine();
                        // Skips blank lines, such as a trailing newline at the end of the file, so
                        // the set never holds an empty string.
                        if (!string.IsNullOrEmpty(line))
                        {
                           string input = line;
                           // A line that repeats is stored once.
                           if (!result.Contains(input))
                              result.Add(input);
                        }
                     }
                  }

               }
            }
         }

         return result;
      }

      /// <summary>
      /// Builds a dictionary from lines of the form "name,number", e.g. "SMITH,1" gives key "SMITH"
      /// with value 1. The resource name is derived exactly as in the hash set reader.
      /// </summary>
      private static Dictionary<string, long> ReadCompressedResourceIntoDictionary(string fileName)
      {
         var result = new Dictionary<string, long>();

         fileName = fileName.Replace(".txt", ".gz");
         fileName = "KellermanSoftware.NameParserCore.Content." + fileName;

         using (Stream stream = typeof(NameLists).GetTypeInfo().Assembly.GetManifestResourceStream(fileName))
         {
            using (var gzipInputBuffer = new MemoryStream())
            {
               using (var gzip = new GZipStream(stream, CompressionMode.Decompress))
               {
                  // Write the uncompressed version to a memory stream
                  CopyStream(gzip, gzipInputBuffer);
                  gzipInputBuffer.Seek(0, SeekOrigin.Begin);

                  // Read it from the memory stream
                  using (var sr = new StreamReader(gzipInputBuffer))
                  {
                     while (!sr.EndOfStream)
                     {
                        string line = sr.ReadLine();
                        if (!string.IsNullOrEmpty(line))
                        {
                           // Splits on every comma. Only the first two fields are used, so
                           // "SMITH,1,extra" still gives ("SMITH", 1).
                           var splits = line.Split(new char[] { ',' });
                           // A non-empty line with no comma yields a single field and is skipped,
                           // not stored.
                           if (splits.Length >= 2)
                           {
                              string name = splits[0];
                              // The second field must parse as a 64-bit integer; Convert.ToInt64
                              // throws on text such as "x", which ends the load with that
                              // exception.
                              long rank = Convert.ToInt64(splits[1]);

                              // Checking first avoids the exception Dictionary.Add raises on a
                              // duplicate key, so when a name appears twice the value from its
                              // first line is kept.
                              if (!result.ContainsKey(name))
                                 result.Add(name, rank);
                           }
                           
                        }
                     }
                  }

               }
            }
         }

         return result;
      }

      /// <summary>
      /// Copies the input to the output in chunks of at most 32768 bytes until Read returns 0. It
      /// does not rewind either stream, so callers must reset the output position before reading
      /// it.
      /// </summary>
      private static void CopyStream(Stream input, Stream output)
      {
         var buffer = new byte[32768];
         int read;

         // Read may return fewer bytes than requested, so only the count actually read is written
         // on each pass; for example, 70000 bytes can arrive as 32768, 32768 and 4464.
         while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
         {
            output.Write(buffer, 0, read);
         }

      }
   }
}
