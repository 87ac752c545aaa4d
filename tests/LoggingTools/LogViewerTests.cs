/*
 * Checks the log viewer's loading, filtering and paging by writing logs through the library, then
 * reading them back the way its window does. WriteMixedLevels writes a fixed, countable mix. Entry
 * i goes to level i % 5, in DEBUG, INFO, WARN, ERROR, FATAL order, and only INFO entries carry
 * additional data. CloseAllConnections is called before any reader opens the file. Binary logs are
 * read through a standalone BinaryFileTarget pointed at a path, and XML logs through XDocument.
 * The level choices come from the viewer's XAML, so a renamed or missing choice fails the test.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using KellermanSoftware.NetLoggingLibrary;
using KellermanSoftware.NetLoggingLibrary.Targets;
using Tests.Logging;
using Xunit;

namespace Tests.LoggingTools
{
    /// <summary>
    /// The Log Viewer (022) is WPF and can't run here: its loading, filtering and paging are
    /// followed through the library calls MainWindow makes, on logs the library writes.
    /// </summary>
    public class LogViewerTests : LoggingTestBase
    {
        /// <summary>
        /// Rows per page; both TotalPages and the skip/take below use it.
        /// </summary>
        private const int PageSize = 100;

        private static void WriteMixedLevels(int count)
        {
            for (int i = 0; i < count; i++)
            {
                switch (i % 5)
                {
                    case 0: Log.Debug("debug " + i); break;
                    case 1: Log.Info("info " + i, "extra " + i); break;
                    case 2: Log.Warn("warn " + i); break;
                    case 3: Log.Error("error " + i); break;
                    default: Log.Fatal("fatal " + i); break;
                }
            }
            Log.CloseAllConnections();
        }

        /// <summary>The level filter's choices, as MainWindow.xaml offers them.</summary>
        private static string[] LevelChoices()
        {
            string xaml = File.ReadAllText(ConfigEditorTests.SourceFile("022_KellermanSoftware/src/KellermanSoftware/LogViewer/MainWindow.xaml"));
            // Picks up the Content of each ComboBoxItem when it is made only of word characters;
            // items with any other content are not matched.
            return Regex.Matches(xaml, "<ComboBoxItem Content=\"(\\w+)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        /// <summary>MainWindow.SetTotalPages</summary>
        private static int TotalPages(int totalRecords)
        {
            // Any count under one page, zero included, gives one page. Otherwise the count rounds
            // up: 250 gives (250 + 99) / 100 = 3, and exactly 200 gives 299 / 100 = 2.
            return totalRecords < PageSize ? 1 : (totalRecords + PageSize - 1) / PageSize;
        }

        [Fact]
        public void BinaryLogLoadsFiltersByEveryLevelAndPages()
        {
            Use(new BinaryFileTarget(PathOf("a.bin")));
            WriteMixedLevels(250);
            // The second file is written under a new Configuration; the a.bin count below expects
            // only the 250 mixed entries there.
            Log.Config = new Configuration();
            Use(new BinaryFileTarget(PathOf("b.bin")));
            Log.Info("other file");
            Log.CloseAllConnections();

            // LoadBinaryLogEntries: one target reused, pointed at the chosen path each load
            var viewer = new BinaryFileTarget();
            viewer.LogFilePath = PathOf("a.bin");
            viewer.OpenConnection();
            // Asks for entries 1 through LogEntries, the count the opened file reports, so the
            // whole log comes back in one list.
            var entries = viewer.GetLogEntries(1, (int)viewer.LogEntries);
            Assert.Equal(250, entries.Count);
            Assert.Equal(3, TotalPages(entries.Count));
            var newestFirst = entries.OrderByDescending(e => e.LogDate).ToList();
            // Sorted newest first, the last of the 3 pages skips 200 entries and holds the
            // remaining 50.
            Assert.Equal(50, newestFirst.Skip((TotalPages(entries.Count) - 1) * PageSize).Take(PageSize).Count());

            // Every level the library writes is matched by one of the window's level choices
            var choices = LevelChoices();
            foreach (var level in new[] { LoggingLevel.DEBUG, LoggingLevel.INFO, LoggingLevel.WARN, LoggingLevel.ERROR, LoggingLevel.FATAL })
            {
                // Single fails when a level has no matching choice or has more than one, compared
                // case-insensitively. 250 entries over 5 levels gives 50 entries per level.
                string choice = choices.Single(c => level.ToString().ToLower().Equals(c.ToLower()));
                Assert.Equal(50, entries.Count(e => e.Level.ToString().ToLower().Equals(choice.ToLower())));
            }

            // Text filter on message or additional data
            Assert.Single(entries.Where(e => e.Message.ToLower().Contains("extra 246") || e.AdditionalData.ToLower().Contains("extra 246")));

            // A second file through the same target
            viewer.LogFilePath = PathOf("b.bin");
            // Reopening the same target on a new path must read only that file, which holds its
            // one entry.
            viewer.OpenConnection();
            Assert.Equal("other file", viewer.GetLogEntries(1, (int)viewer.LogEntries).Single().Message);
            viewer.CloseConnection();
        }

        [Fact]
        public void XmlLogGivesEveryAttributeTheViewerReads()
        {
            Use(new XmlTarget(PathOf("log.xml")));
            WriteMixedLevels(10);

            // LoadXmlLogEntries
            XDocument document = XDocument.Load(PathOf("log.xml"));
            // Descendants counts every element below the root, so 10 entries giving 10 elements
            // means each entry is one element with no children.
            var children = document.Root.Descendants().ToList();
            Assert.Equal(10, children.Count);
            // logTime is parsed with a FileTarget's default DateFormat, so that format is taken
            // from a new FileTarget.
            string dateFormat = new FileTarget().DateFormat;
            foreach (var child in children)
            {
                foreach (string name in new[] { "message", "logTime", "lineNumber", "totalMiliseconds", "logLevel", "machineName", "userName", "processName", "callingMethod", "additional" })
                    Assert.True(child.Attribute(name) != null, name + " missing");
                // GetLogTime's exact parse and GetMillisecondsTimeSpan's invariant parse
                Assert.True(DateTime.TryParseExact(child.Attribute("logTime").Value, dateFormat, new CultureInfo("en-US", true), DateTimeStyles.None, out _));
                // The elapsed-time attribute must parse as a float under the invariant culture, so
                // a decimal comma written by another culture would fail here.
                Assert.True(double.TryParse(child.Attribute("totalMiliseconds").Value, NumberStyles.Float, CultureInfo.InvariantCulture, out _));
            }
            // With 10 entries, i = 7 is WARN (7 % 5 = 2) and i = 6 is INFO (6 % 5 = 1), so only
            // the INFO entry carries "extra 6".
            var warn = children.Single(c => c.Attribute("message").Value == "warn 7");
            Assert.Equal(LoggingLevel.WARN, (LoggingLevel)Enum.Parse(typeof(LoggingLevel), warn.Attribute("logLevel").Value));
            Assert.Equal("extra 6", children.Single(c => c.Attribute("message").Value == "info 6").Attribute("additional").Value);
        }

        [Fact]
        public void AttachmentIsSavedBackFromTheBinaryLog()
        {
            string attached = PathOf("report.dat");
            // 1000 bytes that count 0 to 255 and wrap around, so both content and length are
            // compared when they come back.
            byte[] data = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(attached, data);
            Use(new BinaryFileTarget(PathOf("att.bin")));
            Log.Info("before");
            Log.LogAttachment(LoggingLevel.INFO, "a file", attached);
            Log.CloseAllConnections();

            var viewer = new BinaryFileTarget();
            viewer.LogFilePath = PathOf("att.bin");
            viewer.OpenConnection();
            var entries = viewer.GetLogEntries(1, (int)viewer.LogEntries);
            viewer.CloseConnection();

            // DownloadFile: only an entry with BinaryData is saved, under the name in AdditionalData
            Assert.Null(entries[0].BinaryData);
            // The plain "before" entry comes first and has no binary data. The attachment entry
            // comes second, with the file's name in AdditionalData and its bytes in BinaryData.
            Assert.Equal("report.dat", entries[1].AdditionalData);
            Assert.Equal(data, entries[1].BinaryData);
        }
    }
}
