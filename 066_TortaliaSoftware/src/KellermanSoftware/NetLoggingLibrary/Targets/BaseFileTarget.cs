using System;
using System.IO;
using System.Timers;
using KellermanSoftware.Common;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    /// <summary>
    /// Writes a CSV file to disk.  Has header and footer support.  Supports auto rolling
    /// logs in the 4 supported methods: DateTime, Size, MaxLogEntries, Never.  Also opens a connection
    /// to the log and only writes the change each time to maximize performance.
    /// </summary>
    [Serializable]
    public class BaseFileTarget : BaseTarget, ICloseConnection
    {

        #region Constructors

        /// <summary>
        /// Default file "Log.txt" in the current directory, before path tags are expanded.
        /// </summary>
        public BaseFileTarget()
        {
            LogFilePath = "Log" + Extension;
            Setup();
        }
        public BaseFileTarget(string path)
        {

            LogFilePath = path;
            Setup();
        }

        #endregion

        #region Fields

        //Since we are buffering the stream writes we need this to track last write and 
        //close the stream
        private DateTime _lastLogTime = DateTime.MinValue;

        /// <summary>
        /// The stream stays open between entries and is closed by the idle timer or when rolling.
        /// </summary>
        private FileStream _stream;
        private BinaryWriter _writer;
        private StreamReader _reader;
        private LogEntry _currentEntry;
        private string _currentLine;
        private char[] _header;
        private char[] _footer;
        private int _headerLength;
        private int _footerLength;
        private bool _connectionOpen;
        /// <summary>
        /// About 1 MB FileStream buffer. Every write is flushed explicitly anyway.
        /// </summary>
        private const int BUFFER_SIZE = 1000000;
        private string _logFilePath;
        private int _currentCount;
        private bool _archiving;
        private System.Timers.Timer _closeTimer;
        /// <summary>
        /// Static, so every file target in the process shares this one lock.
        /// </summary>
        private static readonly object _locker = new object();
        private bool _linesCounted;
        #endregion

        #region Implementation

        /// <summary>
        /// Start writing a log entry.
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>

        public override bool LogMessage(LogEntry entry)
        {
            try
            {


                // The close timer takes the same lock, so it cannot close the stream in the middle
                // of a write.
                lock(_locker)
                {
                    OpenConnection();
                    _currentEntry = entry;

                    // Time rolling is checked before the write, so the entry goes into the fresh
                    // file. Size and count rolling are checked after it.
                    if (CheckTimeRolling())
                    {
                        FileRolling();
                    }

                    ProcessHeaderAndFooter();
                    WriteLogEntry();
                    _currentCount++;

                    if (CheckSizeRolling(false))
                    {
                        FileRolling();
                    }

                    _lastLogTime = DateTime.Now;
                    StartCloseTimer();
                }
            }

            //Don't log to event viewer if we caused the exception
            catch (IOException ioEx)
            {
                // An entry that reports an internal failure returns false instead of rethrowing,
                // so a failure while logging a failure does not recurse.
                if (entry.InternalFailure)
                {
                    return false;
                }

                // A sharing conflict, detected by its message text, is reported as false rather
                // than thrown.
                if (ioEx.Message.IndexOf("cannot access the file") >= 0)
                {
                    return false;
                }

                throw;
            }
            catch (Exception)
            {
                if (entry.InternalFailure)
                {
                    return false;
                }

                throw;
            }

            return true;
        }


        /// <summary>
        /// Only removes the main log file, not the archives.  To remove archives use the
        /// ClearArchiveFiles() method
        /// </summary>
        public override void ClearLog()
        {
            base.ClearLog();

            CloseConnection();

            if (File.Exists(LogFilePathExpanded))
            {
                File.Delete(LogFilePathExpanded);
            }

            _currentCount = 0;
            LogCount = 0;
        }


        /// <summary>
        /// Deletes archive files
        /// </summary>
        public void ClearArchiveFiles()
        {
            // Only revisions 1..FileRollingMaxArchiveFiles are looked at. Higher-numbered files
            // are left alone.
            for (int i = 1; i <= FileRollingMaxArchiveFiles; i++)
            {
                if (File.Exists(GetArchiveName(i)))
                {
                    File.Delete(GetArchiveName(i));
                }
            }

        }

        /// <summary>
        /// Closes the active connection
        /// </summary>
        public virtual void CloseConnection()
        {
            if (_connectionOpen)
            {
                // The flag is cleared first, so a second call does nothing.
                _connectionOpen = false;
                _writer.Close();
                _stream.Close();
            }
        }

        /// <summary>
        /// Maximum lines to be written to XML.  This will cause a new file to be created
        /// and the old one archived.
        /// </summary>
        public int MaxLogEntries { get; set; }

        /// <summary>
        /// How the file should be rolled
        /// </summary>
        public RollingStyle FileRollingStyle { get; set; }

        /// <summary>
        /// Maximum number of archive files (revisions) that should be retained. Default is 10. 
        /// </summary>
        public int FileRollingMaxArchiveFiles { get; set; }

        /// <summary>
        /// Max filesize in bytes for 
        /// </summary>
        public int FileRollingMaxSize { get; set; }

        /// <summary>
        /// Time period required for archival
        /// </summary>
        public RollingTimePeriod FileRollingTimePeriod { get; set; }
        #endregion

        #region Private Methods

        /// <summary>
        /// Common constructor code
        /// </summary>
        private void Setup()
        {
            MaxLogEntries = Defaults.DefaultMaxLogEntries;
            FileRollingStyle = Defaults.DefaultFileRollingStyle;
            FileRollingTimePeriod = Defaults.DefaultRollingTimePeriod;
            FileRollingMaxArchiveFiles = Defaults.DefaultFileRollingMaxArchiveFiles;
            Header = string.Empty;
            Footer = string.Empty;
        }

        /// <summary>
        /// a copy of the current entry being logged
        /// </summary>
        public LogEntry CurrentEntry
        {
            get
            {
                return _currentEntry;
            }
        }

        /// <summary>
        /// used so the override knows what the current line being written is
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        protected string CurrentLine
        {
            get
            {
                return _currentLine;
            }
            set { _currentLine = value; }
        }

        /// <summary>
        /// The path of the file.  Can use %CurrentDirectory%, %Temp%, and {Date}
        /// </summary>
        public string LogFilePath
        {
            get
            {
                return _logFilePath;
            }
            set
            {
                _logFilePath = value;
                // A new path closes the old stream. The next entry opens the new file.
                CloseConnection();
            }
        }

        /// <summary>
        /// The actual path to the log
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        protected string LogFilePathExpanded
        {
            get
            {
                return Common.Util.ReplaceFilePathTags(LogFilePath);
            }
        }

        protected virtual string Extension
        {
            get
            {
                return ".txt";
            }
        }

        /// <summary>
        /// Text to be written to the file before the log entries
        /// </summary>
        public string Header { get; set; }

        /// <summary>
        /// Text to be written to the file after the log entries
        /// </summary>
        public string Footer { get; set; }

        /// <summary>
        /// Generates the nextline that will be placed in the file
        /// </summary>
        protected virtual void ProcessLine()
        {

        }

        /// <summary>
        /// Counts the number of file lines
        /// </summary>
        /// <returns></returns>
        private int CountFileLines()
        {
            var count = 0;

            if (!File.Exists(LogFilePath))
            {
                return count;
            }
            // Reads from the stream's current position, so it must run right after opening, while
            // the position is 0.
            var rdr = new StreamReader(_stream);
            while (rdr.ReadLine() != null)
            {
                count++;
            }
            return count;
        }

        /// <summary>
        /// Opens the connection to the file for writing
        /// </summary>
        private void OpenConnection()
        {
            if (LogFilePath.Length == 0)
            {
                throw new ArgumentException("LogFileName is blank for " + Extension);
            }
            if (!_connectionOpen)
            {
                Initialize();

                // FileShare.Read lets other processes read the live log but not write to it.
                _stream = new FileStream(LogFilePathExpanded, FileMode.OpenOrCreate,
                    FileAccess.ReadWrite, FileShare.Read, BUFFER_SIZE);
                _writer = new BinaryWriter(_stream);
                _reader = new StreamReader(_stream);
                _connectionOpen = true;

                // Lines are counted only on the first open of this instance. Later reopens keep
                // the running count.
                if (!_linesCounted)
                {
                    _linesCounted = true;
                    _currentCount = CountFileLines();
                }
            }
        }

        /// <summary>
        /// Called to setup all variabled when the system starts or is cleared
        /// </summary>
        private void Initialize()
        {
            _header = Header.ToCharArray();
            _footer = Footer.ToCharArray();
            _headerLength = _header.Length;
            _footerLength = _footer.Length;
        }

        /// <summary>
        /// Perform the file rolling function
        /// </summary>
        private void FileRolling()
        {
            switch (FileRollingStyle)
            {
                case RollingStyle.ArchiveMaxLogEntries:

                    ArchiveMaxEntries();
                    break;

                case RollingStyle.DiscardMaxLogEntries:

                    ProcessMaxEntries();
                    break;

                case RollingStyle.ArchiveTimePeriod:

                    ProcessArchiveTimePeriod();
                    break;

                case RollingStyle.ArchiveSize:

                    ProcessArchiveSize();
                    break;

                case RollingStyle.NoRolling:

                    break;
            }
        }



        /// <summary>
        /// Returns the path of an archive
        /// </summary>
        /// <param name="revision"></param>
        /// <returns></returns>
        // ReSharper disable once InconsistentNaming
        private string GetArchiveName(int revision)
        {
            // For "C:\logs\Log.txt" and revision 2 this gives "C:\logs\Log-Archive-2.txt".
            return $"{Common.Util.PathSlash(Common.Util.ExtractPath(LogFilePathExpanded))}" +
                   $"{Path.GetFileNameWithoutExtension(LogFilePathExpanded)}-Archive-{revision}{Extension}";
        }

        /// <summary>
        /// Archive the current file
        /// </summary>
        private void ArchiveFiles()
        {
            // The flag keeps the rolling checks off while files are being shifted.
            if (_archiving)
            {
                return;
            }

            _archiving = true;
            try
            {
            // Shifts from the oldest down. With 3 archives: delete -3, move -2 to -3, move -1 to
            // -2, then close and move the live file to -1.
            for (int i = FileRollingMaxArchiveFiles; i >= 1; i--)
            {
                string lastFile;

                //Archive
                if (i == 1)
                {
                    // The live file is open, so it must be closed before it can be moved.
                    CloseConnection();
                    lastFile = LogFilePathExpanded;
                }
                else
                {
                    lastFile = GetArchiveName(i - 1);
                }

                string newFile = GetArchiveName(i);


                if (File.Exists(newFile))
                {
                    File.Delete(newFile);
                }

                if (File.Exists(lastFile))
                {
                    File.Move(lastFile, newFile);
                }

            }
            // The new file starts empty, so the entry count restarts.
            _currentCount = 0;
            SetFileCreationTime();
            }
            finally
            {
                _archiving = false;
            }

            //Reopen the connection to the new file
            OpenConnection();
        }

        /// <summary>
        /// Sets the current file path and closes the connection (in case its open)
        /// Otherwise the creation date may not be set correctly
        /// </summary>
        private void SetFileCreationTime()
        {
            // Opening creates the new empty file. It is closed before its creation time is
            // stamped.
            OpenConnection();
            CloseConnection();

            File.SetCreationTime(LogFilePathExpanded, DateTime.Now);
        }

        /// <summary>
        /// Archive if the max size has been exceeded
        /// </summary>
        private void ProcessArchiveSize()
        {
            if (!File.Exists(LogFilePathExpanded))
            {
                return;
            }

            var fileInfo = new FileInfo(LogFilePathExpanded);

            // A FileRollingMaxSize of zero or less turns size rolling off.
            if (FileRollingMaxSize > 0 && fileInfo.Length > FileRollingMaxSize)
            {
                ArchiveFiles();
            }
        }

        private void ProcessArchiveTimePeriod()
        {
            if (!File.Exists(LogFilePathExpanded))
            {
                return;
            }

            var fileInfo = new FileInfo(LogFilePathExpanded);
            // Minute and hourly periods use elapsed time. The longer periods count from midnight
            // of the creation date.
            var diff = DateTime.Now - fileInfo.CreationTime;
            DateTime createTime = fileInfo.CreationTime.Date;

            switch (FileRollingTimePeriod)
            {
                case RollingTimePeriod.Minute:
                    if (diff.TotalMinutes >= 1)
                    {
                        ArchiveFiles();
                    }

                    break;
                case RollingTimePeriod.Daily:
                    // A file created Monday at 10:00 rolls on the first entry after Tuesday 00:00.
                    if (DateTime.Now > createTime.AddDays(1))
                    {
                        ArchiveFiles();
                    }

                    break;
                case RollingTimePeriod.Hourly:
                    if (diff.TotalHours >= 1)
                    {
                        ArchiveFiles();
                    }

                    break;
                case RollingTimePeriod.Weekly:
                    if (DateTime.Now > createTime.AddDays(7))
                    {
                        ArchiveFiles();
                    }

                    break;
                case RollingTimePeriod.Monthly:
                    var date = new DateTime(createTime.Year, createTime.Month, 1);
                    if (DateTime.Now > date.AddMonths(1))
                    {
                        ArchiveFiles();
                    }

                    break;
                case RollingTimePeriod.Quarterly:
                    // Start of the creation quarter. For month 8: ((7/3)*3)+1 = 7, so July 1, and
                    // the file rolls after October 1.
                    var quarter = new DateTime(createTime.Year, (((createTime.Month - 1) / 3) * 3) + 1, 1);
                    if (DateTime.Now > quarter.AddMonths(3))
                    {
                        ArchiveFiles();
                    }

                    break;
                case RollingTimePeriod.Yearly:
                    var year = new DateTime(createTime.Year, 1, 1);
                    if (DateTime.Now > year.AddYears(1))
                    {
                        ArchiveFiles();
                    }
                    break;
            }

        }

        /// <summary>
        /// Rolls the file if it exceeds the MaxLogEntries
        /// </summary>
        private void ArchiveMaxEntries()
        {
            //Roll only when the file has grown too big
            //Remove old entries
            int max = MaxLogEntries;

            // A MaxLogEntries of zero or less turns count rolling off.
            if (max <= 0)
            {
                return;
            }

            _reader.BaseStream.Position = 0;

            string text = _reader.ReadToEnd();

            // Walks newlines back from the end. Without a footer the count starts at 1, because
            // the last line is an entry.
            int startIndex = text.LastIndexOf(Environment.NewLine, text.Length - 1);
            //Remove footer from count
            int currentCount = HasFooter() ? 0 : 1;

            while (startIndex != -1 && (currentCount < max))
            {
                currentCount++;
                startIndex = text.LastIndexOf(Environment.NewLine, startIndex - 1);
            }
            // A newline still found after max steps means more than max entries, so the whole file
            // is archived.
            if (startIndex != -1)
            {
                ArchiveFiles();


            }
        }


        /// <summary>
        /// Rolls the file if it exceeds the MaxLogEntries
        /// </summary>
        private void ProcessMaxEntries()
        {
            //Roll only when the file has grown too big
            //Remove old entries
            int max = MaxLogEntries;

            if (max <= 0)
            {
                return;
            }

            _reader.BaseStream.Position = 0;
            string text = _reader.ReadToEnd();

            int startIndex = text.LastIndexOf(Environment.NewLine, text.Length - 1);
            //Remove footer from count
            int currentCount = HasFooter() ? 0 : 1;

            // <= walks one step further than ArchiveMaxEntries, so startIndex lands before the
            // newest max lines.
            while (startIndex != -1 && (currentCount <= max))
            {
                currentCount++;
                startIndex = text.LastIndexOf(Environment.NewLine, startIndex - 1);
            }

            if (startIndex != -1)
            {
                // Skips the newline so the kept text starts at the first retained line. The header
                // is written back in front of it.
                string result = text.Substring(startIndex + Environment.NewLine.Length);
                //Close existing connection
                _stream.Close();

                //Open with create
                _stream = new FileStream(LogFilePathExpanded, FileMode.Truncate,
                    FileAccess.ReadWrite, FileShare.Read, BUFFER_SIZE);
                _writer = new BinaryWriter(_stream);
                _reader = new StreamReader(_stream);
                _writer.Write((Header + result).ToCharArray());
                _writer.Flush();
            }

            // After discarding, the file holds MaxLogEntries entries, so the next roll waits until
            // the count doubles again.
            _currentCount = MaxLogEntries;
        }

        /// <summary>
        /// Move the stream cursor and write out the new data
        /// </summary>
        private void WriteLogEntry()
        {
            ProcessLine();

            // Steps back over the footer so the new line overwrites it, then writes the footer
            // again. This keeps the footer last.
            _writer.Seek(-_footerLength, SeekOrigin.End);
            _writer.Write(CurrentLine.ToCharArray());
            _writer.Write(_footer);
            _writer.Flush();
        }

        /// <summary>
        /// Adds a header and footer if its a new file
        /// </summary>
        private void ProcessHeaderAndFooter()
        {
            //New file
            if (_stream.Length < (_headerLength + _footerLength))
            {
                // A file shorter than header plus footer is treated as new and gets both.
                _writer.Write(_header);
                _writer.Write(_footer);
                _writer.Flush();
            }
        }

        /// <summary>
        /// Start the timer to close the file
        /// </summary>
        private void StartCloseTimer()
        {
            if (_closeTimer == null)
            {
                // Checks once a second. The tick closes the file after one idle second and
                // disables itself, and the next entry re-enables it.
                _closeTimer = new System.Timers.Timer();
                _closeTimer.Elapsed += CloseTimerTick;
                _closeTimer.Interval = 1000;
                _closeTimer.Start();
            }
            else
            {
                if (!_closeTimer.Enabled)
                {
                    _closeTimer.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Close the stream after some milliseconds of inactivity
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void CloseTimerTick(object source, ElapsedEventArgs e)
        {
            lock (_locker)
            {
                // Uses _lastLogTime so the file stays open while entries keep arriving.
                if ((DateTime.Now - _lastLogTime).TotalSeconds >= 1.0)
                {
                    CloseConnection();
                    _closeTimer.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Provides support for rolling files
        /// </summary>
        /// <returns></returns>
        private bool HasFooter()
        {
            return _footer != null && _footer.Length > 0;
        }

        /// <summary>
        /// Returns true if we should check the time period
        /// </summary>
        /// <returns></returns>
        private bool CheckTimeRolling()
        {
            if (_archiving)
            {
                return false;
            }

            if (FileRollingStyle == RollingStyle.ArchiveTimePeriod)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true if the method should be called to check if a size rolling should occur.
        /// </summary>
        /// <param name="isCloseConnection"></param>
        /// <returns></returns>
        private bool CheckSizeRolling(bool isCloseConnection)
        {
            if (_archiving)
            {
                return false;
            }

            if (FileRollingStyle == RollingStyle.ArchiveSize)
            {
                return true;
            }

            if (isCloseConnection)
            {
                // Outside size rolling, a roll check starts only once the count passes twice
                // MaxLogEntries. With 1000, that is at entry 2001.
                return _currentCount > MaxLogEntries;
            }

            return _currentCount > MaxLogEntries * 2;
        }

        /// <summary>
        /// Checks if the specified path exists
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// Gets the binary contents of the path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public byte[] GetFileBytes(string path)
        {
            return File.ReadAllBytes(path);
        }
        #endregion


    }
}
