using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    /// <summary>
    /// Log target in per-user isolated storage. It has no rolling, no idle close and no lock.
    /// </summary>
    [Serializable]
    public class BaseIsolatedFileTarget : BaseTarget, ICloseConnection
    {

        #region Constructors

        public BaseIsolatedFileTarget()
        {
            LogFilePath = "Log" + Extension;
            Setup();
        }

        public BaseIsolatedFileTarget(string path)
        {
            LogFilePath = path;
            Setup();
        }

        #endregion
        #region Fields

        private LogEntry _currentEntry;
        private char[] _header;
        private char[] _footer;
        private int _headerLength;
        private int _footerLength;
        private bool _connectionOpen;
        private IsolatedStorageFileStream _fileStream;



        /// <summary>
        /// Store for the current user and domain, taken when the object is constructed.
        /// </summary>
        readonly IsolatedStorageFile _store = IsolatedStorageFile.GetUserStoreForDomain();
        #endregion

        #region Implementation


        /// <summary>
        /// Start writing a log entry.
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>

        public override bool LogMessage(LogEntry entry)
        {
            // The stream stays open between entries until CloseConnection or ClearLog.
            try
            {
                _currentEntry = entry;
                OpenConnection();
                ProcessHeaderAndFooter();
                WriteLogEntry();
            }
            //Don't log to event viewer if we caused the exception
            catch (IOException ioEx)
            {
                if (entry.InternalFailure)
                {
                    return false;
                }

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
        /// Deletes the log file
        /// </summary>
        public override void ClearLog()
        {
            base.ClearLog();

            CloseConnection();

            // Only the main file is deleted.
            if (FileExists(LogFilePath))
            {
                _store.DeleteFile(LogFilePath);
            }
        }

        /// <summary>
        /// Closes the connection to the log file
        /// </summary>

        public void CloseConnection()
        {
            if (_connectionOpen)
            {
                _connectionOpen = false;
                // The flag is cleared first, so a second call does nothing.
                _fileStream.Close();
            }
        }

        /// <summary>
        /// True if the connection to the file stream is active
        /// </summary>
        public bool ConnectionOpen
        {
            get
            {
                return _connectionOpen;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Performs code common to all constructors
        /// </summary>
        private void Setup()
        {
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
        protected string CurrentLine { get; set; }

        /// <summary>
        /// The path of the file.  Can use %CurrentDirectory%, %Temp%, and {Date}
        /// </summary>
        public string LogFilePath { get; set; }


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

                // LogFilePath is used as a name inside the store, with no tag expansion.
                _fileStream = new IsolatedStorageFileStream(LogFilePath, FileMode.OpenOrCreate,
                        FileAccess.ReadWrite, _store);
                _connectionOpen = true;
                
            }
        }

        /// <summary>
        /// Called to setup all variabled when the system starts or is cleared
        /// </summary>
        protected virtual void Initialize()
        {
            _header = Header.ToCharArray();
            _footer = Footer.ToCharArray();
            _headerLength = _header.Length;
            _footerLength = _footer.Length;
        }


        /// <summary>
        /// Move the stream cursor and write out the new data
        /// </summary>
        protected virtual void WriteLogEntry()
        {
            ProcessLine();

            // Steps back over the footer so the new line overwrites it. The footer is then written
            // again at the end.
            _fileStream.Seek(-_footerLength, SeekOrigin.End);
            var lineBytes = Encoding.UTF8.GetBytes(CurrentLine);
            _fileStream.Write(lineBytes, 0, lineBytes.Length);
            _fileStream.Write(Encoding.UTF8.GetBytes(_footer), 0, _footer.Length);
            
        }

        /// <summary>
        /// Adds a header and footer if its a new file
        /// </summary>
        protected virtual void ProcessHeaderAndFooter()
        {
            //New file
            if (!FileExists(LogFilePath) || (_fileStream.Length < (_headerLength + _footerLength)))
            {
                _fileStream.Write(Encoding.UTF8.GetBytes(_header), 0, _header.Length);
                _fileStream.Write(Encoding.UTF8.GetBytes(_footer), 0, _footer.Length);

            }
        }


        /// <summary>
        /// Checks if the specified path exists
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool FileExists(string path)
        {
            // The path is passed as a search pattern. Any match counts as existing.
            return _store.GetFileNames(path).Length != 0;
        }

        /// <summary>
        /// Gets the binary contents of the path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public byte[] GetFileBytes(string path)
        {
            if (path != LogFilePath)
            {
                using (var stream = new IsolatedStorageFileStream(path, FileMode.Open, FileAccess.Read,
                        FileShare.ReadWrite, _store))
                {
                    var bytes = new byte[stream.Length];
                    stream.Read(bytes, 0, bytes.Length);
                    return bytes;
                }
            }

            // For the log file path, opens the connection if needed and leaves it open. The position is left at the end,
            // so the next write appends correctly.
            OpenConnection();
            var data = new byte[_fileStream.Length];
            _fileStream.Seek(0, SeekOrigin.Begin);
            _fileStream.Read(data, 0, (int)_fileStream.Length);
            
            return data;
        }

        #endregion
    }
}
