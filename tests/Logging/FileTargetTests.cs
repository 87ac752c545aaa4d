/*
 * Writes entries of every level to text, CSV, HTML, binary, XML and log4j XML files, then reads
 * the files back to check formatting, escaping, paging and rolling. Targets are registered on the
 * test's fresh configuration with paths inside its temporary directory. CloseAllConnections is
 * called before any file is read, so everything pending, such as the HTML closing tags, has been
 * written.
 */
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
            // The second argument becomes the additional data, the third part of each text line.
            Log.Info("i1", "more");
            Log.WarnEx("w{0}", 1);
            Log.Error("e1");
            Log.FatalEx("f{0}", "1");
            // The comma and quotes test escaping: the CSV field is wrapped in quotes with inner
            // quotes doubled, and the HTML gets &quot;.
            Log.LogCustomLogEntry(new LogEntry { Level = LoggingLevel.INFO, Message = "custom, \"quoted\"" });
            Log.CloseAllConnections();

            string[] text = File.ReadAllLines(PathOf("log.txt"));
            Assert.Equal(new[] { "DEBUG|d1|", "INFO|i1|more", "WARN|w1|", "ERROR|e1|", "FATAL|f1|", "INFO|custom, \"quoted\"|" }, text);

            string[] csv = File.ReadAllLines(PathOf("log.csv"));
            Assert.StartsWith("LogTime,Message,", csv[0]);
            // One header line plus six entries.
            Assert.Equal(7, csv.Length);
            Assert.Contains(",\"custom, \"\"quoted\"\"\",", csv[6]);

            string html = File.ReadAllText(PathOf("log.htm"));
            Assert.EndsWith("</tbody></table></body></html>" + Environment.NewLine, html);
            Assert.Contains("<tr class=\"FATAL\"><td>", html);
            Assert.Contains("custom, &quot;quoted&quot;", html);
            // The HTML target also writes a stylesheet next to the page.
            Assert.True(File.Exists(PathOf("log.css")));
        }
            [Fact]
        public void BinaryXmlAndLog4jFilesReadBack()
        {
            var binary = Use(new BinaryFileTarget(PathOf("log.bin")) { IndexSize = 4 });
            Use(new BinaryFileTarget(PathOf("single.bin")) { IndexSize = 1 });
            Use(new XmlTarget(PathOf("log.xml")));
            Use(new XmlLog4jTarget(PathOf("log4j.xml")));

            for (int i = 0; i < 10; i++)
            {
                Log.Info("entry " + i, "a<b>&" + i);
            }

            // Pages are numbered from 1: page 2 with size 3 holds the fourth to sixth entries,
            // entry 3 to entry 5.
            var page = binary.GetLogEntries(2, 3);
            Assert.Equal(new[] { "entry 3", "entry 4", "entry 5" }, page.Select(e => e.Message));
            Assert.Equal("a<b>&4", page[1].AdditionalData);
            Assert.Equal(LoggingLevel.INFO, page[0].Level);
            // Page 4 with size 3 would cover entries 9 to 11, but only entry 9 exists.
            Assert.Equal(1, binary.GetLogEntries(4, 3).Count);
            Log.CloseAllConnections();
            // A new target on the closed file reads entries written by the earlier instance; page
            // 10 of size 1 is the tenth entry.
            var reopened = new BinaryFileTarget(PathOf("single.bin"));
            Assert.Equal("entry 9", reopened.GetLogEntries(10, 1)[0].Message);
            reopened.CloseConnection();

            var xml = new System.Xml.XmlDocument();
            xml.Load(PathOf("log.xml"));
            var entries = xml.SelectNodes("/LogEntries/LogEntry");
            Assert.Equal(10, entries.Count);
            // The angle brackets and ampersand in additional data come back unchanged from the
            // attribute.
            Assert.Equal("a<b>&9", entries[9].Attributes["additional"].Value);

            string log4j = File.ReadAllText(PathOf("log4j.xml"));
            // Splitting on the event start tag gives one more piece than there are events.
            Assert.Equal(10, log4j.Split(new[] { "<log4j:event " }, StringSplitOptions.None).Length - 1);
            Assert.Contains("<log4j:message>entry 0</log4j:message>", log4j);
        }
        [Fact]
        public void RollingFileArchivesBySizeAndDiscardsByCount()
        {
            // With a one-byte newline each "messageN" line is 9 bytes, so two lines fit in 20. The
            // test expects the last two messages in the live file and at most two numbered
            // archives beside it.
            Use(new FileTarget(PathOf("size.txt"))
            {
                MessageFormat = "%Message%%NewLine%",
                FileRollingStyle = RollingStyle.ArchiveSize,
                FileRollingMaxSize = 20,
                FileRollingMaxArchiveFiles = 2
            });
            Use(new FileTarget(PathOf("count.txt"))
            {
                Name = "count",
                MessageFormat = "%Message%%NewLine%",
                FileRollingStyle = RollingStyle.DiscardMaxLogEntries,
                MaxLogEntries = 3
            });
            Use(new FileTarget(PathOf("accents.txt"))
            {
                Name = "accents",
                MessageFormat = "\u00e9 %Message%%NewLine%",
                FileRollingStyle = RollingStyle.DiscardMaxLogEntries,
                MaxLogEntries = 3
            });

            for (int i = 0; i < 8; i++)
            {
                Log.Info("message" + i);
            }
            Log.CloseAllConnections();

            Assert.True(File.Exists(PathOf("size-Archive-1.txt")));
            Assert.True(File.Exists(PathOf("size-Archive-2.txt")));
            Assert.False(File.Exists(PathOf("size-Archive-3.txt")));
            Assert.Equal(new[] { "message6", "message7" }, File.ReadAllLines(PathOf("size.txt")));

            string[] kept = File.ReadAllLines(PathOf("count.txt"));
            // Discarding keeps the newest entries but not exactly MaxLogEntries of them, so up to
            // six lines are allowed.
            Assert.True(kept.Length <= 6, string.Join(",", kept));
            Assert.Equal("message7", kept.Last());
            Assert.DoesNotContain("message0", kept);

            // Discarding cuts a file with non-ASCII text between whole lines.
            string[] accents = File.ReadAllLines(PathOf("accents.txt"));
            // The accented letter takes two bytes in UTF-8, so a cut that split it or split a line
            // would break this match. The range 1-7 also requires message0 to be gone.
            Assert.All(accents, line => Assert.Matches("^\u00e9 message[1-7]$", line));
            Assert.Equal("\u00e9 message7", accents.Last());
        }
    }
}
