/*
 * Implements the storage operations on the local file system, mostly as direct calls to File and
 * Directory. CopyDirectory builds on the class's own DirectoryExists, CreateDirectory and
 * StreamFactory and on the inherited CopyStream, so copying goes through the same stream type as
 * the rest of the storage. Dispose has an empty body.
 */
using System;
using System.IO;
using Indexing;

namespace KellermanSoftware.NinjaDatabasePro
{
	public class FileDatabase : BaseStorageLogic, IStorage, IDisposable
	{
		public void DeleteFile(string file)
		{
			File.Delete(file);
		}

		public bool DirectoryExists(string path)
		{
			return Directory.Exists(path);
		}

		public bool FileExists(string path)
		{
			return File.Exists(path);
		}

		public void CreateDirectory(string path)
		{
			Directory.CreateDirectory(path);
		}

		public IStorageStream StreamFactory(string path, FileMode fileMode, FileAccess fileAccess)
		{
			return new FileStorageStream(path, fileMode, fileAccess);
		}

		public void CopyDirectory(string sourceDir, string destDir)
		{
			if (!DirectoryExists(sourceDir))
			{
				throw new NinjaDbProException(sourceDir + " does not exist");
			}

			if (!DirectoryExists(destDir))
			{
				CreateDirectory(destDir);
			}

			// Only the files directly in sourceDir are copied, and subdirectories are not walked.
			var files = Directory.GetFiles(sourceDir);

			foreach (var fileName in files)
			{
				// FileMode.Create makes or overwrites each destination file under the source's
				// file name.
				using (var readableStream = StreamFactory(fileName, FileMode.Open,FileAccess.Read))
				using (var writeableStream = StreamFactory(Path.Combine(destDir, Path.GetFileName(fileName)), FileMode.Create,FileAccess.Write))
				{
					CopyStream(readableStream, writeableStream);
				}
			}
		}
		
		public void DeleteDirectory(string dir)
		{
			// Passing true removes the directory together with all of its files and
			// subdirectories.
			Directory.Delete(dir, true);		
		}

		public void Dispose()
		{
			
		}
	}
}
