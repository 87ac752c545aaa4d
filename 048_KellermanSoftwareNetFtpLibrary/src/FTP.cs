using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text.RegularExpressions;
using KellermanSoftware.Common;

namespace KellermanSoftware.NetFtpLibrary

{
    /// <summary>
    /// Advanced FTP client with event logging
    /// </summary>
    public partial class FTP : IDisposable
    {
        #region Public Methods

        /// <summary>
        /// Uploads a stream and gives progress along with a user state
        /// </summary>
        public void UploadStreamAsync(Stream localStream, string ftpFileName, long restart,
            object customObject)
        {
            // Only one background transfer may run at a time. The guard is checked before
            // AsyncInProgress is set below, so a rejected call leaves the flags of the running
            // transfer untouched.
            try
            {
                

                // Calls for which Util.InternalCall() is true skip this guard. That lets a wrapper
                // overload that has already passed the check forward to this method without
                // tripping over its own flag.
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                // Both flags are raised before validation, so they are already set while the
                // checks below run.
                IsBusy = true;
                AsyncInProgress = true;

                // The log entry is written only for outside calls, so a wrapper overload that has
                // already logged does not produce a second line for the same request.
                if (!Util.InternalCall())
                {
                    // The restart offset is logged only when it is positive. A restart of 0 means
                    // the transfer starts from the beginning.
                    if (restart > 0)
                    {
                        Logger.Log($"UploadStreamAsync {ftpFileName}, {restart}");
                    }
                    else
                    {
                        Logger.Log($"UploadStreamAsync {ftpFileName}");
                    }
                }

                // Validation runs on the calling thread, so a bad stream or path throws here to
                // the caller instead of failing silently on the background thread.
                VerifyLocalStreamForUpload(localStream, restart);
                VerifyFtpPathForUpload(ftpFileName);

                //Reset any old progress
                ClearProgress();

                // The custom object is kept on the instance rather than passed to the worker. A
                // later async call replaces it.
                CustomObject = customObject;

                var t = new TransferStreamDelegate(UploadStream);

                // No callback or state is passed, so completion is not reported through the async
                // result. Exceptions raised inside UploadStream never reach the catch block below.
                t.BeginInvoke(localStream, ftpFileName, restart, null, null);
            }
            catch (Exception ex)
            {
                // ExceptionHandler runs first, then the original exception is rethrown with its
                // stack trace intact.
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Uploads a stream asynchronously
        /// </summary>
        public void UploadStreamAsync(Stream localStream, string ftpFileName, long restart)
        {
            // This overload only supplies a null custom object. The guard is repeated so an
            // outside caller is rejected before any forwarding happens.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                UploadStreamAsync(localStream, ftpFileName, restart, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }

        }

        /// <summary>
        /// Uploads a file and reports progress along with a custom object
        /// </summary>
        public void UploadFileAsync(string localFilePath, string ftpFileName, long restart, object customObject)
        {
            // Same order as the stream upload: guard, raise flags, log, validate, clear progress,
            // then start the worker.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;
                AsyncInProgress = true;

                if (!Util.InternalCall())
                {
                    if (restart > 0)
                    {
                        Logger.Log($"UploadFileAsync {localFilePath}, {ftpFileName}, {restart}");
                    }
                    else
                    {
                        Logger.Log($"UploadFileAsync {localFilePath}, {ftpFileName}");
                    }
                }

                // A restart point is checked against the local file, so an offset beyond the file
                // is rejected before the worker starts.
                VerifyLocalFilePathForUpload(localFilePath, restart);
                VerifyFtpPathForUpload(ftpFileName);

                //Reset any old progress
                ClearProgress();

                CustomObject = customObject;

                var t = new TransferFileDelegate(UploadFile);

                // UploadFile runs on a worker thread with no completion callback. Its failures are
                // not caught here.
                t.BeginInvoke(localFilePath, ftpFileName, restart, null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Uploads a file and reports progress
        /// </summary>
        public void UploadFileAsync(string localFilePath, string ftpFileName, long restart)
        {
            // This overload only forwards with a null custom object.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                UploadFileAsync(localFilePath, ftpFileName, restart, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Uploads a file to the current FTP directory using the local file
        /// name.  The file will uploaded to a unique name if the name already exists.
        /// The method is blocking until the transfer is complete.  Returns the name of
        /// the uploaded file
        /// </summary>
        /// <param name="localFilePath">Local file to upload</param>
        /// <param name="ftpFileName">Name of remote file</param>
        /// <returns></returns>
        public string UploadFileUnique(string localFilePath, string ftpFileName)
        {
            // The caller's busy state is saved and restored in the finally block rather than
            // forced to false. A caller that was already busy stays busy afterwards.
            bool localIsBusy = IsBusy;
            IsBusy = true;

            // Implicit connection handling is turned off for the whole operation, so the
            // FileExists probes and the upload share one connection. The saved value is put back,
            // and DisconnectImplicit runs in the finally block.
            bool localImplicitConnection = ImplicitConnection;
            ImplicitConnection = false;

            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                Logger.Log($"UploadFileUnique {localFilePath}, {ftpFileName}");

                VerifyLocalFilePathForUpload(localFilePath, 0);
                VerifyFtpPathForUpload(ftpFileName);

                // Local separators are converted to the FTP separator first, so a path typed with
                // local separators still splits correctly below.
                ftpFileName = ftpFileName.Replace(Util.DirectorySeparatorChar, FtpDirectorySeparator);

                string unikeName;

                // Only the last separator counts. For example, "a/b/c.txt" gives the directory
                // "a/b" and the name "c.txt".
                int pos = ftpFileName.LastIndexOf(FtpDirectorySeparator);
                if (pos == -1)
                {
                    unikeName = ftpFileName;
                }
                else
                {
                    // Changing CurrentDirectory lets MakeUniqueName probe, and UploadFile write,
                    // using the bare name inside the target folder. The change is not undone
                    // afterwards.
                    CurrentDirectory = ftpFileName.Substring(0, pos);
                    unikeName = ftpFileName.Substring(pos + 1);
                }

                // The uniqueness check runs against the current directory, which was just set
                // above when a path was given.
                unikeName = MakeUniqueName(unikeName);

                UploadFile(localFilePath, unikeName);

                // The returned name has no directory part, even when ftpFileName included one.
                return unikeName;
            }
            catch (Exception ex)
            {
                // After a lost connection, a successful reconnect makes the whole operation run
                // again from the start. The name is recomputed, because a partial upload may now
                // occupy it. The retry receives the already normalised ftpFileName.
                if (IsConnectionLostException(ex) && ReconnectRetryLoop())
                {
                    return UploadFileUnique(localFilePath, ftpFileName);
                }

                // Any other failure, or a reconnect that fails, is reported through
                // ExceptionHandler and rethrown.
                ExceptionHandler(ex);
                throw;
            }
            finally
            {
                // This line and the next must stay in the finally block, so the implicit
                // connection is closed on success, on failure and after a retry.
                ImplicitConnection = localImplicitConnection;
                DisconnectImplicit();

                IsBusy = localIsBusy;
            }

        }

        /// <summary>
        /// Returns a file name that does not yet exist in the current working directory
        /// </summary>
        /// <param name="name">Name of the file</param>
        /// <returns></returns>
        private string MakeUniqueName(string name)
        {
            // Does not already exists, we are all set
            if (!FileExists(name)) return name;

            // A name counts as numbered only when it starts with "[digits]". For example,
            // "[3]a.txt" matches, but "a[3].txt" does not.
            var r = new Regex(@"^(\[)(\d+)(\])");

            var match = r.Match(name);

            if (match.Success)
            {
                // The number is increased by one. For example, "[3]a.txt" becomes "[4]a.txt".
                int nextNumber = int.Parse(match.Groups[2].Value) + 1;

                // Only the leading bracket group is replaced, so brackets elsewhere in the name
                // are kept.
                string newFileName = Regex.Replace(name, @"^\[(\d+)\]", "[" + nextNumber + "]");

                // The call recurses until a free name is found. There is one server FileExists
                // round trip for each name that is already taken.
                return MakeUniqueName(newFileName);
            }

            // The first collision adds the prefix "[0]". For example, "a.txt" becomes "[0]a.txt",
            // then "[1]a.txt", and so on.
            return MakeUniqueName("[0]" + name);
        }
     
        /// <summary>
        /// Downloads a file with the specified restart point and reports progress
        /// </summary>
        /// <param name="localFilePath">Local file to create</param>
        /// <param name="ftpFileName">The file to download</param>
        /// <param name="restart">Download start point</param>
        public void DownloadFileAsync(string localFilePath, string ftpFileName, long restart)
        {
            // This overload forwards with a null custom object.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                DownloadFileAsync(localFilePath, ftpFileName, restart, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Downloads a file with the specified restart point, reports progress, and allows customObject to be sent along
        /// </summary>
        /// <param name="localFilePath">Local file to create</param>
        /// <param name="ftpFileName">The file to download</param>
        /// <param name="restart">Download start point</param>
        /// <param name="customObject">Any custm user object</param>
        public void DownloadFileAsync(string localFilePath, string ftpFileName, long restart, object customObject)
        {
            // Same order as the uploads. The remote size is fetched before validation, because the
            // download checks need it.
            try
            {

                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;
                AsyncInProgress = true;

                if (!Util.InternalCall())
                {
                    if (restart > 0)
                    {
                        Logger.Log($"DownloadFileAsync {localFilePath}, {ftpFileName}, {restart}");
                    }
                    else
                    {
                        Logger.Log($"DownloadFileAsync {localFilePath}, {ftpFileName}");
                    }
                }

                // The remote size is read before the checks, so VerifyFtpPathForDownload can test
                // the restart offset against it.
                long size = CachedFileSize(ftpFileName);

                // The local target is validated with the same restart offset that will be used for
                // the transfer.
                VerifyLocalFilePathForDownload(localFilePath, restart);
                VerifyFtpPathForDownload(ftpFileName, size, restart);

                //Reset any old progress
                ClearProgress();

                CustomObject = customObject;

                var t = new TransferFileDelegate(DownloadFile);

                // DownloadFile runs on a worker thread with no callback. Its exceptions do not
                // reach this method.
                t.BeginInvoke(localFilePath, ftpFileName, restart, null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Downloads a file with progress and allows customObject to be sent along
        /// </summary>
        /// <param name="localFilePath">Local file to create</param>
        /// <param name="ftpFileName">The file to download</param>
        /// <param name="customObject">Any custom user object</param>
        public void DownloadFileAsync(string localFilePath, string ftpFileName, object customObject)
        {
            // The custom object is set here and passed on to the full overload, which sets it
            // again.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                CustomObject = customObject;

                if (!Util.InternalCall())
                {
                    Logger.Log($"DownloadFileAsync {localFilePath}, {ftpFileName}");
                }

                // A restart of 0 means a full download from the start of the remote file.
                DownloadFileAsync(localFilePath, ftpFileName, 0, customObject);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Downloads a stream with a restart point and progress
        /// </summary>
        /// <param name="localStream">Stream to write to</param>
        /// <param name="ftpFileName">The file to download</param> 
        public void DownloadStreamAsync(Stream localStream, string ftpFileName, long restart)
        {
            // This overload forwards with a null custom object.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                DownloadStreamAsync(localStream, ftpFileName, restart, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Downloads a stream with progress and allows customObject to be sent along
        /// </summary>
        /// <param name="localStream">Stream to write to</param>
        /// <param name="ftpFileName">The file to download</param>
        /// <param name="customObject ">Custom user object</param>
        public void DownloadStreamAsync(Stream localStream, string ftpFileName, long restart, object customObject)
        {
            // This is the stream counterpart of DownloadFileAsync, with the same guard, flags,
            // size lookup and validation order.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;
                AsyncInProgress = true;

                if (!Util.InternalCall())
                {
                    if (restart > 0)
                    {
                        Logger.Log($"DownloadStreamAsync {ftpFileName}, {restart}");
                    }
                    else
                    {
                        Logger.Log($"DownloadStreamAsync {ftpFileName}");
                    }
                }

                // The remote size is needed by VerifyFtpPathForDownload to check the restart
                // offset.
                long size = CachedFileSize(ftpFileName);

                VerifyLocalStreamForDownload(localStream, restart);
                VerifyFtpPathForDownload(ftpFileName, size, restart);

                //Reset any old progress
                ClearProgress();

                CustomObject = customObject;

                var t = new TransferStreamDelegate(DownloadStream);

                // No callback is passed, so progress and completion are only visible through the
                // state the instance keeps.
                t.BeginInvoke(localStream, ftpFileName, restart, null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Downloads a stream with progress
        /// </summary>
        /// <param name="localStream">Stream to write to</param>
        /// <param name="ftpFileName">The file to download</param> 
        public void DownloadStreamAsync(Stream localStream, string ftpFileName)
        {
            // Restart is fixed at 0 and the custom object at null.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                if (!Util.InternalCall())
                {
                    Logger.Log($"DownloadStreamAsync {ftpFileName}");
                }

                DownloadStreamAsync(localStream, ftpFileName, 0, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Downloads a stream with progress and allows customObject to be sent along
        /// </summary>
        /// <param name="localStream">Stream to write to</param>
        /// <param name="ftpFileName">The file to download</param>
        /// <param name="customObject ">Custom user object</param> 
        public void DownloadStreamAsync(Stream localStream, string ftpFileName, object customObject)
        {
            // This is the same as the overload above, except that it carries a custom object.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                CustomObject = customObject;

                if (!Util.InternalCall())
                {
                    Logger.Log($"DownloadStreamAsync {ftpFileName}");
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
        /// Resumes an incomplete download without blocking
        /// </summary>
        /// <param name="localFilePath">The file to download</param>
        /// <param name="ftpFileName">The location on the FTP server to save the file</param>
        public void ResumeDownloadFileAsync(string localFilePath, string ftpFileName)
        {
            // This overload only forwards with a null custom object.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                if (!Util.InternalCall())
                {
                    Logger.Log($"ResumeDownloadAsync {localFilePath}, {ftpFileName}");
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
        /// Resumes an incomplete download without blocking
        /// </summary>
        /// <param name="localFilePath">The file to download</param>
        /// <param name="ftpFileName">The location on the FTP server to save the file</param>
        /// <param name="customObject">Any custom user object</param>
        public void ResumeDownloadFileAsync(string localFilePath, string ftpFileName, object customObject)
        {
            // The resume point comes from the existing local file.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                CustomObject = customObject;

                if (!Util.InternalCall())
                {
                    Logger.Log($"ResumeDownloadAsync {localFilePath}, {ftpFileName}");
                }


                // When a local file exists, its length becomes the restart offset, and only the
                // remaining bytes are requested. For example, a 4096-byte partial file resumes at
                // offset 4096.
                if (File.Exists(localFilePath))
                {
                    DownloadFileAsync(localFilePath, ftpFileName, GetLocalFileSize(localFilePath), customObject);
                }
                else
                {
                    // When there is no local file, the method falls back to a full download from
                    // offset 0.
                    DownloadFileAsync(localFilePath, ftpFileName, customObject);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Resumes an incomplete download and blocks until the transfer is complete
        /// </summary>
        /// <param name="localFilePath">The file to download</param>
        /// <param name="ftpFileName">The location on the FTP server to save the file</param>
        public void ResumeDownloadFile(string localFilePath, string ftpFileName)
        {
            // This is the blocking form of ResumeDownloadFileAsync and uses the same rule for the
            // restart offset.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                if (!Util.InternalCall())
                {
                    Logger.Log($"ResumeDownloadFile {localFilePath}, {ftpFileName}");
                }

                if (File.Exists(localFilePath))
                {
                    // The local file length is used as the restart point for a blocking download.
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
        /// Downloads a stream and blocks until the transfer is complete
        /// </summary>
        /// <param name="localStream">The local stream to receive the file</param>
        /// <param name="ftpFileName">The location on the FTP server to read from</param>
        public void DownloadStream(Stream localStream, string ftpFileName)
        {
            // This method always downloads from offset 0.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                if (!Util.InternalCall())
                {
                    Logger.Log($"DownloadStream {ftpFileName}");
                }

                // The final false argument is passed to the internal DownloadStream overload.
                DownloadStream(localStream, ftpFileName, 0, false);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Downloads a stream with a restart point and blocks until the transfer is complete
        /// </summary>
        /// <param name="localStream">The local stream to receive the file</param>
        /// <param name="ftpFileName">The location on the FTP server to read from</param> 
        public void DownloadStream(Stream localStream, string ftpFileName, long restart)
        {
            // Before the transfer starts, the request is recorded in RetryInfo, so a later
            // reconnect can repeat the stream download from the same offset.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                if (!Util.InternalCall())
                {
                    Logger.Log($"DownloadStream {ftpFileName}");
                }

                // A new RetryInfo replaces any earlier one, so only the latest blocking stream
                // download can be retried.
                RetryInfo = new RetryInfo(this);
                // The directory is captured now, because relative paths depend on the current
                // directory.
                RetryInfo.CurrentDirectory = CurrentDirectory;
                RetryInfo.LocalStream = localStream;
                RetryInfo.FtpLocation = ftpFileName;
                RetryInfo.RestartOffset = restart;
                RetryInfo.Action = RetryAction.DownloadStream;

                DownloadStream(localStream, ftpFileName, restart, false);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Resumes a stream and blocks until the transfer is complete
        /// </summary>
        /// <param name="localStream">The local stream to receive the file</param>
        /// <param name="ftpFileName">The location on the FTP server to read from</param>
        public void ResumeDownloadStream(Stream localStream, string ftpFileName)
        {
            // The stream's current Length is used as the restart point, so the stream must support
            // Length, and its existing bytes are treated as already received.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                Logger.Log($"ResumeDownloadStream {ftpFileName}");


                // For example, a stream that already holds 1000 bytes resumes the download at byte
                // 1000.
                DownloadStream(localStream, ftpFileName, localStream.Length);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Downloads a file without blocking
        /// </summary>
        /// <param name="localFilePath">The file to download</param>
        /// <param name="ftpFileName">The location on the FTP server to save the file</param> 
        public void DownloadFileAsync(string localFilePath, string ftpFileName)
        {
            // This overload forwards with restart 0 and no custom object.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                if (!Util.InternalCall())
                {
                    Logger.Log($"DownloadFileAsync {localFilePath}, {ftpFileName}");
                }

                DownloadFileAsync(localFilePath, ftpFileName, 0, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Downloads a file and blocks until the transfer is complete
        /// </summary>
        /// <param name="localFilePath">The local file to download</param>
        /// <param name="ftpFileName">The location on the FTP server to save the file</param> 
        public void DownloadFile(string localFilePath, string ftpFileName)
        {
            // This is a blocking download from offset 0.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                if (!Util.InternalCall())
                {
                    Logger.Log($"DownloadFile {localFilePath}, {ftpFileName}");
                }

                DownloadFile(localFilePath, ftpFileName, 0);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Synchronizes a local directory from an identical FTP directory.  
        /// Only new and missing files will be downloaded. Does not
        /// make a recursive search of directories.  This method is blocking
        /// until the synchronize is complete.  Table contains information
        /// about each transferred file including exam FileTransferStatus
        /// </summary>
        /// <param name="localDirectory">Local directory to synchronize</param>
        /// <param name="ftpDirectory">FTP directory to synchronize from</param>
        public List<TransferInfo> SynchronizeDownload(string localDirectory, string ftpDirectory)
        {
            // This blocking sync leaves subdirectories out, because it passes false. IsBusy is
            // set to false in the finally block rather than restored to its earlier value.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;

                // Both directories are checked before any file is transferred.
                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);

                return DownloadDirectory(localDirectory, ftpDirectory, false,
                    DirectoryTransferModes.Sync, null);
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
        /// Synchronizes a local directory from an identical FTP directory.  Files
        /// not present on the FTP server will be deleted from the local path.
        /// Only new and missing files will be downloaded. Does not
        /// make a recursive search of directories.  This method is blocking
        /// until the synchronize is complete.  Table contains information
        /// about each transferred file including exam FileTransferStatus
        /// </summary>
        public List<TransferInfo> SynchronizeDownloadWithDelete(string localDirectory, string ftpDirectory)
        {
            // Files that are present locally but missing on the server are deleted.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;

                VerifyLocalDirectoryForDownload(localDirectory);
                // This extra local check runs only for the delete variant, before any transfer or
                // deletion starts.
                VerifyLocalDirectoryForDownloadWithDelete(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);

                return DownloadDirectory(localDirectory, ftpDirectory, false,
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
        /// Synchronizes a local directory from an identical FTP directory.
        /// </summary>
        public void SynchronizeDownloadAsync(string localDirectory, string ftpDirectory, object customObject)
        {
            // This is the background sync with subdirectories included. It starts with no filter
            // argument.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;
                AsyncInProgress = true;

                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);

                CustomObject = customObject;

                var t = new TransferDirectoryDelegate(DownloadDirectory);

                // The trailing nulls are the filter argument and the BeginInvoke callback and
                // state.
                t.BeginInvoke(localDirectory, ftpDirectory, true,
                    DirectoryTransferModes.Sync, null, null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }
      
        /// <summary>
        /// Synchronizes a local directory from an identical FTP directory without
        /// blocking.  Files not present on the FTP server will be deleted from the local path.
        /// Only new and missing files will be downloaded.
        /// </summary>
        public void SynchronizeDownloadWithDeleteAsync(string localDirectory, string ftpDirectory, object customObject)
        {
            // This is the background sync that deletes local files missing on the server.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;
                AsyncInProgress = true;

                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyLocalDirectoryForDownloadWithDelete(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);

                CustomObject = customObject;

                // The worker receives the SyncWithDelete mode, so deletions happen on the
                // background thread.
                var t = new TransferDirectoryDelegate(DownloadDirectory);

                t.BeginInvoke(localDirectory, ftpDirectory, true,
                    DirectoryTransferModes.SyncWithDelete, null, null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Synchronizes a local directory from an identical FTP directory without
        /// blocking.  Only new and missing files will be downloaded.
        /// </summary>
        /// <param name="localDirectory">Local directory to synchronize</param>
        /// <param name="ftpDirectory">FTP directory to synchronize from</param>
        public void SynchronizeDownloadAsync(string localDirectory, string ftpDirectory)
        {
            // This overload forwards with a null custom object.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                SynchronizeDownloadAsync(localDirectory, ftpDirectory, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Synchronizes a local directory from an identical FTP directory without
        /// blocking.  Only new and missing files will be downloaded. Files
        /// not present on the FTP server will be deleted from the local path.
        /// </summary>
        /// <param name="localDirectory">Local directory to synchronize</param>
        /// <param name="ftpDirectory">FTP directory to synchronize from</param>
        public void SynchronizeDownloadWithDeleteAsync(string localDirectory, string ftpDirectory)
        {
            // This overload forwards with a null custom object.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                SynchronizeDownloadWithDeleteAsync(localDirectory, ftpDirectory, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Synchronizes a local directory from an identical FTP directory. Only new
        /// and missing files will be downloaded.  This method is blocking
        /// until the synchronize is complete.  Table contains information
        /// about each transferred file including exam FileTransferStatus
        /// </summary>
        public List<TransferInfo> SynchronizeDownload(string localDirectory, string ftpDirectory, bool subDirectories)
        {
            // The caller chooses whether subdirectories are included.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;

                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);

                return DownloadDirectory(localDirectory, ftpDirectory, subDirectories, DirectoryTransferModes.Sync, null);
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
        /// Synchronizes a local directory from an identical FTP directory. Only new
        /// and missing files will be downloaded.  This method is blocking
        /// until the synchronize is complete.  Table contains information
        /// about each transferred file including exam FileTransferStatus
        /// </summary>
        public List<TransferInfo> SynchronizeDownload(string localDirectory, string ftpDirectory, bool subDirectories, string wildCardPattern)
        {
            // The wildcard pattern is passed through as the filter argument for the Sync mode.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;

                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);

                return DownloadDirectory(localDirectory, ftpDirectory, subDirectories, DirectoryTransferModes.Sync, wildCardPattern);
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
        /// Synchronizes a local directory from an identical FTP directory.  Files
        /// not present on the FTP server will be deleted from the local path.
        /// Only new and missing files will be downloaded.  This method is blocking
        /// until the synchronize is complete.  Table contains information
        /// about each transferred file including exam FileTransferStatus
        /// </summary>
        public List<TransferInfo> SynchronizeDownloadWithDelete(string localDirectory, string ftpDirectory, bool subDirectories)
        {
            // This blocking delete sync lets the caller choose whether subdirectories are
            // included.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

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
        /// Synchronizes a local directory from an identical FTP directory without
        /// blocking.  Only new and missing files will be downloaded.
        /// </summary>
        public void SynchronizeDownloadAsync(string localDirectory, string ftpDirectory, bool subDirectories, object customObject)
        {
            // This is the background sync with a caller-chosen subdirectory setting.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;
                AsyncInProgress = true;

                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);

                CustomObject = customObject;

                var t = new TransferDirectoryDelegate(DownloadDirectory);

                t.BeginInvoke(localDirectory, ftpDirectory, subDirectories,
                    DirectoryTransferModes.Sync, null, null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Synchronizes a local directory from an identical FTP directory without
        /// blocking.  Only new and missing files will be downloaded.  Files
        /// not present on the FTP server will be deleted from the local path.
        /// </summary>
        public void SynchronizeDownloadWithDeleteAsync(string localDirectory, string ftpDirectory, bool subDirectories, object customObject)
        {
            // The delete runs in the background with a caller-chosen subdirectory setting.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;
                AsyncInProgress = true;

                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyLocalDirectoryForDownloadWithDelete(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);

                CustomObject = customObject;

                var t = new TransferDirectoryDelegate(DownloadDirectory);

                t.BeginInvoke(localDirectory, ftpDirectory, subDirectories,
                    DirectoryTransferModes.SyncWithDelete, null, null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Synchronizes a local directory from an identical FTP directory without
        /// blocking.  Only new and missing files will be downloaded.
        /// </summary>
        public void SynchronizeDownloadWithDeleteAsync(string localDirectory, string ftpDirectory, bool subDirectories,
            object customObject, List<string> filesAndDirectoriesToExclude)
        {
            // The exclusion list travels in the filter argument slot of the worker.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;
                AsyncInProgress = true;

                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyLocalDirectoryForDownloadWithDelete(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);

                CustomObject = customObject;

                var t = new TransferDirectoryDelegate(DownloadDirectory);

                // The filesAndDirectoriesToExclude list is handed to the worker as the filter
                // argument for SyncWithDelete.
                t.BeginInvoke(localDirectory, ftpDirectory, subDirectories,
                    DirectoryTransferModes.SyncWithDelete, filesAndDirectoriesToExclude, null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Synchronizes a local directory from an identical FTP directory without
        /// blocking.  Only new and missing files will be downloaded.
        /// </summary>
        /// <param name="localDirectory">Local directory to synchronize</param>
        /// <param name="ftpDirectory">FTP directory to synchronize from</param>
        public void SynchronizeDownloadAsync(string localDirectory, string ftpDirectory, bool subDirectories)
        {
            // This overload forwards with a null custom object.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                SynchronizeDownloadAsync(localDirectory, ftpDirectory, subDirectories, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Synchronizes a local directory from an identical FTP directory without
        /// blocking.  Only new and missing files will be downloaded. Files
        /// not present on the FTP server will be deleted from the local path.
        /// </summary>
        /// <param name="localDirectory">Local directory to synchronize</param>
        /// <param name="ftpDirectory">FTP directory to synchronize from</param>
        public void SynchronizeDownloadWithDeleteAsync(string localDirectory, string ftpDirectory, bool subDirectories)
        {
            // This overload forwards with a null custom object.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                SynchronizeDownloadWithDeleteAsync(localDirectory, ftpDirectory, subDirectories, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Downloads a directory from a FTP server to a local directory.  Only 
        /// files wildCardPattern will be downloaded, example *.txt would only
        /// download text files.  This method is blocking until the download is complete
        /// </summary>
        public List<TransferInfo> DownloadDirectory(string localDirectory, string ftpDirectory,
            bool subDirectories, string wildCardPattern)
        {
            // The Pattern mode downloads only the names that match the wildcard. For example,
            // "*.txt" selects text files only.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;

                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);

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

        /// <summary>
        /// Downloads a directory with wildCardPattern without blocking
        /// </summary>
        public void DownloadDirectoryAsync(string localDirectory, string ftpDirectory, bool subDirectories,
            string wildCardPattern, object customObject)
        {
            // Unlike the sync overloads, the directory downloads clear old progress before they
            // start.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;
                AsyncInProgress = true;

                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);

                ClearProgress();

                CustomObject = customObject;

                var t = new TransferDirectoryDelegate(DownloadDirectory);

                t.BeginInvoke(localDirectory, ftpDirectory, subDirectories,
                    DirectoryTransferModes.Pattern, wildCardPattern, null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Downloads a directory with wildCardPattern without blocking
        /// </summary>
        public void DownloadDirectoryAsync(string localDirectory, string ftpDirectory,
            bool subDirectories, string wildCardPattern)
        {
            // This overload forwards with a null custom object.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                DownloadDirectoryAsync(localDirectory, ftpDirectory, subDirectories, wildCardPattern, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Downloads a directory from a FTP server to a local directory.  Only 
        /// files matching regularExpression filter will be downloaded.  
        /// This method is blocking until the download is complete
        /// </summary>
        public List<TransferInfo> DownloadDirectory(string localDirectory, string ftpDirectory,
            bool subDirectories, Regex regularExpression)
        {
            // The Regex mode passes the Regex object itself as the filter argument.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;

                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);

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

        /// <summary>
        /// Downloads a directory from a FTP server to a local directory.  Only 
        /// files matching regularExpression filter will be downloaded and allows customObject.
        /// This method is not blocking
        /// </summary>
        public void DownloadDirectoryAsync(string localDirectory, string ftpDirectory,
            bool subDirectories, Regex regularExpression, object customObject)
        {
            // This is the background regex download. The Regex is passed unchanged to the worker.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;
                AsyncInProgress = true;

                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);

                ClearProgress();

                CustomObject = customObject;


                var t = new TransferDirectoryDelegate(DownloadDirectory);

                t.BeginInvoke(localDirectory, ftpDirectory, subDirectories,
                    DirectoryTransferModes.Regex, regularExpression, null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Downloads a directory from a FTP server to a local directory.  Only 
        /// files matching regularExpression filter will be downloaded.
        /// This method is not blocking
        /// </summary>
        public void DownloadDirectoryAsync(string localDirectory, string ftpDirectory,
            bool subDirectories, Regex regularExpression)
        {
            // This overload forwards with a null custom object.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                DownloadDirectoryAsync(localDirectory, ftpDirectory, subDirectories, regularExpression, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Downloads a directory from a FTP server to a local directory.  
        /// This method is not blocking
        /// </summary>
        public void DownloadDirectoryAsync(string localDirectory, string ftpDirectory, object customObject)
        {
            // This is the Normal mode, with subdirectories always included and no filter.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;
                AsyncInProgress = true;

                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);

                ClearProgress();

                CustomObject = customObject;

                var t = new TransferDirectoryDelegate(DownloadDirectory);

                t.BeginInvoke(localDirectory, ftpDirectory, true,
                    DirectoryTransferModes.Normal, null, null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Downloads a directory from a FTP server to a local directory.  Only
        /// files with a date between startDate and endDate will be downloaded.
        /// This method is not blocking
        /// </summary>
        public void DownloadDirectoryAsync(string localDirectory, string ftpDirectory, bool subDirectories,
            DateTime startDate, DateTime endDate)
        {
            // This overload forwards with a null custom object.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                DownloadDirectoryAsync(localDirectory, ftpDirectory, subDirectories, startDate, endDate, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Downloads a directory from a FTP server to a local directory.  Only 
        /// files with a size between minSizeInBytes and maxSizeInBytes are downloaded. 
        /// This method is blocking
        /// </summary>
        public List<TransferInfo> DownloadDirectory(string localDirectory, string ftpDirectory, bool subDirectories,
            int minSizeInBytes, int maxSizeInBytes)
        {
            // The two size limits are wrapped in a ByteRange for the ByteSize mode. Limits of type
            // int cap each bound at int.MaxValue bytes.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;

                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);

                return DownloadDirectory(localDirectory, ftpDirectory, subDirectories, DirectoryTransferModes.ByteSize, new ByteRange(minSizeInBytes, maxSizeInBytes));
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
        /// Downloads a directory from a FTP server to a local directory.  Only 
        /// files with a size between minSizeInBytes and maxSizeInBytes are downloaded. 
        /// This method is not blocking
        /// </summary>
        public void DownloadDirectoryAsync(string localDirectory, string ftpDirectory,
            bool subDirectories, int minSizeInBytes, int maxSizeInBytes)
        {
            // This overload forwards with a null custom object.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                DownloadDirectoryAsync(localDirectory, ftpDirectory, subDirectories, minSizeInBytes, maxSizeInBytes, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Downloads a directory from a FTP server to a local directory.  Only 
        /// files with a size between minSizeInBytes and maxSizeInBytes are downloaded. 
        /// This method is not blocking
        /// </summary>
        public void DownloadDirectoryAsync(string localDirectory, string ftpDirectory,
            bool subDirectories, int minSizeInBytes, int maxSizeInBytes, object customObject)
        {
            // This is the background form of the size-filtered download. The ByteRange is built on
            // the calling thread.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;
                AsyncInProgress = true;

                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);

                ClearProgress();

                CustomObject = customObject;

                var t = new TransferDirectoryDelegate(DownloadDirectory);

                t.BeginInvoke(localDirectory, ftpDirectory, subDirectories,
                               DirectoryTransferModes.ByteSize, new ByteRange(minSizeInBytes, maxSizeInBytes), null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Downloads a directory from a FTP server to a local directory.  Only 
        /// files with an exact date between startDate and endDate downloaded. 
        /// This method is not blocking
        /// </summary>
        public void DownloadDirectoryAsync(string localDirectory, string ftpDirectory,
            bool subDirectories, DateTime startDate, DateTime endDate, object customObject)
        {
            // The two dates are wrapped in a DateRange and passed as the filter argument for the
            // DateRange mode.
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;
                AsyncInProgress = true;

                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);

                ClearProgress();

                CustomObject = customObject;

                // The range is created before the worker starts, so an error in constructing it
                // surfaces to the caller.
                var d = new DateRange(startDate, endDate);

                var t = new TransferDirectoryDelegate(DownloadDirectory);

                t.BeginInvoke(localDirectory, ftpDirectory, subDirectories,
                    DirectoryTransferModes.DateRange, d, null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        #endregion
    }
}
