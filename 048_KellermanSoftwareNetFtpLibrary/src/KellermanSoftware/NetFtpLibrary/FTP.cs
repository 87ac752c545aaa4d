using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Runtime.CompilerServices;
using KellermanSoftware.NetFtpLibrary.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Security.Principal;
using System.Net.Sockets;
using KellermanSoftware.Common;
using System.ComponentModel;

namespace KellermanSoftware.NetFtpLibrary
{
    /// <summary>
    /// The FTP class is a class for connecting, sending and retrieving files with a FTP server. 
    /// 
    /// This class currently supports anonymous and authenticated connections, file retrieval, deletion and sending.
    /// The class also supports retrieving directory listings. In addition the class supports transferring files in both 
    /// directions at the same time so that you can move files between 2 FTP servers without downloading them.
    /// 
    /// Transfers to and from FTP servers can also be canceled using this class. All events are raised in the order that
    /// they occur. All public methods are synchronous such that they will wait until the operation or request is completed to return.
    /// For non-blocking calls, the FTP class has an asynchronous interface which will report to you of the progress and when the
    /// operations are completed via notifications.
    /// </summary>
    /// <remarks>
    /// See the component overview and all classes for more information about the FTP capabilities of this control</remarks>
    public partial class FTP : IDisposable
    {
        #region Private Members
        private int _readWriteTimeout;


        private long _lastCachedFileSize;
        private FtpCommand _lastFtpCommand;
        private FtpResponse _lastFtpResponse;

        private bool _disposed;
        private ProxyInfo _proxy;

        private bool _asyncInProgress;
        private string _currentDirectoryBeingTransferred;
        private int _currentDirectoryNumber;
        private string _currentFileBeingTransferred;
        private string _currentFileBeingTransferredDestination;
        private int _currentFileNumber;
        private int _directoryCount;
        private int _fileCount;
        private string _hostAddress;

        /// <summary>
        /// How many hours my computer is ahead of the server time
        /// </summary>
        private double _hourDifference;

        private bool _isBusy;

        /// <summary>
        /// Bytes per second of average transfer speed
        /// </summary>
        private decimal _bytesAverage;

        /// <summary>
        /// Bytes per second of max transfer speed
        /// </summary>
        private decimal _bytesPeak;

        private decimal _bytesThrottled;


        /// <summary>
        /// Bytes skipped since we last called notify
        /// </summary>
        private long _bytesSkipped;

        /// <summary>
        /// Bytes per second of current transfer speed
        /// </summary>
        private decimal _bytesCurrent;

        /// <summary>
        /// The last exception that we encountered
        /// </summary>
        private Exception _lastException;

        private bool _maskUserNamePassword;
        private bool _overwriteFiles;
        private bool _overwriteReadOnlyFiles;
        private string _password;
        private int _port;

        private bool _restartSupported;
        private bool _appendSupported;
        private int _retryTimeout;

        private Guid _sessionGuid;
        private int _skippedFiles;

        private string _userName;
        private object _customObject;
        private RetryInfo _retryInfo;

        private bool _implicitConnection;

        private bool _isCancelled;

        private DateTime _throttleStart;
        private long _throttleBytesRead;

        /// <summary>
        /// 1-1000 how often we should check the speed of the connection. The higher the number the more accurate it is but the slower. 
        /// We take 1/(this number) * total file size - this means we check more often on larger files
        /// </summary>
        private long _throttlePoll;
       

        /// <summary>
        /// The local and remote files that are being transferred when an entire directory is copied
        /// </summary>
        private List<TransferInfo> _filesToTransfer;
        private bool _exactDirectoryMode;
        private bool _chunkMode;
        private long _chunkModeOriginalRemoteFileLength;
        private long _chunkModeOriginalLocalStreamLength;


        /// <summary>
        /// The control connection
        /// </summary>
        private ProxySocket _socketControl;
        private ProxySocket _socketData;
        private ProxySocket _socketListen;
        private bool _initDirectoryMode;
        private string _accountName;
        private string _accountPassword;
        private bool _checkXCrc;
        private bool _debugSsl;
        private bool _enableSsl;
        private bool _strictDirectoryParsing;
        private int _timeout;
        private bool _useBinary;
        private bool _useCcc;
        private Utf8Mode _utf8Mode;
        private bool _useHostForPasv;
        private bool _useModeZ;
        private bool _usePassive;
        private bool _noResponse;
        private X509CertificateCollection _clientCertificates;
        private List<FTPFileInfo> _fileSizeList;
        private string _lastFileSizeDirectory;
        private Regex _lastFileRegex;
        private Regex _lastDateRegex;
        private const long DEFAULT_FILE_SIZE = 104857600;
        private bool _inBinaryMode;
        #endregion

        #region Misc Methods/Properties
        /// <summary>
        /// Gets the IP endpoint that we are connected to. 
        /// Be sure to call this after a connection has been established or null will be returned.
        /// </summary>
        public IPEndPoint IpEndPoint { get; internal set; }

        public bool IgnoreDirectoriesWithNoPermission { get; set; }

        /// <summary>
        /// TcpClient/Stream/BufferedStream default settings on Windows 7
        ///SendBufferSize	        8192 bytes
        ///ReceiveBufferSize	    8192 bytes
        ///WriteBufferSize	        8192 bytes	
        ///ReadBufferSize	        8192 bytes	
        ///DEFAULT_CLUSTER_SIZE	4096 bytes	(on a NTFS volume with clustersize 4096)
        /// </summary>
        public virtual int BufferSize
        {
            get
            {
                lock (_locker)
                {
                    return _bufferSize;
                }
            }
            set
            {
                lock (_locker)
                {
                    _bufferSize = value;
                }
            }
        }

        /// <summary>
        /// True if we are using exact directory mode which requires you pass in fully-qualified directory names, false if we are using CurrentDirectory mode
        /// </summary>
        public virtual bool ExactDirectoryMode
        {
            get
            {
                lock (_locker)
                {
                    return _exactDirectoryMode;
                }
            }
            set
            {
                lock (_locker)
                {
                    _exactDirectoryMode = value;
                }
            }
        }

        /// <summary>
        /// The last FTP command
        /// </summary>
        public virtual FtpCommand LastFtpCommand
        {
            get
            {
                lock (_locker)
                {
                    return _lastFtpCommand;
                }
            }
            internal set
            {
                lock (_locker)
                {
                    _lastFtpCommand = value;
                }
            }
        }

