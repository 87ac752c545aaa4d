using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace KellermanSoftware.CsvReports
{
    /// <summary>
    /// IDataReader implementation
    /// </summary>
    public class CsvDataReader : BaseReader, IDataReader
    {
        private readonly CsvReader _csvReader;
        private readonly TextReader _textReader;
        private readonly string _filePath;
        private readonly CsvStreamReader _csvStreamReader;
        private bool _isClosed;
        /// <summary>
        /// Holds the first data row when there is no header, because BuildHeader has to read that
        /// row to count the columns.
        /// </summary>
        private List<string> _rowForNoHeader;

        /// <summary>
        /// Constructor using a file
        /// </summary>
        /// <param name="csvReader"></param>
        /// <param name="filePath"></param>
        public CsvDataReader(CsvReader csvReader, string filePath)
        {
            _csvReader = csvReader;
            _filePath = filePath;

            _csvStreamReader = new CsvStreamReader(csvReader);

            _textReader = _csvStreamReader.BuildTextReader(
                new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));

            // The first line is consumed during construction, so an empty source throws
            // DataException here.
            BuildHeader();
        }

        /// <summary>
        /// Constructor using a stream
        /// </summary>
        /// <param name="csvReader"></param>
        /// <param name="stream"></param>
        public CsvDataReader(CsvReader csvReader, Stream stream)
        {
            _csvReader = csvReader;

            _csvStreamReader = new CsvStreamReader(csvReader);

            _textReader = _csvStreamReader.BuildTextReader(stream);

            BuildHeader();
        }

        #region IDataReader interface implementation

        /// <summary>
        /// Returns a reference to this reader
        /// </summary>
        /// <returns>IDataReader instance</returns>
        public IDataReader GetData(int i)
        {
            return this;
        }

        /// <summary>
        /// Returns column value
        /// inherited from IDataRecord
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        object IDataRecord.this[int i]
        {
            // Each access builds a record from the current header, row and position.
            get { return new CsvDataRecord(this).GetValue( i); }
        }

        /// <summary>
        /// Returns column value
        /// inherited from IDataRecord
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        object IDataRecord.this[string name]
        {
            // An unknown name gives -1 from GetOrdinal, which the record rejects with
            // ArgumentOutOfRangeException.
            get { return new CsvDataRecord(this).GetValue( GetOrdinal(name)); }
        }

        /// <summary>
        /// Closes CsvDataReader
        /// </summary>
        public void Close()
        {
            if (_textReader != null && !_isClosed)
            {
                // The _isClosed flag makes any later Close call do nothing.
                _textReader.Close();
                _isClosed = true;
            }
        }

        /// <summary>
        /// Returns one schema row per column: its name, ordinal and type (always string)
        /// </summary>
        /// <returns></returns>
        public DataTable GetSchemaTable()
        {
            var table = new DataTable();
            table.Columns.Add("ColumnName", typeof(string));
            table.Columns.Add("ColumnOrdinal", typeof(int));
            table.Columns.Add("DataType", typeof(Type));

            for (int i = 0; i < Header.Count; i++)
            {
                table.Rows.Add(Header[i], i, typeof (string ));
            }

            return table;
        }

        public bool NextResult()
        {
            return Read();
        }

        /// <summary>
        /// inherited from IDataReader, read next portion of CSV data
        /// </summary>
        /// <returns></returns>
        public bool Read()
        {
            if (IsClosed) throw new IOException("Stream is closed");

            // NOTE: This code reads the first row as real data when HasHeader=false
            // We need to save those values from the first valid read
            // Save the first read as the Row returned from the next read
            if (_rowForNoHeader != null && Row == null)
            {
                // This runs once, on the first Read after construction, and returns the buffered
                // row without touching the stream.
                Row = _rowForNoHeader;
                _rowForNoHeader = null;

                return true;
            }

            if (Position >= 1 && Row == null)
            {
                throw new EndOfStreamException("Attempt to read past end of stream");
            }

            // Position is captured before ReadRow, so it refers to the row being read and shows up
            // in cast error messages.
            Position = _csvStreamReader.Position;

            Row = _csvStreamReader.ReadRow(_textReader);

            // A null Row marks the end of data and stays null for later calls.
            if (Row == null) return false;

            return true;   
        }

        /// <summary>
        /// Inherited from IDataReader, always zero
        /// </summary>
        public int Depth { get { return 0; } }

        /// <summary>
        /// inherited from IDataReader
        /// </summary>
        public bool IsClosed { get { return _isClosed; } }

        /// <summary>
        /// inherited from IDataReader, always -1 
        /// as in DataTable class
        /// </summary>
        public int RecordsAffected { get { return -1; } }

        #endregion

        public void Dispose()
        {
            // Only the file path constructor opened its own stream, and only then does Dispose
            // close and dispose the text reader.
            if (!string.IsNullOrEmpty(_filePath))
            {
                Close();
                _textReader.Dispose();
            }
        }

        /// <summary>
        /// Reads the first line of the file and save as the header
        /// </summary>
        private void BuildHeader()
        {
            //read the first row of data
            var readResult = Read();

            if (!readResult) throw new DataException("No data");

            //read the result as the header row
            if (_csvReader.HasHeader)
            {
                Header = Row.ToList();

                RemoveColumnNameSpaces();

                Row = null; //must clear for next Read
            }
            else
            {
                //when HasHeader is false then create default column names
                Header = _csvStreamReader.GetDummyHeader(Row.Count);
                //save as first Row as data so the next Read doesn't skip this line
                _rowForNoHeader = Row;

                Row = null; //must clear for next Read
            }
        }

        /// <summary>
        /// If a column name has spaces remove them
        /// </summary>
        private void RemoveColumnNameSpaces()
        {
            if (_csvReader.RemoveColumnNameSpaces)
            {
                for (int i = 0; i < Header.Count; i++)
                {
                    // For example "First Name" becomes "FirstName"; only space characters are
                    // removed, not tabs.
                    Header[i] = Header[i].Replace(" ", string.Empty);
                }
            }
        }
    }
}
