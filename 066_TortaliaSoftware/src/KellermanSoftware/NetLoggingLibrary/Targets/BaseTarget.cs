using System;
using System.Data;
using System.Globalization;
using System.Text;
using System.Xml.Serialization;
using KellermanSoftware.Common;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    // The XmlInclude list lets XmlSerializer write and read any of these concrete targets through
    // a BaseTarget-typed member. A new target type must be added here, or serializing it through
    // the base type fails. The two WPF targets are not listed: naming them makes XmlSerializer load
    // PresentationFramework, which Mono lacks, so no configuration could be saved or loaded there.
    [Serializable]
    [XmlInclude(typeof(BinaryFileTarget))]
    [XmlInclude(typeof(ChainSawTarget))]
    [XmlInclude(typeof(ColoredConsoleTarget))]
    [XmlInclude(typeof(ConsoleTarget))]
    [XmlInclude(typeof(CsvTarget))]
    [XmlInclude(typeof(DataTableTarget))]
    [XmlInclude(typeof(EmailTarget))]
    [XmlInclude(typeof(EventLogTarget))]
    [XmlInclude(typeof(FileTarget))]
    [XmlInclude(typeof(HtmlTarget))]
    [XmlInclude(typeof(IsolatedCsvTarget))]
    [XmlInclude(typeof(IsolatedFileTarget))]
    [XmlInclude(typeof(IsolatedHtmlTarget))]
    [XmlInclude(typeof(IsolatedXmlTarget))]
    [XmlInclude(typeof(MemoryStreamTarget))]
    [XmlInclude(typeof(NLogViewerTarget))]
    [XmlInclude(typeof(NullTarget))]
    [XmlInclude(typeof(StringBuilderTarget))]
    [XmlInclude(typeof(TcpIpTarget))]
    [XmlInclude(typeof(TextboxTarget))]
    [XmlInclude(typeof(TraceTarget))]
    [XmlInclude(typeof(UdpTarget))]
    [XmlInclude(typeof(WebserviceTarget))]
    [XmlInclude(typeof(XmlTarget))]
    [XmlInclude(typeof(MsAccessTarget))]
    [XmlInclude(typeof(MySqlTarget))]
    [XmlInclude(typeof(OracleTarget))]
    [XmlInclude(typeof(FirebirdTarget))]
    [XmlInclude(typeof(SqLiteTarget))]
    [XmlInclude(typeof(SqlServerTarget))]
    [XmlInclude(typeof(DebugTarget))]
    [XmlInclude(typeof(HttpPostTarget))]
    [XmlInclude(typeof(OdbcTarget))]
    [XmlInclude(typeof(OleDbTarget))]
    [XmlInclude(typeof(TelnetTarget))]
    [XmlInclude(typeof(XmlLog4jTarget))]
    [XmlInclude(typeof(Log4ViewUdpTarget))]
    [XmlInclude(typeof(MessageBoxTarget))]
    [XmlInclude(typeof(AzureTarget))]
    [XmlInclude(typeof(SybaseOdbcTarget))]
    [XmlInclude(typeof(PerfCounterTarget))]
    [XmlInclude(typeof(ResponseWriteTarget))]
    [XmlInclude(typeof(RichTextboxTarget))]
    [XmlInclude(typeof(AspTraceTarget))]
    [XmlInclude(typeof(MsmqTarget))]
    public abstract class BaseTarget : ITarget, IDisposable
    {
        /// <summary>
        /// The layout of the CSV targets, under CsvHeader; ProcessField escapes the fields as CSV for it alone
        /// </summary>
        internal const string CsvMessageFormat = "%LogTime%,%Message%,%Additional%,%TotalMilliseconds%,%LogLevel%,%MachineName%,%UserName%,%ProcessName%,%CallingMethod%,%LineNumber%%NewLine%";

        /// <summary>
        /// The header row of the CSV targets
        /// </summary>
        internal const string CsvHeader = "LogTime,Message,Additional,TotalMilliseconds,LogLevel,MachineName,UserName,ProcessName,CallingMethod,LineNumber";

        #region Private Variables

        // Epoch used for %MillisecondsSince1970%. Its Kind is Unspecified, and DateTime
        // subtraction ignores Kind, so it acts as UTC midnight.
        private static readonly DateTime _date1970 = new DateTime(1970, 1, 1);
        // The lock is static, so it is shared by every target in the process. Synchronous writes
        // across all targets run one at a time, not just writes to the same target.
        static object _locker = new object();
        private BufferedWrapper _bufferedWrapper;
        private AsyncWrapper _asyncWrapper;
        // This is false until the first entry is logged, and again after Mode changes. Wrappers
        // are created lazily, not in the constructor.
        private bool _wrapperInitialized;
        private LoggingMode _loggingMode;
        private bool _disposed;
        private string _name;

        private string _assemblyNameFilter;
        private string _namespaceFilter;
        private string _classNameFilter;
        private string _methodNameFilter;
        private string _threadNameFilter;
        private string _userNameFilter;
        private string _machineNameFilter;
        // This becomes true once any filter is set to a non-empty value. Setting that filter back
        // to null or empty leaves it true.
        private bool _anyFilters;
        #endregion

        #region Constructors

        /// <summary>
        /// Sets the defaults
        /// </summary>
        protected BaseTarget()
        {
            // Defaults are set in the constructor. XmlSerializer then overwrites only the values
            // present in the configuration.
            Initialize();
        }


        /// <summary>
        /// Sets the defaults
        /// </summary>
        private void Initialize()
        {
            MinimumLevel = LoggingLevel.DEBUG;
            MessageFormat = Defaults.DefaultMessageFormat;
            DateFormat = Defaults.DefaultDateFormat;
            LogCount = 0;
            Mode = Defaults.DefaultLoggingMode;
            BufferSize = Defaults.DefaultBufferSize;
            IsDisposing = false;
        }

        #endregion

        #region Abstract Methods

        /// <summary>
        /// Writes a message to the log
        /// </summary>
        public abstract bool LogMessage(LogEntry entry);

        #endregion

        #region Public Properties

        // This is zero whenever no async wrapper exists, including in synchronous and buffered
        // modes.
        internal virtual int QueueLength
        {
            get
            {
                if (_asyncWrapper != null)
                {
                    return _asyncWrapper.QueueLength;
                }

                return 0;
            }
        }

        /// <summary>
        /// Gets or sets the mode used to log messages
        /// </summary>
        public virtual LoggingMode Mode
        {
            get { return _loggingMode; }
            set
            {
                _loggingMode = value;
                // Clearing the flag makes the next LogMessageEntry create the wrapper for the new
                // mode. A wrapper built for an earlier mode is kept and reused if that mode is
                // chosen again.
                _wrapperInitialized = false;
            }
        }

        /// <summary>
        /// Gets or sets the log message format, valid placeholders \n\t%LogTime (Note: File Name may contain invalid characters)
        /// </summary>
        public virtual string MessageFormat { get; set; }

        /// <summary>
        /// Gets or sets the format for the date/time
        /// </summary>
        public virtual string DateFormat { get; set; }

        /// <summary>
        /// Gets or sets the name of this target
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    // An empty name is rejected because it is substituted for %LoggerName% and
                    // used to tell targets apart.
                    throw new NoNullAllowedException("Target Name cannot be null or empty");
                }

                _name = value;
            }
        }

        /// <summary>
        /// Gets or sets the minimum logging level to write a message
        /// </summary>
        public virtual LoggingLevel MinimumLevel { get; set; }


        /// <summary>
        /// Gets or sets the assembly name filter (optional)
        /// </summary>
        /// <remarks>
        /// The wild card * is the only value supported.  For example: *WindowsFormsApplication1.Form* but not *WindowsFormsApplication1.F*ms
        /// The filters are case sensitive
        /// </remarks>
        public virtual string AssemblyNameFilter
        {
            get { return _assemblyNameFilter; }
            set
            {
                _assemblyNameFilter = value;

                if (!string.IsNullOrEmpty(value))
                {
                    // Only a non-empty value sets the flag. Assigning null never clears it.
                    _anyFilters = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the namespace filter (optional)
        /// </summary>
        /// <remarks>
        /// The wild card * is the only value supported.  For example: *WindowsFormsApplication1.Form* but not *WindowsFormsApplication1.F*ms
        /// The filters are case sensitive
        /// </remarks>
        public virtual string NamespaceFilter
        {
            get { return _namespaceFilter; }
            set
            {
                _namespaceFilter = value;

                if (!string.IsNullOrEmpty(value))
                {
                    _anyFilters = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the class name filter (optional)
        /// </summary>
        /// <remarks>
        /// The wild card * is the only value supported.  For example: *WindowsFormsApplication1.Form* but not *WindowsFormsApplication1.F*ms
        /// The filters are case sensitive
        /// </remarks>
        public virtual string ClassNameFilter
        {
            get { return _classNameFilter; }
            set
            {
                _classNameFilter = value;

                if (!string.IsNullOrEmpty(value))
                {
                    _anyFilters = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the method name filter (optional)
        /// </summary>
        /// <remarks>
        /// The wild card * is the only value supported.  For example: *WindowsFormsApplication1.Form* but not *WindowsFormsApplication1.F*ms
        /// The filters are case sensitive
        /// </remarks>
        public virtual string MethodNameFilter
        {
            get { return _methodNameFilter; }
            set
            {
                _methodNameFilter = value;

                if (!string.IsNullOrEmpty(value))
                {
                    _anyFilters = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the thread name filter (optional)
        /// </summary>
        /// <remarks>
        /// The wild card * is the only value supported.  For example: *WindowsFormsApplication1.Form* but not *WindowsFormsApplication1.F*ms
        /// The filters are case sensitive
        /// </remarks>
        public virtual string ThreadNameFilter
        {
            get { return _threadNameFilter; }
            set
            {
                _threadNameFilter = value;

                if (!string.IsNullOrEmpty(value))
                {
                    _anyFilters = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the user name filter (optional)
        /// </summary>
        /// <remarks>
        /// The wild card * is the only value supported.  For example: *WindowsFormsApplication1.Form* but not *WindowsFormsApplication1.F*ms
        /// The filters are case sensitive
        /// </remarks>
        public virtual string UserNameFilter
        {
            get { return _userNameFilter; }
            set
            {
                _userNameFilter = value;

                if (!string.IsNullOrEmpty(value))
                {
                    _anyFilters = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Machine name filter (optional)
        /// </summary>
        /// <remarks>
        /// The wild card * is the only value supported.  For example: *WindowsFormsApplication1.Form* but not *WindowsFormsApplication1.F*ms
        /// The filters are case sensitive
        /// </remarks>
        public virtual string MachineNameFilter
        {
            get { return _machineNameFilter; }
            set
            {
                _machineNameFilter = value;

                if (!string.IsNullOrEmpty(value))
                {
                    _anyFilters = true;
                }
            }
        }

        /// <summary>
        /// Read only - does the target implement any filters
        /// </summary>
        [XmlIgnore]
        public bool AnyFilters
        {
            get { return _anyFilters; }
        }


        /// <summary>
        /// Gets the total number of log messages processed
        /// </summary>
        [XmlIgnore]
        public virtual long LogCount { get; internal set; }

        // This is set by the owning log and is not part of the serialized settings.
        internal ILog ParentLog { get; set; }

        /// <summary>
        /// Gets or sets the log buffer size
        /// </summary>
        /// <remarks>
        /// A buffered logger will write a message only when 1) flush is called 2) an error is received 3) buffer size is reached
        /// An asynchronous logger will only write messages only a shutdown or flush is called
        /// </remarks>
        public int BufferSize { get; set; }

        // Derived targets read this during shutdown to tell disposal apart from normal logging.
        protected bool IsDisposing { get; set; }

        #endregion

        #region IDisposable Support

        /// <summary>
        /// Disposes any open connections and buffers.
        ///</summary>
        /// <remarks>This should only be called before an end of scope, otherwise exceptions and inflight log messages can occur</remarks>
        public void Dispose()
        {
            // The finalizer is suppressed because cleanup has already run.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Guarded by _disposed, so a second Dispose call does nothing.
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // IsDisposing is raised before the queue is cleared, so derived targets can check
                // it while shutdown is in progress.
                IsDisposing = true;

                _disposed = true;

                if (_asyncWrapper != null)
                {
                    // Entries still queued in asynchronous mode are cleared here, not flushed.
                    // Call Flush before Dispose to have them written.
                    _asyncWrapper.ClearQueue();
                }

                // Targets holding a connection implement ICloseConnection. It is closed after the
                // queue is cleared, so no queued entry writes to a closed connection.
                if (this is ICloseConnection)
                {
                    ((ICloseConnection)this).CloseConnection();
                }
            }
        }

        #endregion

        #region Public Methods

        internal bool LogMessageEntry(LogEntry entry)
        {
            // Wrappers are built on first use, so Mode and BufferSize set during configuration or
            // deserialization take effect before any entry is written.
            if (!_wrapperInitialized)
            {
                InitializeWrappers();
                _wrapperInitialized = true;
            }

            switch (Mode)
            {
                case LoggingMode.Synchronous:

                    // Only synchronous mode takes the lock here. Buffered and asynchronous modes
                    // hand the entry to their wrapper without it.
                    lock (_locker)
                    {
                        return LogMessage(entry);
                    }

                case LoggingMode.Buffered:
                    return _bufferedWrapper.LogMessage(entry);

                case LoggingMode.Asynchronous:
                    return _asyncWrapper.LogMessage(entry);

                default:
                    // An undefined LoggingMode value, for example one cast from an integer, ends
                    // up here instead of being silently dropped.
                    throw new NotSupportedException("Mode not supported " + Mode);
            }
        }

        /// <summary>
        ///  Sets up any initial items for the log mode
        /// </summary>
        private void InitializeWrappers()
        {
            switch (Mode)
            {
                case LoggingMode.Buffered:
                    InitializeBufferedWrapper();
                    break;

                case LoggingMode.Asynchronous:
                    InitializeAsyncWrapper();
                    break;

            }
        }

        /// <summary>
        /// Sets up the Async wrapper
        /// </summary>
        private void InitializeAsyncWrapper()
        {
            // A wrapper is created at most once per target, so queued entries survive repeated
            // initialization.
            if (_asyncWrapper == null)
            {
                _asyncWrapper = new AsyncWrapper(this);
            }
        }

        /// <summary>
        /// Sets up the Buffered wrapper
        /// </summary>
        private void InitializeBufferedWrapper()
        {
            if (_bufferedWrapper == null)
            {
                _bufferedWrapper = new BufferedWrapper(this);
                // BufferSize is copied only when the wrapper is first created. Changing BufferSize
                // afterwards does not reach an existing buffered wrapper.
                _bufferedWrapper.BufferSize = BufferSize;
            }
        }

        /// <summary>
        /// Resets the log count
        /// </summary>
        public virtual void ClearLog()
        {
            LogCount = 0;
        }

        /// <summary>
        /// Makes sure all log messages are written.  Only applicable to buffered
        /// and asynchronous modes
        /// </summary>
        public virtual void Flush()
        {
            // Flush may run before any entry was logged, so the wrapper for the current mode is
            // created first. Otherwise the switch below would dereference a null wrapper.
            InitializeWrappers();

            switch (Mode)
            {
                case LoggingMode.Buffered:
                    _bufferedWrapper.Flush();
                    break;

                case LoggingMode.Asynchronous:
                    _asyncWrapper.Flush();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Takes a message format, message and substitutes the message into the format
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        public string FormatMessage(LogEntry entry)
        {
            // Twice the template length is only the starting capacity. The builder grows when the
            // substituted values are longer.
            StringBuilder sb = new StringBuilder(MessageFormat.Length * 2);

            sb.Append(MessageFormat);

            // Placeholders are replaced in this order. Text inserted by an earlier replacement is
            // also scanned by later ones.
            sb.Replace("%Indent%", GetStackIndent(entry));
            sb.Replace("%Message%", ProcessField(entry.Message));
            sb.Replace("%LogTime%", ProcessField(entry.LogDate.ToString(DateFormat)));
            sb.Replace("%LastLogTime", ProcessField(entry.LastLogTime.ToString(DateFormat)));
            sb.Replace("%TotalMilliseconds%", ProcessField(entry.ElapsedMilliseconds.ToString(CultureInfo.InvariantCulture)));
            sb.Replace("%TotalSeconds%", ProcessField(entry.ElapsedSeconds.ToString(CultureInfo.InvariantCulture)));
            sb.Replace("%LogLevel%", ProcessField(entry.Level.ToString()));
            sb.Replace("%MachineName%", ProcessField(entry.MachineName));
            sb.Replace("%CurrentAppDomain%", ProcessField(entry.CurrentAppDomain));
            sb.Replace("%UserName%", ProcessField(entry.UserName));
            sb.Replace("%ProcessName%", ProcessField(entry.ProcessName));
            sb.Replace("%AssemblyName%", ProcessField(entry.AssemblyName));
            sb.Replace("%Namespace%", ProcessField(entry.Namespace));
            sb.Replace("%CallingMethod%", ProcessField(entry.CallingMethod));
            sb.Replace("%ClassName%", ProcessField(entry.ClassName));
            sb.Replace("%MethodName%", ProcessField(entry.MethodName));
            sb.Replace("%FileName%", ProcessField(entry.FileName));
            sb.Replace("%Additional%", ProcessField(entry.AdditionalData));
            sb.Replace("%LineNumber%", ProcessField(entry.LineNumber));
            sb.Replace("%StackTrace%", ProcessField(Environment.StackTrace));
            sb.Replace("%LoggerName%", ProcessField(Name));

            //This is the Universal time Java uses in the log4j message - 1/1/1970 
            if (MessageFormat.Contains("%MillisecondsSince1970%"))
            {
                // The result is whole milliseconds since 1970-01-01 UTC. For example, 1970-01-01
                // 00:00:01 UTC gives 1000. The cast truncates any fractional milliseconds.
                var time = entry.LogDate.ToUniversalTime() - _date1970;
                sb.Replace("%MillisecondsSince1970%", ((long)time.TotalMilliseconds).ToString(CultureInfo.InvariantCulture));
            }

            //This is the time NLogViewer uses in the message.  NLogView also works with the Universal time when used in the Chainsaw tag
            if (MessageFormat.Contains("%8601DateFormat%"))
            {
                // This ISO 8601 timestamp keeps seven fractional-second digits and the local
                // offset, for example 2000-01-02T03:04:05.1234567+01:00. It is not passed through
                // ProcessField, because its characters need no escaping.
                sb.Replace("%8601DateFormat%", entry.LogDate.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz"));
            }

            if (MessageFormat.Contains("%Attachment%"))
            {
                // When there is no binary data, the %Attachment% placeholder is left in the output
                // as written.
                if (entry.BinaryData != null && entry.BinaryData.Length > 0)
                {
                    sb.Replace("%Attachment%", ProcessField(Convert.ToBase64String(entry.BinaryData)));
                }
            }

            // Newlines are inserted last, after all field escaping, so the escaping never alters
            // them.
            sb.Replace("%NewLine%", Environment.NewLine);

            return sb.ToString();
        }

        /// <summary>
        /// Override this method if you want to replace special characters for your target
        /// </summary>
        /// <remarks>
        /// Example use: MsAccessTarget - replace the single quote with 2 single quotes
        /// </remarks>  
        /// <param name="field"></param>
        /// <returns></returns>
        protected virtual string ProcessField(string field)
        {
            // XML escaping applies only when MessageFormat equals one of these two built-in event
            // layouts character for character. Any edit to a layout, even whitespace, means fields
            // are passed through unescaped.
            if (MessageFormat == "<log4j:event logger=\"%LoggerName%\" " +
                    "timestamp=\"%MillisecondsSince1970%\" level=\"%LogLevel%\" thread=\"%ProcessName%\">" +
                    "<log4j:message>%Message%</log4j:message><log4j:properties>" +
                    "<log4j:data name=\"log4jmachinename\" value=\"%MachineName%\" />" +
                    "<log4j:data name=\"log4net:HostName\" value=\"%CurrentAppDomain%\" />" +
                    "<log4j:data name=\"log4net:UserName\" value=\"%UserName%\" />" +
                    "<log4j:data name=\"log4japp\" value=\"%AssemblyName%\" />" +
                    "</log4j:properties><log4j:locationInfo class=\"%Namespace%.%ClassName%\" " +
                    "method=\"%MethodName%\" file=\"%FileName%\" line=\"%LineNumber%\" /></log4j:event>%NewLine%" ||
                MessageFormat == "<log4net:event logger=\"%LoggerName%\" timestamp=\"%8601DateFormat%\" " +
                    "level=\"%LogLevel%\" thread=\"%ProcessName%\" domain=\"%CurrentAppDomain%\" username=\"%UserName%\">" +
                    "<log4net:message>%Message%</log4net:message><log4net:properties>" +
                    "<log4net:data name=\"log4jmachinename\" value=\"%MachineName%\" />" +
                    "<log4net:data name=\"log4net:HostName\" value=\"%CurrentAppDomain%\" />" +
                    "<log4net:data name=\"log4net:UserName\" value=\"%UserName%\" />" +
                    "<log4net:data name=\"log4japp\" value=\"%AssemblyName%\" />" +
                    "</log4net:properties><log4net:locationInfo class=\"%Namespace%.%ClassName%\" " +
                    "method=\"%MethodName%\" file=\"%FileName%\" line=\"%LineNumber%\" /></log4net:event>%NewLine%")
            {
                return Util.ReplaceXMLCharacters(field);
            }

            // CSV escaping likewise applies only when MessageFormat exactly matches this default
            // CSV layout. Reordering or adding a column disables it.
            if (MessageFormat == CsvMessageFormat)
            {
                return Util.EscapeCsvCharacters(field);
            }

            // All other templates get the raw field value. Derived targets override this to apply
            // their own escaping.
            return field;
        }

        #endregion

        #region Private Methods

        private static string GetStackIndent(LogEntry entry)
        {
            // Zero indent skips the padding call entirely.
            if (entry.StackIndent == 0)
            {
                return string.Empty;
            }

            // There are four spaces per stack level, so a StackIndent of 3 gives 12 spaces. A
            // negative StackIndent makes PadRight throw ArgumentOutOfRangeException.
            return string.Empty.PadRight(entry.StackIndent * 4, ' ');
        }

        #endregion
    }
}
