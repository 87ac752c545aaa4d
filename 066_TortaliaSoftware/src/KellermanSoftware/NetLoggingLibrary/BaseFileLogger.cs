using System;
using System.IO;
using KellermanSoftware.Common;
using KellermanSoftware.NetLoggingLibrary.Properties;
using Microsoft.VisualBasic;

namespace KellermanSoftware.NetLoggingLibrary
{
    /// <summary>
    /// Base class for logging to files with a header and a footer.
    /// </summary>
    internal partial class BaseFileLogger : IDisposable
    {
        private Boolean _disposed = false;

        #region "New and Dispose"
        protected BaseFileLogger(string path)
        {
            _dateFormat = "yyyy-MM-dd";
            LogFilePath = path;
        }


        public void Dispose()
        {
            // Cleanup
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(Boolean disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // free managed resources
                    if ((_fileReader != null))
                    {
                        // Disposing the reader also closes the FileStream it wraps.
                        _fileReader.Dispose();
                    }
                }
            }
            _disposed = true;
        }
        #endregion

        #region "Member Variables"

        #region Fields

        /// <summary>
        /// Stream containing file contents
        /// </summary>
        private FileStream _stream;

        /// <summary>
        /// Write to the stream
        /// </summary>
        private BinaryWriter _writer;

        /// <summary>
        /// Reader for the files contents
        /// </summary>
        private StreamReader _fileReader;

        /// <summary>
        /// Buffers the current line
        /// </summary>
        private string _currentLine = null;

        /// <summary>
        /// The path of the log file
        /// </summary>
        private string _path;

        /// <summary>
        /// Format of the day
        /// </summary>
        private string _dateFormat;

        private bool _openConnection = false;

        /// <summary>
        /// The header of the file
        /// </summary>
        private char[] _header;

        /// <summary>
        /// The footer of the file
        /// </summary>
        private char[] _footer;

        /// <summary>
        /// The number of characters in the footer
        /// </summary>
        private int _footerLength;

        /// <summary>
        /// The current log entry
        /// </summary>
        private LogEntry _currentEntry;

        /// <summary>
        /// The number of characters in the header
        /// </summary>
        private int _headerLength;

        #endregion

        /// <summary>
        /// Write the log entry to the file
        /// </summary>
        /// <param name="entry">The log entry to write</param>
        /// <param name="internalFailure">Whether the entry reports an internal failure, in which case logging errors are not reported</param>
        /// <returns>True if the entry was written</returns>
        public bool LogToFile(LogEntry entry, bool internalFailure)
        {
            try
            {
                _currentEntry = entry;
                OpenConnection();
                // This must run before WriteLogEntry so that the seek back over the footer lands
                // on a footer that is already in the file.
                ProcessHeaderAndFooter();
                WriteLogEntry();

                // Rolling runs after the write, so the entry just added counts towards size and
                // entry limits.
                FileRolling();

				return true;
			}
			catch (IOException ex)
			{
				// Internal-failure entries report nothing, so a failing write cannot raise another
				// logging error.
				if (!internalFailure)
                {
                    // IO errors whose message contains Machine.StringToFind are dropped without
                    // being reported.
                    if (ex.Message.IndexOf(Machine.StringToFind) < 0)
                    {
                        Exception logException = new Exception(LogCaseType.File + Extension + Resources.ExceptionWhileLoggingTheMessage + ex.Message);
                        Log.LoggingException = logException;
                    }
				}
			}
			catch (Exception ex)
			{
				if (!internalFailure)
				{
					Exception logException = new Exception(LogCaseType.XML + Extension + Resources.ExceptionWhileLoggingTheMessage + ex.Message);
					Log.LoggingException = logException;
				}
			}

			return false;
		}

		/// <summary>
		/// Clears the logs
		/// </summary>
		public void ClearLog()
		{
			try
			{
				// The handle opened here would block File.Delete, so it is closed first.
				CloseConnection();

				if (File.Exists(LogFilePath))
				{
					File.Delete(LogFilePath);
				}
			}
			catch (Exception ex)
			{
				Log.LoggingException = ex;
			}
		}
        public virtual void CloseConnection()
        {
            if (_openConnection)
            {
                // The flag is cleared before closing, so a failed Close is not retried on the next
                // call.
                _openConnection = false;
                _writer.Close();
                _stream.Close();
            }
        }
        #endregion

        #region "Properties"

        internal string DateFormat
        {
            get { return _dateFormat; }
            set { _dateFormat = value; }
        }

        internal LogEntry CurrentEntry
        {
            get { return _currentEntry; }
        }


        protected string CurrentLine
		{
			get { return _currentLine; }
			set { _currentLine = value; }
		}

