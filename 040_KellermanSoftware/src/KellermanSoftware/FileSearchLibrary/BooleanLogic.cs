/*
 * Decides whether text satisfies a simple boolean search. Both sides are lowercased and split into
 * words, and whether the search contains the word "or" chooses between any-word and all-words
 * matching. A search word counts as found when it occurs inside some text word, so "cat" matches
 * "concatenate".
 */
namespace KellermanSoftware.FileSearchLibrary
{
    using System;
    using System.Collections.Generic;

    internal static class BooleanLogic
    {
        public static bool MatchesBoolean(string valueToSearch, string searchText)
        {
            List<string> textToSearch = Common.GetWords(valueToSearch.ToLower());
            List<string> searchWords = Common.GetWords(searchText.ToLower());

            // At most one of the two checks can succeed, since ContainsAny returns false unless
            // "or" is present and ContainsAll returns false when it is.
            return (ContainsAny(textToSearch, searchWords) || ContainsAll(textToSearch, searchWords));
        }

        public static bool ContainsAll(List<string> words, List<string> searchWords)
        {
            if (searchWords.Contains("or"))
            {
                return false;
            }

            foreach (string swrd in searchWords)
            {
                if (swrd == "and")
                {
                    continue;
                }

                bool found = false;

                foreach (string sentenceWord in words)
                {
                    if (sentenceWord.IndexOf(swrd, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found) return false;
            }

            // Reached with no search words left to test when the search is empty or holds only
            // "and", so such a search matches any text.
            return true;
        }

        public static bool ContainsAny(List<string> words, List<string> searchWords)
        {
            if (!searchWords.Contains("or"))
            {
                return false;
            }

            foreach (string swrd in searchWords)
            {
                if (swrd == "and" || swrd == "or")
                {
                    continue;
                }

                foreach (string sentenceWord in words)
                {
                    if (sentenceWord.IndexOf(swrd, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
