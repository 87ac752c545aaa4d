/*
 * Part of the FTP client: it measures the server's clock offset, wraps a few public calls (size,
 * connect, cancel, CRC compare, logging setup) and restarts interrupted transfers on a background
 * delegate. Its larger part builds a transfer plan: for a directory upload or download it walks
 * the source tree, decides per file by mode and filter whether it goes, adds each accepted entry
 * to FilesToTransfer, and updates FileCount, DirectoryCount, BytesSkipped and SkippedFiles.
 * Sync-with-delete modes also remove target entries that the source no longer has. Most work
 * shares CurrentDirectory, IsBusy and ImplicitConnection, so methods save those values first and
 * restore them when done.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using KellermanSoftware.Common;

namespace KellermanSoftware.NetFtpLibrary
{
    public partial class FTP : IDisposable
    {
        #region Methods

        #region Public Methods

        /// <summary>
        /// Determines the difference in hours between two servers.  This method will upload a file
        /// called kftphourdiff.txt in the current directory.  It will 
        /// then read the timestamp of the file from the directory listing and calculate the time difference.
        /// The file is then deleted.
        /// </summary>
        public void CalcHourDifference()
        {
            // Saves IsBusy so the finally block can put it back; nested calls see the client as
            // busy for the whole measurement.
            bool old = IsBusy;
            IsBusy = true;

            // Saves ImplicitConnection and turns it off so the connect, upload, listing and delete
            // below run under one setting; the saved value is restored in finally before
            // DisconnectImplicit runs.
            bool oldImp = ImplicitConnection;
            ImplicitConnection = false;

            try
            {
                // Passes in whether an async transfer is running and whether the call comes from
                // outside, as Util.InternalCall judges it.
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());


                Logger.Log("CalcHourDifference");
                // Holds the start time as a fallback: if the listing has no kftphourdiff.txt
                // entry, the result is this moment minus a slightly later moment, a small negative
                // number near zero.
                DateTime localStamp = DateTime.Now;

                //Only connect and upload a new file if the host changed
                if (HostAddress != LastConnectedHost)
                {
                    // LastConnectedHost is set before the upload. A later call for the same host
                    // skips this block even if this attempt threw.
                    LastConnectedHost = HostAddress;
                    string textFile = "This file is used to calculate the difference in hours";
                    string tempLocation = _fileSystemStorage.WriteTempTextFile("kftphourdiff.txt", textFile);

                    //We need to establish a connection to the FTP server
                    Connect(true);
                    // Reference time taken right after connecting, just before the upload, so it
                    // sits close to the moment the server stamps the file.
                    DateTime remoteStamp = DateTime.Now;

                    //Upload a new file
                    UploadFile(tempLocation, "kftphourdiff.txt");

                    // Reset before the listing so a failure partway through leaves the offset at
                    // 0.
                    HourDifference = 0.0;
                    var itemColl = GetDirectoryListing();

                    // Scans the listing for the probe file by exact, case-sensitive name and takes
                    // its Modified stamp as the server's time.
                    foreach (FTPFileInfo item in itemColl)
                    {
                        if (item.FileName == "kftphourdiff.txt")
                        {
                            localStamp = item.Modified;
                            break;
                        }
                    }

                    // Removes the probe from the server first and then the local temp copy, so
                    // neither is left behind on the success path.
                    DeleteFile("kftphourdiff.txt");
                    _fileSystemStorage.DeleteTempFile("kftphourdiff.txt");

                    // Server stamp minus the local reference time: for example, a listing time of
                    // 15:00 against a local 12:00 gives 3.0 hours, and a server that runs behind
                    // gives a negative value.
                    TimeSpan ts = localStamp - remoteStamp;
                    HourDifference = ts.TotalHours;
                    Logger.Log("Hour Difference is: " + HourDifference);
                }
            }
            catch (Exception ex)
            {
                // Hands the error to ExceptionHandler and then rethrows it, keeping its stack; the
                // finally block still restores state.
                ExceptionHandler(ex);
                throw;
            }
            finally
            {
                // Restores the implicit-connection setting before DisconnectImplicit so that call
                // sees the caller's original setting.
                ImplicitConnection = oldImp;
                DisconnectImplicit();
                IsBusy = old;
            }
        }

        /// <summary>
        /// Determines whether the CRC32 of the 2 files is equal
        /// </summary>
        /// <param name="file1">The file1.</param>
        /// <param name="file2">The file2.</param>
        /// <returns></returns>
        public bool CrcEqualLocal(string file1, string file2)
        {
            try
            {
                Logger.Log($"CrcEqual {file1}, {file2}");
                // Builds a new CRC32 helper for each call and lets it compare the checksums of the
                // two local paths.
                KellermanSoftware.EncryptionLibrary.CRC32 myCRC32 = new KellermanSoftware.EncryptionLibrary.CRC32();
                return myCRC32.CrcEqual(file1, file2);
            }
            catch (Exception ex)
            {
                // Same pattern as the other public calls: report the error to ExceptionHandler,
                // then rethrow it unchanged.
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Gets the size of a file on the FTP host
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        public long GetFileSize(string fileName)
        {
            try
            {
                // Rejects or allows the call by the same async-transfer check used elsewhere, then
                // delegates to the internal overload with false as its second argument.
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                return GetFileSize(fileName, false);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Connects to the Host using the properties that are already set.
        /// </summary>       
        /// <returns>Returns the IP address used</returns>
        public IPEndPoint Connect()
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                // Stores the endpoint returned by the internal Connect overload in IpEndPoint, so
                // the property and the return value agree.
                IpEndPoint = Connect(false);
                return IpEndPoint;
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Cancels the current transfer.
        /// </summary>        
        public void Cancel()
        {
            // Only the first call logs and sets the flag; repeated calls while already cancelled
            // do nothing.
            if (!IsCancelled)
            {
                Logger.Log("Cancel");
                IsCancelled = true;
            }
        }

        /// <summary>
        /// Enable logging in memory
        /// </summary>
        /// <param name="memStream">The memory stream for the log</param>
        /// <returns></returns>
        public bool EnableLogging(ref MemoryStream memStream)
        {
            try
            {
                // Points memory logging at the caller's stream and starts writing at offset 0,
                // ahead of any bytes already in it.
                Logger.LogMemory = memStream;
                Logger.LogMemoryOffset = 0;
                Logger.Log($"Starting to log to memory. {DateTime.Now} Version {AssemblyVersion}");
                return true;
            }
            catch (Exception)
            {
                // Any failure while switching on memory logging is reported as false instead of
                // thrown.
                return false;
            }
        }

        /// <summary>
        /// Enable logging to the console
        /// </summary>
        /// <returns> </returns>
        public bool EnableLogging()
        {
            try
            {
                // Turns on console output alongside any file or memory logging already active;
                // none of them is switched off here.
                Logger.LogConsole = true;
                Logger.Log($"Starting to log to console {DateTime.Now} Version {AssemblyVersion}");
                return true;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Enable logging to a file
        /// </summary>
        /// <param name="filePath">The file path to use for the log</param>
        /// <returns></returns>
        public bool EnableLogging(string filePath)
        {
            try
            {
                // Setting LogFile turns file logging on; the first entry records the start time
                // and AssemblyVersion.
                Logger.LogFile = filePath;
                Logger.Log($"Starting to log to file {DateTime.Now} Version {AssemblyVersion}");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Turn off logging to file, memory, and the console window
        /// </summary>
        /// <returns></returns>
        public bool DisableLogging()
        {
            // Clears all three logging targets; always returns true.
            Logger.LogFile = null;
            Logger.LogMemory = null;
            Logger.LogConsole = false;
            return true;
        }

        /// <summary>
        /// Erase the log file
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns></returns>
        public bool ClearLog(string filePath)
        {
            try
            {
                // File.Delete does not throw for a missing file, so a log that does not exist
                // still yields true; other I/O errors give false.
                File.Delete(filePath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Erase the memory log
        /// </summary>
        /// <param name="memStream">The memory stream.</param>
        /// <returns></returns>
        public bool ClearLog(ref MemoryStream memStream)
        {
            try
            {
                // The caller receives a fresh stream through the ref parameter. When memory logging
                // is on, Logger.LogMemory moves to the same fresh stream.
                memStream = new MemoryStream();
                if (Logger.LogMemory != null)
                    Logger.LogMemory = memStream;
                // The offset goes back to 0 so the next log entry writes at the start of the new
                // stream.
                Logger.LogMemoryOffset = 0;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion Public Methods

        #region Protected Methods       

        #region Private Methods

        /// <summary>
        /// Restarts an upload from a RetryInfo: restores the saved remote directory, marks the
        /// client busy and async, checks both ends again with the saved restart offset, then runs
        /// UploadFile on a delegate thread with no callback.
        /// </summary>
        internal void RetryUploadFileAsync(RetryInfo info)
        {
            // CurrentDirectory must be restored before the checks, because remote paths are
            // resolved against it.
            CurrentDirectory = info.CurrentDirectory;
            IsBusy = true;
            AsyncInProgress = true;

            VerifyLocalFilePathForUpload(info.LocalLocation, info.RestartOffset);
            VerifyFtpPathForUpload(info.FtpLocation);

            // Progress is cleared before the transfer starts, so reported progress begins from
            // zero for the retried run.
            ClearProgress();
            TransferFileDelegate tfd = UploadFile;
            tfd.BeginInvoke(info.LocalLocation, info.FtpLocation, info.RestartOffset, null, null);
        }

        /// <summary>
        /// Same restart sequence as the file upload retry, but checks and sends the saved
        /// LocalStream.
        /// </summary>
        internal void RetryUploadStreamAsync(RetryInfo info)
        {
            CurrentDirectory = info.CurrentDirectory;
            IsBusy = true;
            AsyncInProgress = true;

            VerifyLocalStreamForUpload(info.LocalStream, info.RestartOffset);
            VerifyFtpPathForUpload(info.FtpLocation);

            ClearProgress();
            TransferStreamDelegate tsd = UploadStream;
            tsd.BeginInvoke(info.LocalStream, info.FtpLocation, info.RestartOffset, null, null);
        }

        /// <summary>
        /// The remote size is fetched before the checks; VerifyFtpPathForDownload compares the
        /// restart offset with it and reads the reply to the SIZE command it may trigger.
        /// </summary>
        internal void RetryDownloadFileAsync(RetryInfo info)
        {
            CurrentDirectory = info.CurrentDirectory;
            IsBusy = true;
            AsyncInProgress = true;

            long ftpFileSize = CachedFileSize(info.FtpLocation);

            VerifyLocalFilePathForDownload(info.LocalLocation, info.RestartOffset);
            VerifyFtpPathForDownload(info.FtpLocation, ftpFileSize, info.RestartOffset);

            ClearProgress();
            TransferFileDelegate tfd = DownloadFile;
            tfd.BeginInvoke(info.LocalLocation, info.FtpLocation, info.RestartOffset, null, null);
        }

        /// <summary>
        /// Stream version of the download retry; same order: size lookup, local and remote checks,
        /// clear progress, start the delegate.
        /// </summary>
        internal void RetryDownloadStreamAsync(RetryInfo info)
        {
            CurrentDirectory = info.CurrentDirectory;
            IsBusy = true;
            AsyncInProgress = true;

            long ftpFileSize = CachedFileSize(info.FtpLocation);

            VerifyLocalStreamForDownload(info.LocalStream, info.RestartOffset);
            VerifyFtpPathForDownload(info.FtpLocation, ftpFileSize, info.RestartOffset);

            ClearProgress();
            TransferStreamDelegate tsd = DownloadStream;
            tsd.BeginInvoke(info.LocalStream, info.FtpLocation, info.RestartOffset, null, null);
        }

        /// <summary>
        /// Restarts a directory download with the saved subdirectory flag, mode and filter, after
        /// checking that the local side can be written and the remote directory exists.
        /// </summary>
        internal void RetryDownloadDirectoryAsync(RetryInfo info)
        {
            CurrentDirectory = info.CurrentDirectory;
            IsBusy = true;
            AsyncInProgress = true;

            VerifyLocalDirectoryForDownload(info.LocalLocation);
            VerifyFtpDirectoryForDownload(info.FtpLocation);

            ClearProgress();
            TransferDirectoryDelegate tdd = DownloadDirectory;
            tdd.BeginInvoke(info.LocalLocation, info.FtpLocation, info.SubDirectories, info.Mode, info.Filter, null, null);
        }

        /// <summary>
        /// Restarts a directory upload; the local directory must exist and the remote directory
        /// name must not be blank.
        /// </summary>
        internal void RetryUploadDirectoryAsync(RetryInfo info)
        {
            CurrentDirectory = info.CurrentDirectory;
            IsBusy = true;
            AsyncInProgress = true;

            VerifyLocalDirectoryForUpload(info.LocalLocation);
            VerifyFtpDirectoryForUpload(info.FtpLocation);

            ClearProgress();
            TransferDirectoryDelegate tdd = UploadDirectory;
            tdd.BeginInvoke(info.LocalLocation, info.FtpLocation, info.SubDirectories, info.Mode, info.Filter, null, null);
        }

        #endregion Private Methods

        #endregion Protected Methods

        #endregion Methods

        #region Protected Members

        /// <summary>
        /// Walks one local directory for an upload, makes sure the remote directory exists, queues
        /// accepted files in FilesToTransfer and returns their total bytes, recursing into
        /// subdirectories when asked. The previous CurrentDirectory is put back at the end.
        /// </summary>
        internal long GetDirectorySizeForUpload(DirectoryInfo d, string remotePath, bool subDirectories, DirectoryTransferModes mode, object filter)
        {
            List<FTPFileInfo> remoteFiles = null;

            string oldPath = CurrentDirectory;
            // Counts each directory visited, including the top one, since every recursive call
            // comes through here.
            DirectoryCount++;
            // Sets CurrentDirectory to remotePath, then moves to ParentDirectory so
            // CreateDirectory runs from there, and finally switches into remotePath both locally
            // and on the server with ChangeDirectory.
            CurrentDirectory = remotePath;
            CurrentDirectory = ParentDirectory;
            CreateDirectory(remotePath);
            CurrentDirectory = remotePath;
            ChangeDirectory(remotePath);

            // Only the sync modes need the remote listing; in other modes remoteFiles stays null,
            // which also turns the delete passes off.
            if (mode == DirectoryTransferModes.Sync || mode == DirectoryTransferModes.SyncWithDelete)
                remoteFiles = GetDirectoryListing();

            long size = 0;

            // Despite the list name, each wildcard in a List<string> filter becomes a
            // case-insensitive regex, and a file that matches any of them is left out of the
            // transfer.
            var includedFiles = new List<Regex>();
            var fileInfos = new List<FileInfo>();
            var excludedFiles = new List<FileInfo>();

            // Filtering applies in Pattern mode always and in sync modes only when a filter is
            // given; a plain string filter goes straight to GetFiles as a search pattern.
            if (mode == DirectoryTransferModes.Pattern || ((mode == DirectoryTransferModes.Sync || mode == DirectoryTransferModes.SyncWithDelete) && (filter != null)))
            {
                if (filter is List<string>)
                {
                    foreach (string p in (List<string>)filter)
                    {
                        includedFiles.Add(new Regex(WildcardToRegex(p), RegexOptions.IgnoreCase | RegexOptions.Compiled));
                    }
                    foreach (FileInfo fileInfo in d.GetFiles())
                    {
                        bool exclude = false;
                        foreach (Regex x in includedFiles)
                        {
                            if (x.IsMatch(fileInfo.Name))
                            {
                                Logger.Log(string.Format(" Skipped: {0} (match exclude pattern)", fileInfo.Name));
                                exclude = true;
                                break;
                            }
                        }
                        // Excluded files are tracked separately so the sync delete pass can keep
                        // their remote copies.
                        if (exclude)
                            excludedFiles.Add(fileInfo);
                        else
                            fileInfos.Add(fileInfo);
                    }
                }
                else
                    fileInfos.AddRange(d.GetFiles((string)filter));
            }
            else
                fileInfos.AddRange(d.GetFiles());

            // Decides for each candidate file whether it goes: Normal and Pattern take all that
            // remain, while Regex, DateRange and ByteSize cast the filter to that type and test
            // the file.
            foreach (var fileInfo in fileInfos)
            {
                bool accepted = false;

                switch (mode)
                {
                    case DirectoryTransferModes.Normal:
                    case DirectoryTransferModes.Pattern:
                        accepted = true;
                        break;

                    case DirectoryTransferModes.Sync:
                    case DirectoryTransferModes.SyncWithDelete:

                        bool found = false;
                        if (remoteFiles != null)
                        {
                            // Remote names are matched case-insensitively; only the first match is
                            // checked.
                            foreach (var remoteFile in remoteFiles)
                            {
                                if (remoteFile.FileName.ToLower() == fileInfo.Name.ToLower())
                                {
                                    found = true;

                                    if (SynchronizationMode == SynchronizationMode.CopyIfTheSizeIsDifferentOrDateIsNewer ||
                                        SynchronizationMode == SynchronizationMode.CopyOnlyIfSizeIsDifferent)
                                    {
                                        // Size rule: any byte-count difference sends the file, for
                                        // example 1000 bytes locally against 998 remotely.
                                        if (remoteFile.SizeInBytes != fileInfo.Length)
                                        {
                                            accepted = true;
                                            break;
                                        }
                                    }

                                    if (SynchronizationMode == SynchronizationMode.CopyIfTheSizeIsDifferentOrDateIsNewer ||
                                        SynchronizationMode == SynchronizationMode.CopyOnlyIfNewer)
                                    {
                                        // Date rule with 60 seconds of slack: a local write time
                                        // of 10:05:00 against a remote 10:04:30 is not newer,
                                        // because 10:04:30 plus 60 s is 10:05:30; a local 10:06:00
                                        // would be sent.
                                        if (fileInfo.LastWriteTime > remoteFile.Modified.AddSeconds(60))
                                        {
                                            accepted = true;
                                            break;
                                        }
                                    }

                                    // Reached when a same-name remote file exists but no enabled
                                    // rule fired; the file is skipped.
                                    Logger.Log(" Skipped: " + remoteFile.FileName + " (same file size and no recent modification)");
                                    break;
                                }
                            }
                        }

                        // A file with no remote counterpart is always sent in the sync modes.
                        if (!found)
                            accepted = true;
                        break;

                    case DirectoryTransferModes.Regex:
                        accepted = ((Regex)filter).IsMatch(fileInfo.Name);
                        if (!accepted) Logger.Log(" Skipped: " + fileInfo.Name + " (no Regex match)");
                        break;

                    case DirectoryTransferModes.DateRange:
                        // The range check uses the UTC write time, unlike the sync comparison
                        // above, which uses local LastWriteTime.
                        accepted = ((DateRange)filter).isIn(fileInfo.LastWriteTimeUtc);
                        if (!accepted) Logger.Log(" Skipped: " + fileInfo.Name + " (not in date range)");
                        break;

                    case DirectoryTransferModes.ByteSize:
                        accepted = ((ByteRange)filter).isIn(fileInfo.Length);
                        if (!accepted) Logger.Log(" Skipped: " + fileInfo.Name + " (not in size range)");
                        break;
                }

                if (accepted)
                {
                    // The byte total counts only accepted files; skipped files go to BytesSkipped
                    // instead.
                    size += fileInfo.Length;

                    var item = new FTPFileInfo();
                    item.FileName = fileInfo.Name;
                    item.IsDirectory = false;
                    item.SizeInBytes = fileInfo.Length;
                    item.Modified = fileInfo.LastWriteTime;

                    TransferInfo info = new TransferInfo();
                    info.Dest = remotePath;
                    info.FileInfo = item;
                    // Source holds the containing local directory with a trailing separator, and
                    // Dest the remote directory, so the transfer step can join each with FileName.
                    info.Source = fileInfo.DirectoryName + Util.DirectorySeparatorChar;

                    FilesToTransfer.Add(info);

                    FileCount++;
                }
                else
                {
                    BytesSkipped += fileInfo.Length;
                    SkippedFiles++;
                }
            }

            // Deletes remote files that are neither present locally nor excluded; this runs after
            // the local file lists are built and before any subdirectory is visited.
            if (mode == DirectoryTransferModes.SyncWithDelete)
            {
                PerformSyncUploadFileDelete(fileInfos, excludedFiles, remoteFiles);
            }

            if (subDirectories)
            {
                List<DirectoryInfo> includedSubs = new List<DirectoryInfo>();
                List<DirectoryInfo> excludedSubs = new List<DirectoryInfo>();

                //Handle exclusions
                if (filter is List<string>)
                {
                    foreach (var dir in d.GetDirectories())
                    {
                        bool exclude = false;
                        foreach (Regex exclusionPattern in includedFiles)
                        {
                            if (exclusionPattern.IsMatch(dir.Name))
                            {
                                Logger.Log(string.Format(" Skipped: {0} (match exclude pattern)", dir.Name));
                                exclude = true;
                                break;
                            }
                        }
                        if (exclude)
                            excludedSubs.Add(dir);
                        else
                            includedSubs.Add(dir);
                    }
                }
                else
                    includedSubs.AddRange(d.GetDirectories());

                if (IgnoreDirectoriesWithNoPermission)
                {
                    // Unreadable local directories are dropped before the delete pass. They are
                    // kept with the excluded ones, so their remote counterparts are not deleted
                    // under SyncWithDelete.
                    List<DirectoryInfo> readableSubs = RemoveDirectoriesWithNoPermission(includedSubs.ToArray());
                    // Contains compares references; readableSubs holds the very same DirectoryInfo
                    // objects taken from includedSubs, so the unreadable ones are found exactly.
                    excludedSubs.AddRange(includedSubs.FindAll(dir => !readableSubs.Contains(dir)));
                    includedSubs = readableSubs;
                }
                
                if (mode == DirectoryTransferModes.SyncWithDelete)
                {
                    // Remote subdirectories with no local counterpart and no exclusion are removed
                    // before recursion starts.
                    PerformSyncUploadDirectoryDelete(includedSubs, excludedSubs, remoteFiles);
                }

                foreach (DirectoryInfo subDirInfo in includedSubs)
                {
                    // The child remote path gets a trailing FTP separator before the recursive
                    // call, which then repeats the whole process with subDirectories true.
                    string subPath = JoinPaths(remotePath, subDirInfo.Name);
                    subPath = JoinPaths(subPath, FtpDirectorySeparator.ToString());

                    size += GetDirectorySizeForUpload(subDirInfo, subPath, true, mode, filter);
                }
            }

            // Restores the caller's CurrentDirectory so sibling directories resolve from the same
            // place.
            CurrentDirectory = oldPath;

            return size;
        }

        /// <summary>
        /// Filters out any directories the current user does not have permission to access
        /// </summary>
        /// <param name="originalDirectories"></param>
        /// <returns></returns>
        private List<DirectoryInfo> RemoveDirectoriesWithNoPermission(DirectoryInfo[] originalDirectories)
        {
            // Keeps the input order and drops each directory that Util.HasReadPermission rejects.
            List<DirectoryInfo> directoryInfos = new List<DirectoryInfo>();
            foreach (var dirInfo in originalDirectories)
            {
                if (Util.HasReadPermission(dirInfo.FullName))
                    directoryInfos.Add(dirInfo);
            }
            return directoryInfos;
        }

        private void PerformSyncUploadDirectoryDelete(List<DirectoryInfo> localDirectories, List<DirectoryInfo> excludedDirectories, List<FTPFileInfo> ftpFiles)
        {
            // Does nothing when any list is null, which is the case whenever the remote listing
            // was not fetched.
            if (localDirectories != null && excludedDirectories != null && ftpFiles != null)
            {
                foreach (var ftpFile in ftpFiles)
                {
                    //Ignore directory symobls
                    if (ftpFile.FileName == "." || ftpFile.FileName == ".." || ftpFile.IsLinked)
                        continue;

                    // Removes a remote directory only when no local or excluded directory has the
                    // same name, ignoring case; files in the listing are left alone here.
                    if (!excludedDirectories.Exists(directory => directory.Name.ToLower() == ftpFile.FileName.ToLower()) &&
                        !localDirectories.Exists(directory => directory.Name.ToLower() == ftpFile.FileName.ToLower()) &&
                        ftpFile.IsDirectory)
                        DeleteDirectory(ftpFile.FileName);
                }
            }
        }

        private void PerformSyncUploadFileDelete(List<FileInfo> localFiles, List<FileInfo> excludedFiles, List<FTPFileInfo> ftpFiles)
        {
            // Same null guard as the directory pass; it only acts in SyncWithDelete after a
            // listing was fetched.
            if (localFiles != null && excludedFiles != null && ftpFiles != null)
            {
                foreach (var ftpFile in ftpFiles)
                {
                    //Ignore directory symobls
                    if (ftpFile.FileName == "." || ftpFile.FileName == ".." || ftpFile.IsLinked)
                        continue;

                    // Deletes a remote file only when no local or excluded file shares its name,
                    // ignoring case, and the entry is not a directory.
                    if (!excludedFiles.Exists(file => file.Name.ToLower() == ftpFile.FileName.ToLower()) &&
                        !localFiles.Exists(file => file.Name.ToLower() == ftpFile.FileName.ToLower()) &&
                        !ftpFile.IsDirectory)
                        DeleteFile(ftpFile.FileName);
                }
            }
        }

        internal void VerifyLocalDirectoryForUploadWithDelete(string localDirectory)
        {
            // Only the top level is checked: a directory holding just an empty subfolder still
            // passes.
            string[] files = Directory.GetFiles(localDirectory);
            string[] directories = Directory.GetDirectories(localDirectory);

            //If you call SyncWithDelete and it cannot find either files or subdirectories in the specified directory, it might be a mistake, which is bad.

            if ((files.Length == 0) && (directories.Length == 0))
                throw new ArgumentException("Argument localDirectory has no files. The entire FTP directory would be deleted. Use DeleteDirectory instead.");
        }

        internal void VerifyLocalDirectoryForDownloadWithDelete(string localDirectory)
        {
            // Refuses the system drive as a sync-with-delete target; the comparison is an exact
            // string match against Util.GetSystemDrive.
            if (localDirectory == Util.GetSystemDrive())
                throw new ArgumentException("Argument localDirectory cannot be the system drive.");
        }

        internal void VerifyLocalDirectoryForUpload(string localDirectory)
        {
            // Null and whitespace-only paths are rejected with the same message before the
            // existence check.
            if (localDirectory == null)
                throw new ArgumentException("Argument localDirectory is blank and is required");

            if (localDirectory.Trim().Length == 0)
                throw new ArgumentException("Argument localDirectory is blank and is required");

            if (!Directory.Exists(localDirectory))
                throw new ArgumentException("Local directory does not exist " + localDirectory);
        }

        internal void VerifyFtpDirectoryForUpload(string ftpDirectory)
        {
            // A null or empty name falls back to CurrentDirectory, and only whitespace-only input
            // fails.
            ftpDirectory = string.IsNullOrEmpty(ftpDirectory) ? CurrentDirectory : ftpDirectory;

            if (ftpDirectory.Trim().Length == 0)
                throw new ArgumentException("Argument ftpDirectory is blank and is required");
        }

        /// <summary>
        /// Sums file sizes under a remote directory recursively by making it current, listing it,
        /// and adding plain files and the totals of child directories.
        /// </summary>
        internal long GetRemoteDirectorySize(string dir)
        {
            string old = CurrentDirectory;
            CurrentDirectory = JoinPaths(CurrentDirectory, dir);
            long returnSize = 0;
            var itemColl = GetDirectoryListing();

            foreach (FTPFileInfo item in itemColl)
            {
                // Linked entries and the . and .. entries are skipped, which keeps the recursion
                // from looping back on itself.
                if (!item.IsLinked)
                {
                    if (item.IsDirectory)
                    {
                        if (item.FileName != "." && item.FileName != "..")
                            returnSize += GetRemoteDirectorySize(item.FileName);
                    }
                    else
                        returnSize += item.SizeInBytes;
                }
            }

            // Restores the previous directory so the caller's relative paths still hold after each
            // level returns.
            CurrentDirectory = old;
            return returnSize;
        }

        /// <summary>
        /// Plans one level of a directory download and recurses: queues a directory entry and then
        /// each accepted file in FilesToTransfer, and returns the byte total. State is restored in
        /// finally and a lost connection triggers one reconnect-and-retry.
        /// </summary>
        internal long GetRemoteDirectorySizeForDownload(string ftpDirectory, string localPath, bool subDirectories, DirectoryTransferModes mode, object filter)
        {
            long size = 0;
            string oldDirectory = CurrentDirectory;
            // The original local path is kept because localPath is rebuilt below and a retry has
            // to start from the caller's value.
            string oldLocalPath = localPath;

            bool busy = IsBusy;
            IsBusy = true;

            bool oldImp = ImplicitConnection;
            ImplicitConnection = false;

            try
            {
                CurrentDirectory = JoinPaths(CurrentDirectory, ftpDirectory);
                // Later code appends file names straight to localPath, so it relies on this result
                // ending with a separator.
                localPath = Util.PathSlash(localPath) + Util.PathSlash(ftpDirectory);
                // Queues the directory itself before its files, with size 0 and the full remote
                // path as its name, so the transfer step meets the folder first.
                FTPFileInfo item = new FTPFileInfo();

                item.FileName = CurrentDirectory;
                item.IsDirectory = true;
                item.Modified = DateTime.Now;
                item.SizeInBytes = 0;
                TransferInfo info = new TransferInfo();
                info.Dest = localPath;
                info.FileInfo = item;
                info.Source = CurrentDirectory;
                FilesToTransfer.Add(info);
                DirectoryCount++;

                var itemColl = GetDirectoryListing();

                // In SyncWithDelete the local folder is created if needed and then pruned against
                // this listing before any file is judged.
                if (mode == DirectoryTransferModes.SyncWithDelete)
                {
                    if (!Directory.Exists(localPath))
                        Directory.CreateDirectory(localPath);

                    PerformSyncDownloadDelete(localPath, itemColl);
                }

                foreach (FTPFileInfo ftpItem in itemColl)
                {
                    //Skip these special entries
                    if (ftpItem.IsLinked || ftpItem.FileName.Trim() == "." || ftpItem.FileName.Trim() == "..")
                        continue;

                    //Only plain names from the listing map to entries inside the local directory
                    if (!IsPlainFileName(ftpItem.FileName))
                    {
                        Logger.Log(" Skipped: " + ftpItem.FileName + " (not a plain file name)");
                        continue;
                    }

                    //Check if we need to go into a subdirectory
                    if (ftpItem.IsDirectory && subDirectories)
                    {
                        bool skippedDir = true;

                        if ((filter != null) && (filter is List<string>))
                        {
                            foreach (string p in (List<string>)filter)
                            {
                                if (FileMeetsPattern(ftpItem, p, false))
                                {
                                    skippedDir = false;
                                    break;
                                }
                            }
                        }

                        if (skippedDir)
                            size += GetRemoteDirectorySizeForDownload(ftpItem.FileName, localPath, true, mode, filter);
                    }
                    else
                    {
                        //Except if we're syncing, copy files
                        bool accepted = false;
                        switch (mode)
                        {
                            case DirectoryTransferModes.Normal:
                                accepted = true;
                                break;

                            case DirectoryTransferModes.Sync:
                            case DirectoryTransferModes.SyncWithDelete:

                                // Sync rules: no filter means send when changed; a string filter
                                // must match and the file must have changed; with a list, no
                                // pattern may match and the file must have changed. A string
                                // filter that does not match falls through and rejects the file.
                                if ((filter == null) && FileChanged(localPath, ftpItem))
                                    accepted = true;
                                else if ((filter != null) && (filter is string) && FileMeetsPattern(ftpItem, filter, true) && FileChanged(localPath, ftpItem))
                                    accepted = true;
                                else if ((filter != null) && (filter is List<string>))
                                {
                                    accepted = true;
                                    foreach (string p in (List<string>)filter)
                                    {
                                        if (FileMeetsPattern(ftpItem, p, false))
                                        {
                                            accepted = false;
                                            break;
                                        }
                                    }

                                    accepted = accepted && FileChanged(localPath, ftpItem);
                                }

                                break;

                            case DirectoryTransferModes.Pattern:
                                // Pattern mode treats the filter's ToString as one wildcard that
                                // the file name must match.
                                accepted = FileMeetsPattern(ftpItem, filter, true);
                                break;

                            case DirectoryTransferModes.Regex:
                                accepted = ((Regex)filter).IsMatch(ftpItem.FileName);
                                if (!accepted) Logger.Log(" Skipped: " + ftpItem.FileName + " (does not match Regex)");
                                break;

                            case DirectoryTransferModes.DateRange:
                                accepted = ((DateRange)filter).isIn(ftpItem.Modified);
                                if (!accepted) Logger.Log(" Skipped: " + ftpItem.FileName + " (not in date range)");
                                break;

                            case DirectoryTransferModes.ByteSize:
                                accepted = ((ByteRange)filter).isIn(ftpItem.SizeInBytes);
                                if (!accepted) Logger.Log(" Skipped: " + ftpItem.FileName + " (not in size range)");
                                break;
                        }

                        //Check if we can overwrite an existing file
                        if (accepted && File.Exists(localPath + ftpItem.FileName))
                        {
                            // With OverwriteFiles off, an existing local file of the same length
                            // is skipped; a different length still goes.
                            if (!OverwriteFiles && (new FileInfo(localPath + ftpItem.FileName).Length == ftpItem.SizeInBytes))
                            {
                                accepted = false;
                                Logger.Log(" Skipped: " + ftpItem.FileName + " (not overwriting files)");
                            }

                            // The read-only check runs after the overwrite check: with
                            // OverwriteReadOnlyFiles on, the file is made writable and deleted,
                            // and accepted becomes true even if the previous check had skipped it.
                            if ((File.GetAttributes(localPath + ftpItem.FileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                            {
                                if (OverwriteReadOnlyFiles)
                                {
                                    Util.MakeWritable(localPath + ftpItem.FileName);
                                    File.Delete(localPath + ftpItem.FileName);
                                    accepted = true;
                                }
                                else
                                {
                                    accepted = false;
                                    Logger.Log(" Skipped: " + ftpItem.FileName + " (not overwriting read only files)");
                                }
                            }
                        }

                        if (accepted)
                        {
                            size += ftpItem.SizeInBytes;
                            TransferInfo nextInfo = new TransferInfo();
                            nextInfo.Dest = localPath;
                            nextInfo.FileInfo = ftpItem;
                            nextInfo.Source = CurrentDirectory;
                            FilesToTransfer.Add(nextInfo);
                            FileCount++;
                            // The local folder is created only once a file in it is accepted,
                            // except in SyncWithDelete, which created it already.
                            if (!Directory.Exists(localPath))
                                Directory.CreateDirectory(localPath);
                        }
                        else
                        {
                            BytesSkipped += ftpItem.SizeInBytes;
                            SkippedFiles++;
                        }
                    }
                }

                return size;
            }
            catch (Exception ex)
            {
                // On a lost connection, a successful ReconnectRetryLoop restarts this call from
                // the saved directory and original local path; any other error, or a failed
                // reconnect, goes to ExceptionHandler and is rethrown.
                if (IsConnectionLostException(ex))
                {
                    if (ReconnectRetryLoop())
                    {
                        CurrentDirectory = oldDirectory;
                        return GetRemoteDirectorySizeForDownload(ftpDirectory, oldLocalPath, subDirectories, mode, filter);
                    }
                }
                ExceptionHandler(ex);
                throw;
            }
            finally
            {
                // Runs after both the normal return and the retry's return, putting back the
                // directory, implicit setting and busy flag the caller had.
                CurrentDirectory = oldDirectory;
                ImplicitConnection = oldImp;
                DisconnectImplicit();
                IsBusy = busy;
            }
        }

        /// <summary>
        /// Accepts only a bare name: "a.txt" passes, while "sub/a.txt" fails because GetFileName
        /// returns "a.txt", and null, blank, "." or ".." also fail.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;

            string trimmed = name.Trim();
            if (trimmed.Length == 0 || trimmed == "." || trimmed == "..")
                return false;

            return Path.GetFileName(name) == name && !Path.IsPathRooted(name);
        }

        private bool FileMeetsPattern(FTPFileInfo item, object filter, bool skipOnMatch)
        {
            // Builds a new case-insensitive regex from the wildcard on each call; the filter
            // object's ToString is used, so callers pass a string pattern.
            Regex NewPath = new Regex(WildcardToRegex(filter.ToString()), RegexOptions.IgnoreCase | RegexOptions.Compiled);
            bool matches = NewPath.IsMatch(item.FileName);

            if (!matches)
            {
                // Only the log wording depends on skipOnMatch; the returned value is just whether
                // the name matched.
                if (skipOnMatch)
                    Logger.Log(" Skipped: " + item.FileName + " (does not match file pattern)");
                else
                    Logger.Log(" Excluded: " + item.FileName + " (file matches file pattern)");
            }
            return matches;
        }

        /// <summary>
        /// Compares a remote entry with its local copy under localPath: a missing file, a different
        /// length, or a remote time more than 60 s later counts as changed.
        /// </summary>
        private bool FileChanged(string localPath, FTPFileInfo item)
        {
            bool changed = false;
            string localFilePath = localPath + item.FileName;

            if (File.Exists(localFilePath))
            {
                FileInfo local = new FileInfo(localFilePath);

                // For example, local write 09:00:00 and remote 09:00:45 are equal, because
                // 09:00:00 plus 60 s is later; remote 09:01:30 would count as changed.
                if (local.Length != item.SizeInBytes)
                    changed = true;
                else if (local.LastWriteTime.AddSeconds(60) < item.Modified)
                    changed = true;
                else
                    Logger.Log(" Skipped: " + local.Name + " (same file size and no recent modification)");
            }
            else
                changed = true;

            return changed;
        }

        private void PerformSyncDownloadDelete(string localPath, List<FTPFileInfo> ftpFileInfos)
        {
            // Files are pruned before directories; both passes look only at the top level of
            // localPath.
            PerformSyncDownloadDeleteFiles(localPath, ftpFileInfos);
            PerformSyncDownloadDeleteDirectories(localPath, ftpFileInfos);
        }

        private void PerformSyncDownloadDeleteFiles(string localPath, List<FTPFileInfo> ftpFileInfos)
        {
            string[] localFiles = Directory.GetFiles(localPath, "*", SearchOption.TopDirectoryOnly);

            foreach (var localFile in localFiles)
            {
                bool exists = false;
                foreach (var ftpFile in ftpFileInfos)
                {
                    // Local files are kept when a non-directory remote entry has the same name,
                    // ignoring case.
                    if (!ftpFile.IsDirectory && (ftpFile.FileName.ToLower() == Util.ExtractFileName(localFile).ToLower()))
                    {
                        exists = true;
                        break;
                    }
                }
                if (!exists)
                {
                    // Deletes at once inside the scan; an I/O failure here propagates to the
                    // caller.
                    File.Delete(localFile);
                    Logger.Log("Deleted Local File: " + localFile);
                }
            }
        }

        private void PerformSyncDownloadDeleteDirectories(string localPath, List<FTPFileInfo> ftpFileInfos)
        {
            string directorySeparatorChar = Convert.ToString(Util.DirectorySeparatorChar);
            string[] localDirectories = Directory.GetDirectories(localPath, "*", SearchOption.TopDirectoryOnly);

            foreach (var localDirectory in localDirectories)
            {
                bool exists = false;
                foreach (var ftpFile in ftpFileInfos)
                {
                    // Matches by path suffix: "C:\dl\logs" is kept when the remote listing has a
                    // directory named "logs", ignoring case.
                    if (ftpFile.IsDirectory && (localDirectory.ToLower().EndsWith(directorySeparatorChar + ftpFile.FileName.ToLower())))
                    {
                        exists = true;
                        break;
                    }
                }
                if (!exists)
                {
                    // Deletes recursively, so a local directory missing on the server loses all
                    // its contents.
                    Directory.Delete(localDirectory, true);
                    Logger.Log("Deleted Local Directory: " + localDirectory);
                }
            }
        }

        protected void VerifyFtpDirectoryForDownload(string ftpDirectory)
        {
            // A null or empty name falls back to CurrentDirectory before the blank check and the
            // server-side existence check.
            ftpDirectory = string.IsNullOrEmpty(ftpDirectory) ? CurrentDirectory : ftpDirectory;

            if (ftpDirectory.Trim().Length == 0)
                throw new ArgumentException("Argument ftpDirectory is blank and is required");

            if (!DirectoryExists(ftpDirectory))
                throw new IOException(string.Format("FTP Directory {0} does not exist in the current directory {1}", ftpDirectory, CurrentDirectory));
        }

        protected void VerifyLocalDirectoryForDownload(string localDirectory)
        {
            // Whitespace-only paths are rejected before Util.Writable checks access for the
            // current user.
            if (localDirectory.Trim().Length == 0)
                throw new ArgumentException("Argument localDirectory is blank and is required");

            if (!Util.Writable(localDirectory))
                throw new IOException("Local directory " + localDirectory + " is not writable.  Check access rights for the current logged in user.");
        }

        protected void VerifyLocalStreamForDownload(Stream localStream, long restart)
        {
            // Three stream rules: the stream must be writable, the restart offset may not pass its
            // length unless _chunkMode is set, and any offset above 0 needs seeking.
            if (!localStream.CanWrite)
                throw new IOException("Cannot write to localStream");

            if ((restart > localStream.Length) && !_chunkMode)
                throw new IOException(string.Format("Restart {0}, greater than the stream length of {1}", restart, localStream.Length));

            if ((restart > 0) && !(localStream.CanSeek))
                throw new IOException(string.Format("Restart of {0} used and the local stream cannot does not support seeking.", restart));
        }

        protected void VerifyFtpPathForDownload(string ftpFileName, long ftpFileSize, long restart)
        {
            if (string.IsNullOrEmpty(ftpFileName))
                throw new ArgumentException("ftpFileName is blank");

            // Reads the reply to a SIZE command only if SIZE was the last command sent, so the
            // check depends on CachedFileSize having just queried this file; codes other than 213
            // and 223 mean the file is missing, unless NotSupported recognizes the reply text.
            if ((LastFtpCommand.Command == "SIZE") && (LastFtpResponse.Code != 213) && (LastFtpResponse.Code != 223) && !NotSupported(LastFtpResponse.Text))
                throw new IOException(string.Format("File {0} does not exist in the current FTP directory {1}", ftpFileName, CurrentDirectory));

            // For example, a restart of 5000 against a remote size of 4096 fails here; equal
            // values pass.
            if (restart > ftpFileSize)
                throw new IOException(string.Format("The specified restart of {0} is greater than the FTP file size of {1} for file {2}", restart, ftpFileSize, ftpFileName));
        }

        private bool NotSupported(string text)
        {
            // The text is lowercased so the phrase checks ignore case; a reply containing any
            // listed phrase counts as "command not available" and not as a missing file.
            text = text.ToLower();

            if ((text.IndexOf("not supported") >= 0) ||
                (text.IndexOf("not implemented") >= 0) ||
                (text.IndexOf("unsupported") >= 0) ||
                (text.IndexOf("size not valid") >= 0) ||
                (text.IndexOf("denied") >= 0) ||
                (text.IndexOf("rejected") >= 0) ||
                (text.IndexOf("not allowed") >= 0) ||
                (text.IndexOf("syntax error") >= 0) ||
                (text.IndexOf("command unrecognized") >= 0) ||
                (text.IndexOf("not understood") >= 0)
                )
                return true;

            return false;
        }

        /// <summary>
        /// Try to reduce the size command in case the server does not support it
        /// </summary>
        /// <param name="ftpFileName"></param>
        /// <returns></returns>
        protected long CachedFileSize(string ftpFileName)
        {
            // One-entry cache keyed by the current directory and the file name: a repeat request
            // for the same pair returns the stored size with no call to the server, and any change
            // in either key fetches and stores a new size.
            if ((_lastCachedFileSizeDir != CurrentDirectory) ||
                (ftpFileName != _lastCachedFileSizeName))
            {
                _lastCachedFileSizeDir = CurrentDirectory;
                _lastCachedFileSizeName = ftpFileName;
                _lastCachedFileSize = GetFileSize(ftpFileName, true);
            }

            return _lastCachedFileSize;
        }

        #endregion Protected Members
    }
}
