using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

namespace KellermanSoftware.NameParser
{
   /// <summary>
   /// Matches names by nickname roots loaded from XML and by a Soundex code of the first name. Both
   /// root files are parsed in the constructor, so every new instance reads them again.
   /// </summary>
   internal sealed class NameMatchingLogic
   {
      private const string _maleRootsFileName = "Male_Roots.xml";
      private const string _femaleRootsFileName = "Female_Roots.xml";

      // Lists of all known name roots since having a match on a name root is a strong indicator
      // that the names are a match
      private readonly List<RootName> _maleRootNames = new List<RootName>();
      private readonly List<RootName> _femaleRootNames = new List<RootName>();


      public NameMatchingLogic()
      {
         ReadRootNames(_maleRootsFileName, _maleRootNames);
         ReadRootNames(_femaleRootsFileName, _femaleRootNames);
      }

      /// <summary>
      /// Determines if the names match
      /// </summary>
      /// <param name="nameParts1">Parts of the first name to compare</param>
      /// <param name="nameParts2">Parts of the second name to compare</param>
      /// <returns>True if it is a match</returns>
      public bool NameMatch(NameParts nameParts1, NameParts nameParts2)
      {
         // We know first and last names, check for an exact match
         if (nameParts1.IsMale != null && nameParts2.IsMale != null &&
            nameParts1.IsMale == nameParts2.IsMale && nameParts1.FirstName.ToUpper() ==
             nameParts2.FirstName.ToUpper() && nameParts1.LastName.ToUpper() == nameParts2.LastName.ToUpper())
            return true;

         // Same last name: determine if the first names indicate a strong match
         return string.Compare(nameParts1.LastName, nameParts2.LastName, true) == 0 && CheckFirstNames(nameParts1, nameParts2);
      }

      /// <summary>
      /// Determines if the first names are strongly matching
      /// </summary>
      /// <param name="nameParts1">Parts of the first name to check</param>
      /// <param name="nameParts2">Parts of the second name to check</param>
      /// <returns>True if it is a match based on the first name</returns>
      private bool CheckFirstNames(NameParts nameParts1, NameParts nameParts2)
      {
         // If the root names are equal, it is a match
         if (GetRootName(nameParts1) == GetRootName(nameParts2))
            return true;

         // If the names have the same sounding first syllables, that is a very strong indicator
         if (Soundex(nameParts1.FirstName) != string.Empty && Soundex(nameParts1.FirstName) == Soundex(nameParts2.FirstName))
            return true;

         return false;
      }

      /// <summary>
      /// Gets the root name for this NameParts object
      /// </summary>
      /// <param name="nameParts">NameParts object</param>
      /// <returns>Root name</returns>
      public string GetRootName(NameParts nameParts)
      {
         // Returns null for a missing first name, never an empty string.
         if (string.IsNullOrEmpty(nameParts.FirstName))
            return null;

         // Search the male roots if it's not female
         if (nameParts.IsMale == true || nameParts.IsMale == null)
         {
            var maleRoot = GetRootName(_maleRootNames, nameParts.FirstName);
            if (!string.IsNullOrEmpty(maleRoot))
               return maleRoot;
         }

         // Search the female roots if it's not male
         if (nameParts.IsMale == false || nameParts.IsMale == null)
         {
            var femaleRoot = GetRootName(_femaleRootNames, nameParts.FirstName);
            if (!string.IsNullOrEmpty(femaleRoot))
               return femaleRoot;
         }

         // Not found, return the first name in uppercase
         return nameParts.FirstName.ToUpper();
      }

      /// <summary>
      /// Nicknames are compared against the upper-cased first name, so they are expected to be
      /// stored in upper case. If several roots list the same nickname, the first one loaded wins.
      /// </summary>
      private static string GetRootName(IEnumerable<RootName> rootNames, string firstName)
      {
         return
             rootNames.Where(x => x.Nicknames.Contains(firstName.ToUpper()))
                 .Select(x => x.Name)
                 .FirstOrDefault();
      }

