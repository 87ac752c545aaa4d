/*
 * Holds one set of search parameters beside a dictionary of index entries, keyed and valued by
 * strings.
 */
using TortaliaSoftware.CodeSearcher.Logic.Presenters;
using TortaliaSoftware.FileSearchLibrary;
using System.Collections.Generic;

namespace TortaliaSoftware.CodeSearcher.Logic.Models
{
    public class CodeSearcherModel
    {
        public SearchParms SearchParms { get; set; }

        public Dictionary<string, string> Indexes { get; set; }
    }
}
