using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml;

namespace KellermanSoftware.NetLoggingLibrary
{
    /// <summary>
    /// Object logging will take an object, dataset, datatable, dataview, or exception and write
    /// out the properties and values for easier reading
    /// </summary>
    public static class ObjectLogging
    {
        /// <summary>
        /// Recursively gets all the exception details including all inner exceptions.
        /// </summary>
        /// <param name="ex">The exception object</param>
        /// <param name="indent">On the first call indent should be String.Empty</param>
        /// <returns></returns>
        public static string GetExceptionLines(Exception ex, string indent)
        {
            string message;
            string source;
            string targetSite;
            string stackTrace;

            if (ex == null)
            {
                return "\r\nException object is null\r\n";
            }

            message = ex.Message;
            source = ex.Source;
            targetSite = ex.TargetSite == null ? string.Empty : ex.TargetSite.ToString();
            stackTrace = ex.StackTrace;

            string data = string.Empty;
            // Each nesting level adds four spaces, and inner exceptions get one more, so a chain
            // reads as a stepped outline.
            indent = indent + "    ";
            foreach (object key in ex.Data.Keys)
            {
                // Key and value are appended with no separator between them; each pair ends with a
                // line break.
                data = data + "Key: " + key?.ToString();
                data = data + "Value: " + ex.Data[key]?.ToString();
                data += "\r\n";
            }


            if (message == null || message.Trim().Length == 0)
                message = "(null)";
            if (ex.TargetSite == null || ex.TargetSite.ToString().Trim().Length == 0)
                targetSite = "(null)";
            // This tests the dictionary's ToString, not whether it has entries, so an empty Data
            // still prints an empty line rather than "(null)".
            if (ex.Data == null || ex.Data.ToString().Trim().Length == 0)
                data = "(null)";
            if (source == null || source.Trim().Length == 0)
                source = "(null)";
            if (stackTrace == null || stackTrace.Trim().Length == 0)
                stackTrace = "(null)";

            message = "\r\n" + indent + "Message: " + message;
            source = indent + "Source: " + source;
            targetSite = indent + "Target Site: " + targetSite;
            stackTrace = indent + "Stack Trace: " + stackTrace;
            data = indent + "Data: " + data;

            var s = message + "\r\n" + source + "\r\n" + targetSite + "\r\n" + stackTrace + "\r\n" + data;

            if (ex.InnerException != null)
            {
                // Recurses once per inner exception; a chain of three gives three indented blocks.
                s += "\r\n" + GetExceptionLines(ex.InnerException, indent + " ");
            }

            return s;
        }


        /// <summary>
        /// Returns the values and types from an object property and field
        /// so that they may be written to a log or message box
        /// </summary>
        /// <param name="value">The object to get information from</param>
        /// <returns></returns>
        public static string GetObjectLines(object value)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(4096);
            int i = 0;
            int maxLength = 0;

            if (value == null)
                return "\r\nObject is null\r\n";

            Type t = value.GetType();

            sb.Append("\r\n");
            sb.Append("*Object Type: ");
            sb.Append(t.ToString());
            sb.Append("\r\n");

            var fields = ReflectionHelper.GetFields(t);
            var properties = ReflectionHelper.GetProperties(t);

            // Holds field and property names together so they can be sorted into one alphabetical
            // listing.
            string[] all = new string[properties.Length + fields.Length];

            foreach (System.Reflection.FieldInfo fi in fields)
            {
                all[i] = fi.Name;
                // The longest name sets the padding width, so every "=" lines up in one column.
                maxLength = Math.Max(maxLength, all[i].Length);
                i++;
            }

            foreach (var pi in properties)
            {
                all[i] = pi.Name;
                maxLength = Math.Max(maxLength, all[i].Length);
                i++;
            }

            Array.Sort(all, 0, all.Length);

