using System.Collections.Generic;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
	/// <summary>
	/// Buffers LogEntries before sending then to the wrapped target. 
	/// This allows for transactions to return the results in batches 
	/// versus individually.
	/// Note: This class does not work with async logging. 
	/// </summary>
	public class BufferedWrapper : BaseTarget, ICloseConnection
	{
		private readonly List<LogEntry> _logEntries = new List<LogEntry>();

        /// <summary>
        /// The number of entries we have logged
        /// </summary>
        public int BufferCount
		{
			get { return _logEntries.Count; }
		}

        /// <summary>
        /// The underlying target that we pass each split
        /// message to
        /// </summary>
		public BaseTarget WrappedTarget { get; set; }

		/// <summary>
		/// Explicit Constructor
		/// </summary>
		public BufferedWrapper(BaseTarget wrappedTarget)
		{
			WrappedTarget = wrappedTarget;
			Setup();
		}

		/// <summary>
		/// Setup is always done in the constructor
		/// in case people do MergeSettings again
		/// we do not want a name overwritten
		/// </summary>
		private void Setup()
		{
		    // WrappedTarget must not be null here, because its Name is read.
		    Name = "Buffered" + WrappedTarget.Name;
		}

		/// <summary>
		/// Process the output
		/// </summary>
		public override void Flush()
        {
            // Entries go to the wrapped target without its own buffering or filtering. LogCount is
            // bumped here because this path calls LogMessage directly.
            foreach (var entry in _logEntries)
            {
                //Log to the wrapped message ignoring the property in the wrapped message
                WrappedTarget.LogMessage(entry);
                WrappedTarget.LogCount++;
            }

            //We are done, clear our old log entries out
            _logEntries.Clear();

            //Close the connection
            CloseConnection();
		}

		/// <summary>
		/// Save the log message and format it for the number of chars 
		/// </summary>
		/// <param name="entry"></param>
		public override bool LogMessage(LogEntry entry)
		{
			//Do no format yet, wrapped messages could 
			//be rtf or html 
            _logEntries.Add(entry);

			// Nothing is written to the wrapped target until BufferSize entries have gathered or
			// Flush is called. Entries still buffered at that point stay unsent until then.
			if (BufferCount >= BufferSize)
			{
				Flush();
			}

            return true;
		}

		/// <summary>
		/// Close the connection
		/// </summary>
		public void CloseConnection()
		{
			if (WrappedTarget is ICloseConnection target)
			{
				target.CloseConnection();
			}
		}

		/// <summary>
		/// Clear our log and the wrapped log
		/// </summary>
		public override void ClearLog()
        {
            base.ClearLog();
            this.WrappedTarget.ClearLog();
		}
	}
}
