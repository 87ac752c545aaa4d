using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using KellermanSoftware.Common;
using TortaliaSoftware.Licensing;

namespace KellermanSoftware.NetLoggingLibrary
{
    /// <summary>
    /// Central logger that sends entries to every configured target. Level checks, licence
    /// handling, duplicate suppression and per-target filtering all happen here before a target
    /// sees an entry. The method stack and duplicate tracking live in instance fields, while the
    /// config lock is static and shared by all instances.
    /// </summary>
    public class ConcreteLog : ILog, IDisposable
    {
        /// <summary>
        /// Open method scopes from PushMethod; its depth becomes the StackIndent of each entry. It
        /// is touched outside the lock, so push and pop are not synchronized across threads.
        /// </summary>
        private readonly Stack<StackEntry> _methodStack = new Stack<StackEntry>();
        /// <summary>
        /// Static, so every ConcreteLog instance serializes on the same lock for config access and
        /// for the whole target write loop.
        /// </summary>
        private static readonly object _locker = new object();
        private string _licenseAdditionalInfo = string.Empty;
        /// <summary>
        /// Date of the last entry any target accepted; every new entry carries it as LastLogTime.
        /// </summary>
        private DateTime _lastLogTime = DateTime.MinValue;
        private string _lastMessage;
        private string _lastAdditional;
        private Configuration _config;
        private bool _disposed;
        /// <summary>
        /// Counts consecutive repeats of the same message and additional data; it goes back to zero
        /// when a different entry arrives.
        /// </summary>
        private int _duplicateCount;
        /// <summary>
        /// The licence is checked lazily on the first logged entry, and after that only again
        /// through ValidateUserNameAndKey.
        /// </summary>
        private bool _licensingChecked;
        private bool _licenseValid;

        public string MessagePrefix { get; set; }

        public Exception LoggingException { get; set; }

        /// <summary>
        ///     The number of queued items for background logging.
        /// </summary>
        public long QueueLength
        {
            get
            {
                // A long total, so the sum of per-target queue lengths cannot overflow an int.
                long totalCount = 0;

                // Reads _config without taking the lock, and throws if the configuration or its
                // target list is null.
                foreach (var target in _config.Targets)
                {
                    var count = target.QueueLength;
                    totalCount = totalCount + count;
                }

                return totalCount;
            }
        }

        /// <summary>
        ///     Overall Logging Configuration
        /// </summary>
        public Configuration Config
        {
            get
            {
                lock (_locker)
                {
                    return _config;
                }
            }
            set
            {
                lock (_locker)
                {
                    _config = value;
                }
            }
        }

        /// <summary>
        ///     The total number of log entries for all the targets.
        /// </summary>
        public long TotalLogCount
        {
            get { return Config.Targets.Sum(o => o.LogCount); }
        }

        /// <summary>
        ///     The user name for the license
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        ///     The matching license key for the UserName
        /// </summary>
        public string LicenseKey { get; set; }

        /// <summary>
        ///     Explicitly set the configuration xml
        /// </summary>
        public string ConfigurationXml
        {
            // Round-trips through XmlSerializer, so only the public settable members of
            // Configuration survive get and set.
            get { return ConfigurationLogic.SerializeToXmlString(Config); }
            // Replaces the whole configuration without closing connections held by the old
            // targets.
            set { Config = ConfigurationLogic.DeserializeFromXmlString<Configuration>(value); }
        }

        /// <summary>
        ///     Creates the log
        /// </summary>
        public ConcreteLog()
        {
            // Loading resets the configuration first, so a new instance closes connections of
            // whatever targets the current Config holds.
            LoadConfiguration();
        }

        /// <summary>
        ///     Save current configuration to a Xml file using Serialization
        ///     Saves to the current bin directory.
        /// </summary>
        public void SaveConfigurationToXmlFile()
        {
            // Saves Log.Config, not this instance's Config, and uses a file name relative to the
            // working directory, not a combined path.
            ConfigurationLogic.SerializeToXml(Log.Config, ConfigurationLogic.CONFIG_FILE_NAME);
        }

