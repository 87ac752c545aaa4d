/*
 * Central registry that hands out one shared strategy object per search mode, plus a cache of
 * compiled regular expressions. The static constructor registers the file-name, text, location and
 * index matchers, and each getter returns the first registered instance whose type property equals
 * the requested enum value, so the same object serves every search. Regex objects are cached by
 * pattern and line mode under a lock so parallel callers share them.
 */
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using KellermanSoftware.FileSearchLibrary.FileMatching;
using KellermanSoftware.FileSearchLibrary.Indexer;
using KellermanSoftware.FileSearchLibrary.LocationMatching;
using KellermanSoftware.FileSearchLibrary.TextMatching;

namespace KellermanSoftware.FileSearchLibrary
{
    internal static class Factory
    {
        /// <summary>
        /// Guards only the regex cache; the matcher lists are filled once in the static constructor
        /// and only read afterwards.
        /// </summary>
        private static readonly object _locker = new object();
        /// <summary>
        /// Entries are never removed, so each distinct pattern and mode stays compiled for the life
        /// of the process.
        /// </summary>
        private static readonly Dictionary<string, Regex> _regexCache = new Dictionary<string, Regex>();
        private static readonly List<ITextMatchLogic> _textMatchers;

        static Factory()
        {
            // Each matcher is created once here and shared by every caller, so any state a matcher
            // keeps is shared across searches.
            _fileMatchers = new List<IFileMatchLogic>();
            _fileMatchers.Add(new WildcardFileMatchLogic());
            _fileMatchers.Add(new RegularExpressionFileMatchLogic());
            _fileMatchers.Add(new WholeWordFileMatchLogic());
            _fileMatchers.Add(new PlainTextFileMatchLogic());
            _fileMatchers.Add(new BooleanFileMatchLogic());
            _fileMatchers.Add(new FuzzyFileMatchLogic());

            _textMatchers = new List<ITextMatchLogic>();                  
            _textMatchers.Add(new PlainTextMatchLogic());
            _textMatchers.Add(new BooleanTextMatchLogic());
            _textMatchers.Add(new RegularExpressionTextMatchLogic());
            _textMatchers.Add(new MultilineRegularExpressionTextMatchLogic());
            _textMatchers.Add(new WholeWordTextMatchLogic());
            _textMatchers.Add(new FuzzyTextMatchLogic());
            _textMatchers.Add(new FilesOnlyTextMatchLogic());
            _textMatchers.Add(new DirectoriesOnlyTextMatchLogic());

            _locationMatchers = new List<ILocationMatchLogic>();
            _locationMatchers.Add(new PlainTextLocationLogic());
            _locationMatchers.Add(new WholeWordLocationLogic());
            _locationMatchers.Add(new BooleanLocationLogic());
            _locationMatchers.Add(new FuzzyLocationLogic());
            _locationMatchers.Add(new RegularExpressionLocationLogic());
            _locationMatchers.Add(new MultilineRegularExpressionLocationLogic());
            _locationMatchers.Add(new FilesOnlyLocationLogic());
            _locationMatchers.Add(new DirectoriesOnlyLocationLogic());


            _indexMatchers = new List<IIndexerMatchLogic>();
            _indexMatchers.Add(new WholeWordIndexMatchLogic());
            _indexMatchers.Add(new BooleanIndexMatchLogic());
            _indexMatchers.Add(new DirectoriesOnlyIndexMatchLogic());
            _indexMatchers.Add(new FilesOnlyIndexMatchLogic());
            _indexMatchers.Add(new FuzzyIndexMatchLogic());
            _indexMatchers.Add(new PlainTextIndexMatchLogic());

        }

        private static ReadTextLogic _readTextLogic = new ReadTextLogic();
        public static ReadTextLogic GetReadTextLogic()
        {
            // The initializer already sets the field, so the null branch matters only if the field
            // is cleared; it takes no lock.
            return _readTextLogic ?? (_readTextLogic = new ReadTextLogic());
        }

        private static RemoveCommentLogic _removeCommentLogic = new RemoveCommentLogic();
        public static RemoveCommentLogic GetRemoveCommentLogic()
        {
            return _removeCommentLogic ?? (_removeCommentLogic = new RemoveCommentLogic());
        }

        public static Regex GetRegex(string pattern, bool multiLine)
        {
            lock (_locker)
            {
                // The key combines the multiLine flag and the pattern, so each option set is cached
                // separately.
                string key = (multiLine ? "M:" : "S:") + pattern;
                // An invalid pattern throws from the Regex constructor before anything is cached,
                // so each later call with it throws again.
                if (!_regexCache.ContainsKey(key))
                {
                    Regex regex;

                    if (multiLine)
                    {
                        // Multiline makes ^ and $ match at each line break, while Singleline below
                        // makes . also match newlines.
                        regex = new Regex(pattern, RegexOptions.Compiled | RegexOptions.Multiline);  
                    }
                    else
                    {
                        regex = new Regex(pattern, RegexOptions.Compiled | RegexOptions.Singleline);  
                    }
                    

                    _regexCache.Add(key, regex);
                }

                return _regexCache[key];
            }
        }

        

        public static ITextMatchLogic GetTextMatcher(SearchExpressionType searchExpressionType)
        {
            // First throws InvalidOperationException when no registered matcher has the requested
            // type; the other three getters behave the same way.
            return _textMatchers.First(o => o.SearchExpressionType == searchExpressionType);
        }

        private static readonly List<IFileMatchLogic> _fileMatchers;
        public static IFileMatchLogic GetFileMatchLogic(FileSearchType fileSearchType)
        {
            return _fileMatchers.First(o => o.FileSearchType == fileSearchType);
        }

        private static readonly List<ILocationMatchLogic> _locationMatchers;
        public static ILocationMatchLogic GetLocationMatchLogic(SearchExpressionType searchExpressionType)
        {
            return _locationMatchers.First(o => o.SearchExpressionType == searchExpressionType);
        }

        private static readonly List<IIndexerMatchLogic> _indexMatchers;
        public static IIndexerMatchLogic GetIndexerMatchLogic(SearchExpressionType searchExpressionType)
        {
            return _indexMatchers.First(o => o.SearchExpressionType == searchExpressionType);
        }
    }
}
