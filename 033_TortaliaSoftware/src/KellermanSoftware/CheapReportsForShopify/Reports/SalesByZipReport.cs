/*
 * Builds a table of sales per billing postal code and year. One pass over the rows sums each order
 * into a (zip, year) entry, using its first row's price less the discount plus the later line
 * items that share its Name. A second pass, after AddColumns has created the year columns and
 * Total, spreads those entries into one row per zip.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace KellermanSoftware.CheapReportsForShopify.Reports
{
    class SalesByZipReport : SalesByReport
    {

        /// <summary>
        /// Same per-order yearly totals, keyed by BillingZip as text, so leading zeros are kept and
        /// "02134" and "2134" stay separate rows.
        /// </summary>
        public DataTable Build(DataTable data)
        {
            var outputTable = new DataTable();
            var zipYearDictionary = new Dictionary<Tuple<string, int>, double>();
            // Begins empty, so leading rows with an empty Name add nothing.
            string mostRecentOrderNumber = string.Empty;
            Tuple<string, int> currentZipYearTuple = null;

            foreach (DataRow row in data.Rows)
            {
                // Blank cells come back as DBNull, which passes this null test.
                if (row["Createdat"] == null || row["BillingZip"] == null || row["Lineitemprice"] == null)
                {
                    continue;
                }

                // Later line items of an order are added to the zip and year of its first row.
                // This relies on an order's rows being consecutive.
                if (row["Name"].ToString() == mostRecentOrderNumber)
                {
                    double extraLineItemPrice;
                    if (currentZipYearTuple != null && double.TryParse(row["Lineitemprice"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out extraLineItemPrice))
                    {
                        zipYearDictionary[currentZipYearTuple] += extraLineItemPrice;
                    }
                    continue;
                }
                
                mostRecentOrderNumber = row["Name"].ToString();
                // Reset so that a skipped first row also drops the rest of its order.
                currentZipYearTuple = null;

                DateTime rowDate;
                double orderTotal;
                double lineItemPrice;

                if (!DateTime.TryParse(row["Createdat"].ToString(), out rowDate))
                {
                    continue;
                }

                if (!double.TryParse(row["Total"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out orderTotal))
                {
                    continue;
                }

                // A Total that parses to 0 skips the whole order, even when its line items carry
                // prices.
                if (orderTotal == 0)
                {
                    continue;
                }

                if (!double.TryParse(row["Lineitemprice"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out lineItemPrice))
                {
                    continue;
                }

                double discountAmount;
                // A failed discount parse leaves 0.
                double.TryParse(row["Discountamount"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out discountAmount);

                // A DBNull zip becomes an empty string and is gathered under a blank Zip row.
                var zipYearTuple = new Tuple<string, int>(row["BillingZip"].ToString(), rowDate.Year);

                if (zipYearDictionary.ContainsKey(zipYearTuple))
                {
                    // Example: in 2021, line items of 12.50 and 7.50 with a 2.50 discount give 10
                    // here plus 7.50 later, 17.50 for that zip and year.
                    zipYearDictionary[zipYearTuple] += (lineItemPrice - discountAmount);
                }
                else
                {
                    zipYearDictionary.Add(zipYearTuple, (lineItemPrice - discountAmount));
                }
                currentZipYearTuple = zipYearTuple;
            }
            AddColumns("Zip", outputTable, zipYearDictionary);

            foreach (KeyValuePair<Tuple<string, int>, double> kvp in zipYearDictionary)
            {
                var state = kvp.Key.Item1;
                // The postal code is quoted as a string literal in the filter, with any
                // apostrophes doubled.
                var filteredRows = outputTable.Select("Zip = '" + EscapeFilterValue(state) + "'");

                // There is at most one row per zip, since a row is only created when this Select
                // finds none.
                if (filteredRows.Length > 0)
                {
                    DataRow row = filteredRows[0];

                    double rowTotal;

                    // Values are parsed again from invariant text, which keeps the sums
                    // independent of the machine's number format.
                    if (double.TryParse(Convert.ToString(row["Total"], CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out rowTotal))
                    {
                        double rowYearTotal;
                        if (!double.TryParse(Convert.ToString(row[kvp.Key.Item2.ToString()], CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out rowYearTotal))
                        {
                            rowYearTotal = 0;
                        }

                        row[kvp.Key.Item2.ToString()] = rowYearTotal + kvp.Value;
                        row["Total"] = rowTotal + kvp.Value;
                    }
                }
                else
                {
                    // Year cells for other years stay DBNull until a later key for this zip fills
                    // them.
                    DataRow row = outputTable.NewRow();
                    row["Zip"] = kvp.Key.Item1;
                    row[kvp.Key.Item2.ToString()] = kvp.Value;
                    row["Total"] = kvp.Value;
                    outputTable.Rows.Add(row);
                }
            }
            return outputTable;
        }
    }
}
