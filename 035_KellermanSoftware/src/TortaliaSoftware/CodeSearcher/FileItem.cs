/*
 * Holds the name, directory and full path of one file as freely settable properties, with nothing
 * keeping them consistent.
 */
using System.IO;
using System.Windows.Forms;


namespace TortaliaSoftware.CodeSearcher
{
    #region RTFSearch
    public class FileItem
    {
        #region Accessors
        public string FileName { get; set; }    
        public string Directory { get; set; }   
     
                
        public string FilePath { get; set; }    
        #endregion

    }
    #endregion
}
