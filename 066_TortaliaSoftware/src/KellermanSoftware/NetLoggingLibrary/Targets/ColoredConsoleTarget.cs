using System;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
	/// <summary>
	/// The colored Console target allows you to log to SDTOUT with 
	/// the ability to set the font and background color to different values.
	/// It is useful for Linux/UNIX command line applications.
	/// </summary>
	[Serializable]
	public class ColoredConsoleTarget : BaseTarget
	{
		/// <summary>
		/// Explicit Constructor
		/// </summary>
		public ColoredConsoleTarget()
		{
		    Name = "ColoredConsoleTarget";
		}

		/// <summary>
		/// Sets the background and foreground colors of the console
		/// </summary>
		/// <param name="entry"></param>
		private static void SetLogColor(LogEntry entry)
		{
		    var logLevel = entry.Level;

		    // ReSharper disable SwitchStatementMissingSomeCases
		    switch (logLevel)
		    {
		        case LoggingLevel.DEBUG:
		            Console.ForegroundColor = ConsoleColor.Green;
		            return;
		        case LoggingLevel.ERROR:
		            Console.ForegroundColor = ConsoleColor.Red;
		            return;
		        case LoggingLevel.INFO:
		            Console.ForegroundColor = ConsoleColor.Cyan;
		            return;
		        case LoggingLevel.WARN:
		            Console.ForegroundColor = ConsoleColor.Yellow;
		            return;
		        case LoggingLevel.FATAL:
		            Console.ForegroundColor = ConsoleColor.Magenta;
		            return;

                default:
                    // Any level without a colour case throws, so adding a LoggingLevel needs a
                    // case here.
                    throw new Exception("Need to add a new color for the ANSI Logger, New LogLevel: {0}" + entry.Level.ToString());
		    }
		    // ReSharper restore SwitchStatementMissingSomeCases
		}	
		
		/// <summary>
		/// Write a nice format to the console 
		/// </summary>
		/// <param name="entry"></param>
		public override bool LogMessage(LogEntry entry)
        {
			// The colour is set before writing and is not restored afterwards.
			SetLogColor(entry);
			Console.Write(FormatMessage(entry));
            return true;
        }

        /// <summary>
        /// Clear the log
        /// </summary>
        public override void ClearLog()
        {
            base.ClearLog();

            // Console.Clear throws IOException when output is redirected, so failures are ignored.
            try
            {
                Console.Clear();
            }
            catch (Exception)
            {
            }
        }
    }
}
