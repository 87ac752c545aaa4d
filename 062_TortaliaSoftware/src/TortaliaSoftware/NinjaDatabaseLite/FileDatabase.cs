/*
 * Carries out storage operations directly on the local file system through System.IO: existence
 * checks, creating, listing and deleting files and directories, whole-file byte reads and writes,
 * and opening streams. CopyDirectory ties several of these together. It checks the source, creates
 * the destination if needed, then copies each file through two streams from StreamFactory using
 * the inherited CopyStream. The methods keep no state between calls and take paths exactly as
 * given.
 */
using System;
using System.IO;

namespace TortaliaSoftware.NinjaDatabaseLite
{
	public class FileDatabase : BaseStorageLogic, IStorage, IDisposable
	{
	    public string StorageDirectory { get; set; }

	    /// <summary>
	    /// File.Delete raises no error when the file is already absent, but it throws when the
	    /// containing directory does not exist.
	    /// </summary>
	    public void DeleteFile(string file)
		{
            System.IO.File.Delete(file);
        }

        public bool DirectoryExists(string path)
        {
            return System.IO.Directory.Exists(path);
        }

        public bool FileExists(string path)
        {
            return System.IO.File.Exists(path);
        }

        /// <summary>
        /// Directory.CreateDirectory also creates any missing parent directories, and it does
        /// nothing when the directory already exists.
        /// </summary>
        public void CreateDirectory(string path)
	    {
            System.IO.Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Every stream this class opens for copying comes from here as a FileStreamAdapter with
        /// the given mode and access.
        /// </summary>
        public IStorageStream StreamFactory(string path, System.IO.FileMode fileMode, System.IO.FileAccess fileAccess)
        {
            return new FileStreamAdapter(path, fileMode, fileAccess);
        }

        /// <summary>
        /// Copies only the files directly inside sourceDir and does not descend into
        /// subdirectories. A missing source throws a plain Exception before anything is created.
        /// </summary>
        public void CopyDirectory(string sourceDir, string destDir)
        {
            if (!DirectoryExists(sourceDir))
                throw new Exception(sourceDir + " not found");

            if (!DirectoryExists(destDir)) 
                CreateDirectory(destDir);

            //Process the list of files found in the directory.
            string[] fileEntries = Directory.GetFiles(sourceDir);
            foreach (string file in fileEntries)
            {
                using (IStorageStream source = StreamFactory(file, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    string path = System.IO.Path.Combine(destDir, System.IO.Path.GetFileName(file));
                    // FileMode.Create truncates a destination file of the same name, so existing
                    // copies are overwritten rather than appended to.
                    using (IStorageStream destination = StreamFactory(path, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                    {
                        CopyStream(source, destination);
                    }
                }
            }
        }

        public void DeleteDirectory(string dir)
	    {
            // The recursive flag removes all contents; without it, deleting a non-empty directory
            // would throw.
            System.IO.Directory.Delete(dir, true);
        }

        public string[] GetDirectoryNames(string path)
        {
            return System.IO.Directory.GetDirectories(path);
        }

        public string[] GetFileNames(string path)
        {
            return System.IO.Directory.GetFiles(path);
        }

        /// <summary>
        /// Sizes the array from the stream length and fills it with one Read call. An empty file
        /// yields a zero-length array.
        /// </summary>
        public byte[] GetFileBytes(string filePath)
        {
            Stream stream = null;
            int length = 0;
            byte[] bytesInStream = null;

            try
            {
                stream = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                length = (int)stream.Length;
                bytesInStream = new byte[length];
                stream.Read(bytesInStream, 0, length);
            }
            finally
            {
                // If the FileStream constructor throws, stream is still null, so the type test
                // fails and Dispose is skipped instead of raising a NullReferenceException.
                if (stream is System.IO.FileStream) 
                    stream.Dispose();
            }

            return bytesInStream;
	    }

        public void SaveFileBytes(byte[] data, string fileName)
        {
            using (Stream stream = new System.IO.FileStream(fileName, System.IO.FileMode.OpenOrCreate,
                                                            System.IO.FileAccess.ReadWrite))
            {
                if (stream is System.IO.FileStream)
                {
                    stream.Write(data, 0, data.Length);
                    // OpenOrCreate keeps old content, so trimming is needed. For example, writing
                    // 4 bytes over a 10-byte file leaves 10 bytes until SetLength(4) cuts it to 4.
                    stream.SetLength(data.Length);
                }
            }

        }

        public void Dispose()
        {
        }
    }
}
