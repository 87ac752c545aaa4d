using System.Collections.Generic;
using System.Linq;
using KellermanSoftware.FileSearchLibrary.Extensions;
using KellermanSoftware.FileSearchLibrary.Interfaces;

namespace KellermanSoftware.FileSearchLibrary.LocationMatching
{
    using KellermanSoftware.FileSearchLibrary;

    /// <summary>
    ///     Returns the locations of edit distance matches from a fuzzy search.
    ///     Watch out for words containing the same substring like PERSON and PERSONALIZE.
    ///     They can throw the match locations offset.
    /// </summary>
    internal class FuzzyLocationLogic : ILocationMatchLogic
    {
        /// <summary>
        ///     Constructs this 
        /// </summary>
        public FuzzyLocationLogic()
        {
            SearchExpressionType = SearchExpressionType.Fuzzy;
        }

        /// <summary>
        ///     The type of search this logic supports
        /// </summary>
        public SearchExpressionType SearchExpressionType { get; set; }

        /// <summary>
        ///     Returns the locations in the file where the fuzzy search was matched. Watch out for words containing the same substring like PERSON and PERSONALIZE.
        ///     They can throw the offset off or produce undesirable results.
        /// </summary>
        /// <param name="searchParms">The search parms used</param>
        /// <param name="fileText">The text in the file to search</param>
        /// <returns></returns>
        public List<MatchLocation> GetMatchLocations(SearchParms searchParms, string fileText)
        {
            // The matched words are real file words that are close to a search word; their
            // positions are then found by plain text search.
            List<string> matchedWords = GetMatchedWords(searchParms, fileText);
            List<MatchLocation> result = new List<MatchLocation>();

            foreach (string word in matchedWords)
            {
                // Every occurrence of each matched word is scanned; the search resumes past the
                // end of each hit, including hits that are then rejected.
                int index = 0;
                while (index >= 0)
                {
                    if (searchParms.CaseSensitive)
                    {
                        index = fileText.IndexOf(word, index, System.StringComparison.Ordinal);
                    }
                    else
                    {
                        index = fileText.IndexOf(word, index, System.StringComparison.OrdinalIgnoreCase);
                    }

                    if (index >= 0)
                    {
                        //It has to be surrounded by delimiters to count. We do this for fuzzy
                        bool firstDelimiterMatches = (index == 0 || Common.Delimiters.Contains(fileText[index - 1]));
                        // Reaching the end of the text counts as a closing delimiter, so a word
                        // that ends the file still counts.
                        bool secondDelimiterMatches = (index + word.Length >= fileText.Length ||
                                                       Common.Delimiters.Contains(fileText[index + word.Length]));

                        // Without both delimiter checks, a matched word such as PERSON would also
                        // be reported inside PERSONALIZE.
                        if (firstDelimiterMatches && secondDelimiterMatches)
                        {
                            // Positions are indexes into the whole fileText, so no per-line offset
                            // is needed here.
                            result.Add(new MatchLocation(index, word.Length, fileText.Substring(index, word.Length)));
                        }

                        index += word.Length;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns each distinct file word within FuzzyEditMax edits of any search word. For
        /// example, with FuzzyEditMax 2 and search word "color", the file word "colour" is
        /// returned.
        /// </summary>
        private List<string> GetMatchedWords(SearchParms searchParms, string fileText)
        {
            List<string> result = new List<string>();
            List<string> searchWords = searchParms.CaseSensitive
                ? Common.GetWords(searchParms.SearchString)
                : Common.GetWords(searchParms.SearchString.ToLower());
            List<string> lowerFileWords = searchParms.CaseSensitive ? Common.GetWords(fileText) : Common.GetWords(fileText.ToLower());
            // File words are made distinct first so the nested loop compares each word only once.
            lowerFileWords = lowerFileWords.Distinct().ToList();

            foreach (string searchWord in searchWords)
            {
                foreach (string fileWord in lowerFileWords)
                {
                    if (Common.CalculateLevenshtein(searchWord, fileWord) <= searchParms.FuzzyEditMax)
                    {
                        result.Add(fileWord);
                    }
                }
            }

            // A file word close to several search words is added once per search word, so
            // duplicates are removed here.
            return result.Distinct().ToList();
        }
    }
}
