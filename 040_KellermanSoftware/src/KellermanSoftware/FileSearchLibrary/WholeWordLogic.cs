/*
 * Tests whether any word of one string contains any word of the other, ignoring case.
 */
using System;
using System.Collections.Generic;

namespace KellermanSoftware.FileSearchLibrary
{
    internal static class WholeWordLogic
    {
        public static bool MatchesWholeWord(string valueToSearch, string searchText)
        {
            List<string> foundWords = Common.GetWords(valueToSearch.ToLower());
            List<string> searchWords = Common.GetWords(searchText.ToLower());

            foreach (var foundWord in foundWords)
            {
                foreach (var searchWord in searchWords)
                {
                    // This is a substring test, not equality: search word "run" inside found word
                    // "running" matches. The first hit returns true, and an empty word list on
                    // either side gives false.
                    if (foundWord.IndexOf(searchWord, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
