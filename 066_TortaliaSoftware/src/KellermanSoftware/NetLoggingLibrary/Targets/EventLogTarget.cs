using System;
using System.Diagnostics;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
	/// <summary>
	/// This target logs messages to the windows event log.
	/// NOTE: You must run your executable with administrative rights for this to work
	/// </summary>
	[Serializable]
	public class EventLogTarget : BaseTarget, ICloseConnection
	{	
		#region Fields
		EventLog _eventLogger;
		private const string DEFAULT_LOG_NAME = "Application";

        #endregion
        #region Properties
        /// <summary>
        /// Eventlog name and source
        /// </summary>
        public string EventLogName { get; set; }

        /// <summary>
        /// Optionally you may set the source name independently. It defaults to eventLogName.
        /// </summary>
        public string EventLogSource { get; set; }
        #endregion

        /// <summary>
        /// Explicit Constructor
        /// </summary>
        public EventLogTarget()
		{
			Name = "EventLogTarget";
			EventLogName = DEFAULT_LOG_NAME;
			EventLogSource = DEFAULT_LOG_NAME;
		}
	
		#region Methods

		/// <summary>
		/// Returns EventLogEntryType (Error/Warning/etc) from the XML LogLevel
		/// </summary>
		/// <param name="entry"></param>
		/// <returns></returns>
        private EventLogEntryType GetLogType(LogEntry entry)
		{
			EventLogEntryType result;

            // ReSharper disable once SwitchStatementMissingSomeCases
            switch (entry.Level)
			{
			    case LoggingLevel.DEBUG:
			    {
			        // DEBUG is recorded as SuccessAudit.
			        result = EventLogEntryType.SuccessAudit;
			        break;
			    }
			    case LoggingLevel.ERROR:
			    case LoggingLevel.FATAL:
			    {
			        result = EventLogEntryType.Error;
			        break;
			    }
			    case LoggingLevel.INFO:
			    {
			        result = EventLogEntryType.Information;
			        break;
			    }
			    case LoggingLevel.WARN:
			    {
			        result = EventLogEntryType.Warning;
			        break;
			    }
			    // Levels without a mapping are written as Information.
			    default:
			    {
			        result = EventLogEntryType.Information;
			        break;
			    }
			}

		    return result;
		}

		/// <summary>
		/// Write the log message to the event log
		/// </summary>
        /// <param name="entry"></param>
		public override bool LogMessage(LogEntry entry)
		{
			Initialize();
            EventLogEntryType logType = GetLogType(entry);
			_eventLogger.WriteEntry(FormatMessage(entry), logType);

            return true;
		}

		/// <summary>
		/// Initialize
		/// </summary>
		private void Initialize()
		{
			if (_eventLogger == null)
			{
				try
				{
					// Checking for and creating an event source needs administrative rights. Any
					// failure falls back to the Application source below.
					if (!EventLog.SourceExists(EventLogSource))
					{
						EventLog.CreateEventSource(EventLogSource, EventLogName);
						_eventLogger = new EventLog {Source = EventLogSource};
						// Per the EventLog API, the log overwrites old events as needed, with 7 as
						// the minimum retention days. This is set only when the source is newly
						// created here.
						_eventLogger.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 7);
					}
					else
					{
						_eventLogger = new EventLog {Source = EventLogSource};
					}
				}
				catch (Exception)
				{
					// If the configured source cannot be used, entries go to the Application
					// source.
					_eventLogger = new EventLog {Source = DEFAULT_LOG_NAME};
				}
			}
		}

		/// <summary>
		/// Close the log
		/// </summary>
		public void CloseConnection()
		{
			if (_eventLogger != null)
			{
				_eventLogger.Close();
				_eventLogger = null;
			}
		}

        /// <summary>
        /// Clear the log
        /// </summary>
        public override void ClearLog()
        {
            base.ClearLog();

            // Nothing is cleared until LogMessage has created the logger. Clearing needs rights
            // that may be missing, so errors are ignored.
            if (_eventLogger != null)
            {
                try
                {
                    _eventLogger.Clear();
                }                
                catch (Exception)
                {
                }
            }
        }

		#endregion	
	}
}
