/*
 * Turns order line-item rows into one row per customer e-mail, with the order count, the first and
 * last order dates and the summed Total. Each order contributes once, through its first row. A
 * dictionary holds each customer's output row, so later orders update that row in place.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace KellermanSoftware.CheapReportsForShopify.Reports
{
    /// <summary>
    /// Sales per customer (e-mail): number of orders, first and last order and the sum of their
    /// Totals, best customers first
    /// </summary>
    class SalesTotalsByCustomerReport
    {
        public DataTable Build(DataTable data)
        {
            var outputTable = new DataTable();
            outputTable.Columns.Add("Customer");
            outputTable.Columns.Add(new DataColumn("Orders", typeof(int)));
            outputTable.Columns.Add(new DataColumn("First Order", typeof(DateTime)));
            outputTable.Columns.Add(new DataColumn("Last Order", typeof(DateTime)));
            outputTable.Columns.Add(new DataColumn("Total", typeof(decimal)));
            // Only the DefaultView is sorted; the table's Rows stay in the order customers were
            // first met, so a caller must read the view to get the biggest totals first.
            outputTable.DefaultView.Sort = "Total desc";

            var customers = new Dictionary<string, DataRow>();
            var countedOrders = new HashSet<string>();

            foreach (DataRow order in data.Rows)
            {
                // Line items of one order share its Name; the order is counted once.
                if (!countedOrders.Add(order["Name"].ToString()))
                    continue;

                DateTime createdAt;
                double total;
                // The Name is recorded before this test, so an order whose first row has an
                // unreadable Createdat or Total is dropped whole, and its later rows are skipped
                // as repeats.
                if (!DateTime.TryParse(order["Createdat"].ToString(), out createdAt)
                    || !double.TryParse(order["Total"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out total))
                    continue;

                // An empty Email is a key like any other, so orders without one are gathered into
                // a single row with a blank Customer.
                string customer = order["Email"].ToString();
                DataRow row;
                if (!customers.TryGetValue(customer, out row))
                {
                    row = outputTable.NewRow();
                    row["Customer"] = customer;
                    row["Orders"] = 0;
                    row["First Order"] = createdAt;
                    row["Last Order"] = createdAt;
                    row["Total"] = 0m;
                    outputTable.Rows.Add(row);
                    customers.Add(customer, row);
                }

                // Example: orders of 12.50 on 3 March and 7.50 on 1 January from one e-mail give
                // Orders 2, First Order 1 January, Last Order 3 March and Total 20.00.
                row["Orders"] = (int)row["Orders"] + 1;
                if (createdAt < (DateTime)row["First Order"]) row["First Order"] = createdAt;
                if (createdAt > (DateTime)row["Last Order"]) row["Last Order"] = createdAt;
                // Total was parsed as a double with the invariant culture and NumberStyles.Any, so
                // "1,234.50" reads as 1234.5; each order is cast to decimal before it is added.
                row["Total"] = (decimal)row["Total"] + (decimal)total;
            }

            return outputTable;
        }
    }
}
