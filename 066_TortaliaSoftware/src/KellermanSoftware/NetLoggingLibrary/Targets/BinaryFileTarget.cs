using System;
using System.Collections.Generic;
using System.IO;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
	/// <summary>
	/// Writes a binary formatted file where each section has an index
	/// </summary>
	public class BinaryFileTarget : BaseFileTarget
	{
		#region Default Values
		private const string DEFAULT_NAME = "Log";

		private const int DEFAULT_INDEX_SIZE = 32;

        #endregion

        #region File Format
        /* File Header
            32 bit int (4 bytes)  :  Index Section Size
            64 bit long (8 bytes) :  Number of log entries written
        */

        /* Index Section Header
            64 bit long (8 bytes) :  Offset for the next index section in the file
        */

        /* Log Entry
            32 bit int (4 bytes)           :  Total length of the rest of the log entry (4 bytes not counted as part of this length)
            32 bit int (4 bytes)           :  LoggingLevel as an int
            64 bit long (8 bytes)          :  LogDate as a long
            64 bit long (8 bytes)          :  LastLogTime as a long
            8 bit boolean (1 byte)         :  InternalFailure
            32 bit int (4 bytes)           :  StackIndent
            32 bit int (4 bytes)           :  Length of the Message (-1 = null, 0 = string empty, else Length of UTF-8 encoded string)
            x-bit string (Message Length)  :  Message ( an UTF-8 encoded string )
            32 bit int (4 bytes)           :  Length of the UserName  (-1 = null, 0 = string empty, else Length of UTF-8 encoded string)
            x-bit string (UserName Length) :  UserName ( an UTF-8 encoded string )
            32 bit int (4 bytes)           :  Length of the MachineName (-1 = null, 0 = string empty, else Length of UTF-8 encoded string)
            x-bit string (MachineName Length)  :  MachineName ( an UTF-8 encoded string )
            32 bit int (4 bytes)           :  Length of the CurrentAppDomain (-1 = null, 0 = string empty, else Length of UTF-8 encoded string)
            x-bit string (CurrentAppDomain Length)  :  CurrentAppDomain ( an UTF-8 encoded string )
            32 bit int (4 bytes)           :  Length of the AssemblyName (-1 = null, 0 = string empty, else Length of UTF-8 encoded string)
            x-bit string (AssemblyName Length)  :  AssemblyName ( an UTF-8 encoded string )
            32 bit int (4 bytes)           :  Length of the Namespace (-1 = null, 0 = string empty, else Length of UTF-8 encoded string)
            x-bit string (Namespace Length)  :  Namespace ( an UTF-8 encoded string )
            32 bit int (4 bytes)           :  Length of the ClassName (-1 = null, 0 = string empty, else Length of UTF-8 encoded string)
            x-bit string (ClassName Length)  :  ClassName ( an UTF-8 encoded string )
            32 bit int (4 bytes)           :  Length of the MethodName (-1 = null, 0 = string empty, else Length of UTF-8 encoded string)
            x-bit string (MethodName Length)  :  MethodName ( an UTF-8 encoded string )
            32 bit int (4 bytes)           :  Length of the FileName (-1 = null, 0 = string empty, else Length of UTF-8 encoded string)
            x-bit string (FileName Length)  :  FileName ( an UTF-8 encoded string )
            32 bit int (4 bytes)           :  Length of the LineNumber (-1 = null, 0 = string empty, else Length of UTF-8 encoded string)
            x-bit string (LineNumber Length)  :  LineNumber ( an UTF-8 encoded string )
            32 bit int (4 bytes)           :  Length of the ProcessName (-1 = null, 0 = string empty, else Length of UTF-8 encoded string)
            x-bit string (ProcessName Length)  :  ProcessName ( an UTF-8 encoded string )
            32 bit int (4 bytes)           :  Length of the AdditionalData (-1 = null, 0 = string empty, else Length of UTF-8 encoded string)
            x-bit string (AdditionalData Length)  :  AdditionalData ( an UTF-8 encoded string )
            32 bit int (4 bytes)           :  Length of the BinaryData (-1 = null, 0 = array empty, else Length of array)
            x-bit string (BinaryData Length)  :  BinaryData ( a byte array )
        */
        #endregion
        #region Fields
        private readonly System.Text.Encoding _stringEncoding = System.Text.Encoding.UTF8; // Encoding to use for strings
        /// <summary>
        /// The file header is 12 bytes: the index size (4) at offset 0, then the entry count (8) at
        /// offset 4. The first index section always starts right after it.
        /// </summary>
        private const int HEADER_SIZE = 12; // Size of the header: Index Section size (4 bytes) + Entries count (8 bytes)
        private const int INDEX_ENTRY_SIZE = 8; // Size of an index entry: Offset in file (8 bytes)
        private const int INDEX_LINK_SIZE = 8; // Size of an index section link: Next index section offset in file (8 bytes)
        private const int NULL_SIZE = -1; // Data size to indicate a null value
        private const int EMPTY_SIZE = 0; // Data size to indicate empty data (no data bytes)
        /// <summary>
        /// -1 means no index section has been written yet. This holds only for an empty file.
        /// </summary>
        private long _lastIndexSectionOffset = -1; // The offset of the last index section in the file
        private FileMode _logFileMode = FileMode.OpenOrCreate; // The file open mode for the underlying FileStream
        private System.IO.FileStream _logFileStream; // the underlying file stream for the log file
        private System.IO.BinaryReader _logFileReader;
        private System.IO.BinaryWriter _logFileWriter;
        private int _indexSize;
        private long _logEntries;
        #endregion

        #region Public Members
        /// <summary>
        /// True if OpenConnection was called successfully
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
		public bool IsOpen { get; private set; }

        /// <summary>
        /// The extension to use for the exported file
        /// </summary>
        public string Extension
        {
            get { return @".bin"; }
        }

        /// <summary>
        /// The number of log entries stored in each index section.
        /// Will only be changed the first, and this is only if LogMessage or OpenConnection have not been called.
        /// </summary>
        public int IndexSize
        {
            get
            {
                return _indexSize;
            }
            set
            {
                // The size is frozen once the file is open. A file's sections all share the size
                // stored in its header, so changing it later would misplace every slot.
                if (!this.IsOpen && value > 0 && _indexSize != value)
                {
                    _indexSize = value;
                }
            }
        }

        /// <summary>
        /// Total log entries stored in the file
        /// </summary>
        public long LogEntries
        {
            get
            {
                return _logEntries;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Default Constructor
        /// </summary>
        public BinaryFileTarget()
            : this(null)
        {

        }

        /// <summary>
        /// Explicit Constructor
        /// </summary>
        /// <param name="filePath"></param>
        public BinaryFileTarget(string filePath)
        {
            Name = "BinaryFileTarget";
            if (string.IsNullOrEmpty(filePath))
            {
                LogFilePath = string.Format("{0}{1}", DEFAULT_NAME, Extension);
            }
            else
                LogFilePath = filePath;
            _indexSize = DEFAULT_INDEX_SIZE;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Opens the connection to the log file, file will be locked until CloseConnection is called
        /// </summary>
        public void OpenConnection()
        {
            if (IsOpen) return;
            // Create, CreateNew and Truncate all become Create. Every other mode becomes
            // OpenOrCreate, so an existing file is appended to.
            var fileMode = LogMode(_logFileMode);
            // An existing file is fully scanned before it is opened for appending. Writing after a
            // broken chain of index sections would make later entries unreachable.
            if (fileMode == FileMode.OpenOrCreate && File.Exists(LogFilePathExpanded) && !IsValidFile(LogFilePathExpanded, fileMode))
            {
                throw new Exception("The log file is corrupted");
            }
            _logFileStream = new FileStream(LogFilePathExpanded, fileMode, FileAccess.ReadWrite);
            _logFileReader = new System.IO.BinaryReader(_logFileStream);
            _logFileWriter = new System.IO.BinaryWriter(_logFileStream);
            // An empty stream gets a fresh header. From then on the index size comes from the
            // file, not from the IndexSize property.
            if (_logFileStream.Length == 0)
            {
                // If the file is new NEW, add the index section size (4-bytes) and the number of entries (8-bytes) values to the header
                _logFileWriter.BaseStream.Position = 0;
                _logFileWriter.Write(_indexSize);
                _logEntries = 0;
                _logFileWriter.Write(_logEntries);
                // No index section added yet
                _lastIndexSectionOffset = -1;
            }
            else
            {
                _logFileReader.BaseStream.Position = 0;
                // Reopening takes the index size from the file and replaces any value set on this
                // instance.
                _indexSize = _logFileReader.ReadInt32();
                _logEntries = _logFileReader.ReadInt64();
                long indexSections;
                if (_logEntries == 0)
                    indexSections = 0;
                else
                    indexSections = (_logEntries / _indexSize) - (_logEntries % _indexSize == 0 ? 1 : 0);
                for (long i = 0; i < indexSections; i++)
                {
                    // This skips the index slots of the current section and lands on its 8-byte
                    // link to the next section.
                    _logFileReader.BaseStream.Position += IndexSectionSize(_indexSize) - INDEX_LINK_SIZE;
                    _logFileReader.BaseStream.Position = _logFileReader.ReadInt64();
                }
                // The last section is where the following LogMessage writes its slot.
                _lastIndexSectionOffset = _logFileReader.BaseStream.Position;
            }
            IsOpen = true;
        }

        /// <summary>
        /// Appends the log message
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
		public override bool LogMessage(LogEntry entry)
        {
            if (!this.IsOpen) this.OpenConnection();
            if (!this.IsOpen) return false;
            byte[] entryData = this.BinaryEntry(entry);
            // Whenever the count is a multiple of the index size, the next entry starts a new
            // section. With a size of 32, that happens for entries 0, 32 and 64.
            if (_logEntries % _indexSize == 0)
                // if log is empty or last index section is full
                    AddNewIndexSection();
            SeekToIndex(entryData);
            // Entry bytes always go at the end of the file, after any index section just added.
            _logFileWriter.BaseStream.Position = _logFileWriter.BaseStream.Length;
            _logFileWriter.Write(entryData);
            _logEntries++;
            // This updates the entry count at offset 4, right after the 4-byte index size, so the
            // header matches the data after each entry.
            _logFileWriter.BaseStream.Position = 4;
            _logFileWriter.Write(_logEntries);
            return true;
        }

        /// <summary>
        /// Position index pointer at end of log file or at new index section
        /// </summary>
        /// <param name="entryData"></param>
        private void SeekToIndex(byte[] entryData)
        {
            // Each slot is 8 bytes from the section start. For a section at offset 12 and a count
            // of 5, the slot is at 12 + 5 * 8 = 52. The value written is the current file length,
            // where this entry is about to be appended.
            _logFileWriter.BaseStream.Position = _lastIndexSectionOffset + (_logEntries % _indexSize) * INDEX_ENTRY_SIZE;
            _logFileWriter.Write(_logFileWriter.BaseStream.Length); // Write index to log length
            // The final slot is followed by the link. That link points just past this entry, which
            // is where the next section will be created.
            if ((_logEntries + 1) % _indexSize == 0) // if last index in the section
                _logFileWriter.Write(_logFileWriter.BaseStream.Length + entryData.Length); // Write offset for next index section
        }

        /// <summary>
        /// Add a new index section at the end of the log file
        /// </summary>
        private void AddNewIndexSection()
        {
            // Before the first entry there is no earlier section whose link needs pointing here.
            if (_logEntries != 0) // if not index void index section
            {
                _logFileWriter.BaseStream.Position = _lastIndexSectionOffset + IndexSectionSize(_indexSize) - INDEX_LINK_SIZE;
                // Write new index section offset
                _logFileWriter.Write(_logFileWriter.BaseStream.Length);
            }
            _logFileWriter.BaseStream.Position = _logFileWriter.BaseStream.Length;
            // Write next length
            _logFileWriter.Write(_logFileWriter.BaseStream.Length + IndexSectionSize(_indexSize));
            // Write empty index section
            _logFileWriter.Write(new byte[IndexSectionSize(_indexSize) - INDEX_LINK_SIZE]);
            // Save index section offset for next entries in log
            _lastIndexSectionOffset = _logFileWriter.BaseStream.Length - IndexSectionSize(_indexSize);
        }

        /// <summary>
        /// Flush and Close the file stream
        /// </summary>
        public override void CloseConnection()
        {
            if (IsOpen)
            {
                // Buffered bytes are pushed to the stream before it is closed.
                _logFileWriter.Flush();
                _logFileStream.Close();
                _logFileWriter.Close();
                _logFileReader.Close();
                _logFileStream.Dispose();
                IsOpen = false;
            }
        }

        /// <summary>
        /// Get log entries from a page or work set of log entries
        /// </summary>
        /// <param name="page"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public List<LogEntry> GetLogEntries(int page, int pageSize)
        {
            if (!IsOpen) this.OpenConnection();
            if (!IsOpen) return null;
            page = page < 1 ? 1 : page;
            pageSize = pageSize < 1 ? 1 : pageSize;
            if (_logEntries == 0) return new List<LogEntry>();
            // Pages are 1-based. For page 3 with a size of 10, entries 20 to 29 are read.
            long startIndex = (page - 1) * pageSize;
            if (startIndex >= _logEntries) return new List<LogEntry>();
            long endIndex = startIndex + pageSize;
            if (endIndex > _logEntries) endIndex = _logEntries;
            // This finds which section holds the first wanted slot and that slot's position within
            // the section. The section links are followed from the header to get there.
            long indexSection = startIndex / _indexSize;
            long indexInIndexSection = startIndex % _indexSize;
            _logFileReader.BaseStream.Position = HEADER_SIZE;
            for (long i = 0; i < indexSection; i++)
            {
                _logFileReader.BaseStream.Position += IndexSectionSize(_indexSize) - INDEX_LINK_SIZE;
                _logFileReader.BaseStream.Position = _logFileReader.ReadInt64();
            }
            for (long i = 0; i < indexInIndexSection; i++)
            {
                _logFileReader.BaseStream.Position += INDEX_ENTRY_SIZE;
            }
            List<long> entriesOffsets = new List<long>();
            for (long i = startIndex; i < endIndex; i++)
            {
                entriesOffsets.Add(_logFileReader.ReadInt64());
                // After the last slot of a section come the 8 link bytes. Reading them moves the
                // reader to the next section's first slot.
                if ((i + 1) % _indexSize == 0)
                {
                    _logFileReader.BaseStream.Position = _logFileReader.ReadInt64();
                }
            }
            var logEntries = new List<LogEntry>();
            foreach (var entryOffset in entriesOffsets)
            {
                _logFileReader.BaseStream.Position = entryOffset;
                int dataSize = _logFileReader.ReadInt32();
                // Data in LogEntry is stored after the length of the content of the entry
                // This position changes our read
                _logFileReader.BaseStream.Position -= 4;
                logEntries.Add(this.LogEntry(_logFileReader.ReadBytes(dataSize + 4)));
            }
            return logEntries;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns the correct file mode to use when opening the log file stream.
        /// </summary>
        /// <param name="originalMode"></param>
        /// <returns></returns>
        private FileMode LogMode(FileMode originalMode)
        {
            var logMode = FileMode.OpenOrCreate;
            if (originalMode == FileMode.Create || originalMode ==
                FileMode.CreateNew || originalMode == FileMode.Truncate)
            {
                logMode = FileMode.Create;
            }
            return logMode;
        }

        /// <summary>
        /// Scan given file to check if valid
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="fileMode"></param>
        /// <returns></returns>
        private bool IsValidFile(string filePath, FileMode fileMode)
        {
            using (var stream = new FileStream(filePath, fileMode, FileAccess.ReadWrite))
            {
                // A zero-length file is accepted and later gets a fresh header written.
                if (stream.Length == 0) return true; // Empty file is valid
                using (var reader = new BinaryReader(stream))
                {
                    if (reader.BaseStream.Length < HEADER_SIZE) return false;
                    reader.BaseStream.Position = 0;
                    int indexSectionSize = reader.ReadInt32();
                    if (indexSectionSize < 1) return false;
                    long entries = reader.ReadInt64();
                    // With no entries, the file must contain only the 12-byte header.
                    if (entries < 0 || (entries == 0 && reader.BaseStream.Length != HEADER_SIZE)) return false;
                    // The number of sections is rounded up. For example, 70 entries with a size of
                    // 32 give 3 sections, the last holding 6 slots.
                    long indexSections = entries == 0 ? 0 : (entries / indexSectionSize) + (entries % indexSectionSize != 0 ? 1 : 0);
                    long indexSectionByteSize = IndexSectionSize(indexSectionSize);
                    long nextIndexSection = -1;
                    for (long i = 0; i < indexSections; i++)
                    {
                        // Entries written after a section start right after its slots and link, so
                        // the first slot must equal this offset.
                        long firstEntryOffset = reader.BaseStream.Position + indexSectionByteSize;
                        if (reader.BaseStream.Length <= firstEntryOffset) return false;
                        int indexesInSection = (i == indexSections - 1 && (entries % indexSectionSize) != 0) ? Convert.ToInt32(entries % indexSectionSize) : indexSectionSize;
                        long previousOffset = -1;
                        var entriesOffsets = new List<long>();
                        for (int j = 0; j < indexesInSection; j++)
                        {
                            long offset = reader.ReadInt64();
                            if (offset < 0 || reader.BaseStream.Length <= offset) return false;
                            if (j == 0 && offset != firstEntryOffset) return false; // First index is expected to block at the end of the index section
                            if (j > 0 && offset <= previousOffset) return false; // Each offset is expected to block after the previous
                            if (indexesInSection == indexSectionSize && j == indexesInSection - 1) // if last index of index section
                            {
                                nextIndexSection = reader.ReadInt64();
                                if (nextIndexSection < 0 || nextIndexSection <= offset) return false;
                                // If the last section is full, its link must point exactly at the
                                // end of the file, since no further section exists yet.
                                if ((entries % indexSectionSize) == 0 && i == indexSections - 1 && nextIndexSection != reader.BaseStream.Length) return false;
                                if (i != indexSections - 1 && reader.BaseStream.Length <= nextIndexSection) return false;
                            }
                            entriesOffsets.Add(offset);
                            previousOffset = offset;
                        }

                        for (int j = 0; j < entriesOffsets.Count; j++)
                        {
                            reader.BaseStream.Position = entriesOffsets[j];
                            if (reader.BaseStream.Position > reader.BaseStream.Length - 4) return false;
                            int dataSize = reader.ReadInt32();
                            if (dataSize < 0) return false;
                            long nextOffset;
                            if (i == indexSections - 1 && j == entriesOffsets.Count - 1)
                                nextOffset = reader.BaseStream.Length;
                            else if (entriesOffsets.Count == indexSectionSize && j == entriesOffsets.Count - 1) // Last entry of full index section
                                nextOffset = nextIndexSection;
                            else
                                nextOffset = entriesOffsets[j + 1];
                            // Each entry's length must reach exactly to the next entry, the next
                            // section, or the end of the file. This leaves no gaps or overlaps.
                            if (reader.BaseStream.Position + dataSize != nextOffset)
                                return false;
                            reader.BaseStream.Position -= 4;
                            if (LogEntry(reader.ReadBytes(dataSize + 4)) == null) return false;
                        }
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Return size of an index section in bytes
        /// </summary>
        /// <param name="indexSize"></param>
        /// <returns></returns>
        private long IndexSectionSize(int indexSize)
        {
            // A section holds indexSize slots of 8 bytes plus an 8-byte link. For 32 that is 264
            // bytes. A non-positive size falls back to 32.
            return (indexSize < 1 ? DEFAULT_INDEX_SIZE : indexSize) * INDEX_ENTRY_SIZE + INDEX_LINK_SIZE;
        }

        /// <summary>
        /// This maps a stored length to the number of bytes to read. A null (-1) reads 0 bytes, and
        /// anything below -1 comes back as -1 so callers can reject it.
        /// </summary>
        private int DataSize(int dataSize)
        {
            if (dataSize < NULL_SIZE) return NULL_SIZE;
            if (dataSize == NULL_SIZE) return EMPTY_SIZE;
            return dataSize;
        }
        #endregion

        #region Binary Conversion
        #region To Binary
        private byte[] BinaryEntry(LogEntry entry)
        {
            using (var memoryStream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(memoryStream))
                {
                    writer.BaseStream.Position = 0;
                    // This is a placeholder that is overwritten with the final length once all
                    // fields are written.
                    writer.Write(0); // Header size, this will be calculated in the end
                    writer.Write(Convert.ToInt32(entry.Level));
                    writer.Write(entry.LogDate.ToBinary());
                    writer.Write(entry.LastLogTime.ToBinary());
                    writer.Write(entry.InternalFailure);
                    writer.Write(entry.StackIndent);
                    writer.Write(BinaryString(entry.Message));
                    writer.Write(BinaryString(entry.UserName));
                    writer.Write(BinaryString(entry.MachineName));
                    writer.Write(BinaryString(entry.CurrentAppDomain));
                    writer.Write(BinaryString(entry.AssemblyName));
                    writer.Write(BinaryString(entry.Namespace));
                    writer.Write(BinaryString(entry.ClassName));
                    writer.Write(BinaryString(entry.MethodName));
                    writer.Write(BinaryString(entry.FileName));
                    writer.Write(BinaryString(entry.LineNumber));
                    writer.Write(BinaryString(entry.ProcessName));
                    writer.Write(BinaryString(entry.AdditionalData));
                    writer.Write(BinaryBytes(entry.BinaryData));
                    writer.BaseStream.Position = 0;
                    // The length excludes its own 4 bytes. This is the value that LogEntry and the
                    // index checks expect.
                    writer.Write(Convert.ToInt32(writer.BaseStream.Length - 4));
                    return memoryStream.ToArray();
                }
            }
        }



        private byte[] BinaryString(string str)
        {
            string data = str ?? string.Empty;
            var encodedData = _stringEncoding.GetBytes(data);
            // Store the data size from int to byte array (4 bytes)
            byte[] stringData = new byte[4 + encodedData.Length];
            // Null and empty both write no data bytes. Only the prefix tells them apart: -1 for
            // null, 0 for empty.
            int dataSize = str == null ? NULL_SIZE : encodedData.Length; // -1 to represent a null value
            // write the data size int as a byte array in the start of the array
            Array.Copy(BitConverter.GetBytes((int)dataSize), stringData, 4);
            // write after the size to allow (data size = 0) if empty string
            if (dataSize > 0)
            {
                Array.Copy(encodedData, 0, stringData, 4, encodedData.Length);
            }
            return stringData;
        }

        private byte[] BinaryBytes(byte[] bytes)
        {
            byte[] data = bytes ?? new byte[0];
            // Store the data size from int to byte array (4 bytes)
            byte[] bytesData = new byte[4 + data.Length];
            int dataSize = bytes == null ? NULL_SIZE : data.Length; // NULL_SIZE (-1) represent a null value
            // write the data size int as a byte array in the start of the array
            Array.Copy(BitConverter.GetBytes((int)dataSize), bytesData, 4);
            // write after the size to allow (data size = 0) if empty
            if (dataSize > 0)
            {
                Array.Copy(data, 0, bytesData, 4, data.Length);
            }
            return bytesData;
        }
        #endregion
        #region To LogEntry
        private LogEntry LogEntry(byte[] binaryEntry)
        {
            // 81 bytes is the smallest entry: 29 fixed bytes plus 13 length prefixes of 4 bytes
            // each, with no data.
            if (binaryEntry == null || binaryEntry.Length < 81) return null;
            int headerSize = BitConverter.ToInt32(binaryEntry, 0);
            // The stored length must cover exactly the rest of the array.
            if (headerSize < 0 || headerSize != binaryEntry.Length - 4) return null; // Header size does not contain it self
            // Offset (29) = HeaderSize(4) + Level(4) + LogDate(8) + LastLogTime(8) + boolean (1) + Stackindent 4)
            int index = 29;
            // Check the data sizes of the log message
            for (int i = 0; i <= HEADER_SIZE; i++)
            {
                int dataLength = BitConverter.ToInt32(binaryEntry, index);
                if (dataLength < NULL_SIZE) return null; // No such data size
                int nextIndex = index + DataSize(dataLength) + 4;
                // If not last data element nextIndex should have a length at its position in binaryEntry
                // If data is last in binaryEntry, length is not checked
                if ((i < HEADER_SIZE && nextIndex > binaryEntry.Length - 4) || (i == HEADER_SIZE && nextIndex != binaryEntry.Length)) return null;
                index = nextIndex;
            }
            // element data sizes are checked, now read values in entry
            using (var memoryStream = new MemoryStream(binaryEntry))
            {
                using (var reader = new BinaryReader(memoryStream))
                {
                    // Data size (int: 4 bytes) not included here, but used to detemine index start position
                    reader.BaseStream.Position = 4;
                    var level = (LoggingLevel)reader.ReadInt32();
                    DateTime logDate;
                    if (!TryGetDate(reader.ReadInt64(), out logDate)) return null;
                    DateTime lastLogTime;
                    if (!TryGetDate(reader.ReadInt64(), out lastLogTime)) return null;
                    bool internalFailure = reader.ReadBoolean();
                    int stackIndent = reader.ReadInt32();
                    int dataLength;
                    byte[] stringData;
                    // Message
                    dataLength = reader.ReadInt32();
                    stringData = reader.ReadBytes(DataSize(dataLength));
                    string messageData;
                    if (!TryGetString(dataLength, stringData, out messageData)) return null;
                    // Username
                    dataLength = reader.ReadInt32();
                    stringData = reader.ReadBytes(DataSize(dataLength));
                    string userName;
                    if (!TryGetString(dataLength, stringData, out userName)) return null;
                    // MachineName
                    dataLength = reader.ReadInt32();
                    stringData = reader.ReadBytes(DataSize(dataLength));
                    string machineName;
                    if (!TryGetString(dataLength, stringData, out machineName)) return null;
                    // CurrentAppDomain
                    dataLength = reader.ReadInt32();
                    stringData = reader.ReadBytes(DataSize(dataLength));
                    string currentAppDomain;
                    if (!TryGetString(dataLength, stringData, out currentAppDomain)) return null;
                    // AssemblyName
                    dataLength = reader.ReadInt32();
                    stringData = reader.ReadBytes(DataSize(dataLength));
                    string assemblyName;
                    if (!TryGetString(dataLength, stringData, out assemblyName)) return null;
                    // Namespace
                    dataLength = reader.ReadInt32();
                    stringData = reader.ReadBytes(DataSize(dataLength));
                    string namespaceData;
                    if (!TryGetString(dataLength, stringData, out namespaceData)) return null;
                    // ClassName
                    dataLength = reader.ReadInt32();
                    stringData = reader.ReadBytes(DataSize(dataLength));
                    string className;
                    if (!TryGetString(dataLength, stringData, out className)) return null;
                    // MethodName
                    dataLength = reader.ReadInt32();
                    stringData = reader.ReadBytes(DataSize(dataLength));
                    string methodName;
                    if (!TryGetString(dataLength, stringData, out methodName)) return null;
                    // FileName
                    dataLength = reader.ReadInt32();
                    stringData = reader.ReadBytes(DataSize(dataLength));
                    string fileName;
                    if (!TryGetString(dataLength, stringData, out fileName)) return null;
                    // LineNumber
                    dataLength = reader.ReadInt32();
                    stringData = reader.ReadBytes(DataSize(dataLength));
                    string lineNumber;
                    if (!TryGetString(dataLength, stringData, out lineNumber)) return null;
                    // ProcessName
                    dataLength = reader.ReadInt32();
                    stringData = reader.ReadBytes(DataSize(dataLength));
                    string processName;
                    if (!TryGetString(dataLength, stringData, out processName)) return null;
                    // AdditionalData
                    dataLength = reader.ReadInt32();
                    stringData = reader.ReadBytes(DataSize(dataLength));
                    string additionalData;
                    if (!TryGetString(dataLength, stringData, out additionalData)) return null;
                    // BinaryData
                    dataLength = reader.ReadInt32();
                    stringData = reader.ReadBytes(DataSize(dataLength));
                    byte[] binaryData;
                    if (!TryGetBytes(dataLength, stringData, out binaryData)) return null;
                    // Initialize LogEntry
                    return new LogEntry
                    {
                        AdditionalData = additionalData,
                        CurrentAppDomain = currentAppDomain,
                        AssemblyName = assemblyName,
                        ClassName = className,
                        BinaryData = binaryData,
                        FileName = fileName,
                        InternalFailure = internalFailure,
                        LastLogTime = lastLogTime,
                        Level = level,
                        LineNumber = lineNumber,
                        LogDate = logDate,
                        MachineName = machineName,
                        Message = messageData,
                        MethodName = methodName,
                        Namespace = namespaceData,
                        ProcessName = processName,
                        StackIndent = stackIndent,
                        UserName = userName
                    };
                }
            }
        }

        private bool TryGetDate(long dateData, out DateTime result)
        {
            // DateTime.FromBinary throws ArgumentException for values outside the DateTime range.
            // In that case the entry is rejected instead of the exception propagating.
            result = DateTime.MinValue;
            try
            {
                result = DateTime.FromBinary(dateData);
            }
            catch (ArgumentException)
            {
                return false;
            }
            return true;
        }

        private bool TryGetString(int dataLength, byte[] stringData, out string result)
        {
            result = null;
            // A non-null length must match the bytes actually read. A shorter read means the data
            // was truncated.
            if (dataLength < NULL_SIZE || stringData == null || (dataLength > NULL_SIZE && dataLength != stringData.Length))
                return false;
            if (dataLength > NULL_SIZE)
                result = this._stringEncoding.GetString(stringData);
            return true;
        }

        private bool TryGetBytes(int bytesLength, byte[] bytesData, out byte[] result)
        {
            result = null;
            if (bytesLength < NULL_SIZE || bytesData == null || (bytesLength > NULL_SIZE && bytesLength != bytesData.Length))
                return false;
            if (bytesLength > NULL_SIZE)
            {
                result = new byte[bytesLength];
                Array.Copy(bytesData, result, bytesLength);
            }
            return true;
        }
        #endregion
        #endregion
    }
}
