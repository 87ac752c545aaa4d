/*
 * Holds a loaded file's info, its text and its sorted match locations. FileName and Directory fall
 * back to empty strings, and LastModified to null, so they can be read before FileInfo is set.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace KellermanSoftware.FileSearchLibrary
{
    public class LoadFileResult
    {
        public FileInfo FileInfo { get; set; }

        public string FileName => FileInfo?.Name ?? string.Empty;

        public string Directory => FileInfo?.DirectoryName ?? string.Empty;
        
        public DateTime? LastModified => FileInfo?.LastWriteTime;

        public string FileText { get; set; }

        /// <summary>
        /// Set only for case-insensitive searches; otherwise it is null.
        /// </summary>
        internal string FileTextLower { get; set; }

        public List<MatchLocation> MatchLocations { get; set; }
    }
}
