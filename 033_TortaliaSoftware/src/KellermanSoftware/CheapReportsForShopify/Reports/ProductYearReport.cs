/*
 * Turns order line-item rows into a pivot of net sales per product per year.
 * BuildProductYearDictionary sums line price minus discount, keyed by product name and
 * order-creation year. BuildOutputTable then lays those sums out with one Product column, one
 * decimal column per year and a Total column, giving one row per product. Build runs the two steps
 * in that order and returns the table.
 */
using KellermanSoftware.CheapReportsForShopify;
using KellermanSoftware.CheapReportsForShopify.Reports;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace KellermanSoftware.CheapReportsForShopify.Reports
{
    class ProductYearReport
    {
        public DataTable Build(DataTable data)
        {
            var productYearDictionary = BuildProductYearDictionary(data);
            var outputDataTable = BuildOutputTable(productYearDictionary);
            return outputDataTable;

        }

        private DataTable BuildOutputTable(Dictionary<Tuple<string, int>, double> productYearDictionary)
        {
            DataTable returnTable = new DataTable();
            returnTable.Columns.Add("Product");

            // The SortedSet orders the years ascending, so the year columns run oldest to newest,
            // for example 2021, 2022, 2023.
            var allYears = new SortedSet<int>(productYearDictionary.Keys.Select(x => x.Item2).Distinct());

            foreach (var year in allYears)
            {
                returnTable.Columns.Add(new DataColumn(year.ToString(), typeof(decimal)));
            }

            returnTable.Columns.Add(new DataColumn("Total", typeof(decimal)));

            // With no accepted rows, the result has only the Product and Total columns and no
            // rows.
            if (!allYears.Any())
                return returnTable;

            var maxYear = allYears.Max().ToString();

            // Only the DefaultView is sorted, newest year descending. The Rows collection keeps
            // insertion order.
            returnTable.DefaultView.Sort = maxYear + " desc";

            foreach (var entry in productYearDictionary)
            {

                var productName = entry.Key.Item1;

                // Single quotes are doubled to escape them in the Select filter, so O'Neil becomes
                // 'O''Neil'.
                DataRow[] rows = returnTable.Select("Product = '" + (productName ?? string.Empty).Replace("'", "''") + "'");

                if (rows.Length > 0)
                {

                    DataRow author = rows[0];

                    double dTotal;
                    bool parseResultTotal = double.TryParse(Convert.ToString(author["Total"], CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out dTotal);

                    if (parseResultTotal)
                    {
                        double dYear;
                        // A product gets a second year after its row exists. That year's cell is
                        // still DBNull, so the parse fails and dYear falls back to 0. For example,
                        // a row holding 2022=10 and Total=10, plus an entry (product, 2023)=5,
                        // becomes 2023=5 and Total=15.
                        bool parseResult = double.TryParse(Convert.ToString(author[entry.Key.Item2.ToString()], CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out dYear);

                        if (!parseResult)
                        {
                            dYear = 0;
                        }

                        author[entry.Key.Item2.ToString()] = dYear + entry.Value;
                        author["Total"] = dTotal + entry.Value;
                    }

                }
                else
                {
                    var row = returnTable.NewRow();
                    row["Product"] = entry.Key.Item1;
                    row[entry.Key.Item2.ToString()] = entry.Value;
                    row["Total"] = entry.Value;
                    returnTable.Rows.Add(row);
                }
            }

            return returnTable;
        }

        private Dictionary<Tuple<string, int>, double> BuildProductYearDictionary(DataTable data)
        {
            Dictionary<Tuple<string, int>, double> returnValue = new Dictionary<Tuple<string, int>, double>();


            foreach (DataRow row in data.Rows)
            {
                DateTime createdAt;

                //KEY = Product Name and Year
                //Value = Total

                if (row["Createdat"] != null & row["Lineitemprice"] != null & row["Total"] != null)
                {
                    if (DateTime.TryParse(row["Createdat"].ToString(), out createdAt))
                    {

                        double total;
                        if (double.TryParse(row["Total"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out total))
                        {
                            // Rows whose order Total is zero are left out, even when their line
                            // price is nonzero.
                            if (total == 0)
                                continue;

                            double lineItemPrice;
                            if (double.TryParse(row["Lineitemprice"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out lineItemPrice))
                            {
                                double discountAmount;
                                // If the discount cannot be parsed, TryParse leaves discountAmount
                                // at 0 and the full line price counts.
                                double.TryParse(row["Discountamount"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out discountAmount);


                                // Tuple keys compare by value, so every line for the same product
                                // and year adds to one entry. For example, two 2023 lines at price
                                // 20 with discount 5 sum to 30.
                                Tuple<string, int> tpl = new Tuple<string, int>(Common.GetProductFromLineItem(row["Lineitemname"].ToString()), createdAt.Year);

                                if (returnValue.ContainsKey(tpl))
                                {
                                    returnValue[tpl] += (lineItemPrice - discountAmount);
                                }
                                else
                                {
                                    returnValue.Add(tpl, lineItemPrice - discountAmount);
                                }
                            }
                        }
                    }
                }
            }

            return returnValue;
        }
    }
}
