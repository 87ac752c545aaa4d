/*
 * Gives the sales-by reports a shared pivot column layout and quote escaping for DataTable.Select
 * filters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace KellermanSoftware.CheapReportsForShopify.Reports
{
    abstract class SalesByReport
    {
        /// <summary>
        /// Adds the name column, then one decimal column per distinct year in ascending order, then
        /// Total. The DefaultView sort orders only the view, not the Rows collection.
        /// </summary>
        protected void AddColumns(string firstColumnName, DataTable outputTable, Dictionary<Tuple<string, int>, double> dictionary)
        {
            outputTable.Columns.Add(firstColumnName);

            var uniqueYears = new SortedSet<int>(dictionary.Keys.Select(x => x.Item2).Distinct());

            foreach (int year in uniqueYears)
            {
                outputTable.Columns.Add(new DataColumn(year.ToString(), typeof(decimal)));
            }

            outputTable.Columns.Add(new DataColumn("Total", typeof(decimal)));
            outputTable.DefaultView.Sort = firstColumnName + " asc";
        }

        protected static string EscapeFilterValue(string value)
        {
            // Doubles single quotes for a quoted filter value; null becomes empty.
            return value == null ? string.Empty : value.Replace("'", "''");
        }
    }
}
