/*
 * Finds directories whose names match a search pattern under each root listed in the search
 * parameters, reporting progress, each match and the final list through events raised on those
 * parameters. SearchDirectories walks the roots in order and stops adding once the matched count
 * reaches MaxSearchResults or the search is cancelled. AddMatchingSubdirectories supplies the
 * recursive listing when subfolders are included.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace KellermanSoftware.FileSearchLibrary
{
    internal class DirectorySearchLogic
    {
        public List<string> SearchDirectories(SearchParms searchParms)
        {
            List<string> matchedDirectories = new List<string>();
            searchParms.RaiseProgressEvent(new ProgressInfo(searchParms, OperationStatus.GettingDirectories));        

            foreach (string directory in searchParms.DirectoriesToSearch) 
            {
                string[] results;

                if (searchParms.IncludeSubfolders)
                {
                    List<string> found = new List<string>();
                    // Matches come parent first, then each subtree in the order
                    // Directory.GetDirectories lists it.
                    AddMatchingSubdirectories(directory, searchParms.SearchString, found);
                    results = found.ToArray();
                }
                else
                {
                    // The search string is Directory.GetDirectories' name pattern, so it follows
                    // that method's wildcard rules.
                    results = Directory.GetDirectories(directory, searchParms.SearchString, SearchOption.TopDirectoryOnly);                                         
                }

                searchParms.RaiseProgressEvent(new ProgressInfo(searchParms, OperationStatus.Searching));

                //Process found directories
                foreach (string matchedFile in results)
                {
                    // The matched count carries across roots, so once the limit is reached later
                    // roots are still listed but add nothing.
                    if (searchParms.MatchedFilesCount >= searchParms.MaxSearchResults || searchParms.IsCancelled)
                    {
                        break;
                    }
                    else
                    {
                        matchedDirectories.Add(matchedFile);

                        searchParms.IncrementSearchedFileCount();
                        searchParms.IncrementMatchedFilesCount();
                        searchParms.RaiseProgressEvent(new ProgressInfo(searchParms, OperationStatus.Searching));
                        searchParms.RaiseFileFoundEvent(matchedFile);                      
                    }
                }

                // The end time and the Finished or Canceled status are set after every root, not
                // once per search; cancellation skips the remaining roots.
                searchParms.SearchEndTime = DateTime.Now;

                if (searchParms.IsCancelled)
                {
                    searchParms.RaiseProgressEvent(new ProgressInfo(searchParms, OperationStatus.Canceled));
                    break;
                }
                else
                {
                    searchParms.RaiseProgressEvent(new ProgressInfo(searchParms, OperationStatus.Finished));
                }
            }

            // Raised even after cancellation, with the matches gathered so far.
            searchParms.RaiseCompleteEvent(matchedDirectories);

            return matchedDirectories;
        }        

        private static void AddMatchingSubdirectories(string directory, string searchString, List<string> found)
        {
            string[] matches;
            string[] subDirectories;
            try
            {
                matches = Directory.GetDirectories(directory, searchString, SearchOption.TopDirectoryOnly);
                subDirectories = Directory.GetDirectories(directory);
            }
            catch (UnauthorizedAccessException)
            {
                // A directory that denies access is skipped together with its whole subtree; other
                // exceptions reach the caller.
                return;
            }

            found.AddRange(matches);
            foreach (string subDirectory in subDirectories)
            {
                AddMatchingSubdirectories(subDirectory, searchString, found);
            }
        }
    }
}