        /// <summary>
        /// The last FTP response
        /// </summary>
        public virtual FtpResponse LastFtpResponse
        {
            get
            {
                lock (_locker)
                {
                    return _lastFtpResponse;
                }
            }
            internal set
            {
                lock (_locker)
                {
                    _lastFtpResponse = value;
                }
            }
        }

        /// <summary>
        /// The current directory we are in, assign to change the current directory (this assumes you have already declared a current path).
        /// </summary>
        public string CurrentDirectory
        {
            get { return InternalPath; }
            set
            {
                if (value == "")
                {
                    InternalPath = "";
                    return;
                }

                string updated = InternalPath;

                if (!string.IsNullOrEmpty(InternalPath) &&
                    InternalPath != FtpDirectorySeparator.ToString() &&
                    !value.StartsWith(FtpDirectorySeparator.ToString()))
                {
                    updated += FtpDirectorySeparator;
                    updated += value.Replace(KellermanSoftware.Common.Util.DirectorySeparatorChar, FtpDirectorySeparator);
                }
                else
                {
                    updated = value.Replace(KellermanSoftware.Common.Util.DirectorySeparatorChar, FtpDirectorySeparator);
                }

                if (!updated.EndsWith(FtpDirectorySeparator.ToString()))
                    updated += FtpDirectorySeparator;

                if (FtpDirectorySeparator == '/')
                {
                    updated = Regex.Replace(updated, @"/[^/]+?/\.\./", "/");

                    if (updated == "/../")
                    {
                        updated = "/";
                    }
                }

                InitDirectoryMode();

                if (ExactDirectoryMode)
                {
                    if (!updated.StartsWith(FtpDirectorySeparator.ToString()))
                    {
                        updated = FtpDirectorySeparator + updated;
                    }
                }

                updated = updated.Replace(FtpDirectorySeparator.ToString() + FtpDirectorySeparator.ToString(), FtpDirectorySeparator.ToString());

                InternalPath = updated;

                Logger.Log(string.Format("CurrentDirectory {0}", updated));
            }
        }

        /// <summary>
        /// Assign an action to be executed when a log message is available
        /// </summary>
        public CustomLoggerEventHandler CustomLogger
        {
            get
            {
                return Logger.CustomLogger;
            }

            set
            {
                Logger.CustomLogger = value;
            }
        }
        #endregion

        #region Public Methods/Properties

        /// <summary>
        /// Are we running an async transfer?
        /// </summary>
        public virtual bool AsyncInProgress
        {
            get
            {
                lock (_locker)
                {
                    return _asyncInProgress;
                }
            }
            protected set
            {
                lock (_locker)
                {
                    _asyncInProgress = value;
                }
            }
        }

        /// <summary>
        /// When you call CopyDirectoryToLocal or CopyDirectoryToRemote the directory that is currently being transferred
        /// If you are transferring symmetric, this may be the local or remote directory depending upon the 
        /// current operation.
        /// </summary>
        /// <remarks>
        /// This is for use with the CopyDirectoryToLocal or CopyDirectoryToRemote methods. It will be blank otherwise.
        /// </remarks>
        public virtual string CurrentDirectoryBeingTransferred
        {
            get
            {
                lock (_locker)
                {
                    return (_currentDirectoryBeingTransferred);
                }
            }
            protected set
            {
                lock (_locker)
                {
                    _currentDirectoryBeingTransferred = value;
                }
            }
        }

        /// <summary>
        /// When you call CopyDirectoryToLocal or CopyDirectoryToRemote this is the number of the current directory
        /// being transferred. Combined with DirectoryCount it can be used to show a status of how many directories
        /// have been transferred.
        /// </summary>
        /// <remarks>
        /// This is for use with the CopyDirectoryToLocal or CopyDirectoryToRemote methods. It will be blank otherwise.
        /// For symmetric transfers, this property represents the total count of directories on local and remote
        /// computers.
        /// </remarks>
        public virtual int CurrentDirectoryNumber
        {
            get
            {
                lock (_locker)
                {
                    return (_currentDirectoryNumber);
                }
            }
            protected set
            {
                lock (_locker)
                {
                    _currentDirectoryNumber = value;
                }
            }
        }

        /// <summary>
        /// When you call CopyDirectoryToLocal or CopyDirectoryToRemote the file that is currently being transferred
        /// If you are transferring symmetric, this may be the local or remote file depending upon the 
        /// current operation.
        /// </summary>
        /// <remarks>
        /// This is for use with the CopyDirectoryToLocal or CopyDirectoryToRemote methods. It will be blank otherwise.
        /// </remarks>
        public virtual string CurrentFileBeingTransferred
        {
            get
            {
                lock (_locker)
                {
                    return (_currentFileBeingTransferred);
                }
            }
            protected set
            {
                lock (_locker)
                {
                    _currentFileBeingTransferred = value;
                }
            }
        }

        /// <summary>
        /// The destination of the file that is being transferred
        /// </summary>
        public virtual string CurrentFileBeingTransferredDestination
        {
            get
            {
                lock (_locker)
                {
                    return (_currentFileBeingTransferredDestination);
                }
            }
            protected set
            {
                lock (_locker)
                {
                    _currentFileBeingTransferredDestination = value;
                }
            }
        }

        /// <summary>
        /// When you call CopyDirectoryToLocal or CopyDirectoryToRemote this is the number of the current file
        /// being transferred. Combined with FileCount it can be used to show a status of how many files
        /// have been transferred.
        /// </summary>
        /// <remarks>
        /// This is for use with the CopyDirectoryToLocal or CopyDirectoryToRemote methods. It will be blank otherwise.
        /// For symmetric transfers, this property represents the total count of files on local and remote
        /// computers.
        /// </remarks>
        public virtual int CurrentFileNumber
        {
            get
            {
                lock (_locker)
                {
                    return (_currentFileNumber);
                }
            }
            protected set
            {
                lock (_locker)
                {
                    _currentFileNumber = value;
                }
            }
        }

        /// <summary>
        /// When you call CopyDirectoryToLocal or CopyDirectoryToRemote this is the number of directories
        /// that are in the current folder. Use this in combination with CurrentDirectoryNumber to show a progress
        /// indicator for the directory copy.
        /// </summary>
        /// <remarks>
        /// This is for use with the CopyDirectoryToLocal or CopyDirectoryToRemote methods. It will be zero otherwise.
        /// For symmetric transfers, this property represents the total count of directories on local and remote
        /// computers.
        /// </remarks>
        public virtual int DirectoryCount
        {
            get
            {
                lock (_locker)
                {
                    return (_directoryCount);
                }
            }
            protected set
            {
                lock (_locker)
                {
                    _directoryCount = value;
                }
            }
        }

