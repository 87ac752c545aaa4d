/*
 * A static logger that sends each line to up to four outputs: the console, a file that is appended
 * to, a memory stream supplied by the caller, and a delegate. Each output is switched on by its
 * own flag. Every flag and target is guarded by the single _locker object. The accessors are also
 * marked Synchronized, so each access takes the type's monitor first and then _locker. Log reads
 * each flag through its property and takes _locker again for every output it writes to. Callers
 * must set FilePath before turning on LogFile, and MemStream before turning on LogMemory. Log uses
 * both targets directly without checking them.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace KellermanSoftware.Common
{
    /// <summary>
    /// Logs to the console, a file, memory or a custom delegate
    /// </summary>
    internal static class Logger
    {
        /// <summary>
        /// Locks access to that data
        /// </summary>
        private static object _locker = new object();

        /// <summary>
        /// Log to the console
        /// </summary>
        private static bool _logConsole = false;

        /// <summary>
        /// Log to the console
        /// </summary>
        public static bool LogConsole
        {
            // Synchronized on a static accessor locks the Logger type, so each access holds that
            // monitor and _locker together, always in that order.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                lock (_locker)
                {
                    return _logConsole;
                }
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                lock (_locker)
                {
                    _logConsole = value;
                }
            }
        }

        /// <summary>
        /// Log to a file
        /// </summary>
        private static bool _logFile = false;

        /// <summary>
        /// Log to a file
        /// </summary>
        public static bool LogFile
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                lock (_locker)
                {
                    return _logFile;
                }
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                lock (_locker)
                {
                    _logFile = value;
                }
            }
        }

        /// <summary>
        /// Log to memory
        /// </summary>
        private static bool _logMemory = false;

        /// <summary>
        /// Log to memory
        /// </summary>
        public static bool LogMemory
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                lock (_locker)
                {
                    return _logMemory;
                }
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                lock (_locker)
                {
                    _logMemory = value;
                }
            }
        }

        /// <summary>
        /// Log to a custom delegate (log4net? elmah?)
        /// </summary>
        private static bool _logCustom = false;

        /// <summary>
        /// Log to a custom delegate (log4net? elmah?)
        /// </summary>
        public static bool LogCustom
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                lock (_locker)
                {
                    return _logCustom;
                }
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                lock (_locker)
                {
                    _logCustom = value;
                }
            }
        }

        /// <summary>
        /// Path to the file to log to
        /// </summary>
        private static string _filePath = string.Empty;

        /// <summary>
        /// Path to the file to log to
        /// </summary>
        public static string FilePath
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // Null or empty input throws before the lock is taken, so a failed set leaves the
                // previous path in place.
                if (String.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("value");
                }

                lock (_locker)
                {
                    _filePath = value;
                }
            }
        }

        /// <summary>
        /// Memory stream to log to
        /// </summary>
        private static System.IO.MemoryStream _memStream = null;

        /// <summary>
        /// Memory stream to log to
        /// </summary>
        public static MemoryStream MemStream
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                lock (_locker)
                {
                    // Replacing the stream does not reset _logMemoryOffset, so also set
                    // LogMemoryOffset when a new stream should be written from its start.
                    _memStream = value;
                }
            }
        }

        /// <summary>
        /// Current position in the memory stream
        /// </summary>
        private static long _logMemoryOffset = 0;

        /// <summary>
        /// Current position in the memory stream
        /// </summary>
        public static long LogMemoryOffset
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                lock (_locker)
                {
                    // The next memory write starts at this offset and overwrites any bytes already
                    // there. For example, setting 0 on a stream that already holds data makes the
                    // next line overwrite its start.
                    _logMemoryOffset = value;
                }
            }
        }

        /// <summary>
        /// Delegate for logging
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal delegate void CustomLoggerEventHandler(object sender, string e);

        /// <summary>
        /// Custom logger to log to
        /// </summary>
        private static CustomLoggerEventHandler _customLogger = null;

        /// <summary>
        /// Logs to the console, a file, memory or a custom delegate
        /// </summary>
        /// <param name="line"></param>
        public static void Log(string line)
        {
            // Null or empty lines are dropped before any output sees them.
            if (String.IsNullOrEmpty(line))
            {
                return;
            }

            // A line that already ends with the platform newline is left as is. Otherwise one
            // newline is added, so every output receives line-terminated text.
            if (!line.EndsWith(Environment.NewLine))
            {
                line += Environment.NewLine;
            }

            // The flag is read through its property, which locks on its own, and then the write
            // locks again. The flag can therefore change between the check and the write.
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
                    // AppendAllText opens, appends to and closes the file on every call, and
                    // creates the file if it does not exist.
                    System.IO.File.AppendAllText(_filePath, line);
                }
            }

            if (LogMemory)
            {
                lock (_locker)
                {
                    byte[] bytes = Encoding.ASCII.GetBytes(line);
                    // Seeking to the stored offset before every write means the stream owner can
                    // move Position between calls without changing where the next line lands.
                    _memStream.Seek(_logMemoryOffset, SeekOrigin.Begin);
                    _memStream.Write(bytes, 0, bytes.Length);
                    // Saving the position after the write places consecutive lines back to back.
                    // For example, starting at offset 0, writing "Hi" plus a two-character newline
                    // leaves the offset at 4.
                    _logMemoryOffset = _memStream.Position;
                }
            }

            // No setter for _customLogger is shown, so this branch depends on the delegate having
            // been assigned elsewhere. The delegate receives null as sender and the line with its
            // newline.
            if (LogCustom && _customLogger != null)
            {
                lock (_locker)
                {
                    _customLogger(null, line);
                }
            }
        }
    }
}