		/// <summary>
		/// The path to the file written
		/// </summary>
		protected string LogFilePath
		{
			get { return _path; }
			set { _path = value; }
		}
		#endregion
        #region "Methods"

		/// <summary>
		/// The extension of the file format
		/// </summary>
		protected virtual string Extension
		{
			get { return LogCaseType.File; }
		}

		/// <summary>
		/// The header of the file
		/// </summary>
		protected virtual string Header
		{
			get { return String.Empty; }
		}

		/// <summary>
		/// The footer of the file
		/// </summary>
		protected virtual string Footer
		{
			get { return String.Empty; }
		}

		/// <summary>
		/// Builds the current line to be written
		/// </summary>
		protected virtual void ProcessLine()
		{
		}

		/// <summary>
		/// Opens the file for reading and writing
		/// </summary>
		protected virtual void OpenConnection()
		{
			if (_openConnection)
			{
				return;
			}

			if (LogFilePath.Length == 0)
			{
				// An empty path is reported through LogToFile's general catch, which returns
				// false.
				throw new System.ArgumentException(Resources.PathWasNotFound + Extension);
			}

			// FileShare.Read lets other readers open the log while it is being written.
			_stream = new FileStream(LogFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read, 1000000, false);
			_writer = new BinaryWriter(_stream);
			_fileReader = new StreamReader(_stream);
			_openConnection = true;
		}

		/// <summary>
		/// Builds the header and the footer of the file
		/// </summary>
		protected virtual void Initialize()
		{
			_header = this.Header.ToCharArray();
			_footer = this.Footer.ToCharArray();
			_headerLength = _header.Length;
			_footerLength = _footer.Length;
		}

		/// <summary>
		/// Truncate the file if it gets too big
		/// </summary>
		protected virtual void FileRolling()
		{
			switch (Log.Config.FileRollingStyle)
			{
				case RollingStyle.NoRolling:
					break;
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
				default:
					break;
			}
		}

		/// <summary>
		/// Archive the files if necessary, used by the rolling file system
		/// </summary>
		protected virtual void ArchiveFiles()
		{
			//Copy the older ones
			Object oldFile = String.Empty;
			Object newFile = String.Empty;

			int max = Log.Config.FileRollingMaxArchiveFiles;

			// Works from the highest number down so each move goes to a name just freed. With 3
			// archives: 2 moves to 3, 1 moves to 2, then the log moves to 1. If the limit is zero
			// or less, nothing is archived.
			while (max >= 1)
			{
				if (max == 1)
				{
					// Current file
					CloseConnection();
					oldFile = LogFilePath;
				}
				else
				{
					oldFile = GetArchiveName(max - 1);
				}

				newFile = GetArchiveName(max);

				// Delete older
				if (File.Exists(newFile as String) == true)
				{
					File.Delete(newFile as String);
				}

				// Shift the log files
				if (File.Exists(oldFile as String) == true)
				{
					File.Move(oldFile as String, newFile as String);
				}

				max--;
			}
        }

        #region "Archive Size"

        protected virtual void ProcessArchiveSize()
        {
            // Size rolling is off when FileRollingMaxSize is zero or less. Otherwise the log is
            // archived only when its size in bytes exceeds the limit.
            if (File.Exists(LogFilePath) == false)
            {
                return;
            }

            FileInfo fi = new FileInfo(LogFilePath);

            //Only archive the ones with size specified
            if (Log.Config.FileRollingMaxSize <= 0)
            {
                return;
            }

            //Check if the archive is bigger than the max size
            if (fi.Length <= Log.Config.FileRollingMaxSize)
            {
                return;
            }

            ArchiveFiles();
        }
        #endregion

        #region "Archive Time Period"

