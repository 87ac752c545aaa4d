/*
 * Writes search results to an Excel workbook. It first adds a Matches sheet listing every result,
 * then, unless the search was a schema search, adds one sheet holding the rows of each result's
 * table. Both builders add to the same workbook object, and nothing reaches the file until
 * SaveWorkbook runs after both have finished.
 */
using System.Collections.Generic;
using System.Data;
using KellermanSoftware.DatabaseSearcher.Entities;
using KellermanSoftware.ExcelReports;

namespace KellermanSoftware.DatabaseSearcher.Logic
{
    class ExcelExportLogic
    {
        public void ExportToExcel(SearchParms parms, string fileName)
        {
            ExcelReportsGenerator generator = new ExcelReportsGenerator("YOUR-COMPANY-NAME",
                    "YOUR-EXCEL-REPORTS-LICENSE-KEY");
            Workbook workbook = generator.WorkbookFactory(fileName);
            BuildMatchesWorksheet(parms, generator, workbook);
            BuildTableWorksheets(parms, generator, workbook);
            generator.SaveWorkbook(workbook);
        }

        private void BuildMatchesWorksheet(SearchParms parms,
            ExcelReportsGenerator generator,
            Workbook workbook)
        {
            var columns = new List<ColumnDefinition>()
            {
                new ColumnDefinition("DatabaseName"),
                new ColumnDefinition("TableName"),
                new ColumnDefinition("Matches"),
                new ColumnDefinition("SQL")
            };

            var worksheet = generator.AddWorksheet(workbook, "Matches", columns);
            // Every entry in Results supplies a row, including results that have no table data and
            // so get no sheet of their own below.
            generator.FillFromClassList(worksheet, parms.Results);
        }

        private static void BuildTableWorksheets(SearchParms parms,
            ExcelReportsGenerator generator,
            Workbook workbook)
        {
            if (parms.SchemaSearch)
            {
                // Schema searches stop here, so their workbook holds only the Matches sheet.
                return;
            }
            foreach (SearchResult result in parms.Results)
            {
                if (result.TableResult == null)
                {
                    // Results with no table, or with an empty one, get no sheet.
                    continue;
                }

                if (result.TableResult.Rows.Count == 0)
                {
                    continue;
                }

                string sheetName;
                //Match style of {database}.{table} unless we are only searching one database
                if (parms.Databases.Count > 1)
                {
                    // With several databases, database Sales and table Customer give the sheet
                    // name Sales.Customer, which keeps same-named tables from different databases
                    // apart.
                    sheetName = $"{result.DatabaseName}.{result.TableName}";
                }
                else
                {
                    sheetName = result.TableName;
                }

                //Required..seems like excel breaks with worksheet > 30 chars
                if (sheetName.Length > 30)
                {
                    // For example, a 35-character name keeps only its first 30 characters.
                    sheetName = sheetName.Substring(0, 30);
                }

                var worksheet = generator.AddWorksheet(workbook, sheetName);
                DataTable dt = result.TableResult;
                generator.FillFromDataTable(worksheet, dt);
            }
        }

    }
}
