using System;
using System.IO;
using KellermanSoftware.ConfigHelper;

namespace Examples
{
    /// <summary>
    /// config [file]: writes an app setting, a connection string and a custom section value to an
    /// appsettings.json (a new temp file by default), reads them back and prints the file.
    /// </summary>
    internal static class ConfigExample
    {
        public static void Run(string[] args)
        {
            string path = args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(Path.GetTempPath(), "appsettings-" + Guid.NewGuid().ToString("N") + ".json");
            if (!File.Exists(path))
                File.WriteAllText(path, "{ \"Title\": \"Demo\" }");

            var config = new AppSettingsReaderWriter { FilePath = path };
            config.WriteAppSetting("LastRun", DateTime.Now.ToString("s"));
            config.WriteConnectionString("Main", "Data Source=main.db");
            config.WriteToCustomSection("Smtp", "Host", "localhost");

            Console.WriteLine("Title=" + config.ReadAppSetting("Title"));
            Console.WriteLine("LastRun=" + config.ReadAppSetting("LastRun"));
            Console.WriteLine("ConnectionStrings:Main=" + config.ReadConnectionString("Main"));
            Console.WriteLine("Smtp:Host=" + config.ReadFromCustomSection("Smtp", "Host"));
            Console.WriteLine(path + ":");
            Console.WriteLine(File.ReadAllText(path));
        }
    }
}
