using System;
using System.IO;
using System.Linq;
using KellermanSoftware.NetLoggingLibrary;
using KellermanSoftware.NetLoggingLibrary.Targets;
using Xunit;

namespace Tests.Logging
{
    public class FileTargetTests : LoggingTestBase
    {
        [Fact]
        public void EachLevelGoesToTextCsvAndHtmlFiles()
        {
            Use(new FileTarget(PathOf("log.txt")) { MessageFormat = "%LogLevel%|%Message%|%Additional%%NewLine%" });
            Use(new CsvTarget(PathOf("log.csv")));
            Use(new HtmlTarget(PathOf("log.htm")));

            Log.Debug("d1");
            Log.Info("i1", "more");
            Log.WarnEx("w{0}", 1);
            Log.Error("e1");
            Log.FatalEx("f{0}", "1");
            Log.LogCustomLogEntry(new LogEntry { Level = LoggingLevel.INFO, Message = "custom, \"quoted\"" });
            Log.CloseAllConnections();

            string[] text = File.ReadAllLines(PathOf("log.txt"));
            Assert.Equal(new[] { "DEBUG|d1|", "INFO|i1|more", "WARN|w1|", "ERROR|e1|", "FATAL|f1|", "INFO|custom, \"quoted\"|" }, text);

            string[] csv = File.ReadAllLines(PathOf("log.csv"));
            Assert.StartsWith("LogTime,Message,", csv[0]);
            Assert.Equal(7, csv.Length);
            Assert.Contains(",\"custom, \"\"quoted\"\"\",", csv[6]);

            string html = File.ReadAllText(PathOf("log.htm"));
            Assert.EndsWith("</tbody></table></body></html>" + Environment.NewLine, html);
            Assert.Contains("<tr class=\"FATAL\"><td>", html);
            Assert.Contains("custom, &quot;quoted&quot;", html);
            Assert.True(File.Exists(PathOf("log.css")));
        }
    }
}
