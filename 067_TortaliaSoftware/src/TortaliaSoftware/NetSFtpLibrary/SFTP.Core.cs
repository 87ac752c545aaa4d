using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using KellermanSoftware.Common;
using Renci.SshNet;
using Renci.SshNet.Common;
using TortaliaSoftware.NetSFtpLibrary.Implementation;
using TortaliaSoftware.NetSFtpLibrary.Interfaces;

namespace TortaliaSoftware.NetSFtpLibrary
{
    /// <summary>
    /// The core of the SFTP class: settings, events, connection, listing, file and directory operations and the
    /// transfers that the public methods of the other parts hand on to. The SSH work is done by SSH.NET through
    /// the IExternalSFTPChannel.
    /// </summary>
    public partial class SFTP : IDisposable
    {
        #region Delegates
        /// <summary>Event Handler delegate Signature for the progress events</summary>
        public delegate void TransferProgressChangedEventHandler(object sender, TransferProgressChangedEventArgs e);

        /// <summary>Event Handler delegate Signature for the end of a transfer</summary>
        public delegate void TransferCompleteEventHandler(object sender, TransferCompletedEventArgs e);

        /// <summary>Event Handler delegate Signature for the start of a transfer</summary>
        public delegate void TransferStartedEventHandler(object sender, TransferStartedEventArgs e);

        /// <summary>Event Handler delegate Signature for each file of a directory transfer</summary>
        public delegate void FileTransferCompleteEventHandler(object sender, FileCompleteEventArgs e);

        internal delegate void TransferFileDelegate(string localFilePath, string ftpFileName, long restart);
        internal delegate void TransferStreamDelegate(Stream localStream, string ftpFileName, long restart);
        internal delegate List<TransferInfo> TransferDirectoryDelegate(string localDirectory, string ftpDirectory, bool subDirectories, DirectoryTransferModes mode, object filter);
        #endregion

        #region Fields
        private readonly object _locker = new object();
        private readonly Logger _logger = new Logger();
        private readonly ParallelFtpLogic _parallelFtpLogic = new ParallelFtpLogic();
        private IExternalSFTPChannel _channel;
        private bool _connectedImplicitly;
        private string _internalPath = string.Empty;
        private TransferProgressChangedEventArgs _progressArgs = new TransferProgressChangedEventArgs();
        private TransferProgressChangedEventArgs _fileProgressArgs = new TransferProgressChangedEventArgs();
        private long _overallOffset;
        private string _lastCachedFileSizeName;
        private string _lastCachedFileSizeDir;
        private long _lastCachedFileSize;
        #endregion

        /// <summary>
        /// A new SFTP client; set HostAddress, UserName and Password (or SshKeyFile) and call Connect
        /// </summary>
        public SFTP()
        {
            Port = 22;
            ImplicitConnection = true;
            Proxy = new ProxyInfo();
            ReadWriteTimeout = 60000;
            SessionGuid = Guid.NewGuid();
            OverwriteFiles = true;
            LastFtpCommand = new FtpCommand(string.Empty);
            LastFtpResponse = new FtpResponse(0, string.Empty);
        }

        #region Events
        /// <summary>Progress of the current file</summary>
        public event TransferProgressChangedEventHandler FileProgressEvent;

        /// <summary>Progress of the whole transfer (all files of a directory transfer)</summary>
        public event TransferProgressChangedEventHandler OverallProgressEvent;

        /// <summary>Raised when a transfer ends, also when it failed (LastException)</summary>
        public event TransferCompleteEventHandler TransferCompleteEvent;

        /// <summary>Raised when a transfer starts</summary>
        public event TransferStartedEventHandler TransferStartedEvent;

        /// <summary>Raised for each file of a directory transfer</summary>
        public event FileTransferCompleteEventHandler FileTransferCompleteEvent;
        #endregion

        #region Properties
        /// <summary>The SSH server's host name or address</summary>
        public string HostAddress { get; set; }

        /// <summary>The SSH port, 22 by default</summary>
        public int Port { get; set; }

        /// <summary>The user to log in as</summary>
        public string UserName { get; set; }

        /// <summary>The password (also answered to keyboard-interactive prompts); null skips password authentication</summary>
        public string Password { get; set; }

