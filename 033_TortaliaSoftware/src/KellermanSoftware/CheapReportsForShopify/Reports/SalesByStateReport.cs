/*
 * Turns order rows into a table of sales per billing province and year. Build first makes one pass
 * that opens a (province, year) entry on each order's first row and adds the order's later line
 * items to that same entry. It then calls AddColumns from SalesByReport to lay out the sorted year
 * columns and Total, and finally folds every entry into one row per province.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace KellermanSoftware.CheapReportsForShopify.Reports
{
    class SalesByStateReport : SalesByReport
    {

        /// <summary>
        /// Same per-order yearly totals as the country report, but keyed by BillingProvince and
        /// with the table built inline.
        /// </summary>
        public DataTable Build(DataTable data)
        {
            var outputTable = new DataTable();
            var stateYearDictionary = new Dictionary<Tuple<string, int>, double>();
            // Starts empty, so rows with an empty Name at the top take the continuation branch
            // while no entry is current, and they add nothing.
            string mostRecentOrderNumber = string.Empty;
            Tuple<string, int> currentStateYearTuple = null;

            foreach (DataRow orderLineItem in data.Rows)
            {
                // Empty cells read as DBNull, not null, so this check seldom skips a row; the
                // parses below are what reject blank values.
                if (orderLineItem["Createdat"] == null || orderLineItem["BillingProvince"] == null || orderLineItem["Lineitemprice"] == null)
                {
                    continue;
                }

                // Later line items of an order are added to the state and year of its first row.
                // This assumes its rows are adjacent.
                if (orderLineItem["Name"].ToString()== mostRecentOrderNumber)
                {
                    double extraLineItemPrice;
                    if (currentStateYearTuple != null && double.TryParse(orderLineItem["Lineitemprice"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out extraLineItemPrice))
                    {
                        stateYearDictionary[currentStateYearTuple] += extraLineItemPrice;
                    }
                    continue;
                }
                
                mostRecentOrderNumber = orderLineItem["Name"].ToString();
                // Cleared before the checks, so if this first row is skipped, the order's later
                // line items are dropped too instead of going into the previous order's entry.
                currentStateYearTuple = null;

                DateTime rowDate;
                double orderTotal;
                double lineItemPrice;

                // The date is parsed with the current culture, while the amounts below use the
                // invariant one, so a Total such as 1,234.50 reads as 1234.5 on every machine.
                if (!DateTime.TryParse(orderLineItem["Createdat"].ToString(), out rowDate))
                {
                    continue;
                }

                if (!double.TryParse(orderLineItem["Total"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out orderTotal))
                {
                    continue;
                }

                // Free or zero-total orders add nothing and are skipped.
                if (orderTotal == 0)
                {
                    continue;
                }

                if (!double.TryParse(orderLineItem["Lineitemprice"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out lineItemPrice))
                {
                    continue;
                }
                
                double discountAmount;
                // A missing discount counts as 0.
                double.TryParse(orderLineItem["Discountamount"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out discountAmount);

                // A DBNull province becomes an empty string, so orders without one are summed
                // under a blank State row.
                var stateYearTuple = new Tuple<string, int>(orderLineItem["BillingProvince"].ToString(), rowDate.Year);

                if (stateYearDictionary.ContainsKey(stateYearTuple))
                {
                    // Example: an order with line items of 30 and 20 and a discount of 5 adds 30 -
                    // 5 = 25 here and 20 in the continuation branch, 45 in all.
                    stateYearDictionary[stateYearTuple] += (lineItemPrice - discountAmount);
                }
                else
                {
                    stateYearDictionary.Add(stateYearTuple, (lineItemPrice - discountAmount));
                }
                currentStateYearTuple = stateYearTuple;
            }
            // Columns are added only now, because the set of years comes from the finished
            // dictionary.
            AddColumns("State", outputTable, stateYearDictionary);

            foreach (KeyValuePair<Tuple<string, int>, double> kvp in stateYearDictionary)
            {
                var state = kvp.Key.Item1;
                // Escaped so that a province containing an apostrophe still forms a valid filter
                // expression.
                var filteredRows = outputTable.Select("State = '" + EscapeFilterValue(state) + "'");

                if (filteredRows.Length > 0)
                {
                    DataRow row = filteredRows[0];

                    double rowTotal;

                    // Decimal cells are turned back into invariant text and parsed again, so the
                    // running sums do not depend on the machine's number separators.
                    if (double.TryParse(Convert.ToString(row["Total"], CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out rowTotal))
                    {
                        double rowYearTotal;
                        if (!double.TryParse(Convert.ToString(row[kvp.Key.Item2.ToString()], CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out rowYearTotal))
                        {
                            // A year cell that is still DBNull converts to empty text, fails to
                            // parse and starts from 0.
                            rowYearTotal = 0;
                        }

                        row[kvp.Key.Item2.ToString()] = rowYearTotal + kvp.Value;
                        row["Total"] = rowTotal + kvp.Value;
                    }
                }
                else
                {
                    // The first key for a province creates its row; its other year cells stay
                    // DBNull until a later key fills them, and the double sums are stored into
                    // decimal columns.
                    DataRow row = outputTable.NewRow();
                    row["State"] = kvp.Key.Item1;
                    row[kvp.Key.Item2.ToString()] = kvp.Value;
                    row["Total"] = kvp.Value;
                    outputTable.Rows.Add(row);
                }
            }
            return outputTable;
        }
    }
}
