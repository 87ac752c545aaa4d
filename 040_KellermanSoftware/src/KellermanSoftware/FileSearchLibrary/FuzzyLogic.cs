/*
 * Decides whether any word of a value lies within FuzzyEditMax Levenshtein edits of any search
 * word. Both strings are lowercased before being split by Common.GetWords, so case never affects
 * the result.
 */
using System.Collections.Generic;

namespace KellermanSoftware.FileSearchLibrary
{
    static class FuzzyLogic
    {
        public static bool MatchesFuzzy(SearchParms parms, string valueToSearch, string searchText)
        {
            var words = Common.GetWords(valueToSearch.ToLower());
            var searchWords = Common.GetWords(searchText.ToLower());

            return FuzzyAny(parms, words, searchWords);
        }

        public static bool FuzzyAny(SearchParms parms, List<string> words, List<string> searchWords)
        {
            foreach(var word in words)
            { 
                foreach(var searchWord in searchWords)
                {
                    // Returns on the first pair within the limit. For example, with FuzzyEditMax
                    // 1, "logs" matches "log" at distance 1. If either word list is empty, the
                    // result is false.
                    var distance = Common.CalculateLevenshtein(word, searchWord);

                    if (distance <= parms.FuzzyEditMax)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