        /// <summary>
        ///     Save current configuration to a Xml file using Serialization
        /// </summary>
        public void SaveConfigurationToXmlFile(string filePath)
        {
            ConfigurationLogic.SerializeToXml(Log.Config, filePath);
        }

        /// <summary>
        ///     For Framework 4.0+ version
        ///     Save current configuration to config/web.config
        /// </summary>
        public void SaveConfigurationToAppConfigOrWebConfig()
        {
            AppConfigLogic.SaveConfiguration();
        }

        /// <summary>
        ///     For Framework 4.0+ version
        ///     Save current configuration to external file
        /// </summary>
        /// <param name="filePath"></param>
        public void SaveConfigurationToAppConfigOrWebConfig(string filePath)
        {
            // Clearing the cached configuration makes the save use the new external file path.
            AppConfigLogic.ExternalConfigurationFilePath = filePath;
            AppConfigLogic.CurrentConfiguration = null;
            AppConfigLogic.SaveConfiguration();
        }

        /// <summary>
        ///     Closes all open files or sql db connections. Call this method before setting the config file to explicitly use a new
        ///     target file.
        /// </summary>
        public void CloseAllConnections()
        {
            // Null-guarded, because ResetConfiguration calls this before any configuration exists.
            if (Config != null && Config.Targets != null)
            {
                foreach (var t in Config.Targets)
                {
                    // Only targets that implement ICloseConnection are closed; the rest are left
                    // alone.
                    var closeable = t as Targets.ICloseConnection;
                    if (closeable != null)
                        closeable.CloseConnection();
                }
            }
        }

        /// <summary>
        ///     Called when the class is initialized to load the configuration file.
        ///     First checks for a file. Then checks a config file. Then read from |
        ///     Web.Config or App.Config. If it fails then start some defaults based
        ///     on if the code is running in desktop or web mode.
        /// </summary>
        public void LoadConfiguration()
        {
            // Closes the old targets and installs an empty configuration before loading, so a
            // failed load leaves an empty configuration behind.
            ResetConfiguration();

            var logic = new ConfigurationLogic();
            Config = logic.LoadConfiguration();
        }

        /// <summary>
        ///     Loads an alternate log config xml file
        /// </summary>
        public void LoadConfigurationFromXml(string filePath)
        {
            // Unlike the other loaders, this neither resets nor closes the current targets first.
            Config = ConfigurationLogic.DeserializeFromXml<Configuration>(filePath);
        }

        public void LoadConfigurationFromAppConfig(string filePath)
        {
            ResetConfiguration();

            var logic = new ConfigurationLogic();
            // The path must be set before loading, because LoadConfigFromAppConfig clears the
            // cached configuration and rebuilds it from this path.
            AppConfigLogic.ExternalConfigurationFilePath = filePath;
            Config = logic.LoadConfigFromAppConfig();
        }

        /// <summary>
        ///     Log an attachment
        /// </summary>
        public LogResponse LogAttachment(LoggingLevel level, string message, string filePath)
        {
            // No level check here; the attachment goes to LogToTargets, where only each target's
            // minimum level can drop it. The file is read fully into memory, and a missing file
            // throws before anything is logged.
            var entry = new LogEntry
            {
                Level = level,
                Message = message,
                AdditionalData = Path.GetFileName(filePath),
                BinaryData = File.ReadAllBytes(filePath)
            };

            return LogToTargets(entry);
        }

