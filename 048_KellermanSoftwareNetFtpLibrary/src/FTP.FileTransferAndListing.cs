/*
 * Moves files between local storage or streams and an FTP server, deletes remote files, and
 * fetches and parses remote directory listings into FTPFileInfo lists. The file-level upload and
 * download methods record RetryInfo, validate both paths, split the remote path into directory and
 * bare name, open a local FileStream, and pass it to the stream methods. The stream methods
 * connect, change to the directory, and run the binary or ASCII transfer. Most operations save
 * ImplicitConnection, clear it while they run, and put it back before DisconnectImplicit. On a
 * lost connection, their catch blocks call ReconnectRetryLoop and then resume or reissue the call.
 * Listing parsing either regex-matches each LIST line through FindRegex and BuildFtpFileInfo, or
 * reads the key=value facts of MLSD lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.IO;
using System.Text;
using KellermanSoftware.NetFtpLibrary.Sockets;
using System.Globalization;
using KellermanSoftware.Common;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Xml.Serialization;

namespace KellermanSoftware.NetFtpLibrary
{
    public partial class FTP : IDisposable
    {
		#region Public Methods

        #region Upload Methods

		/// <summary>
		/// Uploads a local binary or text file to the FTP server.
		/// </summary>
		/// <param name="localFilePath">The local file path to upload</param>
		/// <param name="ftpFileName">The ftp file name(as its destination)</param>
		/// <param name="restart">Restart at this position of the file, used for resume (synchronous requests only)</param>
		public void UploadFile(string localFilePath, string ftpFileName, long restart)
        {
            // The caller's ImplicitConnection value is saved and cleared so the nested
            // UploadStream call runs with it false. The saved value is written back before every
            // DisconnectImplicit call at the end, on both the success path and the finally path.
            bool previousImplicit = ImplicitConnection;
            ImplicitConnection = false;

            try
            {
                // The argument is true only when an asynchronous transfer is already flagged and
                // this call does not come from inside the library. External callers can therefore
                // be checked while internal re-entry is not.
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall() );
                IsBusy = true;

                // The delegate is copied into a local before the null check, so a handler that
                // unsubscribes between the check and the call cannot leave a null reference to
                // invoke.
                TransferStartedEventHandler copy = TransferStartedEvent;
                if (copy != null)
                {
                    TransferStartedEventArgs e = new TransferStartedEventArgs { SessionGuid = SessionGuid, CustomObject = CustomObject };
                    copy(this, e);
                }

                // Only external calls are logged. The restart offset appears in the log text only
                // when it is positive.
                if (!Util.InternalCall())
                {
                    if (restart > 0)
                        Logger.Log(String.Format( "UploadFile {0}, {1}, {2}", localFilePath, ftpFileName, restart ));
                    else
                        Logger.Log(String.Format("UploadFile {0}, {1}", localFilePath, ftpFileName));
                }

                // RetryInfo is filled before CurrentDirectory is changed further down. It
                // therefore records the directory that was current when the call began, together
                // with both paths, the offset and the UploadFile action, for use by a later
                // resume.
                RetryInfo = new RetryInfo( this );
                RetryInfo.CurrentDirectory = CurrentDirectory;
                RetryInfo.LocalLocation = localFilePath;
                RetryInfo.FtpLocation = ftpFileName;
                RetryInfo.RestartOffset = restart;
                RetryInfo.Action = RetryAction.UploadFile;

                // Both checks see the path exactly as the caller passed it, before directory
                // separators are rewritten. The restart offset is handed to the local check as
                // well.
                VerifyLocalFilePathForUpload(localFilePath, restart);
                VerifyFtpPathForUpload(ftpFileName);

                //Put World wide directory separator
                ftpFileName = ftpFileName.Replace(System.IO.Path.DirectorySeparatorChar, FtpDirectorySeparator);

                string filename;
                // Everything before the last separator becomes the new CurrentDirectory and the
                // rest is the file name. For example, with a '/' separator, "docs/sub/a.txt" gives
                // offset 8, directory "docs/sub" and name "a.txt". A name with no separator leaves
                // CurrentDirectory untouched.
                var offset = ftpFileName.LastIndexOf(FtpDirectorySeparator);
                if (offset == -1)
                {
                    filename = ftpFileName;
                }
                else
                {
                    CurrentDirectory = ftpFileName.Substring(0, offset);
                    filename = ftpFileName.Substring(offset + 1);
                }
                ClearProgress();

                TransferStart = DateTime.Now;

                // Only the bytes after the restart point are counted. For example, a 10,000-byte
                // file restarted at 4,000 reports 6,000 bytes to transfer.
                ProgressArgs.TotalBytesToTransfer = GetLocalFileSize(localFilePath) - restart;

                CurrentFileBeingTransferred = localFilePath;
                CurrentFileBeingTransferredDestination = filename;
                CurrentDirectoryBeingTransferred = String.Empty;
                // UploadStream repeats this progress bookkeeping itself and overwrites these
                // values. After it returns, its increment leaves CurrentFileNumber at 1.
                CurrentFileNumber = 1;
                FileCount = 1;

                // The file is opened read-only and disposed by the using block. UploadStream is
                // called with subCall true, so it raises no start or completion events and leaves
                // AsyncInProgress to this method, which raises its own events below.
                using (Stream localStream = new FileStream(localFilePath, FileMode.Open, FileAccess.Read))
                {
                    UploadStream(localStream, ftpFileName, restart, true);
                }

                // This runs after the using block has closed the local file. The remote name
                // passed here already has its separators rewritten.
                CalcLocalVsFtpCrc(localFilePath, ftpFileName);

                // Flags are reset before the completion events fire, so handlers see the client as
                // idle. The finally block repeats the same resets so that they also happen when an
                // exception escapes.
                ImplicitConnection = previousImplicit;
                DisconnectImplicit();
                AsyncInProgress = false;
                IsBusy = false;

                // FileTransferCompleteEvent is raised before TransferCompleteEvent, and the second
                // one carries a one-item FilesTransfered list.
                FileTransferCompleteEventHandler copy2 = FileTransferCompleteEvent;
                if (copy2 != null)
                {
                    FileCompleteEventArgs e = new FileCompleteEventArgs();
                    e.FtpDirectory = CurrentDirectory;
                    e.FtpFilename = ftpFileName;
                    e.LocalFilePath = localFilePath;
                    copy2(this, e);
                }

                TransferCompleteEventHandler copy3 = TransferCompleteEvent;
                if (copy3 != null)
                {
                    TransferCompletedEventArgs e = new TransferCompletedEventArgs( this);
                    e.SessionGuid = SessionGuid;
                    e.CustomObject = CustomObject;
                    e.RetryInfo = RetryInfo;
                    e.FilesTransfered = new List<TransferInfo>();
                    FTPFileInfo ftpFile = new FTPFileInfo();
                    ftpFile.FileName = ftpFileName;
                    // The reported size is the whole local file, not just the part sent after a
                    // restart offset.
                    ftpFile.SizeInBytes = GetLocalFileSize(localFilePath);
                    e.FilesTransfered.Add(new TransferInfo { Dest = ftpFileName, FileInfo= ftpFile, Source = localFilePath });
                    copy3(this, e);
                }
            }
            catch (Exception ex)
            {
                // Only a lost connection leads to a reconnect attempt. If ReconnectRetryLoop
                // succeeds, ResumeUploadFile takes over and this exception is swallowed. In every
                // other case ExceptionHandler runs first and "throw;" rethrows with the original
                // stack trace.
                bool retry = IsConnectionLostException(ex);
                if (retry)
                {
                    retry = ReconnectRetryLoop();
                    if (retry)
                    {
                        Logger.Log(string.Format("! Retry upload file {0}", localFilePath));
                        ResumeUploadFile(localFilePath, ftpFileName);
                    }
                    else
                    {
                        ExceptionHandler( ex );
                        throw;
                    }
                }
                else
                {
                    ExceptionHandler( ex );
                    throw;
                }
            }
            finally
            {
                // Finally runs on success too, so on that path the restore and DisconnectImplicit
                // happen a second time after the completion events.
                ImplicitConnection = previousImplicit;
                DisconnectImplicit();
                AsyncInProgress = false;
                IsBusy = false;
            }

		}

		/// <summary>
		/// Uploads a local binary or text file to the FTP server. 
		/// If subCall is true the local stream is not disposed. This is used internally
		/// </summary>
		/// <param name="localStream">The local stream to upload</param>
		/// <param name="ftpFileName">The ftp file name(as its destination)</param>
		/// <param name="restart">Restart at this position of the file, used for resume (synchronous requests only)</param>
		/// <param name="subCall">If the call is internal</param>
		internal void UploadStream(Stream localStream, string ftpFileName, long restart, bool subCall)
        {
            // The same save-and-clear of ImplicitConnection as in UploadFile, so the Connect and
            // ChangeDirectory calls below run with it false.
            bool previousImplicit = ImplicitConnection;
            ImplicitConnection = false;

            // IsBusy is set before the try. This method clears IsBusy and AsyncInProgress itself
            // only on the non-subCall success path. For internal calls, UploadFile's finally
            // resets them.
            IsBusy = true;
            try
            {
                if (!Util.InternalCall() && restart > 0)
                    Logger.Log(String.Format("UploadStream {0}, {1}", ftpFileName, restart));

                // Any earlier cancellation flag is cleared before the new transfer starts.
                IsCancelled = false;

                TransferStartedEventHandler copy = TransferStartedEvent;
                // The start event is raised only for direct calls, because UploadFile has already
                // raised it when subCall is true.
                if (!subCall && copy != null)
                {
                    TransferStartedEventArgs e = new TransferStartedEventArgs();
                    e.SessionGuid = SessionGuid;
                    e.CustomObject = CustomObject;
                    copy(this, e);
                }

                // Connect runs before the checks. The local stream check still sees the caller's
                // restart value, before any reset below.
                Connect(true);
                VerifyFtpPathForUpload(ftpFileName);
                VerifyLocalStreamForUpload(localStream, restart);

                // Resuming needs an existing remote file. When the file is absent, the offset
                // drops to 0 and the whole stream is sent, so a 10,000-byte stream with restart
                // 4,000 then reports 10,000 bytes.
                if (restart > 0 && !FileExists(ftpFileName))
                {
                    restart = 0;
                }

                //Put World wide directory separator
                ftpFileName = ftpFileName.Replace(System.IO.Path.DirectorySeparatorChar, FtpDirectorySeparator);

                string filename;
                var offset = ftpFileName.LastIndexOf(FtpDirectorySeparator);
                if (offset == -1)
                {
                    filename = ftpFileName;
                }
                else
                {
                    CurrentDirectory = ftpFileName.Substring(0, offset);
                    filename = ftpFileName.Substring(offset + 1);
                }
                ClearProgress();

                TransferStart = DateTime.Now;

                // Stream.Length must be supported by the stream. A non-seekable stream throws
                // NotSupportedException here.
                ProgressArgs.TotalBytesToTransfer = localStream.Length - restart;

                // No path exists for a stream, so the literal "stream" is shown as the source name
                // in progress state.
                CurrentFileBeingTransferred = "stream";
                CurrentFileBeingTransferredDestination = filename;
                CurrentDirectoryBeingTransferred = String.Empty;
                CurrentFileNumber = 0;
                FileCount = 1;

                // After changing to the directory, PutBinary and PutAscii receive only the bare
                // file name, which resolves relative to that directory.
                ChangeDirectory(CurrentDirectory);

                try
                {
                    // Setting ReadTimeout can throw even on some streams that report CanTimeout,
                    // so a failure is only logged and the upload continues without a timeout.
                    if (localStream.CanTimeout)
                    {
                        //Might not be supported on SslStream
                        localStream.ReadTimeout = ReadWriteTimeout;
                    }
                }
                catch
                {
                    Logger.Log("ReadWriteTimeout cannot be set on local stream");
                }

                // Only the binary path receives the restart offset. PutAscii is given none, so an
                // ASCII-mode upload ignores any restart value.
                if (UseBinary)
                {
                    PutBinary(localStream, filename, restart, false);
                }
                else
                {
                    PutAscii(localStream, filename, false);
                }

                // The count goes from 0 to 1, which marks the single file as done.
                CurrentFileNumber++;

                // Event raising and flag resets are left to the caller when subCall is true, so
                // UploadFile can run its CRC step first and raise its own events.
                if (!subCall)
                {
                    ImplicitConnection = previousImplicit;
                    DisconnectImplicit();
                    AsyncInProgress = false;
                    IsBusy = false;

                    FileTransferCompleteEventHandler copyFile = FileTransferCompleteEvent;
                    if (copyFile != null)
                    {
                        FileCompleteEventArgs e = new FileCompleteEventArgs();
                        e.FtpDirectory = CurrentDirectory;
                        e.FtpFilename = ftpFileName;
                        copyFile(this, e);
                    }

                    TransferCompleteEventHandler copyFtp = TransferCompleteEvent;
                    if (copyFtp != null)
                    {
                        TransferCompletedEventArgs e = new TransferCompletedEventArgs( this);
                        e.SessionGuid = SessionGuid;
                        e.CustomObject = CustomObject;
                        e.RetryInfo = RetryInfo;
                        e.FilesTransfered = new List<TransferInfo>();
                        FTPFileInfo ftpFile = new FTPFileInfo();
                        ftpFile.FileName = ftpFileName;
                        // Source is null because a stream has no local path. The size is the full
                        // stream length.
                        ftpFile.SizeInBytes = localStream.Length;
                        e.FilesTransfered.Add(new TransferInfo { Dest = ftpFileName, FileInfo = ftpFile, Source = null});
                        copyFtp(this, e);
                    }
                }
            }
            catch (Exception ex)
            {
                // ReconnectRetryLoop runs only when the exception is a lost connection, because of
                // the short-circuit &&. A successful reconnect hands off to ResumeUploadStream,
                // and the original exception is not rethrown.
                if (IsConnectionLostException(ex) && ReconnectRetryLoop())
                {
                    ResumeUploadStream(localStream, ftpFileName);
                }
                else
                {
                    ExceptionHandler( ex );
                    throw;
                }
            }
            finally
            {
                // Only the implicit-connection state is restored here. IsBusy and AsyncInProgress
                // are not touched in this finally.
                ImplicitConnection = previousImplicit;
                DisconnectImplicit();
            }
		}

        #endregion

        #region Download Methods

        /// <summary>
        /// Quickly gets the first X bytes from the FTP file (Requires binary mode)
        /// </summary>
        /// <param name="ftpFile">The full name of the file on the FTP server</param>
        /// <param name="length">The amount of bytes to download starting at the beginning, minimum is 1</param>
        /// <returns>The bytes</returns>
        public byte[] GetStartingBytes(string ftpFile, long length)
        {
            // The buffer starts empty so that a value exists for the length check after the try
            // block.
            byte[] buffer = new byte[0];

            // Both argument checks run before any shared state is changed, so rejecting a call
            // leaves BufferSize and _maxRequestedLength as they were.
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException("length", "length must be greater than zero");
            }

            if (!UseBinary)
            {
                throw new NotSupportedException("GetStartingBytes may not be used with ASCII Mode. Set ftp.UseBinary = true");
            }

            // BufferSize is saved and written back in finally, so nothing the capped download does
            // to it lasts beyond this call.
            int previousSize = BufferSize;
            // _maxRequestedLength carries the cap into the download path. Finally resets it to
            // long.MaxValue, the same value DownloadStream restores when it finishes a direct
            // call.
            _maxRequestedLength = length;

            try
            {
                // The data is collected in memory, so the whole downloaded portion is held in RAM
                // before it is trimmed.
                using (MemoryStream stream = new MemoryStream())
                {
                    DownloadStream(stream, ftpFile);
                    stream.Seek(0, SeekOrigin.Begin);
                    buffer = stream.ToArray();
                }
            }
            finally
            {
                BufferSize = previousSize;
                _maxRequestedLength = long.MaxValue;
            }

            //We might have downloaded a bit more than required
            if (buffer.Length > length)
            {
                byte[] shortenedBuffer = new byte[length];
                Array.Copy(buffer, shortenedBuffer, shortenedBuffer.Length);
                return shortenedBuffer;
            }

            return buffer;
        }


        /// <summary>
        /// Download a binary or text file 
        /// </summary>
		/// <param name="localFilePath">The full path to where the file will be download. Example c:\documents\otherfile.txt</param>
		/// <param name="ftpFileName">The remote file name either fully qualified such as /group1/groupfile.txt or relative such as photo.jpg</param>
		/// <param name="restart">The position to restart at.  After a failed transfer restart the download (synchronous requests only)</param>
		public void DownloadFile(string localFilePath, string ftpFileName, long restart)
		{
            // IsBusy is raised before the try here, and the finally below lowers it on every exit,
            // including the early skip returns.
            IsBusy = true;
		    bool previousImplicit = ImplicitConnection;
		    ImplicitConnection = false;

		    try
		    {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                if (!Util.InternalCall())
                {
                    if (restart > 0)
                        Logger.Log(String.Format("DownloadFile {0}, {1}, {2}", localFilePath, ftpFileName, restart));
                    else
                        Logger.Log(String.Format("DownloadFile {0}, {1}", localFilePath, ftpFileName));
                }

                // RetryInfo is captured before the path split changes CurrentDirectory, so a
                // resume starts from the directory that was current at the call.
                RetryInfo = new RetryInfo( this );
                RetryInfo.CurrentDirectory = CurrentDirectory;
                RetryInfo.LocalLocation = localFilePath;
                RetryInfo.FtpLocation = ftpFileName;
                RetryInfo.RestartOffset = restart;
                RetryInfo.Action = RetryAction.DownloadFile;

                var copy1 = TransferStartedEvent;
                if (copy1 != null)
                {
                    TransferStartedEventArgs e = new TransferStartedEventArgs
                    {
                        SessionGuid = SessionGuid,
                        CustomObject = CustomObject
                    };
                    copy1(this, e);
                }

                // The remote size is fetched once and used three times: for the remote path check,
                // the progress total, and the same-size skip test below.
                long remoteFileSize = CachedFileSize(ftpFileName);

				VerifyLocalFilePathForDownload(localFilePath, restart);
                VerifyFtpPathForDownload(ftpFileName, remoteFileSize, restart);

				string filename;

				//Put World wide directory separator
				ftpFileName = ftpFileName.Replace(System.IO.Path.DirectorySeparatorChar, FtpDirectorySeparator);

				var offset = ftpFileName.LastIndexOf(FtpDirectorySeparator);
				if (offset == -1)
				{
					filename = ftpFileName;
				}
				else
				{
					CurrentDirectory = ftpFileName.Substring(0, offset);
					filename = ftpFileName.Substring(offset + 1);
				}

				ClearProgress();

				TransferStart = DateTime.Now;

				// Progress counts only what remains after the offset. For example, a 50,000-byte
				// remote file restarted at 20,000 reports 30,000 bytes.
				ProgressArgs.TotalBytesToTransfer = remoteFileSize - restart;

				CurrentFileBeingTransferred = filename;
				CurrentFileBeingTransferredDestination = localFilePath;
				CurrentDirectoryBeingTransferred = String.Empty;
				CurrentFileNumber = 0;
				FileCount = 1;

				//Check to see if the local file exists.  If it does,
				//can we overwrite it?
				if (restart == 0 && File.Exists(localFilePath))
				{
					//Same size and no overwrite, skip it
					if (!OverwriteFiles && new FileInfo(localFilePath).Length == remoteFileSize)
					{
					    SkippedFiles = 1;
                        BytesSkipped = ProgressArgs.TotalBytesToTransfer;

						var copy = FileTransferCompleteEvent;
						if (copy != null)
						{
							FileCompleteEventArgs e = new FileCompleteEventArgs();
							e.FtpDirectory = CurrentDirectory;
							e.FtpFilename = ftpFileName;
							e.LocalFilePath = localFilePath;
							copy(this, e);
						}

                        var copy2 = TransferCompleteEvent;
                        if (copy2 != null)
                        {
                            TransferCompletedEventArgs e = new TransferCompletedEventArgs( this);
                            e.SessionGuid = SessionGuid;
                            e.CustomObject = CustomObject;
                            e.RetryInfo = RetryInfo;
                            e.FilesTransfered = new List<TransferInfo>();
                            FTPFileInfo ftpFile = new FTPFileInfo();
                            ftpFile.FileName = ftpFileName;
                            ftpFile.SizeInBytes = GetLocalFileSize(localFilePath);
                            e.FilesTransfered.Add(new TransferInfo { Dest = localFilePath, FileInfo = ftpFile, Source = ftpFileName});
                            copy2(this, e);
                        }

                        // Returning from inside the try still runs the finally block, which
                        // restores ImplicitConnection and clears AsyncInProgress and IsBusy.
                        return;
					}
                    
					//Read Only
					if ((File.GetAttributes(localFilePath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
					{
						if (OverwriteReadOnlyFiles)
						{
							File.Delete(localFilePath);
						}
						else
						{
                            SkippedFiles = 1;
                            BytesSkipped = ProgressArgs.TotalBytesToTransfer;

							var copy = FileTransferCompleteEvent;
							if (copy != null)
							{
								FileCompleteEventArgs e = new FileCompleteEventArgs();
								e.FtpDirectory = CurrentDirectory;
								e.FtpFilename = ftpFileName;
								e.LocalFilePath = localFilePath;
								copy(this, e);
							}

                            var copy2 = TransferCompleteEvent;
                            if (copy2 != null)
                            {
                                TransferCompletedEventArgs e = new TransferCompletedEventArgs( this);
                                e.SessionGuid = SessionGuid;
                                e.CustomObject = CustomObject;
                                e.RetryInfo = RetryInfo;
                                e.FilesTransfered = new List<TransferInfo>();
                                FTPFileInfo ftpFile = new FTPFileInfo();
                                ftpFile.FileName = ftpFileName;
                                ftpFile.SizeInBytes = GetLocalFileSize(localFilePath);
                                e.FilesTransfered.Add(new TransferInfo { Dest = localFilePath, FileInfo = ftpFile, Source = ftpFileName});
                                copy2(this, e);
                            }

                            return;
						}
					}
					else
					{
						// A writable existing file is deleted first, so the FileMode.Create stream
						// below starts from an empty file.
						File.Delete(localFilePath);
					}
				}

                // A fresh download creates or truncates the file. A resumed download opens the
                // existing file with FileMode.Open, which throws FileNotFoundException if the file
                // is missing. Both hand off to DownloadStream with subCall true, so that method
                // raises no events of its own.
                if (restart <= 0)
                {
                    using (var localStream = new FileStream(localFilePath, FileMode.Create, FileAccess.Write))
                    {
                        DownloadStream(localStream, ftpFileName, restart, true);
                    }
                }
                else
                {
                    using (var localStream = new FileStream(localFilePath, FileMode.Open, FileAccess.Write))
                    {
                        DownloadStream(localStream, ftpFileName, restart, true);
                    }
                }

                // This runs after the using block has closed the local file, so the file's
                // contents are complete on disk.
                CalcLocalVsFtpCrc(localFilePath, ftpFileName);

                ImplicitConnection = previousImplicit;
                DisconnectImplicit();
                AsyncInProgress = false;
                IsBusy = false;

                var copy3 = FileTransferCompleteEvent;
                if (copy3 != null)
                {
                    FileCompleteEventArgs e = new FileCompleteEventArgs();
                    e.FtpDirectory = CurrentDirectory;
                    e.FtpFilename = ftpFileName;
                    e.LocalFilePath = localFilePath;
                    copy3(this, e);
                }

                var copy4 = TransferCompleteEvent;
                if (copy4 != null)
                {
                    TransferCompletedEventArgs e = new TransferCompletedEventArgs( this);
                    e.SessionGuid = SessionGuid;
                    e.CustomObject = CustomObject;
                    e.RetryInfo = RetryInfo;
                    e.FilesTransfered = new List<TransferInfo>();
                    FTPFileInfo ftpFile = new FTPFileInfo();
                    ftpFile.FileName = ftpFileName;
                    // The size reported in the completion event is read from the local file after
                    // the download has finished.
                    ftpFile.SizeInBytes = GetLocalFileSize(localFilePath);
                    e.FilesTransfered.Add(new TransferInfo { Dest = localFilePath, FileInfo =  ftpFile, Source = ftpFileName});
                    copy4(this, e);
                }
            }
            catch (Exception ex)
            {
                // The same retry policy as the upload: after a successful reconnect
                // ResumeDownloadFile continues and this exception is swallowed. Otherwise
                // ExceptionHandler runs and the exception is rethrown.
                bool retry = IsConnectionLostException(ex);
                if (retry)
                {
                    retry = ReconnectRetryLoop();
                    if (retry)
                    {
                        Logger.Log(string.Format("! Retry download file {0}", localFilePath));
                        ResumeDownloadFile(localFilePath, ftpFileName);
                    }
                    else
                    {
                        ExceptionHandler(ex);
                        throw;
                    }
                }
                else
                {
                    ExceptionHandler(ex);
                    throw;
                }
            }
            finally
            {
                ImplicitConnection = previousImplicit;
                DisconnectImplicit();
                AsyncInProgress = false;
                IsBusy = false;
            }
		}

		/// <summary>
		/// Download a binary or text file
		/// </summary>
		/// <param name="localStream">The stream to write the downloaded data to</param>
		/// <param name="ftpFileName">The remote file name. May be full or relative to the current directory.
		/// Examples /group1/groupfile.txt and \photos\pic.jpg</param>
		/// <param name="restart">The position to restart at.  After a failed transfer restart the download</param>
        /// <param name="subCall">If the call is internal</param>
        internal void DownloadStream(Stream localStream, string ftpFileName, long restart, bool subCall)
        {
            bool previousImplicit = ImplicitConnection;
            ImplicitConnection = false;

            IsBusy = true;
            try
            {
                // As in the public methods, the async check receives true only for an external
                // call made while a transfer is flagged.
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                IsCancelled = false;

                if (!Util.InternalCall())
                {
                    if (restart > 0)
                        Logger.Log(String.Format("DownloadStream {0}, {1}", ftpFileName, restart));
                    else
                        Logger.Log(String.Format("DownloadStream {0}", ftpFileName));
                }

                var copy = TransferStartedEvent;
                if (!subCall && copy != null)
                {
                    TransferStartedEventArgs e = new TransferStartedEventArgs();
                    e.SessionGuid = SessionGuid;
                    e.CustomObject = CustomObject;
                    copy(this, e);
                }

                Connect(true);
                // The size lookup happens after Connect. The local stream check then receives the
                // restart offset to test against.
                long remoteFileSize = CachedFileSize(ftpFileName);
                VerifyFtpPathForDownload(ftpFileName, remoteFileSize, restart);
                VerifyLocalStreamForDownload(localStream, restart);

                string filename;

                //Put World wide directory separator
                ftpFileName = ftpFileName.Replace(System.IO.Path.DirectorySeparatorChar, FtpDirectorySeparator);

                var offset = ftpFileName.LastIndexOf(FtpDirectorySeparator);
                if (offset == -1)
                {
                    filename = ftpFileName;
                }
                else
                {
                    CurrentDirectory = ftpFileName.Substring(0, offset);
                    filename = ftpFileName.Substring(offset + 1);
                }

                ClearProgress();

                TransferStart = DateTime.Now;

                ProgressArgs.TotalBytesToTransfer = remoteFileSize - restart;

                CurrentFileBeingTransferred = "stream";
                CurrentFileBeingTransferredDestination = filename;
                CurrentDirectoryBeingTransferred = String.Empty;
                CurrentFileNumber = 0;
                FileCount = 1;

                // Changing to the split-off directory lets GetBinary and GetAscii work with the
                // bare file name.
                ChangeDirectory(CurrentDirectory);

                try
                {
                    // WriteTimeout can throw even on streams that report CanTimeout, so a failure
                    // is only logged and the download goes on.
                    if (localStream.CanTimeout)
                    {
                        //Might not be supported on SslStream
                        localStream.WriteTimeout = ReadWriteTimeout;
                    }
                }
                catch
                {
                    Logger.Log("WriteTimeout cannot be set on local stream");
                }

                // Only the binary path receives the restart offset. Both paths receive the remote
                // size that was looked up above.
                if (UseBinary)
                {
                    GetBinary(localStream, filename, remoteFileSize, restart);
                }
                else
                {
                    GetAscii(localStream, filename, remoteFileSize);
                }

                CurrentFileNumber++;

                // This restore and disconnect happen for subCall calls too, and both are repeated
                // in the finally block.
                ImplicitConnection = previousImplicit;
                DisconnectImplicit();

                if (!subCall)
                {
                    ImplicitConnection = previousImplicit;
                    DisconnectImplicit();
                    AsyncInProgress = false;
                    IsBusy = false;
                    // Chunk-mode state and the length cap are cleared only on direct calls. For
                    // subCall calls the state is left for the caller.
                    _chunkMode = false;
                    _chunkModeOriginalLocalStreamLength = 0;
                    _maxRequestedLength = long.MaxValue;

                    var copyFile = FileTransferCompleteEvent;
                    if (copyFile != null)
                    {
                        FileCompleteEventArgs e = new FileCompleteEventArgs();
                        e.FtpDirectory = CurrentDirectory;
                        e.FtpFilename = ftpFileName;
                        copyFile(this, e);
                    }

                    TransferCompleteEventHandler copyFtp = TransferCompleteEvent;
                    if (copyFtp != null)
                    {
                        TransferCompletedEventArgs e = new TransferCompletedEventArgs( this);
                        e.SessionGuid = SessionGuid;
                        e.CustomObject = CustomObject;
                        e.RetryInfo = RetryInfo;
                        e.FilesTransfered = new List<TransferInfo>();
                        FTPFileInfo ftpFile = new FTPFileInfo();
                        ftpFile.FileName = ftpFileName;
                        ftpFile.SizeInBytes = localStream.Length;
                        e.FilesTransfered.Add(new TransferInfo {Dest = null, FileInfo = ftpFile, Source = ftpFileName});
                        copyFtp(this, e);
                    }
                }
            }
            catch (Exception ex)
            {
                if (IsConnectionLostException(ex) && ReconnectRetryLoop())
                {
                    //Only wipe out the progress if we need to resume the transfer, otherwise keep it
                    if (_chunkMode)
                    {
                        // The growth of the local stream since chunk mode began is the amount
                        // already received. For example, an original length of 1,000 and a current
                        // length of 1,600 give 600: the cap shrinks by 600 and the recursive call
                        // restarts 600 bytes further on, with subCall true so it raises no events.
                        var gainedFromLastBreak = localStream.Length - _chunkModeOriginalLocalStreamLength;

                        //Make smaller since we have the data
                        _maxRequestedLength -= gainedFromLastBreak;
                        DownloadStream(localStream, ftpFileName, restart + gainedFromLastBreak, true);
                    }
                    else
                    {
                        // Outside chunk mode, recovery is handed to ResumeDownloadStream.
                        ResumeDownloadStream(localStream, ftpFileName);
                    }
                }
                else
                {
                    ExceptionHandler(ex);
                    throw;
                }
            }
            finally
            {
                ImplicitConnection = previousImplicit;
                DisconnectImplicit();
            }
        }

        #endregion

        #region File Methods

        public bool DeleteFile(string fileName)
		{
            // The previous busy value is restored rather than cleared, so calling this from inside
            // another busy operation leaves the client busy.
            bool previousIsBusy = IsBusy;
            IsBusy = true;

            bool previousImplicit = ImplicitConnection;
            ImplicitConnection = false;

            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                Logger.Log("DeleteFile " + fileName);
                Connect(true);

                // No separator rewrite happens here, unlike the transfer methods. A separator at a
                // position above 0 moves CurrentDirectory, so "/pub/a.txt" gives offset 4,
                // directory "/pub" and name "a.txt". A leading separator alone at offset 0 keeps
                // CurrentDirectory and only strips it from the name.
                int offset = fileName.LastIndexOf(FtpDirectorySeparator);
                if (offset > 0)
                {
                    CurrentDirectory = fileName.Substring(0, offset);
                }

                if (offset > -1)
                    fileName = fileName.Substring(offset + 1);

                ChangeDirectory(CurrentDirectory);
                // DELE is sent with the bare name after changing directory, so the name resolves
                // against CurrentDirectory.
                WriteCommand("DELE {0}", fileName);

                WaitResponse(0);

                // Success means a reply code in the 2xx range, so 250 returns true and 550 returns
                // false instead of throwing.
                return LastFtpResponse.Code.ToString().StartsWith("2");
            }
            catch (Exception ex)
            {

                if (IsConnectionLostException( ex ) && ReconnectRetryLoop())
                {
                    // The retry passes the already-stripped name, which resolves against the
                    // CurrentDirectory set before the failure.
                    return DeleteFile(fileName);
                }

                ExceptionHandler(ex);
                throw;
            }
            finally
            {
                ImplicitConnection = previousImplicit;
                DisconnectImplicit();
                IsBusy = previousIsBusy;
            }
		}
        #endregion

	    #region Directory Methods

        /// <summary>
        /// If a text is made up of lines that appear as one line it will try and make them separate
        /// This method is used when the client can not handle a file like /photos/profile/graduation.jpg-rwxrwxrwx   1 user      UsersX     663314 09-22-16  01:21AM  
        /// </summary>
        /// <param name="line">An un-parsable string</param>
        /// <returns>A parsable string, if it could not be fixed the same string is returned (that is a good thing)</returns>
        private string PreprocessLongLine(string line)
        {
            // Blank input, and text that already has a line break inside it, is returned
            // unchanged. Only a single run-on line is split.
            if (line.Trim().Length == 0 || line.Trim().IndexOf("\n") >= 0) return line;

            #region Try and fix /photo/camera/file.jpg-rwxrwxrwx   1 user      UsersX     663314 09-22-16  01:21AM  
            // A CRLF is inserted before every match of the permission pattern. If that produced a
            // line break, the trimmed text is returned at once and the timestamp step is skipped.
            Regex permission = new Regex("(?<permission>([\\-d][\\-r][\\-w][\\-xs]?){3})");
            line = permission.Replace(line, "\r\n${permission}");
            if (line.Trim().IndexOf("\n") >= 0) return line.Trim();
            #endregion

            #region Try and fix 09-22-16  01:16AMfile.jpg
            // This runs only when the permission step found nothing. It inserts a CRLF before each
            // date of the form two digits, dash, two digits, dash, two digits, followed by spaces
            // and an hour:minute with an AM or PM suffix.
            Regex timestamp = new Regex("(?<timestamp>\\d{2}\\-\\d{2}\\-\\d{2}\\s+\\d{2}:\\d{2}[Aa|Pp][mM])");
            line = timestamp.Replace(line, "\r\n${timestamp}");
            #endregion

            return line;
        }

        /// <summary>
        /// Parses a directory listing using the standard FTP format, which gives you machine readable data!
        /// "MLSD -a" gives a line like:
        /// type=cdir;modify=20160503154236;perm=el; .
        /// type=pdir;modify=20121024094244;UNIX.mode=0775;perm=e; ..
        /// type=file;size=4077;modify=20160831222008;UNIX.mode=0775;unique=1000004g3608717; abc.html
        /// type=file;size=503;modify=20150129100007;UNIX.mode=0664;unique=1000004g2ed585b; ad-biz.php
        /// </summary>
        /// <param name="rawListing">A raw directory listing from "MLSD -a"</param>
        /// <returns>A list of FTPFileInfos</returns>
        public List<FTPFileInfo> ParseStandardDirectoryListing(string rawListing)
        {
            List<FTPFileInfo> result = new List<FTPFileInfo>();
            // Null or empty input yields an empty list rather than an exception.
            if (string.IsNullOrEmpty(rawListing))
                return result;

            //Trim any leading spaces
            rawListing = rawListing.Trim();

            //Unix?
            rawListing = rawListing.Replace("\r\n", "\n");

            var lines = rawListing.Split('\n'); 
            foreach (var line in lines)
            {
                FTPFileInfo resultItem = new FTPFileInfo();

                // Fact keys and values are looked up in a lowercased copy so that their case does
                // not matter. The file name is taken from the original line so its case is
                // preserved.
                var lowerLine = line.ToLower();

                var fileType = Util.StringBetween(lowerLine, "type=", ";");

                //Everything should be valid, but just in case...
                if (fileType != null)
                {
                    // The current and parent entries (cdir, pdir) are kept as directories
                    // alongside ordinary dir entries. Any other type value skips the line through
                    // continue, and so adds no entry.
                    switch (fileType)
                    {
                        case "cdir":
                        case "pdir":
                        case "dir":
                            resultItem.IsDirectory = true;
                            break;

                        case "file":
                            resultItem.IsDirectory = false;
                            if (lowerLine.Contains("size="))
                            {
                                // Convert.ToInt64 throws FormatException if the size fact is not
                                // numeric.
                                resultItem.SizeInBytes = Convert.ToInt64(Util.StringBetween(lowerLine, "size=", ";"));
                            }
                            break;

                        default:
                            continue;
                    }

                    // Only the first fourteen characters of the modify fact are parsed, so any
                    // fractional seconds are dropped. The value is treated as UTC and converted to
                    // local time. A value shorter than fourteen characters makes Substring throw.
                    if (lowerLine.Contains("modify="))
                    {
                        //"MLSD -a" ignores the time portion but in case the server offers it
                        DateTime d =
                        DateTime.SpecifyKind(
                            DateTime.ParseExact(
                                Util.StringBetween(lowerLine, "modify=", ";")
                                    .Substring(0, "yyyyMMddHHmmss".Length), "yyyyMMddHHmmss", CultureInfo.InvariantCulture), DateTimeKind.Utc);
                        resultItem.Modified = d.ToLocalTime();
                    }

                    // The name is whatever follows the last semicolon, trimmed. For example,
                    // "type=file;size=503; ad-biz.php" gives "ad-biz.php", but a name that itself
                    // contains a semicolon keeps only its last part.
                    resultItem.FileName = line.Substring(line.LastIndexOf(';')+1).Trim();

                    result.Add(resultItem);
                }
            }

            return result;
        }


        /// <summary>
        /// If true the line is two lines suffixed by *MEM
        /// Example:
        /// DFSMVRC  *MEM    $HLQ1.ABC.XYZ(A
        ///                                  0000000000    35   35 06-07-16 16:43:05    
        /// </summary>
        /// <param name="line">Line to check</param>
        /// <returns>If the line was a double *MEM line</returns>
        private bool DoubleLineFormat(string line)
        {
            // The pattern matches a word, whitespace, the literal *MEM, whitespace, then a dollar
            // sign, with everything after it captured as the name.
            string pattern = @"^\w+\s+\*MEM\s+\$(?<name>.+)";
            return Regex.IsMatch(line, pattern);
        }

        /// <summary>
        /// Turns LIST output into FTPFileInfo entries. The text is normalized in stages, joined
        /// where a record spans two lines, matched line by line through FindRegex, built into
        /// entries, and finally passed through MarkLinkedDirectoryOrFile. Only an exactly empty
        /// string returns early; a null argument reaches the Replace call below and throws
        /// NullReferenceException.
        /// </summary>
        public List<FTPFileInfo> ParseDirectoryListing(string rawDirectoryListing)
        {
            // The pattern matches a whole line of non-semicolon text followed by a semicolon and
            // digits only, such as "NAME.TXT;1". Such a line is joined with the line after it.
            var twoLineFormat = new Regex("^[^;]+;\\d+$");
            List<FTPFileInfo> result = new List<FTPFileInfo>();
            if (rawDirectoryListing == string.Empty)
                return result;

            rawDirectoryListing = rawDirectoryListing.Replace("/r/n", "\n");
            rawDirectoryListing = rawDirectoryListing.TrimStart();

            //Handle Vms
            rawDirectoryListing = ParseVms(rawDirectoryListing);
            
            //Handle 2 line format as single item with line feed
            rawDirectoryListing = PreprocessLongLine(rawDirectoryListing);

            //Unix
            rawDirectoryListing = rawDirectoryListing.Trim().Replace("\r\n", "\n");

            //Split into an array of lines;
            var lines = rawDirectoryListing.Split('\n');

            //Iterate through each line
            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i];

                //2 line format
                if (twoLineFormat.IsMatch(line))
                {
                    //Concat next line
                    i++;
                    line = line + " " + lines[i];
                }

                line = line ?? string.Empty;

                //Remove "total 80"
                line = RegexCache.Find("^total\\s\\d+$").Replace(line, string.Empty);
                if (string.IsNullOrEmpty(line.Trim()))
                    continue;

                // A line no pattern recognizes is skipped silently, unless StrictDirectoryParsing
                // is set. In that case IsBusy is cleared and the parse aborts with the offending
                // line in the message.
                var match = FindRegex(line);
                if (match == null)
                {
                    if (StrictDirectoryParsing)
                    {
                        IsBusy = false;
                        throw new Exception("FTP server has returned an unrecognized directory listing format.  Contact support and we will be happy to add it for you.  Could not parse line: " + line);
                    }
                    continue;
                }

                //An Example of a "double" line
                //DFSMVRC  *MEM    $HLQ1.ABC.XYZ(ABD)                                                                        
                //                                 0000000000    35  35 06-07-16 16:43:05 

                //In this case we have gotten a match already (the pds) and need to add a mapped name of the member

                if (DoubleLineFormat(line) && result.Count > 0)
                {
                    result[result.Count - 1].MappedName = match.Groups["name"].Value;
                }
                else
                {
                    //Create a entry
                    var ftpFileInfo = BuildFtpFileInfo(match);

                    //Add this line
                    result.Add(ftpFileInfo);
                }
            }

            // Link marking runs once over the finished list, after every entry exists, rather than
            // line by line.
            MarkLinkedDirectoryOrFile(result);

            return result;
        }

        private FTPFileInfo BuildFtpFileInfo(Match match)
        {
            FTPFileInfo fi = new FTPFileInfo();

            //Get the timestruct
            fi.Modified = ParseTime(match.Groups["timestamp"].Value);

            //Adjust for GMT
            fi.Modified = fi.Modified.AddHours(HourDifference * -1);

            //Set the name
            fi.FileName = match.Groups["name"].Value;

            if (!string.IsNullOrEmpty(match.Groups["permission"].Value))
            {
                fi.Permissions = match.Groups["permission"].Value;
            }

            // The branches are tried in order and only the first that applies sets the kind and
            // size: migrated, then record format, then link, then directory marker, then missing
            // size, and otherwise a plain file.
            if (!string.IsNullOrEmpty(match.Groups["migrated"].Value))
            {
                fi.IsDirectory = false;
                fi.SizeInBytes = 0;
            }
            else if (!string.IsNullOrEmpty(match.Groups["recfm"].Value))
            {
                //PDS
                //AI.RUSS.TEST          461  1  06-01-16 16:18:57    REC SIZE ---\> 1024
                fi.SizeInBytes = (long.Parse(match.Groups["size"].Value) * 830) * 1024;
                fi.IsDirectory = false;
            }
            else if (match.Groups["link"].Value == "l")
            {
                // Links are recorded as directories with their target in LinkedName.
                // MarkLinkedDirectoryOrFile runs over the list afterwards.
                fi.IsLinked = true;
                fi.IsDirectory = true;
                fi.LinkedName = match.Groups["linkedname"].Value;
            }
            else if (match.Groups["dir"].Value == "d" || match.Groups["dir"].Value == "<DIR>" ||
                     match.Groups["dir"].Value == "DIR" || match.Groups["dir"].Value == "PO")
            {
                fi.IsDirectory = true;
            }
            else if (string.IsNullOrEmpty(match.Groups["size"].Value))
            {
                fi.IsDirectory = true;
            }
            else
            {
                // long.Parse throws if the size group holds non-numeric text.
                fi.SizeInBytes = long.Parse(match.Groups["size"].Value);
                fi.IsDirectory = false;
            }

            return fi;
        }

        /// <summary>
        /// Gets the directory listing and parses it into a object
        /// </summary>
        /// <returns>The Directory Listing at the current FTP Directory</returns>
        public List<FTPFileInfo> GetDirectoryListing()
		{
            try
            {
                // This method does no busy or implicit-connection handling of its own. Connection
                // work is left to the raw listing call it makes.
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                Logger.Log("GetDirectoryListing " + CurrentDirectory);
                // UseStandardDirectoryListing chooses between the MLSD fact parser and the LIST
                // line parser. Each parser is fed the raw text from its matching command.
                if (UseStandardDirectoryListing)
                {
                    return ParseStandardDirectoryListing(GetRawStandardDirectoryListing());
                }
                else
                {
                    return ParseDirectoryListing(GetRawDirectoryListing());
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
		}

        /// <summary>
        /// Get a list of file names in a directory, leveraging the NLST command
        /// </summary>
        /// <returns>The file or directory names in a directory</returns>
        public string GetNameList()
        {
            // The previous busy value is restored in finally rather than cleared, as in
            // DeleteFile.
            bool previousIsBusy = IsBusy;
            IsBusy = true;

            bool previousImplicit = ImplicitConnection;
            ImplicitConnection = false;

            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                StringBuilder builder = new StringBuilder(4096);

                Logger.Log("GetNameList " + CurrentDirectory);

                Connect(true);

                ChangeDirectory(CurrentDirectory);

                try
                {
                    if (!_inBinaryMode)
                    {
                        WriteCommand("TYPE I");
                        WaitResponse(200);
                    }

                    // Stream mode is set, and the data socket is prepared before NLST, because FTP
                    // needs the data connection arranged before the transfer command is sent.
                    WriteCommand("MODE S");
                    WaitResponse(0);

                    PrepareSockets();

                    WriteCommand("NLST");

                    // Codes 125 and 150 mean data will follow. A 550 reply is accepted here too,
                    // and it makes every later step skip the data read, so the method returns an
                    // empty string.
                    WaitResponse(new int[] { 125, 150, 550 });

                    // In active mode the server connects back, so the incoming connection is
                    // accepted and the listener closed. In passive mode the existing data socket's
                    // stream is authenticated instead.
                    if (LastFtpResponse.Code != 550 && !UsePassive)
                    {
                        //Get ready for the response
                        this._socketData = _socketListen.Accept();
                        _socketListen.Close();
                    }
                    else if (LastFtpResponse.Code != 550)
                    {
                        //Upgrade
                        _socketData.AuthenticateStream();
                    }

                    try
                    {
                        if (LastFtpResponse.Code != 550)
                        {
                            // Lines are read until ReadLine returns null, and each is stored with
                            // Environment.NewLine, so the result uses the local line ending.
                            string line = _socketData.ReadLine();
                            Logger.Log(line);

                            while (line != null)
                            {
                                builder.Append(line);
                                builder.Append(Environment.NewLine);
                                line = _socketData.ReadLine();
                                Logger.Log(line);
                            }
                        }
                    }
                    finally
                    {
                        // The data socket is closed before the final reply is awaited, which lets
                        // the server finish the transfer and send 200, 226 or 250. After a 550 no
                        // further reply is read.
                        _socketData.Close();
                        if (LastFtpResponse.Code != 550)
                            WaitResponse(new int[] { 200, 226, 250 });
                    }
                }
                finally
                {
                    // Both sockets are closed again here, so they are released even when an
                    // exception escaped the data read.
                    _socketListen.Close();
                    _socketData.Close();
                }

                return builder.ToString();

            }
            catch (Exception ex)
            {
                if (IsConnectionLostException(ex) && ReconnectRetryLoop())
                {
                    // After a successful reconnect the whole listing is requested again from the
                    // start. Earlier partial output is discarded.
                    return GetNameList();
                }

                ExceptionHandler(ex);
                throw;
            }
            finally
            {
                ImplicitConnection = previousImplicit;
                DisconnectImplicit();
                IsBusy = previousIsBusy;

            }
        }

        /// <summary>
        /// Get the raw results of the MLSD command "MLSD -a"
        /// </summary>
        /// <returns>Key=value pair format of directory data like modify time/bytes</returns>
        public string GetRawStandardDirectoryListing()
        {
            // Both raw listing methods pass only their command word to the shared
            // GetRawDirectoryListing(string) overload, which performs the transfer.
            return GetRawDirectoryListing("MLSD");
        }

        /// <summary>
        /// Get the raw results of a "LIST -a" command
        /// </summary>
        /// <returns>The raw directory listing in the FTP server's format</returns>
        public string GetRawDirectoryListing()
        {
            return GetRawDirectoryListing("LIST");
        }
        #endregion

        #endregion
    }
}
