using System.Collections.Generic;
using System.IO;
using System.Text;
using KellermanSoftware.CsvReports;
using Xunit;

namespace Tests.CsvReports
{
    public class CsvReaderTests
    {
        [Fact]
        public void QuotedFieldsWithSeparatorsQuotesAndLineBreaksParse()
        {
            var rows = new CsvReader().CsvStringToStringList("Name,Note\r\n\"Smith, Jo\",\"said \"\"hi\"\"\nthen left\"\r\n\r\nlast,\n");

            Assert.Equal(3, rows.Count);
            Assert.Equal(new List<string> { "Name", "Note" }, rows[0]);
            Assert.Equal(new List<string> { "Smith, Jo", "said \"hi\"\nthen left" }, rows[1]);
            Assert.Equal(new List<string> { "last", "" }, rows[2]);
        }
    }
}