        /// <summary>
        /// Begin processing archive by time period
        /// </summary>
        protected virtual void ProcessArchiveTimePeriod()
        {
            if (File.Exists(LogFilePath) == false)
            {
                return;
            }

            FileInfo file = new FileInfo(LogFilePath);
            // Age is measured from the file's creation time, which resets only when archiving
            // moves the log away and a new file is created.
            TimeSpan span = DateTime.Now - file.CreationTime;

            switch (Log.Config.FileRollingTimePeriod)
            {
                case RollingTimePeriod.Minute:
                    if (span.TotalMinutes >= 1)
                    {
                        ArchiveFiles();
                    }
                    break;
                case RollingTimePeriod.Hourly:
                    if (span.TotalHours >= 1)
                    {
                        ArchiveFiles();
                    }
                    break;
                case RollingTimePeriod.Daily:
                    if (span.TotalDays >= 1)
                    {
                        ArchiveFiles();
                    }
                    break;
                case RollingTimePeriod.Monthly:
                    if (Util.DateDiff(DateInterval.Month, file.CreationTime, DateTime.Now) > 1)
                    {
                        ArchiveFiles();
                    }
                    break;
                case RollingTimePeriod.Quarterly:
                    if (Util.DateDiff(DateInterval.Quarter, file.CreationTime, DateTime.Now) > 1)
                    {
                        ArchiveFiles();
                    }
                    break;
                case RollingTimePeriod.Yearly:
                    if (Util.DateDiff(DateInterval.Year, file.CreationTime, DateTime.Now) > 1)
                    {
                        ArchiveFiles();
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region "Max Entries"

        /// <summary>
        /// Archive the file once the entries get too big
        /// </summary>
        protected virtual void ArchiveMaxEntries()
        {
            var maxEntries = Log.Config.MaxLogEntries;
            if (maxEntries <= 0)
                return;

            // The writer has left the position at the end, so rewind before reading the whole
            // file.
            _fileReader.BaseStream.Position = 0;

            var entries = _fileReader.ReadToEnd();
            int index = entries.LastIndexOf(Environment.NewLine, entries.Length - 1);
            // A footer shifts the count by one newline. With maxEntries 3 and no footer, the loop
            // stops on the third newline from the end, and the file is archived only if that
            // newline exists.
            int entry = HasFooter() ? 0 : 1;

            while (index != -1 && entry < maxEntries)
            {
                entry++;
                index = entries.LastIndexOf(Environment.NewLine, index - 1);
            }

            if (index == -1)
                return;

            ArchiveFiles();
        }

        /// <summary>
        /// Discard the oldest entries once there are more than the maximum
        /// </summary>
        protected virtual void ProcessMaxEntries()
        {
            var maxEntries = Log.Config.MaxLogEntries;
            if (maxEntries <= 0) { return; }

            _fileReader.BaseStream.Position = 0;

            var entries = _fileReader.ReadToEnd();
            int index = entries.LastIndexOf(Environment.NewLine, entries.Length - 1);
            int entry = HasFooter() ? 0 : 1;

            // The comparison is <= rather than <, so one more newline is needed than in
            // ArchiveMaxEntries. The index ends on the newline just before the entries that are
            // kept.
            while (index != -1 && entry <= maxEntries)
            {
                entry++;
                index = entries.LastIndexOf(Environment.NewLine, index - 1);
            }

            if (index == -1) return;

            _fileReader.BaseStream.Seek(_fileReader.CurrentEncoding.GetByteCount(entries.Substring(0, index + Environment.NewLine.Length)), SeekOrigin.Begin);
            var remaining = _fileReader.ReadToEnd();
            // The old handle shares only Read, so it must be closed before the file can be
            // reopened with write access for truncation.
            _stream.Close();

            //Truncate the file
            _stream = new FileStream(LogFilePath, FileMode.Truncate, FileAccess.ReadWrite, FileShare.Read, 1000000, false);
            _writer = new BinaryWriter(_stream);
            _fileReader = new StreamReader(_stream);

			// The kept text still ends with the footer, so only the header has to be put back in
			// front of it.
			_writer.Write(String.Format(Resources.HeaderAndCurrentEntry, Header, remaining).ToCharArray());
            _writer.Flush();
        }
        #endregion

        #endregion

        #region "Protected and Private"
        /// <summary>
        /// Write the log entry to the file
        /// </summary>
        protected virtual void WriteLogEntry()
        {
            ProcessLine();

            // Overwrites the old footer in place and writes it again after the new line, so the
            // file keeps ending with the footer. The offset is in bytes and _footerLength counts
            // characters, so they agree only when the footer takes one byte per character.
            _writer.Seek(-_footerLength, SeekOrigin.End);
			_writer.Write(CurrentLine.ToCharArray());
            _writer.Write(_footer);
            _writer.Flush();
        }

        /// <summary>
        /// Make sure there is new headers and footers in the log file
        /// </summary>
		protected virtual void ProcessHeaderAndFooter()
		{
			// OpenOrCreate has already created the file, so the length test is what catches a new
			// file. For example, with a 5-character header and a 6-character footer, any file
			// under 11 bytes gets both written at the current position.
			if (File.Exists(LogFilePath) == false || _stream.Length < _headerLength + _footerLength)
			{
				_writer.Write(_header);
				_writer.Write(_footer);
				_writer.Flush();
			}
		}

        /// <summary>
        /// Checks if this logger has a footer
        /// </summary>
        /// <returns>True if the footer is not empty</returns>
        private bool HasFooter()
        {
            // The footer is null until Initialize runs.
            if (_footer != null && _footer.Length > 0)
            {
                return true;
            }

            return false;
        }

        #endregion
    }
}
