/*
 * Implements IStorage over the application's isolated storage. Most methods open the user store
 * inside a using block and join paths with backslashes instead of Path.Combine. Deleting or
 * copying over a directory first removes each file that GetFileNames lists, then the directory
 * itself. The free-space limit lives in maximumStorageSize: it is captured when the object is
 * created, refreshed by ReEstablishLimits and checked by SaveFileBytes before any write.
 * GetFileBytes returns null for a missing file, not an exception.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using TortaliaSoftware.Serialization;

namespace TortaliaSoftware.NinjaDatabaseLite
{
    /// <summary>
    /// Storage object for Windows Phone 7 or Silverlight
    /// </summary>
    public class SilverlightStorage : IStorage
    {
        /// <summary>
        /// Read from the store when the instance is created; the constructor then recomputes it
        /// through ReEstablishLimits.
        /// </summary>
        private long maximumStorageSize = IsolatedStorageFile.GetUserStoreForApplication().AvailableFreeSpace;

        #region IStorage Members

        public void CopyDirectory(string source, string dest)
        {
			using (IsolatedStorageFile storageFile = IsolatedStorageFile.GetUserStoreForApplication())
			{
				//If the directory exists, destroy it and start over
				if (storageFile.DirectoryExists(dest))
				{
					// IsolatedStorageFile.DeleteDirectory needs an empty directory, so the files
					// go first. Subfolders inside dest would still make the delete throw.
					foreach (string oldFile in this.GetFileNames(dest))
						storageFile.DeleteFile(oldFile);
					storageFile.DeleteDirectory(dest);
				}

				string[] files = this.GetFileNames(source);
				storageFile.CreateDirectory(dest);

				foreach (string fileName in files)
				{
					// The name is stripped and joined again with a backslash, so "src\a.dat"
					// becomes source + "\\a.dat".
					IStorageStream inputStream = this.StreamFactory(source + "\\" + Path.GetFileName(fileName), FileMode.Open, FileAccess.Read);
					IStorageStream outputStream = this.StreamFactory(dest + "\\" + Path.GetFileName(fileName), FileMode.Create, FileAccess.Write);
					CopyStream(inputStream, outputStream);
					outputStream.Close();
					inputStream.Close();
				}
			}
        }

        public void DeleteDirectory(string dir)
        {
			using (IsolatedStorageFile storageFile = IsolatedStorageFile.GetUserStoreForApplication())
			{
			    foreach (string oldFile in this.GetFileNames(dir))
			        storageFile.DeleteFile(oldFile);
			    // Same order as in CopyDirectory: files first, then the now-empty directory.
			    storageFile.DeleteDirectory(dir);
			}
        }

        public IStorageStream StreamFactory(string path, FileMode fileMode, FileAccess fileAccess)
        {
			using (IsolatedStorageFile storageFile = IsolatedStorageFile.GetUserStoreForApplication())
			{
				// FileShare.ReadWrite lets other streams open the same file for reading or writing
				// while this one is open.
				IStorageStream returnStream = new InternalStorageStream(storageFile, path, fileMode, fileAccess, FileShare.ReadWrite);
				return returnStream;
			}
        }

        public void CopyStream(IStorageStream input, IStorageStream output)
        {
			byte[] buffer = new byte[1024];
			int bytes;

			// Copies in chunks of up to 1024 bytes from each stream's current position until Read
			// returns 0.
			while ((bytes = input.Read(buffer, 0, buffer.Length)) > 0)
			    output.Write(buffer, 0, bytes);
        }

        public void DeleteFile(string file)
        {
			using (IsolatedStorageFile storageFile = IsolatedStorageFile.GetUserStoreForApplication())
			{
				// A missing file is ignored rather than raising an error.
				if (storageFile.FileExists(file))
					storageFile.DeleteFile(file);
			} 
        }

        public bool DirectoryExists(string path)
        {
			using (IsolatedStorageFile storageFile = IsolatedStorageFile.GetUserStoreForApplication())
			{
				return storageFile.DirectoryExists(path);
			}
        }

        public bool FileExists(string path)
        {
			using (IsolatedStorageFile storageFile = IsolatedStorageFile.GetUserStoreForApplication())
			{
				return storageFile.FileExists(path);
			}
        }

        public void CreateDirectory(string path)
        {
            // This goes through NinjaDBUtility, which calls Directory.CreateDirectory, not the
            // isolated store.
            NinjaDBUtility.CreateDirectory(path);
        }

        public string[] GetDirectoryNames(string path)
        {
			string searchPattern="*";
			string[] directories;

			using (IsolatedStorageFile storageFile = IsolatedStorageFile.GetUserStoreForApplication())
			{
			    directories = storageFile.GetDirectoryNames(path + "\\" + searchPattern);
			}

			for (int i = 0; i < directories.Length; i++)
			{
				directories[i] = path + "\\" + directories[i];
			}

			return directories;
        }

        public string[] GetFileNames(string path)
        {
            string[] directories;
            string searchPattern="*";

			using (IsolatedStorageFile storageFile = IsolatedStorageFile.GetUserStoreForApplication())
			{
			    // Same as directory listing: bare file names, which are prefixed below so
			    // DeleteFile and StreamFactory get full paths.
			    directories = storageFile.GetFileNames(path + "\\" + searchPattern);
			}

            for (int i = 0; i < directories.Length; i++)
            {
                directories[i] = path + "\\" + directories[i];
            }

			return directories; 
        }
        #endregion

        public byte[] GetFileBytes(string filePath)
        {
			byte[] data;
            IsolatedStorageFileStream fs;
			using (IsolatedStorageFile storageFile = IsolatedStorageFile.GetUserStoreForApplication())
			{
			    // A missing file skips to the null return, so callers must check for null before
			    // using the result.
			    if(storageFile.FileExists(filePath))
			    {
			        using(fs = storageFile.OpenFile(filePath, FileMode.Open, FileAccess.Read))
			        {
			            data = new byte[fs.Length];
			            // The whole file is read into an array of exactly its length with a single
			            // Read call.
			            fs.Read(data, 0, (int)fs.Length); 
			        }
					return data; 
			    }
			}
			return null;
        }

        public string StorageDirectory { get; set; }
        public long MaximumStorageSize
        {
            get { return maximumStorageSize; }
            // Setting this changes the limit that SaveFileBytes enforces until the next
            // ReEstablishLimits call.
            set { maximumStorageSize = (value); }
        }

        public void SaveFileBytes(byte[] data, string fileName)
        {
            string fileDirectory = Path.GetDirectoryName(fileName);
			using (IsolatedStorageFile storageFile = IsolatedStorageFile.GetUserStoreForApplication())
			{
                //The file cannot exceed the available storage space.
                if (data.Length > maximumStorageSize)
                    throw SerializationException.FromCode(SerializationError.StorageSizeExceeded);
			    // Creates the parent folder so that the file stream can be opened.
			    if (!storageFile.DirectoryExists(fileDirectory))
			        storageFile.CreateDirectory(fileDirectory);

			    // FileMode.Create replaces an existing file completely.
			    using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream(fileName, FileMode.Create, storageFile))
			    {
			        fileStream.Write(data, 0, data.Length);
			    }

			}
        }

        public SilverlightStorage()
        {
			StorageDirectory = "/";
            try
            {
                // Any exception from reading the quota is swallowed, which keeps the value set by
                // the field initializer.
                ReEstablishLimits();
            }
            catch
            {
                //Silverlight will issue out of range exception 
            }
        }

        /// <summary>
        /// Recalculates the MaximumStorageSize. These values can change,
        /// so check before storing large images or large documents.
        /// </summary>
        public void ReEstablishLimits()
        {
			using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
			{
			    // AvailableFreeSpace changes as the app stores data, so this call brings the
			    // cached limit up to date.
			    MaximumStorageSize = store.AvailableFreeSpace;
			}
        }

        #region IDisposable Members

        /// <summary>
        /// No store or stream is held between calls, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
