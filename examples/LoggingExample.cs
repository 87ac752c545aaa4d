using System;
using System.IO;
using KellermanSoftware.NetLoggingLibrary;
using KellermanSoftware.NetLoggingLibrary.Targets;

namespace Examples
{
    /// <summary>
    /// logging [directory]: logs at each level to the console and to a text file, a CSV file and a
    /// binary file in the directory (default: a new temp directory), then reads the binary log back.
    /// </summary>
    internal static class LoggingExample
    {
        public static void Run(string[] args)
        {
            string directory = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "logging-example-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(directory);

            Log.Config = new Configuration();
            Log.Config.Targets.Add(new ConsoleTarget { MessageFormat = "console: [%LogLevel%] %Message%%NewLine%" });
            Log.Config.Targets.Add(new FileTarget(Path.Combine(directory, "log.txt")));
            Log.Config.Targets.Add(new CsvTarget(Path.Combine(directory, "log.csv")));
            var binary = new BinaryFileTarget(Path.Combine(directory, "log.bin"));
            Log.Config.Targets.Add(binary);

            Log.Debug("Starting");
            Log.PushMethod("LoggingExample", "Run");
            Log.InfoEx("Writing to {0}", directory);
            Log.Warn("A warning", "with additional data");
            Log.LogException(new InvalidOperationException("An example exception"));
            Log.PopMethod("LoggingExample", "Run");
            Log.Fatal("Done");

            Console.WriteLine("Read back from log.bin:");
            foreach (LogEntry entry in binary.GetLogEntries(1, 100))
            {
                Console.WriteLine("  " + entry.Level + " " + entry.Message.Trim().Split('\n')[0].Trim());
            }

            Log.CloseAllConnections();
            Console.WriteLine("Files: " + string.Join(", ", Array.ConvertAll(Directory.GetFiles(directory), Path.GetFileName)));
        }
    }
}
