/*
 * Accepts a file only if its extension is in the comma-separated list from resources, and can warn
 * the user otherwise.
 */
using System.IO;
using System.Linq;
using KellermanSoftware.NUnitTestGenerator.Properties;
using CyreVan;

namespace KellermanSoftware.NUnitTestGenerator
{
   /// <summary>
   /// Helper for input file validation 
   /// </summary>
   static class InputFileValidator
   {
      private static readonly string[] _supportedExtensions = Resources.SupportedExtensions.Split(',');

      public static bool CheckIsValid(string inputFile, bool showErrorMessage = false)
      {
         // The match is exact and case-sensitive and includes the dot, e.g. ".CS" matches only if
         // listed that way; a name with no extension gives an empty string.
         if (_supportedExtensions.Contains(Path.GetExtension(inputFile)))
            return true;

         if (showErrorMessage)
            MessageBoxManager.ShowExclamation(string.Format(Resources.UnsupportedFileError, inputFile), @"Unsupported File");

         return false;
      }
   }
}
