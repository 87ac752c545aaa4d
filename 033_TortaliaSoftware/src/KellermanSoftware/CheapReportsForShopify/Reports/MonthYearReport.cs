using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace KellermanSoftware.CheapReportsForShopify.Reports
{
    /// <summary>
    /// Sales per month: one row per month (January to December), one column per year and a Total,
    /// from the Total of each order (its first row); a hidden SortBy column keeps calendar order.
    /// </summary>
    class MonthYearReport : SalesByReport
    {
        public DataTable Build(DataTable data)
        {
            var monthYearDictionary = new Dictionary<Tuple<string, int>, double>();
            var monthNumbers = new Dictionary<string, int>();
            var countedOrders = new HashSet<string>();

            foreach (DataRow row in data.Rows)
            {
                // Line items of one order share its Name; the order is counted once.
                if (!countedOrders.Add(row["Name"].ToString()))
                    continue;

                DateTime createdAt;
                double total;
                if (!DateTime.TryParse(row["Createdat"].ToString(), out createdAt)
                    || !double.TryParse(row["Total"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out total)
                    || total == 0)
                    continue;

                string month = CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(createdAt.Month);
                monthNumbers[month] = createdAt.Month;
                var key = new Tuple<string, int>(month, createdAt.Year);
                double sum;
                monthYearDictionary.TryGetValue(key, out sum);
                monthYearDictionary[key] = sum + total;
            }

            var outputTable = new DataTable();
            AddColumns("Month", outputTable, monthYearDictionary);
            outputTable.Columns.Add(new DataColumn("SortBy", typeof(int)));
            outputTable.DefaultView.Sort = "SortBy asc";

            foreach (KeyValuePair<Tuple<string, int>, double> kvp in monthYearDictionary)
            {
                DataRow[] rows = outputTable.Select("Month = '" + EscapeFilterValue(kvp.Key.Item1) + "'");
                DataRow row;
                if (rows.Length > 0)
                {
                    row = rows[0];
                }
                else
                {
                    row = outputTable.NewRow();
                    row["Month"] = kvp.Key.Item1;
                    row["SortBy"] = monthNumbers[kvp.Key.Item1];
                    row["Total"] = 0m;
                    outputTable.Rows.Add(row);
                }

                // Each month and year is one entry of the dictionary, so its cell is set once.
                row[kvp.Key.Item2.ToString()] = (decimal)kvp.Value;
                row["Total"] = (decimal)row["Total"] + (decimal)kvp.Value;
            }

            return outputTable;
        }
    }
}
