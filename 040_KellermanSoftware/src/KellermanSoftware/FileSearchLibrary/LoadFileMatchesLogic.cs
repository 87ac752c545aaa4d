/*
 * Loads one file and returns its text together with every location where the search expression
 * matches. LoadFileMatches checks its arguments, stores the FileInfo, and reads the text,
 * optionally skipping commented lines. For case-insensitive searches it also keeps a lowercased
 * copy. It then asks a location matcher chosen by expression type for positions and sorts them by
 * start offset.
 */
using System;
using System.IO;
using System.Linq;
using KellermanSoftware.FileSearchLibrary.LocationMatching;


namespace KellermanSoftware.FileSearchLibrary
{
    /// <summary>
    /// Performs a regex on the entire contents of a file.
    /// </summary>
    public class LoadFileMatchesLogic
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public LoadFileMatchesLogic()
        {
            LicenseChecker.CheckLicense(string.Empty, string.Empty);
        }

        /// <summary>
        /// Constructor if user needs multiple instances of classes
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="licenseKey"></param>
        public LoadFileMatchesLogic(string userName, string licenseKey)
        {
            LicenseChecker.CheckLicense(userName, licenseKey);
        }

        /// <summary>
        /// Attempts to match search parms on the entire contents of a file for sql review, HTML, code, etc
        /// </summary>
        /// <param name="searchParms"></param>
        /// <param name="filePath"></param>
        public LoadFileResult LoadFileMatches(SearchParms searchParms, string filePath)    
        {
            var result = new LoadFileResult();

            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            // A SearchString made only of whitespace is rejected with the same
            // ArgumentNullException as a null or empty one.
            if (string.IsNullOrWhiteSpace(searchParms.SearchString))
            {
                throw new ArgumentNullException("searchParms.SearchString");
            }

            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("File not found: " + filePath);
            }

            // The order matters: the text must be read before GetMatchLocations, because the
            // matcher works on result.FileText.
            SetFileInfo(filePath, result);
            ReadText(searchParms, filePath, result);
            GetMatchLocations(searchParms, result);

            // Matches are sorted by start offset, whatever order the matcher returned them in.
            result.MatchLocations = result.MatchLocations.OrderBy(o => o.StartPosition).ToList();
            return result;
        }


        private void GetMatchLocations(SearchParms searchParms, LoadFileResult result)
        {
            var location = Factory.GetLocationMatchLogic(searchParms.SearchExpressionType);

            // The matcher receives the original text; FileTextLower stays on the result.
            result.MatchLocations = location.GetMatchLocations(searchParms, result.FileText);
        }

        private static void SetFileInfo(string filePath, LoadFileResult result)
        {
            result.FileInfo = new FileInfo(filePath);
        }

        private static void ReadText(SearchParms searchParms, string filePath, LoadFileResult result)
        {
            ReadTextLogic reader = new ReadTextLogic();

            if (searchParms.IgnoreCommentedLines)
            {
                // Which reader method runs depends only on IgnoreCommentedLines.
                result.FileText = reader.ReadAllUncommentedText(filePath);
            }
            else
            {
                result.FileText = reader.ReadAllText(filePath);
            }

            if (!searchParms.CaseSensitive)
            {
                // ToLowerInvariant ignores the current culture. For case-sensitive searches
                // FileTextLower stays null.
                result.FileTextLower = result.FileText.ToLowerInvariant();
            }
        }
    }
}
