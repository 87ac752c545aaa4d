/*
 * Builds a workbook with an Orders sheet filled from a list of objects and a Cities sheet filled
 * from a DataTable, then saves it. It opens the saved file with the OfficeOpenXml package to print
 * every sheet name and two cells of Orders. The generator holds the workbook until SaveWorkbook
 * writes it to the path given to WorkbookFactory, and the read-back only sees what that save put
 * on disk.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using KellermanSoftware.ExcelReports;
using OfficeOpenXml;

namespace Examples
{
    /// <summary>
    /// excel [file]: writes a two-sheet workbook (a temp file by default), then prints its sheet names and a cell.
    /// </summary>
    internal static class ExcelExample
    {
        /// <summary>
        /// Each property becomes a column of the Orders sheet, giving a mix of text, decimal and
        /// date values.
        /// </summary>
        public class Order
        {
            public string CustomerName { get; set; }
            public decimal Amount { get; set; }
            public DateTime OrderDate { get; set; }
        }

        public static void Run(string[] args)
        {
            string path = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "orders.xlsx");
            var generator = new ExcelReportsGenerator();

            Workbook workbook = generator.WorkbookFactory(path);
            Worksheet orders = generator.AddWorksheet(workbook, "Orders");
            generator.FillFromClassList(orders, new List<Order>
            {
                new Order { CustomerName = "Ann", Amount = 12.5m, OrderDate = new DateTime(2020, 5, 1) },
                new Order { CustomerName = "Bo", Amount = 7m, OrderDate = new DateTime(2020, 5, 2) },
            });

            // FillFromDataTable receives these column names and types; the table has one row,
            // Springfield with 2.
            var table = new DataTable();
            table.Columns.Add("City", typeof(string));
            table.Columns.Add("Customers", typeof(int));
            table.Rows.Add("Springfield", 2);
            Worksheet cities = generator.AddWorksheet(workbook, "Cities");
            generator.FillFromDataTable(cities, table);

            // Must run before the ExcelPackage below opens the file.
            generator.SaveWorkbook(workbook);
            Console.WriteLine("Wrote " + path);

            using (var package = new ExcelPackage(new FileInfo(path)))
            {
                foreach (ExcelWorksheet sheet in package.Workbook.Worksheets)
                    Console.WriteLine("Sheet: " + sheet.Name);
                // Looked up by the name given to AddWorksheet, so renaming the sheet there means
                // changing it here too.
                ExcelWorksheet first = package.Workbook.Worksheets["Orders"];
                // A1 and A2 are the first two cells of the first column, which shows whether a
                // header row sits above the first order.
                Console.WriteLine("Orders!A1 = " + first.Cells["A1"].Value + ", Orders!A2 = " + first.Cells["A2"].Value);
            }
        }
    }
}
