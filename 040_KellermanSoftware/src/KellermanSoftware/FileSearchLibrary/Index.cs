/*
 * An in-memory inverted index. FileIndex maps a file number to a full path, and WordIndex maps
 * each word to the numbers of the files that contain it.
 */
using System.Collections.Generic;

namespace KellermanSoftware.FileSearchLibrary
{
    public class Index
    {
        public Index()
        {
            FileIndex = new Dictionary<long, string>();
            WordIndex = new Dictionary<string, List<long>>();
            FileNumber = 0;
        }
        /// <summary>
        /// A field rather than a property, so that IndexLogic can pass it by ref to
        /// Interlocked.Increment. The first file indexed gets number 1.
        /// </summary>
        internal long FileNumber;
        public Dictionary<long, string> FileIndex { get; set; } 
        public Dictionary<string, List<long>> WordIndex { get; set; }  
    }
}