            for (int j = 0; j < all.Length; j++)
            {
                var hasField = false;

                // Fields are searched first; a property is printed only when no field has that
                // name.
                foreach (System.Reflection.FieldInfo fi in fields)
                {
                    if (fi.Name == all[j])
                    {
                        hasField = true;
                        sb.Append(fi.Name.PadRight(maxLength, ' '));
                        sb.Append(" = ");
                        // Reads the value twice, once for the null test and once for the text.
                        sb.Append(fi.GetValue(value) == null ? "(null)" : fi.GetValue(value).ToString());
                        sb.Append(" [");
                        sb.Append(fi.FieldType);
                        sb.Append("]\r\n");
                        break;
                    }
                }

                if (!hasField)
                {
                    foreach (var pi in properties)
                    {
                        if (pi.Name == all[j])
                        {
                            sb.Append(pi.Name.PadRight(maxLength, ' '));
                            sb.Append(" = ");
                            sb.Append(pi.GetValue(value, null) == null ? "(null)" : pi.GetValue(value, null).ToString());
                            sb.Append(" [");
                            sb.Append(pi.PropertyType);
                            sb.Append("]\r\n");
                            break;
                        }
                    }
                }

            }

            sb.Append(" ");

            return sb.ToString();
        }

        /// <summary>
        /// Gets the dataset values and types but only up to the maximum rows you specify
        /// </summary>
        /// <param name="dataset">The dataset to get information from</param>
        /// <param name="maxRows">The maximum rows to display</param>
        /// <returns></returns>
        public static string GetDataSetLines(DataSet dataset, int maxRows)
        {
            StringBuilder sb = new StringBuilder();

            // Throws if dataset is null; only the table method below guards against null.
            foreach (DataTable temp in dataset.Tables)
            {
                sb.Append("\r\n");
                sb.Append(ObjectLogging.GetDataTableLines(temp, maxRows));
            }

            sb.Append(" ");

            return sb.ToString();
        }

        /// <summary>
        /// Gets the datatable values and types but only up to the maximum rows you specify
        /// </summary>
        /// <param name="table">The datatable to get information from</param>
        /// <param name="maxRows">The maximum rows to display</param>
        /// <returns></returns>
        public static string GetDataTableLines(DataTable table, int maxRows)
        {
            int maxLen = 0;

            // Checked before the null table test, so a zero or negative maxRows throws even for a
            // null table.
            if (maxRows <= 0)
            {
                throw new ArgumentOutOfRangeException("maxRows");
            }

            if (table == null)
                return "\r\nDataTable is null\r\n";

            if (table.Rows.Count == 0)
                return "\r\nNo Rows\r\n";

            StringBuilder sb = new StringBuilder(table.Rows.Count * 256);

            sb.Append("\r\n");

            string[] colummnNames = new string[table.Columns.Count];

            for (int i = 0; i < table.Columns.Count; i++)
            {
                // Columns are looked up by column name.
                colummnNames[i] = table.Columns[i].ColumnName;
                maxLen = Math.Max(colummnNames[i].Length, maxLen);
            }

            // Columns print in alphabetical order, not table order.
            Array.Sort(colummnNames, 0, colummnNames.Length);

            int rowIndex = 0;

            foreach (DataRow row in table.Rows)
            {
                sb.Append("**Row ");
                sb.Append(rowIndex.ToString());
                sb.Append(" (");
                sb.Append(row.RowState.ToString());
                sb.Append(")\r\n");

                for (int i = 0; i < colummnNames.Length; i++)
                {
                    sb.Append(colummnNames[i].PadRight(maxLen, ' '));
                    sb.Append(" = ");
                    sb.Append(row[colummnNames[i]] == System.DBNull.Value ? "(null)" : row[colummnNames[i]].ToString());
                    sb.Append(" [");
                    sb.Append(row[colummnNames[i]].GetType().ToString());
                    sb.Append("]\r\n");
                }

                rowIndex++;

                // Stops after maxRows rows; with maxRows 2 and 5 rows only rows 0 and 1 are
                // printed.
                if (rowIndex >= maxRows) break;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Gets the dataview values and types but only up to the maximum rows you specify
        /// </summary>
        /// <param name="view">The dataview to get information from</param>
        /// <param name="maxRows">The maximum rows to display</param>
        /// <returns></returns>
        public static string GetDataViewLines(DataView view, int maxRows)
        {
            if (view == null)
                return "\r\nDataView is null\r\n";

            // ToTable copies the view's visible rows in view order, so filters and sorting carry
            // over.
            return ObjectLogging.GetDataTableLines(view.ToTable(), maxRows);
        }

        public static string GetXmlDocumentString(XmlDocument document)
        {
            return document.OuterXml;
        }
    }
}