        /// <summary>Path of a private key file (OpenSSH or PuTTY form)</summary>
        public string SshKeyFile { get; set; }

        /// <summary>A private key in memory, used when SshKeyFile is not set</summary>
        public MemoryStream SshKeyStream { get; set; }

        /// <summary>The passphrase of the private key</summary>
        public string SshPassphrase { get; set; }

        /// <summary>Offer only FIPS-approved ciphers, key exchanges and MACs</summary>
        public bool FipsCompliantMode { get; set; }

        /// <summary>Comma-separated ciphers to allow instead of all</summary>
        public string OverrideCiphers { get; set; }

        /// <summary>Comma-separated key exchange algorithms to allow instead of all</summary>
        public string OverrideKeyExchanges { get; set; }

        /// <summary>Comma-separated MAC algorithms to allow instead of all</summary>
        public string OverrideMacs { get; set; }

        /// <summary>The proxy to connect through</summary>
        public ProxyInfo Proxy { get; set; }

        /// <summary>Timeout in milliseconds of connecting and of each SFTP request</summary>
        public int ReadWriteTimeout { get; set; }

        /// <summary>Each method connects and disconnects by itself when not connected</summary>
        public bool ImplicitConnection { get; set; }

        /// <summary>True while connected to the server</summary>
        public bool IsConnected => _channel != null && _channel.IsConnected;

        /// <summary>True while a method runs</summary>
        public bool IsBusy { get; set; }

        /// <summary>True while an asynchronous transfer runs</summary>
        public bool AsyncInProgress { get; set; }

        /// <summary>Set by Cancel; the running transfer stops</summary>
        public bool IsCancelled { get; set; }

        /// <summary>Identifies this session in the event arguments</summary>
        public Guid SessionGuid { get; set; }

        /// <summary>The object given to an asynchronous method, handed back in the events</summary>
        public object CustomObject { get; set; }

        /// <summary>The last exception a method raised</summary>
        public Exception LastException { get; set; }

        /// <summary>Overwrite existing local files when downloading a directory</summary>
        public bool OverwriteFiles { get; set; }

        /// <summary>Overwrite read only local files when downloading a directory</summary>
        public bool OverwriteReadOnlyFiles { get; set; }

        /// <summary>Skip local directories that cannot be read when uploading a directory</summary>
        public bool IgnoreDirectoriesWithNoPermission { get; set; }

        /// <summary>Which files a synchronization copies</summary>
        public SynchronizationMode SynchronizationMode { get; set; }

        /// <summary>Hours the server clock is ahead of the local one (CalcHourDifference)</summary>
        public double HourDifference { get; set; }

        /// <summary>The host CalcHourDifference last measured</summary>
        public string LastConnectedHost { get; set; }

        /// <summary>The last request sent, in FTP form ("stat", "rm", "mkdir" ... and its path)</summary>
        public FtpCommand LastFtpCommand { get; set; }

        /// <summary>The answer to the last request: 0 (OK) or the SFTP status code, and its text</summary>
        public FtpResponse LastFtpResponse { get; set; }

        /// <summary>The file being transferred</summary>
        public string CurrentFileBeingTransferred { get; set; }

        /// <summary>The directory of the file being transferred</summary>
        public string CurrentDirectoryBeingTransferred { get; set; }

        /// <summary>The files a directory transfer found to transfer</summary>
        public List<TransferInfo> FilesToTransfer { get; set; }

        /// <summary>Number of files of the directory transfer</summary>
        public int FileCount { get; set; }

        /// <summary>Number of directories of the directory transfer</summary>
        public int DirectoryCount { get; set; }

        /// <summary>Number of files a directory transfer skipped</summary>
        public int SkippedFiles { get; set; }

        /// <summary>Bytes of the files a directory transfer skipped</summary>
        public long BytesSkipped { get; set; }

        internal RetryInfo RetryInfo { get; set; }