        /// <summary>
        /// Gets the estimated time remaining for a transfer based upon current and average bytes/sec
        /// </summary>
        public virtual TimeSpan EstimatedTimeRemaining
        {
            get
            {
                lock (_locker)
                {
                    if (_bytesAverage != 0)
                    {
                        return
                            TimeSpan.FromSeconds(
                                (double)
                                ((_progressArgs.TotalBytesToTransfer - _progressArgs.BytesTransferred) / _bytesAverage));
                    }
                    return new TimeSpan();
                }
            }
        }

        /// <summary>
        /// When you call CopyDirectoryToLocal or CopyDirectoryToRemote this is the number of files
        /// that are in the current folder. Use this in combination with CurrentFileNumber to show a progress indicator
        /// for the directory copy.
        /// </summary>
        /// <remarks>
        /// This is for use with the CopyDirectoryToLocal or CopyDirectoryToRemote methods. It will be zero otherwise.
        /// For symmetric transfers, this property represents the total count of files on local and remote
        /// computers.
        /// </remarks>
        public virtual int FileCount
        {
            get
            {
                lock (_locker)
                {
                    return (_fileCount);
                }
            }
            protected set
            {
                lock (_locker)
                {
                    _fileCount = value;
                }
            }
        }

        /// <summary>
        /// The ReceiveTimeout property gets or sets the amount of time that a Socket will wait for data to become available. 
        /// The default value is 500. This means that the Read methods on the Socket will wait 0.5 seconds for availability 
        /// of the requested resources (data). The value must be between delta and Int32.MaxValue. 
        /// The setting of -1 is interpreted as an infinite time-out. In this case the Read methods on the Socket will 
        /// block until the requested resources are available.
        /// </summary>
        /// <value>The read write timeout.</value>
        public int ReadWriteTimeout
        {
            get
            {
                lock (_locker)
                {
                    return _readWriteTimeout;
                }
            }
            set
            {
                lock (_locker)
                {
                    _readWriteTimeout = value;
                }
            }
        }

        /// <summary>
        /// The host address. If you omit ftp:// or any trailing directory separators it will be 
        /// automatically added/removed
        /// </summary>
        public virtual string HostAddress
        {
            get
            {
                lock (_locker)
                {
                    return _hostAddress;
                }
            }
            set
            {
                lock (_locker)
                {
                    _hostAddress = value.Replace("ftp://", "");

                    if (_hostAddress.EndsWith(FtpDirectorySeparator.ToString()))
                    {
                        _hostAddress = _hostAddress.TrimEnd(FtpDirectorySeparator);
                    }
                }
            }
        }

        /// <summary>
        /// Gets how many hours this system differs from the FTP server
        /// </summary>
        public virtual double HourDifference
        {
            get
            {
                lock (_locker)
                {
                    return _hourDifference;
                }
            }
            protected set
            {
                lock (_locker)
                {
                    _hourDifference = value;
                }
            }
        }

        /// <summary>
        /// Gets whether the FTP client is busy transferring files
        /// </summary>
        public virtual bool IsBusy
        {
            get
            {
                lock (_locker)
                {
                    return _isBusy;
                }
            }
            protected set
            {
                lock (_locker)
                {
                    _isBusy = value;
                }
            }
        }

        /// <summary>
        /// Gets the average transfer speed in kilobytes per second
        /// </summary>
        public virtual decimal KiloByteAverage
        {
            get
            {
                lock (_locker)
                {
                    return (_bytesAverage / 1024);
                }
            }
        }

        /// <summary>
        /// Gets the max transfer speed in kilobytes per second
        /// </summary>
        public virtual decimal KiloBytePeak
        {
            get
            {
                lock (_locker)
                {
                    return (_bytesPeak / 1024);
                }
            }
        }

        /// <summary>
        /// Gets the current transfer speed in kilobytes per second
        /// </summary>
        public virtual decimal KiloBytePerSecond
        {
            get
            {
                lock (_locker)
                {
                    return (_bytesCurrent / 1024);
                }
            }
        }

        /// <summary>
        /// Gets or sets the download limit in KBPS
        /// Note: Currently this is only honored when DownloadStream, DownloadStreamAsync, DownloadFile or DownloadFileAsync are used.
        /// </summary>
        public decimal KiloBytePerSecThrottle
        {
            get
            {
                lock (_locker)
                {
                    return (_bytesThrottled / 1024);
                }
            }
            set
            {
                lock (_locker)
                {
                    var throttle = value * 1024;
                    if (throttle != _bytesThrottled)
                    {
                        _bytesThrottled = throttle;
                        _bytesAverage = _bytesCurrent;
                    }
                }
            }
        }

        /// <summary>
        /// Gets kilobytes that have been skipped since the last progress update
        /// </summary>
        public virtual long KiloBytesSkipped
        {
            get
            {
                lock (_locker)
                {
                    return (_bytesSkipped / 1024);
                }
            }
        }


        /// <summary>
        /// The last exception encountered in the client. Even if an exception is thrown, 
        /// you can check here for more information
        /// </summary>
        public Exception LastException
        {
            get
            {
                if (_lastException == null) return null;

                lock (_lastException)
                {
                    return _lastException;
                }
            }
            set
            {
                if (_lastException == null)
                {
                    _lastException = value;
                }
                else
                {
                    lock (_lastException)
                    {
                        _lastException = value;
                    }
                }
            }
        }

        /// <summary>
        /// Masks username and password in the log.  Default=True.
        /// </summary>
        public virtual bool MaskUserNamePassword
        {
            get
            {
                lock (_locker)
                {
                    return _maskUserNamePassword;
                }
            }
            set
            {
                lock (_locker)
                {
                    _maskUserNamePassword = value;
                }
            }
        }

        /// <summary>
        /// True if overwriting files is allowed, otherwise false and ProhibitedOperation exceptions
        /// will be thrown
        /// </summary>
        public virtual bool OverwriteFiles
        {
            get
            {
                lock (_locker)
                {
                    return _overwriteFiles;
                }
            }
            set
            {
                lock (_locker)
                {
                    _overwriteFiles = value;
                }
            }
        }

