using System.Diagnostics;

namespace KellermanSoftware.Common
{
	/// <summary>
	/// Starts programs.
	/// </summary>
	public static partial class ProcessUtil
	{
		/// <summary>
		/// Starts a program, or a file through its association, and optionally waits for it to end
		/// </summary>
		public static void Shell(string fileName, string arguments, ProcessWindowStyle windowStyle, bool waitForExit)
		{
			var info = new ProcessStartInfo(fileName, arguments)
			{
				WindowStyle = windowStyle,
				UseShellExecute = true
			};

			using (Process process = Process.Start(info))
			{
				if (waitForExit && process != null)
					process.WaitForExit();
			}
		}
	}
}
