/*
 * Main window of a desktop tool that loads an orders CSV export, filters the orders and shows one
 * of several summary reports in a grid, which can then be exported to CSV, Excel or Word. Loading
 * a file (SetFilename) fills the order manager's table, refills the bound filter lists, resets the
 * filters and records the first and last order dates. Running or exporting goes through
 * UpdateGrid, which builds an OrderFilters from the controls, filters the data and binds the
 * chosen report to the grid. The export methods then copy the grid's DataView into a DataTable and
 * hand it to the matching writer.
 */
using KellermanSoftware.CheapReportsForShopify.Reports;
using KellermanSoftware.Common;
using KellermanSoftware.CsvReports;
using KellermanSoftware.ExcelReports;
using KellermanSoftware.WordReports;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using KellermanSoftware.CheapReportsForShopify.Commands;
using CyreVan;

namespace KellermanSoftware.CheapReportsForShopify
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Properties

        /// <summary>
        /// Reader and writer for CSV; each export and load goes through these single instances for
        /// the life of the window.
        /// </summary>
        private CsvReader _csvReader = new CsvReader("LICENSE_USER_NAME", "CSV_LICENSE_KEY");
        private CsvWriter _csvWriter= new CsvWriter("LICENSE_USER_NAME", "CSV_LICENSE_KEY");
        private WordReportsGenerator _wordGenerator = new WordReportsGenerator("LICENSE_USER_NAME", "WORD_LICENSE_KEY");
        private ExcelReportsGenerator _excelGenerator = new ExcelReportsGenerator("LICENSE_USER_NAME", "EXCEL_LICENSE_KEY");
        /// <summary>
        /// Holds the loaded order table and does the filtering and lookups of distinct values; it
        /// is empty until SetFilename succeeds.
        /// </summary>
        private OrdersManager _ordersManager = new OrdersManager();
        /// <summary>
        /// Ends up pointing at the per-version key under HKCU\Software after the constructor runs;
        /// it stores the last opened file under the value "filename".
        /// </summary>
        private RegistryKey _registryKey;
        /// <summary>
        /// Loads and saves the text of the ignore box, and parses that text into the list of emails
        /// and order numbers to skip.
        /// </summary>
        private IgnoreOrdersManager _ignoreOrdersManager = new IgnoreOrdersManager();

        /// <summary>
        /// Dates of the first and last order in the loaded file, kept so the reset button can
        /// restore the date pickers.
        /// </summary>
        private DateTime _firstOrderDate;
        private DateTime _lastOrderDate;

        /// <summary>
        /// Lists shown in the filter combo boxes; they are refilled in place by SetFilename, so the
        /// same instances stay bound.
        /// </summary>
        public ObservableCollection<string> FinancialStatuses { get; private set; }
        public ObservableCollection<string> Fulfillments { get; private set; }
        public ObservableCollection<string> DiscountCodes { get; private set; }
        public ObservableCollection<string> ShippingMethods { get; private set; }
        public ObservableCollection<string> Products { get; private set; }
        public ObservableCollection<string> SKUs { get; private set; }
        public ObservableCollection<string> PaymentMethods { get; private set; }
        public ObservableCollection<string> ShipmentStates { get; private set; }

        #endregion

        #region Construction

        /// <summary>
        /// Builds the window, creates the bound lists and opens or creates the registry key for
        /// this product and version.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // The collections are created before DataContext is set to this window, so the
            // bindings find them when they first resolve.
            FinancialStatuses = new ObservableCollection<string>();
            Fulfillments = new ObservableCollection<string>();
            DiscountCodes = new ObservableCollection<string>();
            ShippingMethods = new ObservableCollection<string>();
            Products = new ObservableCollection<string>();
            SKUs = new ObservableCollection<string>();
            PaymentMethods = new ObservableCollection<string>();
            ShipmentStates = new ObservableCollection<string>();

            DataContext = this;

            BindCommands();

            // Forces US culture on the UI thread, so the "g" date strings and the currency format
            // in the grid follow US conventions whatever the system culture is.
            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");

            GuiException.ProgramName = Properties.Resources.ProductName;

            // Registry
            _registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software", true);
            // CreateSubKey does nothing harmful if the key exists, so the chain of
            // create-then-open works on first and later runs alike; the result is
            // Software\ProductName\ProductVersion opened for writing.
            _registryKey.CreateSubKey(Properties.Resources.ProductName);
            _registryKey = _registryKey.OpenSubKey(Properties.Resources.ProductName, true);
            _registryKey.CreateSubKey(Properties.Resources.ProductVersion);
            _registryKey = _registryKey.OpenSubKey(Properties.Resources.ProductVersion, true);
        }

        #endregion

        #region Events

        /// <summary>
        /// Attaches the shared exit, about, register and help commands to this window.
        /// </summary>
        private void BindCommands()
        {
            CommandsBinder.BindExitCommand(this);
            CommandsBinder.BindAboutCommand(this);
            CommandsBinder.BindRegisterCommand(this);
            CommandsBinder.BindHelpCommand(this);
        }
        
        /// <summary>
        /// After the license check, reopens the last file recorded in the registry and restores the
        /// saved ignore list.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LicenseManager.CheckLicense(this);

            object registryValue = _registryKey.GetValue("filename");

            if (registryValue != null)
            {
                // Passes false so a file read back from the registry is not written back to it
                // again.
                SetFilename(registryValue.ToString(),false);
            }

            ignoreTestOrdersTextBox.Text = _ignoreOrdersManager.LoadIgnoreOrders();
        }

        /// <summary>
        /// Saves whatever is in the ignore box when the window closes, so edits persist between
        /// runs.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            _ignoreOrdersManager.SaveIgnoreOrders(ignoreTestOrdersTextBox.Text);            
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "CSV files (*.csv)|*.csv";

            if (dialog.ShowDialog() == true)
            {
                // Passes true so a file picked by the user becomes the one reopened on the next
                // start.
                SetFilename(dialog.FileName,true);
            }
        }

        /// <summary>
        /// Rebuilds the grid from the current filters first, so the export always matches the
        /// controls and not an older run.
        /// </summary>
        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            //Run latest version
            UpdateGrid();

            // UpdateGrid handles its own errors and returns false, so this check is what stops an
            // export when no report was ever bound.
            if (dataGrid.ItemsSource == null) return;

            try
            {
                // Index 0 is CSV, 1 is Excel and 2 to 6 are Word exports with different templates;
                // any other index exports nothing.
                switch (formatsComboBox.SelectedIndex)
                {
                    case 0:
                        ExportToCsv();
                        break;
                    case 1:
                        ExportToExcel();
                        break;
                    case 2:
                        ExportToWord(@"Blue Template.docx");
                        break;
                    case 3:
                        ExportToWord(@"Gold Template.docx");
                        break;
                    case 4:
                        ExportToWord(@"Green Template.docx");
                        break;
                    case 5:
                        ExportToWord(@"Purple Template.docx");
                        break;
                    case 6:
                        ExportToWord(@"Red Template.docx");
                        break;                    
                }
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex,null, null, null, LicenseManager.License);
            }            
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Loads a CSV file and sets up the window for it; on a read error it shows the message and
        /// returns false, leaving the labels, registry and lists unchanged.
        /// </summary>
        private bool SetFilename(string filename,bool needsToSave)
        {
            //Load the CSV file
            try
            {
                _ordersManager.OrderTable = _csvReader.CsvFileToDataTable(filename);
            }
            catch(Exception ex)
            {
                MessageBoxManager.ShowError(ex.Message, "Error");
                return false;
            }

            fileNameLabel.Content = filename;
            // Shows the file's last write time in the short "g" pattern, e.g. "3/5/2024 2:07 PM"
            // under US culture.
            lastModifiedLabel.Content = File.GetLastWriteTime(filename).ToString("g");

            if (needsToSave)
            {                
                _registryKey.SetValue("filename", filename, RegistryValueKind.String);
            }

            //Can run reports now
            EnableControls(true);

            // Each list is cleared and refilled rather than replaced, so the ObservableCollection
            // change events update the bound combo boxes.
            FinancialStatuses.Clear();
            _ordersManager.GetFinancialStatuses().ForEach(status => FinancialStatuses.Add(status));

            Fulfillments.Clear();
            _ordersManager.GetFulfillmentStatuses().ForEach(fulfillment => Fulfillments.Add(fulfillment));

            DiscountCodes.Clear();
            _ordersManager.GetDiscountCodes().ForEach(code => DiscountCodes.Add(code));

            ShippingMethods.Clear();
            _ordersManager.GetShippingMethods().ForEach(method => ShippingMethods.Add(method));

            SKUs.Clear();
            _ordersManager.GetSKUs().ForEach(sku => SKUs.Add(sku));

            PaymentMethods.Clear();
            _ordersManager.GetPaymentMethods().ForEach(payment => PaymentMethods.Add(payment));

            ShipmentStates.Clear();
            _ordersManager.GetShipmentStates().ForEach(shipment => ShipmentStates.Add(shipment));

            Products.Clear();
            _ordersManager.GetProducts().ForEach(product => Products.Add(product));

            // Runs after the lists are refilled so the selected indexes apply to the new items.
            ResetFilters();

            //Update date range
            string firstOrderId;
            // The first and last order dates set both the picker defaults and the labels, and are
            // cached for the reset button.
            _ordersManager.GetFirstOrderInfo(out _firstOrderDate, out firstOrderId);
            this.fromDatePicker.SelectedDate = _firstOrderDate;
            this.firstOrderDateLabel.Content = _firstOrderDate.ToString("g") + " (Order # " + firstOrderId + ")";

            string lastOrderId;
            _ordersManager.GetLastOrderInfo(out _lastOrderDate, out lastOrderId);
            this.toDatePicker.SelectedDate = _lastOrderDate;
            this.lastOrderDateLabel.Content = _lastOrderDate.ToString("g") + " (Order # " + lastOrderId + ")";

            return true;
        }

        /// <summary>
        /// Sets IsEnabled on every report and filter control in one chained assignment; all of them
        /// get the same value.
        /// </summary>
        private void EnableControls(bool isEnabled)
        {
            this.exportButton.IsEnabled =
            this.formatsComboBox.IsEnabled =
            this.fromDatePicker.IsEnabled =
            this.toDatePicker.IsEnabled =
            this.runButton.IsEnabled =
            this.resetButton.IsEnabled =
            this.dateTypeComboBox.IsEnabled =
            this.financialComboBox.IsEnabled =
            this.fulfillmentComboBox.IsEnabled =
            this.discountComboBox.IsEnabled =
            this.shippingMethodComboBox.IsEnabled =
            this.productComboBox.IsEnabled =
            this.skuComboBox.IsEnabled =
            this.paymentComboBox.IsEnabled =
            this.shipmentStateComBoBox.IsEnabled =
            this.aboveDatesRadioButton.IsEnabled =
            this.thisMonthRadioButton.IsEnabled =
            this.lastMonthRadioButton.IsEnabled =
            this.thisWeekRadioButton.IsEnabled =
            this.lastWeekRadioButton.IsEnabled =
            this.todayRadioButton.IsEnabled =
            this.yesterdayRadioButton.IsEnabled =
            this.thisQuarterRadioButton.IsEnabled =
            this.lastQuarterRadioButton.IsEnabled =
            this.thisYearRadioButton.IsEnabled =
            this.lastYearRadioButton.IsEnabled =
            this.reportNameComboBox.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Puts each filter combo back to a fixed index: the financial filter to index 1 and the
        /// others to index 0.
        /// </summary>
        private void ResetFilters()
        {
            this.financialComboBox.SelectedIndex = 1;
            this.fulfillmentComboBox.SelectedIndex = 0;
            this.discountComboBox.SelectedIndex = 0;
            this.shippingMethodComboBox.SelectedIndex = 0;
            this.productComboBox.SelectedIndex = 0;
            this.skuComboBox.SelectedIndex = 0;
            this.paymentComboBox.SelectedIndex = 0;
            this.shipmentStateComBoBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Turns the selected date option into a start and end date; the quick options ignore the
        /// pickers and the last branch uses them.
        /// </summary>
        private void GetDates(out DateTime minDate, out DateTime maxDate)
        {
            if (todayRadioButton.IsChecked == true)
            {
                // Today and yesterday give a single day, with both ends set to the same moment of
                // DateTime.Now.
                maxDate = minDate = DateTime.Now;
            }
            else if (yesterdayRadioButton.IsChecked == true)
            {
                maxDate = minDate = DateTime.Now.AddDays(-1);
            }
            else if (thisWeekRadioButton.IsChecked == true)
            {
                minDate = DateTime.Now.StartOfWeek(DayOfWeek.Monday);
                // The week range ends on the Sunday, six days after the start. Month,
                // quarter and year ranges likewise end on their last day.
                maxDate = minDate.AddDays(6);
            }
            else if (lastWeekRadioButton.IsChecked == true)
            {
                // Last week starts seven days before this week's Monday.
                minDate = DateTime.Now.StartOfWeek(DayOfWeek.Monday).AddDays(-7);
                maxDate = minDate.AddDays(6);
            }
            else if (thisMonthRadioButton.IsChecked == true)
            {
                minDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                // First of next month minus one day gives the last day of this month, e.g. 1 Feb
                // to 29 Feb in a leap year.
                maxDate = minDate.AddMonths(1).AddDays(-1);
            }
            else if (lastMonthRadioButton.IsChecked == true)
            {
                DateTime date = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                // Stepping back one month from the first of this month also crosses the year, e.g.
                // in January it gives 1 December of the year before.
                minDate = date.AddMonths(-1);
                maxDate = minDate.AddMonths(1).AddDays(-1);
            }
            else if (thisQuarterRadioButton.IsChecked == true)
            {
                // Integer division maps months to quarters, e.g. August: (8 - 1) / 3 + 1 = 3, so
                // the range is 1 July to 30 September.
                int quarterNumber = (((DateTime.Now.Month - 1) / 3) + 1);
                minDate = new DateTime(DateTime.Now.Year, ((quarterNumber - 1) * 3) + 1, 1);
                maxDate = minDate.AddMonths(3).AddDays(-1);
            }
            else if (lastQuarterRadioButton.IsChecked == true)
            {
                int quarterNumber = (((DateTime.Now.Month - 1) / 3) + 1);                    
                DateTime date = new DateTime(DateTime.Now.Year, ((quarterNumber - 1) * 3) + 1, 1);
                // Three months before this quarter's start, e.g. in February: 1 January minus 3
                // months is 1 October of last year, ending 31 December.
                minDate = date.AddMonths(-3);
                maxDate = minDate.AddMonths(3).AddDays(-1);
            }
            else if (thisYearRadioButton.IsChecked == true)
            {
                minDate = new DateTime(DateTime.Now.Year, 1, 1);
                maxDate = minDate.AddYears(1).AddDays(-1);
            }
            else if (lastYearRadioButton.IsChecked == true)
            {
                DateTime date = new DateTime(DateTime.Now.Year, 1, 1);
                minDate = date.AddYears(-1);
                maxDate = minDate.AddYears(1).AddDays(-1);
            }
            else
            {
                // Casting the nullable SelectedDate throws if a picker is empty; the exception
                // reaches the catch in UpdateGrid.
                minDate = (DateTime)this.fromDatePicker.SelectedDate;
                maxDate = (DateTime)this.toDatePicker.SelectedDate;
            }
        }

        /// <summary>
        /// Filters the orders and binds the chosen report to the grid; returns false after showing
        /// the error if anything throws.
        /// </summary>
        private bool UpdateGrid()
        {
            try
            {
                //Get the filtered data
                var data = _ordersManager.GetFilteredData(GetOrderFilters());

                // Columns share the width equally by default; only the customer report switches to
                // auto width below.
                this.dataGrid.ColumnWidth = new DataGridLength(1, DataGridLengthUnitType.Star);

                //Build the correct report
                switch (this.reportNameComboBox.SelectedIndex)
                {
                    // Each case builds a new report object from the filtered data; an unlisted
                    // index leaves the grid's previous report in place.
                    case 0: //Month Year Report
                        MonthYearReport monthYearReport = new MonthYearReport();
                        this.dataGrid.DataContext = monthYearReport.Build(data);
                        break;
                    case 1: //Sales By Product Year Report
                        ProductYearReport productYearReport = new ProductYearReport();
                        this.dataGrid.DataContext = productYearReport.Build(data);
                        break;
                    case 2: //Sales By Customer
                        SalesTotalsByCustomerReport salesTotalsByCustomerReport = new SalesTotalsByCustomerReport();
                        this.dataGrid.ColumnWidth = DataGridLength.Auto;
                        this.dataGrid.DataContext = salesTotalsByCustomerReport.Build(data);
                        break;
                    case 3: //Summary Year Report
                        SummaryYearReport summaryYearReport = new SummaryYearReport();
                        // The summary report also receives the whole unfiltered order table along
                        // with the filtered data.
                        this.dataGrid.DataContext = summaryYearReport.Build(data,_ordersManager.OrderTable);
                        break;
                    case 4: //Sales By Country
                        SalesByCountryReport salesByCountryReport = new SalesByCountryReport();
                        this.dataGrid.DataContext = salesByCountryReport.Build(data);
                        break;
                    case 5: //Sales By State
                        SalesByStateReport salesByStateReport = new SalesByStateReport();
                        this.dataGrid.DataContext = salesByStateReport.Build(data);
                        break;
                    case 6: //Sales By Zip
                        SalesByZipReport salesByZipReport = new SalesByZipReport();
                        this.dataGrid.DataContext = salesByZipReport.Build(data);
                        break;                   
                }
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex, null, null, null, LicenseManager.License);
                return false;
            }            
            return true;
        }

        /// <summary>
        /// Reads each filter from the combo box Text, so the value is whatever the box shows, not a
        /// selected object.
        /// </summary>
        private OrderFilters GetOrderFilters()
        {
            DateTime startDate;
            DateTime endDate;

            GetDates(out startDate, out endDate);

            OrderFilters orderFilters = new OrderFilters()
            {
                DateType = this.dateTypeComboBox.Text,
                StartDate = startDate,
                EndDate = endDate,
                FinancialStatus = this.financialComboBox.Text,
                FulfillmentStatus = this.fulfillmentComboBox.Text,
                DiscountCode = this.discountComboBox.Text,
                ShippingMethod = this.shippingMethodComboBox.Text,
                Product = this.productComboBox.Text,
                Sku = this.skuComboBox.Text,
                PaymentMethod = this.paymentComboBox.Text,
                ShipmentState = this.shipmentStateComBoBox.Text,
                IgnoreEmailsAndOrderNumbers = _ignoreOrdersManager.GetIgnoreEmailsAndOrderNumbers(ignoreTestOrdersTextBox.Text)
            };

            return orderFilters;
        }

        /// <summary>
        /// Convert the datatview to a datatable
        /// </summary>
        /// <param name="dv">DataView</param>
        /// <returns>DataTable</returns>
        public static DataTable DataViewAsDataTable(DataView dv)
        {
            //create an empty table as a clone of the view's table
            DataTable dt = dv.Table.Clone();

            // ImportRow copies rows in view order, so the sort and row filter of the view are kept
            // in the exported table.
            foreach (DataRowView dataRow in dv)
            {
                dt.ImportRow(dataRow.Row);
            }

            //Delete the column!
            if (dt.Columns.Contains("SortBy"))
            {
                // SortBy is a helper column for ordering; it is removed so exports match the grid,
                // which also hides it.
                dt.Columns.Remove("SortBy");
            }
            
            return dt;
        }

        /// <summary>
        /// Asks for a target file and writes the grid's rows to it; cancelling the dialog does
        /// nothing.
        /// </summary>
        private void ExportToCsv()
        {
            var saveDialog = new Microsoft.Win32.SaveFileDialog();
            saveDialog.DefaultExt = ".csv";
            saveDialog.Filter = "Csv Files (*.csv)|*.csv";
            if (saveDialog.ShowDialog() == true)
            {
                DataTable table = DataViewAsDataTable((DataView)dataGrid.ItemsSource);
                _csvWriter.DataTableToCsvFile(table,saveDialog.FileName);
            }
        }

        /// <summary>
        /// Fills a Word template from the Templates folder next to the program, replacing
        /// %ReportName% with the report's name and %Table% with the grid rows.
        /// </summary>
        private void ExportToWord(string templateName)
        {
            var saveDialog = new SaveFileDialog();
            saveDialog.Filter = "Word 2007-2013 Documents (*.docx)|*.docx";

            if (saveDialog.ShowDialog() == true)
            {
                DataTable table = DataViewAsDataTable((DataView)this.dataGrid.ItemsSource);

                //Replacements
                Dictionary<string, ReplacementItem> replacements = new Dictionary<string, ReplacementItem>()
                {
                    {
                        "%ReportName%", new ReplacementItem()
                        {
                            Value = this.reportNameComboBox.Text
                        }
                    },
                    {
                        "%Table%", new ReplacementItem()
                        {
                            Value = table
                        }
                    }
                };

                //Save this document with the new name
                string template = Path.Combine(FileUtil.GetCurrentDirectory(), "Templates", templateName);
                this._wordGenerator.GenerateWordReport(template, saveDialog.FileName, replacements);                    
            }
        }

        /// <summary>
        /// Writes the grid's rows to a single sheet named "Orders" in the chosen workbook.
        /// </summary>
        private void ExportToExcel()
        {
            var saveDialog = new SaveFileDialog();
            saveDialog.Filter = "Excel Files (*.xlsx)|*.xlsx";
            
            if (saveDialog.ShowDialog() == true)
            {
                DataTable table = DataViewAsDataTable((DataView)this.dataGrid.ItemsSource);
                _excelGenerator.GenerateFromDataTable(table, "Orders", saveDialog.FileName);
            }
        }
        
        #endregion

        /// <summary>
        /// Rebuilds the grid from the current filters and date option.
        /// </summary>
        private void runButton_Click(object sender, RoutedEventArgs e)
        {
            this.UpdateGrid();
        }

        /// <summary>
        /// Returns the filters, the date option and the pickers to their state after loading and
        /// clears the grid.
        /// </summary>
        private void resetButton_Click(object sender, RoutedEventArgs e)
        {
            ResetFilters();
            // Selecting this option makes GetDates use the pickers again, which are reset below to
            // the file's full range.
            this.aboveDatesRadioButton.IsChecked = true;
            this.dataGrid.DataContext = null;

            //Update date range
            this.fromDatePicker.SelectedDate = _firstOrderDate;
            this.toDatePicker.SelectedDate = _lastOrderDate;
        }

        /// <summary>
        /// Formats decimal columns as currency and hides the SortBy helper column when the grid
        /// builds its columns.
        /// </summary>
        private void dataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // The custom format keeps two digits before the point, e.g. 5.5 shows as "$05.50"; the
            // cast assumes decimal columns are generated as text columns.
            if (e.PropertyType == typeof(decimal))
            {
                ((DataGridTextColumn)e.Column).Binding.StringFormat = "$00.00";
            }

            if (e.Column.Header.ToString() == "SortBy")
            {
                e.Cancel = true;
            }
        }
    } //End class
} //End namespace
