/*
 * Runs the order-report jobs without their window. LoadOrders writes the sample orders CSV into a
 * per-test temporary folder, reads it into a DataTable and hands it to an OrdersManager; the
 * filter, report and export tests all work on that manager's table. AllFilters builds a filter set
 * that lets every sample order through, and each test narrows one field of it to trace which order
 * numbers pass. The report tests check sums worked out by hand from the five sample rows. The
 * export test writes one report to CSV, Excel and Word and reads each file back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;
using KellermanSoftware.CheapReportsForShopify;
using KellermanSoftware.CheapReportsForShopify.Reports;
using KellermanSoftware.CsvReports;
using KellermanSoftware.ExcelReports;
using KellermanSoftware.WordReports;
using OfficeOpenXml;
using TortaliaSoftware.CsvReports;
using Xunit;

namespace Tests.Shopify
{
    /// <summary>
    /// Cheap Reports for Shopify (033): the main window is WPF and can't open here, so its jobs run
    /// headless through the same calls it makes: CsvReader into OrdersManager, the filters, the
    /// report classes and the CSV/Excel/Word exports.
    /// </summary>
    public class CheapReportsTests : IDisposable
    {
        // Shopify's orders export: one row per line item; later line items of an order leave the
        // order columns empty.
        internal const string OrdersCsv =
            "Name,Email,Financial Status,Paid at,Fulfillment Status,Created at,Subtotal,Taxes,Total,Discount Code,Discount Amount,Shipping Method,Payment Method,Lineitem name,Lineitem price,Lineitem sku,Billing Zip,Billing Province,Billing Country,Shipping Province\n" +
            "#1001,ann@example.com,paid,2023-01-05 12:00:00 -0500,fulfilled,2022-03-10 12:00:00 -0500,100.00,7.00,107.00,SAVE10,10.00,Ground,Stripe,NET Mug - Large,60.00,MUG-L,90210,CA,US,CA\n" +
            "#1001,,,,,,,,,,,,,Poster,40.00,POS-1,,,,\n" +
            "#1002,bob@example.com,pending,,unfulfilled,2022-07-04 12:00:00 -0500,50.00,0.00,50.00,,0.00,Express,PayPal,Poster,50.00,POS-1,10001,NY,US,NY\n" +
            "#1003,ann@example.com,paid,2023-03-20 12:00:00 -0500,fulfilled,2023-03-20 12:00:00 -0500,80.00,5.60,85.60,,0.00,Ground,Stripe,NET Mug - Small,80.00,MUG-S,90210,CA,US,CA\n" +
            "#1004,test@example.com,paid,2023-05-02 12:00:00 -0500,fulfilled,2023-05-02 12:00:00 -0500,20.00,0.00,20.00,,0.00,Ground,Stripe,Poster,20.00,POS-1,M5V,ON,CA,ON\n";

        /// <summary>
        /// A new folder name per class instance; xUnit creates an instance for each test, so each
        /// test writes into its own folder, and Dispose removes it with everything in it.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "shopify-" + Guid.NewGuid().ToString("N"));

        public CheapReportsTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private string Write(string name, string text)
        {
            string path = Path.Combine(_dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        private OrdersManager LoadOrders()
        {
            // Each call writes and reads the file afresh, so every manager starts from untouched
            // rows; the first test shows what assigning OrderTable does: product names come back
            // fixed, and a table that isn't an orders export throws.
            return new OrdersManager { OrderTable = new CsvReader().CsvFileToDataTable(Write("orders.csv", OrdersCsv)) };
        }

        private static OrderFilters AllFilters()
        {
            // The date range brackets every sample order and "All" leaves a field unfiltered, so
            // these filters return all five line items; tests copy this set and change one field.
            return new OrderFilters
            {
                DateType = "Created at", StartDate = new DateTime(2000, 1, 1), EndDate = new DateTime(2100, 1, 1),
                FinancialStatus = "All", FulfillmentStatus = "All", DiscountCode = "All", ShippingMethod = "All",
                Product = "All", Sku = "All", PaymentMethod = "All", ShipmentState = "All"
            };
        }

        [Fact]
        public void LoadOrders_FixesProductNames_AndRejectsAFileThatIsNoOrdersExport()
        {
            OrdersManager manager = LoadOrders();
            // The CSV holds NET Mug - Large; the loaded row has the dot in front, and the header
            // Lineitem name comes back as the column Lineitemname.
            Assert.Equal(".NET Mug - Large", manager.OrderTable.Rows[0]["Lineitemname"]);

            DateTime date;
            string number;
            manager.GetFirstOrderInfo(out date, out number);
            Assert.Equal("#1001", number);
            manager.GetLastOrderInfo(out date, out number);
            // First and last are #1001 and #1004, and the last date is the one #1004 carries.
            Assert.Equal("#1004", number);
            Assert.Equal(new DateTime(2023, 5, 2), date.Date);

            DataTable other = new CsvReader().CsvFileToDataTable(Write("other.csv", "Name,Total\n#1,5\n"));
            // A table with only Name and Total is refused with an ApplicationException, and the
            // row count after it shows the manager kept its five earlier rows rather than the
            // rejected ones.
            var ex = Assert.Throws<ApplicationException>(() => manager.OrderTable = other);
            Assert.Contains("not an orders export", ex.Message);
            Assert.Equal(5, manager.OrderTable.Rows.Count);
        }

        [Fact]
        public void FilterLists_StartWithAll_AndHoldEachValueOnce()
        {
            OrdersManager manager = LoadOrders();
            // Each list starts with All and then holds each non-empty value once: the blank status
            // and discount of #1001's second line item add nothing, and both mug sizes fold into
            // the one product .NET Mug.
            Assert.Equal(new[] { "All", "paid", "pending" }, manager.GetFinancialStatuses());
            Assert.Equal(new[] { "All", "SAVE10" }, manager.GetDiscountCodes());
            Assert.Equal(new[] { "All", ".NET Mug", "Poster" }, manager.GetProducts());
            Assert.Equal(new[] { "All", "CA", "NY", "ON" }, manager.GetShipmentStates());
        }

        [Fact]
        public void GetFilteredData_AppliesEachFilter_AndFillsLineItemsFromTheirOrder()
        {
            OrdersManager manager = LoadOrders();

            DataTable all = manager.GetFilteredData(AllFilters());
            // One row per CSV line item, so #1001 appears twice.
            Assert.Equal(5, all.Rows.Count);
            // the second line item of #1001 takes the order's e-mail and status
            Assert.Equal("ann@example.com", all.Rows[1]["Email"]);

            OrderFilters paid = AllFilters();
            paid.FinancialStatus = "paid";
            // Only #1002 is pending, so the paid filter drops just its row.
            Assert.DoesNotContain("#1002", manager.GetFilteredData(paid).Rows.Cast<DataRow>().Select(r => r["Name"]));

            OrderFilters dates = AllFilters();
            // From 2023 on by creation date only #1003 and #1004 remain; #1001 was created in
            // March 2022 and #1002 in July 2022.
            dates.StartDate = new DateTime(2023, 1, 1);
            Assert.Equal(new object[] { "#1003", "#1004" }, manager.GetFilteredData(dates).Rows.Cast<DataRow>().Select(r => r["Name"]).ToArray());
            dates.DateType = "Paid at";   // #1001 was paid in 2023, #1002 not at all
            // The second row of #1001 has no Paid at of its own in the CSV, yet it passes, so it
            // is judged by its order's date.
            Assert.Equal(new object[] { "#1001", "#1001", "#1003", "#1004" }, manager.GetFilteredData(dates).Rows.Cast<DataRow>().Select(r => r["Name"]).ToArray());

            OrderFilters product = AllFilters();
            product.Product = ".NET Mug";
            // Both mug sizes count as .NET Mug: the Large line of #1001 and the Small line of
            // #1003.
            Assert.Equal(new object[] { "#1001", "#1003" }, manager.GetFilteredData(product).Rows.Cast<DataRow>().Select(r => r["Name"]).ToArray());
            // on a fresh load, #1001's Poster line item keeps the order's date although its first line item is filtered out
            product.Product = "Poster";
            // LoadOrders gives a manager no earlier GetFilteredData call has worked on, so the
            // #1001 row passes only if its fill from the order happens within this one call, even
            // with the order's first row filtered out.
            Assert.Equal(new object[] { "#1001", "#1002", "#1004" }, LoadOrders().GetFilteredData(product).Rows.Cast<DataRow>().Select(r => r["Name"]).ToArray());

            OrderFilters discount = AllFilters();
            discount.DiscountCode = "SAVE10";
            // Only #1001 used SAVE10, and both its line items pass because the second takes the
            // order's discount code.
            Assert.Equal(2, manager.GetFilteredData(discount).Rows.Count);

            OrderFilters state = AllFilters();
            state.ShipmentState = "NY";
            state.ShippingMethod = "Express";
            state.PaymentMethod = "PayPal";
            state.Sku = "POS-1";
            // Every set field must match at once; together they match #1002 alone, and Single
            // fails on zero or several rows.
            Assert.Equal("#1002", manager.GetFilteredData(state).Rows.Cast<DataRow>().Single()["Name"]);

            OrderFilters ignore = AllFilters();
            ignore.IgnoreEmailsAndOrderNumbers = new IgnoreOrdersManager(Path.Combine(_dir, "ignore.txt"))
                .GetIgnoreEmailsAndOrderNumbers("test@example.com\r\n #1002 ,");
            Assert.Equal(new object[] { "#1001", "#1001", "#1003" }, manager.GetFilteredData(ignore).Rows.Cast<DataRow>().Select(r => r["Name"]).ToArray());
        }

        [Fact]
        public void IgnoreOrders_AreKeptBetweenSessions()
        {
            string file = Path.Combine(_dir, "sub", "IgnoreOrders.txt");
            // Neither the file nor its sub folder exists yet, and loading then gives an empty
            // string; a new manager for each step shows the saved text comes back from disk, not
            // from memory.
            Assert.Equal(string.Empty, new IgnoreOrdersManager(file).LoadIgnoreOrders());
            new IgnoreOrdersManager(file).SaveIgnoreOrders("test@example.com\n#1002");
            Assert.Equal("test@example.com\n#1002", new IgnoreOrdersManager(file).LoadIgnoreOrders());
        }

        private DataTable Sorted(DataTable table)
        {
            // Copies the rows in the order of the table's default view, so a sort or row filter
            // the report set on that view applies to the rows the tests index by position.
            return table.DefaultView.ToTable();
        }

        [Fact]
        public void MonthYearReport_SumsOrderTotalsPerMonthAndYear_InCalendarOrder()
        {
            // One row per month with an order: #1001 (107.00) and #1003 (85.60) were created in
            // March, #1004 in May and #1002 in July; March sums 107.00 + 85.60 = 192.60, so
            // #1001's two line items add its total only once.
            DataTable report = Sorted(new MonthYearReport().Build(LoadOrders().GetFilteredData(AllFilters())));
            Assert.Equal(new[] { "March", "May", "July" }, report.Rows.Cast<DataRow>().Select(r => (string)r["Month"]).ToArray());
            Assert.Equal(107.00m, report.Rows[0]["2022"]);
            Assert.Equal(85.60m, report.Rows[0]["2023"]);
            Assert.Equal(192.60m, report.Rows[0]["Total"]);
        }

        [Fact]
        public void ProductYearReport_SumsLineItemsPerProductAndYear()
        {
            DataTable report = new ProductYearReport().Build(LoadOrders().GetFilteredData(AllFilters()));
            DataRow mug = report.Select("Product = '.NET Mug'").Single();
            // The 2022 mug value of 50 matches #1001's Large line at 60 less that order's 10
            // discount; 2023 adds #1003's Small line at 80, so the total is 130.
            Assert.Equal(50m, mug["2022"]);
            Assert.Equal(80m, mug["2023"]);
            Assert.Equal(130m, mug["Total"]);
        }

        [Fact]
        public void SalesTotalsByCustomerReport_CountsOrdersAndTotalsPerCustomer()
        {
            // Ann has three line items but two orders, #1001 at 107.00 and #1003 at 85.60, giving
            // 192.60; her latest order is #1003.
            DataTable report = Sorted(new SalesTotalsByCustomerReport().Build(LoadOrders().GetFilteredData(AllFilters())));
            DataRow ann = report.Rows[0];
            Assert.Equal("ann@example.com", ann["Customer"]);
            Assert.Equal(2, ann["Orders"]);
            Assert.Equal(192.60m, ann["Total"]);
            Assert.Equal(new DateTime(2023, 3, 20), ((DateTime)ann["Last Order"]).Date);
        }

        [Fact]
        public void SummaryYearReport_CountsNewCustomersAgainstTheWholeFile()
        {
            OrdersManager manager = LoadOrders();
            OrderFilters in2023 = AllFilters();
            in2023.StartDate = new DateTime(2023, 1, 1);

            DataRow year = new SummaryYearReport().Build(manager.GetFilteredData(in2023), manager.OrderTable).Rows.Cast<DataRow>().Single();
            Assert.Equal(2023, year["Year"]);
            Assert.Equal(2, year["Orders"]);
            Assert.Equal(2, year["Customers"]);
            Assert.Equal(1, year["New Customers"]);   // ann ordered in 2022 already
            Assert.Equal(105.60m, year["Sales"]);
            Assert.Equal(5.60m, year["Taxes"]);
            Assert.Equal(52.80m, year["Average Order"]);
        }

        [Fact]
        public void SalesByCountryStateAndZip_CountEachOrderOnce()
        {
            DataTable data = LoadOrders().GetFilteredData(AllFilters());
            // #1001's two line items (60 + 40) less its discount (10) count once: 90, plus #1003's 80
            Assert.Equal(220m, new SalesByCountryReport().Build(data).Select("Country = 'US'").Single()["Total"]);
            // CA holds #1001's 90 and #1003's 80; #1002 is in NY and #1004 in ON, so neither adds
            // here, and the zip 90210 covers the same two orders.
            Assert.Equal(170m, new SalesByStateReport().Build(data).Select("State = 'CA'").Single()["Total"]);
            // The first column is compared as text, so the match holds whatever type the zip
            // values were read as.
            Assert.Equal(170m, new SalesByZipReport().Build(data).Rows.Cast<DataRow>().Single(r => r[0].ToString() == "90210")["Total"]);
        }

        [Fact]
        public void Exports_WriteCsvExcelAndWordFromAReport()
        {
            DataTable report = new SalesByStateReport().Build(LoadOrders().GetFilteredData(AllFilters()));

            string csv = Path.Combine(_dir, "report.csv");
            new CsvWriter().DataTableToCsvFile(report, csv);
            Assert.Contains("CA", File.ReadAllText(csv));

            string xlsx = Path.Combine(_dir, "report.xlsx");
            // The worksheet takes the name given here, and its first row holds the column
            // headings, State first.
            new ExcelReportsGenerator().GenerateFromDataTable(report, "Orders", xlsx);
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
                Assert.Equal("State", package.Workbook.Worksheets["Orders"].Cells[1, 1].Text);

            string docx = Path.Combine(_dir, "report.docx");
            // The template is looked up in a Templates folder beside the test assembly's output.
            string template = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates", "Blue Template.docx");
            // Each placeholder key is replaced by its Value: the text for %ReportName% and the
            // DataTable for %Table%, which must come out as the document's one Word table.
            new WordReportsGenerator().GenerateWordReport(template, docx, new Dictionary<string, ReplacementItem>
            {
                { "%ReportName%", new ReplacementItem { Value = "Sales By State" } },
                { "%Table%", new ReplacementItem { Value = report } }
            });
            using (WordprocessingDocument document = WordprocessingDocument.Open(docx, false))
            {
                W.Body body = document.MainDocumentPart.Document.Body;
                Assert.Equal("Sales By State", body.Elements<W.Paragraph>().First().InnerText);
                Assert.Contains("CA", body.Descendants<W.Table>().Single().InnerText);
            }
        }

        [Fact]
        public void License_RunsATrialForTheProduct()
        {
            Assert.Equal("Trial version", LicenseManager.GetLicenseInfo());
        }
    }
}