        /// <summary>
        ///     Log an attachment from a stream
        /// </summary>
        /// <param name="level">The logging level</param>
        /// <param name="message">Message to write</param>
        /// <param name="attachmentName">Name of the file attachment (with extension)</param>
        /// <param name="attachmentStream">Stream of the attachment</param>
        public LogResponse LogAttachment(LoggingLevel level, string message, string attachmentName, Stream attachmentStream)
        {
            // Needs a stream with a known Length. Reading starts at the current position, and
            // lengths above int.MaxValue overflow the cast.
            var data = new BinaryReader(attachmentStream).ReadBytes((int)attachmentStream.Length);

            var entry = new LogEntry
            {
                Level = level,
                Message = message,
                AdditionalData = attachmentName,
                BinaryData = data
            };

            return LogToTargets(entry);
        }

        /// <summary>
        ///     Log a valid end execution stack trace
        ///     Does not log anything if debug is disabled
        /// </summary>
        public LogResponse LogStackTrace(int skipFrame)
        {
            // skipFrame hides the innermost frames; the parameterless overload uses 2.
            var trace = new StackTrace(skipFrame);
            return Debug(trace.ToString());
        }

        /// <summary>
        ///     Log a valid end execution stack trace
        ///     Does not log anything if debug is disabled
        /// </summary>
        public LogResponse LogStackTrace()
        {
            var trace = new StackTrace(2);
            return Debug(trace.ToString());
        }

        /// <summary>
        ///     Debug with additional information
        ///     Does not log anything if debug is disabled
        /// </summary>
        public LogResponse Debug(string message, string additionalInfo)
        {
            if (!Config.IsDebugEnabled)
                return new LogResponse();

            //Build and log our entry
            var entry = new LogEntry {Level = LoggingLevel.DEBUG, Message = message, AdditionalData = additionalInfo};
            return LogToTargets(entry);
        }

        /// <summary>
        ///     Debug
        ///     Does not log anything if debug is disabled
        /// </summary>
        public LogResponse Debug(string message)
        {
            if (!Config.IsDebugEnabled)
                return new LogResponse();

            //Build and log our entry
            var entry = new LogEntry {Level = LoggingLevel.DEBUG, Message = message};
            return LogToTargets(entry);
        }

        public LogResponse LogCustomLogEntry(LogEntry entry)
        {
            // Custom entries get the same level switch as the typed methods. A level not listed
            // here is never gated by configuration.
            if (entry.Level == LoggingLevel.DEBUG && !Config.IsDebugEnabled)
                return new LogResponse();

            if (entry.Level == LoggingLevel.ERROR && !Config.IsErrorEnabled)
                return new LogResponse();

            if (entry.Level == LoggingLevel.FATAL && !Config.IsFatalEnabled)
                return new LogResponse();

            if (entry.Level == LoggingLevel.WARN && !Config.IsWarnEnabled)
                return new LogResponse();

            if (entry.Level == LoggingLevel.INFO && !Config.IsInfoEnabled)
                return new LogResponse();

            return LogToTargets(entry);
        }

        public LogResponse DebugEx(string format, params object[] args)
        {
            // Formatting happens before the level check inside Debug, so a disabled level still
            // pays for string.Format and still throws on a bad format.
            var message = string.Format(format, args);
            return Debug(message);
        }

        public LogResponse InfoEx(string format, params object[] args)
        {
            var message = string.Format(format, args);
            return Info(message);
        }

        public LogResponse WarnEx(string format, params object[] args)
        {
            var message = string.Format(format, args);
            return Warn(message);
        }

        public LogResponse ErrorEx(string format, params object[] args)
        {
            var message = string.Format(format, args);
            return Error(message);
        }

        public LogResponse FatalEx(string format, params object[] args)
        {
            var message = string.Format(format, args);
            return Fatal(message);
        }

        /// <summary>
        ///     Info
        ///     Does not log anything if info is disabled
        /// </summary>
        public LogResponse Info(string message)
        {
            if (!Config.IsInfoEnabled)
                return new LogResponse();

            var entry = new LogEntry {Level = LoggingLevel.INFO, Message = message};

            return LogToTargets(entry);
        }

