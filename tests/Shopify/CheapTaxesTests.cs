/*
 * Checks what the tax app reads and writes without opening its window. The embedded zip-to-county
 * CSV is read the same way the window loads it. The trial licence is compared with the resource's
 * day count. A two-row order list goes out to CSV, Excel and a Word template and is read back. The
 * export test works in a new temp folder on every run, and the finally block always deletes it, so
 * runs never see each other's files.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;
using KellermanSoftware.CsvReports;
using KellermanSoftware.ExcelReports;
using KellermanSoftware.WordReports;
using OfficeOpenXml;
using TortaliaSoftware.CsvReports;
using Xunit;
using Taxes = KellermanSoftware.CheapTaxesForShopify;

namespace Tests.Shopify
{
    /// <summary>
    /// Cheap Taxes for Shopify (034): its tax logic sits in the WPF main window, which can't open
    /// here; what it reads (the embedded zip-to-county table, its resources) and the exports it makes
    /// are tested through the same library calls.
    /// </summary>
    public class CheapTaxesTests
    {
        /// <summary>The shape of the window's grid rows (MainWindow.Order is private)</summary>
        public class Order
        {
            /// <summary>
            /// The CSV read-back finds columns by these property names, and the Excel check reads
            /// County from column 1, so County must stay the first property.
            /// </summary>
            public string County { get; set; }
            public string Zip { get; set; }
            public double OrderTotal { get; set; }
            public double OrderTax { get; set; }
            /// <summary>
            /// This is already-formatted text such as "7.00 %", so it round-trips as a string
            /// rather than as a number.
            /// </summary>
            public string TaxPercent { get; set; }
        }

        [Fact]
        public void ZipToCountyTable_IsEmbedded_AndReadByCsvReader()
        {
            // Window_Loaded reads the table so, by this resource name
            using (Stream stream = typeof(Taxes.LicenseManager).Assembly.GetManifestResourceStream("KellermanSoftware.CheapTaxesForShopify.zip_code_database_commercial.csv"))
            {
                // GetManifestResourceStream matches the resource name exactly and returns null
                // when the name doesn't match, so any rename of the embedded file must change this
                // string too.
                DataTable counties = new CsvReader().CsvStreamToDataTable(stream);
                // Zips are compared as strings, so "02108" only matches if the reader keeps the
                // leading zero. Single also fails if a zip appears twice in the table.
                Assert.Equal("Los Angeles County", counties.Rows.Cast<DataRow>().Single(r => (string)r["zip"] == "90210")["county"]);
                Assert.Equal("Suffolk County", counties.Rows.Cast<DataRow>().Single(r => (string)r["zip"] == "02108")["county"]);
            }
        }

        [Fact]
        public void License_RunsATrialOfTheResourcesTrialDays()
        {
            // TrialDays is stored as a string, so a value that isn't numeric throws
            // FormatException here rather than failing the comparison.
            Assert.Equal(30, int.Parse(Taxes.Properties.Resources.TrialDays));
            Assert.Equal("Trial version", Taxes.LicenseManager.GetLicenseInfo());
        }

        [Fact]
        public void Exports_WriteTheCountyGridToCsvExcelAndTheWordTableTemplate()
        {
            // The first row's Zip holds two codes joined by a comma. The CSV writer must quote it
            // for the read-back to return the whole string in one cell.
            var orders = new List<Order>
            {
                new Order { County = "Los Angeles County", Zip = "90210, 90211", OrderTotal = 180, OrderTax = 12.6, TaxPercent = "7.00 %" },
                new Order { County = "Cook County", Zip = "60601", OrderTotal = 100, OrderTax = 10.25, TaxPercent = "10.25 %" }
            };
            // The "N" format gives 32 hex digits with no dashes, so the folder name is unique for
            // each run.
            string dir = Path.Combine(Path.GetTempPath(), "taxes-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string csv = Path.Combine(dir, "taxes.csv");
                new CsvWriter().ClassListToCsvFile(orders, csv);
                DataTable back = new CsvReader().CsvFileToDataTable(csv);
                // Row 0 is the first order, which shows the header line is not counted as a data
                // row.
                Assert.Equal("90210, 90211", back.Rows[0]["Zip"]);
                Assert.Equal("Cook County", back.Rows[1]["County"]);

                string xlsx = Path.Combine(dir, "taxes.xlsx");
                new ExcelReportsGenerator().GenerateFromClassList(orders, "Orders", xlsx);
                // Row 1 of the sheet holds the headers and row 2 the first order, so Cells[3, 1]
                // is the second order's County.
                using (var package = new ExcelPackage(new FileInfo(xlsx)))
                    Assert.Equal("Cook County", package.Workbook.Worksheets["Orders"].Cells[3, 1].Text);

                // ExportToWord's table and template
                DataTable table = new DataTable();
                // These headers are the display names the Word table shows. Values are added by
                // position at the loop below, so column order and value order must match.
                table.Columns.Add("County", typeof(string));
                table.Columns.Add("Postal Code", typeof(string));
                table.Columns.Add("Order Sub Total", typeof(double));
                table.Columns.Add("Order Tax", typeof(double));
                table.Columns.Add("Tax Percent", typeof(string));
                foreach (Order order in orders)
                    table.Rows.Add(order.County, order.Zip, order.OrderTotal, order.OrderTax, order.TaxPercent);

                string docx = Path.Combine(dir, "taxes.docx");
                // The template is looked up beside the test binaries, so it must be copied into
                // the output's Templates folder.
                string template = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates", "TableTemplate.docx");
                // The whole DataTable replaces the "%Table%" placeholder.
                new WordReportsGenerator().GenerateWordReport(template, docx,
                    new Dictionary<string, ReplacementItem> { { "%Table%", new ReplacementItem { Value = table } } });
                using (WordprocessingDocument document = WordprocessingDocument.Open(docx, false))
                {
                    // Single checks that the template produces exactly one table.
                    W.Table word = document.MainDocumentPart.Document.Body.Descendants<W.Table>().Single();
                    Assert.Contains("Cook County", word.InnerText);
                    // Searching the whole body shows the placeholder was replaced, not merely that
                    // a table was added beside it.
                    Assert.DoesNotContain("%Table%", document.MainDocumentPart.Document.Body.InnerText);
                }
            }
            finally
            {
                // The recursive delete removes all three exported files along with the folder.
                Directory.Delete(dir, true);
            }
        }
    }
}
