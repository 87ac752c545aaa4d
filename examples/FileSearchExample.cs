/*
 * Searches the folder given as the first argument for files containing the text given as the
 * second. It prints each matching path, then the counts of files found, files excluded and folders
 * excluded.
 */
using System;
using KellermanSoftware.FileSearchLibrary;

namespace Examples
{
    internal static class FileSearchExample
    {
        /// <summary>filesearch &lt;folder&gt; &lt;text&gt;: lists the files under the folder that hold the text.</summary>
        public static void Run(string[] args)
        {
            // Both the folder and the search text are required; with fewer arguments only the
            // usage line is printed.
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Examples.exe filesearch <folder> <text>");
                return;
            }

            var parms = new SearchParms(true) { SearchString = args[1] };
            // DirectoriesToSearch is a list; here it holds the single folder from the arguments.
            parms.DirectoriesToSearch.Add(args[0]);
            SearchResult result = new FileSearchLogic().SearchFilesWithResult(parms);

            foreach (string file in result.FilesFound)
            {
                Console.WriteLine(file);
            }

            Console.WriteLine("{0} file(s) found, {1} excluded, {2} folder(s) excluded", result.FilesFound.Count, result.ExcludedFiles.Count, result.ExcludedDirectories.Count);
        }
    }
}