        /// <summary>
        ///     Info with additional information
        ///     Does not log anything if info is disabled
        /// </summary>
        public LogResponse Info(string message, string additionalInfo)
        {
            if (!Config.IsInfoEnabled)
                return new LogResponse();

            var entry = new LogEntry {Level = LoggingLevel.INFO, Message = message, AdditionalData = additionalInfo};

            return LogToTargets(entry);
        }

        /// <summary>
        ///     Log a warning.
        ///     Does not log anything if warn is disabled
        /// </summary>
        public LogResponse Warn(string message)
        {
            if (!Config.IsWarnEnabled)
                return new LogResponse();

            var entry = new LogEntry {Level = LoggingLevel.WARN, Message = message};

            return LogToTargets(entry);
        }

        /// <summary>
        ///     Log a warning with additional information.
        ///     Does not log anything if warn is disabled
        /// </summary>
        public LogResponse Warn(string message, string additionalInfo)
        {
            if (!Config.IsWarnEnabled)
                return new LogResponse();

            var entry = new LogEntry {Level = LoggingLevel.WARN, Message = message, AdditionalData = additionalInfo};

            return LogToTargets(entry);
        }

        /// <summary>
        ///     Log an error
        ///     Does not log anything if error is disabled
        /// </summary>
        public LogResponse Error(string message)
        {
            if (!Config.IsErrorEnabled)
                return new LogResponse();

            var entry = new LogEntry {Level = LoggingLevel.ERROR, Message = message};
            return LogToTargets(entry);
        }

        /// <summary>
        ///     Log an error with additional information
        ///     Does not log anything if error is disabled
        /// </summary>
        public LogResponse Error(string message, string additionalInfo)
        {
            if (!Config.IsErrorEnabled)
                return new LogResponse();

            var entry = new LogEntry {Level = LoggingLevel.ERROR, Message = message, AdditionalData = additionalInfo};
            return LogToTargets(entry);
        }

        /// <summary>
        ///     Log a fatal message
        ///     Does not log anything if fatal is disabled
        /// </summary>
        public LogResponse Fatal(string message)
        {
            if (!Config.IsFatalEnabled)
                return new LogResponse();

            var entry = new LogEntry {Level = LoggingLevel.FATAL, Message = message};

            return LogToTargets(entry);
        }

        /// <summary>
        ///     Log a fatal message with additional information.
        ///     Does not log anything if fatal is disabled
        /// </summary>
        public LogResponse Fatal(string message, string additionalInfo)
        {
            if (!Config.IsFatalEnabled)
                return new LogResponse();

            var entry = new LogEntry {Level = LoggingLevel.FATAL, Message = message, AdditionalData = additionalInfo};
            return LogToTargets(entry);
        }

        /// <summary>
        ///     Returns a logging target from its filename
        /// </summary>
        public Targets.BaseTarget GetTargetByName(string name)
        {
            // Matches the name exactly, case-sensitive; returns the first match or null.
            return Config.Targets.FirstOrDefault(o => o.Name == name);
        }

        /// <summary>
        ///     Serialize an object as Xml and log as a string.
        /// </summary>
        public LogResponse LogObject<T>(LoggingLevel level, T value) where T : class
        {
            // Object, table and document entries skip the global level switches and rely only on
            // target minimum levels.
            var xmlString = ObjectLogging.GetObjectLines(value);

            var entry = new LogEntry
            {
                Level = level,
                Message = "Object",
                AdditionalData = xmlString,
                OriginalObject = value
            };

            return LogToTargets(entry);
        }

        /// <summary>
        ///     Log information from a datatable
        /// </summary>
        public LogResponse LogDataTable(LoggingLevel level, DataTable table, int maxRows)
        {
            var xmlString = ObjectLogging.GetDataTableLines(table, maxRows);

            var entry = new LogEntry
            {
                Level = level,
                Message = "DataTable",
                AdditionalData = xmlString,
                OriginalObject = table
            };

            return LogToTargets(entry);
        }

