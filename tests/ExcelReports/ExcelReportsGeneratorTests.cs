/*
 * Tests ExcelReportsGenerator by building workbooks from class lists, DataTables and CSV strings,
 * files and streams. Each result is saved to a path or stream and read back with EPPlus
 * (OfficeOpenXml) to check sheet names, cell values, number formats, colours, borders and totals.
 * The Open helpers reread either a saved file or a copy of a stream's bytes, and Cell turns any
 * cell value into a string for comparison. Other tests cover template value replacement, input
 * that must throw before anything is written, licence refusal and the InsertSpaces header spacing
 * rule.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using KellermanSoftware.Common;
using KellermanSoftware.ExcelReports;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using Xunit;

namespace Tests.ExcelReports
{
    public class ExcelReportsGeneratorTests
    {
        /// <summary>
        /// InProgress is the value that shows enum spacing: with InsertSpacesIntoEnumValues on it
        /// is written as "In Progress", and with it off as "InProgress".
        /// </summary>
        public enum Status { NotStarted, InProgress }

        /// <summary>
        /// The cell addresses the tests read show the seven scalar properties becoming columns A to
        /// G in declaration order: Name A, Age B, Balance C, Active D, State E, Joined F, Grade G.
        /// </summary>
        public class Person
        {
            public string Name { get; set; }
            public int Age { get; set; }
            public decimal Balance { get; set; }
            public bool Active { get; set; }
            public Status State { get; set; }
            public DateTime Joined { get; set; }
            public char Grade { get; set; }
            /// <summary>
            /// Never set by People, so it stays null; the column count of 7 shows this list
            /// property gets no column.
            /// </summary>
            public List<string> Tags { get; set; }
        }

        /// <summary>
        /// Two rows that land in sheet rows 2 and 3 under the header; the second has a null Name
        /// and DateTime.MinValue for Joined so that NullText and MinValueDateText can be checked.
        /// </summary>
        private static List<Person> People()
        {
            return new List<Person>
            {
                new Person { Name = "Ann", Age = 25, Balance = 12.5m, Active = true, State = Status.InProgress, Joined = new DateTime(2020, 5, 1), Grade = 'A' },
                new Person { Name = null, Age = 40, Balance = 7m, Active = false, State = Status.NotStarted, Joined = DateTime.MinValue, Grade = 'B' },
            };
        }

        private static ExcelPackage Open(string path)
        {
            return new ExcelPackage(new FileInfo(path));
        }

        /// <summary>
        /// Copies the bytes into a fresh stream at position 0, so EPPlus reads from the start
        /// whatever position the generator left the stream at, and the caller's stream is not
        /// consumed.
        /// </summary>
        private static ExcelPackage Open(MemoryStream stream)
        {
            return new ExcelPackage(new MemoryStream(stream.ToArray()));
        }

        /// <summary>
        /// Convert.ToString gives an empty string for a null value, so an empty cell compares as ""
        /// rather than throwing.
        /// </summary>
        private static string Cell(ExcelWorksheet sheet, string address)
        {
            return Convert.ToString(sheet.Cells[address].Value);
        }

        private static Stream ToStream(string text)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Each Generate call builds a one-sheet workbook in a single step and writes it straight
        /// to the given path or stream.
        /// </summary>
        [Fact]
        public void QuickGenerateWritesOneSheetFromEachSource()
        {
            var generator = new ExcelReportsGenerator();

            string classListPath = FileUtil.GetTempFileName(".xlsx");
            generator.GenerateFromClassList(People(), "People", classListPath);
            using (var package = Open(classListPath))
            {
                var sheet = package.Workbook.Worksheets["People"];
                Assert.Equal(1, package.Workbook.Worksheets.Count);
                // public scalar properties become columns, the list property is skipped
                Assert.Equal(7, sheet.Dimension.End.Column);
                Assert.Equal("Name", Cell(sheet, "A1"));
                Assert.Equal("Ann", Cell(sheet, "A2"));
                // B3 is Age of the second person: row 1 holds the header, so the second item lands
                // in row 3.
                Assert.Equal(40, Convert.ToInt32(sheet.Cells["B3"].Value));
            }
            File.Delete(classListPath);

            // The header for "CityName" is checked as "City Name", so DataTable column names are
            // spaced at capitals like property names.
            var table = new DataTable();
            table.Columns.Add("CityName", typeof(string));
            table.Columns.Add("Count", typeof(int));
            table.Rows.Add("Springfield", 3);
            var tableStream = new MemoryStream();
            generator.GenerateFromDataTable(table, "Cities", tableStream);
            using (var package = Open(tableStream))
            {
                var sheet = package.Workbook.Worksheets["Cities"];
                Assert.Equal("City Name", Cell(sheet, "A1"));
                Assert.Equal("Springfield", Cell(sheet, "A2"));
                Assert.Equal(3, Convert.ToInt32(sheet.Cells["B2"].Value));
            }

            string csvPath = FileUtil.GetTempFileName(".xlsx");
            // The quoted field "a, b" keeps its comma in one cell, and the \r\n line endings here
            // contrast with the bare \n used in the next stream.
            generator.GenerateFromCsvString("First,Second\r\n\"a, b\",2\r\n", "Csv", csvPath);
            using (var package = Open(csvPath))
            {
                var sheet = package.Workbook.Worksheets["Csv"];
                Assert.Equal("Second", Cell(sheet, "B1"));
                Assert.Equal("a, b", Cell(sheet, "A2"));
                Assert.Equal("2", Cell(sheet, "B2"));
            }
            File.Delete(csvPath);

            var csvOutput = new MemoryStream();
            generator.GenerateFromCsvStream(ToStream("X,Y\n1,2\n3,4\n"), "Stream", csvOutput);
            using (var package = Open(csvOutput))
            {
                var sheet = package.Workbook.Worksheets["Stream"];
                Assert.Equal("3", Cell(sheet, "A3"));
                Assert.Equal("4", Cell(sheet, "B3"));
            }

            // A CSV with a single column and no commas still parses: one data cell through the
            // Generate path, and exactly one column name through FillFromCsvString.
            var oneColumn = new MemoryStream();
            generator.GenerateFromCsvStream(ToStream("OnlyOne\n1\n"), "One", oneColumn);
            using (var package = Open(oneColumn))
                Assert.Equal("1", Cell(package.Workbook.Worksheets["One"], "A2"));
            // A Worksheet made directly, outside any workbook, is enough to fill and inspect
            // ColumnNames.
            var single = new Worksheet();
            generator.FillFromCsvString(single, "OnlyOne\n1\n");
            Assert.Equal(new[] { "OnlyOne" }, single.ColumnNames);
        }

        [Fact]
        public void MultiSheetWorkbookIsFilledFromEverySourceAndSaved()
        {
            var generator = new ExcelReportsGenerator();
            string path = FileUtil.GetTempFileName(".xlsx");
            string csvFile = FileUtil.GetTempFileName(".csv");
            File.WriteAllText(csvFile, "Code,Label\nA1,Alpha\n");

            // The path given here is where the one-argument SaveWorkbook below writes, since that
            // call names no file.
            Workbook workbook = generator.WorkbookFactory(path);
            workbook.Title = "Report";
            // The definitions list Age before Name and give Age the header "Years", so they decide
            // which columns appear, their order and their header text.
            Worksheet people = generator.AddWorksheet(workbook, "People", new[]
            {
                new ColumnDefinition { ColumnName = "Age", HeaderText = "Years" },
                new ColumnDefinition { ColumnName = "Name" },
            });
            generator.FillFromClassList(people, People());
            var table = new DataTable();
            table.Columns.Add("Id", typeof(int));
            table.Rows.Add(9);
            // With no name given, this sheet is read back as "Sheet2", matching its place as the
            // second sheet.
            generator.FillFromDataTable(generator.AddWorksheet(workbook), table);
            generator.FillFromCsvString(generator.AddWorksheet(workbook, "FromString"), "P,Q\n1,2\n");
            generator.FillFromCsvFile(generator.AddWorksheet(workbook, "FromFile"), csvFile);
            generator.FillFromCsvStream(generator.AddWorksheet(workbook, "FromStream"), ToStream("M,N\nx,y\n"));

            // Five sheets were added, and looking one up by name returns the same instance that
            // AddWorksheet gave back.
            Assert.Equal(5, workbook.Count);
            Assert.Same(people, workbook["People"]);
            generator.SaveWorkbook(workbook);

            using (var package = Open(path))
            {
                var sheets = package.Workbook.Worksheets;
                // EPPlus indexes these worksheets from 1, and the names come back in the order the
                // sheets were added.
                Assert.Equal(new[] { "People", "Sheet2", "FromString", "FromFile", "FromStream" },
                    new[] { sheets[1].Name, sheets[2].Name, sheets[3].Name, sheets[4].Name, sheets[5].Name });
                Assert.Equal("Report", package.Workbook.Properties.Title);
                // column definitions pick and order the columns and give the header text
                Assert.Equal("Years", Cell(sheets["People"], "A1"));
                Assert.Equal("Name", Cell(sheets["People"], "B1"));
                Assert.Equal(25, Convert.ToInt32(sheets["People"].Cells["A2"].Value));
                Assert.Equal(2, sheets["People"].Dimension.End.Column);
                Assert.Equal(9, Convert.ToInt32(sheets["Sheet2"].Cells["A2"].Value));
                Assert.Equal("2", Cell(sheets["FromString"], "B2"));
                Assert.Equal("Alpha", Cell(sheets["FromFile"], "B2"));
                Assert.Equal("y", Cell(sheets["FromStream"], "B2"));
            }

            // The same workbook object can be saved again, to a stream and to another path, after
            // the first save.
            var stream = new MemoryStream();
            generator.SaveWorkbook(workbook, stream);
            using (var package = Open(stream))
                Assert.Equal(5, package.Workbook.Worksheets.Count);

            string otherPath = FileUtil.GetTempFileName(".xlsx");
            generator.SaveWorkbook(workbook, otherPath);
            Assert.True(new FileInfo(otherPath).Length > 0);

            File.Delete(path);
            File.Delete(otherPath);
            File.Delete(csvFile);
        }

        [Fact]
        public void ColumnDefinitionsFormatColourAndTotalTheCells()
        {
            var generator = new ExcelReportsGenerator();
            // With UseBorder on, data cells get a thin border; A2's top border is checked below.
            generator.Configuration.UseBorder = true;
            // The path is never written, because this workbook is only saved to a stream.
            var workbook = generator.WorkbookFactory("unused.xlsx");
            var sheet = generator.AddWorksheet(workbook, "Formats", new[]
            {
                new ColumnDefinition("Name") { Format = CellFormat.General },
                new ColumnDefinition { ColumnName = "Age", Format = CellFormat.Percent, AddTotalAtTheEnd = true, TotalBold = true },
                new ColumnDefinition { ColumnName = "Balance", Format = CellFormat.Percent, BackgroundColor = Color.Yellow, ForegroundColor = Color.Red },
                new ColumnDefinition { ColumnName = "Joined", Format = CellFormat.CustomNet, CustomFormatString = "yyyy/MM" },
                new ColumnDefinition { ColumnName = "Grade", Format = CellFormat.CustomExcel, CustomFormatString = "0.0" },
                new ColumnDefinition { ColumnName = "Age", Format = CellFormat.Text },
                new ColumnDefinition { ColumnName = "Balance", Format = CellFormat.Currency },
                new ColumnDefinition { ColumnName = "Balance", Format = CellFormat.Integer },
                new ColumnDefinition { ColumnName = "Balance", Format = CellFormat.Real },
                new ColumnDefinition { ColumnName = "Joined", Format = CellFormat.LongDate },
                new ColumnDefinition { ColumnName = "Joined", Format = CellFormat.ShortDate },
                new ColumnDefinition { ColumnName = "Joined", Format = CellFormat.Time },
                new ColumnDefinition { ColumnName = "Joined", Format = CellFormat.DateAndTime },
                new ColumnDefinition { ColumnName = "Balance", Format = CellFormat.Scientific },
            });
            // Only the properties named in the definitions are written, each in its definition's
            // column.
            generator.FillFromClassList(sheet, People());
            var stream = new MemoryStream();
            generator.SaveWorkbook(workbook, stream);

            using (var package = Open(stream))
            {
                var cells = package.Workbook.Worksheets["Formats"].Cells;
                // whole percents: 25 is stored as 0.25, integers as 0%, reals as 0.00%
                Assert.Equal(0.25, Convert.ToDouble(cells["B2"].Value), 6);
                Assert.Equal("0%", cells["B2"].Style.Numberformat.Format);
                // Balance 12.5 becomes 0.125 and takes "0.00%" because it is a decimal, while the
                // integer Age took "0%"; colours read back as ARGB hex with an FF alpha.
                Assert.Equal(0.125, Convert.ToDouble(cells["C2"].Value), 6);
                Assert.Equal("0.00%", cells["C2"].Style.Numberformat.Format);
                Assert.Equal("FFFFFF00", cells["C2"].Style.Fill.BackgroundColor.Rgb);
                Assert.Equal("FFFF0000", cells["C2"].Style.Font.Color.Rgb);
                // CustomNet applies the .NET format string and stores the text, so 2020-05-01
                // reads back as "2020/05"; CustomExcel in E2 instead sets the Excel number format
                // "0.0".
                Assert.Equal("2020/05", Cell(package.Workbook.Worksheets["Formats"], "D2"));
                Assert.Equal("0.0", cells["E2"].Style.Numberformat.Format);
                // The Text format stores Age as the string "25" with the "@" text format rather
                // than as a number.
                Assert.Equal("25", cells["F2"].Value);
                Assert.Equal("@", cells["F2"].Style.Numberformat.Format);
                Assert.Equal("[$$-409]#,##0.00", cells["G2"].Style.Numberformat.Format);
                Assert.Equal("#,##0", cells["H2"].Style.Numberformat.Format);
                Assert.Equal("#,##0.00", cells["I2"].Style.Numberformat.Format);
                Assert.Contains("dddd", cells["J2"].Style.Numberformat.Format);
                Assert.Equal("mm-dd-yy", cells["K2"].Style.Numberformat.Format);
                Assert.Contains("h:mm:ss", cells["L2"].Style.Numberformat.Format);
                Assert.Contains("m/d/yy", cells["M2"].Style.Numberformat.Format);
                Assert.Equal("0.000E+00", cells["N2"].Style.Numberformat.Format);
                Assert.Equal(ExcelBorderStyle.Thin, cells["A2"].Style.Border.Top.Style);
                // a column made by name has no fill of its own
                Assert.Equal(ExcelFillStyle.None, cells["A2"].Style.Fill.PatternType);

                // the total sums the data rows below the header, in bold
                Assert.Equal("Sum(B2:B3)", cells["B4"].Formula);
                // The total sits in row 4, straight after the last data row, and is bold because
                // TotalBold is set; column C has no AddTotalAtTheEnd, so C4 has no formula.
                Assert.True(cells["B4"].Style.Font.Bold);
                Assert.True(string.IsNullOrEmpty(cells["C4"].Formula));
            }
        }

        [Fact]
        public void ConfigurationSetsHeaderBarsTextsAndWidths()
        {
            var generator = new ExcelReportsGenerator();
            var configuration = generator.Configuration;
            // Every setting changes here applies to both sheets of the workbook built below.
            configuration.HeaderBackgroundColor = Color.Blue;
            configuration.HeaderForegroundColor = Color.Yellow;
            configuration.GrayBarColor = Color.Green;
            configuration.TrueText = "Yes";
            configuration.FalseText = "No";
            configuration.NullText = "(none)";
            configuration.MinValueDateText = "never";
            configuration.NoItemsMessage = "Nothing here";

            var workbook = generator.WorkbookFactory("unused.xlsx");
            generator.FillFromClassList(generator.AddWorksheet(workbook, "People"), People());
            generator.FillFromClassList(generator.AddWorksheet(workbook, "Empty"), new List<Person>());
            var stream = new MemoryStream();
            generator.SaveWorkbook(workbook, stream);

            using (var package = Open(stream))
            {
                var sheet = package.Workbook.Worksheets["People"];
                // Blue and Yellow from the configuration appear as ARGB FF0000FF and FFFFFF00 on
                // the header cell.
                Assert.Equal("FF0000FF", sheet.Cells["A1"].Style.Fill.BackgroundColor.Rgb);
                Assert.Equal("FFFFFF00", sheet.Cells["A1"].Style.Font.Color.Rgb);
                // the first data row (row 2) stays plain, the odd row 3 gets the bar
                Assert.Equal(ExcelFillStyle.None, sheet.Cells["A2"].Style.Fill.PatternType);
                Assert.Equal("FF008000", sheet.Cells["A3"].Style.Fill.BackgroundColor.Rgb);
                // Active true and false are written with TrueText and FalseText, the null Name
                // with NullText, and DateTime.MinValue with MinValueDateText.
                Assert.Equal("Yes", Cell(sheet, "D2"));
                Assert.Equal("No", Cell(sheet, "D3"));
                Assert.Equal("(none)", Cell(sheet, "A3"));
                Assert.Equal("never", Cell(sheet, "F3"));
                Assert.Equal("In Progress", Cell(sheet, "E2"));
                Assert.Equal("B", Cell(sheet, "G3"));
                // Without column definitions a decimal gets the currency format and an int the
                // "#,##0" format.
                Assert.Equal("[$$-409]#,##0.00", sheet.Cells["C2"].Style.Numberformat.Format);
                Assert.Equal("#,##0", sheet.Cells["B2"].Style.Numberformat.Format);
                // columns are fitted to their text
                Assert.True(sheet.Column(5).Width > sheet.Column(7).Width);

                // An empty list produces NoItemsMessage in A2, and that cell is merged.
                var empty = package.Workbook.Worksheets["Empty"];
                Assert.Equal("Nothing here", Cell(empty, "A2"));
                Assert.True(empty.Cells["A2"].Merge);
            }

            // A new generator starts from default settings; only the three changed here differ
            // from them.
            generator = new ExcelReportsGenerator();
            generator.Configuration.CreateHeader = false;
            generator.Configuration.UseGrayBar = false;
            generator.Configuration.InsertSpacesIntoEnumValues = false;
            var plain = new MemoryStream();
            generator.GenerateFromClassList(People(), "Plain", plain);
            using (var package = Open(plain))
            {
                var sheet = package.Workbook.Worksheets["Plain"];
                // With CreateHeader off, the first person lands in row 1, and with enum spacing
                // off E1 keeps "InProgress".
                Assert.Equal("Ann", Cell(sheet, "A1"));
                Assert.Equal("InProgress", Cell(sheet, "E1"));
                // With UseGrayBar off, row 2 has no fill.
                Assert.Equal(ExcelFillStyle.None, sheet.Cells["A2"].Style.Fill.PatternType);
            }
        }

        /// <summary>
        /// Only cells whose whole value equals a key are replaced, the result goes to a second
        /// file, and the source keeps its placeholders.
        /// </summary>
        [Fact]
        public void ReplaceValuesChangesWholeCellMatchesAndMergedCells()
        {
            string source = FileUtil.GetTempFileName(".xlsx");
            string dest = FileUtil.GetTempFileName(".xlsx");
            using (var package = new ExcelPackage(new FileInfo(source)))
            {
                var sheet = package.Workbook.Worksheets.Add("Letter");
                sheet.Cells["A1"].Value = "<Name>";
                sheet.Cells["B1"].Value = "Dear <Name>";
                sheet.Cells["C1"].Value = 5;
                sheet.Cells["A3"].Value = "<City>";
                // The merged range A3:C3 checks that a merged cell's value is replaced too; the
                // empty "Blank" sheet must not stop the replacement.
                sheet.Cells["A3:C3"].Merge = true;
                package.Workbook.Worksheets.Add("Blank");
                package.Save();
            }

            new ExcelReportsGenerator().ReplaceValuesInExcel(source, dest,
                new Dictionary<string, string> { { "<Name>", "Ann" }, { "<City>", "Springfield" } });

            using (var package = Open(dest))
            {
                var sheet = package.Workbook.Worksheets["Letter"];
                Assert.Equal("Ann", Cell(sheet, "A1"));
                // "<Name>" inside longer text is not a whole-cell match, so B1 keeps its text, and
                // the number in C1 is left alone.
                Assert.Equal("Dear <Name>", Cell(sheet, "B1"));
                Assert.Equal(5, Convert.ToInt32(sheet.Cells["C1"].Value));
                Assert.Equal("Springfield", Cell(sheet, "A3"));
            }
            using (var package = Open(source))
                Assert.Equal("<Name>", Cell(package.Workbook.Worksheets["Letter"], "A1"));

            File.Delete(source);
            File.Delete(dest);
        }

        [Fact]
        public void InvalidInputIsRejectedBeforeAnythingIsWritten()
        {
            var generator = new ExcelReportsGenerator();
            var workbook = generator.WorkbookFactory("unused.xlsx");
            // A workbook with no worksheets cannot be saved.
            Assert.Throws<ArgumentException>(() => generator.SaveWorkbook(workbook, new MemoryStream()));

            // "Missing" is not a property of Person, so filling from the class list throws
            // ArgumentException.
            var sheet = generator.AddWorksheet(workbook, "One", new[] { new ColumnDefinition { ColumnName = "Missing" } });
            Assert.Throws<ArgumentException>(() => generator.FillFromClassList(sheet, People()));
            var table = new DataTable();
            table.Columns.Add("Present");
            // The DataTable fill itself does not throw although the definition names a missing
            // column; the error only surfaces at save, and the stream stays at length 0.
            generator.FillFromDataTable(sheet, table);
            var output = new MemoryStream();
            Assert.Throws<ArgumentException>(() => generator.SaveWorkbook(workbook, output));
            Assert.Equal(0, output.Length);

            // An empty CSV stream and a DataTable with no columns are both rejected, and an empty
            // sheet name throws ArgumentNullException.
            Assert.Throws<ArgumentException>(() => generator.FillFromCsvStream(new Worksheet(), ToStream("")));
            Assert.Throws<ArgumentException>(() => generator.FillFromDataTable(new Worksheet(), new DataTable()));
            Assert.Throws<ArgumentNullException>(() => generator.GenerateFromClassList(People(), "", new MemoryStream()));
        }

        [Fact]
        public void LicenceWithAWrongKeyIsRefused()
        {
            // The constructor taking a name and a key checks the licence at once, so a bad key
            // fails before any workbook exists.
            Assert.ThrowsAny<Exception>(() => new ExcelReportsGenerator("Someone", "NOT-A-KEY"));
        }

        [Theory]
        [InlineData("AccountID", "Account ID")]
        [InlineData("AccountIDValue", "Account ID Value")]
        [InlineData("cON", "c ON")]
        [InlineData("Cat1Batt_1", "Cat 1 Batt 1")]
        [InlineData("FL", "FL")]
        public void HeaderNamesAreSpacedAtCapitalsAndNumbers(string input, string expected)
        {
            // Spaces go between a lower-case letter and a capital, before the last capital of a
            // run that starts a new word ("IDValue" to "ID Value"), and between letters and
            // digits; "_" becomes a space, so "Cat1Batt_1" gives "Cat 1 Batt 1", while all-capital
            // "FL" stays as it is.
            Assert.Equal(expected, input.InsertSpaces());
        }
    }
}
