/*
 * Sends each logged line to any mix of sinks: the console, an appended file, a caller-supplied
 * MemoryStream and a custom delegate. Configuration lives in static fields behind properties that
 * share one lock, and Log checks the flags and writes to each enabled sink under that same lock,
 * so lines from different threads do not interleave within a sink. Callers must set FilePath
 * before enabling LogFile and MemStream before enabling LogMemory, because Log uses those fields
 * without checking them.
 */
#region Namespaces

using System;
using System.IO;
using System.Text;

#endregion

namespace KellermanSoftware.Common
{
    internal static class Logger
    {
        #region Members

        /// <summary>
        /// Single lock taken by every property accessor and every sink write in Log, so
        /// configuration changes and output are serialized across threads.
        /// </summary>
        private static readonly object _locker = new object();

        private static bool _logConsole = false;
        private static bool _logFile = false;
        private static bool _logMemory = false;
        private static bool _logCustom = false;

        private static string _filePath = string.Empty;
        /// <summary>
        /// Supplied by the caller; Log neither creates nor disposes it and writes into it only
        /// while LogMemory is true.
        /// </summary>
        private static MemoryStream _memStream = null;
        /// <summary>
        /// Byte position where the next in-memory line goes; Log advances it after each write, and
        /// a caller can reset it to overwrite earlier output.
        /// </summary>
        private static long _logMemoryOffset = 0;
        private static CustomLoggerEventHandler _customLogger = null;

        public delegate void CustomLoggerEventHandler(object sender, string message);

        #endregion

        #region Properties

        public static CustomLoggerEventHandler CustomLogger
        {
            get
            {
                lock (_locker)
                {
                    return _customLogger;

                }
            }

            set
            {
                lock (_locker)
                {
                    _customLogger = value;
                }
            }
        }

        public static bool LogConsole
        {
            get
            {
                lock (_locker)
                {
                    return _logConsole;

                }
            }

            set
            {
                lock (_locker)
                {
                    _logConsole = value;
                }
            }
        }

        public static bool LogFile
        {
            get
            {
                lock (_locker)
                {
                    return _logFile;

                }
            }

            set
            {
                lock (_locker)
                {
                    _logFile = value;
                }
            }
        }

        public static bool LogMemory
        {
            get
            {
                lock (_locker)
                {
                    return _logMemory;

                }
            }

            set
            {
                lock (_locker)
                {
                    _logMemory = value;
                }
            }
        }

        public static bool LogCustom
        {
            get
            {
                lock (_locker)
                {
                    return _logCustom;

                }
            }

            set
            {
                lock (_locker)
                {
                    _logCustom = value;
                }
            }
        }

        public static string FilePath
        {
            get
            {
                lock (_locker)
                {
                    return _filePath;

                }
            }

            set
            {
                // Null or empty paths are rejected before the lock is taken, leaving the previous
                // path in place.
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("FilePath is null or empty");
                }

                lock (_locker)
                {
                    _filePath = value;
                }
            }
        }

        public static MemoryStream MemStream
        {
            get
            {
                lock (_locker)
                {
                    return _memStream;

                }
            }

            set
            {
                lock (_locker)
                {
                    _memStream = value;
                }
            }
        }

        public static long LogMemoryOffset
        {
            get
            {
                lock (_locker)
                {
                    return _logMemoryOffset;

                }
            }

            set
            {
                lock (_locker)
                {
                    _logMemoryOffset = value;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Null or empty lines are ignored; any other line is newline-terminated and then written
        /// to each enabled sink in a fixed order: console, file, memory, custom handler.
        /// </summary>
        public static void Log(string line)
        {
            if (string.IsNullOrEmpty(line))
            {
                return;
            }

            // Keeps one line per call in every sink; a line already ending in Environment.NewLine
            // is left as is instead of getting a blank line after it.
            if (!line.EndsWith(Environment.NewLine))
            {
                line += Environment.NewLine;
            }

            if (LogConsole)
            {
                lock (_locker)
                {
                    Console.Write(line);
                }
            }

            if (LogFile)
            {
                lock (_locker)
                {
                    // Opens, appends and closes the file on every call, creating it if absent; if
                    // FilePath was never set, the empty path makes AppendAllText throw.
                    File.AppendAllText(_filePath, line);
                }
            }

            if (LogMemory)
            {
                lock (_locker)
                {
                    // ASCII encoding writes one byte per character and turns anything outside
                    // 0–127 into '?'.
                    byte[] lineBytes = Encoding.ASCII.GetBytes(line);
                    // Seeking to the stored offset rather than trusting Position keeps lines
                    // contiguous even if the caller moved or read the stream in between; with
                    // offset 0 and a newline of "\n", "ok" becomes 3 bytes and the offset moves to
                    // 3.
                    _memStream.Seek(_logMemoryOffset, SeekOrigin.Begin);
                    _memStream.Write(lineBytes, 0, lineBytes.Length);
                    _logMemoryOffset = _memStream.Position;
                }
            }

            // The handler is invoked whenever one is assigned, with a null sender and the
            // newline-terminated line.
            if (_customLogger != null)
            {
                lock (_locker)
                {
                    _customLogger.Invoke(null, line);
                }
            }

        }
        #endregion


    }
}
