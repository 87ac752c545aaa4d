/*
 * Manages where the SFTP component logs, restarts queued asynchronous transfers from saved
 * RetryInfo, and walks local or remote directory trees to fill FilesToTransfer ahead of a
 * directory transfer. The directory walks change CurrentDirectory as they descend and put it back
 * before returning. They also add to the shared FileCount, DirectoryCount, SkippedFiles and
 * BytesSkipped totals, and in the delete-sync modes they remove files on the far side. The Verify
 * methods reject bad arguments before a transfer begins. Each retry method runs its checks before
 * BeginInvoke, and each download check reads the reply left by the CachedFileSize lookup just
 * before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using KellermanSoftware.Common;
namespace TortaliaSoftware.NetSFtpLibrary
{
	public partial class SFTP : IDisposable
	{
		/// <summary>
		/// Points the logger at the caller's StringBuilder and writes a start line with the local
		/// time and AssemblyVersion. Any exception is swallowed and returned as false. Targets set
		/// by the other overloads are not cleared, so output can go to several targets at once.
		/// </summary>
		public bool EnableLogging(StringBuilder stringBuilder)
		{
			try
			{
				this._logger.StringBuilder = stringBuilder;
				this._logger.Log("Starting to log to string builder. " + System.DateTime.Now.ToString() + " Version " + SFTP.AssemblyVersion);
				return true;
			}
			catch (System.Exception)
			{
			}
			return false;
		}
		/// <summary>
		/// The offset is reset to zero along with the new stream. The ref parameter is only read
		/// here and never reassigned.
		/// </summary>
		public bool EnableLogging(ref MemoryStream memStream)
		{
			try
			{
				this._logger.LogMemory = memStream;
				this._logger.LogMemoryOffset = 0L;
				this._logger.Log("Starting to log to memory. " + System.DateTime.Now.ToString() + " Version " + SFTP.AssemblyVersion);
				return true;
			}
			catch (System.Exception)
			{
			}
			return false;
		}
		/// <summary>
		/// Turns on console output in addition to any target already set. Unlike the other
		/// overloads, the bare catch also traps non-CLS exceptions.
		/// </summary>
		public bool EnableLogging()
		{
			try
			{
				this._logger.LogConsole = true;
				this._logger.Log("Starting to log to console " + System.DateTime.Now.ToString() + " Version " + SFTP.AssemblyVersion);
				return true;
			}
			catch
			{
			}
			return false;
		}
		/// <summary>
		/// Stores the path as the file target and writes the start line right away. Any exception
		/// during either step makes the result false.
		/// </summary>
		public bool EnableLogging(string filePath)
		{
			try
			{
				this._logger.LogFile = filePath;
				this._logger.Log("Starting to log to file " + System.DateTime.Now.ToString() + " Version " + SFTP.AssemblyVersion);
				return true;
			}
			catch (System.Exception)
			{
			}
			return false;
		}
		/// <summary>
		/// Clears the file, memory and console targets. A StringBuilder target set by
		/// EnableLogging(StringBuilder) stays assigned. The method always returns true.
		/// </summary>
		public bool DisableLogging()
		{
			this._logger.LogFile = null;
			this._logger.LogMemory = null;
			this._logger.LogConsole = false;
			return true;
		}
		/// <summary>
		/// File.Delete does not throw for a missing file, so that case still returns true. Failures
		/// such as a locked file or a missing directory return false.
		/// </summary>
		public bool ClearLog(string filePath)
		{
			try
			{
				File.Delete(filePath);
				return true;
			}
			catch (System.Exception)
			{
			}
			return false;
		}
		/// <summary>
		/// The old stream is not disposed here. It stays with any other holder of a reference to
		/// it.
		/// </summary>
		public bool ClearLog(ref MemoryStream memStream)
		{
			try
			{
				// The caller's variable receives a new empty stream, and the log offset restarts
				// at zero. When memory logging is on, the logger moves to the same fresh stream.
				memStream = new MemoryStream();
				if (this._logger.LogMemory != null)
					this._logger.LogMemory = memStream;
				this._logger.LogMemoryOffset = 0L;
				return true;
			}
			catch (System.Exception)
			{
			}
			return false;
		}
		/// <summary>
		/// Restarts an upload from info. The saved CurrentDirectory is restored first, so the
		/// checks and the transfer use the directory that was current when the transfer was saved.
		/// UploadFile then starts through BeginInvoke with no callback, so this method returns at
		/// once. A failed check throws to the caller after IsBusy and AsyncInProgress are already
		/// set.
		/// </summary>
		internal void RetryUploadFileAsync(RetryInfo info)
		{
			this.CurrentDirectory = info.CurrentDirectory;
			this.IsBusy = true;
			this.AsyncInProgress = true;
			this.VerifyLocalFilePathForUpload(info.LocalLocation, info.RestartOffset);
			this.VerifyFtpPathForUpload(info.FtpLocation);
			this.ClearProgress();
			SFTP.TransferFileDelegate transferFileDelegate = new SFTP.TransferFileDelegate(this.UploadFile);
			transferFileDelegate.BeginInvoke(info.LocalLocation, info.FtpLocation, info.RestartOffset, null, null);
		}
		/// <summary>
		/// Runs the same sequence as the file upload retry, but checks the saved stream against the
		/// restart offset and passes it to UploadStream.
		/// </summary>
		internal void RetryUploadStreamAsync(RetryInfo info)
		{
			this.CurrentDirectory = info.CurrentDirectory;
			this.IsBusy = true;
			this.AsyncInProgress = true;
			this.VerifyLocalStreamForUpload(info.LocalStream, info.RestartOffset);
			this.VerifyFtpPathForUpload(info.FtpLocation);
			this.ClearProgress();
			SFTP.TransferStreamDelegate transferStreamDelegate = new SFTP.TransferStreamDelegate(this.UploadStream);
			transferStreamDelegate.BeginInvoke(info.LocalStream, info.FtpLocation, info.RestartOffset, null, null);
		}
		/// <summary>
		/// The remote size is fetched before the checks because VerifyFtpPathForDownload compares
		/// the restart offset with it and also reads the last command and reply. Moving this lookup
		/// after the checks would make them judge an earlier command.
		/// </summary>
		internal void RetryDownloadFileAsync(RetryInfo info)
		{
			this.CurrentDirectory = info.CurrentDirectory;
			this.IsBusy = true;
			this.AsyncInProgress = true;
			long ftpFileSize = this.CachedFileSize(info.FtpLocation);
			this.VerifyLocalFilePathForDownload(info.LocalLocation, info.RestartOffset);
			this.VerifyFtpPathForDownload(info.FtpLocation, ftpFileSize, info.RestartOffset);
			this.ClearProgress();
			SFTP.TransferFileDelegate transferFileDelegate = new SFTP.TransferFileDelegate(this.DownloadFile);
			transferFileDelegate.BeginInvoke(info.LocalLocation, info.FtpLocation, info.RestartOffset, null, null);
		}
		/// <summary>
		/// Follows the file-download order: size lookup first, then the stream and FTP checks, then
		/// DownloadStream on another thread.
		/// </summary>
		internal void RetryDownloadStreamAsync(RetryInfo info)
		{
			this.CurrentDirectory = info.CurrentDirectory;
			this.IsBusy = true;
			this.AsyncInProgress = true;
			long ftpFileSize = this.CachedFileSize(info.FtpLocation);
			this.VerifyLocalStreamForDownload(info.LocalStream, info.RestartOffset);
			this.VerifyFtpPathForDownload(info.FtpLocation, ftpFileSize, info.RestartOffset);
			this.ClearProgress();
			SFTP.TransferStreamDelegate transferStreamDelegate = new SFTP.TransferStreamDelegate(this.DownloadStream);
			transferStreamDelegate.BeginInvoke(info.LocalStream, info.FtpLocation, info.RestartOffset, null, null);
		}
		/// <summary>
		/// Directory retries carry no restart offset. The saved subdirectory flag, mode and filter
		/// are passed on, so the rerun selects files the same way.
		/// </summary>
		internal void RetryDownloadDirectoryAsync(RetryInfo info)
		{
			this.CurrentDirectory = info.CurrentDirectory;
			this.IsBusy = true;
			this.AsyncInProgress = true;
			this.VerifyLocalDirectoryForDownload(info.LocalLocation);
			this.VerifyFtpDirectoryForDownload(info.FtpLocation);
			this.ClearProgress();
			SFTP.TransferDirectoryDelegate transferDirectoryDelegate = new SFTP.TransferDirectoryDelegate(this.DownloadDirectory);
			transferDirectoryDelegate.BeginInvoke(info.LocalLocation, info.FtpLocation, info.SubDirectories, info.Mode, info.Filter, null, null);
		}
		/// <summary>
		/// Mirrors the directory download retry, but checks that the local directory exists and
		/// starts UploadDirectory.
		/// </summary>
		internal void RetryUploadDirectoryAsync(RetryInfo info)
		{
			this.CurrentDirectory = info.CurrentDirectory;
			this.IsBusy = true;
			this.AsyncInProgress = true;
			this.VerifyLocalDirectoryForUpload(info.LocalLocation);
			this.VerifyFtpDirectoryForUpload(info.FtpLocation);
			this.ClearProgress();
			SFTP.TransferDirectoryDelegate transferDirectoryDelegate = new SFTP.TransferDirectoryDelegate(this.UploadDirectory);
			transferDirectoryDelegate.BeginInvoke(info.LocalLocation, info.FtpLocation, info.SubDirectories, info.Mode, info.Filter, null, null);
		}
		/// <summary>
		/// Backslashes become forward slashes, then the path splits at the last slash. For example,
		/// "dir\sub\a.txt" sets CurrentDirectory to "dir/sub" and returns "a.txt". "/a.txt" sets it
		/// to an empty string. A bare name leaves CurrentDirectory unchanged.
		/// </summary>
		internal string SetCurrentDirectoryGetFile(string ftpFileName)
		{
			ftpFileName = ftpFileName.Replace(Path.DirectorySeparatorChar, '/');
			int lastSlash = ftpFileName.LastIndexOf('/');
			if (lastSlash > -1)
			{
				this.CurrentDirectory = ftpFileName.Substring(0, lastSlash);
				ftpFileName = ftpFileName.Substring(lastSlash + 1);
			}
			return ftpFileName;
		}
		/// <summary>
		/// Builds the upload queue for one local directory and, when subDirectories is true, for
		/// its whole subtree. The matching remote directory is created along the way. Each chosen
		/// file is added to FilesToTransfer with its remote destination, and the method returns the
		/// sum of their lengths. Files that are not chosen raise SkippedFiles and BytesSkipped
		/// instead.
		/// </summary>
		internal long GetDirectorySizeForUpload(DirectoryInfo d, string remotePath, bool subDirectories, DirectoryTransferModes mode, object filter)
		{
			List<FTPFileInfo> ftpFiles = null;
			string currentDirectory = this.CurrentDirectory;
			int directoryCount = this.DirectoryCount;
			this.DirectoryCount = directoryCount + 1;
			this.CurrentDirectory = remotePath;
			// CurrentDirectory is set to remotePath before ParentDirectory is read. The directory
			// is created from that result, and then the walk moves into remotePath.
			this.CurrentDirectory = this.ParentDirectory;
			this.CreateDirectory(remotePath);
			this.CurrentDirectory = remotePath;
			this.ChangeDirectory(remotePath);
			// A remote listing is fetched only in the sync modes. In other modes ftpFiles stays
			// null, which later makes both delete helpers return without acting.
			if (mode == DirectoryTransferModes.Sync || mode == DirectoryTransferModes.SyncWithDelete)
			{
				ftpFiles = this.GetDirectoryListing();
			}
			long totalSize = 0L;
			List<Regex> excludePatterns = new List<Regex>();
			List<FileInfo> localFiles = new List<FileInfo>();
			List<FileInfo> excludedFiles = new List<FileInfo>();
			// In Pattern mode, and in the sync modes when a filter is given, a List<string> filter
			// acts as exclusion wildcards. Any other filter is cast to string and used as a
			// GetFiles search pattern. Sync with a null filter takes every file.
			if (mode == DirectoryTransferModes.Pattern || ((mode == DirectoryTransferModes.Sync || mode == DirectoryTransferModes.SyncWithDelete) && filter != null))
			{
				if (filter is List<string>)
				{
					foreach (string pattern in (List<string>)filter)
					{
						// Patterns are matched ignoring case. A file is excluded as soon as any
						// one pattern matches its name.
						excludePatterns.Add(new Regex(this.WildcardToRegex(pattern), RegexOptions.Compiled | RegexOptions.IgnoreCase));
					}
					foreach (FileInfo file in d.GetFiles())
					{
						bool excluded = false;
						foreach (Regex excludePattern in excludePatterns)
						{
							if (excludePattern.IsMatch(file.Name))
							{
								this._logger.Log(string.Format(" Skipped: {0} (match exclude pattern)", file.Name));
								excluded = true;
								break;
							}
						}
						if (excluded)
						{
							// Excluded files are kept apart rather than dropped. SyncWithDelete
							// then treats them as present locally, so their remote copies are not
							// deleted.
							excludedFiles.Add(file);
						}
						else
						{
							localFiles.Add(file);
						}
					}
				}
				else
				{
					localFiles.AddRange(d.GetFiles((string)filter));
				}
			}
			else
			{
				localFiles.AddRange(d.GetFiles());
			}
			foreach (FileInfo localFile in localFiles)
			{
				bool transfer = false;
				switch (mode)
				{
				case DirectoryTransferModes.Normal:
				case DirectoryTransferModes.Pattern:
					{
						transfer = true;
						break;
					}
				case DirectoryTransferModes.Sync:
				case DirectoryTransferModes.SyncWithDelete:
					{
						bool existsRemotely = false;
						if (ftpFiles != null)
						{
							foreach (FTPFileInfo ftpFile in ftpFiles)
							{
								// Names are compared after ToLower, so "A.TXT" locally matches
								// "a.txt" remotely. Only the first matching remote entry is
								// considered.
								if (ftpFile.FileName.ToLower() == localFile.Name.ToLower())
								{
									existsRemotely = true;
									if (this.SynchronizationMode == SynchronizationMode.CopyIfTheSizeIsDifferentOrDateIsNewer || this.SynchronizationMode == SynchronizationMode.CopyOnlyIfSizeIsDifferent)
									{
										// A size difference alone is enough to upload in the two
										// size-based synchronization modes.
										if (ftpFile.SizeInBytes != localFile.Length)
										{
											transfer = true;
											break;
										}
									}
									if (this.SynchronizationMode == SynchronizationMode.CopyIfTheSizeIsDifferentOrDateIsNewer || this.SynchronizationMode == SynchronizationMode.CopyOnlyIfNewer)
									{
										// Local must be newer by more than 60 seconds. For
										// example, a remote time of 10:00:00 becomes 10:01:00
										// after the tolerance. A local time of 10:01:30 uploads,
										// while 10:00:50 does not.
										if (localFile.LastWriteTime > ftpFile.Modified.AddSeconds(60.0))
										{
											transfer = true;
											break;
										}
									}
									// When neither rule applies, or the mode is the default, a
									// matched file is logged as skipped. Because existsRemotely is
									// true, it is not uploaded.
									if (this.SynchronizationMode == default(SynchronizationMode))
									{
										this._logger.Log(" Skipped: " + ftpFile.FileName + " (file already exists)");
									}
									else
									{
										this._logger.Log(" Skipped: " + ftpFile.FileName + " (same file size and no recent modification)");
									}
									break;
								}
							}
						}
						// A file with no remote entry of the same name is always uploaded in the
						// sync modes.
						if (!existsRemotely)
						{
							transfer = true;
						}
						break;
					}
				case DirectoryTransferModes.Regex:
					{
						// Regex, DateRange and ByteSize modes cast filter to that type, so the
						// filter passed in must be of the matching type or the cast throws.
						transfer = ((Regex)filter).IsMatch(localFile.Name);
						if (!transfer)
						{
							this._logger.Log(" Skipped: " + localFile.Name + " (no Regex match)");
						}
						break;
					}
				case DirectoryTransferModes.DateRange:
					{
						transfer = ((DateRange)filter).isIn(localFile.LastWriteTimeUtc);
						if (!transfer)
						{
							this._logger.Log(" Skipped: " + localFile.Name + " (not in date range)");
						}
						break;
					}
				case DirectoryTransferModes.ByteSize:
					{
						transfer = ((ByteRange)filter).isIn(localFile.Length);
						if (!transfer)
						{
							this._logger.Log(" Skipped: " + localFile.Name + " (not in size range)");
						}
						break;
					}
				}
				if (transfer)
				{
					totalSize += localFile.Length;
					// Source holds the local directory with a trailing separator, and Dest holds
					// the remote directory. The file name itself travels in FileInfo.
					FTPFileInfo fileInfo = new FTPFileInfo
					{
						FileName = localFile.Name,
						IsDirectory = false,
						SizeInBytes = localFile.Length,
						Modified = localFile.LastWriteTime
					};
					TransferInfo item = new TransferInfo
					{
						Dest = remotePath,
						FileInfo = fileInfo,
						Source = localFile.DirectoryName + Path.DirectorySeparatorChar
					};
					this.FilesToTransfer.Add(item);
					int fileCount = this.FileCount;
					this.FileCount = fileCount + 1;
				}
				else
				{
					this.BytesSkipped += localFile.Length;
					int skippedFiles = this.SkippedFiles;
					this.SkippedFiles = skippedFiles + 1;
				}
			}
			// File deletions for this level run after all of its uploads are queued, but before
			// any subdirectory is visited.
			if (mode == DirectoryTransferModes.SyncWithDelete)
			{
				this.PerformSyncUploadFileDelete(localFiles, excludedFiles, ftpFiles);
			}
			if (subDirectories)
			{
				List<DirectoryInfo> localDirectories = new List<DirectoryInfo>();
				List<DirectoryInfo> excludedDirectories = new List<DirectoryInfo>();
				// Subdirectories are excluded only when filter is a List<string>. In modes other
				// than Pattern and the sync modes, excludePatterns is empty, so every subdirectory
				// is kept.
				if (filter is List<string>)
				{
					foreach (DirectoryInfo directory in d.GetDirectories())
					{
						bool excluded = false;
						foreach (Regex excludePattern in excludePatterns)
						{
							if (excludePattern.IsMatch(directory.Name))
							{
								this._logger.Log(string.Format(" Skipped: {0} (match exclude pattern)", directory.Name));
								excluded = true;
								break;
							}
						}
						if (excluded)
						{
							excludedDirectories.Add(directory);
						}
						else
						{
							localDirectories.Add(directory);
						}
					}
				}
				else
				{
					localDirectories.AddRange(d.GetDirectories());
				}
				// Directories for which Util.HasReadPermission is false are dropped before the
				// SyncWithDelete step. Their remote counterparts therefore count as absent
				// locally.
				if (this.IgnoreDirectoriesWithNoPermission)
				{
					localDirectories = this.RemoveDirectoriesWithNoPermission(localDirectories.ToArray());
				}
				if (mode == DirectoryTransferModes.SyncWithDelete)
				{
					this.PerformSyncUploadDirectoryDelete(localDirectories, excludedDirectories, ftpFiles);
				}
				foreach (DirectoryInfo subDirectory in localDirectories)
				{
					// Each child's remote path is remotePath plus the child's name and a trailing
					// "/". Recursion always passes true for subDirectories, and the child totals
					// are added to this level's total.
					totalSize += this.GetDirectorySizeForUpload(subDirectory, this.JoinPaths(this.JoinPaths(remotePath, subDirectory.Name), "/"), true, mode, filter);
				}
			}
			// CurrentDirectory goes back to its value on entry, so the caller's position is
			// unchanged after the walk.
			this.CurrentDirectory = currentDirectory;
			return totalSize;
		}
		/// <summary>
		/// Returns a new list, in the original order, holding only the directories for which
		/// Util.HasReadPermission returns true.
		/// </summary>
		private List<DirectoryInfo> RemoveDirectoriesWithNoPermission(DirectoryInfo[] originalDirectories)
		{
			List<DirectoryInfo> directories = new List<DirectoryInfo>();
			foreach (DirectoryInfo directoryInfo in originalDirectories)
			{
				if (Util.HasReadPermission(directoryInfo.FullName))
				{
					directories.Add(directoryInfo);
				}
			}
			return directories;
		}
		/// <summary>
		/// Deletes each remote directory in ftpFiles whose name, ignoring case, matches neither a
		/// kept nor an excluded local directory. "." and "..", linked entries and plain files are
		/// left alone. A null list means there is nothing to compare against, so the method does
		/// nothing.
		/// </summary>
		private void PerformSyncUploadDirectoryDelete(List<DirectoryInfo> localDirectories, List<DirectoryInfo> excludedDirectories, List<FTPFileInfo> ftpFiles)
		{
			if (localDirectories == null)
			{
				return;
			}
			if (excludedDirectories == null)
			{
				return;
			}
			if (ftpFiles == null)
			{
				return;
			}
			using (List<FTPFileInfo>.Enumerator enumerator = ftpFiles.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					FTPFileInfo ftpFw = enumerator.Current;
					if (ftpFw.FileName != ".")
					{
						if (ftpFw.FileName != "..")
						{
							if (!ftpFw.IsLinked)
							{
								// ftpFw is declared inside the loop, so each predicate captures
								// the current entry.
								Predicate<DirectoryInfo> match = (DirectoryInfo directory) => directory.Name.ToLower() == ftpFw.FileName.ToLower();
								if (!excludedDirectories.Exists(match) && !localDirectories.Exists(match))
								{
									if (ftpFw.IsDirectory)
									{
										this.DeleteDirectory(ftpFw.FileName);
									}
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Works like the directory variant but deletes remote files only, by name ignoring case.
		/// Remote directories are never touched here.
		/// </summary>
		private void PerformSyncUploadFileDelete(List<FileInfo> localFiles, List<FileInfo> excludedFiles, List<FTPFileInfo> ftpFiles)
		{
			if (localFiles == null)
			{
				return;
			}
			if (excludedFiles == null)
			{
				return;
			}
			if (ftpFiles == null)
			{
				return;
			}
			using (List<FTPFileInfo>.Enumerator enumerator = ftpFiles.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					FTPFileInfo ftpFw = enumerator.Current;
					if (ftpFw.FileName != ".")
					{
						if (ftpFw.FileName != "..")
						{
							if (!ftpFw.IsLinked)
							{
								Predicate<FileInfo> match = (FileInfo file) => file.Name.ToLower() == ftpFw.FileName.ToLower();
								if (!excludedFiles.Exists(match) && !localFiles.Exists(match))
								{
									if (!ftpFw.IsDirectory)
									{
										this.DeleteFile(ftpFw.FileName);
									}
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Refuses a local directory with no files and no subdirectories, because a delete-sync
		/// against it would leave nothing on the server.
		/// </summary>
		internal void VerifyLocalDirectoryForUploadWithDelete(string localDirectory)
		{
			string[] files = Directory.GetFiles(localDirectory);
			string[] directories = Directory.GetDirectories(localDirectory);
			if (files.Length == 0 && directories.Length == 0)
			{
				throw new System.ArgumentException("Argument localDirectory has no files. The entire FTP directory would be deleted. Use DeleteDirectory instead.");
			}
		}
		/// <summary>
		/// This is an exact string comparison with Util.GetSystemDrive, so only that exact spelling
		/// is rejected.
		/// </summary>
		internal void VerifyLocalDirectoryForDownloadWithDelete(string localDirectory)
		{
			if (localDirectory == Util.GetSystemDrive())
			{
				throw new System.ArgumentException("Argument localDirectory cannot be the system drive.");
			}
		}
		internal void VerifyLocalDirectoryForUpload(string localDirectory)
		{
			if (localDirectory == null || localDirectory.Trim().Length == 0)
			{
				throw new System.ArgumentException("Argument localDirectory is blank and is required");
			}
			if (!Directory.Exists(localDirectory))
			{
				throw new System.ArgumentException("Local directory does not exist " + localDirectory);
			}
		}
		/// <summary>
		/// A null or empty argument falls back to CurrentDirectory. Only whitespace, after that
		/// fallback, is rejected.
		/// </summary>
		internal void VerifyFtpDirectoryForUpload(string ftpDirectory)
		{
			ftpDirectory = (string.IsNullOrEmpty(ftpDirectory) ? this.CurrentDirectory : ftpDirectory);
			if (ftpDirectory.Trim().Length == 0)
			{
				throw new System.ArgumentException("Argument ftpDirectory is blank and is required");
			}
		}
		/// <summary>
		/// Recursively adds up the remote file sizes under dir, relative to CurrentDirectory.
		/// Linked entries, "." and ".." are ignored. For example, files of 100 and 200 bytes plus a
		/// subdirectory holding 50 bytes give 350. CurrentDirectory is put back afterwards.
		/// </summary>
		internal long GetRemoteDirectorySize(string dir)
		{
			string currentDirectory = this.CurrentDirectory;
			this.CurrentDirectory = this.JoinPaths(this.CurrentDirectory, dir);
			long totalSize = 0L;
			List<FTPFileInfo> directoryListing = this.GetDirectoryListing();
			foreach (FTPFileInfo ftpFile in directoryListing)
			{
				if (!ftpFile.IsLinked)
				{
					if (ftpFile.IsDirectory)
					{
						if (!(ftpFile.FileName == "."))
						{
							if (!(ftpFile.FileName == ".."))
							{
								totalSize += this.GetRemoteDirectorySize(ftpFile.FileName);
							}
						}
					}
					else
					{
						totalSize += ftpFile.SizeInBytes;
					}
				}
			}
			this.CurrentDirectory = currentDirectory;
			return totalSize;
		}
		/// <summary>
		/// Download counterpart of GetDirectorySizeForUpload. It queues a directory entry for d,
		/// then every selected file beneath it, creates the local directories as it goes, and
		/// returns the total bytes queued. Counters and the queue length are captured first so that
		/// a reconnect retry can undo this call's partial work.
		/// </summary>
		internal long GetRemoteDirectorySizeForDownload(string d, string localPath, bool subDirectories, DirectoryTransferModes mode, object filter)
		{
			long totalSize = 0L;
			string currentDirectory = this.CurrentDirectory;
			string originalLocalPath = localPath;
			int queuedCount = this.FilesToTransfer.Count;
			int directoryCount = this.DirectoryCount;
			int fileCount = this.FileCount;
			int skippedFiles = this.SkippedFiles;
			long bytesSkipped = this.BytesSkipped;
			bool isBusy = this.IsBusy;
			this.IsBusy = true;
			// Nested calls read false here and restore false. Only the outermost call restores the
			// caller's value before calling DisconnectImplicit.
			bool implicitConnection = this.ImplicitConnection;
			this.ImplicitConnection = false;
			try
			{
				this.CurrentDirectory = this.JoinPaths(this.CurrentDirectory, d);
				// Local file paths below are built by plain concatenation of localPath and the
				// entry name.
				localPath = Util.PathSlash(localPath) + Util.PathSlash(d);
				if (!Directory.Exists(localPath))
				{
					Directory.CreateDirectory(localPath);
				}
				// The directory itself is queued before any of its contents. It has size 0 and the
				// current time, its Source is the full remote path, and its Dest is the local
				// path.
				FTPFileInfo fileInfo = new FTPFileInfo
				{
					FileName = this.CurrentDirectory,
					IsDirectory = true,
					Modified = DateTime.Now,
					SizeInBytes = 0L
				};
				TransferInfo directoryTransfer = new TransferInfo
				{
					Dest = localPath,
					FileInfo = fileInfo,
					Source = this.CurrentDirectory
				};
				this.FilesToTransfer.Add(directoryTransfer);
				this.DirectoryCount++;
				List<FTPFileInfo> directoryListing = this.GetDirectoryListing();
				// Local files and directories missing from the remote listing are deleted before
				// anything is queued.
				if (mode == DirectoryTransferModes.SyncWithDelete)
				{
					if (!Directory.Exists(localPath))
					{
						Directory.CreateDirectory(localPath);
					}
					this.PerformSyncDownloadDelete(localPath, directoryListing);
				}
				foreach (FTPFileInfo ftpFile in directoryListing)
				{
					// Empty names, "." and "..", and names containing any path or volume separator
					// are skipped. This keeps every local path one level inside localPath.
					if (!this.IsPlainEntryName(ftpFile.FileName))
					{
						continue;
					}
					if (!ftpFile.IsLinked)
					{
						if (ftpFile.IsDirectory && subDirectories)
						{
							if (!(ftpFile.FileName == "."))
							{
								if (!(ftpFile.FileName == ".."))
								{
									bool includeDirectory = true;
									// For directories, a List<string> filter works as an exclusion
									// list. A directory whose name matches any pattern is not
									// descended into.
									if (filter != null)
									{
										if (filter is List<string>)
										{
											foreach (string pattern in ((List<string>)filter))
											{
												if (this.FileMeetsPattern(ftpFile, pattern, false))
												{
													includeDirectory = false;
													break;
												}
											}
										}
									}
									if (includeDirectory)
									{
										totalSize += this.GetRemoteDirectorySizeForDownload(ftpFile.FileName, localPath, true, mode, filter);
									}
								}
							}
							continue;
						}
						bool transfer = false;
						switch (mode)
						{
						case DirectoryTransferModes.Normal:
							{
								transfer = true;
								break;
							}
						case DirectoryTransferModes.Sync:
						case DirectoryTransferModes.SyncWithDelete:
							{
								// Sync with no filter copies changed files. A string filter copies
								// changed files that match the pattern. A List<string> filter
								// copies changed files that match none of the patterns. A filter
								// of any other type copies nothing.
								if (filter == null && this.FileChanged(localPath, ftpFile))
								{
									transfer = true;
								}
								else if (filter != null && filter is string && this.FileMeetsPattern(ftpFile, filter, true) && this.FileChanged(localPath, ftpFile))
								{
									transfer = true;
								}
								else if (filter != null && filter is List<string>)
								{
									transfer = true;
									foreach (string pattern in ((List<string>)filter))
									{
										if (this.FileMeetsPattern(ftpFile, pattern, false))
										{
											transfer = false;
											break;
										}
									}
									transfer = (transfer && this.FileChanged(localPath, ftpFile));
								}
								break;
							}
						case DirectoryTransferModes.Pattern:
							{
								// Pattern mode turns filter.ToString() into a wildcard regex and
								// copies only names that match.
								transfer = this.FileMeetsPattern(ftpFile, filter, true);
								break;
							}
						case DirectoryTransferModes.Regex:
							{
								transfer = ((Regex)filter).IsMatch(ftpFile.FileName);
								if (!transfer)
								{
									this._logger.Log(" Skipped: " + ftpFile.FileName + " (does not match Regex)");
								}
								break;
							}
						case DirectoryTransferModes.DateRange:
							{
								transfer = ((DateRange)filter).isIn(ftpFile.Modified);
								if (!transfer)
								{
									this._logger.Log(" Skipped: " + ftpFile.FileName + " (not in date range)");
								}
								break;
							}
						case DirectoryTransferModes.ByteSize:
							{
								transfer = ((ByteRange)filter).isIn(ftpFile.SizeInBytes);
								if (!transfer)
								{
									this._logger.Log(" Skipped: " + ftpFile.FileName + " (not in size range)");
								}
								break;
							}
						}
						// These checks apply only to files already chosen that exist locally. With
						// OverwriteFiles off, a local file of equal length is skipped.
						if (transfer && File.Exists(localPath + ftpFile.FileName))
						{
							if (!this.OverwriteFiles)
							{
								FileInfo localFile = new FileInfo(localPath + ftpFile.FileName);
								if (localFile.Length == ftpFile.SizeInBytes)
								{
									transfer = false;
									this._logger.Log(" Skipped: " + ftpFile.FileName + " (not overwriting files)");
								}
							}
							// A read-only local file is made writable and deleted during this scan
							// when OverwriteReadOnlyFiles is set. It is then queued even if the
							// size check above had set transfer to false.
							if ((File.GetAttributes(localPath + ftpFile.FileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
							{
								if (this.OverwriteReadOnlyFiles)
								{
									Util.MakeWritable(localPath + ftpFile.FileName);
									File.Delete(localPath + ftpFile.FileName);
									transfer = true;
								}
								else
								{
									transfer = false;
									this._logger.Log(" Skipped: " + ftpFile.FileName + " (not overwriting read only files)");
								}
							}
						}
						if (transfer)
						{
							totalSize += ftpFile.SizeInBytes;
							TransferInfo fileTransfer = new TransferInfo
							{
								Dest = localPath,
								FileInfo = ftpFile,
								Source = this.CurrentDirectory
							};
							this.FilesToTransfer.Add(fileTransfer);
							this.FileCount++;
						}
						else
						{
							this.BytesSkipped += ftpFile.SizeInBytes;
							this.SkippedFiles++;
						}
					}
				}
				return totalSize;
			}
			catch (System.Exception ex)
			{
				// After a lost connection and a successful reconnect, the whole call is repeated
				// from the same d. The paths, the entries added to FilesToTransfer and the counts are
				// first rolled back to their values at entry.
				if (this.IsConnectionLostException(ex) && this.ReconnectRetryLoop())
				{
					this.CurrentDirectory = currentDirectory;
					this.FilesToTransfer.RemoveRange(queuedCount, this.FilesToTransfer.Count - queuedCount);
					this.DirectoryCount = directoryCount;
					this.FileCount = fileCount;
					this.SkippedFiles = skippedFiles;
					this.BytesSkipped = bytesSkipped;
					return this.GetRemoteDirectorySizeForDownload(d, originalLocalPath, subDirectories, mode, filter);
				}
				this.ExceptionHandler(ex);
				throw;
			}
			finally
			{
				this.CurrentDirectory = currentDirectory;
				this.ImplicitConnection = implicitConnection;
				this.DisconnectImplicit();
				this.IsBusy = isBusy;
			}
		}
		/// <summary>
		/// Returns true when the local copy is missing, differs in size, or is more than 60 seconds
		/// older than the remote copy. For example, with equal sizes, a local time of 09:00:00 and
		/// a remote time of 09:00:45, 09:01:00 is not before 09:00:45, so the file is unchanged.
		/// </summary>
		private bool FileChanged(string localPath, FTPFileInfo item)
		{
			bool result = false;
			string localFilePath = localPath + item.FileName;
			if (File.Exists(localFilePath))
			{
				FileInfo fileInfo = new FileInfo(localFilePath);
				if (fileInfo.Length != item.SizeInBytes)
				{
					result = true;
				}
				else if (fileInfo.LastWriteTime.AddSeconds(60.0) < item.Modified)
				{
					result = true;
				}
				else
				{
					this._logger.Log(" Skipped: " + fileInfo.Name + " (same file size and no recent modification)");
				}
			}
			else
			{
				result = true;
			}
			return result;
		}
		private bool IsPlainEntryName(string name)
		{
			if (string.IsNullOrEmpty(name) || name == "." || name == "..")
			{
				return false;
			}
			if (name.IndexOf('/') >= 0 || name.IndexOf('\\') >= 0 || name.IndexOf(Path.DirectorySeparatorChar) >= 0 || name.IndexOf(Path.AltDirectorySeparatorChar) >= 0 || name.IndexOf(Path.VolumeSeparatorChar) >= 0)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Builds a case-insensitive regex from the wildcard text on every call and returns whether
		/// the name matches. skipOnMatch only chooses which log line is written when there is no
		/// match.
		/// </summary>
		private bool FileMeetsPattern(FTPFileInfo item, object filter, bool skipOnMatch)
		{
			Regex regex = new Regex(this.WildcardToRegex(filter.ToString()), RegexOptions.Compiled | RegexOptions.IgnoreCase);
			bool isMatch = regex.IsMatch(item.FileName);
			if (!isMatch)
			{
				if (skipOnMatch)
				{
					this._logger.Log(" Skipped: " + item.FileName + " (does not match file pattern)");
				}
				else
				{
					this._logger.Log(" Excluded: " + item.FileName + " (file matches file pattern)");
				}
			}
			return isMatch;
		}
		/// <summary>
		/// Files are compared and deleted before directories. Both steps look only at the top level
		/// of localPath.
		/// </summary>
		private void PerformSyncDownloadDelete(string localPath, List<FTPFileInfo> ftpFileInfos)
		{
			this.PerformSyncDownloadDeleteFiles(localPath, ftpFileInfos);
			this.PerformSyncDownloadDeleteDirectories(localPath, ftpFileInfos);
		}
		private void PerformSyncDownloadDeleteFiles(string localPath, List<FTPFileInfo> ftpFileInfos)
		{
			// A local file survives only if a non-directory remote entry has the same name,
			// ignoring case.
			string[] files = Directory.GetFiles(localPath, "*", System.IO.SearchOption.TopDirectoryOnly);
			foreach (string localFile in files)
			{
				bool found = false;
				foreach (FTPFileInfo ftpFileInfo in ftpFileInfos)
				{
					if (!ftpFileInfo.IsDirectory)
					{
						if (ftpFileInfo.FileName.ToLower() == Util.ExtractFileName(localFile).ToLower())
						{
							found = true;
							break;
						}
					}
				}
				if (!found)
				{
					File.Delete(localFile);
					this._logger.Log("Deleted Local File: " + localFile);
				}
			}
		}
		private void PerformSyncDownloadDeleteDirectories(string localPath, List<FTPFileInfo> ftpFileInfos)
		{
			string separator = Convert.ToString(Path.DirectorySeparatorChar);
			string[] directories = Directory.GetDirectories(localPath, "*", System.IO.SearchOption.TopDirectoryOnly);
			foreach (string localDirectory in directories)
			{
				bool found = false;
				foreach (FTPFileInfo ftpFileInfo in ftpFileInfos)
				{
					if (ftpFileInfo.IsDirectory)
					{
						// A local directory survives when its path ends with a separator plus some
						// remote directory name, ignoring case. Any other local directory is
						// deleted with all its contents.
						if (localDirectory.ToLower().EndsWith(separator + ftpFileInfo.FileName.ToLower()))
						{
							found = true;
							break;
						}
					}
				}
				if (!found)
				{
					Directory.Delete(localDirectory, true);
					this._logger.Log("Deleted Local Directory: " + localDirectory);
				}
			}
		}
		/// <summary>
		/// DirectoryExists is checked against the resolved name after the blank check.
		/// </summary>
		internal void VerifyFtpDirectoryForDownload(string ftpDirectory)
		{
			ftpDirectory = (string.IsNullOrEmpty(ftpDirectory) ? this.CurrentDirectory : ftpDirectory);
			if (ftpDirectory.Trim().Length == 0)
			{
				throw new System.ArgumentException("Argument ftpDirectory is blank and is required");
			}
			if (!this.DirectoryExists(ftpDirectory))
			{
				throw new System.IO.IOException(string.Format("FTP Directory {0} does not exist in the current directory {1}", ftpDirectory, this.CurrentDirectory));
			}
		}
		internal void VerifyLocalDirectoryForDownload(string localDirectory)
		{
			if (localDirectory.Trim().Length == 0)
			{
				throw new System.ArgumentException("Argument localDirectory is blank and is required");
			}
			if (!Util.Writable(localDirectory))
			{
				throw new System.IO.IOException("Local directory " + localDirectory + " is not writable.  Check access rights for the current logged in user.");
			}
		}
		/// <summary>
		/// For example, a stream of length 500 with a restart of 600 is rejected. Any positive
		/// restart also requires a seekable stream.
		/// </summary>
		internal void VerifyLocalStreamForDownload(Stream localStream, long restart)
		{
			if (!localStream.CanWrite)
			{
				throw new System.IO.IOException("Cannot write to localStream");
			}
			if (restart > localStream.Length)
			{
				throw new System.IO.IOException(string.Format("Restart {0}, greater than the stream length of {1}", restart, localStream.Length));
			}
			if (restart > 0L)
			{
				if (!localStream.CanSeek)
				{
					throw new System.IO.IOException(string.Format("Restart of {0} used and the local stream cannot does not support seeking.", restart));
				}
			}
		}
		/// <summary>
		/// The existence test reads LastFtpCommand and LastFtpResponse, so it relies on the size
		/// lookup made just before by CachedFileSize. A SIZE failure whose reply text says the
		/// command is unsupported is not treated as a missing file.
		/// </summary>
		internal void VerifyFtpPathForDownload(string ftpFileName, long ftpFileSize, long restart)
		{
			if (string.IsNullOrEmpty(ftpFileName))
			{
				throw new System.ArgumentException("ftpFileName is blank");
			}
			if ((this.LastFtpCommand.Command == "SIZE" && this.LastFtpResponse.Code != 213 && this.LastFtpResponse.Code != 223 && !this.NotSupported(this.LastFtpResponse.Text)) || (this.LastFtpCommand.Command == "stat" && this.LastFtpResponse.Code == 2))
			{
				throw new System.IO.IOException(string.Format("File {0} does not exist in the current FTP directory {1}", ftpFileName, this.CurrentDirectory));
			}
			// For example, a restart of 2048 against a remote size of 1024 throws.
			if (restart > ftpFileSize)
			{
				throw new System.IO.IOException(string.Format("The specified restart of {0} is greater than the FTP file size of {1} for file {2}", restart, ftpFileSize, ftpFileName));
			}
		}
		/// <summary>
		/// Searches the lowercased reply text for any of three phrases that mark an unsupported
		/// command.
		/// </summary>
		private bool NotSupported(string text)
		{
			text = text.ToLower();
			return text.IndexOf("not supported") >= 0 || text.IndexOf("not implemented") >= 0 || text.IndexOf("unsupported") >= 0;
		}
		/// <summary>
		/// Setting the name to null makes the next CachedFileSize call with a non-null name query
		/// the server again.
		/// </summary>
		internal void ClearCachedFileSize()
		{
			this._lastCachedFileSizeName = null;
		}
		/// <summary>
		/// A one-entry cache keyed on CurrentDirectory and file name. A repeated call for the same
		/// file in the same directory returns the stored size without sending a command.
		/// </summary>
		internal long CachedFileSize(string ftpFileName)
		{
			if (this._lastCachedFileSizeDir != this.CurrentDirectory || ftpFileName != this._lastCachedFileSizeName)
			{
				this._lastCachedFileSizeDir = this.CurrentDirectory;
				this._lastCachedFileSizeName = ftpFileName;
				this._lastCachedFileSize = this.GetFileSize(ftpFileName, true);
			}
			return this._lastCachedFileSize;
		}
		/// <summary>
		/// The checks run in this order: non-blank path, path is not an existing directory, parent
		/// directory exists and is writable, then restart rules. A path with no directory part
		/// skips the parent checks.
		/// </summary>
		internal void VerifyLocalFilePathForDownload(string localFilePath, long restart)
		{
			if (localFilePath.Trim().Length == 0)
			{
				throw new System.ArgumentException("Argument localFilePath is blank");
			}
			if (Directory.Exists(localFilePath))
			{
				throw new System.IO.IOException(string.Format("File name not specified. Include the file name with the directory: {0}", localFilePath));
			}
			string directoryName = Path.GetDirectoryName(localFilePath);
			if (!string.IsNullOrEmpty(directoryName))
			{
				if (!Directory.Exists(directoryName))
				{
					throw new System.IO.IOException(string.Format("Directory {0} does not exist", directoryName));
				}
				if (!Util.Writable(directoryName))
				{
					throw new System.IO.IOException(string.Format("No access to write for Directory {0}", directoryName));
				}
			}
			// A positive restart needs an existing file, and the restart may not exceed that
			// file's length.
			if (restart > 0L)
			{
				if (!File.Exists(localFilePath))
				{
					throw new System.IO.IOException(string.Format("Restart position specified but file does not exist: {0}", localFilePath));
				}
			}
			if (File.Exists(localFilePath))
			{
				long localFileSize = this.GetLocalFileSize(localFilePath);
				if (restart > localFileSize)
				{
					throw new System.IO.IOException(string.Format("Restart position of {0} is greater than the file size of {1} for file {2}", restart, localFileSize, localFilePath));
				}
			}
		}
		/// <summary>
		/// A restart of zero or less needs no checks. A zero-length stream skips the length
		/// comparison, so any positive restart is checked only for seekability.
		/// </summary>
		internal void VerifyLocalStreamForUpload(Stream localStream, long restart)
		{
			if (restart <= 0L)
			{
				return;
			}
			if (localStream.Length > 0L)
			{
				if (restart > localStream.Length)
				{
					throw new System.IO.IOException(string.Format("Restart {0}, greater than stream length of {1}", restart, localStream.Length));
				}
			}
			if (restart > 0L)
			{
				if (!localStream.CanSeek)
				{
					throw new System.IO.IOException(string.Format("Restart of {0} used and the local stream cannot does not support seeking.", restart));
				}
			}
		}
		/// <summary>
		/// The file must exist even when restart is zero. The size comparison applies only to a
		/// positive restart.
		/// </summary>
		internal void VerifyLocalFilePathForUpload(string localFilePath, long restart)
		{
			if (localFilePath.Trim().Length == 0)
			{
				throw new System.ArgumentException("Argument localFilePath is blank");
			}
			if (!File.Exists(localFilePath))
			{
				throw new System.IO.IOException("File does not exist: " + localFilePath);
			}
			if (restart <= 0L)
			{
				return;
			}
			if (restart > this.GetLocalFileSize(localFilePath))
			{
				// IsBusy is cleared and the message is logged before this exception is thrown.
				this.IsBusy = false;
				string message = string.Format("Restart {0}, greater than file length of {1} for file: {2}", restart, this.GetLocalFileSize(localFilePath), localFilePath);
				this._logger.Log(message);
				throw new System.IO.IOException(message);
			}
		}
		/// <summary>
		/// A missing file reports size 0 instead of throwing.
		/// </summary>
		internal long GetLocalFileSize(string path)
		{
			if (!File.Exists(path))
			{
				return 0L;
			}
			return new FileInfo(path).Length;
		}
	}
}