        /// <summary>
        /// The remote directory the methods work in, ending with "/"; empty is the login directory, which becomes its
        /// full path on connecting. A full path assigned replaces it, a relative one goes below it, "" resets it.
        /// </summary>
        public string CurrentDirectory
        {
            get { lock (_locker) { return _internalPath; } }
            set
            {
                string path = (value ?? string.Empty).Replace('\\', '/');
                lock (_locker)
                {
                    if (path.Length > 0 && !path.StartsWith("/"))
                        path = _internalPath + path;
                    if (path.Length > 0 && !path.EndsWith("/"))
                        path += "/";
                    path = Regex.Replace(path, "/{2,}", "/");
                    while (Regex.IsMatch(path, "/[^/]+/\\.\\./"))
                        path = Regex.Replace(path, "/[^/]+/\\.\\./", "/");
                    _internalPath = path.Replace("/./", "/");
                }
            }
        }

        /// <summary>The parent of the current directory</summary>
        public string ParentDirectory
        {
            get
            {
                string temp = CurrentDirectory.TrimEnd('/');
                if (temp.Length == 0)
                    return CurrentDirectory;
                int pos = temp.LastIndexOf('/');
                return pos < 0 ? string.Empty : temp.Substring(0, pos + 1);
            }
        }

        internal static string AssemblyVersion => typeof(SFTP).Assembly.GetName().Version.ToString();

        internal static string LocalApplicationDataPath => DefaultFileSystemStorage.LocalApplicationDataPath;
        #endregion

        #region Connection
        /// <summary>
        /// Connects and logs in unless connected; an implicit connection is closed again by DisconnectImplicit
        /// </summary>
        internal string Connect(bool implicitConnect)
        {
            lock (_locker)
            {
                if (IsConnected)
                    return _channel.ServerVersion;

                if (string.IsNullOrEmpty(HostAddress))
                    throw new ArgumentException("HostAddress is required");

                _logger.Log($"Connect {HostAddress}:{Port} as {UserName}");
                IsCancelled = false;

                ConnectionInfo info = ConnectionInfoBuilder.BuildConnectionInfo(this);
                if (ReadWriteTimeout > 0)
                    info.Timeout = TimeSpan.FromMilliseconds(ReadWriteTimeout);

                foreach (AuthenticationMethod method in info.AuthenticationMethods)
                {
                    if (method is KeyboardInteractiveAuthenticationMethod keyboard)
                        keyboard.AuthenticationPrompt += KeyboardPrompt;
                }

                var channel = new ExternalSFTPChannel(info);
                channel.Timeout = ReadWriteTimeout;
                channel.Connect();
                _channel = channel;
                _connectedImplicitly = implicitConnect;
                if (!_internalPath.StartsWith("/"))
                    _internalPath = channel.GetFullPath(_internalPath).TrimEnd('/') + "/";

                _logger.Log("Connected: " + channel.ServerVersion);
                return channel.ServerVersion;
            }
        }

        private void KeyboardPrompt(object sender, AuthenticationPromptEventArgs e)
        {
            foreach (AuthenticationPrompt prompt in e.Prompts)
                prompt.Response = Password ?? string.Empty;
        }

        /// <summary>
        /// Closes the connection
        /// </summary>
        public void Disconnect()
        {
            lock (_locker)
            {
                if (_channel == null)
                    return;

                _logger.Log("Disconnect");
                try
                {
                    _channel.Disconnect();
                }
                finally
                {
                    _channel = null;
                    _connectedImplicitly = false;
                }
            }
        }

        /// <summary>
        /// Closes a connection that a method opened by itself
        /// </summary>
        internal void DisconnectImplicit()
        {
            if (ImplicitConnection && _connectedImplicitly && !AsyncInProgress)
                Disconnect();
        }

        /// <summary>
        /// Disconnects
        /// </summary>
        public void Dispose()
        {
            Disconnect();
        }
        #endregion

        #region Directory and file operations
        /// <summary>
        /// The server path of a name: a full path stands for itself, other names are below CurrentDirectory
        /// </summary>
        private string RemotePath(string name)
        {
            name = (name ?? string.Empty).Replace('\\', '/');
            return name.StartsWith("/") ? name : CurrentDirectory + name;
        }

        internal string JoinPaths(string path1, string path2)
        {
            if (string.IsNullOrEmpty(path1))
                return path2;
            return path1.TrimEnd('/') + "/" + path2.TrimStart('/');
        }