        /// <summary>
        /// True if we should overwrite files that are read only, otherwise false and exceptions will 
        /// be thrown if attempts are made to overwrite read only files
        /// </summary>
        public virtual bool OverwriteReadOnlyFiles
        {
            get
            {
                lock (_locker)
                {
                    return _overwriteReadOnlyFiles;
                }
            }
            set
            {
                lock (_locker)
                {
                    _overwriteReadOnlyFiles = value;
                }
            }
        }

        /// <summary>
        /// The parent folder of the current one
        /// </summary>
        public virtual string ParentDirectory
        {
            get
            {
                var temp = CurrentDirectory.TrimEnd(FtpDirectorySeparator);

                if (temp.Length == 0)
                {
                    return FtpDirectorySeparator.ToString();
                }

                int pos = temp.LastIndexOf(FtpDirectorySeparator);

                if (pos <= 0)
                {
                    return FtpDirectorySeparator.ToString();
                }

                temp = temp.Substring(0, pos);

                return temp;
            }
        }

        /// <summary>
        /// The password to log into the FTP with
        /// </summary>
        public virtual string Password
        {
            get
            {
                lock (_locker)
                {
                    return _password;
                }
            }
            set
            {
                lock (_locker)
                {
                    _password = value;
                }
            }
        }
        
        /// <summary>
        /// The percent complete of the entire transfer
        /// </summary>
        public int PercentComplete
        {
            get
            {
                int percentComplete = 0;

                if (_progressArgs.TotalBytesToTransfer == 0)
                {
                    return percentComplete;
                }

                percentComplete = (int)(((double)_progressArgs.BytesTransferred / _progressArgs.TotalBytesToTransfer) * 100);
                if (percentComplete > 100) percentComplete = 100;

                return percentComplete;
            }
        }

        /// <summary>
        /// The port you want to connect to. The default is 21.
        /// </summary>
        public virtual int Port
        {
            get
            {
                lock (_locker)
                {
                    return _port;
                }
            }
            set
            {
                lock (_locker)
                {
                    _port = value;
                }
            }
        }

        /// <summary>
        /// Is a proxy specified?
        /// </summary>
        public virtual ProxyInfo Proxy
        {
            get
            {
                lock (_locker)
                {
                    return _proxy;
                }
            }
            set
            {
                lock (_locker)
                {
                    _proxy = value;
                }

            }
        }

        /// <summary>
        /// Set to false to disable Restart.  Default = True
        /// </summary>
        public virtual bool RestartSupported
        {
            get
            {
                lock (_locker)
                {
                    return _restartSupported;
                }
            }
            set
            {
                lock (_locker)
                {
                    _restartSupported = value;
                }
            }
        }

        /// <summary>
        /// Set to false to disable resume support.  Default = True.
        /// </summary>
        public virtual bool AppendSupported
        {
            get
            {
                lock (_locker)
                {
                    return _appendSupported;
                }
            }
            set
            {
                lock (_locker)
                {
                    _appendSupported = value;
                }
            }
        }

        /// <summary>
        /// If you want to retry an attempt to connect to the server pass in the timeout to wait (if no value is passed in we will not retry a timeout)
        /// </summary>
        public virtual int RetryTimeout
        {
            get
            {
                lock (_locker)
                {
                    return _retryTimeout;
                }
            }
            set
            {
                lock (_locker)
                {
                    _retryTimeout = value;
                }
            }
        }

        /// <summary>
        /// A Guid that represents this session of processing a group of files between when you create
        /// the FTP object until you destroy it
        /// </summary>
        public virtual Guid SessionGuid
        {
            get
            {
                lock (_locker)
                {
                    return _sessionGuid;
                }
            }
            set
            {
                lock (_locker)
                {
                    _sessionGuid = value;
                }
            }
        }

        /// <summary>
        /// Get the number of files that were not transferred due to filters or cancellation
        /// </summary>
        public virtual int SkippedFiles
        {
            get
            {
                lock (_locker)
                {
                    return _skippedFiles;
                }
            }
            set
            {
                lock (_locker)
                {
                    _skippedFiles = value;
                }

            }
        }

        /// <summary>
        /// Gets how much time has elapsed since the file transfer started
        /// </summary>
        public virtual TimeSpan TimeElapsed
        {
            get
            {
                lock (_locker)
                {
                    return (DateTime.Now - _transferStart);
                }
            }
        }

        /// <summary>
        /// The system time zones, sorted by display name, with their current offset from UTC in hours
        /// </summary>
        public SortedList<string, int> TimeZoneList
        {
            get
            {
                var list = new SortedList<string,int>();

                foreach (TimeZoneInfo info in TimeZoneInfo.GetSystemTimeZones())
                {
                    list.Add(info.DisplayName, info.GetUtcOffset(DateTime.Now).Hours);
                }

                return list;
            }
        }

        /// <summary>
        /// The username to log into the FTP with
        /// </summary>
        public virtual string UserName
        {
            get
            {
                lock (_locker)
                {
                    return _userName;
                }
            }
            set
            {
                lock (_locker)
                {
                    _userName = value;
                }
            }
        }
        #endregion

        #region Properties (Internal)
        // Internal only logger class
        internal Logger Logger { get; set; }

        internal long ThrottlePoll
        {
            get
            {
                lock (_locker)
                {
                    return _throttlePoll;
                }
            }
            set
            {
                lock (_locker)
                {
                    _throttlePoll = value;
                }
            }
        }

        internal virtual decimal BytesThrottled
        {
            get
            {
                lock (_locker)
                {
                    return _bytesThrottled;
                }
            }
            set
            {
                lock (_locker)
                {
                    _bytesThrottled = value;
                }
            }
        }

        internal DateTime ThrottleStart
        {
            get
            {
                lock (_locker)
                {
                    return _throttleStart;
                }
            }
            set
            {
                lock (_locker)
                {
                    _throttleStart = value;
                }
            }
        }

        internal long ThrottleBytesRead
        {
            get
            {
                lock (_locker)
                {
                    return _throttleBytesRead;
                }
            }
            set
            {
                lock (_locker)
                {
                    _throttleBytesRead = value;
                }
            }
        }

        /// <summary>
        /// Not cleared between methods. This is the current working directory
        /// </summary>
        internal string InternalPath
        {
            get
            {
                lock (_locker)
                {
                    return _internalPath;
                }
            }
            set
            {
                lock (_locker)
                {
                    _internalPath = value;
                }
            }
        }

