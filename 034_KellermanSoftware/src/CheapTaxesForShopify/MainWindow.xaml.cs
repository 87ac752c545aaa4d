/*
 * Main window that builds a sales-tax summary from a Shopify orders CSV export. When the window
 * loads, the license is checked and an embedded ZIP-code table is read into _countiesTable.
 * Choosing a file runs UpdateGridAndTotals. It keeps paid orders inside the chosen date range,
 * sums subtotal and tax per billing ZIP, looks up each ZIP's county, and then sums again per
 * county. The county query is bound to the grid, and the CSV, Word and Excel exports read it back
 * from dataGrid.DataContext. The totals labels are recomputed from the raw file on every load or
 * refresh.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using Microsoft.Win32;
using KellermanSoftware.CheapTaxesForShopify.Commands;
using KellermanSoftware.CsvReports;
using CyreVan;
using KellermanSoftware.Common;
using KellermanSoftware.WordReports;
using System.Globalization;
using KellermanSoftware.ExcelReports;

namespace KellermanSoftware.CheapTaxesForShopify
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private DataTable _countiesTable;
        /// <summary>
        /// The CSV reader, the CSV writer and the two report generators are each built once per
        /// window from the same pair of string arguments.
        /// </summary>
        private readonly CsvReader _csvReader = new CsvReader("Shopify 10101", "CSV_REPORTS_LICENSE_KEY"); 
        private readonly CsvWriter _csvWriter = new CsvWriter("Shopify 10101", "CSV_REPORTS_LICENSE_KEY"); 
        private readonly WordReportsGenerator _wordGenerator = new WordReportsGenerator("Shopify 10101", "WORD_REPORTS_LICENSE_KEY");
        private readonly ExcelReportsGenerator _excelGenerator = new ExcelReportsGenerator("Shopify 10101", "EXCEL_REPORTS_LICENSE_KEY");

        /// <summary>
        /// One grid row, and one row in each export; in county rows, Zip holds every grouped
        /// billing ZIP joined with ", ".
        /// </summary>
        private class Order
        {
            public string County { get; set; }
            public string Zip { get; set; }
            public double OrderTotal { get; set; }
            public double OrderTax { get; set; }
            public string TaxPercent { get; set; }
        }

        public MainWindow()
        {
            InitializeComponent();
            BindCommands();

            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            DateTime today = DateTime.Now;
            // The default range is the most recent complete half-year. In month 7 or later it
            // covers January to June of this year; in months 1 to 6 it covers July to December of
            // the previous year.
            if (today.Month >= 7)
            {
                fromDatePicker.SelectedDate = new DateTime(today.Year, 1, 1);
                toDatePicker.SelectedDate = new DateTime(today.Year, 6, 30);
            }
            else
            {
                fromDatePicker.SelectedDate = new DateTime(today.Year - 1, 7, 1);
                toDatePicker.SelectedDate = new DateTime(today.Year - 1, 12, 31);
            }

            taxableSalesLabel.Content = 0;
            nonTaxableSalesLabel.Content = 0;
            salesLabel.Content = 0;
            totalTaxesCollectedLabel.Content = 0;

            GuiException.ProgramName = Properties.Resources.ProductName;
            
        }

        private void BindCommands()
        {
            CommandsBinder.BindExitCommand(this);
            CommandsBinder.BindAboutCommand(this);
            CommandsBinder.BindRegisterCommand(this);
            CommandsBinder.BindHelpCommand(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The license check comes before the ZIP table is loaded, so CheckLicense can shut the
            // app down before any data is read.
            LicenseManager.CheckLicense(this);

            Assembly assembly = Assembly.GetExecutingAssembly();
            const string resourceName = "KellermanSoftware.CheapTaxesForShopify.zip_code_database_commercial.csv";
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                // _countiesTable must be filled before UpdateGridAndTotals runs, because the
                // county lookup reads its "zip" and "county" columns.
                _countiesTable = _csvReader.CsvStreamToDataTable(stream);
            }

        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var openDialog = new OpenFileDialog {Filter="CSV files (*.csv)|*.csv"};
            bool? result = openDialog.ShowDialog();
            if (result != null && result.Value)
            {
                fileNameLabel.Content = openDialog.FileName;
                // The date pickers, refresh and export controls are enabled only after a file
                // loads successfully, so the exports always find an Order sequence in DataContext.
                bool newGrid = UpdateGridAndTotals();
                if (newGrid)
                {
                    fromDatePicker.IsEnabled = toDatePicker.IsEnabled = refreshButton.IsEnabled = formatsComboBox.IsEnabled = exportButton.IsEnabled = true;
                }
            }

        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any format text other than these three makes the export do nothing.
                switch (formatsComboBox.Text)
                {
                    case "CSV":
                        ExportToCsv();
                        break;
                    case "Word":
                        ExportToWord();
                        break;
                    case "Excel":
                        ExportToExcel();
                        break;
                }
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex, "MainWindow", "ExportButton_Click", null, LicenseManager.License);
            }

        }

        private bool UpdateGridAndTotals()
        {
            try
            {
                if (fileNameLabel.Content != null)
                {
                    var csvFile = _csvReader.CsvFileToDataTable(fileNameLabel.Content.ToString());
                    // All five columns are checked up front because every later query reads them
                    // by name; a file without one of them is rejected with a message, and the grid
                    // is left unchanged.
                    if (!csvFile.Columns.Contains("FinancialStatus") || !csvFile.Columns.Contains("Taxes") ||
                        !csvFile.Columns.Contains("Createdat") || !csvFile.Columns.Contains("BillingZip") || !csvFile.Columns.Contains("Subtotal"))
                    {
                        MessageBoxManager.ShowError(
                            "The chosen CSV file is not an orders export from Shopify. Please see the help file for how to export orders from Shopify.",
                            "Error");
                        return false;
                    }

                    // Rows are kept only when the status is exactly "paid", the tax is above zero
                    // and the creation date falls in range. They are then grouped by raw
                    // BillingZip.
                    var zipTotals = from p in csvFile.AsEnumerable()
                                where p.Field<string>("FinancialStatus") == "paid" &&
                                        Convert.ToDouble(p.Field<string>("Taxes"), CultureInfo.InvariantCulture) > 0 && IsDateWithinRange(p.Field<string>("Createdat"))
                                group p by p.Field<string>("BillingZip") into g
                                select new Order
                                {
                                    // A county is matched on the first five characters of the
                                    // billing ZIP, so "12345-6789" matches table zip "12345". A
                                    // null key, a key shorter than five characters or a ZIP not in
                                    // the table gives a null county.
                                    County =
                                        (from dr in _countiesTable.Rows.Cast<DataRow>()
                                         where g.Key != null && g.Key.Length >= 5 && (string)dr["zip"] == g.Key.Substring(0, 5)
                                         select (string)dr["county"])
                                        .FirstOrDefault(),
                                    Zip = g.Key,
                                    OrderTotal = g.Sum(p => Convert.ToDouble(p.Field<string>("Subtotal"))),
                                    OrderTax = g.Sum(p => Convert.ToDouble(p.Field<string>("Taxes"))),
                                    TaxPercent = FormatTaxPercent(g.Sum(p => Convert.ToDouble(p.Field<string>("Taxes"))),
                                                                  g.Sum(p => Convert.ToDouble(p.Field<string>("Subtotal"))))
                                };

                    // The per-ZIP results are grouped again by county, so all ZIPs without a
                    // county end up together in one group whose key is null.
                    var countyTotals = from p in zipTotals
                                 group p by p.County
                                 into g
                                 select new Order
                                 {
                                     County = g.Key,
                                     Zip = g.Select(p => p.Zip).Aggregate((a, b) => (a + ", " + b)),
                                     OrderTotal = g.Sum(p => p.OrderTotal),
                                     OrderTax = g.Sum(p => p.OrderTax),
                                     TaxPercent = FormatTaxPercent(g.Sum(p => p.OrderTax), g.Sum(p => p.OrderTotal))
                                 };
                    // The grid gets a deferred LINQ query, not a list. Each enumeration, including
                    // each export, re-runs both groupings against the current date pickers.
                    dataGrid.DataContext = countyTotals;

                    var totalTaxable = csvFile.AsEnumerable()
                        .Where(p => p.Field<string>("FinancialStatus") == "paid" &&
                                        Convert.ToDouble(p.Field<string>("Taxes"), CultureInfo.InvariantCulture) > 0 && IsDateWithinRange(p.Field<string>("Createdat")))
                        .Sum(r => Convert.ToDouble(r.Field<string>("Subtotal"), CultureInfo.InvariantCulture));
                    taxableSalesLabel.Content = totalTaxable;

                    var totalNonTaxable = csvFile.AsEnumerable()
                        .Where(p => p.Field<string>("FinancialStatus") == "paid" &&
                                        Convert.ToDouble(p.Field<string>("Taxes"), CultureInfo.InvariantCulture) == 0 && IsDateWithinRange(p.Field<string>("Createdat")))
                        .Sum(r => Convert.ToDouble(r.Field<string>("Subtotal"), CultureInfo.InvariantCulture));
                    nonTaxableSalesLabel.Content = totalNonTaxable;
                    // Total sales is taxable plus non-taxable. Non-taxable counts only paid,
                    // in-range rows whose tax is exactly zero.
                    salesLabel.Content = totalTaxable + totalNonTaxable;


                    // Taxes collected add the Taxes value of every paid, in-range row, whether its
                    // tax is zero or not.
                    var totalTaxes = csvFile.AsEnumerable()
                        .Where(p => p.Field<string>("FinancialStatus") == "paid" && IsDateWithinRange(p.Field<string>("Createdat")))
                        .Sum(r => Convert.ToDouble(r.Field<string>("Taxes"), CultureInfo.InvariantCulture));
                    totalTaxesCollectedLabel.Content = totalTaxes;
                }
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex, "MainWindow", "UpdateGridAndTotals", null, LicenseManager.License);
                return false;
            }

            // True is also returned when no file name is set, even though nothing was computed.
            return true;
        }

        private bool IsDateWithinRange(string date)
        {
            try
            {
                // Createdat must match the exact pattern with seconds and a UTC offset. Only the
                // date part is compared, so the range is inclusive of both whole end days.
                DateTime d = DateTime.ParseExact(date, "yyyy-MM-dd HH:mm:ss zzzz", CultureInfo.InvariantCulture).Date;
                // SelectedDate is nullable; if either picker is cleared, the lifted comparison is
                // false and every row falls outside the range.
                return d >= fromDatePicker.SelectedDate && d <= toDatePicker.SelectedDate;
            }
            catch (Exception)
            {
                // Any parse failure is rethrown with the bad value in the message.
                // UpdateGridAndTotals then catches it and reports it through GuiException.
                throw new Exception("Could not parse date for Column Createdat. The date that could not be parsed was: " + date);
            }
        }

        private string FormatTaxPercent(double orderTax, double orderTotal)
        {
            // A zero subtotal returns "0%" instead of dividing by zero.
            if (orderTotal == 0)
            {
                return "0%";
            }

            // P2 multiplies by 100 and keeps two decimals: tax 7.5 on a subtotal of 100 gives
            // 0.075, shown as 7.50 percent.
            return string.Format("{0:P2}", (orderTax/orderTotal));
        }
        
        private void ExportToCsv()
        {
            var sFile = new SaveFileDialog { DefaultExt = ".csv", Filter = "Csv Files (*.csv)|*.csv" };
            bool? result = sFile.ShowDialog();
            if (result != null && result.Value)
            {
                // The cast relies on DataContext holding the Order query that UpdateGridAndTotals
                // set, which the export button's enabled state ensures.
                _csvWriter.ClassListToCsvFile((IEnumerable<Order>)dataGrid.DataContext, sFile.FileName);
            }
        }

        private void ExportToWord()
        {
            var sFile = new SaveFileDialog { Filter = "Word 2007-2013 Documents (*.docx)|*.docx" };
            bool? result = sFile.ShowDialog();
            if (result != null && result.Value)
            {
                // The Word template takes a DataTable, so the Order rows are copied into columns
                // with display names in the same order as the Order properties.
                DataTable tableTable = new DataTable();
                tableTable.Columns.Add("County", typeof(string));
                tableTable.Columns.Add("Postal Code", typeof(string));
                tableTable.Columns.Add("Order Sub Total", typeof(double));
                tableTable.Columns.Add("Order Tax", typeof(double));
                tableTable.Columns.Add("Tax Percent", typeof(string));

                foreach (Order current in (IEnumerable<Order>)dataGrid.DataContext)
                {
                    tableTable.Rows.Add(new object[] { current.County, current.Zip, current.OrderTotal, current.OrderTax, current.TaxPercent });
                }
 
                // The %Table% placeholder in the template is replaced with the whole table.
                var tableReplacements = new Dictionary<string, ReplacementItem>{
                                                                                    {"%Table%", new ReplacementItem {Value = tableTable}}
                                                                                };

                // The template is read from a Templates folder beside the running program, not
                // from the folder of the chosen output file.
                string reportDefinition = Path.Combine(FileUtil.GetCurrentDirectory(), "Templates", "TableTemplate.docx");
                _wordGenerator.GenerateWordReport(reportDefinition, sFile.FileName, tableReplacements);

            }
        }

        private void ExportToExcel()
        {
            var sFile = new SaveFileDialog { Filter = "Excel Files (*.xlsx)|*.xlsx" };
            bool? result = sFile.ShowDialog();
            if (result != null && result.Value)
            {
                // "Orders" names the worksheet; the columns come from the Order properties.
                _excelGenerator.GenerateFromClassList((IEnumerable<Order>)dataGrid.DataContext, "Orders", sFile.FileName);
            }
        }
            
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // The result is ignored because the controls are already enabled; a failed refresh
            // leaves the previous grid and totals in place.
            UpdateGridAndTotals();
        }

    }
}
