using System.IO;

namespace KellermanSoftware.NinjaDatabaseLite
{
   /// <summary>
   /// Storage abstraction for the database. Implementations may sit on Isolated Storage or local
   /// storage. Every file operation goes through these members, so callers need not know which
   /// store is in use. StreamFactory returns an IStorageStream that the caller must dispose. Until
   /// then the file stays open in the given mode and access.
   /// </summary>
   public interface IStorage
   {
      /// <summary>
      /// Copy the directory to a new location
      /// </summary>
      /// <param name="sourceDir"></param>
      /// <param name="destDir"></param>
      void CopyDirectory(string sourceDir, string destDir);

      /// <summary>
      /// Create a new directory if it doesn't exist
      /// </summary>
      /// <param name="path"></param>
      void CreateDirectory(string path);

      /// <summary>
      /// Delete the directory
      /// </summary>
      /// <param name="dir"></param>
      void DeleteDirectory(string dir);

      /// <summary>
      /// Delete the file
      /// </summary>
      /// <param name="file"></param>
      void DeleteFile(string file);

      /// <summary>
      /// See if this directory exists
      /// </summary>
      /// <param name="path"></param>
      /// <returns></returns>
      bool DirectoryExists(string path);

      /// <summary>
      /// See if this file exists
      /// </summary>
      /// <param name="path"></param>
      /// <returns></returns>
      bool FileExists(string path);

      /// <summary>
      /// Get the directory names within a directory
      /// </summary>
      /// <param name="path"></param>
      /// <returns></returns>
      string[] GetDirectoryNames(string path);

      /// <summary>
      /// Get the file names within a directory
      /// </summary>
      /// <param name="path"></param>
      /// <returns></returns>
      string[] GetFileNames(string path);

      /// <summary>
      /// Stream that may be Isolated Storage or Local Storage depending on the implementation
      /// </summary>
      /// <param name="path"></param>
      /// <param name="fileMode"></param>
      /// <param name="fileAccess"></param>
      /// <returns></returns>
      IStorageStream StreamFactory(string path, FileMode fileMode, FileAccess fileAccess);
   }
}
