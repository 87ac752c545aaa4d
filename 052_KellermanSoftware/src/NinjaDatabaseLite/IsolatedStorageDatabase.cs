using System;
using System.IO.IsolatedStorage;
using System.IO;
using System.Security.Cryptography;
using System.Windows;
using KellermanSoftware.Serialization;
using System.Linq;

namespace KellermanSoftware.NinjaDatabaseLite
{
   /// <summary>
   /// A database that stores files and folders as Isolated Storage
   /// </summary>
   public class IsolatedStorageDatabase : BaseStorageLogic, IStorage, IDisposable
   {

      public string StorageDirectory { get; set; }

      /// <summary>
      /// Delete the file
      /// </summary>
      /// <param name="file"></param>
      public void DeleteFile(string file)
      {
         _store.DeleteFile(file);
      }

      /// <summary>
      /// See if this directory exists
      /// </summary>
      /// <param name="path"></param>
      /// <returns></returns>
      public bool DirectoryExists(string path)
      {
         return _store.DirectoryExists(path);
      }

      /// <summary>
      /// See if this file exists
      /// </summary>
      /// <param name="path"></param>
      /// <returns></returns>
      public bool FileExists(string path)
      {
         return _store.FileExists(path);
      }

      /// <summary>
      /// Create a new directory
      /// </summary>
      /// <param name="path"></param>
      public void CreateDirectory(string path)
      {
         _store.CreateDirectory(path);
      }
      
      /// <summary>
      /// Copy the directory to a new location
      /// </summary>
      /// <param name="sourceDir"></param>
      /// <param name="destDir"></param>
      public void CopyDirectory(string sourceDir, string destDir)
      {
         // Here the source path acts as a search pattern and must match at least one directory
         // name. Otherwise an exception is thrown and nothing is created or copied.
         if (_store.GetDirectoryNames(sourceDir).Length == 0)
            throw new Exception(sourceDir + Res.NOT_EXIST);
         else
         {
            //Create the destination directory if it doesn't exist
            var files = _store.GetDirectoryNames(destDir);

            // CreateDirectory is only called when the name list does not contain destDir.
            if (!files.Contains(destDir))
               _store.CreateDirectory(destDir);

            //Create array of all the source files
            var source = _store.GetFileNames(sourceDir + @"\");

            //Copy each of the files
            foreach (var file in source)
            {

               // The listed names carry no folder part, so they are joined to sourceDir.
               // For example, "db" and "a.dat" give "db\a.dat".
               string sourceFile = Path.Combine(sourceDir, file);

               using (IStorageStream sourceStream = StreamFactory(sourceFile, FileMode.Open, FileAccess.Read))
               {

                  // Same rule as the source path: the name is joined to destDir.
                  string destFile = Path.Combine(destDir, file);

                  // FileMode.Create truncates an existing destination file, so a copy over an
                  // existing folder replaces same-named files. Files and subfolders are copied one
                  // level only.
                  using (IStorageStream destStream = StreamFactory(destFile, FileMode.Create, FileAccess.Write))
                  {
                     //Copy the file
                     CopyStream(sourceStream, destStream as IStorageStream);
                  }
               }
            }
         }
      }

      /// <summary>
      /// Delete a directory
      /// </summary>
      /// <param name="dir"></param>
      public void DeleteDirectory(string dir)
      {
         //get a list of all the files
         var files = _store.GetFileNames(dir + @"\");

         //start deleting the files
         foreach (var file in files)
            DeleteFile(Path.Combine(dir, file));

         // Isolated Storage only deletes empty directories, so the files are removed first.
         // Subdirectories are not removed here, and any left make this call throw.
         _store.DeleteDirectory(dir);
      }

      /// <summary>
      /// Get directory names in a direcory
      /// </summary>
      /// <param name="path"></param>
      /// <returns></returns>
      public string[] GetDirectoryNames(string path)
      {
         return _store.GetDirectoryNames(path);
      }

      /// <summary>
      /// Get fiules names in a directory
      /// </summary>
      /// <param name="path"></param>
      /// <returns></returns>
      public string[] GetFileNames(string path)
      {
         return _store.GetFileNames(path);
      }

      /// <summary>
      /// Stream wrapper to be used with Isolated Storage
      /// </summary>
      /// <param name="path"></param>
      /// <param name="fileMode"></param>
      /// <param name="fileAccess"></param>
      /// <returns></returns>
      public IStorageStream StreamFactory(string path, FileMode fileMode, FileAccess fileAccess)
      {
         // Each call opens a new stream on the file. The caller owns it and must dispose it to
         // release the file.
         return new IsolatedStorageAdapter(path, fileMode, fileAccess);
      }

      /// <summary>
      /// Read all the bytes from a file
      /// </summary>
      /// <param name="fileName"></param>
      /// <returns></returns>
      private byte[] LoadBytesFromAFile(string fileName)
      {
         using (var stream = StreamFactory(fileName, FileMode.Open, FileAccess.Read))
         {
            using (var ms = new MemoryStream())
            {
               int read;
               var buffer = new Byte[4096];

               // Read may return fewer bytes than asked for, so the loop runs until it returns 0.
               // Only the count actually read is written.
               while ((read = stream.Read(buffer, 0, 4096)) > 0)
               {
                  ms.Write(buffer, 0, read);
               }

               ms.Seek(0, SeekOrigin.Begin);
               // ToArray returns the whole buffer contents whatever the position, so a file of
               // 10000 bytes yields 10000 bytes.
               return ms.ToArray();
            }
         }
      }

      /// <summary>
      /// Save bytes to a file
      /// </summary>
      /// <param name="data"></param>
      /// <param name="fileName"></param>
      private void SaveBytes(byte[] data, string fileName)
      {
         // FileMode.Create replaces any existing file, so the file ends up holding exactly the
         // given bytes. Both a null array and an empty array fail at data.Length.
         using (IStorageStream stream = StreamFactory(fileName, FileMode.Create, FileAccess.Write))
         {
            stream.Write(data, 0, data.Length);
         }
      }

      #region IDatabaseStorage

      /// <summary>
      /// Get the bytes from a file
      /// </summary>
      /// <param name="filePath"></param>
      /// <returns></returns>
      public byte[] GetFileBytes(string filePath)
      {
         byte[] fileBytes = LoadBytesFromAFile(filePath);
         return fileBytes;
      }

      /// <summary>
      /// Save the bytes to a file
      /// </summary>
      /// <param name="data"></param>
      /// <param name="fileName"></param>
      public void SaveFileBytes(byte[] data, string fileName)
      {
         SaveBytes(data, fileName);
      }


      #endregion
      #region IDisposable Members

      /// <summary>
      /// Dispose the storage object
      /// </summary>
      public void Dispose()
      {
         // After this call the store can no longer be used by this object.
         _store.Dispose();
      }

      #endregion

      /// <summary>
      /// Constructor opens Isolated Storage
      /// </summary>
      public IsolatedStorageDatabase()
      {
         // The store is scoped to the current user and this application. Another application gets
         // a separate store.
         _store = IsolatedStorageFile.GetUserStoreForApplication(); 
      }
   }
}
