/*
 * Adds text searches over a string-keyed index. Every search scans all records returned by Query()
 * and keeps those whose Index text matches a regex. Phrase and keyword searches turn input into
 * escaped regexes through GetRegex, so characters such as '.' or '*' match themselves. Keyword
 * searches split the input on spaces and commas and require all or any of the words to match. Each
 * call returns a new list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace TortaliaSoftware.NinjaDatabasePro
{
    public class FullTextIndex<T> : SingleIndex<T, string> where T : class, new()
    {

        /// <summary>
        /// Searches using regular expressions
        /// </summary>
        /// <param name="searchRegex">regular expression</param>
        /// <returns>a list of matches</returns>
        public List<SingleIndexRecord<T, string>> SearchByRegex(Regex searchRegex)
        {

            // The caller's regex is used unchanged, so its own options decide case handling and
            // anchoring; a null regex throws once Query yields a record.
            var query = from t in Query() where searchRegex.IsMatch(t.Index) select t;
            return query.ToList();

        }

        /// <summary>
        /// Searches for an exact phrase.  The phrase must exist somewhere in the index.  
        /// Use a space instead of an underscore for white space  for FileDatabase (FileDatabase 
        /// uses an underscore for whitespace in the shadow file)
        /// </summary>
        /// <param name="phrase">text to search for</param>
        /// <param name="ignoreCase">true to ignore case</param>
        /// <returns>a list of matches</returns>
        public List<SingleIndexRecord<T, string>> SearchPhrase(string phrase, bool ignoreCase)
        {
            // The phrase matches as one literal run: "red car" matches "a red car" but not "red
            // blue car"; a null phrase makes Regex.Escape throw.
            Regex search = GetRegex(phrase, ignoreCase);

            var query = from t in Query() where search.IsMatch(t.Index) select t;
            return query.ToList();

        }


        /// <summary>
        /// Searches anIndex for ALL of the keywords specified.  
        /// Use a space or comma to delimit the keywords.  The keywords do not have to appear in the same order.  Unlike a phrase search, the keywords 
        /// can be in different parts of the text being searched.  Think of all keywords as a tag for
        /// the record.
        /// 
        /// NOTE: ALL must match - not just one keyword.  
        /// 
        /// Use a space instead of an underscore for white space  for FileDatabase (FileDatabase 
        /// uses an underscore for whitespace in the shadow file)
        /// </summary>
        /// <param name="keywords">space or comma delimited keywords</param>
        /// <param name="ignoreCase">true to ignore case</param>
        /// <returns>a list of matches</returns>
        public List<SingleIndexRecord<T, string>> SearchAllKeywords(string keywords, bool ignoreCase)
        {

            //Break the words up based on spaces and commas then search for the words
            var words = keywords.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);

            //Create a list of all the regular expressions to search for
            List<Regex> searches = words.Select(word => GetRegex(word, ignoreCase)).ToList();

            //Combine the search results
            var query = from t in Query()
                        
                        let match = new
                                    {
                                        Results = t,
                                        DidMatch = searches.All(search => search.IsMatch(t.Index))  //Every regex must match
                                    }
                                    
                        where match.DidMatch
                        select match.Results;

            // If keywords holds only delimiters or is empty, searches is empty and All returns
            // true, so every record comes back; "red, car" needs both words somewhere in Index.
            return query.ToList();

        }

        /// <summary>
        /// Searches an IndexFor ANY of the keywords specified.  
        /// Use a space or comma to delimit the keywords.  The keywords do not have to appear in the same order.  Unlike a phrase search, the keywords 
        /// can be in different parts of the text being searched.  Think of all keywords as a tag for
        /// the record.
        /// 
        /// NOTE: ANY match will do - not necessairly all matches.  
        /// 
        /// Use a space instead of an underscore for white space  for FileDatabase (FileDatabase 
        /// uses an underscore for whitespace in the shadow file)
        /// </summary>
        /// <param name="keywords">space or comma delimited keywords</param>
        /// <param name="ignoreCase">true to ignore case</param>
        /// <returns>a list of matches</returns>
        public List<SingleIndexRecord<T, string>> SearchAnyKeywords(string keywords, bool ignoreCase)
        {
            //Break the words up based on spaces and commas then search for the words
            var words = keywords.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);

            //Create a list of all the regular expressions to search for
            List<Regex> searches = words.Select(word => GetRegex(word, ignoreCase)).ToList();

            //Combine the search results
            var query = from t in Query()

                        let match = new
                        {
                            Results = t,
                            DidMatch = searches.Any(search => search.IsMatch(t.Index))  //Any regex may match
                        }

                        where match.DidMatch
                        select match.Results;

            // If there are no keywords, Any is false for every record, so the list is empty, the
            // opposite of SearchAllKeywords.
            return query.ToList();

        }

        /// <summary>
        /// Converts the search text to a regular expression
        /// </summary>
        /// <param name="rawText">text to convert</param>
        /// <param name="ignoreCase">true to ignore case</param>
        /// <returns>a regular expression</returns>
        private Regex GetRegex(string rawText, bool ignoreCase)
        {
            Regex regex;

            // IgnoreCase follows the current culture's casing rules.
            if (ignoreCase)
            {
                // Compiled speeds up matching at a setup cost, and a new Regex is built on every
                // search call.
                regex = new Regex(Regex.Escape(rawText), RegexOptions.Compiled | RegexOptions.Multiline | RegexOptions.IgnoreCase);
            }
            else
            {
                regex = new Regex(Regex.Escape(rawText), RegexOptions.Compiled | RegexOptions.Multiline);
            }

            return regex;

        }
    }
}
