using System;

namespace TortaliaSoftware.NetSFtpLibrary
{
    public partial class SFTP : IDisposable
    {
        #region Upload

        #region Async

        /// <summary>
        /// Upload a .NET Stream
        /// </summary>
        public void UploadStreamAsync(System.IO.Stream localStream, string ftpFileName, long restart)
        {
            // Every public overload first checks that no background transfer is running, but only
            // for calls from outside the class. Overloads that forward to each other count as
            // internal calls, so the forwarded call does not fail on its own caller's check.
            try
            {
                // Throws when a background transfer is already running and this call comes from
                // outside the class. The null custom object is then passed on to the full
                // overload.
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                UploadStreamAsync(localStream, ftpFileName, restart, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Upload a file asynchronously specifying the local file path, ftp file name and remote location
        /// </summary>
        public void UploadFileAsync(string localFilePath, string ftpFileName, long restart, object customObject)
        {
            try
            {
                // The busy and async flags are set before the paths are checked. A validation
                // error below therefore leaves them set, and the method rethrows.
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                IsBusy = true;
                AsyncInProgress = true;

                // Logging happens only for calls from outside the class, so a forwarded overload
                // does not write the same line twice.
                bool internalCall = Common.Util.InternalCall();

                if (!internalCall)
                {
                    // The restart offset is logged only when resuming. With a restart of 0 or less
                    // the log line has just the two paths.
                    if (restart > 0)
                    {
                        _logger.Log($"{nameof(UploadFileAsync)} {localFilePath}, {ftpFileName}, {restart}");
                    }
                    else
                    {
                        _logger.Log($"{nameof(UploadFileAsync)} {localFilePath}, {ftpFileName}");
                    }
                }

                // The restart offset is passed with the local path so the local file can be
                // checked against the point the upload resumes from.
                VerifyLocalFilePathForUpload(localFilePath, restart);
                VerifyFtpPathForUpload(ftpFileName);
                // Progress is cleared after validation, just before the worker starts, so counters
                // from a previous transfer are not reported for this one.
                ClearProgress();
                // CustomObject is shared state on the instance. It is read by the background
                // transfer, so it must be set before BeginInvoke.
                CustomObject = customObject;

                // BeginInvoke runs UploadFile on a thread-pool thread and returns at once. The
                // IAsyncResult is discarded, so this method never sees how the upload ends. Any
                // failure is only reported through the worker's own handling.
                TransferFileDelegate tfd = new TransferFileDelegate(UploadFile);
                // Both the callback and the state are null. Completion is signalled by whatever
                // UploadFile raises, not by the delegate machinery.
                tfd.BeginInvoke(localFilePath, ftpFileName, restart, null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }
        /// <summary>
        /// Upload a file asynchronously specifying the local file path and ftp file name
        /// </summary>
        public void UploadFileAsync(string localFilePath, string ftpFileName, long restart)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                UploadFileAsync(localFilePath, ftpFileName, restart, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        #endregion

        #region Sync

        /// <summary>
        /// Uploads under a name prefixed with the current UTC tick count and returns the name
        /// actually used. The caller needs that return value to find the file again.
        /// </summary>
        public string UploadFileUnique(string localFilePath, string ftpFileName)
        {
            // The busy and implicit-connection states are saved so the finally block can put back
            // exactly what the caller had. This matters when this method is nested inside another
            // busy operation.
            bool busyState = IsBusy;
            IsBusy = true;

            bool implicitState = ImplicitConnection;
            // Implicit connection is switched off for the duration, so the inner UploadFile does
            // not open and close its own connection. The single DisconnectImplicit in the finally
            // block handles that once.
            ImplicitConnection = false;
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());

                _logger.Log($"{nameof(UploadFileUnique)} {localFilePath}, {ftpFileName}");

                VerifyLocalFilePathForUpload(localFilePath, 0);
                VerifyFtpPathForUpload(ftpFileName);

                // From here on, ftpFileName holds the value returned by
                // SetCurrentDirectoryGetFile. That is the name that gets the unique prefix.
                ftpFileName = SetCurrentDirectoryGetFile(ftpFileName);
                // Local directory separators are turned into '/' so the remote name uses forward
                // slashes whatever the local platform.
                ftpFileName = ftpFileName.Replace(System.IO.Path.DirectorySeparatorChar, '/');

                //Create a unique identifier name
                ftpFileName = MakeUniqueName(ftpFileName);

                //Just upload like normal now
                UploadFile(localFilePath, ftpFileName);

                // The caller receives the prefixed name, not the one passed in.
                return ftpFileName;
            }
            catch (Exception ex)
            {
                // After a dropped connection that ReconnectRetryLoop manages to restore, the whole
                // method is run again recursively. The outer finally block still runs after the
                // inner call returns or throws.
                if (IsConnectionLostException(ex) && ReconnectRetryLoop())
                {
                    // The retry passes the current value of ftpFileName. That value may already
                    // have been changed by the steps above.
                    return UploadFileUnique(localFilePath, ftpFileName);
                }
                ExceptionHandler(ex);
                throw;
            }
            finally
            {
                // Restored in the finally block so that success, failure and retry paths all leave
                // the flag as the caller set it.
                ImplicitConnection = implicitState;
                // Called after the flag is restored. Any disconnect decision is therefore based on
                // the caller's setting, not the temporary false.
                DisconnectImplicit();
                // Restores the earlier busy state instead of clearing it. An enclosing operation
                // therefore stays marked busy.
                IsBusy = busyState;
            }
        }

        /// <summary>
        /// Prefixes the name with the UTC tick count, which is in 100 nanosecond units. For
        /// example, "a.txt" at tick 638000000000000000 becomes "[638000000000000000]a.txt". Two
        /// calls within the same tick give the same name.
        /// </summary>
        private string MakeUniqueName(string name)
        {
            // UtcNow is used so the prefix does not depend on the machine's time zone or daylight
            // saving shifts.
            return string.Format("[{0}]{1}", DateTime.UtcNow.Ticks, name);
        }

        #endregion

        #endregion

        #region Download

        #region Async
        /// <summary>
        /// Download an ftp file asynchronously
        /// </summary>
        public void DownloadFileAsync(string localFilePath, string ftpFileName, long restart)
        {
            try
            {
                // This overload logs its own line, including the restart offset. The forwarded
                // call is internal and does not log again.
                if (!Common.Util.InternalCall())
                {
                    _logger.Log($"{nameof(DownloadFileAsync)} {localFilePath}, {ftpFileName}, {restart}");
                }

                // The check is repeated here before forwarding, so an external caller fails fast
                // while a transfer is running.
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                DownloadFileAsync(localFilePath, ftpFileName, restart, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Download a file asynchronously specifying the local file path, ftp file name and remote location
        /// </summary>
        public void DownloadFileAsync(string localFilePath, string ftpFileName, long restart, object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                IsBusy = true;
                AsyncInProgress = true;

                bool internalCall = Common.Util.InternalCall();

                if (!internalCall)
                {
                    if (restart > 0)
                    {
                        _logger.Log($"{nameof(DownloadFileAsync)} {localFilePath}, {ftpFileName}, {restart}");
                    }
                    else
                    {
                        _logger.Log($"{nameof(DownloadFileAsync)} {localFilePath}, {ftpFileName}");
                    }
                }

                //Make sure we are not resuming incorrectly
                long size = CachedFileSize(ftpFileName);
                // The local path is checked together with the restart offset, because resuming
                // needs an existing local file while a fresh download does not.
                VerifyLocalFilePathForDownload(localFilePath, restart);
                // Receives both the cached remote size and the restart offset.
                VerifyFtpPathForDownload(ftpFileName, size, restart);
                ClearProgress();
                CustomObject = customObject;

                // DownloadFile runs on a thread-pool thread. This call returns as soon as
                // validation has passed.
                TransferFileDelegate tfd = new TransferFileDelegate(DownloadFile);
                // The IAsyncResult is discarded, so the outcome of the download is not returned to
                // this caller.
                tfd.BeginInvoke(localFilePath, ftpFileName, restart, null, null);

            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Download an ftp file asynchronously
        /// </summary>
        public void DownloadFileAsync(string localFilePath, string ftpFileName, object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                // CustomObject is set here and set again by the forwarded overload with the same
                // value.
                CustomObject = customObject;
                if (!Common.Util.InternalCall())
                {
                    _logger.Log($"{nameof(DownloadFileAsync)} {localFilePath}, {ftpFileName}");
                }

                // A restart of 0 means a fresh download that overwrites the local file.
                DownloadFileAsync(localFilePath, ftpFileName, 0, customObject);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Download a .NET Stream
        /// </summary>
        public void DownloadStreamAsync(System.IO.Stream localStream, string ftpFileName, long restart)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                DownloadStreamAsync(localStream, ftpFileName, restart, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Download a .NET Stream
        /// </summary>
        public void DownloadStreamAsync(System.IO.Stream localStream, string ftpFileName, long restart, object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                IsBusy = true;
                AsyncInProgress = true;

                bool internalCall = Common.Util.InternalCall();

                if (!internalCall)
                {
                    if (restart > 0)
                    {
                        _logger.Log($"{nameof(DownloadStreamAsync)} {ftpFileName}, {restart}");
                    }
                    else
                    {
                        _logger.Log($"{nameof(DownloadStreamAsync)} {ftpFileName}");
                    }
                }

                // The remote size is fetched before the stream check, for the same resume
                // validation used for file downloads.
                long size = CachedFileSize(ftpFileName);
                // The stream, not a path, is checked against the restart offset.
                VerifyLocalStreamForDownload(localStream, restart);
                VerifyFtpPathForDownload(ftpFileName, size, restart);
                ClearProgress();
                CustomObject = customObject;

                // DownloadStream runs on a thread-pool thread. The caller must keep the stream
                // open and must not use it until the transfer has finished.
                TransferStreamDelegate tsd = new TransferStreamDelegate(DownloadStream);
                tsd.BeginInvoke(localStream, ftpFileName, restart, null, null);

            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Download a .NET Stream
        /// </summary>
        public void DownloadStreamAsync(System.IO.Stream localStream, string ftpFileName)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());

                if (!Common.Util.InternalCall())
                {
                    _logger.Log($"{nameof(DownloadStreamAsync)} {ftpFileName}");
                }

                // A restart of 0 with a null custom object means a full download into the stream.
                DownloadStreamAsync(localStream, ftpFileName, 0, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Download a .NET Stream
        /// </summary>
        public void DownloadStreamAsync(System.IO.Stream localStream, string ftpFileName, object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                CustomObject = customObject;

                if (!Common.Util.InternalCall())
                {
                    _logger.Log($"{nameof(DownloadStreamAsync)} {ftpFileName}");
                }

                DownloadStreamAsync(localStream, ftpFileName, 0, customObject);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Resume an ftp file download that was disconnected.  If not sure the file exists or is all 
        /// there call ResumeDownload asynchronously specifying the local file path and ftp file name
        /// </summary>
        public void ResumeDownloadFileAsync(string localFilePath, string ftpFileName)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());

                if (!Common.Util.InternalCall())
                {
                    _logger.Log($"ResumeDownloadAsync {localFilePath}, {ftpFileName}");
                }

                ResumeDownloadFileAsync(localFilePath, ftpFileName, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Resume an ftp file download that was disconnected.  If not sure the file exists or is all 
        /// there call ResumeDownload asynchronously specifying the local file path, ftp file name and remote location
        /// </summary>
        public void ResumeDownloadFileAsync(string localFilePath, string ftpFileName, object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                CustomObject = customObject;

                if (!Common.Util.InternalCall())
                {
                    _logger.Log($"ResumeDownloadAsync {localFilePath}, {ftpFileName}");
                }

                // When the local file exists, its current length becomes the restart offset. For
                // example, a 4096 byte partial file resumes at byte 4096.
                if (System.IO.File.Exists(localFilePath))
                {
                    // The existing bytes are trusted as a prefix of the remote file. Only the rest
                    // is fetched.
                    DownloadFileAsync(localFilePath, ftpFileName, GetLocalFileSize(localFilePath), customObject);
                }
                else
                {
                    // Without a local file this is a plain download from byte 0.
                    DownloadFileAsync(localFilePath, ftpFileName, customObject);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }
        #endregion

        #region Sync

        /// <summary>
        /// Resume an ftp file download that was disconnected. Use in situations where the FTP file may
        /// have been deleted or if just to resume a download without the extra file size checking. If not
        /// sure the file exists or is all there call ResumeDownload specifying the local file path and ftp file name
        /// </summary>
        public void ResumeDownloadFile(string localFilePath, string ftpFileName)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());

                if (!Common.Util.InternalCall())
                {
                    _logger.Log($"{nameof(ResumeDownloadFile)} {localFilePath}, {ftpFileName}");
                }

                // The synchronous version uses the same rule: the length of the existing file is
                // the restart offset, and a missing file means starting from 0.
                if (System.IO.File.Exists(localFilePath))
                {
                    DownloadFile(localFilePath, ftpFileName, GetLocalFileSize(localFilePath));
                }
                else
                {
                    DownloadFile(localFilePath, ftpFileName);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Download an ftp file into a .NET Stream
        /// </summary>
        public void DownloadStream(System.IO.Stream localStream, string ftpFileName)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());

                //Log the call
                if (!Common.Util.InternalCall())
                {
                    _logger.Log($"{nameof(DownloadStream)} {ftpFileName}");
                }

                // A restart of 0 here downloads the whole file into the stream.
                DownloadStream(localStream, ftpFileName, 0, -1L, false);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Download an ftp file into a .NET Stream
        /// </summary>
        public void DownloadStream(System.IO.Stream localStream, string ftpFileName, long restart)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());

                //Log the call
                if (!Common.Util.InternalCall())
                {
                    _logger.Log($"{nameof(DownloadStream)} {ftpFileName}");
                }

                // A fresh RetryInfo records everything needed to repeat this transfer. A later
                // reconnect can resume the stream from the same directory, file and offset.
                RetryInfo = new RetryInfo(this);
                // The current directory is captured now, because a relative ftpFileName only means
                // the same file from this directory.
                RetryInfo.CurrentDirectory = CurrentDirectory;
                RetryInfo.LocalStream = localStream;
                RetryInfo.FtpLocation = ftpFileName;
                // The offset stored is the caller's original restart value.
                RetryInfo.RestartOffset = restart;
                RetryInfo.Action = RetryAction.DownloadStream;

                DownloadStream(localStream, ftpFileName, restart, -1L, false);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Resume an ftp file download into a .NET Stream that was disconnected
        /// </summary>
        public void ResumeDownloadStream(System.IO.Stream localStream, string ftpFileName)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                _logger.Log($"{nameof(ResumeDownloadStream)} {ftpFileName}");
                // The stream's current Length is used as the resume point. The stream must
                // therefore support Length, and its existing contents must be the start of the
                // remote file.
                DownloadStream(localStream, ftpFileName, localStream.Length);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Download an ftp file asynchronously.  Overwrites the local file.
        /// </summary>
        public void DownloadFileAsync(string localFilePath, string ftpFileName)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());

                if (!Common.Util.InternalCall())
                {
                    _logger.Log($"{nameof(DownloadFileAsync)} {localFilePath}, {ftpFileName}");
                }

                // A restart of 0 overwrites the local file rather than appending to it.
                DownloadFileAsync(localFilePath, ftpFileName, 0, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Download an ftp file.  Overwrites the local file.
        /// </summary>
        public void DownloadFile(string localFilePath, string ftpFileName)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());

                if (!Common.Util.InternalCall())
                {
                    _logger.Log($"{nameof(DownloadFile)} {localFilePath}, {ftpFileName}");
                }

                // A restart of 0 overwrites the local file.
                DownloadFile(localFilePath, ftpFileName, 0);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        #endregion
        #endregion

        #region Synchronize

        #region Async

        /// <summary>
        /// Synchronizes a directory only locally, deleting local files and subdirectories that do not exist in the FTP directory.
        /// Passes a List of String with files and directories to exclude.
        /// </summary>
        public void SynchronizeDownloadWithDeleteAsync(string localDirectory, string ftpDirectory, bool subDirectories, object customObject,
            System.Collections.Generic.List<string> filesAndDirectoriesToExclude)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                IsBusy = true;
                AsyncInProgress = true;
                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyLocalDirectoryForDownloadWithDelete(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);
                CustomObject = customObject;
                // DownloadDirectory runs in the background in SyncWithDelete mode. Local files and
                // folders missing on the server are removed, apart from the names in the exclusion
                // list.
                TransferDirectoryDelegate tdd = new TransferDirectoryDelegate(DownloadDirectory);
                // The exclusion list is passed where other modes pass a pattern, regex or range.
                // It reaches the worker as that extra argument.
                tdd.BeginInvoke(localDirectory, ftpDirectory, subDirectories, DirectoryTransferModes.SyncWithDelete, filesAndDirectoriesToExclude,
                    null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Syncronizes a directory only locally. The ftp directory is what the Client should look like afterwards.  A 
        /// custom object can be passed in for the async call back.
        /// </summary>
        public void SynchronizeDownloadAsync(string localDirectory, string ftpDirectory, object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                IsBusy = true;
                AsyncInProgress = true;
                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);
                CustomObject = customObject;
                TransferDirectoryDelegate tdd = new TransferDirectoryDelegate(DownloadDirectory);
                // Sync mode always includes subdirectories in this overload.
                tdd.BeginInvoke(localDirectory, ftpDirectory, true, DirectoryTransferModes.Sync, null, null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Syncronizes a directory only locally. The ftp directory is what the Client should look like afterwards.
        /// Deletes files and subdirectories locally if they do not exist in the FTP directory.
        /// </summary>
        public void SynchronizeDownloadWithDeleteAsync(string localDirectory, string ftpDirectory, object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                IsBusy = true;
                AsyncInProgress = true;
                VerifyLocalDirectoryForDownload(localDirectory);
                // The delete variants run an extra check on the local directory before anything
                // can be removed from it.
                VerifyLocalDirectoryForDownloadWithDelete(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);
                CustomObject = customObject;
                TransferDirectoryDelegate tdd = new TransferDirectoryDelegate(DownloadDirectory);
                // SyncWithDelete with subdirectories.
                tdd.BeginInvoke(localDirectory, ftpDirectory, true, DirectoryTransferModes.SyncWithDelete, null, null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Syncronizes a directory only locally. The ftp directory is what the Client should look like afterwards.
        /// </summary>
        public void SynchronizeDownloadAsync(string localDirectory, string ftpDirectory)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                SynchronizeDownloadAsync(localDirectory, ftpDirectory, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Syncronizes a directory only locally. The ftp directory is what the Client should look like afterwards.  Deletes
        /// files and subdirectories locally if they do not exist in the FTP directory
        /// </summary>
        public void SynchronizeDownloadWithDeleteAsync(string localDirectory, string ftpDirectory)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                SynchronizeDownloadWithDeleteAsync(localDirectory, ftpDirectory, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        #endregion

        #region Sync

        /// <summary>
        /// Syncronizes a directory including sub directories only locally. The ftp directory is what the Client
        /// should look like afterwards.
        /// </summary>
        /// <returns>List of TransferInfo objects with information about each file and directory that was downloaded</returns>
        public System.Collections.Generic.List<TransferInfo> SynchronizeDownload(string localDirectory, string ftpDirectory)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                IsBusy = true;
                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);
                // Sync mode includes subdirectories and uses no filter argument.
                return DownloadDirectory(localDirectory, ftpDirectory, true, DirectoryTransferModes.Sync, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
            finally
            {
                // IsBusy is cleared, not restored, once the synchronous transfer ends, whether it
                // succeeded or failed.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Syncronizes a directory including sub directories only locally. Deletes local files and subdirectories
        /// that do not exist in the FTP directory. The ftp directory is what the local directory should look like afterwards.
        /// </summary>
        /// <returns>List of TransferInfo objects with information about each file and directory that was downloaded</returns>
        public System.Collections.Generic.List<TransferInfo> SynchronizeDownloadWithDelete(string localDirectory, string ftpDirectory)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                IsBusy = true;
                VerifyLocalDirectoryForDownload(localDirectory);
                // An extra check runs on the local directory before the delete mode can remove
                // files.
                VerifyLocalDirectoryForDownloadWithDelete(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);
                return DownloadDirectory(localDirectory, ftpDirectory, true,
                    DirectoryTransferModes.SyncWithDelete, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Syncronizes a directory possibly including sub directories only locally. Only overwrites
        /// local files if they have a new date/time.  The ftp directory is what the Client look like
        /// afterwards.
        /// </summary>
        /// <returns>List of TransferInfo objects with information about each file and directory that was downloaded</returns>
        public System.Collections.Generic.List<TransferInfo> SynchronizeDownload(string localDirectory, string ftpDirectory,
            bool subDirectories)
        {
            return SynchronizeDownload(localDirectory, ftpDirectory, subDirectories, null);
        }

        /// <summary>
        /// Syncronizes a directory possibly including sub directories only locally. Only overwrites
        /// local files if they have a new date/time. The ftp directory is what the Client look like
        /// afterwards. Can use a wild card pattern like *.config to only download .config files
        /// </summary>
        /// <returns>List of TransferInfo objects with information about each file and directory that was downloaded</returns>
        public System.Collections.Generic.List<TransferInfo> SynchronizeDownload(string localDirectory, string ftpDirectory,
            bool subDirectories, string wildCardPattern)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                IsBusy = true;
                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);
                // The wildcard pattern goes through as the filter for Sync mode. A null pattern is
                // allowed by the overload above.
                return DownloadDirectory(localDirectory, ftpDirectory, subDirectories, DirectoryTransferModes.Sync,
                    wildCardPattern);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Syncronizes a directory possibly including sub directories only locally. Only overwrites local files
        /// if they have a new date/time. Deletes local files and subdirectories that do not exist in the FTP directory to 
        /// clone the FTP directory. The ftp directory is what the local directory should look like afterwards.
        /// </summary>
        /// <returns>List of TransferInfo objects with information about each file and directory that was downloaded</returns>
        public System.Collections.Generic.List<TransferInfo> SynchronizeDownloadWithDelete(string localDirectory,
            string ftpDirectory, bool subDirectories)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                IsBusy = true;
                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyLocalDirectoryForDownloadWithDelete(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);
                return DownloadDirectory(localDirectory, ftpDirectory, subDirectories,
                    DirectoryTransferModes.SyncWithDelete, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Synchronizes a directory possibly including sub directories only locally. Only overwrites
        /// local files if they have a new date/time.  The ftp directory is what the Client look like
        /// afterwards.
        /// </summary>
        public void SynchronizeDownloadAsync(string localDirectory, string ftpDirectory, bool subDirectories,
            object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                IsBusy = true;
                AsyncInProgress = true;
                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);
                CustomObject = customObject;
                TransferDirectoryDelegate tdd = new TransferDirectoryDelegate(DownloadDirectory);
                tdd.BeginInvoke(localDirectory, ftpDirectory, subDirectories, DirectoryTransferModes.Sync, null, null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Synchronizes a directory possibly including sub directories only locally. Only overwrites
        /// local files if they have a new date/time. Deletes local files and subdirectories that do not exist in the FTP directory to 
        /// clone the FTP directory. The ftp directory is what the local directory should look like afterwards.
        /// </summary>
        public void SynchronizeDownloadWithDeleteAsync(string localDirectory, string ftpDirectory, bool subDirectories, object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                IsBusy = true;
                AsyncInProgress = true;
                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyLocalDirectoryForDownloadWithDelete(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);
                CustomObject = customObject;
                TransferDirectoryDelegate tdd = new TransferDirectoryDelegate(DownloadDirectory);
                tdd.BeginInvoke(localDirectory, ftpDirectory, subDirectories, DirectoryTransferModes.SyncWithDelete, null, null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Synchronizes a directory possibly including sub directories only locally. Only overwrites
        /// local files if they have a new date/time. The ftp directory is what the Client look like
        /// afterwards.
        /// </summary>
        public void SynchronizeDownloadAsync(string localDirectory, string ftpDirectory, bool subDirectories)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                SynchronizeDownloadAsync(localDirectory, ftpDirectory, subDirectories, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Synchronizes a directory possibly including sub directories only locally. Only overwrites
        /// local files if they have a new date/time. Deletes local files and subdirectories that do not exist in the FTP directory to 
        /// clone the FTP directory. The ftp directory is what the local directory should look like afterwards
        /// </summary>
        public void SynchronizeDownloadWithDeleteAsync(string localDirectory, string ftpDirectory, bool subDirectories)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                SynchronizeDownloadWithDeleteAsync(localDirectory, ftpDirectory, subDirectories, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        #endregion

        #endregion

        #region Download Directory

        #region Sync

        /// <summary>
        /// Downloads/clones all files and subdirectories from the ftp directory in the local directory.  If subdirectories is false 
        /// then only the top level directory is downloaded.  Only sub-directories and files matching the wildCardPattern are downloaded.
        /// </summary>
        /// <returns>List of TransferInfo objects with information about each file and directory that was downloaded</returns>
        public System.Collections.Generic.List<TransferInfo> DownloadDirectory(string localDirectory, string ftpDirectory,
            bool subDirectories, string wildCardPattern)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                IsBusy = true;
                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);
                // Pattern mode, with the wildcard as the filter argument.
                return DownloadDirectory(localDirectory, ftpDirectory, subDirectories, DirectoryTransferModes.Pattern, wildCardPattern);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
            finally
            {
                IsBusy = false;
            }

        }

        #endregion

        #region Async

        /// <summary>
        /// Starts a new thread that downloads all files and directories from the ftp directory into the local directory.  If subdirectories 
        /// is false then only files in the main directory are downloaded.  Only sub-directories and files matching the wildCardPattern are downloaded.  A customer object 
        /// can be passed to the thread to be included in the events raised by the thread.
        /// </summary>
        public void DownloadDirectoryAsync(string localDirectory, string ftpDirectory, bool subDirectories,
            string wildCardPattern, object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                IsBusy = true;
                AsyncInProgress = true;
                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);
                // Progress is cleared before the background directory transfer starts, so its
                // totals begin from zero.
                ClearProgress();
                CustomObject = customObject;

                TransferDirectoryDelegate tdd = new TransferDirectoryDelegate(DownloadDirectory);
                tdd.BeginInvoke(localDirectory, ftpDirectory, subDirectories, DirectoryTransferModes.Pattern, wildCardPattern, null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Starts a new thread that downloads all files and directories from the ftp directory into the local directory.  If subdirectories 
        /// is false then only files in the main directory are downloaded.  Only sub-directories and files matching the wildCardPattern are downloaded.  
        /// </summary>
        public void DownloadDirectoryAsync(string localDirectory, string ftpDirectory, bool subDirectories, string wildCardPattern)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                DownloadDirectoryAsync(localDirectory, ftpDirectory, subDirectories, wildCardPattern, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        #endregion

        #endregion

        #region Download Directory Regular Expression

        #region Sync

        /// <summary>
        /// Downloads/clones all files and subdirectories from the ftp directory in the local directory.  If subdirectories is false 
        /// then only the top level directory is downloaded.  
        /// A regular expression can be used to limit the files that match.  "Aggressive" matching is used.
        /// </summary>
        /// <returns>List of TransferInfo objects with information about each file and directory that was downloaded</returns>
        public System.Collections.Generic.List<TransferInfo> DownloadDirectory(string localDirectory, string ftpDirectory,
            bool subDirectories, System.Text.RegularExpressions.Regex regularExpression)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                IsBusy = true;
                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);
                // The Regex object itself is passed as the filter argument in Regex mode.
                return DownloadDirectory(localDirectory, ftpDirectory, subDirectories, DirectoryTransferModes.Regex, regularExpression);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
            finally
            {
                IsBusy = false;
            }

        }

        #endregion

        #region Async

        /// <summary>
        /// Starts a new thread that downloads all files and directories from the ftp directory into the local directory.  If subdirectories 
        /// is false then only files in the main directory are downloaded.  A regular expression can be used to limit the files that match.  "Aggressive"
        /// matching is used.  A customer object can be passed to the thread to be included in the events raised by the thread.
        /// </summary>
        public void DownloadDirectoryAsync(string localDirectory, string ftpDirectory, bool subDirectories,
            System.Text.RegularExpressions.Regex regularExpression, object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                IsBusy = true;
                AsyncInProgress = true;
                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);
                // Progress is cleared before the background transfer so its totals begin from
                // zero.
                ClearProgress();
                CustomObject = customObject;

                TransferDirectoryDelegate tdd = new TransferDirectoryDelegate(DownloadDirectory);
                tdd.BeginInvoke(localDirectory, ftpDirectory, subDirectories, DirectoryTransferModes.Regex, regularExpression, null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Starts a new thread that downloads all files and directories from the ftp directory into the local directory.  If subdirectories 
        /// is false then only files in the main directory are downloaded.  A regular expression can be used to limit the files that match.  
        /// "Aggressive" matching is used.
        /// </summary>
        public void DownloadDirectoryAsync(string localDirectory, string ftpDirectory, bool subDirectories,
            System.Text.RegularExpressions.Regex regularExpression)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                DownloadDirectoryAsync(localDirectory, ftpDirectory, subDirectories, regularExpression, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        #endregion

        #endregion

        #region Download Directory

        #region Async

        /// <summary>
        /// Starts a new thread that downloads all files and directories from the ftp directory into the local directory.  A customer
        /// object can be passed to the thread to be included in the events raised by the thread.
        /// </summary>
        public void DownloadDirectoryAsync(string localDirectory, string ftpDirectory, object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                IsBusy = true;
                AsyncInProgress = true;
                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);
                ClearProgress();
                CustomObject = customObject;

                TransferDirectoryDelegate tdd = new TransferDirectoryDelegate(DownloadDirectory);
                // Normal mode takes no filter argument.
                tdd.BeginInvoke(localDirectory, ftpDirectory, true, DirectoryTransferModes.Normal, null, null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        #endregion
        #endregion

        #region Download Directory DateTime

        #region Async

        /// <summary>
        /// Asynchronously downloads files from the FTP directory only between the start and end date. Set subdirectories to false to only check the ftp directory and not 
        /// its subdirectories.
        /// </summary>
        public void DownloadDirectoryAsync(string localDirectory, string ftpDirectory, bool subDirectories, DateTime startDate, DateTime endDate)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                DownloadDirectoryAsync(localDirectory, ftpDirectory, subDirectories, startDate, endDate, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        #endregion

        #region Sync

        /// <summary>
        /// Downloads the files from an ftp directory only between the start and end date. Set subdirectories to false to only check the ftp directory and not 
        /// its subdirectories.
        /// </summary>
        /// <returns>List of TransferInfo objects with information about each file and directory that was downloaded</returns>
        public System.Collections.Generic.List<TransferInfo> DownloadDirectory(string localDirectory, string ftpDirectory,
            bool subDirectories, DateTime startDate, DateTime endDate)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                IsBusy = true;
                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);
                // The two dates are wrapped in a DateRange object that acts as the filter in
                // DateRange mode.
                return DownloadDirectory(localDirectory, ftpDirectory, subDirectories, DirectoryTransferModes.DateRange,
                    new DateRange(startDate, endDate));
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion
        #endregion

        #region Download Directory Async

        /// <summary>
        /// Asynchronously downloads all the files and subdirectories from an ftp directory to a local directory. Info of each file transferred available in the async callback.
        /// </summary>
        public void DownloadDirectoryAsync(string localDirectory, string ftpDirectory)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                DownloadDirectoryAsync(localDirectory, ftpDirectory, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        #endregion

        #region Download Directory Sync

        /// <summary>
        /// Downloads all the files and subdirectories from an ftp directory to a local directory.
        /// </summary>
        /// <returns>List of TransferInfo objects with information about each file and directory that was downloaded</returns>
        public System.Collections.Generic.List<TransferInfo> DownloadDirectory(string localDirectory, string ftpDirectory)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                IsBusy = true;
                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);
                return DownloadDirectory(localDirectory, ftpDirectory, true, DirectoryTransferModes.Normal, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion

        #region DownloadDirectory Byte Size

        #region Sync

        /// <summary>
        /// Downloads all the files and subdirectories from an ftp directory to a local directory that are between the min and max file sizes in bytes.
        /// </summary>
        /// <returns>List of TransferInfo objects with information about each file and directory that was downloaded</returns>
        public System.Collections.Generic.List<TransferInfo> DownloadDirectory(string localDirectory, string ftpDirectory,
            bool subDirectories, int minSizeInBytes, int maxSizeInBytes)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                IsBusy = true;
                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);
                // The sizes are ints, so the bounds cannot exceed 2,147,483,647 bytes, about 2 GB.
                // They are wrapped in a ByteRange object that acts as the filter.
                return DownloadDirectory(localDirectory, ftpDirectory, subDirectories, DirectoryTransferModes.ByteSize,
                    new ByteRange(minSizeInBytes, maxSizeInBytes));
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion

        #region Async

        /// <summary>
        /// Asynchronously downloads all the files and subdirectories from an ftp directory to a local directory that are between the min and max file sizes in bytes. Info of each file transferred available in the async callback.
        /// </summary>
        public void DownloadDirectoryAsync(string localDirectory, string ftpDirectory, bool subDirectories,
            int minSizeInBytes, int maxSizeInBytes)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                DownloadDirectoryAsync(localDirectory, ftpDirectory, subDirectories, minSizeInBytes, maxSizeInBytes, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Asynchronously downloads all the files and subdirectories from an ftp directory to a local directory that are between the min and max file sizes in bytes. Info of each file transferred available in the async callback.
        /// </summary>
        public void DownloadDirectoryAsync(string localDirectory, string ftpDirectory, bool subDirectories, int minSizeInBytes, int maxSizeInBytes,
            object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                IsBusy = true;
                AsyncInProgress = true;
                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);
                ClearProgress();
                CustomObject = customObject;

                TransferDirectoryDelegate tdd = new TransferDirectoryDelegate(DownloadDirectory);
                // A new ByteRange is built for each call and handed to the worker thread, so later
                // calls do not share it.
                tdd.BeginInvoke(localDirectory, ftpDirectory, subDirectories, DirectoryTransferModes.ByteSize,
                    new ByteRange(minSizeInBytes, maxSizeInBytes), null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        #endregion

        #endregion

        #region Download Directory DateTime

        #region Async

        /// <summary>
        /// Asynchronously downloads the files and subdirectories from an ftp directory to a local directory only between the start and end date. Info of each file transferred available in the async callback.
        /// </summary>
        public void DownloadDirectoryAsync(string localDirectory, string ftpDirectory, bool subDirectories,
            DateTime startDate, DateTime endDate, object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Common.Util.InternalCall());
                IsBusy = true;
                AsyncInProgress = true;
                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);
                ClearProgress();
                CustomObject = customObject;

                TransferDirectoryDelegate tdd = new TransferDirectoryDelegate(DownloadDirectory);
                // A new DateRange is built for each call and handed to the worker thread.
                tdd.BeginInvoke(localDirectory, ftpDirectory, subDirectories, DirectoryTransferModes.DateRange,
                    new DateRange(startDate, endDate), null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        #endregion

        #endregion
    }
}