        /// <summary>
        ///     Log information from a dataset
        /// </summary>
        public LogResponse LogDataSet(LoggingLevel level, DataSet dataset, int maxRows)
        {
            var xmlString = ObjectLogging.GetDataSetLines(dataset, maxRows);

            var entry = new LogEntry
            {
                Level = level,
                Message = "DataSet",
                AdditionalData = xmlString,
                OriginalObject = dataset
            };

            return LogToTargets(entry);
        }

        /// <summary>
        ///     Log information from a dataview
        /// </summary>
        public LogResponse LogDataView(LoggingLevel level, DataView view, int maxRows)
        {
            var xmlString = ObjectLogging.GetDataViewLines(view, maxRows);

            var entry = new LogEntry
            {
                Level = level,
                Message = "DataView",
                AdditionalData = xmlString,
                OriginalObject = view
            };

            return LogToTargets(entry);
        }

        /// <summary>
        ///     Log information from a xml document
        /// </summary>
        public LogResponse LogXmlDocument(LoggingLevel level, XmlDocument document)
        {
            var xmlString = ObjectLogging.GetXmlDocumentString(document);

            var entry = new LogEntry
            {
                Level = level,
                Message = "XmlDocument",
                AdditionalData = xmlString,
                OriginalObject = document
            };
            return LogToTargets(entry);
        }

        /// <summary>
        ///     Clears the log for every target
        /// </summary>
        public void ClearLog()
        {
            foreach (var target in Config.Targets)
            {
                target.ClearLog();
            }
        }

        /// <summary>
        ///     Create a method enter indentation in the log
        /// </summary>
        public LogResponse PushMethod(string className, string methodName)
        {
            ClearStackWhenThereIsInactivity();

            var entry = new StackEntry();
            entry.ClassName = className;
            entry.MethodName = methodName;
            entry.PushTime = DateTime.Now;

            // Logged before the push, so the BEGIN line is indented at the caller's depth.
            var message = string.Format("==BEGIN {0} ({1})", methodName, className);
            var response = Debug(message);
            _methodStack.Push(entry);

            return response;
        }

        /// <summary>
        ///     Pop the stack to exit a method indentation in the log
        /// </summary>
        public LogResponse PopMethod(string className, string methodName)
        {
            ClearStackWhenThereIsInactivity();

            // Pops frames until a matching class and method is found, discarding inner scopes that
            // were never popped. If nothing matches, the stack ends up empty and nothing is
            // logged.
            while (_methodStack.Count > 0)
            {
                var entry = _methodStack.Pop();

                if (entry.ClassName == className && entry.MethodName == methodName)
                {
                    // Elapsed time uses local DateTime.Now, so a clock change during the call
                    // skews it.
                    var time = DateTime.Now - entry.PushTime;
                    var message = string.Format("==END {0} ({1}), Elapsed Milliseconds: {2}", methodName, className, time.TotalMilliseconds);
                    return Debug(message);
                }
            }

            return new LogResponse();
        }

        /// <summary>
        ///     Log an exception.
        ///     Does not log anything if error is disabled
        /// </summary>
        public LogResponse LogException(Exception ex)
        {
            if (!Config.IsErrorEnabled)
                return new LogResponse();

            // Enables the other levels before logging, so an exception switches on detailed
            // logging from then on when AutoIncreaseLevel is set.
            AutoIncreaseLevelIfEnabled();

            var entry = new LogEntry
            {
                Level = LoggingLevel.ERROR,
                OriginalException = ex,
                Message = ObjectLogging.GetExceptionLines(ex, string.Empty)
            };

            return LogToTargets(entry);
        }

        /// <summary>
        ///     Log an exception with additional information.
        ///     Does not log anything if error is disabled
        /// </summary>
        public LogResponse LogException(Exception ex, string additionalInfo)
        {
            if (!Config.IsErrorEnabled)
                return new LogResponse();

            AutoIncreaseLevelIfEnabled();

            var entry = new LogEntry
            {
                Level = LoggingLevel.ERROR,
                OriginalException = ex,
                Message = ObjectLogging.GetExceptionLines(ex, string.Empty),
                AdditionalData = additionalInfo
            };

            return LogToTargets(entry);
        }