        internal List<TransferInfo> FilesToTransfer
        {
            get
            {
                lock (_locker)
                {
                    return _filesToTransfer;
                }
            }
            set
            {
                lock (_locker)
                {
                    _filesToTransfer = value;
                }
            }
        }

        /// <summary>
        /// The host name we last connected to
        /// </summary>
        protected string LastConnectedHost
        {
            get
            {
                lock (_locker)
                {
                    return _lastConnectedHost;
                }
            }
            set
            {
                lock (_locker)
                {
                    _lastConnectedHost = value;
                }
            }
        }

        /// <summary>
        /// Bytes per second of average transfer speed
        /// </summary>
        protected decimal BytesAverage
        {
            get
            {
                lock (_locker)
                {
                    return _bytesAverage;
                }
            }
            set
            {
                lock (_locker)
                {
                    _bytesAverage = value;
                }
            }
        }

        /// <summary>
        /// Bytes per second of max transfer speed
        /// </summary>
        protected decimal BytesPeak
        {
            get
            {
                lock (_locker)
                {
                    return _bytesPeak;
                }
            }
            set
            {
                lock (_locker)
                {
                    _bytesPeak = value;
                }
            }
        }

        /// <summary>
        /// Bytes per second of transfer speed since we last called notify
        /// </summary>
        protected decimal BytesCurrent
        {
            get
            {
                lock (_locker)
                {
                    return _bytesCurrent;
                }
            }
            set
            {
                lock (_locker)
                {
                    _bytesCurrent = value;
                }
            }
        }


        /// <summary>
        /// The number of bytes that we skipped since the last time we raised progress event so that
        /// we can accurately calculate the average transfer speed
        /// </summary>
        /// <value>The bytes skipped.</value>
        public long BytesSkipped
        {
            get
            {
                lock (_locker)
                {
                    return _bytesSkipped;
                }
            }
            internal set
            {
                lock (_locker)
                {
                    _bytesSkipped = value;
                }
            }
        }


        public bool IsCancelled
        {
            get
            {
                lock (_locker)
                {
                    return _isCancelled;
                }
            }
            protected set
            {
                lock (_locker)
                {
                    _isCancelled = value;
                }
            }
        }

        /// <summary>
        /// The progress args of the last transfer event
        /// </summary>
        protected TransferProgressChangedEventArgs ProgressArgs
        {
            get
            {
                lock (_locker)
                {
                    return _progressArgs;
                }
            }
            set
            {
                lock (_locker)
                {
                    _progressArgs = value;
                }
            }
        }

        /// <summary>
        /// When the transfer started
        /// </summary>
        protected DateTime TransferStart
        {
            get
            {
                lock (_locker)
                {
                    return _transferStart;
                }
            }
            set
            {
                lock (_locker)
                {
                    _transferStart = value;
                }
            }
        }

        /// <summary>
        /// The directory that we last called dir in
        /// </summary>
        protected string LastDirectory
        {
            get
            {
                lock (_locker)
                {
                    return _lastDirectory;
                }
            }
            set
            {
                lock (_locker)
                {
                    _lastDirectory = value;
                }
            }
        }

        /// <summary>
        /// Used to determine whether we need to send an additional quit command after timing out (128 passive only)
        /// as a passive error is raised implicitly
        /// </summary>
        protected bool ImplicitConnection
        {
            get
            {
                lock (_locker)
                {
                    return _implicitConnection;
                }
            }
            set
            {
                lock (_locker)
                {
                    _implicitConnection = value;
                }
            }
        }

        /// <summary>
        /// The last successful time
        /// </summary>
        protected DateTime LastSuccessfulTime
        {
            get
            {
                lock (_locker)
                {
                    return _lastSuccessfulTime;
                }
            }
            set
            {
                lock (_locker)
                {
                    _lastSuccessfulTime = value;
                }
            }
        }

        /// <summary>
        /// Contains information about an existing transfer that should be restarted on the next connection
        /// </summary>
        internal RetryInfo RetryInfo
        {
            get
            {
                lock (_locker)
                {
                    return _retryInfo;
                }
            }
            set
            {
                lock (_locker)
                {
                    _retryInfo = value;
                }
            }
        }

        /// <summary>
        /// A custom object that should be tracked during asynchronous calls for easy reference
        /// </summary>
        protected object CustomObject
        {
            get
            {
                lock (_locker)
                {
                    return _customObject;
                }
            }
            set
            {
                lock (_locker)
                {
                    _customObject = value;
                }
            }
        }
        #endregion

        #region Properties (Private)
        /// <summary>
        /// The version of this product
        /// </summary>
        private static string AssemblyVersion
        {
            get
            {
                return typeof(FTP).GetTypeInfo().Assembly.GetName().Version.ToString();
            }
        }

        #endregion

        public List<FTPFileInfo> SortDirectoryListing(List<FTPFileInfo> directoryListing, bool directoriesOnTop, FtpSortColumn sortColumn, bool ascending)
        {
            try
            {
                Logger.Log("SortDirectoryListing by " + sortColumn + ", Ascending =" + ascending.ToString());
                directoryListing.Sort(new FtpSort(directoriesOnTop, sortColumn, ascending));
                return directoryListing;
            }
            catch (Exception ex)
            {
                this.ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Gets a list of files that are between 2 dates (excluding directories)
        /// </summary>
        /// <param name="startDate">The start date</param>
        /// <param name="endDate">The end date</param>
        /// <param name="showDirectories">Should directories be returned?</param>
        /// <returns></returns>
        public List<FTPFileInfo> GetDirectoryListing(DateTime startDate, DateTime endDate, bool showDirectories)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !KellermanSoftware.Common.Util.InternalCall());

                List<FTPFileInfo> list = GetDirectoryListing();

                //Go backwards in the list so we don't modify the collection while enumerating it
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    //Directories are kept when they are requested
                    var child = list[i];
                    if (child.IsDirectory && !showDirectories)
                    {
                        list.Remove(child);
                    }
                    else if (!(child.IsDirectory && showDirectories))
                    {
                        if (child.Modified < startDate || child.Modified > endDate)
                        {
                            list.Remove(child);
                        }
                    }
                }

