using System;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
	/// <summary>
	/// Log messages to SDTOUT
	/// </summary>
	[Serializable]
	public class ConsoleTarget : BaseTarget
	{

		/// <summary>
		/// Explicit Constructor
		/// </summary>
		public ConsoleTarget()
		{
			Name = "ConsoleTarget";
		}
		
		/// <summary>
		/// Write a nice format to the console
		/// </summary>
		/// <param name="entry"></param>
		public override bool LogMessage(LogEntry entry)
        {
			Console.Write(FormatMessage(entry));
            return true;
        }

        /// <summary>
        /// Clear the console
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
