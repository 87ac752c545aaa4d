using System;
using System.Data;

namespace KellermanSoftware.CsvReports
{
    /// <summary>
    /// IDataRecord implementation
    /// </summary>
    public class CsvDataRecord : BaseReader, IDataRecord
    {
        /// <summary>
        /// Holds references to the reader's header and row as they are when the record is built,
        /// along with its position.
        /// </summary>
        public CsvDataRecord(CsvDataReader csvDataReader)
        {
            Header = csvDataReader.Header;
            Row = csvDataReader.Row;
            Position = csvDataReader.Position;
        }

        #region IDataRecord implementation

        /// <summary>
        /// Not supported for a single record
        /// </summary>
        public IDataReader GetData(int i)
        {
            // A single record has no nested reader, unlike CsvDataReader.GetData, which returns
            // itself.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns column value
        /// </summary>
        /// <param name="columnIndex"></param>
        /// <returns></returns>
        object IDataRecord.this[int columnIndex]
        {
            get
            {
                return base.GetValue( columnIndex);
            }
        }

        /// <summary>
        /// Returns column value
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        object IDataRecord.this[string columnName]
        {
            get
            {
                // An unknown name gives -1 from GetOrdinal, so GetValue throws
                // ArgumentOutOfRangeException.
                return base.GetValue(base.GetOrdinal(columnName));
            }
        }

        #endregion
    }
}
