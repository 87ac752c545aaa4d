/*
 * Exercises the CSV reader's file, stream and string entry points, plus its conversion helper.
 * Each test builds its own reader, so no state is shared between tests. A header row is expected
 * to lose its spaces when it becomes column or key names. Quoted fields may hold separators,
 * doubled quotes and line breaks. A record with fewer fields than the header fills the rest with
 * empty strings. One test uses the writer to produce input that the reader must map back into
 * typed Item objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using KellermanSoftware.Common;
using KellermanSoftware.CsvReports;
using TortaliaSoftware.CsvReports;
using Xunit;

namespace Tests.CsvReports
{
    /// <summary>
    /// Enum fixture for name matching. Plain member names match without regard to case ("low" gives
    /// Low). The Description text "Very High" is also accepted for High.
    /// </summary>
    public enum Level
    {
        Low,
        [Description("Very High")] High,
    }

    /// <summary>
    /// Fixture with one property per conversion kind the reader must handle: string, int, nullable
    /// int, bool, enum, DateTime and Guid.
    /// </summary>
    public class Item
    {
        public string Name { get; set; }
        public int Count { get; set; }
        public int? Spare { get; set; }
        public bool Enabled { get; set; }
        public Level Level { get; set; }
        public DateTime When { get; set; }
        public Guid Key { get; set; }
    }

    public class CsvReaderTests
    {
        [Fact]
        public void ShopifyExportFileAndStreamGiveTablesWithSpacelessColumns()
        {
            // The first record's Notes is quoted and holds a comma, doubled quotes and a CRLF. The
            // second record stops after three fields, so its Notes must come back empty.
            string csv = "Name,Financial Status,Created at,Notes\r\n#1001,paid,2020-01-02 10:00:00 -0500,\"Leave at door, \"\"back\"\"\r\nthanks\"\r\n#1002,pending,2020-01-03 11:00:00 -0500\r\n";
            string path = FileUtil.GetTempFileName(".csv");
            // Written with a UTF-8 byte order mark, so the first column only reads as "Name" if
            // the mark is stripped.
            File.WriteAllText(path, csv, new UTF8Encoding(true));
            var reader = new CsvReader();

            var table = reader.CsvFileToDataTable(path);
            // This handle writes and shares only reading. A reader that opened with FileShare.Read
            // would collide with this write handle and get an IOException, so the reader's open
            // must allow other writers.
            using (new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.Read))
            {
                // a file that another program holds open for writing is read all the same
                Assert.Equal(2, reader.CsvFileToDataTable(path).Rows.Count);
            }
            // The table was filled completely before this point, so the file can go before the
            // asserts run, and it is removed even when one of them fails.
            File.Delete(path);

            // Spaces are removed and case is kept: "Financial Status" becomes "FinancialStatus"
            // and "Created at" becomes "Createdat".
            Assert.Equal(new[] { "Name", "FinancialStatus", "Createdat", "Notes" }, table.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("paid", table.Rows[0]["FinancialStatus"]);
            // The doubled quotes collapse to one and the quoted CRLF stays inside the value.
            Assert.Equal("Leave at door, \"back\"\r\nthanks", table.Rows[0]["Notes"]);
            Assert.Equal(string.Empty, table.Rows[1]["Notes"]);

            // Encoding.GetBytes emits no byte order mark, so this input differs from the file only
            // by the missing mark.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(csv)))
            {
                var fromStream = reader.CsvStreamToDataTable(stream);
                // The date text is kept verbatim; a DataTable column holds strings and nothing is
                // parsed.
                Assert.Equal("2020-01-03 11:00:00 -0500", fromStream.Rows[1]["Createdat"]);
            }
        }

        [Fact]
        public void StringGivesOneDictionaryPerRow()
        {
            // Lines end with a bare LF and the last has no terminator. "6," ends in a separator,
            // which gives an empty second field.
            var rows = new CsvReader().CsvStringToDictionary("Id,Is Open\n5,true\n6,");

            Assert.Equal(2, rows.Count);
            Assert.Equal("5", rows[0]["Id"]);
            Assert.Equal("true", rows[0]["IsOpen"]);
            Assert.Equal(string.Empty, rows[1]["IsOpen"]);
        }

        [Fact]
        public void WriterOutputIsReadBackIntoClasses()
        {
            var items = new List<Item>
            {
                new Item { Name = "a, \"b\"", Count = 3, Spare = 4, Enabled = true, Level = Level.High, When = new DateTime(2020, 1, 2, 3, 4, 0), Key = Guid.NewGuid() },
            };
            string csv = new CsvWriter { DefaultCultureInfo = CultureInfo.CurrentCulture }.ClassListToCsvString(items);

            // The extra record tests conversion of text that the writer never produced. The empty
            // third field gives a null Spare, "yes" gives true and "Very High" gives High. The
            // eighth field has no header and is dropped.
            var read = new CsvReader().CsvStringToObjectList<Item>(csv + "x,1,,yes,Very High," + items[0].When.ToString("g") + "," + items[0].Key + ",ignored\n");

            // The writer's header line is consumed as the header, leaving the written record plus
            // the appended one.
            Assert.Equal(2, read.Count);
            Assert.Equal(items[0].Name, read[0].Name);
            Assert.Equal(3, read[0].Count);
            Assert.Equal(4, read[0].Spare);
            Assert.True(read[0].Enabled);
            Assert.Equal(Level.High, read[0].Level);
            Assert.Equal(items[0].When, read[0].When);
            Assert.Equal(items[0].Key, read[0].Key);
            Assert.Null(read[1].Spare);
            Assert.True(read[1].Enabled);
            Assert.Equal(Level.High, read[1].Level);
        }

        [Fact]
        public void QuotedFieldsWithSeparatorsQuotesAndLineBreaksParse()
        {
            // Walk-through: the blank CRLF line is skipped, and the lone CR after "last," ends
            // that record with an empty field. The quote inside x"y is kept literally, while the
            // quoted "" gives an empty field. The quote left open at the end of input still yields
            // "open".
            var rows = new CsvReader().CsvStringToStringList("Name,Note\r\n\"Smith, Jo\",\"said \"\"hi\"\"\nthen left\"\r\n\r\nlast,\rx\"y,\"\"\n\"open");

            // CsvStringToStringList returns the header line as its first row.
            Assert.Equal(5, rows.Count);
            Assert.Equal(new List<string> { "Name", "Note" }, rows[0]);
            Assert.Equal(new List<string> { "Smith, Jo", "said \"hi\"\nthen left" }, rows[1]);
            Assert.Equal(new List<string> { "last", "" }, rows[2]);
            Assert.Equal(new List<string> { "x\"y", "" }, rows[3]);
            Assert.Equal(new List<string> { "open" }, rows[4]);
        }

        [Fact]
        public void StreamGivesAllRowsHeaderIncluded()
        {
            // A UTF-8 preamble is prepended so the first cell must come back as "Café" with no
            // mark in front and the é decoded.
            using (var stream = new MemoryStream(Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes("Café,B\n1,2\n")).ToArray()))
            {
                // With HasHeader off, the header line is just the first of the two rows.
                var rows = new CsvReader { HasHeader = false }.CsvStreamToStringList(stream);
                Assert.Equal(new[] { "Café", "B" }, rows[0]);
                Assert.Equal(2, rows.Count);
            }
        }

        [Fact]
        public void ConversionRulesForBoolEnumNullableAndErrors()
        {
            // "1" is not treated as true and doesn't throw; the word "YES" is matched regardless
            // of case.
            Assert.Equal(false, ConvertLogic.ChangeType("1", typeof(bool), CultureInfo.InvariantCulture));
            Assert.Equal(true, ConvertLogic.ChangeType("YES", typeof(bool), CultureInfo.InvariantCulture));
            Assert.Null(ConvertLogic.ChangeType(null, typeof(int?), CultureInfo.InvariantCulture));
            // The culture argument decides the decimal separator: under de-DE, "1,5" parses as
            // 1.5.
            Assert.Equal(1.5m, ConvertLogic.ChangeType("1,5", typeof(decimal), new CultureInfo("de-DE")));
            Assert.Equal(Level.Low, ConvertLogic.ChangeType("low", typeof(Level), CultureInfo.InvariantCulture));
            // Assert.Throws requires the exact type, so an unknown enum name raises a base
            // Exception whose message names the enum.
            var ex = Assert.Throws<Exception>(() => ConvertLogic.ChangeType("Middle", typeof(Level), CultureInfo.InvariantCulture));
            Assert.Contains("Level", ex.Message);
            // Non-numeric text for the int Count property surfaces as exactly a FormatException.
            Assert.Throws<FormatException>(() => new CsvReader().CsvStringToObjectList<Item>("Count\nabc\n"));
        }
    }
}