      private static void ReadRootNames(string fileName, List<RootName> rootNames)
      {
         fileName = "KellermanSoftware.NameParserCore.Content." + fileName;

         using (Stream stream = typeof(NameMatchingLogic).GetTypeInfo().Assembly.GetManifestResourceStream(fileName))
         {
            using (XmlReader xr = XmlReader.Create(stream))
            {
               RootName name = null;
               while (xr.Read())
               {
                  // Each root element starts a new entry. Nickname elements attach to the most
                  // recent root, and the entry is added when that root closes. A nickname outside
                  // any root would dereference null.
                  if (xr.IsStartElement("root"))
                  {
                     name = new RootName { Name = xr["name"] };
                  }
                  else
                     if (xr.IsStartElement("nickname"))
                  {
                     // ReadElementContentAsString moves the reader past the element. The next Read
                     // call then steps over the following node, so this walk relies on the XML
                     // layout it was written for.
                     name.AddNickname(xr.ReadElementContentAsString());
                  }
                     else
                        if (xr.NodeType == XmlNodeType.EndElement && xr.Name == "root")
                  {
                     rootNames.Add(name);
                  }
               }
            }
         }
      }


      /// <summary>
      /// Four-character code: the first letter as it is, then up to three digit codes. A repeated
      /// code is written once, and vowels, H, W and Y reset the previous code. For example "ROBERT"
      /// gives R, then 1 (B), 6 (R), 3 (T), which is R163. "RUPERT" also gives R163.
      /// </summary>
      private static string Soundex(string word)
      {
         // Keep these variables at method scope to improve performance.
         var soundexVal = string.Empty;
         var length = word == null ? 0 : word.Length;

         // Words shorter than two characters give an empty string rather than a padded code.
         if (length > 1)
         {
            word = word.ToUpper();

            var upStr = word.ToCharArray();

            var sb = new StringBuilder();
            sb.Length = 0;


            var prevVal = 0;
            var curVal = 0;

            // Always put the starting character in.
            sb.Append(upStr[0]);

            for (var i = 1; i < length; i++)
            {
               // Characters outside A to Z leave curVal at its previous value. The `curVal !=
               // prevVal` check then suppresses them instead of adding a digit.
               switch (upStr[i])
               {
                  case 'A':
                     curVal = 0;
                     break;
                  case 'E':
                     curVal = 0;
                     break;
                  case 'I':
                     curVal = 0;
                     break;
                  case 'O':
                     curVal = 0;
                     break;
                  case 'U':
                     curVal = 0;
                     break;
                  case 'H':
                     curVal = 0;
                     break;
                  case 'W':
                     curVal = 0;
                     break;
                  case 'Y':
                     curVal = 0;
                     break;
                  case 'B':
                     curVal = 1;
                     break;
                  case 'F':
                     curVal = 1;
                     break;
                  case 'P':
                     curVal = 1;
                     break;
                  case 'V':
                     curVal = 1;
                     break;
                  case 'C':
                     curVal = 2;
                     break;
                  case 'G':
                     curVal = 2;
                     break;
                  case 'J':
                     curVal = 2;
                     break;
                  case 'K':
                     curVal = 2;
                     break;
                  case 'Q':
                     curVal = 2;
                     break;
                  case 'S':
                     curVal = 2;
                     break;
                  case 'X':
                     curVal = 2;
                     break;
                  case 'Z':
                     curVal = 2;
                     break;
                  case 'D':
                     curVal = 3;
                     break;
                  case 'T':
                     curVal = 3;
                     break;
                  case 'L':
                     curVal = 4;
                     break;
                  case 'M':
                     curVal = 5;
                     break;
                  case 'N':
                     curVal = 5;
                     break;
                  case 'R':
                     curVal = 6;
                     break;
               }

               if (curVal != prevVal && curVal != 0)
                  sb.Append(curVal);

               prevVal = curVal;

               // Stop after four chars.
               if (sb.Length == 4)
                  break;
            }

            // Pad with zeros.
            length = sb.Length;

            // Short results are padded with zeros to four characters, e.g. "LEE" gives L000.
            if (length < 4)
            {
               sb.Append('0', 4 - length);
            }

            soundexVal = sb.ToString();
         }

         return soundexVal;
      }
   }
}
