using System;
using System.Diagnostics;

namespace KellermanSoftware.Common
{
	/// <summary>
	/// Runs a program to its end and turns a failure it reports into an exception.
	/// </summary>
	public static partial class ProcessUtil
	{
		/// <summary>
		/// Runs the program with the arguments (quoted as one when it holds spaces), waits for it
		/// and throws with what it wrote when it ends with a non-zero exit code
		/// </summary>
		public static void ShellCatchErrors(string fileName, string arguments)
		{
			if (arguments.Contains(" ") && !arguments.StartsWith("\""))
				arguments = "\"" + arguments + "\"";

			var info = new ProcessStartInfo(fileName, arguments)
			{
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};

			using (Process process = Process.Start(info))
			{
				var output = process.StandardOutput.ReadToEndAsync();
				string errors = process.StandardError.ReadToEnd();
				process.WaitForExit();

				if (process.ExitCode != 0)
					throw new Exception(fileName + " " + arguments + " failed (" + process.ExitCode + "): " + errors + output.Result);
			}
		}
	}
}
