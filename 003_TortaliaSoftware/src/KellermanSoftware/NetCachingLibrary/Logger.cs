/*
 * Sends each message to any combination of console, file, memory stream and a caller-supplied
 * delegate, chosen by static flags. Because every setting is static, one configuration applies to
 * the whole process. Every property access and every output step goes through the single _locker
 * monitor. Log makes sure the line ends with a newline and then writes it to each enabled target
 * in turn. The memory target keeps its own write position in LogMemoryOffset, so lines append in
 * order even if other code moves the stream's position.
 */
using System;
using System.IO;
using System.Text;

namespace KellermanSoftware.NetCachingLibrary
{
    /// <summary>
    /// Provides a built in mechanism for logging to console, file, memory, or custom
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Log always passes null as the sender, so handlers should rely only on the message.
        /// </summary>
        public delegate void CustomLoggerEventHandler(object sender, string message);

        private static object _locker = new object();
        private static bool _logConsole = false;
        private static bool _logFile = false;
        private static bool _logMemory = false;
        private static bool _logCustom = false;
        /// <summary>
        /// Used by file logging; it stays empty until FilePath is set.
        /// </summary>
        private static String _filePath = string.Empty;
        private static MemoryStream _memStream = null;
        /// <summary>
        /// Byte position in the memory stream where the next line will be written; each memory
        /// write advances it.
        /// </summary>
        private static long _logMemoryOffset = 0;
        private static CustomLoggerEventHandler _customLogger = null;

        /// <summary>
        /// Allows setting a custom logger for logging
        /// </summary>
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

        /// <summary>
        /// Instructs the logger to log to the console
        /// </summary>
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

        /// <summary>
        /// Instructs the logger to log to a file
        /// </summary>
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

        /// <summary>
        /// Instructs the logger to log to a memory stream
        /// </summary>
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

        /// <summary>
        /// Instructs to use the custom logger
        /// </summary>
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

        /// <summary>
        /// Set the file path if you want to use File logging
        /// </summary>
        public static String FilePath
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
                // Null or empty values are rejected before the lock is taken, so the stored path
                // is never replaced by an empty one.
                if (String.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("FilePath is null or empty");
                }
                lock (_locker)
                {
                    _filePath = value;
                }
            }
        }

        /// <summary>
        /// Set the memory stream if you want to use Memory logging
        /// </summary>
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
                // Swapping the stream leaves LogMemoryOffset unchanged, so writing into the new
                // stream starts at the old offset.
                lock (_locker)
                {
                    _memStream = value;
                    
                }
            }
        }

        /// <summary>
        /// Allow shared memory logging to all instances and all accessors
        /// </summary>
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

        /// <summary>
        /// Log the passed in message using whatever option is configured
        /// </summary>
        /// <param name="line"></param>
        public static void Log(String line)
        {
            // Null or empty messages are ignored and reach no target.
            if (String.IsNullOrEmpty(line))
            {
                return;
            }

            // A line such as "abc" gets the platform newline appended; a line already ending in
            // one is left as it is, so no blank lines appear.
            if (! line.EndsWith(Environment.NewLine))
            {
                line += Environment.NewLine;
            }

            // Each flag is read through its property, which takes and releases the lock; the write
            // then takes the lock again so lines from concurrent callers don't interleave within a
            // target.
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
                    // AppendAllText opens, appends to and closes the file on every call, creating
                    // the file if it is missing.
                    File.AppendAllText(_filePath, line);
                }
            }

            if (LogMemory)
            {
                lock (_locker)
                {
                    // ASCII gives one byte per character, so the offset advances by the line's
                    // length; for example "ok" plus CR LF is 4 bytes, moving the offset from 10 to
                    // 14.
                    byte[] buffer = Encoding.ASCII.GetBytes(line);

                    // Seeking to the stored offset, not the current position, keeps appends in
                    // order when other readers move the position.
                    _memStream.Seek(_logMemoryOffset, SeekOrigin.Begin);
                    _memStream.Write(buffer, 0, buffer.Length);
                    _logMemoryOffset = _memStream.Position;
                }
            }

            // Both the flag and a non-null delegate are required; the handler runs synchronously
            // on the caller's thread while _locker is held.
            if (LogCustom && _customLogger != null)
            {
                lock (_locker)
                {
                    _customLogger.Invoke(null, line);
                }
            }
        }
    }
}
