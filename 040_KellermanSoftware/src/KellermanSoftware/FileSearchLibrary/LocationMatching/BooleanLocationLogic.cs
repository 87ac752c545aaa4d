using System.Collections.Generic;
using System.Linq;
using KellermanSoftware.FileSearchLibrary.Interfaces;

namespace KellermanSoftware.FileSearchLibrary.LocationMatching
{
    using KellermanSoftware.FileSearchLibrary;

    /// <summary>
    ///     Returns the locations of words used by boolean search
    /// </summary>
    internal class BooleanLocationLogic : ILocationMatchLogic
    {
        /// <summary>
        ///     Constructs this 
        /// </summary>
        public BooleanLocationLogic()
        {
            SearchExpressionType = SearchExpressionType.BooleanExpression;
        }

        /// <summary>
        ///     The type of search this logic supports
        /// </summary>
        public SearchExpressionType SearchExpressionType { get; set; }

        /// <summary>
        ///     Returns the locations in the file where the boolean search was matched
        /// </summary>
        /// <param name="searchParms">The search parms used</param>
        /// <param name="fileText">The text in the file to search</param>
        /// <returns></returns>
        public List<MatchLocation> GetMatchLocations(SearchParms searchParms, string fileText)
        {
            // The words are lowered unless the search is case sensitive; the "or" keyword test
            // ignores case, so it works for "OR" as well.
            List<string> searchWords = searchParms.CaseSensitive
                ? Common.GetWords(searchParms.SearchString)
                : Common.GetWords(searchParms.SearchString.ToLower());

            // Any "or" among the words makes the whole expression an any-word search; otherwise
            // every word must appear on a line.
            if (searchWords.Contains("or", System.StringComparer.OrdinalIgnoreCase))
            {
                return MatchAny(searchParms, searchWords, fileText);
            }
            else
            {
                return MatchAll(searchParms, searchWords, fileText);
            }
        }

        /// <summary>
        /// A line contributes its locations only if every non-keyword word is found on that same
        /// line; words spread over several lines do not count.
        /// </summary>
        private List<MatchLocation> MatchAll(SearchParms searchParms, List<string> searchWords,
            string fileText)
        {
            List<MatchLocation> result = new List<MatchLocation>();
            List<string> strippedWords = Common.RemoveBooleanExpression(searchWords);
            // Splitting on both '\r' and '\n' turns a "\r\n" pair into an extra empty line between
            // the two parts.
            string[] lines = fileText.Split(new char[] {'\r', '\n'});

            int offset = 0;
            foreach (string line in lines)
            {
                // Locations are held per line and added only once the line is known to contain
                // every word.
                List<MatchLocation> tempMatchLocations = new List<MatchLocation>();
                List<string> matchedWords = new List<string>();

                foreach (string word in strippedWords)
                {
                    int index = 0;

                    // Every occurrence on the line is recorded; the search resumes after the end
                    // of each hit, so overlapping hits are not reported.
                    while (index >= 0)
                    {
                        if (searchParms.CaseSensitive)
                        {
                            index = line.IndexOf(word, index, System.StringComparison.Ordinal);
                        }
                        else
                        {
                            index = line.IndexOf(word, index, System.StringComparison.OrdinalIgnoreCase);
                        }

                        if (index >= 0)
                        {
                            // The reported text is taken from the line, so it keeps the case found
                            // in the file, not the case of the search word.
                            tempMatchLocations.Add(new MatchLocation(index + offset, word.Length,
                                line.Substring(index, word.Length)));
                            index += word.Length;
                            matchedWords.Add(word);
                        }
                    }
                }

                //Every word needs to match
                matchedWords = matchedWords.Distinct().ToList();
                // Repeated hits of one word are collapsed above, so this compares distinct words
                // found against words required.
                if (matchedWords.Count == strippedWords.Count)
                {
                    result.AddRange(tempMatchLocations);
                }

                // Offset turns a position in the line into a position in the whole text by adding
                // each prior line plus the one separator character that followed it. For example,
                // after a 10-character line, the next line starts at 11.
                offset += line.Length + 1;
            }

            return result;
        }

        /// <summary>
        /// Every occurrence of every non-keyword word on every line is reported, with no
        /// requirement that other words appear.
        /// </summary>
        private List<MatchLocation> MatchAny(SearchParms searchParms, List<string> searchWords,
            string fileText)
        {
            List<MatchLocation> result = new List<MatchLocation>();
            List<string> strippedWords = Common.RemoveBooleanExpression(searchWords);
            string[] lines = fileText.Split(new char[] {'\r', '\n'});

            int offset = 0;
            foreach (string line in lines)
            {
                foreach (string word in strippedWords)
                {
                    int index = 0;

                    while (index >= 0)
                    {
                        if (searchParms.CaseSensitive)
                        {
                            index = line.IndexOf(word, index, System.StringComparison.Ordinal);
                        }
                        else
                        {
                            index = line.IndexOf(word, index, System.StringComparison.OrdinalIgnoreCase);
                        }

                        if (index >= 0)
                        {
                            result.Add(new MatchLocation(index + offset, word.Length,
                                line.Substring(index, word.Length)));
                            index += word.Length;
                        }
                    }
                }

                // Same offset rule as in MatchAll: each line adds its length plus
                // one for its separator character.
                offset += line.Length + 1;
            }

            return result;
        }
    }
}
