using System.Collections.Generic;
using System.IO;
using System.Text;

namespace KellermanSoftware.CsvReports
{
    /// <summary>
    /// Splits CSV text into rows of fields, one row per call
    /// </summary>
    internal class CsvStreamReader
    {
        private const char Seperator = ',';
        private const char QuoteCharacter = '"';

        private readonly CsvReader _csvReader;

        /// <summary>
        /// Constructor with the reader whose settings are used
        /// </summary>
        public CsvStreamReader(CsvReader csvReader)
        {
            _csvReader = csvReader;
        }

        /// <summary>
        /// Number of rows read so far
        /// </summary>
        public int Position { get; private set; }

        /// <summary>
        /// Wraps the stream in a reader; UTF-8 unless the stream starts with a byte order mark
        /// </summary>
        public TextReader BuildTextReader(Stream stream)
        {
            return new StreamReader(stream, Encoding.UTF8, true);
        }

        /// <summary>
        /// Reads the next row. Quoted fields may hold separators, doubled quotes and line breaks.
        /// Blank lines are skipped. Returns null at the end of the data.
        /// </summary>
        public List<string> ReadRow(TextReader reader)
        {
            var row = new List<string>();
            var field = new StringBuilder();
            bool inQuotes = false;
            bool started = false;
            int value;

            while ((value = reader.Read()) != -1)
            {
                char character = (char)value;

                if (inQuotes)
                {
                    if (character != QuoteCharacter)
                    {
                        field.Append(character);
                    }
                    else if (reader.Peek() == QuoteCharacter)
                    {
                        //"" inside a quoted field is one quote
                        reader.Read();
                        field.Append(QuoteCharacter);
                    }
                    else
                    {
                        inQuotes = false;
                    }

                    continue;
                }

                if (character == '\r' || character == '\n')
                {
                    if (character == '\r' && reader.Peek() == '\n')
                    {
                        reader.Read();
                    }

                    if (started) break;

                    continue;
                }

                started = true;

                if (character == Seperator)
                {
                    row.Add(field.ToString());
                    field.Length = 0;
                }
                else if (character == QuoteCharacter && field.Length == 0)
                {
                    inQuotes = true;
                }
                else
                {
                    field.Append(character);
                }
            }

            if (!started) return null;

            row.Add(field.ToString());
            Position++;

            return row;
        }

        /// <summary>
        /// Column names for data without a header: Column1, Column2, ...
        /// </summary>
        public List<string> GetDummyHeader(int columnCount)
        {
            var header = new List<string>();

            for (int i = 1; i <= columnCount; i++)
            {
                header.Add("Column" + i);
            }

            return header;
        }
    }
}
