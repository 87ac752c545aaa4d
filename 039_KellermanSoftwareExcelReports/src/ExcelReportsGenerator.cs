/*
 * Turns class lists, DataTables or CSV text into the in-memory Workbook, Worksheet and CellData
 * model, then writes that model out as an xlsx package through EPPlus (OfficeOpenXml). Each
 * Generate method builds a one-sheet workbook with a Fill method and then calls SaveWorkbook,
 * which runs VerifyWorkbook first. For each sheet it then writes headers, data rows, optional
 * total formulas and fitted column widths, in that order. The Fill methods only append to
 * ColumnNames and Data; a sheet's ColumnDefinitions list switches every later step from automatic
 * layout (all columns, source order) to explicit layout (columns picked and ordered by name).
 * Styling and placeholder texts come from the shared Configuration instance, while
 * ReplaceValuesInExcel edits an existing xlsx file and saves a copy instead of building one.
 */
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace KellermanSoftware.ExcelReports
{
    /// <summary>
    /// Generates Excel XLSX files easily from Csv, DataTable or Collection class sources.
    /// </summary>
    public class ExcelReportsGenerator
    {
        /// <summary>
        /// One Configuration per generator, read on every save for header, border, gray bar and
        /// placeholder texts, so settings changed between calls affect only later saves.
        /// </summary>
        private readonly Configuration _configuration = new Configuration();

        /// <summary>
        /// Passes an empty user name and key to the licensed constructor, so the license check
        /// still runs and can throw.
        /// </summary>
        public ExcelReportsGenerator() : this(string.Empty, string.Empty)
        {
            //no code
        }

        ///<summary>
        /// Create an instance of Excel Reports
        /// </summary>
        /// <param name="userName">The user name for the license</param>
        /// <param name="licenseKey">The license key</param>
        /// <exception cref="Exception">Thrown when the license isn't valid</exception>
        public ExcelReportsGenerator(string userName, string licenseKey)
        {
            // Runs before the instance can be used; a failed check throws out of the constructor
            // and no generator is returned.
            CheckLicense(userName, licenseKey);
        }

        /// <summary>
        ///Makes a service call to check the validity of the license
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="licenseKey"></param>
        /// <exception cref="Exception">Thrown when the license isn't valid</exception>
        /// <returns></returns>
        private bool CheckLicense(string userName, string licenseKey)
        {
            // The product code carries only the major assembly version, for example version 3.2
            // gives XLSX-V3.
            var productCode = $"XLSX-V{ Assembly.GetExecutingAssembly().GetName().Version.Major }";
            var productName = "Excel Reports";
            var productLink = "https://vendor.example/products/net-excel-reports";

            // The licensing library receives the product data and the caller's credentials; its
            // CheckLicense result decides whether construction continues.
            var license = new Licensing.LicensingLibrary(productCode, productName, productLink, userName, licenseKey);

            //Throw exception if the license isn't valid
            if (!license.CheckLicense())
                throw new Exception(license.AdditionalInfo);
            // Reached only when the license is valid; the constructor ignores this value, so
            // failure is signalled solely by the exception.
            return true;
        }

        /// <summary>
        /// Configuration
        /// </summary>
        public Configuration Configuration
        {
            // Exposes the same instance the save path reads; there's no setter, so callers change
            // settings by mutating it.
            get { return _configuration; }
        }

        /// <summary>
        /// Generates an Excel xlsx file from a list of your own classes
        /// </summary>
        /// <param name="list">Generic list of your classes</param>
        /// <param name="worksheetName">The name of the Excel worksheet</param>
        /// <param name="filePath">Complete path for your xlsx file</param>
        public void GenerateFromClassList<T>(IEnumerable<T> list, string worksheetName, string filePath) where T : class
        {
            // All guards run before File.Create, so bad arguments leave the target path untouched.
            if (list == null)
                throw new ArgumentNullException("list");
            // An empty worksheet name is rejected as well as a null one, since the name is later
            // used to add the EPPlus worksheet.
            if (String.IsNullOrEmpty(worksheetName))
                throw new ArgumentNullException("worksheetName");
            if (filePath == null)
                throw new ArgumentNullException("filePath");

            // The fresh workbook holds just this one sheet; Author, Title and the other properties
            // stay null and CreatedTime stays default when SetProperties writes them.
            var workbook = new Workbook();
            var worksheet = new Worksheet
            {
                Name = worksheetName
            };
            // Filling before the sheet joins the workbook is fine, because nothing reads it until
            // SaveWorkbook.
            FillFromClassList(worksheet, list);
            workbook.Worksheets.Add(worksheet);

            // File.Create replaces any existing file at the path; the using block closes it even
            // when saving throws.
            using (var fileStream = File.Create(filePath))
            {
                // VerifyWorkbook inside this call rejects a sheet with no columns, for example a
                // class whose public properties are all of unsupported types.
                SaveWorkbook(workbook, fileStream);
            }
        }

        /// <summary>
        /// Generates an Excel xlsx stream from a list of your own classes
        /// </summary>
        /// <param name="list">Generic list of your classes</param>
        /// <param name="worksheetName">The name of the Excel worksheet</param>
        /// <param name="outputStream">Stream for your xlsx file</param>
        public void GenerateFromClassList<T>(IEnumerable<T> list, string worksheetName, Stream outputStream) where T : class
        {
            // Same checks as the file overload, but the caller owns the output stream: it is
            // flushed here, not closed.
            if (list == null)
                throw new ArgumentNullException("list");
            if (String.IsNullOrEmpty(worksheetName))
                throw new ArgumentNullException("worksheetName");
            if (outputStream == null)
                throw new ArgumentNullException("outputStream");

            var workbook = new Workbook();
            var worksheet = new Worksheet
            {
                Name = worksheetName
            };
            FillFromClassList(worksheet, list);
            workbook.Worksheets.Add(worksheet);

            SaveWorkbook(workbook, outputStream);
            // SaveWorkbook has already flushed; the stream is left open for the caller.
            outputStream.Flush();
        }

        /// <summary>
        /// Generates an Excel xlsx file from a datatable
        /// </summary>
        /// <param name="dataTable">Datatable</param>
        /// <param name="worksheetName">The name of the Excel worksheet</param>
        /// <param name="filePath">Complete path for your xlsx file</param>
        public void GenerateFromDataTable(DataTable dataTable, string worksheetName, string filePath)
        {
            // Only null is rejected here; a table without columns is refused later by
            // FillFromDataTable.
            if (dataTable == null)
                throw new ArgumentNullException("dataTable");
            if (String.IsNullOrEmpty(worksheetName))
                throw new ArgumentNullException("worksheetName");
            if (filePath == null)
                throw new ArgumentNullException("filePath");

            var workbook = new Workbook();
            var worksheet = new Worksheet
            {
                Name = worksheetName
            };
            FillFromDataTable(worksheet, dataTable);
            workbook.Worksheets.Add(worksheet);
            using (var fileStream = File.Create(filePath))
            {
                SaveWorkbook(workbook, fileStream);
            }
        }

        /// <summary>
        /// Generates an Excel xlsx stream from a datatable
        /// </summary>
        /// <param name="dataTable">Datatable</param>
        /// <param name="worksheetName">The name of the Excel worksheet</param>
        /// <param name="outputStream">Stream for your xlsx file</param>
        public void GenerateFromDataTable(DataTable dataTable, string worksheetName, Stream outputStream)
        {
            if (dataTable == null)
                throw new ArgumentNullException("dataTable");
            if (String.IsNullOrEmpty(worksheetName))
                throw new ArgumentNullException("worksheetName");
            if (outputStream == null)
                throw new ArgumentNullException("outputStream");

            var workbook = new Workbook();
            var worksheet = new Worksheet
            {
                Name = worksheetName
            };
            FillFromDataTable(worksheet, dataTable);
            workbook.Worksheets.Add(worksheet);

            SaveWorkbook(workbook, outputStream);
            outputStream.Flush();
        }

        /// <summary>
        /// Generates an Excel xlsx file from a string formatted with CSV text
        /// </summary>
        /// <param name="csvString">Csv formatted string</param>
        /// <param name="worksheetName">The name of the Excel worksheet</param>
        /// <param name="filePath">Complete path for your xlsx file</param>
        public void GenerateFromCsvString(string csvString, string worksheetName, string filePath)
        {
            // Unlike the stream entry points, an empty CSV string is rejected up front along with
            // null.
            if (String.IsNullOrEmpty(csvString))
                throw new ArgumentNullException("csvString");
            if (String.IsNullOrEmpty(worksheetName))
                throw new ArgumentNullException("worksheetName");
            if (filePath == null)
                throw new ArgumentNullException("filePath");

            var workbook = new Workbook();
            var worksheet = new Worksheet
            {
                Name = worksheetName
            };
            // Parses the whole string; its first row becomes the column names.
            FillFromCsvString(worksheet, csvString);
            workbook.Worksheets.Add(worksheet);
            using (var fileStream = File.Create(filePath))
            {
                SaveWorkbook(workbook, fileStream);
            }
        }

        /// <summary>
        /// Generates an Excel xlsx stream from a stream containing CSV text
        /// </summary>
        /// <param name="csvStream">Stram containing csv formatted string</param>
        /// <param name="worksheetName">The name of the Excel worksheet</param>
        /// <param name="outputStream">Stream for your xlsx file</param>
        public void GenerateFromCsvStream(Stream csvStream, string worksheetName, Stream outputStream)
        {
            if (csvStream == null)
                throw new ArgumentNullException("csvStream");
            if (String.IsNullOrEmpty(worksheetName))
                throw new ArgumentNullException("worksheetName");
            if (outputStream == null)
                throw new ArgumentNullException("outputStream");

            var workbook = new Workbook();
            var worksheet = new Worksheet
            {
                Name = worksheetName
            };
            // The CSV stream is handed to FillFromCsvStream and isn't closed by this method.
            FillFromCsvStream(worksheet, csvStream);
            workbook.Worksheets.Add(worksheet);
            SaveWorkbook(workbook, outputStream);
            outputStream.Flush();
        }

        /// <summary>
        /// Create a new workbook
        /// </summary>
        /// <param name="filePath">Complete path for your xlsx file</param>
        public Workbook WorkbookFactory(String filePath)
        {
            // Only null is checked; the path isn't validated or opened until
            // SaveWorkbook(Workbook) uses it.
            if (filePath == null)
                throw new ArgumentNullException("filePath");

            var workbook = new Workbook
            {
                FilePath = filePath
            };
            return workbook;
        }

        /// <summary>
        /// Add new worksheet to the workbook
        /// </summary>
        /// <param name="workbook">Workbook</param>
        public Worksheet AddWorksheet(Workbook workbook)
        {
            if (workbook == null)
                throw new ArgumentNullException("workbook");

            // The default name counts existing sheets, so a workbook with two sheets gets
            // "Sheet3". Names aren't checked for uniqueness, and the workbook's name lookups use
            // Single, which throws when two sheets share a name.
            int numberOfSheets = workbook.Worksheets.Count();
            return AddWorksheet(workbook, "Sheet" + (numberOfSheets + 1),null);
        }

        /// <summary>
        /// Add new worksheet to the workbook
        /// </summary>
        /// <param name="workbook">Workbook</param>
        /// <param name="worksheetName">Worksheet name</param>
        public Worksheet AddWorksheet(Workbook workbook, String worksheetName)
        {
            if (workbook == null)
                throw new ArgumentNullException("workbook");
            if (String.IsNullOrEmpty(worksheetName))
                throw new ArgumentNullException("worksheetName");

            return AddWorksheet(workbook, worksheetName,null);
        }

        /// <summary>
        /// Add new worksheet to the workbook
        /// </summary>
        /// <param name="workbook">Workbook</param>
        /// <param name="worksheetName">Worksheet name</param>
        /// <param name="columnDefinitions">Columns definition for the worksheet</param>
        public Worksheet AddWorksheet(Workbook workbook, String worksheetName, IEnumerable<ColumnDefinition> columnDefinitions)
        {
            if (workbook == null)
                throw new ArgumentNullException("workbook");
            if (String.IsNullOrEmpty(worksheetName))
                throw new ArgumentNullException("worksheetName");

            var worksheet = new Worksheet { Name = worksheetName };

            // Definitions are copied into the sheet's own list, so later changes to the caller's
            // collection have no effect. A null collection leaves the sheet in automatic column
            // mode. Each definition name must later match a column name added by a Fill method, or
            // VerifyWorkbook rejects the workbook.
            if (columnDefinitions != null)
                foreach (var columnDefinition in columnDefinitions)
                    worksheet.ColumnDefinitions.Add(columnDefinition);

            // The sheet is registered now but still has no columns; a Fill call must follow before
            // saving.
            workbook.Worksheets.Add(worksheet);

            return worksheet;
        }

        /// <summary>
        /// Fill worksheet from DataTable
        /// </summary>
        /// <param name="worksheet">Worksheet to fill</param>
        /// <param name="dataTable">DataTable</param>
        public void FillFromDataTable(Worksheet worksheet, DataTable dataTable)
        {
            if (worksheet == null)
                throw new ArgumentNullException("worksheet");
            if (dataTable == null)
                throw new ArgumentNullException("dataTable");
            // A table with no columns would give a sheet that VerifyWorkbook rejects, so it fails
            // early here.
            if (dataTable.Columns.Count == 0)
                throw new ArgumentException("Data Table doesn't contain columns", "dataTable");

            // Column names keep DataTable column order, which is also the index order of every
            // row's cells.
            foreach (DataColumn dataColumn in dataTable.Columns)
                worksheet.ColumnNames.Add(dataColumn.ColumnName);

            // Every column of every row is stored; explicit column definitions only choose which
            // stored cells are written later.
            foreach (DataRow dataRow in dataTable.Rows)
            {
                var row = new List<CellData>();
                // The cell type is the column's DataType rather than the runtime value's type, so
                // formatting follows the column.
                foreach (DataColumn dataColumn in dataTable.Columns)
                    row.Add(new CellData(dataColumn.DataType, dataRow[dataColumn]));

                worksheet.Data.Add(row);
            }
        }

        /// <summary>
        /// Fill worksheet from string formatted as CSV
        /// </summary>
        /// <param name="worksheet">Worksheet to fill</param>
        /// <param name="csvString">String formatted as CSV</param>
        public void FillFromCsvString(Worksheet worksheet, string csvString)
        {
            if (worksheet == null)
                throw new ArgumentNullException("worksheet");
            if (String.IsNullOrEmpty(csvString))
                throw new ArgumentNullException("csvString");

            // A new CsvReader per call, so no parsing state is shared between fills.
            var csvReader = new CsvReader();
            var csvValues = csvReader.CsvStringToStringList(csvString);
            // Needs at least one header field, so only an empty CSV is rejected.
            if (csvValues.Count == 0 || csvValues[0].Count == 0)
                throw new ArgumentException("CSV doesn't contain columns", "csvString");

            // The header row has passed the check above, so FillWorksheet can index it directly.
            FillWorksheet(worksheet, csvValues);
        }

        /// <summary>
        /// Fill worksheet from file formatted as CSV
        /// </summary>
        /// <param name="worksheet">Worksheet to fill</param>
        /// <param name="csvFilePath">Path for the file formatted as CSV</param>
        public void FillFromCsvFile(Worksheet worksheet, string csvFilePath)
        {
            if (worksheet == null)
                throw new ArgumentNullException("worksheet");
            if (String.IsNullOrEmpty(csvFilePath))
                throw new ArgumentNullException("csvFilePath");

            // Opened read-only and closed after parsing, even when FillFromCsvStream throws.
            using (var csvFileStream = new FileStream(csvFilePath, FileMode.Open, FileAccess.Read))
            {
                FillFromCsvStream(worksheet, csvFileStream);
            }
        }

        /// <summary>
        /// Fill worksheet from stream formatted as CSV
        /// </summary>
        /// <param name="worksheet">Worksheet to fill</param>
        /// <param name="csvStream">Stram containing text formatted as CSV</param>
        public void FillFromCsvStream(Worksheet worksheet, Stream csvStream)
        {
            if (worksheet == null)
                throw new ArgumentNullException("worksheet");
            if (csvStream == null)
                throw new ArgumentNullException("csvStream");

            var csvReader = new CsvReader();
            var csvValues = csvReader.CsvStreamToStringList(csvStream);
            // Same rule as the string overload: the first parsed row must have a field.
            if (csvValues.Count == 0 || csvValues[0].Count == 0)
                throw new ArgumentException("CSV doesn't contain columns", "csvStream");

            FillWorksheet(worksheet, csvValues);
        }

        /// <summary>
        /// Fill worksheet from generic list
        /// </summary>
        /// <param name="worksheet">Worksheet to fill</param>
        /// <param name="list">List of items used to create the worksheet from</param>
        public void FillFromClassList<T>(Worksheet worksheet, IEnumerable<T> list) where T : class
        {
            if (worksheet == null)
                throw new ArgumentNullException("worksheet");
            if (list == null)
                throw new ArgumentNullException("list");

            // Only public properties are candidates; a type with none is rejected because it would
            // yield no columns.
            var propertyInfos = ReflectionHelper.GetPublicProperties(typeof(T));
            if (propertyInfos.Any() == false)
                throw new ArgumentException(String.Format("List element type {0} doesn't contain public properties", typeof(T).ToString()), "list");

            var supportedPropertyInfos = new List<PropertyInfo>();
            // Whether the sheet already has column definitions, usually given through
            // AddWorksheet, decides the mode before any data is read.
            if (worksheet.ColumnDefinitions.Any())
            { //Explicit columns mode
                foreach (ColumnDefinition columnDefinition in worksheet.ColumnDefinitions)
                {
                    // Matching is by exact property name; any definition without a property fails
                    // the whole fill before a column name or row is added.
                    PropertyInfo columnPropertyInfo = propertyInfos.Where(x => x.Name == columnDefinition.ColumnName).SingleOrDefault();
                    if (columnPropertyInfo == null)
                        throw new ArgumentException(String.Format("List element type {0} doesn't contain public property {1}", typeof(T).ToString(), columnDefinition.ColumnName), "list");

                    // Properties are collected in definition order, which becomes the order of
                    // ColumnNames and of every row's cells.
                    supportedPropertyInfos.Add(columnPropertyInfo);
                }
            }
            else //Automatic columns mode
                foreach (PropertyInfo propertyInfo in propertyInfos)
                {
                    // Automatic mode keeps only the types ReflectionHelper recognises here;
                    // properties of any other type are skipped without error.
                    if (ReflectionHelper.IsInteger(propertyInfo.PropertyType) ||
                        ReflectionHelper.IsReal(propertyInfo.PropertyType) ||
                        ReflectionHelper.IsEnum(propertyInfo.PropertyType) ||
                        ReflectionHelper.IsDateTime(propertyInfo.PropertyType) ||
                        ReflectionHelper.IsString(propertyInfo.PropertyType) ||
                        ReflectionHelper.IsSingleOrDouble(propertyInfo.PropertyType) ||
                        ReflectionHelper.IsDecimal(propertyInfo.PropertyType) ||
                        ReflectionHelper.IsChar(propertyInfo.PropertyType) ||
                        ReflectionHelper.IsBoolean(propertyInfo.PropertyType))
                        supportedPropertyInfos.Add(propertyInfo);
                }

            // Column names are the property names themselves; custom header text is available only
            // through definitions.
            foreach (PropertyInfo propertyInfo in supportedPropertyInfos)
                worksheet.ColumnNames.Add(propertyInfo.Name);

            // An empty list still yields column names, and AddData later writes the no-items
            // message instead of rows.
            foreach (T element in list)
            {
                var row = new List<CellData>();
                foreach (PropertyInfo propertyInfo in supportedPropertyInfos)
                {
                    // The stored type is the declared property type, so a property declared as
                    // object holding an int gets no integer default format. Each getter runs once
                    // per element and column, and an exception from it ends the fill.
                    row.Add(new CellData(propertyInfo.PropertyType, propertyInfo.GetValue(element, null)));
                }

                worksheet.Data.Add(row);
            }
        }

        /// <summary>
        /// Saves workbook to defined file path
        /// </summary>
        /// <param name="workbook">Workbook with defined file path</param>
        public void SaveWorkbook(Workbook workbook)
        {
            if (workbook == null)
                throw new ArgumentNullException("workbook");

            // Uses the path stored by WorkbookFactory; File.Create overwrites an existing file
            // there.
            using (var fileStream = File.Create(workbook.FilePath))
            {
                SaveWorkbook(workbook, fileStream);
            }
        }

        /// <summary>
        /// Saves workbook to defined file path
        /// </summary>
        /// <param name="workbook">Workbook with defined file path</param>
        /// <param name="filePath">File path</param>
        public void SaveWorkbook(Workbook workbook, string filePath)
        {
            using (var fileStream = File.Create(filePath))
            {
                SaveWorkbook(workbook, fileStream);
            }
        }

        /// <summary>
        /// Runs before any package is built, so an invalid model fails before workbook content is
        /// written to the stream.
        /// </summary>
        private static void VerifyWorkbook(Workbook workbook)
        {
            if (workbook == null)
                throw new ArgumentNullException("workbook");
            if (workbook.Worksheets.Count == 0)
                throw new ArgumentException("Workbook doesn't contain worksheets", "workbook");

            foreach (Worksheet worksheet in workbook.Worksheets)
            {
                // A sheet with no column names, such as an AddWorksheet result never filled, can't
                // be saved.
                if (worksheet.ColumnNames.Count == 0)
                    throw new ArgumentException(String.Format("Worksheet \"{0}\" doesn't contain columns", worksheet.Name), "workbook");

                // This check lets AddData look up each definition's index in ColumnNames without
                // getting -1.
                foreach (ColumnDefinition columnDefinition in worksheet.ColumnDefinitions)
                {
                    // Contains compares names exactly and case-sensitively.
                    if (worksheet.ColumnNames.Contains(columnDefinition.ColumnName) == false)
                        throw new ArgumentException(
                            String.Format("Worksheet \"{0}\" doesn't contain column \"{1}\"", worksheet.Name, columnDefinition.ColumnName), "workbook");
                }
            }
        }

        /// <summary>
        /// The most useful way to use this is to open the original file with the placeholders,
        /// Save it with another name such as after they have been filled in.
        /// 
        /// The keys represent the Excel cell name - for example "A1"
        /// The value represents the value it should be in the spreadsheet - for example <Your Name>
        /// </summary>
        /// <param name="sourceFilePath">Source of file with empty placeholders</param>
        /// <param name="destFilePath">Destination to save the file with occupied placeholders</param>
        /// <param name="replacementValues">Replacement values</param>
        public void ReplaceValuesInExcel(string sourceFilePath, string destFilePath, Dictionary<string, string> replacementValues)
        {
            if (sourceFilePath == null)
                throw new ArgumentNullException("sourceFilePath");
            if (destFilePath == null)
                throw new ArgumentNullException("destFilePath");
            if (replacementValues == null)
                throw new ArgumentNullException("replacementValues");

            var source = new FileInfo(sourceFilePath);
            var dest = new FileInfo(destFilePath);

            // The package is opened from the source file and saved to dest, so the source isn't
            // rewritten unless both paths are the same.
            using (var excelPackage = new ExcelPackage(source))
            {
                foreach (var sheet in excelPackage.Workbook.Worksheets)
                {
                    // Dimension is null for a sheet with no cells, so there's nothing to replace.
                    if (sheet.Dimension == null)
                        continue;

                    // Scans only the used rectangle; a range of B2:D5 covers rows 2 to 5 and
                    // columns 2 to 4.
                    var start = sheet.Dimension.Start;
                    var end = sheet.Dimension.End;
                    for (int row = start.Row; row <= end.Row; row++)
                        for (int col = start.Column; col <= end.Column; col++)
                        {
                            var range = sheet.Cells[row, col];
                            // Merged cells are skipped in this scan and handled once each below,
                            // through their top-left cell.
                            if (!range.Merge)
                                ReplaceValue(range, replacementValues);
                        }
                    // A merged block's value is held by its top-left cell.
                    foreach (var address in sheet.MergedCells)
                        ReplaceValue(sheet.Cells[new ExcelAddress(address).Start.Address], replacementValues);
                }

                // SaveAs writes the edited package to the destination path.
                excelPackage.SaveAs(dest);
            }
        }

        /// <summary>
        /// The first CSV row becomes ColumnNames and each later row becomes one data row.
        /// </summary>
        private static void FillWorksheet(Worksheet worksheet, List<List<string>> csvValues)
        {
            foreach (string columnValue in csvValues[0])
                worksheet.ColumnNames.Add(columnValue);

            // Starts at 1 because row 0 was used as the header; a CSV with only a header gives an
            // empty sheet and the no-items message.
            for (int rowIndex = 1; rowIndex < csvValues.Count; rowIndex++)
            {
                // Row lengths aren't matched to the header: a short row writes fewer cells, and in
                // automatic mode a longer row writes past the header columns.
                List<string> rowValues = csvValues[rowIndex];
                var row = new List<CellData>();
                // Every value stays a string typed as object; numbers in the CSV aren't parsed
                // into numeric cells here.
                foreach (string rowValue in rowValues)
                    row.Add(new CellData(typeof(object), rowValue));

                worksheet.Data.Add(row);
            }
        }

        /// <summary>
        /// Saves workbook to stream
        /// </summary>
        /// <param name="workbook">Workbook</param>
        /// <param name="outputStream">Stream to save workbook to</param>
        public void SaveWorkbook(Workbook workbook, Stream outputStream)
        {
            // Verification comes first, so an invalid model throws before EPPlus touches the
            // stream.
            VerifyWorkbook(workbook);

            using (var package = new ExcelPackage(outputStream))
            {
                // Author, Title, Subject, LastSavedBy and the created time are copied from the
                // model; null values pass straight through.
                SetProperties(package, workbook);
                // Sheets are added in list order, which is their order in the saved workbook.
                foreach (Worksheet worksheet in workbook.Worksheets)
                    AddWorksheet(package, worksheet);

                package.Save();
            }

            outputStream.Flush();
        }

        /// <summary>
        /// Copies the model's document properties, then adds a created-time element straight into
        /// the core properties XML.
        /// </summary>
        private static void SetProperties(ExcelPackage package, Workbook workbook)
        {
            package.Workbook.Properties.Author = workbook.Author;
            package.Workbook.Properties.Title = workbook.Title;
            package.Workbook.Properties.LastModifiedBy = workbook.LastSavedBy;
            package.Workbook.Properties.Subject = workbook.Subject;

            //Workaround to incorrect datetime in the Excel properties: Format should be yyyy-MM-ddTHH:mm:ssZ
            //http://dev.live.com/blogs/mexliveforums/archive/2008/08/08/office-open-xml-document-property-date-bug-workaround.aspx
            XmlDocument document = package.Workbook.Properties.CorePropertiesXml;
            // Builds a dcterms:created element whose xsi:type is dcterms:W3CDTF, so the created
            // time carries the W3C date-time type.
            XmlElement oDate = document.CreateElement("dcterms", "created", "http://purl.org/dc/terms/");
            XmlAttribute oAtt = document.CreateAttribute("xsi", "type", "http://www.w3.org/2001/XMLSchema-instance");
            oAtt.InnerText = "dcterms:W3CDTF";
            oDate.Attributes.Append(oAtt);
            // SortableDateTimePattern gives year-month-day, a literal T, then
            // hours:minutes:seconds, with no offset. CreatedTime is written as stored, and the
            // generator paths here never set it, so they write the default DateTime.
            string dateFormat = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.SortableDateTimePattern;
            oDate.InnerText =workbook.CreatedTime.ToString(dateFormat);
            package.Workbook.Properties.CorePropertiesXml.LastChild.AppendChild(oDate);
        }

        /// <summary>
        /// Order matters: totals read the used range after data is written, and AutoFit measures
        /// the finished cells, so widths come last.
        /// </summary>
        private void AddWorksheet(ExcelPackage package, Worksheet worksheet)
        {
            // EPPlus needs worksheet names to be unique within a package, so two model sheets with
            // the same name make this Add throw.
            var excelWorksheet = package.Workbook.Worksheets.Add(worksheet.Name);

            // Without a header, data starts on row 1; AddData and AddTotals read the same
            // CreateHeader flag to agree on that.
            if (Configuration.CreateHeader)
                AddHeaders(excelWorksheet, worksheet);
            AddData(excelWorksheet, worksheet);
            AddTotals(excelWorksheet, worksheet);
            SetColumnsWidth(excelWorksheet);
        }

        private void AddHeaders(ExcelWorksheet excelWorksheet, Worksheet worksheet)
        {
            if (worksheet.ColumnDefinitions.Count == 0)
            { // Empty explicit columns mode
                for (var i = 0; i < worksheet.ColumnNames.Count; i++)
                    FillHeader(excelWorksheet.Cells[1, i + 1], worksheet.ColumnNames[i]);
            }
            else
            { // Explicit columns mode
                // Headers follow definition order rather than ColumnNames order, so they line up
                // with the cells AddData writes.
                for (int i = 0; i < worksheet.ColumnDefinitions.Count; i++)
                {
                    // Blank HeaderText falls back to the column name, so a definition for Price
                    // with no header text shows Price.
                    string columnHeader = String.IsNullOrEmpty(worksheet.ColumnDefinitions[i].HeaderText)
                                              ? worksheet.ColumnDefinitions[i].ColumnName
                                              : worksheet.ColumnDefinitions[i].HeaderText;
                    FillHeader(excelWorksheet.Cells[1, i + 1], columnHeader);
                }
            }
        }

        private void FillHeader(ExcelRange cell, string value)
        {
            // InsertSpaces is applied only when configured; otherwise the raw name is written.
            cell.Value = Configuration.InsertSpacesIntoHeaderColumns ? value.InsertSpaces() : value;
            // EPPlus needs a fill pattern before a background color can be set.
            cell.Style.Fill.PatternType = ExcelFillStyle.Solid;
            cell.Style.Fill.BackgroundColor.SetColor(Configuration.HeaderBackgroundColor);
            cell.Style.Font.Color.SetColor(Configuration.HeaderForegroundColor);
        }

        private void AddData(ExcelWorksheet excelWorksheet, Worksheet worksheet)
        {
            // With a header row the first data row is 2, otherwise 1.
            int rowIndex = Configuration.CreateHeader ? 2 : 1;
            // With no rows, a single merged, centered cell spanning the columns shows
            // NoItemsMessage; AddTotals returns early on empty data, so it never sees this cell.
            if (worksheet.Data.Count == 0)
            {
                // The span comes from ColumnNames.Count, so three columns merge A2:C2 when headers
                // are on.
                int columnsCount = worksheet.ColumnNames.Count;
                ExcelRange cell = excelWorksheet.Cells[rowIndex, 1, rowIndex, columnsCount];
                cell.Merge = true;
                cell.Value = Configuration.NoItemsMessage;
                cell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            }
            else
            {
                foreach (IList<CellData> row in worksheet.Data)
                {
                    // Checked per row, but the definitions list doesn't change during the loop, so
                    // every row takes the same branch.
                    if (worksheet.ColumnDefinitions.Count == 0)
                    { // Empty explicit columns mode
                       // Since explicit columns count = 0 - they are all visible and in the same order
                        ApplyGrayBar(excelWorksheet.Cells[rowIndex, 1, rowIndex, worksheet.ColumnNames.Count], rowIndex);
                        // Stored values go out in order, one sheet column each, with no
                        // definition, so only the type defaults format them.
                        for (int i = 0; i < row.Count; i++)
                            SetRangeValueAndFormat(excelWorksheet.Cells[rowIndex, i + 1], null, row[i]);
                    }
                    else
                    {
                            // The gray bar covers exactly the defined columns, since only those
                            // are written.
                            ApplyGrayBar(excelWorksheet.Cells[rowIndex, 1, rowIndex, worksheet.ColumnDefinitions.Count], rowIndex);
                        // Explicit columns mode, it may be reordered and not all columns are visible
                        for (int i = 0; i < worksheet.ColumnDefinitions.Count; i++)
                        {
                            // Column index in row
                            string columnName = worksheet.ColumnDefinitions[i].ColumnName;
                            // IndexOf finds where the named column is stored: definitions [Total,
                            // Name] over ColumnNames [Name, Qty, Total] read indexes 2 then 0.
                            // VerifyWorkbook ensures the result isn't -1.
                            int columnIndex = worksheet.ColumnNames.IndexOf(columnName);
                            SetRangeValueAndFormat(excelWorksheet.Cells[rowIndex, i + 1], worksheet.ColumnDefinitions[i], row[columnIndex]);
                        }
                    }
                    rowIndex++;
                }
            }
        }

        /// <summary>
        /// Shades odd sheet rows: with a header, data rows 3, 5, 7 are filled and the first data
        /// row, 2, is not; without a header the first data row is shaded.
        /// </summary>
        private void ApplyGrayBar(ExcelRange range, int rowIndex)
        {
            if (Configuration.UseGrayBar)
            {
                if (rowIndex % 2 != 0)
                {
                    range.Style.Fill.PatternType = ExcelFillStyle.Solid;
                    range.Style.Fill.BackgroundColor.SetColor(Configuration.GrayBarColor);
                }
            }
        }

        private void AddTotals(ExcelWorksheet excelWorksheet, Worksheet worksheet)
        {
            // A totals row needs data rows and at least one definition asking for a total, so
            // automatic mode never gets one.
            if (worksheet.Data.Count == 0 ||
                worksheet.ColumnDefinitions.Any((o) => o.AddTotalAtTheEnd) == false)
                return;

            // Dimension.End.Row is the last data row, because headers and data are already
            // written; the totals row goes directly below it.
            int rowIndex = excelWorksheet.Dimension.End.Row;
            // Every defined column gets a cell in the totals row so borders stay continuous, but
            // only flagged columns get a formula.
            for (int i = 0; i < worksheet.ColumnDefinitions.Count; i++)
            {
                ExcelRange cell = excelWorksheet.Cells[rowIndex + 1, i + 1];

                if (Configuration.UseBorder)
                    cell.Style.Border.BorderAround(ExcelBorderStyle.Thin);

                if (worksheet.ColumnDefinitions[i].AddTotalAtTheEnd)
                {
                    // Sums from the first data row to the last in this column; with a header and
                    // three rows, column 2 gets Sum(B2:B4) in row 5.
                    var totalAddress = new ExcelAddress(Configuration.CreateHeader ? 2 : 1, i + 1, rowIndex, i + 1);
                    cell.Formula = String.Format("Sum({0})", totalAddress.Address);
                    cell.Style.Font.Bold = worksheet.ColumnDefinitions[i].TotalBold;
                }
            }
        }

        /// <summary>
        /// The value is written first, then the definition's formatting, then the type-based rules.
        /// Later steps can replace the value, so a Boolean, char, enum or DateTime.MinValue value
        /// is rewritten after SetRangeFormat.
        /// </summary>
        private void SetRangeValueAndFormat(ExcelRange range, ColumnDefinition columnDefinition, CellData cellData)
        {
            if (Configuration.UseBorder)
                range.Style.Border.BorderAround(ExcelBorderStyle.Thin);
            // Null values show NullText.
            range.Value = cellData.Value ?? Configuration.NullText;
            // Only explicit-mode calls pass a definition; automatic mode passes null and relies on
            // type defaults.
            if (columnDefinition != null)
                SetRangeFormat(range, columnDefinition, cellData);

            // Each type check is a separate if keyed on the stored CellData.Type, and any Format
            // on the definition suppresses the type's default format.
            if (ReflectionHelper.IsBoolean(cellData.Type))
            {
                // The type check skips null, so a null bool? value keeps NullText.
                if (cellData.Value is Boolean)
                    range.Value = ((Boolean)cellData.Value) ? Configuration.TrueText : Configuration.FalseText;

                if (columnDefinition == null || columnDefinition.Format.HasValue == false)
                    SetRangeFormatToText(range);
            }

            if (ReflectionHelper.IsInteger(cellData.Type))
            {
                if (columnDefinition == null || columnDefinition.Format.HasValue == false)
                    SetRangeFormatToInteger(range);
            }

            if (ReflectionHelper.IsChar(cellData.Type))
            {
                // Chars are written as one-character strings.
                if (cellData.Value != null)
                    range.Value = cellData.Value.ToString();

                if (columnDefinition == null || columnDefinition.Format.HasValue == false)
                    SetRangeFormatToText(range);
            }

            if (ReflectionHelper.IsDecimal(cellData.Type))
            {
                if (columnDefinition == null || columnDefinition.Format.HasValue == false)
                    SetRangeFormatToCurrency(range); //Decimals normally used as currencies
            }

            if (ReflectionHelper.IsSingleOrDouble(cellData.Type))
            {
                if (columnDefinition == null || columnDefinition.Format.HasValue == false)
                    SetRangeFormatToReal(range);
            }

            if (ReflectionHelper.IsString(cellData.Type))
            {
                if (columnDefinition == null || columnDefinition.Format.HasValue == false)
                    SetRangeFormatToText(range);
            }

            if (ReflectionHelper.IsDateTime(cellData.Type))
            {
                // DateTime.MinValue, the default of an unset DateTime, is shown as
                // MinValueDateText instead of a date.
                if (cellData.Value is DateTime && ((DateTime)cellData.Value) == DateTime.MinValue)
                    range.Value = Configuration.MinValueDateText;

                if (columnDefinition == null || columnDefinition.Format.HasValue == false)
                    SetRangeFormatToShortDate(range);
            }

            if (ReflectionHelper.IsEnum(cellData.Type))
            {
                // Enum cells show the member name, optionally passed through InsertSpaces, rather
                // than the numeric value.
                if (cellData.Value != null)
                    range.Value = Configuration.InsertSpacesIntoEnumValues
                                                ? cellData.Value.ToString().InsertSpaces()
                                                : cellData.Value.ToString();
                if (columnDefinition == null || columnDefinition.Format.HasValue == false)
                    SetRangeFormatToText(range);
            }
        }

        /// <summary>
        /// @ is Excel's text number format.
        /// </summary>
        private static void SetRangeFormatToText(ExcelRange range)
        {
            range.Style.Numberformat.Format = "@";
        }

        /// <summary>
        /// Thousands separators and no decimals: 1234567 shows as 1,234,567.
        /// </summary>
        private static void SetRangeFormatToInteger(ExcelRange range)
        {
            range.Style.Numberformat.Format = "#,##0";
        }

        private static void SetRangeFormatToCurrency(ExcelRange range)
        {
            range.Style.Numberformat.Format = "[$$-409]#,##0.00";
        }

        /// <summary>
        /// Two decimals with separators: 1234.5 shows as 1,234.50.
        /// </summary>
        private static void SetRangeFormatToReal(ExcelRange range)
        {
            range.Style.Numberformat.Format = "#,##0.00";
        }

        /// <summary>
        /// Reached only through SetRangeFormat's LongDate case.
        /// </summary>
        private static void SetRangeFormatToLongDate(ExcelRange range)
        {
            range.Style.Numberformat.Format = @"[$-F800]dddd\,\ mmmm\ dd\,\ yyyy";
        }

        private static void SetRangeFormatToShortDate(ExcelRange range)
        {
            // Default for DateTime cells without a Format: two-digit month, day and year joined by
            // hyphens.
            range.Style.Numberformat.Format = @"mm-dd-yy";
        }

        /// <summary>
        /// Used by the Percent case for non-real cells, after integer values have been divided by
        /// 100.
        /// </summary>
        private static void SetRangeFormatToIntegerPercent(ExcelRange range)
        {
            //Value isn't X per cents. This is X percents. Represented as X%
            range.Style.Numberformat.Format = "0%";
        }

        private static void SetRangeFormatToRealPercent(ExcelRange range)
        {
            //Value isn't X per cents. This is X percents. Represented as X.XX%
            range.Style.Numberformat.Format = "0.00%";
        }

        private static void SetRangeFormatToTime(ExcelRange range)
        {
            range.Style.Numberformat.Format = @"[$-F400]h:mm:ss\ AM/PM";
        }

        private static void SetRangeFormatToDateAndTime(ExcelRange range)
        {
            range.Style.Numberformat.Format = "[$-409]m/d/yy\\ h:mm\\ AM/PM;@";
        }

        private static void SetRangeFormatToScientific(ExcelRange range)
        {
            // Three decimals in the mantissa: 12345 shows as 1.235E+04.
            range.Style.Numberformat.Format = "0.000E+00";
        }

        private static void SetRangeFormatToCustom(ExcelRange range, string format)
        {
            range.Style.Numberformat.Format = format;
        }

        /// <summary>
        /// Applies a definition's Format and then its colors; it runs before the type checks in
        /// SetRangeValueAndFormat, which skip their defaults whenever Format has a value.
        /// </summary>
        private static void SetRangeFormat(ExcelRange range, ColumnDefinition columnDefinition, CellData cellData)
        {
            if (columnDefinition.Format != null)
                switch (columnDefinition.Format.Value)
                {
                    case CellFormat.Text:
                        // Non-string values are stored as their ToString text, so Excel keeps them
                        // as text rather than numbers.
                        if (ReflectionHelper.IsString(cellData.Type) == false && cellData.Value != null)
                            range.Value = cellData.Value.ToString();
                        SetRangeFormatToText(range);
                        break;
                    case CellFormat.Currency:
                        SetRangeFormatToCurrency(range);
                        break;
                    case CellFormat.Percent:
                        // Integers and reals are divided by 100 so Excel's percent format shows
                        // the stored number: 25 becomes 0.25 and displays as 25%. Zero is left
                        // unchanged, and a null converts to 0, so NullText stays.
                        if (ReflectionHelper.IsInteger(cellData.Type) ||
                            ReflectionHelper.IsReal(cellData.Type))
                        {
                            double value = Convert.ToDouble(cellData.Value);
                            if (value != 0)
                                range.Value = value / 100.0;
                        }
                        // Real types get two decimals, so 12.5 becomes 0.125 and displays as
                        // 12.50%; every other type gets the integer form.
                        if (ReflectionHelper.IsReal(cellData.Type))
                            SetRangeFormatToRealPercent(range);
                        else
                            SetRangeFormatToIntegerPercent(range);
                        break;
                    case CellFormat.Integer:
                        SetRangeFormatToInteger(range);
                        break;
                    case CellFormat.Real:
                        SetRangeFormatToReal(range);
                        break;
                    case CellFormat.LongDate:
                        SetRangeFormatToLongDate(range);
                        break;
                    case CellFormat.ShortDate:
                        SetRangeFormatToShortDate(range);
                        break;
                    case CellFormat.Time:
                        SetRangeFormatToTime(range);
                        break;
                    case CellFormat.DateAndTime:
                        SetRangeFormatToDateAndTime(range);
                        break;
                    case CellFormat.Scientific:
                        SetRangeFormatToScientific(range);
                        break;
                    case CellFormat.CustomNet:
                        // CustomNet formats the value in .NET with a null provider, meaning the
                        // current culture, and stores the result as text. Values that aren't
                        // IFormattable fall back to ToString.
                        if (cellData.Value != null)
                        {
                            string format = columnDefinition.CustomFormatString;
                            var formattable = cellData.Value as IFormattable;
                            // For example, a decimal 3.5 with the format string "0.000" becomes
                            // the text 3.500.
                            range.Value = formattable == null ? cellData.Value.ToString() : formattable.ToString(format, null);
                        }
                        SetRangeFormatToText(range);
                        break;
                    // CustomExcel hands the string to Excel as a number format; an empty string
                    // leaves the cell's format unchanged.
                    case CellFormat.CustomExcel:
                        if (!String.IsNullOrEmpty(columnDefinition.CustomFormatString))
                            SetRangeFormatToCustom(range, columnDefinition.CustomFormatString);
                        break;
                }

            // Transparent means no fill, which keeps any gray bar; any other color replaces the
            // gray bar for that cell, since ApplyGrayBar ran earlier.
            if (columnDefinition.BackgroundColor != Color.Transparent)
            {
                range.Style.Fill.PatternType = ExcelFillStyle.Solid;
                range.Style.Fill.BackgroundColor.SetColor(columnDefinition.BackgroundColor);
            }
            // The foreground color is applied to every defined column, Black unless changed.
            range.Style.Font.Color.SetColor(columnDefinition.ForegroundColor);
        }

        /// <summary>
        /// Auto-fits every used column, with an upper width limit scaled by the measured width of
        /// one W in the A1 font.
        /// </summary>
        private static void SetColumnsWidth(ExcelWorksheet worksheet)
        {
            const int maxWidth = 640;
            var widthOfW = EstimateTextWidth("W", worksheet.Cells[1, 1].Style.Font);
            // The column count comes from the used range, which includes the totals row and any
            // merged no-items cell.
            int columnsCount = worksheet.Dimension.End.Column;
            // The limit is 640 * 3 divided by the W width; a W width of 2.43 gives about 790.
            for (int columnIndex = 1; columnIndex <= columnsCount; columnIndex++)
                worksheet.Column(columnIndex).AutoFit(0, maxWidth * 3 / widthOfW);
        }

        private static double EstimateTextWidth(string text, ExcelFont excelFont)
        {
            // The font is built from the cell font's name and size only, so bold or italic don't
            // affect the measurement; it's disposed after use.
            using (var stringFont = new Font(excelFont.Name, excelFont.Size))
            {
                return GetWidth(stringFont, text);
            }
        }

        /// <summary>
        /// Converts a measured pixel width into column width units: 14 pixels gives (14 / 7 * 256 -
        /// 18) / 256 = 1.9297, plus 0.5 rounded to two places is 2.43.
        /// </summary>
        private static double GetWidth(Font stringFont, string text)
        {
            // Get Graphics object from desktop screen
            SizeF stringSize;
            // A Graphics object for the desktop window handle is used only to measure text and is
            // disposed right after.
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
            {
                // Measure string.
                stringSize = g.MeasureString(text, stringFont);
            }
            // Correct result width
            //http://msdn.microsoft.com/en-us/library/documentformat.openxml.spreadsheet.column.aspx
            return (double)Decimal.Round((decimal)((((stringSize.Width / 7d) * 256) - 18) / 256) + 0.5m, 2);
        }

        /// <summary>
        /// Only whole string values are matched, using the dictionary's own key comparer, so keys
        /// are cell contents rather than cell addresses. Text containing a key among other
        /// characters is left alone, and numbers or dates are never replaced.
        /// </summary>
        private void ReplaceValue(ExcelRange range, Dictionary<string, string> replacementValues)
        {
            if (range.Value == null || range.Value is string == false)
                return;

            var value = (string)range.Value;
            if (replacementValues.ContainsKey(value))
                range.Value = replacementValues[value];
        }
    }
}
