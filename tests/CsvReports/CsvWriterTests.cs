/*
 * Drives CsvWriter from Person lists and DataTables to strings, files and TextWriters, and checks
 * that every output route gives identical text. Other tests check what each option changes:
 * separator, quote character, quoting every field, header spacing, culture, date format, encoding
 * and custom column names. They also cover appending single records and the licence check in the
 * writer and reader constructors. Expected strings use Environment.NewLine because the writer ends
 * each record with it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using KellermanSoftware.Common;
using KellermanSoftware.CsvReports;
using TortaliaSoftware.CsvReports;
using Xunit;

namespace Tests.CsvReports
{
    public class Person
    {
        public string FirstName { get; set; }
        public decimal Amount { get; set; }
        public DateTime Created { get; set; }
    }

    public class CsvWriterTests
    {
        /// <summary>
        /// Shared and never changed. The second person's name holds a comma, quotes and a newline,
        /// which forces quoting and escaping.
        /// </summary>
        private static readonly Person[] People =
        {
            new Person { FirstName = "Ann", Amount = 1.5m, Created = new DateTime(2020, 1, 2, 3, 4, 0) },
            new Person { FirstName = "Smith, \"Bo\"\nJr", Amount = 2m, Created = new DateTime(2021, 12, 31) },
        };

        /// <summary>
        /// A fresh writer per test keeps option changes in one test from reaching the next. The
        /// invariant culture prints 1.5 with a dot, and the format drops the time, so the first
        /// person's Created value is written as "2020-01-02".
        /// </summary>
        private static CsvWriter NewWriter()
        {
            return new CsvWriter { DefaultCultureInfo = CultureInfo.InvariantCulture, DateTimeFormat = "yyyy-MM-dd" };
        }

        [Fact]
        public void ClassListIsWrittenToStringFileAndWriterAlike()
        {
            var writer = NewWriter();
            // "FirstName" gets a space at its lower-to-upper break. The second name is quoted with
            // its quotes doubled, and its newline stays raw inside the quotes. 2m prints as "2".
            string expected = "First Name,Amount,Created" + Environment.NewLine
                              + "Ann,1.5,2020-01-02" + Environment.NewLine
                              + "\"Smith, \"\"Bo\"\"\nJr\",2,2021-12-31" + Environment.NewLine;

            Assert.Equal(expected, writer.ClassListToCsvString(People));

            string path = FileUtil.GetTempFileName(".csv");
            writer.ClassListToCsvFile(People, path);
            // Read back with the writer's own encoding so any preamble it wrote is decoded rather
            // than left in the text.
            Assert.Equal(expected, File.ReadAllText(path, writer.DefaultEncoding));
            File.Delete(path);

            var textWriter = new StringWriter();
            // The order list repeats the declared property order, so the output must match the
            // unordered calls.
            writer.ClassListToCsvWriter(textWriter, People, new List<string> { "FirstName", "Amount", "Created" });
            Assert.Equal(expected, textWriter.ToString());
        }

        [Fact]
        public void OptionsChangeSeparatorQuotingHeaderCultureAndEncoding()
        {
            var writer = new CsvWriter
            {
                Seperator = ';',
                QuoteCharacter = '\'',
                QuoteEachField = true,
                InsertHeaderSpaces = false,
                DefaultCultureInfo = new CultureInfo("de-DE"),
                DateTimeFormat = "dd.MM.yyyy",
                DefaultEncoding = Encoding.Unicode,
            };
            // The apostrophe in the name equals the quote character set above, so it must be
            // doubled.
            var list = new[] { new Person { FirstName = "O'Neil", Amount = 1.5m, Created = new DateTime(2020, 1, 2) } };

            string path = FileUtil.GetTempFileName(".csv");
            writer.ClassListToCsvFile(list, path, new List<string> { "Amount", "FirstName", "Created" });
            byte[] bytes = File.ReadAllBytes(path);
            File.Delete(path);
            // Encoding.Unicode is little-endian UTF-16, so a file written with it begins with the
            // FF FE preamble. The text is decoded from byte 2 on.
            Assert.Equal(new byte[] { 0xFF, 0xFE }, new[] { bytes[0], bytes[1] });
            // The order list moves Amount first, and with InsertHeaderSpaces off the header keeps
            // "FirstName". de-DE gives "1,5", and QuoteEachField wraps every value, headers
            // excepted, in apostrophes.
            Assert.Equal("Amount;FirstName;Created" + Environment.NewLine + "'1,5';'O''Neil';'02.01.2020'" + Environment.NewLine,
                Encoding.Unicode.GetString(bytes, 2, bytes.Length - 2));

            writer.OutputHeader = false;
            writer.QuoteEachField = false;
            // With per-field quoting off, only the name is quoted because it contains the quote
            // character. "1,5" stays bare because the separator here is ';'.
            Assert.Equal("1,5;'O''Neil';02.01.2020" + Environment.NewLine, writer.ClassListToCsvString(list, new List<string> { "Amount", "FirstName", "Created" }));
        }

        [Fact]
        public void CustomColumnNamesGiveHeaderTextAndColumnOrder()
        {
            var writer = NewWriter();
            // Only the listed properties are written, in list order, so Created is left out.
            writer.CustomColumnNames = new List<CsvColumn>
            {
                new CsvColumn { PropertyName = "Amount", HeaderName = "TotalDue" },
                new CsvColumn { PropertyName = "FirstName", HeaderName = "Who" },
            };

            // The custom header "TotalDue" still goes through header spacing and comes out as
            // "Total Due".
            Assert.Equal("Total Due,Who" + Environment.NewLine + "1.5,Ann" + Environment.NewLine, writer.ClassListToCsvString(new[] { People[0] }));
        }

        [Fact]
        public void HeaderSpacesAreInsertedAtWordAndNumberBreaks()
        {
            var table = new DataTable();
            // Worked cases: underscore and hyphen become spaces. "HTMLPage" splits before the
            // capital that starts the next word. "Address2" splits between letter and digit. A
            // table with columns and no rows gives only the header line.
            foreach (var name in new[] { "first_name", "HTMLPage", "Address2", "zip-code" })
            {
                table.Columns.Add(name);
            }

            Assert.Equal("first name,HTML Page,Address 2,zip code" + Environment.NewLine, NewWriter().DataTableToCsvString(table));
        }

        [Fact]
        public void UnknownPropertyInTheOrderListThrows()
        {
            // An order entry with no matching property raises an ArgumentException whose message
            // names that entry.
            var ex = Assert.Throws<ArgumentException>(() => NewWriter().ClassListToCsvString(People, new List<string> { "FirstName", "Missing" }));
            Assert.Contains("Missing", ex.Message);
        }

        [Fact]
        public void DataTableIsWrittenToStringFileAndWriter()
        {
            // The second row's Qty is DBNull, which must be written as an empty field.
            var table = new DataTable();
            table.Columns.Add("Name");
            table.Columns.Add("Qty", typeof(int));
            table.Rows.Add("a,b", 3);
            table.Rows.Add("c", DBNull.Value);
            var writer = NewWriter();
            string expected = "Name,Qty" + Environment.NewLine + "\"a,b\",3" + Environment.NewLine + "c," + Environment.NewLine;

            Assert.Equal(expected, writer.DataTableToCsvString(table));

            string path = FileUtil.GetTempFileName(".csv");
            // The order list reverses the columns, so the null Qty now gives a row starting with
            // the separator.
            writer.DataTableToCsvFile(table, path, new List<string> { "Qty", "Name" });
            Assert.Equal("Qty,Name" + Environment.NewLine + "3,\"a,b\"" + Environment.NewLine + ",c" + Environment.NewLine, File.ReadAllText(path));
            File.Delete(path);

            var textWriter = new StringWriter();
            writer.DataTableToCsvWriter(textWriter, table);
            Assert.Equal(expected, textWriter.ToString());
        }

        [Fact]
        public void AppendWritesTheHeaderOnlyWhereAsked()
        {
            var writer = NewWriter();
            string path = FileUtil.GetTempFileName(".csv");
            writer.AppendToCsvFile(People[0], path);
            writer.AppendToCsvFile(People[0], path, new List<string> { "FirstName" });
            // The first append writes the header and the record. The second, limited to FirstName,
            // adds only "Ann" beneath them.
            Assert.Equal(new[] { "First Name,Amount,Created", "Ann,1.5,2020-01-02", "Ann" }, File.ReadAllLines(path));
            File.Delete(path);

            var textWriter = new StringWriter();
            // The bool argument chooses whether the header is written; the second call passes
            // false and adds only the Amount value.
            writer.AppendToCsvWriter(People[0], textWriter, true);
            writer.AppendToCsvWriter(People[0], textWriter, new List<string> { "Amount" }, false);
            Assert.Equal("First Name,Amount,Created" + Environment.NewLine + "Ann,1.5,2020-01-02" + Environment.NewLine + "1.5" + Environment.NewLine, textWriter.ToString());

            writer.OutputHeader = false;
            // With OutputHeader off, the record is added after a line break following the given
            // text. Two line breaks end the result.
            string appended = writer.AppendToCsvString("x,y,z", new[] { People[0] });
            Assert.Equal("x,y,z" + Environment.NewLine + "Ann,1.5,2020-01-02" + Environment.NewLine + Environment.NewLine, appended);
        }

        [Fact]
        public void LicenceKeyThatIsWrongStopsWriterAndReader()
        {
            // A key that fails the check makes both constructors throw a base Exception before any
            // work is done.
            Assert.Throws<Exception>(() => new CsvWriter("Jane Buyer", "PLACEHOLDER"));
            Assert.Throws<Exception>(() => new CsvReader("Jane Buyer", "PLACEHOLDER"));
        }
    }
}
