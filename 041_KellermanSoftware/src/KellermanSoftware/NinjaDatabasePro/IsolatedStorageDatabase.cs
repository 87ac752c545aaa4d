/*
 * Implements the storage operations on a per-user, per-domain isolated store. The constructor
 * opens the store, every other method uses it, and Dispose releases it, so the store must not be
 * used after Dispose. Existence checks are searches: a path counts as present when
 * GetDirectoryNames or GetFileNames returns any match. CopyDirectory and DeleteDirectory work file
 * by file.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Indexing;

namespace KellermanSoftware.NinjaDatabasePro
{
	public class IsolatedStorageDatabase : BaseStorageLogic, IStorage, IDisposable
	{
		public void DeleteFile(string file)
		{
			isolatedStorage.DeleteFile(file);
		}

		public bool DirectoryExists(string path)
		{
			return isolatedStorage.GetDirectoryNames(path).Length > 0;
		}

		public bool FileExists(string path)
		{
			var dirs = isolatedStorage.GetFileNames(path);
			return dirs.Length > 0;
		}

		public void CreateDirectory(string path)
		{
			isolatedStorage.CreateDirectory(path);
		}

		public IStorageStream StreamFactory(string path, FileMode fileMode, FileAccess fileAccess)
		{
			return new IsolatedStorageStream(path, fileMode, fileAccess);
		}

		public void CopyDirectory(string sourceDir, string destDir)
		{
			if (isolatedStorage.GetDirectoryNames(sourceDir).Length == 0)
			{
				throw new NinjaDbProException(sourceDir + " does not exist");
			}

			var destDirectories = isolatedStorage.GetDirectoryNames(destDir);

			if (!destDirectories.Contains(destDir))
			{
				isolatedStorage.CreateDirectory(destDir);
			}

			// GetFileNames returns bare names without the directory, so each name is joined to
			// sourceDir and destDir again.
			var topLevelFileNames = isolatedStorage.GetFileNames(Path.Combine(sourceDir, "*.*"));

			foreach (var file in topLevelFileNames)
			{
				var sourceFileName = Path.Combine(sourceDir, file);
				using (var readableStream = StreamFactory(sourceFileName, FileMode.Open, FileAccess.Read))
				{
					var destFileName = Path.Combine(destDir, file);
					using (var writeableStream = StreamFactory(destFileName, FileMode.Create, FileAccess.Write))
					{
						CopyStream(readableStream, writeableStream);
					}
				}
			}
		}

		public void DeleteDirectory(string dir)
		{
			// The files are deleted first because IsolatedStorageFile.DeleteDirectory needs an
			// empty directory.
			var fileNames = isolatedStorage.GetFileNames(Path.Combine(dir, "*.*"));

			foreach (var file in fileNames)
			{
				isolatedStorage.DeleteFile(Path.Combine(dir, file));
			}
			isolatedStorage.DeleteDirectory(dir);
		}

		public void Dispose()
		{
			isolatedStorage.Dispose();
		}

		/// <summary>
		/// The store opened here belongs to this instance until Dispose.
		/// </summary>
		public IsolatedStorageDatabase()
		{
			isolatedStorage = IsolatedStorageFile.GetUserStoreForDomain();
		}
	}
}