        public LogResponse LogExceptionEx(Exception ex, string format, params object[] args)
        {
            if (!Config.IsErrorEnabled)
                return new LogResponse();

            AutoIncreaseLevelIfEnabled();

            var entry = new LogEntry
            {
                Level = LoggingLevel.ERROR,
                OriginalException = ex,
                Message = ObjectLogging.GetExceptionLines(ex, string.Empty),
                AdditionalData = string.Format(format, args)
            };

            return LogToTargets(entry);
        }

        /// <summary>
        ///     Log Level is turned to up if it is supposed to auto increase
        /// </summary>
        private void AutoIncreaseLevelIfEnabled()
        {
            // Changes Config permanently; nothing here turns the levels back down.
            if (Config.AutoIncreaseLevel)
            {
                Config.IsDebugEnabled = true;
                Config.IsInfoEnabled = true;
                Config.IsWarnEnabled = true;
                Config.IsFatalEnabled = true;
            }
        }

        /// <summary>
        ///     Clear the method stack when there is inactivity
        ///     Useful to prevent excessive indentations in a log
        /// </summary>
        private void ClearStackWhenThereIsInactivity()
        {
            if (_methodStack.Count > 0)
            {
                var entry = _methodStack.Peek();
                // Measured from the innermost open scope; a stale top frame clears every level,
                // including still-active outer scopes.
                var seconds = DateTime.Now.Subtract(entry.PushTime).TotalSeconds;

                // StackInactivityTimeout is in seconds. For example, with 300, a frame pushed 301
                // seconds ago wipes the whole stack.
                if (seconds > Config.StackInactivityTimeout)
                    _methodStack.Clear();
            }
        }

