/*
 * Turns filtered order rows into a sales-by-billing-country table with one row per country, one
 * decimal column per year and a Total. BuildCountryYearDictionary sums sales per country and year,
 * and BuildOutputTable pivots those sums into rows using the SalesByReport helpers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace KellermanSoftware.CheapReportsForShopify.Reports
{
    class SalesByCountryReport : SalesByReport
    {

        public DataTable Build(DataTable data)
        {
            var countryYearDictionary = BuildCountryYearDictionary(data);
            return BuildOutputTable(countryYearDictionary);
        }

        /// <summary>
        /// Sums yearly sales per billing country, adding an order's later line items to its first row.
        /// </summary>
        private Dictionary<Tuple<string, int>, double> BuildCountryYearDictionary(DataTable data)
        {
            var countryYearDictionary = new Dictionary<Tuple<string, int>, double>();
            // Rows of one order must be consecutive. An order's first row sets this name and the
            // tuple, and the rows after it that share the Name only add their line price.
            string mostRecentOrderName = string.Empty;
            Tuple<string, int> currentCountryYearTuple = null;

            foreach (DataRow row in data.Rows)
            {
                if (row["Createdat"] == null || row["BillingCountry"] == null || row["Lineitemprice"] == null)
                {
                    continue;
                }

                if (row["Name"].ToString() == mostRecentOrderName)
                {
                    double extraLineItemPrice;
                    if (currentCountryYearTuple != null && double.TryParse(row["Lineitemprice"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out extraLineItemPrice))
                    {
                        // Example: an order whose first row has price 50 and discount 5, followed
                        // by a row priced 20, adds 45 and then 20, so 65 in total. When the first
                        // row was skipped, the tuple is null and the extra items are dropped too.
                        countryYearDictionary[currentCountryYearTuple] += extraLineItemPrice;
                    }
                    continue;
                }

                // Set before the checks below, so when an order's first row is skipped, for
                // example for a zero or unparsable Total, its later line items are skipped too.
                mostRecentOrderName = row["Name"].ToString();
                currentCountryYearTuple = null;

                double total;
                DateTime rowDate;
                double lineItemPrice;

                // Total only decides whether the order counts; the amount summed comes from
                // Lineitemprice and Discountamount.
                if (!double.TryParse(row["Total"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out total) || total == 0)
                {
                    continue;
                }

                if (!DateTime.TryParse(row["Createdat"].ToString(), out rowDate))
                {
                    continue;
                }

                if (!double.TryParse(row["Lineitemprice"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out lineItemPrice))
                {
                    continue;
                }
                double discountAmount;
                // The result is ignored: an empty or unparsable discount leaves discountAmount at
                // 0, since TryParse sets its out value to 0 on failure.
                double.TryParse(row["Discountamount"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out discountAmount);

                var countryYearTuple = new Tuple<string, int>(GetBillingCountry(row), rowDate.Year);

                if (countryYearDictionary.ContainsKey(countryYearTuple))
                {
                    // The first line item's price minus the order discount is added; the order's
                    // later line items are added above.
                    countryYearDictionary[countryYearTuple] += (lineItemPrice - discountAmount);
                }
                else
                {
                    countryYearDictionary.Add(countryYearTuple, (lineItemPrice - discountAmount));
                }
                currentCountryYearTuple = countryYearTuple;
            }

            return countryYearDictionary;
        }

        private DataTable BuildOutputTable(Dictionary<Tuple<string, int>, double> countryYearDictionary)
        {
            var outputTable = new DataTable();
            AddColumns("Country", outputTable, countryYearDictionary);

            foreach (KeyValuePair<Tuple<string, int>, double> kvp in countryYearDictionary)
            {
                var country = kvp.Key.Item1;
                // Each entry is one country and year. The first entry for a country adds its row,
                // and later ones add their sum to that row's year cell and Total. Apostrophes are
                // escaped so the Select expression stays valid.
                var filteredRows = outputTable.Select("Country = '" + EscapeFilterValue(country) + "'");

                if (filteredRows.Length > 0)
                {
                    DataRow row = filteredRows[0];

                    double rowTotal;

                    // The cells are decimals, and their ToString uses the current culture, so they
                    // are parsed back with CurrentCulture rather than the invariant culture used
                    // on the CSV.
                    if (double.TryParse(row["Total"].ToString(), NumberStyles.Any, CultureInfo.CurrentCulture, out rowTotal))
                    {
                        double rowYearTotal;
                        // A year with no sum yet holds DBNull, whose empty ToString fails to
                        // parse, so that year starts at 0.
                        if (!double.TryParse(row[kvp.Key.Item2.ToString()].ToString(), NumberStyles.Any, CultureInfo.CurrentCulture, out rowYearTotal))
                        {
                            rowYearTotal = 0;
                        }

                        row[kvp.Key.Item2.ToString()] = rowYearTotal + kvp.Value;
                        row["Total"] = rowTotal + kvp.Value;
                    }
                }
                else
                {
                    DataRow row = outputTable.NewRow();
                    row["Country"] = kvp.Key.Item1;
                    row[kvp.Key.Item2.ToString()] = kvp.Value;
                    row["Total"] = kvp.Value;
                    outputTable.Rows.Add(row);
                }
            }
            return outputTable;
        }
        private static string GetBillingCountry(DataRow row)
        {
            return (row["BillingCountry"] as string);
        }
    }
}
