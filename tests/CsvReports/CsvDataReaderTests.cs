/*
 * Tests the IDataReader built over a CsvReader, fed either a file path or a stream. Column names
 * come from the header row, with spaces removed unless the reader is told to keep them, or become
 * Column1, Column2 and so on when there is no header. Every field is typed as string and converted
 * by the typed getters. The tests check how reads fail before the first row, past the last row,
 * after Close, and on short or malformed rows.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using KellermanSoftware.Common;
using KellermanSoftware.CsvReports;
using Xunit;

namespace Tests.CsvReports
{
    public class CsvDataReaderTests
    {
        /// <summary>
        /// Wraps a CSV string as UTF-8 bytes so the reader can take a stream instead of a file.
        /// </summary>
        private static Stream ToStream(string csv)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(csv));
        }

        [Fact]
        public void FileIsReadThroughTypedGettersAndSchema()
        {
            string path = FileUtil.GetTempFileName(".csv");
            // The quoted name contains a comma and must stay one field. The header "Full Name"
            // becomes "FullName".
            File.WriteAllText(path, "Id,Full Name,Active,Price,Key,Born\r\n7,\"Doe, J\",True,2,d3b07384-d9a0-4c9b-8f3e-2b1a5c6d7e8f,2020-05-06\r\n");

            using (IDataReader reader = new CsvDataReader(new CsvReader(), path))
            {
                Assert.Equal(6, reader.FieldCount);
                Assert.Equal("FullName", reader.GetName(1));
                Assert.Equal(1, reader.GetOrdinal("FullName"));
                // Price is typed as string like every other column, whatever its values look like.
                Assert.Equal(typeof(string), reader.GetFieldType(3));
                // The schema and the names can be read before the first Read. Values can be read
                // only after it.
                DataTable schema = reader.GetSchemaTable();
                Assert.Equal(6, schema.Rows.Count);
                Assert.Equal("FullName", schema.Rows[1]["ColumnName"]);
                Assert.Equal(1, schema.Rows[1]["ColumnOrdinal"]);
                Assert.Equal(typeof(string), schema.Rows[1]["DataType"]);

                Assert.True(reader.Read());
                // The same text field converts to both Int32 and Int64, and the text "2" below
                // converts to both decimal and double.
                Assert.Equal(7, reader.GetInt32(0));
                Assert.Equal(7L, reader.GetInt64(0));
                Assert.Equal("Doe, J", reader["FullName"]);
                Assert.Equal("Doe, J", reader[1]);
                Assert.True(reader.GetBoolean(2));
                Assert.Equal(2m, reader.GetDecimal(3));
                Assert.Equal(2d, reader.GetDouble(3));
                Assert.Equal(new Guid("d3b07384-d9a0-4c9b-8f3e-2b1a5c6d7e8f"), reader.GetGuid(4));
                Assert.Equal(new DateTime(2020, 5, 6), reader.GetDateTime(5));
                Assert.False(reader.IsDBNull(1));
                // There is only one data row, so the second Read returns false.
                Assert.False(reader.Read());
            }

            File.Delete(path);
        }

        [Fact]
        public void ReadingOutsideTheDataFailsAsTheReaderChecksSay()
        {
            var reader = new CsvDataReader(new CsvReader(), ToStream("A,B\n1,2\n"));

            // Before the first Read there is no current row, and reading raises a DataException.
            Assert.Throws<DataException>(() => reader.GetString(0));
            Assert.True(reader.Read());
            // Index 2 is past the two columns A and B.
            Assert.Throws<ArgumentOutOfRangeException>(() => reader.GetString(2));
            // The lookup is case sensitive: "a" does not match the header "A". GetOrdinal answers
            // -1, while the indexer throws.
            Assert.Equal(-1, reader.GetOrdinal("a"));
            Assert.Throws<ArgumentOutOfRangeException>(() => ((IDataRecord)reader)["a"]);
            Assert.False(reader.Read());
            // Once Read has returned false, both the getters and any further Read throw
            // EndOfStreamException.
            Assert.Throws<EndOfStreamException>(() => reader.GetString(0));
            Assert.Throws<EndOfStreamException>(() => reader.Read());

            reader.Close();
            Assert.True(reader.IsClosed);
            // After Close, a read throws IOException rather than EndOfStreamException.
            Assert.Throws<IOException>(() => reader.Read());
        }

        [Fact]
        public void MalformedRowsGiveBlanksOrCastErrorsWithTheRow()
        {
            // The second data row has only two of the three fields.
            var reader = new CsvDataReader(new CsvReader(), ToStream("A,B,C\n1,2,3\nx,4\n"));
            reader.Read();
            Assert.True(reader.Read());

            // The missing third field reads as an empty string, not as null or an error.
            Assert.Equal(string.Empty, reader.GetString(2));
            var ex = Assert.Throws<InvalidCastException>(() => reader.GetInt32(0));
            // The message names the value, the column and the data row counted from 1 after the
            // header. Here 'x' sits in column A of the second data row.
            Assert.Equal("Cannot cast value 'x' for column A at row 2", ex.Message);
            // The text "4" is neither a boolean nor a GUID, so both getters throw a cast error.
            Assert.Throws<InvalidCastException>(() => reader.GetBoolean(1));
            Assert.Throws<InvalidCastException>(() => reader.GetGuid(1));
        }

        [Fact]
        public void WithoutHeaderTheFirstRowIsDataUnderDummyNames()
        {
            // With HasHeader false, the first line is data, so two Reads succeed over the two
            // lines.
            var reader = new CsvDataReader(new CsvReader { HasHeader = false }, ToStream("1,a b\n2,c\n"));

            // The generated names count columns from 1.
            Assert.Equal("Column1", reader.GetName(0));
            Assert.Equal("Column2", reader.GetName(1));
            Assert.True(reader.Read());
            // Spaces inside data values are kept. Only header names lose their spaces by default.
            Assert.Equal("a b", reader.GetString(1));
            Assert.True(reader.Read());
            Assert.Equal(2, reader.GetInt32(0));
            Assert.False(reader.Read());
        }

        [Fact]
        public void HeaderSpacesAreKeptWhenAsked()
        {
            var reader = new CsvDataReader(new CsvReader { RemoveColumnNameSpaces = false }, ToStream("Created at\n1\n"));
            Assert.Equal("Created at", reader.GetName(0));
        }

        [Fact]
        public void EmptySourceOrMissingFileFailsAtConstruction()
        {
            // A source holding only a line break has no header, so the constructor fails at once
            // with "No data" instead of waiting for the first Read.
            var ex = Assert.Throws<DataException>(() => new CsvDataReader(new CsvReader(), ToStream("\r\n")));
            Assert.Equal("No data", ex.Message);
            // The test expects this temp name not to exist yet, so the path constructor throws
            // FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => new CsvDataReader(new CsvReader(), FileUtil.GetTempFileName(".csv")));
        }
    }
}
