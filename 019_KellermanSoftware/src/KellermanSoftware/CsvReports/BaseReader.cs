/*
 * Supplies the record accessors shared by the CSV data reader and data record subclasses, which
 * fill Header, Row and Position. Every column is reported as a string. Each typed getter reads the
 * text through GetString and GetValue, parses it with that type's TryParse, and turns a failed
 * parse into an InvalidCastException naming the value, the column and Position. Accessors call
 * VerifyDataExists first, so a read must have set Row. CheckOrdinal bounds each index against
 * Header, so Header must be set before any column access.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace KellermanSoftware.CsvReports
{
    /// <summary>
    /// Implements the base methods needed by IDataReader and IDataRecord
    /// </summary>
    public abstract class BaseReader
    {
        #region IDataRecord based members

        /// <summary>
        /// Column names. Their count is FieldCount and sets the valid ordinal range, whatever the
        /// number of values in the current row.
        /// </summary>
        internal List<string> Header {get; set;}
        /// <summary>
        /// Values of the current row. A null here means either no read yet or past the end, and
        /// VerifyDataExists tells these apart by Position.
        /// </summary>
        internal List<string> Row { get; set; }
        /// <summary>
        /// Row position quoted in cast errors. It is -1 until the first read.
        /// </summary>
        internal int Position { get; set; }
        #endregion

    /// <summary>
        /// Default ctor
     /// </summary>
        protected BaseReader()
        {
            //so the Read logic works
            Position = -1;
        }

        protected List<string> GetColumnList()
        {
            return Header;
        }

        public string GetName(int columnIndex)
        {
            CheckOrdinal(columnIndex); 
        
            return GetColumnList()[columnIndex];
        }

        public string GetDataTypeName(int columnIndex)
        {
            CheckOrdinal(columnIndex);
            return typeof(string).FullName;
        }

        public Type GetFieldType(int columnIndex)
        {
            CheckOrdinal(columnIndex); return typeof (string);
        }

        /// <summary>
        /// Returns the raw text. A row shorter than the header gives an empty string for its
        /// missing trailing columns: with 4 header names and a row of 2 values, GetValue(3) returns
        /// "" while GetValue(4) fails CheckOrdinal.
        /// </summary>
        public object GetValue(int columnIndex)
        {
            VerifyDataExists();
            CheckOrdinal(columnIndex);

            //blank value
            if (columnIndex > Row.Count - 1) return string.Empty;
         
            return Row[columnIndex];
        }

       
        /// <summary>
        /// GetValues, GetBytes and GetChars are not supported and always throw
        /// NotSupportedException.
        /// </summary>
        public int GetValues(object[] values)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Uses a case-sensitive exact match and returns the first matching index, so a duplicated
        /// header name resolves to its earliest column. An unknown name gives -1, which then fails
        /// CheckOrdinal when passed to GetValue.
        /// </summary>
        public int GetOrdinal(string name)
        {
            var columns = GetColumnList();
            for (int i = 0; i < columns.Count; i++)
            {
                if (columns[i] == name) return i;
            }

            return -1;
        }

        /// <summary>
        /// bool.TryParse accepts only "true" or "false" in any casing, so values such as "yes" or
        /// "1" end in an InvalidCastException.
        /// </summary>
        public bool GetBoolean(int columnIndex)
        {
            VerifyDataExists();
            var temp = false;

            if (bool.TryParse(GetString(columnIndex), out temp))
            {
                return temp;
            }

            throw BuildInvalidCastException(GetName(columnIndex),GetString(columnIndex));
        }

        public byte GetByte(int columnIndex)
        {
            VerifyDataExists();
            var temp = (byte ) 0;

            if (byte.TryParse(GetString(columnIndex), out temp))
            {
                return temp;
            }

            throw BuildInvalidCastException(GetName(columnIndex), GetString(columnIndex));
        }

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Succeeds only when the field is exactly one character; an empty field or longer text is
        /// a cast error.
        /// </summary>
        public char GetChar(int columnIndex)
        {
            VerifyDataExists();
            var temp = '\0';

            if (char.TryParse(GetString(columnIndex), out temp))
            {
                return temp;
            }

            throw BuildInvalidCastException(GetName(columnIndex), GetString(columnIndex));
        }

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            throw new NotSupportedException();
        }

        public Guid GetGuid(int columnIndex)
        {
            VerifyDataExists();

            // Any exception from the Guid constructor, such as a malformed or empty value, is
            // rethrown as an InvalidCastException.
            try
            {
                return new Guid(GetString(columnIndex)); //system will throw an error if this is invalid
            }
            catch (Exception)
            {
                throw BuildInvalidCastException(GetName(columnIndex), GetString(columnIndex));
            }
        }

        public short GetInt16(int columnIndex)
        {
            VerifyDataExists();
            var temp = (short) 0;

            if (short.TryParse(GetString(columnIndex), out temp))
            {
                return temp;
            }

            throw BuildInvalidCastException(GetName(columnIndex), GetString(columnIndex));
        }

        public int GetInt32(int columnIndex)
        {
            VerifyDataExists();
            var temp = 0;

            if (int.TryParse(GetString(columnIndex), out temp))
            {
                return temp;
            }

            throw BuildInvalidCastException(GetName(columnIndex), GetString(columnIndex));
        }

        public long GetInt64(int columnIndex)
        {
            VerifyDataExists();
            var temp = (long) 0;

            if (long.TryParse(GetString(columnIndex), out temp))
            {
                return temp;
            }

            throw BuildInvalidCastException(GetName(columnIndex), GetString(columnIndex));
        }

        public float GetFloat(int columnIndex)
        {
            VerifyDataExists();
            var temp = (float) 0;

            // float.TryParse uses the current culture, so the expected decimal separator depends
            // on the thread's culture settings.
            if (float.TryParse(GetString(columnIndex), out temp))
            {
                return temp;
            }

            throw BuildInvalidCastException(GetName(columnIndex), GetString(columnIndex));
        }

        public double GetDouble(int columnIndex)
        {
            VerifyDataExists();
            var temp = (double) 0;

            if (double.TryParse(GetString(columnIndex), out temp))
            {
                return temp;
            }

            throw BuildInvalidCastException(GetName(columnIndex), GetString(columnIndex));
        }

        /// <summary>
        /// Every typed getter reads through this method. A null value is passed on as null rather
        /// than converted.
        /// </summary>
        public string GetString(int columnIndex)
        {
            VerifyDataExists();
            var obj = GetValue(columnIndex);
            if (obj == null) return null;

            return obj.ToString();
        }

        public decimal GetDecimal(int columnIndex)
        {
            VerifyDataExists();
            var temp = new decimal();

            if (decimal.TryParse(GetString(columnIndex), out temp))
            {
                return temp;
            }

            throw BuildInvalidCastException(GetName(columnIndex), GetString(columnIndex));
        }

        public DateTime GetDateTime(int columnIndex)
        {
            VerifyDataExists();
            var temp = DateTime.MinValue;

            if (DateTime.TryParse(GetString(columnIndex), out temp))
            {
                return temp;
            }

            throw BuildInvalidCastException(GetName(columnIndex), GetString(columnIndex));
        }

        /// <summary>
        /// Fields are never reported as null; an empty field reads as an empty string instead.
        /// </summary>
        public bool IsDBNull(int columnIndex)
        {
            VerifyDataExists();
            return false;
        }

        public int FieldCount
        {
            get { return GetColumnList().Count; }
        }

        /// <summary>
        /// The order of the two checks matters. With Position still at -1, 0 or 1 and no row, it
        /// reports that no read has happened. A null row at any later position is treated as
        /// reading past the end.
        /// </summary>
        private void VerifyDataExists()
        {
            //has the Read method not been called yet?
            if (Position <= 1 && Row == null)
            {
                throw new DataException("No data has been read, perform a Read");
            }

            //Have you tried to read past end of file?
            if (Row == null)
            {
                throw new EndOfStreamException("Attempt to read past end of stream");
            }
        }

        /// <summary>
        /// Valid ordinals run from 0 to Header.Count - 1. With 3 header names, 0 to 2 pass, and 3
        /// or -1 throw ArgumentOutOfRangeException.
        /// </summary>
        private void CheckOrdinal(int columnIndex)
        {
            var columns = GetColumnList();

            //ordinal out of range
            if (columnIndex < 0 || columnIndex > columns.Count - 1)
            {
                throw new ArgumentOutOfRangeException(string.Format("Invalid ordinal {0} for column. Valid range of columns is 0 to {1} for this CSV file.", columnIndex, columns.Count - 1));
            }
        }

        private InvalidCastException BuildInvalidCastException(string column, string value)
        {
            return new InvalidCastException(string.Format("Cannot cast value '{0}' for column {1} at row {2}", value, column, Position));
        }
    }
}
