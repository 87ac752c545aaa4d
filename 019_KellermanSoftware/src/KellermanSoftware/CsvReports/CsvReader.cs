using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace KellermanSoftware.CsvReports
{
    /// <summary>
    /// Reads CSV from a file, stream or string into a DataTable, dictionaries, classes or lists
    /// </summary>
    public class CsvReader
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public CsvReader()
            : this(string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Constructor that sets userName and licenseKey
        /// </summary>
        public CsvReader(string userName, string licenseKey)
        {
            LicenseChecker.CheckLicense(userName, licenseKey);
            HasHeader = true;
            RemoveColumnNameSpaces = true;
        }

        #region Properties

        /// <summary>
        /// The first row holds the column names; when false the columns are named Column1, Column2, ...
        /// </summary>
        public bool HasHeader { get; set; }

        /// <summary>
        /// Removes spaces from the column names of the header, "First Name" becomes "FirstName"
        /// </summary>
        public bool RemoveColumnNameSpaces { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Reads a CSV file into a DataTable of string columns
        /// </summary>
        public DataTable CsvFileToDataTable(string filePath)
        {
            using (var reader = new CsvDataReader(this, filePath))
            {
                return DataReaderToDataTable(reader);
            }
        }

        /// <summary>
        /// Reads a CSV stream into a DataTable of string columns
        /// </summary>
        public DataTable CsvStreamToDataTable(Stream stream)
        {
            using (var reader = new CsvDataReader(this, stream))
            {
                return DataReaderToDataTable(reader);
            }
        }

        /// <summary>
        /// Reads a CSV string into one dictionary of column name and value per row
        /// </summary>
        public List<Dictionary<string, string>> CsvStringToDictionary(string csv)
        {
            var rows = new List<Dictionary<string, string>>();

            using (var reader = new CsvDataReader(this, StringToStream(csv)))
            {
                while (reader.Read())
                {
                    var row = new Dictionary<string, string>();

                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        row[reader.GetName(i)] = reader.GetString(i);
                    }

                    rows.Add(row);
                }
            }

            return rows;
        }

        /// <summary>
        /// Reads a CSV string into a list of classes; each column sets the property of the same name
        /// </summary>
        public List<T> CsvStringToObjectList<T>(string csv) where T : class, new()
        {
            var properties = typeof(T).GetProperties().Where(o => o.CanWrite).ToList();
            var list = new List<T>();

            using (var reader = new CsvDataReader(this, StringToStream(csv)))
            {
                while (reader.Read())
                {
                    var objectValue = new T();

                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        var propertyInfo = properties.FirstOrDefault(o => o.Name == reader.GetName(i));

                        if (propertyInfo == null) continue;

                        //the writer writes a null value as an empty field
                        var value = reader.GetString(i);
                        if (value.Length == 0 && Nullable.GetUnderlyingType(propertyInfo.PropertyType) != null) value = null;

                        propertyInfo.SetValue(objectValue, ConvertLogic.ChangeType(value, propertyInfo.PropertyType, CultureInfo.CurrentCulture), null);
                    }

                    list.Add(objectValue);
                }
            }

            return list;
        }

        /// <summary>
        /// Reads a CSV string into a list of rows, the header row included
        /// </summary>
        public List<List<string>> CsvStringToStringList(string csv)
        {
            return CsvStreamToStringList(StringToStream(csv));
        }

        /// <summary>
        /// Reads a CSV stream into a list of rows, the header row included
        /// </summary>
        public List<List<string>> CsvStreamToStringList(Stream stream)
        {
            var csvStreamReader = new CsvStreamReader(this);
            var textReader = csvStreamReader.BuildTextReader(stream);
            var rows = new List<List<string>>();
            List<string> row;

            while ((row = csvStreamReader.ReadRow(textReader)) != null)
            {
                rows.Add(row);
            }

            return rows;
        }

        #endregion

        #region Private Methods

        private static DataTable DataReaderToDataTable(CsvDataReader reader)
        {
            var table = new DataTable();

            foreach (DataRow column in reader.GetSchemaTable().Rows)
            {
                table.Columns.Add((string)column["ColumnName"], (Type)column["DataType"]);
            }

            while (reader.Read())
            {
                var values = new object[reader.FieldCount];

                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = reader.GetString(i);
                }

                table.Rows.Add(values);
            }

            return table;
        }

        private static Stream StringToStream(string csv)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(csv));
        }

        #endregion
    }
}
