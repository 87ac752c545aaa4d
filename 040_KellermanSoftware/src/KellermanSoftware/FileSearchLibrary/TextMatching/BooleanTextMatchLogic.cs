using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace KellermanSoftware.FileSearchLibrary.TextMatching
{
    class BooleanTextMatchLogic : ITextMatchLogic
    {
        public SearchExpressionType SearchExpressionType { get { return SearchExpressionType.BooleanExpression; } }

        /// <summary>
        /// True if lines of text or the directory matches the search criteria
        /// </summary>
        public bool MatchesText(SearchParms searchParms, FileInfo currentFile)
        {
            // The string is lowered in the case-insensitive branch; the "or" test below ignores
            // case, so "OR" marks an OR query in both.
            var searchWords = searchParms.CaseSensitive
                    ? Common.GetWords(searchParms.SearchString)
                    : Common.GetWords(searchParms.SearchString.ToLower());

            // Only one of the two can run: ContainsAny needs an "or" word and ContainsAll needs
            // its absence.
            return ContainsAny(searchParms, searchWords, currentFile)
                || ContainsAll(searchParms, searchWords, currentFile);
        }

        /// <summary>
        /// True if the file contains all of the words in the collection
        /// </summary>
        private bool ContainsAll(SearchParms searchParms, List<string> searchWords, FileInfo currentFile)
        {
            //This is an "or" query
            if (searchWords.Contains("or", System.StringComparer.OrdinalIgnoreCase))
            {
                return false;
            }

            List<string> foundWords = searchWords.ToList();

            //Remove the boolean operators
            foundWords.RemoveAll(o => o == "and");
            foundWords.RemoveAll(o => o == "or");
            foundWords.RemoveAll(o => o == "And");
            foundWords.RemoveAll(o => o == "Or");
            foundWords.RemoveAll(o => o == "AND");
            foundWords.RemoveAll(o => o == "OR");

            var lines = searchParms.IgnoreCommentedLines
                    ? Factory.GetReadTextLogic().ReadUncommentedLines(currentFile.FullName)
                    : Factory.GetReadTextLogic().ReadLines(currentFile.FullName);

            //Search through the text of the file
            foreach (var line in lines)
            {
                // Iterates backward so RemoveAt does not shift unvisited entries.
                for (int i = foundWords.Count - 1; i >= 0; i--)
                {
                    if (searchParms.CaseSensitive)
                    {
                        //Remove the found word from the list
                        if (line.IndexOf(foundWords[i], System.StringComparison.Ordinal) >= 0)
                        {
                            foundWords.RemoveAt(i);
                        }
                    }
                    else
                    {
                        //Remove the found word from the list
                        if (line.IndexOf(foundWords[i], System.StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            foundWords.RemoveAt(i);
                        }
                    }
                }

                // Words can be found across different lines; the file matches once all of them
                // have been seen.
                if (foundWords.Count == 0)
                {
                    return true;
                }
            }

            // Commented lines are skipped here when IgnoreCommentedLines is set.
            return false;
        }

        //True if the file contains any of the words in the collection
        private bool ContainsAny(SearchParms searchParms, List<string> searchWords, FileInfo currentFile)
        {
            //This is an "and" query
            if (!searchWords.Contains("or", System.StringComparer.OrdinalIgnoreCase))
            {
                return false;
            }

            List<string> foundWords = searchWords.ToList();

            //Remove the boolean operators
            foundWords.RemoveAll(o => o == "and");
            foundWords.RemoveAll(o => o == "or");
            foundWords.RemoveAll(o => o == "And");
            foundWords.RemoveAll(o => o == "Or");
            foundWords.RemoveAll(o => o == "AND");
            foundWords.RemoveAll(o => o == "OR");

            var lines = Factory.GetReadTextLogic().ReadLines(currentFile.FullName);

            //Search through the text of the file
            bool found = false;
            foreach (var line in lines)
            {
                foreach (var currentSearchWord in foundWords)
                {
                    if (searchParms.CaseSensitive)
                    {
                        if (line.IndexOf(currentSearchWord, System.StringComparison.Ordinal) >= 0)
                        {
                            found = true;
                            // The break only leaves the word loop; line scanning continues even
                            // after a match.
                            break;
                        }
                    }
                    else
                    {
                        if (line.IndexOf(currentSearchWord, System.StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            found = true;
                            break;
                        }
                    }
                }
            }

            //Match but we should ignore the lines that are commented out
            if (found && searchParms.IgnoreCommentedLines)
            {
                lines = Factory.GetReadTextLogic().ReadUncommentedLines(currentFile.FullName);
                found = false;

                //Search through the text of the file
                foreach (var line in lines)
                {
                        foreach (var currentSearchWord in foundWords)
                        {
                            if (searchParms.CaseSensitive)
                            {
                                if (line.IndexOf(currentSearchWord, System.StringComparison.Ordinal) >= 0)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            else
                            {
                                if (line.IndexOf(currentSearchWord, System.StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    found = true;
                                    break;
                                }
                            }
                        }
                }
            }
            return found;
        }
    }
}