        /// <summary>
        /// Makes a directory the current one
        /// </summary>
        internal void ChangeDirectory(string directoryName)
        {
            CurrentDirectory = directoryName;
        }

        /// <summary>
        /// Runs one SFTP request on the (implicit) connection and keeps its command and answer
        /// </summary>
        private T RunCommand<T>(string command, string path, Func<T> request)
        {
            bool oldBusy = IsBusy;
            IsBusy = true;
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                Connect(true);
                LastFtpCommand = new FtpCommand(command + " " + path);
                _logger.Log(LastFtpCommand.ToString());
                try
                {
                    T result = request();
                    LastFtpResponse = new FtpResponse(0, "OK");
                    return result;
                }
                catch (SftpPathNotFoundException ex)
                {
                    LastFtpResponse = new FtpResponse(2, ex.Message);
                    throw;
                }
                catch (SftpPermissionDeniedException ex)
                {
                    LastFtpResponse = new FtpResponse(3, ex.Message);
                    throw;
                }
                catch (SshException ex)
                {
                    LastFtpResponse = new FtpResponse(4, ex.Message);
                    throw;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
            finally
            {
                DisconnectImplicit();
                IsBusy = oldBusy;
            }
        }

        /// <summary>
        /// Lists the current directory
        /// </summary>
        public List<FTPFileInfo> GetDirectoryListing()
        {
            List<FTPFileInfo> list = RunCommand("ls", CurrentDirectory, () => _channel.GetDirectoryListing(CurrentDirectory));
            foreach (FTPFileInfo info in list)
                info.Modified = info.Modified.AddHours(-HourDifference);
            return list;
        }

        /// <summary>
        /// The entries of the current directory whose names match the regular expression
        /// </summary>
        public List<FTPFileInfo> GetDirectoryListing(Regex regularExpression, bool includeDirectories)
        {
            return GetDirectoryListing().FindAll(f => (includeDirectories || !f.IsDirectory) && regularExpression.IsMatch(f.FileName));
        }

        /// <summary>
        /// Creates a directory; false when it exists already
        /// </summary>
        public bool CreateDirectory(string directoryName)
        {
            return RunCommand("mkdir", RemotePath(directoryName), () => _channel.CreateDirectory(RemotePath(directoryName)));
        }

        /// <summary>
        /// Deletes a directory with all its contents
        /// </summary>
        public bool DeleteDirectory(string directoryName)
        {
            return RunCommand("rmdir", RemotePath(directoryName), () => { _channel.DeleteDirectory(RemotePath(directoryName)); return true; });
        }

        /// <summary>
        /// Deletes a file
        /// </summary>
        public bool DeleteFile(string fileName)
        {
            ClearCachedFileSize();
            return RunCommand("rm", RemotePath(fileName), () => { _channel.DeleteFile(RemotePath(fileName)); return true; });
        }

        /// <summary>
        /// True when the file exists
        /// </summary>
        public bool FileExists(string fileName)
        {
            return RunCommand("stat", RemotePath(fileName), () => _channel.Exists(RemotePath(fileName), out bool isDirectory) && !isDirectory);
        }

        /// <summary>
        /// True when the directory exists
        /// </summary>
        public bool DirectoryExists(string directoryName)
        {
            return RunCommand("stat", RemotePath(directoryName), () => _channel.Exists(RemotePath(directoryName), out bool isDirectory) && isDirectory);
        }

        /// <summary>
        /// Renames (or moves) a file
        /// </summary>
        public bool RenameFile(string oldName, string newName)
        {
            ClearCachedFileSize();
            return RunCommand("rename", RemotePath(oldName), () => { _channel.Rename(RemotePath(oldName), RemotePath(newName)); return true; });
        }

        /// <summary>
        /// Renames (or moves) a directory
        /// </summary>
        public bool RenameDirectory(string oldName, string newName)
        {
            return RenameFile(oldName, newName);
        }

        /// <summary>
        /// The modified date of a remote file, less HourDifference
        /// </summary>
        public DateTime GetFileDate(string fileName)
        {
            return RunCommand("stat", RemotePath(fileName), () => _channel.GetFileDate(RemotePath(fileName))).AddHours(-HourDifference);
        }

        /// <summary>
        /// The size of a remote file. A missing or forbidden file gives -1, its answer stays in LastFtpResponse
        /// for the download checks; other errors give -1 too, unless throwOnError.
        /// </summary>
        internal long GetFileSize(string fileName, bool throwOnError)
        {
            bool oldBusy = IsBusy;
            IsBusy = true;
            try
            {
                Connect(true);
                string remote = RemotePath(fileName);
                LastFtpCommand = new FtpCommand("stat " + remote);
                long size = _channel.GetFileSize(remote);
                LastFtpResponse = new FtpResponse(0, "OK");
                return size;
            }
            catch (SftpPathNotFoundException ex)
            {
                LastFtpResponse = new FtpResponse(2, ex.Message);
                return -1;
            }
            catch (SftpPermissionDeniedException ex)
            {
                LastFtpResponse = new FtpResponse(3, ex.Message);
                return -1;
            }
            catch (Exception ex)
            {
                _logger.Log(ex);
                if (throwOnError)
                    throw;
                return -1;
            }
            finally
            {
                DisconnectImplicit();
                IsBusy = oldBusy;
            }
        }
        #endregion

        #region Transfers
        /// <summary>
        /// Uploads a local file
        /// </summary>
        public void UploadFile(string localFilePath, string ftpFileName)
        {
            UploadFile(localFilePath, ftpFileName, 0);
        }

        /// <summary>
        /// Uploads a local file from the restart offset on, into the remote file at the same offset
        /// </summary>
        public void UploadFile(string localFilePath, string ftpFileName, long restart)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                VerifyLocalFilePathForUpload(localFilePath, restart);
                VerifyFtpPathForUpload(ftpFileName);

                RetryInfo = new RetryInfo(this) { CurrentDirectory = CurrentDirectory, LocalLocation = localFilePath, FtpLocation = ftpFileName, RestartOffset = restart, Action = RetryAction.UploadFile };
                using (Stream localStream = new FileStream(localFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    TransferFile(localStream, localFilePath, ftpFileName, restart, true, true);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Uploads a stream
        /// </summary>
        public void UploadStream(Stream localStream, string ftpFileName)
        {
            UploadStream(localStream, ftpFileName, 0);
        }

        /// <summary>
        /// Uploads a stream from the restart offset on, into the remote file at the same offset
        /// </summary>
        public void UploadStream(Stream localStream, string ftpFileName, long restart)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                VerifyLocalStreamForUpload(localStream, restart);
                VerifyFtpPathForUpload(ftpFileName);

                RetryInfo = new RetryInfo(this) { CurrentDirectory = CurrentDirectory, LocalStream = localStream, FtpLocation = ftpFileName, RestartOffset = restart, Action = RetryAction.UploadStream };
                TransferFile(localStream, null, ftpFileName, restart, true, true);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Asynchronously uploads a stream; TransferCompleteEvent tells the end
        /// </summary>
        public void UploadStreamAsync(Stream localStream, string ftpFileName, long restart, object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                IsBusy = true;
                AsyncInProgress = true;
                VerifyLocalStreamForUpload(localStream, restart);
                VerifyFtpPathForUpload(ftpFileName);
                ClearProgress();
                CustomObject = customObject;

                TransferStreamDelegate tsd = UploadStream;
                tsd.BeginInvoke(localStream, ftpFileName, restart, null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Asynchronously uploads a file
        /// </summary>
        public void UploadFileAsync(string localFilePath, string ftpFileName)
        {
            UploadFileAsync(localFilePath, ftpFileName, 0, null);
        }

        /// <summary>
        /// Asynchronously uploads the rest of a file whose start is on the server already
        /// </summary>
        public void ResumeUploadFileAsync(string localFilePath, string ftpFileName)
        {
            ResumeUploadFileAsync(localFilePath, ftpFileName, null);
        }

        /// <summary>
        /// Asynchronously uploads the rest of a file whose start is on the server already
        /// </summary>
        public void ResumeUploadFileAsync(string localFilePath, string ftpFileName, object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                long remoteSize = GetFileSize(ftpFileName, false);
                UploadFileAsync(localFilePath, ftpFileName, remoteSize > 0 ? remoteSize : 0, customObject);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Downloads a remote file from the restart offset on, appending to the local file at that offset
        /// </summary>
        public void DownloadFile(string localFilePath, string ftpFileName, long restart)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                VerifyLocalFilePathForDownload(localFilePath, restart);

                RetryInfo = new RetryInfo(this) { CurrentDirectory = CurrentDirectory, LocalLocation = localFilePath, FtpLocation = ftpFileName, RestartOffset = restart, Action = RetryAction.DownloadFile };
                using (Stream localStream = new FileStream(localFilePath, restart > 0 ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.Write))
                {
                    localStream.Seek(restart, SeekOrigin.Begin);
                    TransferFile(localStream, localFilePath, ftpFileName, restart, false, true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Downloads a remote file into a stream from the restart offset on
        /// </summary>
        internal void DownloadStream(Stream localStream, string ftpFileName, long restart, long length, bool subCall)
        {
            VerifyLocalStreamForDownload(localStream, restart);
            if (restart > 0 && localStream.CanSeek)
                localStream.Seek(restart, SeekOrigin.Begin);
            TransferFile(localStream, null, ftpFileName, restart, false, true);
        }

        /// <summary>
        /// One file's transfer in either direction, with progress, cancel and the completion event
        /// </summary>
        private void TransferFile(Stream localStream, string localFilePath, string ftpFileName, long restart, bool upload, bool topLevel)
        {
            bool oldBusy = IsBusy;
            IsBusy = true;
            List<TransferInfo> done = null;
            try
            {
                _logger.Log($"{(upload ? "Upload" : "Download")} {localFilePath ?? "stream"}, {ftpFileName}, {restart}");
                Connect(true);
                IsCancelled = false;
                if (topLevel)
                    TransferStartedEvent?.Invoke(this, new TransferStartedEventArgs { SessionGuid = SessionGuid, CustomObject = CustomObject });

                string remote = RemotePath(ftpFileName);
                long size = upload ? (localFilePath != null ? GetLocalFileSize(localFilePath) : localStream.Length) : _channel.GetFileSize(remote);
                if (upload && restart > 0 && localStream.CanSeek)
                    localStream.Seek(restart, SeekOrigin.Begin);

                CurrentFileBeingTransferred = localFilePath ?? remote;
                CurrentDirectoryBeingTransferred = CurrentDirectory;
                _fileProgressArgs = new TransferProgressChangedEventArgs { SessionGuid = SessionGuid, CustomObject = CustomObject, TotalBytesToTransfer = size };
                if (topLevel)
                {
                    _overallOffset = 0;
                    _progressArgs = new TransferProgressChangedEventArgs { SessionGuid = SessionGuid, CustomObject = CustomObject, TotalBytesToTransfer = size };
                }

                var progress = new SFtpProgress(this);
                if (upload)
                    _channel.PutBinary(localStream, remote, restart, progress);
                else
                    _channel.GetBinary(localStream, remote, restart, progress);
                _overallOffset += size;

                LastFtpResponse = new FtpResponse(0, "OK");
                ClearCachedFileSize();

                if (topLevel)
                {
                    done = new List<TransferInfo>
                    {
                        new TransferInfo { Source = upload ? localFilePath : remote, Dest = upload ? remote : localFilePath, FileInfo = new FTPFileInfo { FileName = Path.GetFileName(remote), SizeInBytes = size } }
                    };
                    AsyncInProgress = false;
                }
            }
            finally
            {
                DisconnectImplicit();
                IsBusy = oldBusy && !topLevel;
            }

            // raised when all is put back, so that the handlers may use this instance at once
            if (done != null)
                RaiseTransferComplete(done);
        }

        /// <summary>
        /// Reports the bytes of the current file transferred so far
        /// </summary>
        internal void FireProgress(long bytesTransferred)
        {
            _fileProgressArgs.BytesTransferred = bytesTransferred;
            _progressArgs.BytesTransferred = _overallOffset + bytesTransferred;
            FileProgressEvent?.Invoke(this, _fileProgressArgs);
            OverallProgressEvent?.Invoke(this, _progressArgs);
        }

        private void RaiseTransferComplete(List<TransferInfo> files)
        {
            AsyncInProgress = false;
            IsBusy = false;
            TransferCompleteEvent?.Invoke(this, new TransferCompletedEventArgs(this)
            {
                SessionGuid = SessionGuid,
                CustomObject = CustomObject,
                RetryInfo = RetryInfo,
                FilesTransfered = files
            });
        }

        /// <summary>
        /// Uploads the files of a local directory (and its subdirectories) that the mode and filter accept into a
        /// remote directory, creating the directories on the way.
        /// </summary>
        internal List<TransferInfo> UploadDirectory(string localDirectory, string ftpDirectory, bool subDirectories, DirectoryTransferModes mode, object filter)
        {
            return TransferDirectory(localDirectory, ftpDirectory, subDirectories, mode, filter, true);
        }

        /// <summary>
        /// Downloads a remote directory (and its subdirectories) into a directory of the same name under the local
        /// directory, the files that the mode and filter accept.
        /// </summary>
        internal List<TransferInfo> DownloadDirectory(string localDirectory, string ftpDirectory, bool subDirectories, DirectoryTransferModes mode, object filter)
        {
            return TransferDirectory(localDirectory, ftpDirectory, subDirectories, mode, filter, false);
        }

        private List<TransferInfo> TransferDirectory(string localDirectory, string ftpDirectory, bool subDirectories, DirectoryTransferModes mode, object filter, bool upload)
        {
            bool previousImplicit = ImplicitConnection;
            ImplicitConnection = false;
            IsBusy = true;
            string oldPath = CurrentDirectory;
            List<TransferInfo> result;

            try
            {
                _logger.Log($"{(upload ? "Upload" : "Download")}Directory {localDirectory}, {ftpDirectory}, {subDirectories}, {mode}");
                IsCancelled = false;

                RetryInfo = new RetryInfo(this)
                {
                    CurrentDirectory = CurrentDirectory,
                    LocalLocation = localDirectory,
                    FtpLocation = ftpDirectory,
                    SubDirectories = subDirectories,
                    Mode = mode,
                    Filter = filter,
                    Action = upload ? RetryAction.UploadDirectory : RetryAction.DownloadDirectory
                };

                TransferStartedEvent?.Invoke(this, new TransferStartedEventArgs { SessionGuid = SessionGuid, CustomObject = CustomObject });

                Connect(true);
                ClearProgress();
                FilesToTransfer = new List<TransferInfo>();

                if (string.IsNullOrEmpty(ftpDirectory))
                    ftpDirectory = CurrentDirectory;

                long size;
                if (upload)
                {
                    size = GetDirectorySizeForUpload(new DirectoryInfo(localDirectory), JoinPaths(RemotePath(ftpDirectory), "/"), subDirectories, mode, filter);
                }
                else
                {
                    // A path is split into its parent, which becomes the current directory, and the directory
                    // name that is mirrored under the local directory.
                    string trimmed = RemotePath(ftpDirectory).TrimEnd('/');
                    int offset = trimmed.LastIndexOf('/');
                    if (offset >= 0)
                    {
                        CurrentDirectory = trimmed.Substring(0, offset + 1);
                        trimmed = trimmed.Substring(offset + 1);
                    }
                    size = GetRemoteDirectorySizeForDownload(trimmed, localDirectory, subDirectories, mode, filter);
                }

                _progressArgs = new TransferProgressChangedEventArgs { SessionGuid = SessionGuid, CustomObject = CustomObject, TotalBytesToTransfer = size };
                _overallOffset = 0;

                var transferred = new List<TransferInfo>();
                foreach (TransferInfo info in FilesToTransfer)
                {
                    if (IsCancelled)
                        break;

                    string name = info.FileInfo.FileName;
                    if (upload)
                    {
                        string localPath = info.Source + name;
                        CurrentDirectory = info.Dest;
                        CurrentDirectoryBeingTransferred = info.Dest;
                        using (Stream localStream = new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                            TransferFile(localStream, localPath, info.Dest + name, 0, true, false);
                        RaiseFileComplete(info.Dest, name, localPath);
                    }
                    else if (info.FileInfo.IsDirectory)
                    {
                        if (!Directory.Exists(info.Dest))
                            Directory.CreateDirectory(info.Dest);
                        continue;
                    }
                    else
                    {
                        string localPath = info.Dest + name;
                        CurrentDirectory = info.Source;
                        if (!Directory.Exists(info.Dest))
                            Directory.CreateDirectory(info.Dest);
                        using (Stream localStream = new FileStream(localPath, FileMode.Create, FileAccess.Write))
                            TransferFile(localStream, localPath, info.Source + name, 0, false, false);
                        RaiseFileComplete(info.Source, name, localPath);
                    }

                    if (!IsCancelled)
                        transferred.Add(info);
                }

                result = transferred;
                AsyncInProgress = false;
            }
            catch (Exception ex)
            {
                CurrentDirectory = oldPath;
                if (IsConnectionLostException(ex) && ReconnectRetryLoop())
                    return TransferDirectory(localDirectory, ftpDirectory, subDirectories, mode, filter, upload);

                ExceptionHandler(ex);
                throw;
            }
            finally
            {
                CurrentDirectory = oldPath;
                ImplicitConnection = previousImplicit;
                DisconnectImplicit();
                IsBusy = false;
            }

            RaiseTransferComplete(FilesToTransfer);
            return result;
        }

        private void RaiseFileComplete(string ftpDirectory, string ftpFileName, string localFilePath)
        {
            FileTransferCompleteEvent?.Invoke(this, new FileCompleteEventArgs { FtpDirectory = ftpDirectory, FtpFilename = ftpFileName, LocalFilePath = localFilePath });
        }

        /// <summary>
        /// Resets the progress of the last transfer
        /// </summary>
        internal void ClearProgress()
        {
            lock (_locker)
            {
                _progressArgs = new TransferProgressChangedEventArgs { SessionGuid = SessionGuid };
                _fileProgressArgs = new TransferProgressChangedEventArgs { SessionGuid = SessionGuid };
                _overallOffset = 0;
                BytesSkipped = 0;
                SkippedFiles = 0;
                FileCount = 0;
                DirectoryCount = 0;
            }
        }
        #endregion

        #region Checks and errors
        internal void VerifyFtpPathForUpload(string ftpFileName)
        {
            if (string.IsNullOrEmpty(ftpFileName) || ftpFileName.Trim().Length == 0)
                throw new ArgumentException("Argument ftpFileName is blank and is required");
        }

        /// <summary>
        /// Throws when an asynchronous transfer is running
        /// </summary>
        internal void CheckAsyncTransfer(bool asyncInProgress)
        {
            if (asyncInProgress)
                throw new InvalidOperationException("An asynchronous transfer is in progress. Wait for AsyncInProgress to be false or call Cancel.");
        }

        /// <summary>
        /// Records and logs an exception. An asynchronous transfer ends here: its flags are reset and
        /// TransferCompleteEvent carries the exception and the information to retry.
        /// </summary>
        internal void ExceptionHandler(Exception ex)
        {
            if (ReferenceEquals(LastException, ex))
                return;

            LastException = ex;
            _logger.Log(ex);

            if (AsyncInProgress)
            {
                AsyncInProgress = false;
                IsBusy = false;
                TransferCompleteEvent?.Invoke(this, new TransferCompletedEventArgs(this)
                {
                    SessionGuid = SessionGuid,
                    CustomObject = CustomObject,
                    RetryInfo = RetryInfo,
                    LastException = ex,
                    FilesTransfered = new List<TransferInfo>()
                });
                DisconnectImplicit();
            }
        }

        /// <summary>
        /// True when the exception tells that the connection broke
        /// </summary>
        internal bool IsConnectionLostException(Exception ex)
        {
            return ex is SshConnectionException || ex is SocketException || (ex is IOException && !(ex is FileNotFoundException) && !(ex is DirectoryNotFoundException) && _channel != null && !_channel.IsConnected);
        }

        /// <summary>
        /// Reconnects once after a lost connection; true when connected again
        /// </summary>
        internal bool ReconnectRetryLoop()
        {
            _logger.Log("Connection lost, reconnecting");
            try
            {
                Disconnect();
            }
            catch (Exception)
            {
            }

            try
            {
                Connect(false);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Log(ex);
                return false;
            }
        }
        #endregion
    }
}
