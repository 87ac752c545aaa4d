namespace KellermanSoftware.NetFtpLibrary
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Security.Authentication;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Threading;
    using KellermanSoftware.Common;
    using KellermanSoftware.NetFtpLibrary.Sockets;

    /// <summary>
    /// The connection core of the FTP class: construction, login, AUTH TLS, disconnect, directory commands,
    /// events, settings and the guards the transfer methods share.
    /// </summary>
    public partial class FTP : IDisposable
    {
        #region Private Members
        private readonly object _locker = new object();
        private int _bufferSize;
        private readonly IFileSystemStorage _fileSystemStorage = new DefaultFileSystemStorage();
        private string _internalPath = string.Empty;
        private string _lastDirectory = string.Empty;
        private string _lastConnectedHost;
        private DateTime _lastSuccessfulTime;
        private DateTime _transferStart;
        private TransferProgressChangedEventArgs _progressArgs = new TransferProgressChangedEventArgs();
        private string _lastCachedFileSizeName;
        private string _lastCachedFileSizeDir;
        private long _maxRequestedLength = long.MaxValue;
        private bool _connectedImplicitly;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates an FTP client. Set HostAddress, UserName and Password (anonymous by default), then call Connect,
        /// or call any transfer method, which connects and disconnects by itself.
        /// </summary>
        public FTP()
        {
            Logger = new Logger();
            _proxy = new ProxyInfo();
            _sessionGuid = Guid.NewGuid();
            _port = 21;
            _userName = "anonymous";
            _password = "anonymous@";
            _bufferSize = 8192;
            _timeout = 30000;
            _readWriteTimeout = 60000;
            _usePassive = true;
            _useBinary = true;
            _appendSupported = true;
            _restartSupported = true;
            _implicitConnection = true;
            _filesToTransfer = new List<TransferInfo>();
            ImplicitSslPort = 990;
            UsePort990ForImplicitSsl = true;
            SslProtocol = SslProtocols.Tls12;
            FtpDirectorySeparator = '/';
            ReconnectRetryTestCommand = "NOOP";
            SynchronizationMode = SynchronizationMode.CopyIfTheSizeIsDifferentOrDateIsNewer;
            DirectoryParseFormats = new List<string>
            {
                // Unix symbolic link: lrwxrwxrwx 1 owner group 7 Jan 15 10:20 name -> target
                @"^(?<link>l)(?<permission>[\-rwxsStT]{9})\S*\s+\d+\s+\S+\s+\S+\s+(?<size>\d+)\s+(?<timestamp>\w{3}\s+\d{1,2}\s+(\d{1,2}:\d{2}|\d{4}))\s+(?<name>.+?)\s+->\s+(?<linkedname>.+)$",
                // Unix: drwxr-xr-x 2 owner group 4096 Jan 15 10:20 name
                @"^(?<dir>[\-dbcps])(?<permission>[\-rwxsStT]{9})\S*\s+\d+\s+\S+\s+\S+\s+(?<size>\d+)\s+(?<timestamp>\w{3}\s+\d{1,2}\s+(\d{1,2}:\d{2}|\d{4}))\s+(?<name>.+)$",
                // Unix without a group column: -rw-r--r-- 1 owner 1024 Jan 15 2024 name
                @"^(?<dir>[\-dbcps])(?<permission>[\-rwxsStT]{9})\S*\s+\d+\s+\S+\s+(?<size>\d+)\s+(?<timestamp>\w{3}\s+\d{1,2}\s+(\d{1,2}:\d{2}|\d{4}))\s+(?<name>.+)$",
                // DOS / IIS: 01-15-24  10:20AM  <DIR>  name  or  01-15-24  10:20AM  1024 name
                @"^(?<timestamp>\d{2}-\d{2}-\d{2,4}\s+\d{1,2}:\d{2}\s*[AaPp][Mm])\s+((?<dir><DIR>)|(?<size>\d+))\s+(?<name>.+)$",
                // VMS: NAME.TXT;1  2/3  15-JAN-2024 10:20:30  [GROUP,OWNER]  (RWED,RWED,RE,)
                @"^(?<name>[^\s;]+?)(\.(?<dir>DIR))?;\d+\s+(?<size>\d+)(/\d+)?\s+(?<timestamp>\d{1,2}-\w{3}-\d{4}\s+\d{1,2}:\d{2}(:\d{2})?)(\s+.*)?$"
            };
            DateParseFormats = new List<string>
            {
                @"^(?<month>\w{3})\s+(?<day>\d{1,2})\s+(?<hour>\d{1,2}):(?<minute>\d{2})$",
                @"^(?<month>\w{3})\s+(?<day>\d{1,2})\s+(?<year>\d{4})$",
                @"^(?<month>\d{2})-(?<day>\d{2})-(?<year>\d{2,4})\s+(?<hour>\d{1,2}):(?<minute>\d{2})\s*(?<m>[AaPp][Mm])$",
                @"^(?<day>\d{1,2})-(?<month>\w{3})-(?<year>\d{4})\s+(?<hour>\d{1,2}):(?<minute>\d{2})(:(?<second>\d{2}))?$",
                @"^(?<year>\d{4})-(?<month>\d{2})-(?<day>\d{2})\s+(?<hour>\d{1,2}):(?<minute>\d{2})(:(?<second>\d{2}))?$"
            };
        }
        #endregion

        #region Events
        /// <summary>Raised after each block of a file is transferred</summary>
        public event TransferProgressChangedEventHandler FileProgressEvent;

        /// <summary>Raised after each block with the progress of the whole transfer</summary>
        public event TransferProgressChangedEventHandler OverallProgressEvent;

        /// <summary>Raised when a transfer stops because Cancel was called</summary>
        public event TransferCancelEventHandler TransferCancelEvent;

        /// <summary>Raised when a transfer is complete, or when an asynchronous transfer fails (LastException is set)</summary>
        public event TransferCompleteEventHandler TransferCompleteEvent;

        /// <summary>Raised when a transfer starts</summary>
        public event TransferStartedEventHandler TransferStartedEvent;

        /// <summary>Raised when each file is transferred</summary>
        public event FileTransferCompleteEventHandler FileTransferCompleteEvent;

        /// <summary>Raised for each command sent to the server</summary>
        public event CommandSentEventHandler CommandSentEvent;

        /// <summary>Raised for each response read from the server</summary>
        public event ResponseReceivedEventHandler ResponseReceivedEvent;
        #endregion

        #region Properties
        /// <summary>Use passive mode (PASV/EPSV) for data connections, else active mode (PORT)</summary>
        public bool UsePassive { get { lock (_locker) { return _usePassive; } } set { lock (_locker) { _usePassive = value; } } }

        /// <summary>Transfer files in binary (TYPE I), else ASCII (TYPE A)</summary>
        public bool UseBinary { get { lock (_locker) { return _useBinary; } } set { lock (_locker) { _useBinary = value; } } }

        /// <summary>Explicit FTPS: AUTH TLS after connecting, and protected (PROT P) data connections</summary>
        public bool EnableSSL { get { lock (_locker) { return _enableSsl; } } set { lock (_locker) { _enableSsl = value; } } }

        /// <summary>Implicit FTPS is used when Port equals this port and UsePort990ForImplicitSsl is set (990 by default)</summary>
        public int ImplicitSslPort { get; set; }

        /// <summary>Connect with implicit FTPS when Port equals ImplicitSslPort</summary>
        public bool UsePort990ForImplicitSsl { get; set; }

        /// <summary>The TLS protocol used for FTPS</summary>
        public SslProtocols SslProtocol { get; set; }

        /// <summary>Client certificates to present for FTPS</summary>
        public X509CertificateCollection ClientCertificates { get { lock (_locker) { return _clientCertificates; } } set { lock (_locker) { _clientCertificates = value; } } }

        /// <summary>Reject server certificates with errors, otherwise they are only logged</summary>
        public bool EnsureCertificates { get; set; }

        /// <summary>Log details of the TLS negotiation</summary>
        public bool DebugSSL { get { lock (_locker) { return _debugSsl; } } set { lock (_locker) { _debugSsl = value; } } }

        /// <summary>Compress transfers with MODE Z when the server supports it</summary>
        public bool UseModeZ { get { lock (_locker) { return _useModeZ; } } set { lock (_locker) { _useModeZ = value; } } }

        /// <summary>Connect passive data connections to the host address instead of the address the server sends</summary>
        public bool UseHostForPasv { get { lock (_locker) { return _useHostForPasv; } } set { lock (_locker) { _useHostForPasv = value; } } }

        /// <summary>Connect timeout in milliseconds</summary>
        public int Timeout { get { lock (_locker) { return _timeout; } } set { lock (_locker) { _timeout = value; } } }

        /// <summary>Account sent with ACCT when the server asks for one after the password</summary>
        public string AccountName { get { lock (_locker) { return _accountName; } } set { lock (_locker) { _accountName = value; } } }

        /// <summary>Account password, masked in the log</summary>
        public string AccountPassword { get { lock (_locker) { return _accountPassword; } } set { lock (_locker) { _accountPassword = value; } } }

        /// <summary>Throw on directory listing lines that match none of DirectoryParseFormats</summary>
        public bool StrictDirectoryParsing { get { lock (_locker) { return _strictDirectoryParsing; } } set { lock (_locker) { _strictDirectoryParsing = value; } } }

        /// <summary>List directories with MLSD instead of LIST</summary>
        public bool UseStandardDirectoryListing { get; set; }

        /// <summary>Regular expressions for the lines of a LIST reply (groups name, size, dir, timestamp, permission, link, linkedname)</summary>
        public List<string> DirectoryParseFormats { get; set; }

        /// <summary>Regular expressions for the timestamp of a listing line (groups year, month, day, hour, minute, second, m)</summary>
        public List<string> DateParseFormats { get; set; }

        /// <summary>After each upload and download compare the local CRC with the server's XCRC</summary>
        public bool CheckXCrc { get { lock (_locker) { return _checkXCrc; } } set { lock (_locker) { _checkXCrc = value; } } }

        /// <summary>Give local CRC strings an even number of digits</summary>
        public bool PadCrc { get; set; }

        /// <summary>When OPTS UTF8 ON is sent; with it, commands and listings use UTF-8</summary>
        public Utf8Mode Utf8Mode { get { lock (_locker) { return _utf8Mode; } } set { lock (_locker) { _utf8Mode = value; } } }

        /// <summary>Which files a synchronization copies</summary>
        public SynchronizationMode SynchronizationMode { get; set; }

        /// <summary>Command sent after a reconnect to test the connection</summary>
        public string ReconnectRetryTestCommand { get; set; }

        /// <summary>The directory separator of the server</summary>
        public char FtpDirectorySeparator { get; set; }

        /// <summary>True while the control connection is open</summary>
        public bool IsConnected => _socketControl != null && _socketControl.Connected;
        #endregion

        #region Connect and Disconnect
        /// <summary>
        /// Opens the control connection (through the proxy when one is set), negotiates TLS and logs in.
        /// Does nothing when already connected. An implicit connection is closed again by DisconnectImplicit.
        /// </summary>
        internal IPEndPoint Connect(bool implicitConnect)
        {
            if (IsConnected)
                return IpEndPoint;

            if (string.IsNullOrEmpty(HostAddress))
                throw new ArgumentException("HostAddress is blank and is required");

            Logger.Log(string.Format("Connect {0}:{1}", HostAddress, Port));

            CloseSockets();
            CreateSocketControls();
            _noResponse = false;
            _initDirectoryMode = false;
            LastDirectory = string.Empty;
            LastFtpResponse = null;

            bool implicitSsl = Port == ImplicitSslPort && UsePort990ForImplicitSsl;

            try
            {
                _socketControl.EnableSsl = implicitSsl;
                IPEndPoint endPoint = _socketControl.Connect(HostAddress, Port, Proxy, implicitSsl);

                if (implicitSsl)
                    _socketControl.InitSsl();

                WaitResponse(220);

                if (EnableSSL && !implicitSsl)
                {
                    WriteCommand("AUTH TLS");
                    WaitResponse(234);
                    _socketControl.EnableSsl = true;
                    _socketControl.InitSsl();
                }

                if (Utf8Mode == Utf8Mode.SendBeforeLogin)
                {
                    WriteCommand("OPTS UTF8 ON");
                    WaitResponse(0);
                }

                WriteCommand("USER {0}", UserName);
                WaitResponse(new[] { 230, 331, 332 });

                if (LastFtpResponse.Code == 331)
                {
                    WriteCommand("PASS {0}", Password);
                    WaitResponse(new[] { 202, 230, 332 });
                }

                if (LastFtpResponse.Code == 332)
                {
                    WriteCommand("ACCT {0}", AccountName);
                    WaitResponse(new[] { 202, 230 });
                }

                if (Utf8Mode == Utf8Mode.SendAfterLogin)
                {
                    WriteCommand("OPTS UTF8 ON");
                    WaitResponse(0);
                }

                if (implicitSsl || EnableSSL)
                {
                    WriteCommand("PBSZ 0");
                    WaitResponse(200);
                }

                if (UseBinary)
                {
                    WriteCommand("TYPE I");
                    WaitResponse(200);
                }

                WriteCommand("REST 0");
                WaitResponse(0);
                RestartSupported = LastFtpResponse.Code == 350;

                _connectedImplicitly = implicitConnect;
                InitDirectoryMode();

                IpEndPoint = endPoint;
                return endPoint;
            }
            catch
            {
                CloseSockets();
                throw;
            }
        }

        /// <summary>
        /// Sends QUIT and closes the connection.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if (IsConnected)
                {
                    // The last command and response stay those of the last operation (the download
                    // checks read the SIZE reply after an implicit connection is closed)
                    FtpCommand lastCommand = LastFtpCommand;
                    FtpResponse lastResponse = LastFtpResponse;
                    Logger.Log("Disconnect");
                    WriteCommand("QUIT");
                    WaitResponse(0);
                    LastFtpCommand = lastCommand;
                    LastFtpResponse = lastResponse;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Disconnect: " + ex.Message);
            }
            finally
            {
                CloseSockets();
                _connectedImplicitly = false;
                _initDirectoryMode = false;
                _fileSizeList = null;
                LastDirectory = string.Empty;
            }
        }

        /// <summary>
        /// Closes a connection that a method opened by itself, once the outermost call is done.
        /// </summary>
        internal void DisconnectImplicit()
        {
            if (ImplicitConnection && _connectedImplicitly)
                Disconnect();
        }

        /// <summary>
        /// Disconnects and releases the sockets.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;
            Disconnect();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finds whether the server names directories from a root (/dir) or in its own form (VMS, MVS), where
        /// directories are used exactly as given.
        /// </summary>
        private void InitDirectoryMode()
        {
            if (_initDirectoryMode || !IsConnected)
                return;

            _initDirectoryMode = true;
            WriteCommand("PWD");
            WaitResponse(0);

            string path = Util.StringBetween(LastFtpResponse.Text, "\"", "\"");
            if (LastFtpResponse.Code == 257 && !string.IsNullOrEmpty(path) && !path.StartsWith(FtpDirectorySeparator.ToString()))
                ExactDirectoryMode = true;
        }

        /// <summary>
        /// The encoding of commands and replies: UTF-8 once OPTS UTF8 is sent, else single bytes (Latin-1), so that
        /// names come back to the server byte for byte. Neither writes a byte order mark.
        /// </summary>
        internal Encoding GetCurrentEncoding()
        {
            return Utf8Mode == Utf8Mode.None ? Encoding.GetEncoding(28591) : new UTF8Encoding(false);
        }
        #endregion

        #region Directory Methods
        /// <summary>
        /// Creates a directory on the server (relative to CurrentDirectory, or a full path).
        /// Returns false when it could not be created, for example because it exists.
        /// </summary>
        public bool CreateDirectory(string directoryName)
        {
            return RunCommand("CreateDirectory " + directoryName, () =>
            {
                WriteCommand("MKD {0}", TrimDirectory(directoryName));
                WaitResponse(0);
                return LastFtpResponse.Code == 257 || LastFtpResponse.Code == 250;
            });
        }

        /// <summary>
        /// Deletes a directory on the server with all the files and directories in it.
        /// </summary>
        public bool DeleteDirectory(string directoryName)
        {
            return RunCommand("DeleteDirectory " + directoryName, () =>
            {
                string oldPath = InternalPath;
                try
                {
                    CurrentDirectory = directoryName;

                    foreach (FTPFileInfo item in GetDirectoryListing())
                    {
                        if (item.FileName == "." || item.FileName == "..")
                            continue;

                        if (item.IsDirectory && !item.IsLinked)
                            DeleteDirectory(item.FileName);
                        else
                            DeleteFile(item.FileName);
                    }
                }
                finally
                {
                    InternalPath = oldPath;
                }

                ChangeDirectory(CurrentDirectory);
                WriteCommand("RMD {0}", TrimDirectory(directoryName));
                WaitResponse(0);
                return ValidResponse();
            });
        }

        /// <summary>
        /// True when the directory exists on the server (relative to CurrentDirectory, or a full path).
        /// </summary>
        public bool DirectoryExists(string directoryName)
        {
            return RunCommand("DirectoryExists " + directoryName, () =>
            {
                WriteCommand("PWD");
                WaitResponse(257);
                string current = Util.StringBetween(LastFtpResponse.Text, "\"", "\"");

                WriteCommand("CWD {0}", TrimDirectory(directoryName));
                WaitResponse(0);
                bool exists = ValidResponse();

                if (exists)
                {
                    WriteCommand("CWD {0}", current);
                    WaitResponse(250);
                }

                return exists;
            });
        }

        /// <summary>
        /// True when the file exists on the server (relative to CurrentDirectory, or with a path)
        /// </summary>
        public bool FileExists(string fileName)
        {
            string name = SplitFtpPath(fileName);
            return RunCommand("FileExists " + fileName, () =>
            {
                foreach (FTPFileInfo item in GetDirectoryListing())
                {
                    if (!item.IsDirectory && item.FileName == name)
                        return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Renames or moves a file on the server
        /// </summary>
        public bool RenameFile(string oldName, string newName)
        {
            return RunCommand(string.Format("RenameFile {0}, {1}", oldName, newName), () =>
            {
                WriteCommand("RNFR {0}", oldName);
                WaitResponse(350);
                WriteCommand("RNTO {0}", newName);
                WaitResponse(250);
                return true;
            });
        }

        /// <summary>
        /// Renames or moves a directory on the server
        /// </summary>
        public bool RenameDirectory(string oldName, string newName)
        {
            return RenameFile(TrimDirectory(oldName), TrimDirectory(newName));
        }

        /// <summary>
        /// The modified date of a file on the server (MDTM, UTC), in local time
        /// </summary>
        public DateTime GetFileDate(string fileName)
        {
            string name = SplitFtpPath(fileName);
            return RunCommand("GetFileDate " + fileName, () =>
            {
                WriteCommand("MDTM {0}", name);
                WaitResponse(213);
                string stamp = LastFtpResponse.Text.Trim();
                return DateTime.SpecifyKind(DateTime.ParseExact(stamp.Substring(0, 14), "yyyyMMddHHmmss",
                    System.Globalization.CultureInfo.InvariantCulture), DateTimeKind.Utc).ToLocalTime();
            });
        }

        /// <summary>
        /// Size of a file on the server. When SIZE fails and useListing is set, the directory listing is
        /// searched (and DEFAULT_FILE_SIZE is returned for a file that is not there); otherwise it throws.
        /// </summary>
        internal long GetFileSize(string fileName, bool useListing)
        {
            string name = SplitFtpPath(fileName);
            return RunCommand("GetFileSize " + fileName, () =>
            {
                if (!_inBinaryMode)
                {
                    WriteCommand("TYPE I");
                    WaitResponse(200);
                }

                WriteCommand("SIZE {0}", name);
                WaitResponse(0);

                if (LastFtpResponse.Code == 213)
                    return long.Parse(LastFtpResponse.Text.Trim());

                if (!useListing)
                    throw new FtpException(LastFtpCommand, LastFtpResponse);

                if (NotSupported(LastFtpResponse.Text))
                    return GetFileSizeInTheDirectory(name.ToLower());

                return DEFAULT_FILE_SIZE;
            });
        }

        /// <summary>
        /// Runs a command method with the busy flag set, connected (implicitly when not connected) and in
        /// CurrentDirectory, and restores the state afterwards.
        /// </summary>
        private T RunCommand<T>(string logText, Func<T> command)
        {
            bool previousIsBusy = IsBusy;
            IsBusy = true;

            bool previousImplicit = ImplicitConnection;
            ImplicitConnection = false;

            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                Logger.Log(logText);
                Connect(true);
                ChangeDirectory(CurrentDirectory);
                return command();
            }
            catch (Exception ex)
            {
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
        /// A name with a directory part changes CurrentDirectory to that part (as DeleteFile does); the
        /// name alone is returned.
        /// </summary>
        private string SplitFtpPath(string ftpFileName)
        {
            ftpFileName = ftpFileName.Replace(Path.DirectorySeparatorChar, FtpDirectorySeparator);
            int offset = ftpFileName.LastIndexOf(FtpDirectorySeparator);

            if (offset > 0)
                CurrentDirectory = ftpFileName.Substring(0, offset);
            else if (offset == 0)
                CurrentDirectory = FtpDirectorySeparator.ToString();

            return ftpFileName.Substring(offset + 1);
        }

        private string TrimDirectory(string directoryName)
        {
            return directoryName.Length > 1 ? directoryName.TrimEnd(FtpDirectorySeparator) : directoryName;
        }

        /// <summary>
        /// Joins two server paths with one separator
        /// </summary>
        internal string JoinPaths(string path1, string path2)
        {
            if (string.IsNullOrEmpty(path1))
                return path2;

            return path1.TrimEnd(FtpDirectorySeparator) + FtpDirectorySeparator + path2.TrimStart(FtpDirectorySeparator);
        }

        /// <summary>
        /// Makes CurrentDirectory a full server path, so the directory transfers can move between its levels
        /// </summary>
        private void MakeCurrentDirectoryAbsolute()
        {
            ChangeDirectory(CurrentDirectory);

            if (ExactDirectoryMode || CurrentDirectory.StartsWith(FtpDirectorySeparator.ToString()))
                return;

            WriteCommand("PWD");
            WaitResponse(257);
            string path = Util.StringBetween(LastFtpResponse.Text, "\"", "\"");
            InternalPath = path.EndsWith(FtpDirectorySeparator.ToString()) ? path : path + FtpDirectorySeparator;
            LastDirectory = TrimDirectory(InternalPath);
        }

        /// <summary>
        /// Lists the current directory with LIST or MLSD and returns the raw reply
        /// </summary>
        internal string GetRawDirectoryListing(string command)
        {
            return RunCommand("GetRawDirectoryListing " + CurrentDirectory, () =>
            {
                StringBuilder builder = new StringBuilder(4096);

                if (!_inBinaryMode)
                {
                    WriteCommand("TYPE I");
                    WaitResponse(200);
                }

                try
                {
                    PrepareSockets();
                    WriteCommand(command);
                    WaitResponse(new[] { 125, 150, 226, 550 });

                    if (LastFtpResponse.Code == 125 || LastFtpResponse.Code == 150)
                    {
                        if (!UsePassive)
                        {
                            _socketData = _socketListen.Accept();
                            _socketListen.Close();
                        }
                        else
                        {
                            _socketData.AuthenticateStream();
                        }

                        try
                        {
                            string line;
                            while ((line = _socketData.ReadLine()) != null)
                            {
                                Logger.Log(line);
                                builder.Append(line);
                                builder.Append(Environment.NewLine);
                            }
                        }
                        finally
                        {
                            _socketData.Close();
                            WaitResponse(new[] { 200, 226, 250 });
                        }
                    }
                }
                finally
                {
                    _socketListen.Close();
                    _socketData.Close();
                }

                return builder.ToString();
            });
        }
        #endregion

        #region Transfer helpers
        /// <summary>
        /// Downloads with ASCII translation: lines are written with the local line end
        /// </summary>
        private void GetAscii(Stream localStream, string remote, long fileSize)
        {
            TransferProgressChangedEventArgs fileArgs = new TransferProgressChangedEventArgs();
            fileArgs.TotalBytesToTransfer = fileSize;

            WriteCommand("TYPE {0}", "A");
            WaitResponse(200);

            try
            {
                PrepareSockets();
                WriteCommand("RETR {0}", remote);
                WaitResponse(125, 150);

                if (!UsePassive)
                {
                    _socketData = _socketListen.Accept();
                    _socketListen.Close();
                }
                else
                {
                    _socketData.AuthenticateStream();
                }

                ThrottleBytesRead = 0;
                ThrottlePoll = 0;
                ThrottleStart = DateTime.Now;

                if (TransferStart == DateTime.MinValue)
                    TransferStart = DateTime.Now;

                string line;
                while ((line = _socketData.ReadLine()) != null)
                {
                    byte[] bytes = GetCurrentEncoding().GetBytes(line + Environment.NewLine);
                    localStream.Write(bytes, 0, bytes.Length);

                    if (IsCancelled)
                    {
                        TransferCancelEvent?.Invoke(this, new TransferCancelEventArgs { SessionGuid = SessionGuid, CustomObject = CustomObject });
                        return;
                    }

                    ProgressArgs.BytesTransferred += bytes.Length;
                    ThrottleBytesRead += bytes.Length;
                    Throttle();
                    fileArgs.BytesTransferred += bytes.Length;

                    if (FileProgressEvent != null)
                    {
                        fileArgs.SessionGuid = SessionGuid;
                        fileArgs.CustomObject = CustomObject;
                        FileProgressEvent(this, fileArgs);
                    }

                    if (OverallProgressEvent != null)
                    {
                        ProgressArgs.SessionGuid = SessionGuid;
                        ProgressArgs.CustomObject = CustomObject;
                        OverallProgressEvent(this, ProgressArgs);
                    }
                }
            }
            finally
            {
                _socketData.Close();
                WaitResponse(new[] { 200, 226, 250 });
                _socketListen.Close();
            }
        }

        /// <summary>
        /// Keeps the transfer rate under KiloBytePerSecThrottle and updates the current, peak and average rates
        /// </summary>
        private void Throttle()
        {
            ThrottlePoll++;
            double seconds = (DateTime.Now - ThrottleStart).TotalSeconds;

            if (seconds > 0)
            {
                BytesCurrent = (decimal)(ThrottleBytesRead / seconds);
                if (BytesCurrent > BytesPeak)
                    BytesPeak = BytesCurrent;

                double total = (DateTime.Now - TransferStart).TotalSeconds;
                if (total > 0)
                    BytesAverage = (decimal)(ProgressArgs.BytesTransferred / total);
            }

            decimal limit = BytesThrottled;
            if (limit > 0)
            {
                double wanted = (double)(ThrottleBytesRead / limit);
                if (wanted > seconds)
                    Thread.Sleep(TimeSpan.FromSeconds(wanted - seconds));
            }
        }

        /// <summary>
        /// Resets the progress of the last transfer
        /// </summary>
        internal void ClearProgress()
        {
            lock (_locker)
            {
                _progressArgs = new TransferProgressChangedEventArgs();
                _bytesAverage = 0;
                _bytesPeak = 0;
                _bytesCurrent = 0;
                _bytesSkipped = 0;
                _skippedFiles = 0;
                _fileCount = 0;
                _directoryCount = 0;
                _currentFileNumber = 0;
                _currentDirectoryNumber = 0;
                _transferStart = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Size of a local file
        /// </summary>
        internal long GetLocalFileSize(string localFilePath)
        {
            return new FileInfo(localFilePath).Length;
        }

        /// <summary>
        /// With CheckXCrc set, compares the CRC of the local file with the server's XCRC of the remote file
        /// </summary>
        private void CalcLocalVsFtpCrc(string localFilePath, string ftpFileName)
        {
            if (!CheckXCrc)
                return;

            bool previousImplicit = ImplicitConnection;
            ImplicitConnection = false;
            try
            {
                Connect(true);
                string name = SplitFtpPath(ftpFileName);
                ChangeDirectory(CurrentDirectory);
                WriteCommand("XCRC {0}", name);
                WaitResponse(250);

                // The CRC is the last word of the reply (a multi-line reply starts with other text)
                string reply = LastFtpResponse.Text.Trim();
                string remote = reply.Substring(reply.LastIndexOfAny(new[] { ' ', '\n' }) + 1).ToLower();
                string local = GetCrcLocal(localFilePath);

                Logger.Log(string.Format("CRC local {0}, FTP {1}", local, remote));

                if (remote.TrimStart('0') != local.TrimStart('0'))
                    throw new IOException(string.Format("CRC of {0} ({1}) differs from the CRC of the FTP file {2} ({3})", localFilePath, local, ftpFileName, remote));
            }
            finally
            {
                ImplicitConnection = previousImplicit;
                DisconnectImplicit();
            }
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
            LastException = ex;
            Logger.Log(ex);

            if (AsyncInProgress)
            {
                AsyncInProgress = false;
                IsBusy = false;

                TransferCompleteEventHandler copy = TransferCompleteEvent;
                if (copy != null)
                {
                    TransferCompletedEventArgs e = new TransferCompletedEventArgs(this);
                    e.SessionGuid = SessionGuid;
                    e.CustomObject = CustomObject;
                    e.RetryInfo = RetryInfo;
                    e.LastException = ex;
                    e.FilesTransfered = new List<TransferInfo>();
                    copy(this, e);
                }
            }
        }
        #endregion

        #region Directory Transfers
        /// <summary>
        /// Uploads the files of a local directory (and its subdirectories) that the mode and filter accept
        /// into an FTP directory, creating the directories on the way.
        /// </summary>
        internal List<TransferInfo> UploadDirectory(string localDirectory, string ftpDirectory, bool subDirectories, DirectoryTransferModes mode, object filter)
        {
            return TransferDirectory(localDirectory, ftpDirectory, subDirectories, mode, filter, true);
        }

        /// <summary>
        /// Downloads an FTP directory (and its subdirectories) into a directory of the same name under the
        /// local directory, the files that the mode and filter accept.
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
            string oldPath = InternalPath;

            try
            {
                Logger.Log(string.Format("{0}Directory {1}, {2}, {3}, {4}", upload ? "Upload" : "Download", localDirectory, ftpDirectory, subDirectories, mode));
                IsCancelled = false;

                RetryInfo = new RetryInfo(this);
                RetryInfo.CurrentDirectory = CurrentDirectory;
                RetryInfo.LocalLocation = localDirectory;
                RetryInfo.FtpLocation = ftpDirectory;
                RetryInfo.SubDirectories = subDirectories;
                RetryInfo.Mode = mode;
                RetryInfo.Filter = filter;
                RetryInfo.Action = upload ? RetryAction.UploadDirectory : RetryAction.DownloadDirectory;

                TransferStartedEvent?.Invoke(this, new TransferStartedEventArgs { SessionGuid = SessionGuid, CustomObject = CustomObject });

                Connect(true);
                MakeCurrentDirectoryAbsolute();
                ClearProgress();
                FilesToTransfer = new List<TransferInfo>();

                string separator = FtpDirectorySeparator.ToString();
                if (string.IsNullOrEmpty(ftpDirectory))
                    ftpDirectory = CurrentDirectory;

                long size;
                if (upload)
                {
                    string remotePath = ftpDirectory.StartsWith(separator) || ExactDirectoryMode ? ftpDirectory : JoinPaths(CurrentDirectory, ftpDirectory);
                    size = GetDirectorySizeForUpload(new DirectoryInfo(localDirectory), JoinPaths(remotePath, string.Empty), subDirectories, mode, filter);
                }
                else
                {
                    // A full path is split into its parent, which becomes the current directory, and the
                    // directory name that is mirrored under the local directory.
                    string trimmed = TrimDirectory(ftpDirectory);
                    int offset = trimmed.LastIndexOf(FtpDirectorySeparator);
                    if (trimmed.StartsWith(separator) && !ExactDirectoryMode && trimmed.Length > 1)
                    {
                        InternalPath = trimmed.Substring(0, offset + 1);
                        trimmed = trimmed.Substring(offset + 1);
                    }
                    size = GetRemoteDirectorySizeForDownload(trimmed, localDirectory, subDirectories, mode, filter);
                }

                ProgressArgs.TotalBytesToTransfer = size;
                TransferStart = DateTime.Now;

                foreach (TransferInfo info in FilesToTransfer)
                {
                    if (IsCancelled)
                        break;

                    string name = info.FileInfo.FileName;

                    if (upload)
                    {
                        string localPath = info.Source + name;
                        InternalPath = info.Dest;
                        ChangeDirectory(info.Dest);
                        CurrentFileBeingTransferred = localPath;
                        CurrentFileBeingTransferredDestination = info.Dest + name;
                        CurrentDirectoryBeingTransferred = info.Dest;

                        if (UseBinary)
                            PutBinary(localPath, name, 0, false);
                        else
                            PutAscii(localPath, name, false);

                        CalcLocalVsFtpCrc(localPath, name);
                        RaiseFileComplete(info.Dest, name, localPath);
                    }
                    else if (info.FileInfo.IsDirectory)
                    {
                        if (!Directory.Exists(info.Dest))
                            Directory.CreateDirectory(info.Dest);
                        CurrentDirectoryNumber++;
                        continue;
                    }
                    else
                    {
                        string localPath = info.Dest + name;
                        InternalPath = info.Source;
                        ChangeDirectory(info.Source);
                        CurrentFileBeingTransferred = info.Source + name;
                        CurrentFileBeingTransferredDestination = localPath;
                        CurrentDirectoryBeingTransferred = info.Source;

                        if (!Directory.Exists(info.Dest))
                            Directory.CreateDirectory(info.Dest);

                        using (Stream localStream = new FileStream(localPath, FileMode.Create, FileAccess.Write))
                        {
                            if (UseBinary)
                                GetBinary(localStream, name, info.FileInfo.SizeInBytes, 0);
                            else
                                GetAscii(localStream, name, info.FileInfo.SizeInBytes);
                        }

                        CalcLocalVsFtpCrc(localPath, name);
                        RaiseFileComplete(info.Source, name, localPath);
                    }

                    CurrentFileNumber++;
                }

                AsyncInProgress = false;
            }
            catch (Exception ex)
            {
                if (IsConnectionLostException(ex) && ReconnectRetryLoop())
                {
                    InternalPath = oldPath;
                    return TransferDirectory(localDirectory, ftpDirectory, subDirectories, mode, filter, upload);
                }

                ExceptionHandler(ex);
                throw;
            }
            finally
            {
                InternalPath = oldPath;
                ImplicitConnection = previousImplicit;
                DisconnectImplicit();
                IsBusy = false;
            }

            // raised when all is put back, so that the handlers may use this instance at once
            TransferCompleteEventHandler copy = TransferCompleteEvent;
            if (copy != null)
            {
                TransferCompletedEventArgs e = new TransferCompletedEventArgs(this);
                e.SessionGuid = SessionGuid;
                e.CustomObject = CustomObject;
                e.RetryInfo = RetryInfo;
                e.FilesTransfered = FilesToTransfer;
                copy(this, e);
            }

            return FilesToTransfer;
        }

        private void RaiseFileComplete(string ftpDirectory, string ftpFileName, string localFilePath)
        {
            FileTransferCompleteEventHandler copy = FileTransferCompleteEvent;
            if (copy != null)
            {
                FileCompleteEventArgs e = new FileCompleteEventArgs();
                e.FtpDirectory = ftpDirectory;
                e.FtpFilename = ftpFileName;
                e.LocalFilePath = localFilePath;
                copy(this, e);
            }
        }
        #endregion

        #region Site To Site
        /// <summary>
        /// Copies a file of this server to another server: this connection downloads into a pipe that the
        /// destination uploads from at the same time, so nothing is stored locally.
        /// </summary>
        /// <param name="destination">The FTP session of the destination server</param>
        /// <param name="ftpFileName">The file on this server</param>
        /// <param name="destinationFileName">The file name on the destination server</param>
        public void SiteToSiteTransferFile(FTP destination, string ftpFileName, string destinationFileName)
        {
            Logger.Log(string.Format("SiteToSiteTransferFile {0}, {1}", ftpFileName, destinationFileName));

            SiteToSiteStream stream = new SiteToSiteStream(GetFileSize(ftpFileName));
            stream.ReadTimeout = ReadWriteTimeout;
            stream.WriteTimeout = ReadWriteTimeout;

            TransferStreamDelegate upload = destination.UploadStream;
            IAsyncResult result = upload.BeginInvoke(stream, destinationFileName, 0, EndSiteToSiteTransferFile, stream);

            DownloadStream(stream, ftpFileName);
            upload.EndInvoke(result);
        }
        #endregion

        #region Verification
        internal void VerifyLocalFilePathForUpload(string localFilePath, long restart)
        {
            if (string.IsNullOrEmpty(localFilePath))
                throw new ArgumentException("Argument localFilePath is blank and is required");

            if (!File.Exists(localFilePath))
                throw new IOException("Local file does not exist " + localFilePath);

            if (restart > GetLocalFileSize(localFilePath))
                throw new IOException(string.Format("Restart {0}, greater than the file length of {1}", restart, GetLocalFileSize(localFilePath)));
        }

        internal void VerifyLocalStreamForUpload(Stream localStream, long restart)
        {
            if (localStream == null)
                throw new ArgumentNullException(nameof(localStream));

            if (!localStream.CanRead)
                throw new IOException("Cannot read from localStream");

            if (restart > 0 && !localStream.CanSeek)
                throw new IOException(string.Format("Restart of {0} used and the local stream does not support seeking.", restart));

            if (restart > localStream.Length && !_chunkMode)
                throw new IOException(string.Format("Restart {0}, greater than the stream length of {1}", restart, localStream.Length));
        }

        internal void VerifyFtpPathForUpload(string ftpFileName)
        {
            if (string.IsNullOrEmpty(ftpFileName) || ftpFileName.Trim().Length == 0)
                throw new ArgumentException("Argument ftpFileName is blank and is required");
        }

        internal void VerifyLocalFilePathForDownload(string localFilePath, long restart)
        {
            if (string.IsNullOrEmpty(localFilePath))
                throw new ArgumentException("Argument localFilePath is blank and is required");

            string directory = Path.GetDirectoryName(Path.GetFullPath(localFilePath));
            if (!Directory.Exists(directory))
                throw new IOException("Local directory does not exist " + directory);

            if (restart > 0 && (!File.Exists(localFilePath) || restart > GetLocalFileSize(localFilePath)))
                throw new IOException(string.Format("Restart {0} used and the local file {1} is missing or shorter", restart, localFilePath));
        }
        #endregion
    }
}