        /// <summary>
        ///     The main logging function.
        /// </summary>
        private LogResponse LogToTargets(LogEntry entry)
        {
            var response = new LogResponse();

            // The check runs outside the lock, so concurrent first calls may each check the
            // licence.
            if (!_licensingChecked)
                CheckLicense();
            
            // Without a valid licence, every message is replaced by the licence info and the
            // additional data is dropped.
            if (!_licenseValid)
            {
                entry.Message = _licenseAdditionalInfo;
                entry.AdditionalData = string.Empty;
            }

            // The prefix is applied before duplicate detection, so duplicates are compared with
            // the prefix included.
            if (!string.IsNullOrEmpty(MessagePrefix))
                entry.Message = MessagePrefix + entry.Message;

            lock (_locker)
            {
                if (Config.IgnoreDuplicates)
                {
                    // A suppressed duplicate returns a response with Logged false and reaches no
                    // target.
                    if (HasReachedMaxDuplicates(entry))
                        return response;
                }

                foreach (var target in Config.Targets)
                {
                    var targetResponse = new TargetResponse();
                    targetResponse.Name = target.Name;
                    // Refreshed per target, so LogDate and LastLogTime can differ between targets
                    // of the same entry; _lastLogTime changes after each accepted write.
                    FillLogEntry(entry);

                    try
                    {
                        ValidateTarget(target);
                        // Set on every write, so each target always reports back to the logger
                        // that last used it.
                        target.ParentLog = this;

                        if (!FilteredOut(target, entry))
                        {
                            // The same entry object is shared by all targets, and each one
                            // overwrites TargetResponse before its own write.
                            entry.TargetResponse = targetResponse;
                            target.LogMessageEntry(entry);
                            target.LogCount++;
                            _lastLogTime = entry.LogDate;
                            response.Logged = true;
                            targetResponse.Logged = true;
                            response.TargetResponses.Add(targetResponse);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Kept so Flush can stop waiting once a target has failed.
                        LoggingException = ex;

                        LogInternalFailureLogic.LogException(ex);

                        // With fail-safe on, a failing target is skipped and the rest still get
                        // the entry. With it off, the exception escapes and later targets are
                        // never written.
                        if (!Config.IsFailSafeLoggingEnabled)
                            throw;
                    }
                }
            }

            return response;
        }

        /// <summary>
        ///     Validates a target
        /// </summary>
        private void ValidateTarget(Targets.ITarget target)
        {
            if (target == null)
                throw new Exception("target is null");
        }

        /// <summary>
        ///     Fills in log entry item
        /// </summary>
        private void FillLogEntry(LogEntry entry)
        {
            entry.LogDate = DateTime.Now;
            entry.LastLogTime = _lastLogTime;
            entry.StackIndent = _methodStack.Count;
        }

        /// <summary>
        ///     Returns true if the entry is filtered out of a target
        /// </summary>
        private bool FilteredOut(Targets.ITarget target, LogEntry entry)
        {
            // Relies on LoggingLevel ordering, so lower enum values are less severe.
            if (entry.Level < target.MinimumLevel)
                return true;
            

            // Every non-empty filter must match. Failing any one of them excludes the entry from
            // this target.
            if (target.AnyFilters)
            {
                if (!string.IsNullOrEmpty(target.AssemblyNameFilter))
                {
                    if (MultiFilter(target.AssemblyNameFilter, entry.AssemblyName))
                        return true;
                }

                if (!string.IsNullOrEmpty(target.NamespaceFilter))
                {
                    if (MultiFilter(target.NamespaceFilter, entry.Namespace))
                        return true;
                }

                if (!string.IsNullOrEmpty(target.ClassNameFilter))
                {
                    if (MultiFilter(target.ClassNameFilter, entry.ClassName))
                        return true;
                }

                if (!string.IsNullOrEmpty(target.MethodNameFilter))
                {
                    if (MultiFilter(target.MethodNameFilter, entry.MethodName))
                        return true;
                }

                if (!string.IsNullOrEmpty(target.ThreadNameFilter))
                {
                    // The thread name filter is compared against ProcessName.
                    if (MultiFilter(target.ThreadNameFilter, entry.ProcessName))
                        return true;
                }

                if (!string.IsNullOrEmpty(target.UserNameFilter))
                {
                    if (MultiFilter(target.UserNameFilter, entry.UserName))
                        return true;
                }

                if (!string.IsNullOrEmpty(target.MachineNameFilter))
                {
                    if (MultiFilter(target.MachineNameFilter, entry.MachineName))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        ///     Returns true if the mesage or additional data are the same as the last entry
        ///     and the max duplicate count has been reached.
        /// </summary>
        private bool HasReachedMaxDuplicates(LogEntry entry)
        {
            // Only consecutive repeats count; any different entry in between resets the run.
            if (entry.Message == _lastMessage && entry.AdditionalData == _lastAdditional)
            {
                _duplicateCount++;

                // For example, with MaxDuplicates 3, the first entry and two repeats are logged,
                // and the third repeat and later ones are dropped.
                if (_duplicateCount >= Config.MaxDuplicates)
                    return true;
            }
            else
            {
                _duplicateCount = 0;
                _lastMessage = entry.Message;
                _lastAdditional = entry.AdditionalData;
            }

            return false;
        }

        private bool MultiFilter(string multiFilter, string value)
        {
            // Comma-separated wildcard list; empty items are ignored and each item is trimmed.
            var filters = multiFilter.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);

            foreach (var filter in filters)
            {
                var singleFilter = filter.Trim();

                // Returns false, meaning keep, on the first pattern that matches, and true,
                // meaning filter out, if none match.
                if (Util.MatchWildcard(value, singleFilter))
                    return false;
            }

            return true;
        }

        /// <summary>
        ///     Check the licensing
        /// </summary>
        private void CheckLicense()
        {
            // Set before checking, so a check that throws is never retried by LogToTargets.
            _licensingChecked = true;

            // Under medium trust the licence is treated as valid without any check.
            if (Util.IsMediumTrust())
            {
                _licenseValid = true;
                return;
            }

            // The product code depends on the assembly major version, so a new major version needs
            // a matching licence.
            var version = Assembly.GetExecutingAssembly().GetName().Version.Major.ToString(CultureInfo.InvariantCulture);

            var logic = new LicensingLibrary("LOG-V" + version, "Tortalia Logger",
                "https://products.example/products/net-logging-library", UserName, LicenseKey);

            if (!logic.CheckLicense())
            {
                _licenseValid = false;
                _licenseAdditionalInfo = logic.AdditionalInfo;
            }
            else
            {
                _licenseValid = true;
                _licenseAdditionalInfo = logic.AdditionalInfo;
            }
        }

        /// <summary>
        ///     Email the log file
        /// </summary>
        public void EmailLogFile(EmailParameters parameters)
        {
            foreach (var target in Config.Targets)
            {
                // Only file targets are handled. One email is sent per file target, and
                // attachments build up in the shared parameters, so later emails also carry
                // earlier files.
                var fileTarget = target as Targets.BaseFileTarget;

                if (fileTarget != null)
                {
                    // The file is closed first so it can be attached.
                    fileTarget.CloseConnection();

                    parameters.Attachments.Add(fileTarget.LogFilePath);

                    var helper = new EmailHelper();
                    helper.SendEmail(parameters);
                }
            }
        }

        /// <summary>
        ///     If the licensing is not valid then usage is limited
        /// </summary>
        public bool ValidateUserNameAndKey(InvalidNotifyOptions notifyOptions)
        {
            // Always checks again, unlike the lazy check in LogToTargets.
            CheckLicense();

            if (_licenseValid)
                return true;

            var message = _licenseAdditionalInfo;

            if (notifyOptions == InvalidNotifyOptions.ThrowError)
                throw new Exception(message);

            if (notifyOptions == InvalidNotifyOptions.LogToAllLocations)
            {
                var entry = new LogEntry();
                entry.Level = LoggingLevel.ERROR;
                entry.Message = message;
                // Because the licence is invalid, LogToTargets replaces this message with the same
                // licence info anyway.
                LogToTargets(entry);
            }

            return false;
        }

        /// <summary>
        ///     Email a specific log file
        /// </summary>
        public void EmailLogFile(EmailParameters parameters, Targets.BaseFileTarget fileTarget)
        {
            parameters.Attachments.Add(fileTarget.LogFilePath);

            var helper = new EmailHelper();
            helper.SendEmail(parameters);
        }

        /// <summary>
        ///     Frees up all resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     Sets the internal settings.
        /// </summary>
        public void ResetConfiguration()
        {
            // Closes before replacing, so old targets do not keep files or connections open.
            CloseAllConnections();
            Config = new Configuration();
            Defaults.Initialize();
        }

        public bool Flush(int maxMillisecondsToWait)
        {
            var ms = 0;

            // Polls every 500 ms, so the real wait rounds up to the next multiple of 500 ms. For
            // example, a limit of 1200 waits up to 1500 ms, and a limit of 0 or less still sleeps
            // once.
            while (QueueLength > 0)
            {
                // Stops early once any target has failed, because a stuck queue would never drain.
                if (LoggingException != null)
                    break;

                Thread.Sleep(500);
                ms = ms + 500;

                if (ms >= maxMillisecondsToWait)
                    break;
            }

            // True only if every target queue is empty; a timeout or an earlier failure can leave
            // it false.
            return QueueLength == 0;
        }

        /// <summary>
        ///     Frees up all resources
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Disposes the targets of the current Config only, and throws if Config is
                    // null.
                    foreach (var target in Config.Targets)
                    {
                        target.Dispose();
                    }
                }
            }

            // Set even when disposing is false, so a later Dispose(true) will not dispose the
            // targets.
            _disposed = true;
        }
    }
}
