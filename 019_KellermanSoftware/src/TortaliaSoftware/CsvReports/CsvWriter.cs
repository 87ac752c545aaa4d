namespace TortaliaSoftware.CsvReports
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using KellermanSoftware.CsvReports;

    /// <summary>
    /// Takes a list of objects and creates a Csv file
    /// </summary>
    public class CsvWriter
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// 
        public CsvWriter()
            : this(string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Constructor that sets userName and licenseKey
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="licenseKey"></param>
        public CsvWriter(string userName, string licenseKey)
        {
            // The license check runs before defaults are set, so a failing check stops
            // construction before any settings exist. The parameterless constructor passes empty
            // strings for both values.
            LicenseChecker.CheckLicense(userName, licenseKey);
            Initialize();
        }

        /// <summary>
        /// Called by each constructor to set defaults
        /// </summary>
        private void Initialize()
        {
            OutputHeader = true;
            InsertHeaderSpaces = true;
            Seperator = ',';
            QuoteCharacter = '"';
            // Encoding.Default is the system ANSI code page on .NET Framework, so files can differ
            // between machines unless this is set.
            DefaultEncoding = System.Text.Encoding.Default;
            DefaultCultureInfo = System.Globalization.CultureInfo.CurrentCulture;
            QuoteEachField = false;
            // "g" is the general short date and short time pattern of the culture used.
            DateTimeFormat = "g";
        }

        #region Properties

        /// <summary>
        /// Encoding used when writing files
        /// </summary>
        public System.Text.Encoding DefaultEncoding { get; set; }

        /// <summary>
        /// The CultureInfo used to convert values to text
        /// </summary>
        public System.Globalization.CultureInfo DefaultCultureInfo { get; set; }

        /// <summary>
        /// Character used to enclose the output
        /// </summary>
        public char QuoteCharacter { get; set; }

        /// <summary>
        /// Do you want the CSV file to include the header
        /// </summary>
        public bool OutputHeader { get; set; }

        /// <summary>
        /// Inserts spaces in the header names
        /// </summary>
        public bool InsertHeaderSpaces { get; set; }

        /// <summary>
        /// Forces each field to be quoted
        /// </summary>
        public bool QuoteEachField { get; set; }

        /// <summary>
        /// Format for DateTime properties
        /// </summary>
        public string DateTimeFormat { get; set; }

        /// <summary>
        /// Character used to seperate fields
        /// </summary>
        public char Seperator { get; set; }

        /// <summary>
        /// Custom column names
        /// </summary>
        public List<CsvColumn> CustomColumnNames { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Converts a list of classes to a CSV file
        /// </summary>
        public void ClassListToCsvFile<T>(IEnumerable<T> list, string filePath)
            where T : class
        {
            System.IO.File.WriteAllText(filePath, ClassListToCsvString(list), DefaultEncoding);
        }

        /// <summary>
        /// Appends a class to a CSV file
        /// </summary>
        public void AppendToCsvFile<T>(T objectValue, string filePath)
            where T : class
        {
            // Only readable properties are used for the default order; write-only ones would fail
            // on GetValue.
            var names =
                typeof(T).GetProperties().Where(o => o.CanRead).Select(
                    propertyInfo => propertyInfo.Name).ToList();
            AppendToCsvFile(objectValue, filePath, names);
        }

        /// <summary>
        /// Appends a class to a CSV file
        /// </summary>
        public void AppendToCsvFile<T>(T objectValue, string filePath, List<string> propertyNameOrder)
            where T : class
        {
            var properties = typeof(T).GetProperties();

            //Add the header the first time if the file does not exist
            if (!System.IO.File.Exists(filePath) && OutputHeader)
            {
                System.IO.File.WriteAllText(filePath, CreateHeader(propertyNameOrder) + Environment.NewLine, DefaultEncoding);
            }

            System.IO.File.AppendAllText(filePath, PropertiesToCsv(propertyNameOrder, properties, objectValue) + Environment.NewLine, DefaultEncoding);
        }

        /// <summary>
        /// Appends a class to a CSV writer
        /// </summary>
        public void AppendToCsvWriter<T>(T objectValue, System.IO.TextWriter writer, List<string> propertyNameOrder, bool outputHeader)
            where T : class
        {
            var properties = typeof(T).GetProperties();

            //Add the header if requested
            if (outputHeader)
            {
                writer.WriteLine(CreateHeader(propertyNameOrder));
            }

            writer.WriteLine(PropertiesToCsv(propertyNameOrder, properties, objectValue));
            // Flushing after every single-object append makes each row reach the underlying stream
            // at once; the caller keeps ownership of the writer and it is not closed.
            writer.Flush();
        }

        /// <summary>
        /// Appends a class to a CSV writer
        /// </summary>
        public void AppendToCsvWriter<T>(T objectValue, System.IO.TextWriter writer, bool outputHeader)
            where T : class
        {
            var properties = typeof(T).GetProperties();

            var names =
                properties.Where(o => o.CanRead).Select(propertyInfo => propertyInfo.Name).ToList();

            //Add the header if requested
            if (outputHeader)
            {
                writer.WriteLine(CreateHeader(names));
            }

            writer.WriteLine(PropertiesToCsv(names, properties, objectValue));
            writer.Flush();
        }

        /// <summary>
        /// Converts a list of classes to a CSV file
        /// </summary>
        public void ClassListToCsvFile<T>(IEnumerable<T> list, string filePath, List<string> propertyNameOrder)
            where T : class
        {
            System.IO.File.WriteAllText(filePath, ClassListToCsvString(list, propertyNameOrder), DefaultEncoding);
        }

        /// <summary>
        /// Converts a list of classes to a CSV string
        /// </summary>
        public string ClassListToCsvString<T>(IEnumerable<T> list)
             where T : class
        {
            var names =
                typeof(T).GetProperties().Where(o => o.CanRead).Select(
                    propertyInfo => propertyInfo.Name).ToList();
            return ClassListToCsvString(list, names);
        }

        /// <summary>
        /// Converts a list of classes to a CSV string
        /// </summary>
        public string ClassListToCsvString<T>(IEnumerable<T> list, List<string> propertyNameOrder)
            where T : class
        {
            System.Text.StringBuilder totalText = new System.Text.StringBuilder();
            var properties = typeof(T).GetProperties();

            if (OutputHeader)
            {
                // The header is written even when the list is empty, so an empty list still gives
                // one header line.
                totalText.AppendLine(CreateHeader(propertyNameOrder));
            }

            foreach (T objectValue in list)
            {
                totalText.AppendLine(PropertiesToCsv(propertyNameOrder, properties, objectValue));
            }

            return totalText.ToString();
        }

        /// <summary>
        /// Converts a list of classes to a CSV string
        /// </summary>
        public string AppendToCsvString<T>(string inputString, IEnumerable<T> list, List<string> propertyNameOrder)
            where T : class
        {
            System.Text.StringBuilder totalText = new System.Text.StringBuilder();

            if (!string.IsNullOrEmpty(inputString))
            {
                // A non-empty inputString is followed by a newline so the new rows start on their
                // own line; an empty or null one adds nothing.
                totalText.AppendLine(inputString);
            }

            // AppendLine after ClassListToCsvString, which already ends each line with a newline,
            // leaves one blank line at the end of the result.
            totalText.AppendLine(ClassListToCsvString(list, propertyNameOrder));

            return totalText.ToString();
        }

        /// <summary>
        /// Converts a list of classes to a CSV string
        /// </summary>
        public string AppendToCsvString<T>(string inputString, IEnumerable<T> list)
            where T : class
        {
            System.Text.StringBuilder totalText = new System.Text.StringBuilder();

            if (!string.IsNullOrEmpty(inputString))
            {
                totalText.AppendLine(inputString);
            }

            totalText.AppendLine(ClassListToCsvString(list));

            return totalText.ToString();
        }

        /// <summary>
        /// Converts a list of classes to a CSV writer
        /// </summary>
        public void ClassListToCsvWriter<T>(System.IO.TextWriter writer, IEnumerable<T> list, List<string> propertyNameOrder) where T : class
        {
            var properties = typeof(T).GetProperties();

            if (OutputHeader)
            {
                writer.WriteLine(CreateHeader(propertyNameOrder));
            }

            foreach (T objectValue in list)
            {
                writer.WriteLine(PropertiesToCsv(propertyNameOrder, properties, objectValue));
            }

            writer.Flush();
        }

        /// <summary>
        /// Converts a data table to a CSV file
        /// </summary>
        public void DataTableToCsvFile(System.Data.DataTable table, string filePath)
        {
            System.IO.File.WriteAllText(filePath, DataTableToCsvString(table), DefaultEncoding);
        }

        /// <summary>
        /// Converts a data table to a CSV file
        /// </summary>
        public void DataTableToCsvFile(System.Data.DataTable table, string filePath, List<string> columnNameOrder)
        {
            System.IO.File.WriteAllText(filePath, DataTableToCsvString(table, columnNameOrder), DefaultEncoding);
        }

        /// <summary>
        /// Converts a data table to a CSV string
        /// </summary>
        public string DataTableToCsvString(System.Data.DataTable table)
        {
            return DataTableToCsvString(table, GetColumnNamesFromDataTable(table));
        }

        /// <summary>
        /// Converts a data table to a CSV string
        /// </summary>
        public string DataTableToCsvString(System.Data.DataTable table, List<string> columnNameOrder)
        {
            System.Text.StringBuilder totalText = new System.Text.StringBuilder();

            if (OutputHeader)
            {
                totalText.AppendLine(CreateHeader(columnNameOrder));
            }

            foreach (System.Data.DataRow row in table.Rows)
            {
                totalText.AppendLine(RowToCsv(row, columnNameOrder));
            }

            return totalText.ToString();
        }

        /// <summary>
        /// Converts a data table to a CSV writer
        /// </summary>
        public void DataTableToCsvWriter(System.IO.TextWriter writer, System.Data.DataTable table)
        {
            DataTableToCsvWriter(writer, table, GetColumnNamesFromDataTable(table));
            writer.Flush();
        }

        /// <summary>
        /// Converts a data table to a CSV writer
        /// </summary>
        public void DataTableToCsvWriter(System.IO.TextWriter writer, System.Data.DataTable table, List<string> columnNameOrder)
        {
            if (OutputHeader)
            {
                writer.WriteLine(CreateHeader(columnNameOrder));
            }

            foreach (System.Data.DataRow row in table.Rows)
            {
                writer.WriteLine(RowToCsv(row, columnNameOrder));
            }

            writer.Flush();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Takes a data row and turns it into a CSV line
        /// </summary>
        private string RowToCsv(System.Data.DataRow row, IEnumerable<string> columnNameOrder)
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            bool firstColumn = true;

            foreach (string column in columnNameOrder)
            {
                if (!firstColumn)
                {
                    stringBuilder.Append(Seperator);
                }

                // IndexOf returns -1 for an unknown column name, and row[-1] then throws rather
                // than leaving the field empty.
                int columnNumber = row.Table.Columns.IndexOf(column);
                stringBuilder.Append(EscapeString(row[columnNumber]));
                firstColumn = false;
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Gets the column names from a data table
        /// </summary>
        private List<string> GetColumnNamesFromDataTable(System.Data.DataTable table)
        {
            List<string> columnNames = new List<string>();

            for (int column = 0; column < table.Columns.Count; column++)
            {
                columnNames.Add(table.Columns[column].ColumnName);
            }

            return columnNames;
        }

        /// <summary>
        /// Takes an object and escapes the quoted character
        /// </summary>
        private string EscapeString(object value)
        {
            // A null property value becomes an empty field. A DBNull from a DataRow is not null
            // here and goes through Convert.ToString.
            if (value == null)
                return string.Empty;

            // Numbers and other formattable values use DefaultCultureInfo, so a culture with a
            // comma decimal mark yields "1,5", which then gets quoted under the default ','
            // separator.
            string stringValue = Convert.ToString(value, DefaultCultureInfo);

            //First escape quote characters " becomes ""
            if (stringValue.Contains(QuoteCharacter.ToString()))
            {
                // Quotes are doubled before the field is wrapped, so the wrapping quotes are never
                // doubled themselves: a"b becomes "a""b".
                stringValue = stringValue.Replace(QuoteCharacter.ToString(), QuoteCharacter.ToString() + QuoteCharacter.ToString());
            }

            //If the field contains a seperator, a quote or a line break add surrounding quotes "lof" becomes """lof"""
            if (stringValue.Contains(Seperator.ToString()) || stringValue.Contains(QuoteCharacter.ToString()) || stringValue.IndexOfAny(new[] { '\r', '\n' }) >= 0 || QuoteEachField)
            {
                // A field is wrapped when it holds the separator, a quote, a CR or LF, or QuoteEachField is
                // set; with a ';' separator a value holding only a comma stays bare.
                stringValue = string.Format("{0}{1}{0}", QuoteCharacter, stringValue);
            }

            return stringValue;
        }

        /// <summary>
        /// Converts a list of objects to a CSV string
        /// </summary>
        private string PropertiesToCsv(IEnumerable<string> propertyNameOrder, IEnumerable<System.Reflection.PropertyInfo> properties, object objectValue)
        {
            System.Text.StringBuilder csvString = new System.Text.StringBuilder();

            //Used for first column in CSV file to avoid separator
            bool firstColumn = true;

            //Support for property alias names
            if (CustomColumnNames != null)
            {
                foreach (CsvColumn column in CustomColumnNames)
                {
                    AppendPropertyInfoToString(properties, objectValue, column.PropertyName, csvString, ref firstColumn);
                }

                return csvString.ToString();
            }

            foreach (var propertyName in propertyNameOrder)
            {
                AppendPropertyInfoToString(properties, objectValue, propertyName, csvString, ref firstColumn);
            }

            return csvString.ToString();
        }

        /// <summary>
        /// Helper method that looks up a property and writes the value to a string
        /// </summary>
        private void AppendPropertyInfoToString(IEnumerable<System.Reflection.PropertyInfo> properties, object objectValue, string propertyName, System.Text.StringBuilder sb, ref bool firstColumn)
        {
            // Property names are matched case-sensitively; a name in the order list with no
            // matching public property throws instead of writing an empty column.
            var propertyInfo = properties.FirstOrDefault(o => o.Name == propertyName);

            if (propertyInfo == null)
            {
                throw new ArgumentException("PropertyName not found " + propertyName);
            }

            if (!firstColumn)
            {
                sb.Append(Seperator);
            }

            //If this is a date property format it using DateTimeFormat
            if (propertyInfo.PropertyType == typeof(DateTime))
            {
                // DateTime values are formatted with DateTimeFormat under the current thread
                // culture, not DefaultCultureInfo. Nullable DateTime properties do not match this
                // check and take the general path instead.
                DateTime entryDate = (DateTime)propertyInfo.GetValue(objectValue, null);
                sb.Append(EscapeString(entryDate.ToString(DateTimeFormat)));
            }
            else
            {
                sb.Append(EscapeString(propertyInfo.GetValue(objectValue, null)));
            }

            firstColumn = false;
        }

        /// <summary>
        /// Creates the header of a string by comma seperating each value
        /// </summary>
        private string CreateHeader(List<string> columnNames)
        {
            // Header text comes from CustomColumnNames whenever that list is set, even for
            // DataTable output, whose rows still follow columnNameOrder; the column counts can
            // then differ.
            var names = CustomColumnNames == null ? columnNames : CustomColumnNames.Select(column => column.HeaderName).ToList();

            if (InsertHeaderSpaces)
            {
                return string.Join(Seperator.ToString(), names.Select(InsertSpaces).ToArray());
            }

            return string.Join(Seperator.ToString(), names.ToArray());
        }

        //Method to insert spaces between text
        private string InsertSpaces(string input)
        {
            // Starting as true keeps a leading capital run from getting a space before its second
            // letter.
            bool lastUppercase = true;

            if (string.IsNullOrEmpty(input))
                return string.Empty;

            System.Text.StringBuilder sb = new System.Text.StringBuilder(input.Length + (input.Length / 2));
            // Underscores and dashes become spaces first so "first_name" and "first-name" read as
            // words; a single pass of double-space replacement leaves runs of three or more partly
            // collapsed.
            input = input.Replace("_", " ");
            input = input.Replace("-", " ");
            input = input.Replace("  ", " ");
            input = input.Trim();

            char[] characters = input.ToCharArray();
            // If the input held only separators, Trim leaves it empty and characters[0] throws
            // IndexOutOfRangeException.
            sb.Append(characters[0]);

            for (int i = 1; i < characters.Length; i++)
            {
                // Only ASCII A-Z and 0-9 count as uppercase here; accented or other non-ASCII
                // letters are neither upper nor lower, so they never trigger a space and never
                // reset lastUppercase.
                bool currentUppercase = (characters[i] >= 65 && characters[i] <= 90) || (characters[i] >= 48 && characters[i] <= 57);
                bool nextLowercase = ((i < characters.Length - 1) && (characters[i + 1] >= 97 && characters[i + 1] <= 122));
                bool currentSpace = characters[i] == ' ';
                bool currentLowercase = (characters[i] >= 97 && characters[i] <= 122);

                if (!currentSpace)
                {
                    //Current Uppercase AND lowercase follows last character is lowercase OR current Uppercase and next lowercase
                    if ((currentUppercase && !lastUppercase) ||
                            (currentUppercase && nextLowercase))
                    {
                        sb.Append(' ');
                        lastUppercase = true;
                    }
                    else if (currentLowercase)
                    {
                        lastUppercase = false;
                    }
                }

                sb.Append(characters[i]);
            }

            //Collapse any double spaces
            sb.Replace("  ", " ");

            return sb.ToString();
        }

        #endregion
    }
}
