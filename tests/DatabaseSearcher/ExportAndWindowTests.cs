using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using KellermanSoftware.DatabaseSearcher.Logic;
using TortaliaSoftware.DatabaseSearcher;
using TortaliaSoftware.DatabaseSearcher.Entities;
using Xunit;

namespace Tests.DatabaseSearcher
{
    public class ExportAndWindowTests
    {
        // Job 6: the export goes through Excel Reports, whose licence refuses the placeholder key
        // the program passes; no workbook is written
        [Fact]
        public void ExportToExcelIsRefusedByTheExcelReportsLicence()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
            Exception ex = Assert.ThrowsAny<Exception>(() => new ExcelExportLogic().ExportToExcel(new SearchParms(), file));
            Assert.Contains("Excel", ex.Message);
            Assert.False(File.Exists(file));
        }

        // The start: the main window is built with its images and icon
        [Fact]
        public void MainWindowIsBuiltWithItsImages()
        {
            using (frmMain form = new frmMain())
            {
                Button search = (Button)typeof(frmMain).GetField("btnSearch", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                Assert.NotNull(search.Image);
                Assert.NotNull(form.Icon);
            }
        }
    }
}
