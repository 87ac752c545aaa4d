/*
 * Decides whether a file found during a search is left out, checking in turn the extension list,
 * the exclusion patterns, the last-write date range and the size range. The first check that
 * rejects the file records a reason in searchParms.ExcludedFiles under the file's name, and the
 * later checks are skipped. ExcludedFiles is keyed by name alone, so same-named files in different
 * folders share one entry and TryAdd keeps the first reason.
 */
namespace KellermanSoftware.FileSearchLibrary
{
    using System.IO;
    using System.Linq;

    internal class FileExclusionLogic
    {
        public bool IsExcluded(SearchParms searchParms, FileInfo fileInfo)
        {
            if (!ValidExtension(searchParms, fileInfo) || FileExcluded(searchParms, fileInfo) ||
                ExcludedByDate(searchParms, fileInfo) || ExcludedBySize(searchParms, fileInfo))
            {
                return true;
            }

            return false;
        }

        private bool ValidExtension(SearchParms searchParms, FileInfo fileInfo)
        {
            // The extension list applies only when the first include pattern is "*.*" or "*"; with
            // a narrower pattern the include patterns alone decide, so the file passes. First
            // throws if FilesToInclude is empty.
            if (searchParms.FilesToInclude.First() != "*.*" && searchParms.FilesToInclude.First() != "*")
            {
                return true;
            }

            // Without defaults ValidExtensions is null, which searches all types as an empty set does.
            if (searchParms.ValidExtensions == null || searchParms.ValidExtensions.Count == 0)
            {
                return true;
            }

            // The extension is lowercased and keeps its dot, so "Report.TXT" is looked up as
            // ".txt"; entries in ValidExtensions match only in that form.
            string fileExtension = Path.GetExtension(fileInfo.Name.ToLower());
            bool valid = searchParms.ValidExtensions.Contains(fileExtension);

            if (!valid)
            {
                searchParms.ExcludedFiles.TryAdd(fileInfo.Name, "Not in the list of ValidExtensions");
            }

            return valid;
        }

        private bool ExcludedBySize(SearchParms searchParms, FileInfo fileInfo)
        {
            if (searchParms.MinKB.HasValue)
            {
                // Integer division rounds down to whole KB: a 2,047-byte file counts as 1 KB, so
                // MinKB 2 excludes it, and a file equal to either bound is kept.
                if (fileInfo.Length/1024 < searchParms.MinKB.Value)
                {
                    searchParms.ExcludedFiles.TryAdd(fileInfo.Name, $"Less Than Min KB of {searchParms.MinKB}");
                    return true;
                }
            }

            if (searchParms.MaxKB.HasValue)
            {
                if (fileInfo.Length/1024 > searchParms.MaxKB.Value)
                {
                    searchParms.ExcludedFiles.TryAdd(fileInfo.Name, $"More Than Max KB of {searchParms.MaxKB}");
                    return true;
                }
            }

            return false;
        }

        private bool ExcludedByDate(SearchParms searchParms, FileInfo fileInfo)
        {
            if (searchParms.MinLastWriteDate.HasValue)
            {
                // A file dated exactly on either bound is kept; the comparison uses LastWriteTime,
                // which is local time.
                if (fileInfo.LastWriteTime < searchParms.MinLastWriteDate.Value)
                {
                    searchParms.ExcludedFiles.TryAdd(fileInfo.Name,
                        $"Less than Min Last Write Date of {searchParms.MinLastWriteDate}");
                    return true;
                }
            }

            if (searchParms.MaxLastWriteDate.HasValue)
            {
                if (fileInfo.LastWriteTime > searchParms.MaxLastWriteDate.Value)
                {
                    searchParms.ExcludedFiles.TryAdd(fileInfo.Name,
                        $"More than Max Last Write Date of {searchParms.MaxLastWriteDate}");
                    return true;
                }
            }

            return false;
        }

        private bool FileExcluded(SearchParms searchParms, FileInfo fileInfo)
        {
            // Every exclusion pattern is tried with the single mode in FileExcludeSearchType, and
            // the pattern that matched is stored as the reason.
            foreach (string file in searchParms.FilesToExclude)
            {
                switch (searchParms.FileExcludeSearchType)
                {
                    case FileSearchType.Wildcard:
                        // Wildcard and plain-text tests ignore case; the regex test is
                        // case-sensitive unless the pattern sets otherwise, and Factory caches its
                        // Regex.
                        if (Common.EqualsWildcard(fileInfo.Name, file, true))
                        {
                            searchParms.ExcludedFiles.TryAdd(fileInfo.Name, file);
                            return true;
                        }
                        break;
                    case FileSearchType.RegularExpression:
                        if (Factory.GetRegex(file, false).IsMatch(fileInfo.Name))
                        {
                            searchParms.ExcludedFiles.TryAdd(fileInfo.Name, file);
                            return true;
                        }
                        break;
                    case FileSearchType.Boolean:
                        // MatchesBoolean splits on delimiters including '.', so "report.txt" is
                        // treated as the words "report" and "txt".
                        if (BooleanLogic.MatchesBoolean(fileInfo.Name, file))
                        {
                            searchParms.ExcludedFiles.TryAdd(fileInfo.Name, file);
                            return true;
                        }
                        break;
                    case FileSearchType.PlainText:
                        if (fileInfo.Name.IndexOf(file, System.StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            searchParms.ExcludedFiles.TryAdd(fileInfo.Name, file);
                            return true;
                        }
                        break;
                    case FileSearchType.Fuzzy:
                        if (FuzzyLogic.MatchesFuzzy(searchParms, fileInfo.Name, file))
                        {
                            searchParms.ExcludedFiles.TryAdd(fileInfo.Name, file);
                            return true;
                        }
                        break;
                    case FileSearchType.WholeWord:
                        if (WholeWordLogic.MatchesWholeWord(fileInfo.Name, file))
                        {
                            searchParms.ExcludedFiles.TryAdd(fileInfo.Name, file);
                            return true;
                        }
                        break;
                }
            }

            return false;
        }
    }
}