                return list;
            }
            catch (Exception ex)
            {
                this.ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Gets a list of files between min and max size
        /// </summary>
        /// <param name="minSizeInBytes">Minimum size in bytes</param>
        /// <param name="maxSizeInBytes">Maximum size in bytes</param>
        /// <param name="showDirectories">Should directories be returned?</param>
        /// <returns>List of FTPFileInfo objects</returns>
        public List<FTPFileInfo> GetDirectoryListing(long minSizeInBytes, long maxSizeInBytes, bool showDirectories)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !KellermanSoftware.Common.Util.InternalCall());

                List<FTPFileInfo> list = GetDirectoryListing();
                //Go backwards in the list so we don't modify the collection while enumerating it
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    //Directories are kept when they are requested
                    var child = list[i];
                    if (child.IsDirectory && !showDirectories)
                    {
                        list.Remove(child);
                    }
                    else if (!(child.IsDirectory && showDirectories))
                    {
                        if (child.SizeInBytes < minSizeInBytes || child.SizeInBytes > maxSizeInBytes)
                        {
                            list.Remove(child);
                        }
                    }
                }

                return list;
            }
            catch (Exception ex)
            {
                this.ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Gets a list of files using a wildcard matching pattern (case-insensitive)
        /// </summary>
        /// <param name="wildCardPattern">Wildcard pattern (example *.config)</param>
        /// <param name="showDirectories">Should directories be returned?</param>
        /// <returns>List of FTPFileInfo objects</returns>
        public List<FTPFileInfo> GetDirectoryListing(string wildCardPattern, bool showDirectories)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !KellermanSoftware.Common.Util.InternalCall());

                Regex reg = new Regex(WildcardToRegex(wildCardPattern));
                return GetDirectoryListing(reg, showDirectories);
            }
            catch (Exception ex)
            {
                this.ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Gets a list of files using a regular expression (case-insensitive)
        /// http://msdn.microsoft.com/en-us/library/ae5bf541(v=VS.90).aspx
        /// </summary>
        /// <param name="regularExpression">RegEx</param>
        /// <param name="showDirectories">Should directories be returned?</param>
        /// <returns>List of FTPFileInfo objects</returns>
        public List<FTPFileInfo> GetDirectoryListing(Regex regularExpression, bool showDirectories)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !KellermanSoftware.Common.Util.InternalCall());

                List<FTPFileInfo> list = GetDirectoryListing();
                //Go backwards in the list so we don't modify the collection while enumerating it
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    //Remove directories if they aren't requested
                    var child = list[i];
                    if ((child.IsDirectory && !showDirectories) ||
                        (!child.IsDirectory && (!regularExpression.IsMatch(child.FileName))))
                    {
                        list.Remove(child);
                    }
                }

                return list;
            }
            catch (Exception ex)
            {
                this.ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Gets the directory listing as an XML file. 
        /// One practical reason to use this method is so that you can shuttle this data
        /// across multiple firewalls via a web service and then reconnect the data back on 
        /// the client
        /// </summary>
        /// <param name="directoryListing"></param>
        /// <returns>The directory listing as an XML file</returns>
        public string GetDirectoryListingAsXML(List<FTPFileInfo> directoryListing)
        {
            return KellermanSoftware.Common.Util.GetXMLFromObject(directoryListing);
        }


        /// <summary>
        /// Resume the transfer of a file from the stream to Ftp. We check the current file size of the FTP file if it exists,
        /// and append data from the local stream at that position. If the remote file doesn't exist this method behaves like 
        /// UploadStream.
        /// 
        /// For this reason, we always make sure we seek in the local stream to the right position. The advantage of this method to AppendStream 
        /// is you don't need to know if the file exists. If you use this method you will transfer the entire local stream if the FTP file doesn't exist.
        /// 
        /// If FTP servers do not error when the stream does not seek to the right place, they don't care where we start the stream. For this reason
        /// we will always check the size of the remote file and seek to the right place.
        /// 
        /// If large file support is enabled and the server doesn't support large files, we will switch to normal FTP transfer mode and try again.
        /// </summary>
        /// <param name="localStream">The stream to transfer to the FTP server</param>
        /// <param name="ftpFileName">The name of the FTP file or path and filename to transfer to</param>
        public void ResumeUploadStream(Stream localStream, string ftpFileName)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !KellermanSoftware.Common.Util.InternalCall());
                if (!KellermanSoftware.Common.Util.InternalCall()) Logger.Log(string.Format("ResumeUploadStream {0}", ftpFileName));

                long offset = GetFileSize(ftpFileName, true);

                //We use a special value for the default file size, if we are checking the file size of an empty file we need to return 0
                if (offset == DEFAULT_FILE_SIZE) offset = 0;

                UploadStream(localStream, ftpFileName, offset);
            }
            catch (Exception ex)
            {
                this.ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Resume the asynchronous transfer of a file from the stream to Ftp. We check the current file size of the FTP file if it exists,
        /// and append data from the local stream at that position. If the remote file doesn't exist this method behaves like 
        /// UploadStream.
        /// 
        /// For this reason, we always make sure we seek in the local stream to the right position. The advantage of this method to AppendStream 
        /// is you don't need to know if the file exists. If you use this method you will transfer the entire local stream if the FTP file doesn't exist.
        /// 
        /// If FTP servers do not error when the stream does not seek to the right place, they don't care where we start the stream. For this reason
        /// we will always check the size of the remote file and seek to the right place.
        /// 
        /// If large file support is enabled and the server doesn't support large files, we will switch to normal FTP transfer mode and try again.
        /// </summary>
        /// <param name="localStream">The stream to transfer to the FTP server</param>
        /// <param name="ftpFileName">The name of the FTP file or path and filename to transfer to</param>
        public void ResumeUploadStreamAsync(Stream localStream, string ftpFileName, object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !KellermanSoftware.Common.Util.InternalCall());
                if (!KellermanSoftware.Common.Util.InternalCall()) Logger.Log(string.Format("ResumeUploadStreamAsync {0}", ftpFileName));

                long offset = GetFileSize(ftpFileName, true);

                //We use a special value for the default file size, if we are checking the file size of an empty file we need to return 0
                if (offset == DEFAULT_FILE_SIZE) offset = 0;

                UploadStreamAsync(localStream, ftpFileName, offset, customObject);
            }
            catch (Exception ex)
            {
                this.ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Resume the asynchronous transfer of a file from the stream to Ftp. We check the current file size of the FTP file if it exists,
        /// and append data from the local stream at that position. If the remote file doesn't exist this method behaves like 
        /// UploadStream.
        /// 
        /// For this reason, we always make sure we seek in the local stream to the right position. The advantage of this method to AppendStream 
        /// is you don't need to know if the file exists. If you use this method you will transfer the entire local stream if the FTP file doesn't exist.
        /// 
        /// If FTP servers do not error when the stream does not seek to the right place, they don't care where we start the stream. For this reason
        /// we will always check the size of the remote file and seek to the right place.
        /// 
        /// If large file support is enabled and the server doesn't support large files, we will switch to normal FTP transfer mode and try again.
        /// </summary>
        /// <param name="localStream">The stream to transfer to the FTP server</param>
        /// <param name="ftpFileName">The name of the FTP file or path and filename to transfer to</param>
        public void ResumeUploadStreamAsync(Stream localStream, string ftpFileName)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !KellermanSoftware.Common.Util.InternalCall());
                if (!KellermanSoftware.Common.Util.InternalCall()) Logger.Log(string.Format("ResumeUploadStreamAsync {0}", ftpFileName));

                ResumeUploadStreamAsync(localStream, ftpFileName, null);
            }
            catch (Exception ex)
            {
                this.ExceptionHandler(ex);
                throw;
            }
        }


        /// <summary>
        /// Resumes the transfer of a local file to Ftp. We check the current file size of the FTP file if it exists,
        /// and append data from the local file at that position. If the remote file doesn't exist this method behaves like 
        /// UploadFile.
        /// 
        /// For this reason, we always make sure we seek in the local stream to the right position. The advantage of this method to ResumeUploadStream  
        /// is you don't need to open a stream and pass it in. If you use this method you will transfer the entire local 
        /// file if the FTP file doesn't exist.
        /// 
        /// If FTP servers do not error when the stream does not seek to the right place, they don't care where we start the stream. For this reason
        /// we will always check the size of the remote file and seek to the right place.
        /// 
        /// If large file support is enabled and the server doesn't support large files, we will switch to normal FTP transfer mode and try again.
        /// </summary>
        /// <param name="localFilePath">The name of the local file</param>
        /// <param name="ftpFileName">The name of the FTP file or path and filename to transfer to</param>
        public void ResumeUploadFile(string localFilePath, string ftpFileName)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !KellermanSoftware.Common.Util.InternalCall());
                if (!KellermanSoftware.Common.Util.InternalCall()) Logger.Log(string.Format("ResumeUploadFile {0}, {1}", localFilePath, ftpFileName));

                long offset = GetFileSize(ftpFileName, true);

                //We use a special value for the default file size, if we are checking the file size of an empty file we need to return 0
                if (offset == DEFAULT_FILE_SIZE) offset = 0;

                UploadFile(localFilePath, ftpFileName, offset);
            }
            catch (Exception ex)
            {
                this.ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Resume the asynchronous transfer of a local file to Ftp. We check the current file size of the FTP file if it exists,
        /// and append data from the local file at that position. If the remote file doesn't exist this method behaves like 
        /// UploadFile.
        /// 
        /// For this reason, we always make sure we seek in the local stream to the right position. The advantage of this method to ResumeUploadStream  
        /// is you don't need to open a stream and pass it in. If you use this method you will transfer the entire local 
        /// file if the FTP file doesn't exist.
        /// 
        /// If FTP servers do not error when the stream does not seek to the right place, they don't care where we start the stream. For this reason
        /// we will always check the size of the remote file and seek to the right place.
        /// 
        /// If large file support is enabled and the server doesn't support large files, we will switch to normal FTP transfer mode and try again.
        /// </summary>
        /// <param name="localFilePath">The name of the local file</param>
        /// <param name="ftpFileName">The name of the FTP file or path and filename to transfer to</param>
        public void ResumeUploadFileAsync(string localFilePath, string ftpFileName, object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !KellermanSoftware.Common.Util.InternalCall());
                if (!KellermanSoftware.Common.Util.InternalCall()) Logger.Log(string.Format("ResumeUploadFileAsync {0}, {1}", localFilePath, ftpFileName));

                long offset = GetFileSize(ftpFileName, true);

                //We use a special value for the default file size, if we are checking the file size of an empty file we need to return 0
                if (offset == DEFAULT_FILE_SIZE) offset = 0;

                UploadFileAsync(localFilePath, ftpFileName, offset, customObject);
            }
            catch (Exception ex)
            {
                this.ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Resume the asynchronous transfer of a local file to Ftp. We check the current file size of the FTP file if it exists,
        /// and append data from the local file at that position. If the remote file doesn't exist this method behaves like 
        /// UploadFile.
        /// 
        /// For this reason, we always make sure we seek in the local stream to the right position. The advantage of this method to ResumeUploadStream  
        /// is you don't need to open a stream and pass it in. If you use this method you will transfer the entire local 
        /// file if the FTP file doesn't exist.
        /// 
        /// If FTP servers do not error when the stream does not seek to the right place, they don't care where we start the stream. For this reason
        /// we will always check the size of the remote file and seek to the right place.
        /// 
        /// If large file support is enabled and the server doesn't support large files, we will switch to normal FTP transfer mode and try again.
        /// </summary>
        /// <param name="localFilePath">The name of the local file</param>
        /// <param name="ftpFileName">The name of the FTP file or path and filename to transfer to</param>
        public void ResumeUploadFileAsync(string localFilePath, string ftpFileName)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !KellermanSoftware.Common.Util.InternalCall());
                if (!KellermanSoftware.Common.Util.InternalCall()) Logger.Log(string.Format("ResumeUploadFileAsync {0}, {1}", localFilePath, ftpFileName));

                ResumeUploadFileAsync(localFilePath, ftpFileName, null);
            }
            catch (Exception ex)
            {
                this.ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Transfers a stream to the Ftp server ignoring the position of the stream. If you want the stream to start where it is,
        /// call localStream.Seek(0, SeekOrigin.Begin). 
        /// </summary>
        /// <param name="localStream">The stream to transfer to the FTP server</param>
        /// <param name="ftpFileName">The name of the FTP file or path and filename to transfer to</param>
        public void UploadStream(Stream localStream, string ftpFileName)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !KellermanSoftware.Common.Util.InternalCall());
                if (!KellermanSoftware.Common.Util.InternalCall()) Logger.Log(string.Format("UploadStream {0}", ftpFileName));

                UploadStream(localStream, ftpFileName, 0);
            }
            catch (Exception ex)
            {
                this.ExceptionHandler(ex);
                throw;
            }
        }

        public void DownloadChunkAsync(Stream localStream, string ftpFileName, long offset, int chunkSize, object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !KellermanSoftware.Common.Util.InternalCall());
                
                Logger.Log(string.Format("DownloadChunkAsync {0} {1} {2}", ftpFileName, offset, chunkSize));

                _chunkMode = true;
                _maxRequestedLength = chunkSize;
                _chunkModeOriginalLocalStreamLength = localStream.Length;

                DownloadStreamAsync(localStream, ftpFileName, offset, customObject);
            }
            catch (Exception ex)
            {
                _chunkMode = false;
                _maxRequestedLength = long.MaxValue;
                _chunkModeOriginalLocalStreamLength = 0;

                this.ExceptionHandler(ex);
                throw;
            }
        }


        public void UploadChunkAsync(Stream localStream, string ftpFileName, object customObject)
        {
            try
            {
                //Move the stream back to the beginning of the file if we are at the end
                if (localStream.Position >= localStream.Length - 1)
                {
                    localStream.Seek(0, SeekOrigin.Begin);
                }

                CheckAsyncTransfer(AsyncInProgress && !KellermanSoftware.Common.Util.InternalCall());

                Logger.Log(string.Format("UploadChunkAsync {0}", ftpFileName));

                long offset = 0;

                //Might not exist...
                if (FileExists(ftpFileName))
                {
                    offset = GetFileSize(ftpFileName, false);
                }

                _chunkMode = true;
                _chunkModeOriginalRemoteFileLength = offset;

                UploadStreamAsync(localStream, ftpFileName, offset, customObject);
            }
            catch (Exception ex)
            {
                _chunkMode = false;

                this.ExceptionHandler(ex);
                throw;
            }
        }


        /// <summary>
        /// Transfers a stream to the Ftp server ignoring the position of the stream. If you want the stream to start where it is,
        /// call localStream.Seek(0, SeekOrigin.Begin). 
        /// </summary>
        /// <param name="localStream">The stream to transfer to the FTP server</param>
        /// <param name="ftpFileName">The name of the FTP file or path and filename to transfer to</param>        
        /// <param name="restart">How many bytes from the start of the stream to keep. Use 0 to transfer from the start</param>
        public void UploadStream(Stream localStream, string ftpFileName, long restart)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !KellermanSoftware.Common.Util.InternalCall());
                if (!KellermanSoftware.Common.Util.InternalCall() && restart > 0) Logger.Log(string.Format("UploadStream {0}, {1}", ftpFileName, restart));

                RetryInfo = new RetryInfo(this);
                RetryInfo.CurrentDirectory = CurrentDirectory;
                RetryInfo.LocalStream = localStream;
                RetryInfo.FtpLocation = ftpFileName;
                RetryInfo.RestartOffset = restart;
                RetryInfo.Action = RetryAction.UploadStream;

                ClearProgress();
                UploadStream(localStream, ftpFileName, restart, false);
            }
            catch (Exception ex)
            {
                this.ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Transfers a local file to Ftp
        /// </summary>
        /// <param name="localFilePath">The name of the local file</param>
        /// <param name="ftpFileName">The name of the FTP file or path and filename to transfer to</param>
        public void UploadFile(string localFilePath, string ftpFileName)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !KellermanSoftware.Common.Util.InternalCall());
                if (!KellermanSoftware.Common.Util.InternalCall()) Logger.Log(string.Format("UploadFile {0}, {1}", localFilePath, ftpFileName));

                UploadFile(localFilePath, ftpFileName, 0);
            }
            catch (Exception ex)
            {
                this.ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Transfers asynchronously a local file to Ftp
        /// </summary>
        /// <param name="localFilePath">The name of the local file</param>
        /// <param name="ftpFileName">The name of the FTP file or path and filename to transfer to</param>
        public void UploadFileAsync(string localFilePath, string ftpFileName, object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !KellermanSoftware.Common.Util.InternalCall());
                if (!KellermanSoftware.Common.Util.InternalCall()) Logger.Log(string.Format("UploadFileAsync {0}, {1}", localFilePath, ftpFileName));

                UploadFileAsync(localFilePath, ftpFileName, 0, customObject);
            }
            catch (Exception ex)
            {
                this.ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Transfers asynchronously a local file to Ftp
        /// </summary>
        /// <param name="localFilePath">The name of the local file</param>
        /// <param name="ftpFileName">The name of the FTP file or path and filename to transfer to</param>
        public void UploadFileAsync(string localFilePath, string ftpFileName)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !KellermanSoftware.Common.Util.InternalCall());
                if (!KellermanSoftware.Common.Util.InternalCall()) Logger.Log(string.Format("UploadFileAsync {0}, {1}", localFilePath, ftpFileName));

                UploadFileAsync(localFilePath, ftpFileName, 0, null);
            }
            catch (Exception ex)
            {
                this.ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Transfers a stream asynchronously to the Ftp server. You are responsible for disposing of the stream that 
        /// is passed into this method
        /// </summary>
        /// <param name="localStream">The stream to transfer to the FTP server</param>
        /// <param name="ftpFileName">The name of the FTP file or path and filename to transfer to</param>
        public void UploadStreamAsync(Stream localStream, string ftpFileName, object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !KellermanSoftware.Common.Util.InternalCall());
                if (!KellermanSoftware.Common.Util.InternalCall()) Logger.Log(string.Format("UploadStreamAsync {0}", ftpFileName));

                UploadStreamAsync(localStream, ftpFileName, 0, customObject);
            }
            catch (Exception ex)
            {
                this.ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Transfers a stream asynchronously to the Ftp server. You are responsible for disposing of the stream that 
        /// is passed into this method
        /// </summary>
        /// <param name="localStream">The stream to transfer to the FTP server</param>
        /// <param name="ftpFileName">The name of the FTP file or path and filename to transfer to</param>
        public void UploadStreamAsync(Stream localStream, string ftpFileName)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !KellermanSoftware.Common.Util.InternalCall());
                if (!KellermanSoftware.Common.Util.InternalCall()) Logger.Log(string.Format("UploadStreamAsync {0}", ftpFileName));

                UploadStreamAsync(localStream, ftpFileName, 0, null);
            }
            catch (Exception ex)
            {
                this.ExceptionHandler(ex);
                throw;
            }
        }
    }
}
