/*
 * Builds a per-year summary of orders in two passes. The first pass goes over allOrders to find
 * the earliest year in which each e-mail ordered. The second groups the filtered data by order
 * year, keeping one row per order Name, and each group yields its counts, sums and an average. New
 * Customers compares a year's customers with that first-year map, so filtering data does not make
 * old customers look new.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace KellermanSoftware.CheapReportsForShopify.Reports
{
    /// <summary>
    /// One row per year of the filtered orders: orders, customers, new customers (whose first order
    /// in the whole file falls in that year), sales, taxes and the average order
    /// </summary>
    class SummaryYearReport
    {
        public DataTable Build(DataTable data, DataTable allOrders)
        {
            // First order year of every customer over the whole file, not only the filtered rows.
            var firstYears = new Dictionary<string, int>();
            foreach (DataRow order in allOrders.Rows)
            {
                DateTime createdAt;
                string customer = order["Email"].ToString();
                if (customer.Length == 0 || !DateTime.TryParse(order["Createdat"].ToString(), out createdAt))
                    continue;

                int year;
                // Rows with no e-mail or an unreadable date never enter the map; orders from one
                // e-mail in 2021 and then 2019 leave 2019, whatever the row order.
                if (!firstYears.TryGetValue(customer, out year) || createdAt.Year < year)
                    firstYears[customer] = createdAt.Year;
            }

            var outputTable = new DataTable();
            outputTable.Columns.Add(new DataColumn("Year", typeof(int)));
            outputTable.Columns.Add(new DataColumn("Orders", typeof(int)));
            outputTable.Columns.Add(new DataColumn("Customers", typeof(int)));
            outputTable.Columns.Add(new DataColumn("New Customers", typeof(int)));
            outputTable.Columns.Add(new DataColumn("Sales", typeof(decimal)));
            outputTable.Columns.Add(new DataColumn("Taxes", typeof(decimal)));
            outputTable.Columns.Add(new DataColumn("Average Order", typeof(decimal)));
            outputTable.DefaultView.Sort = "Year asc";

            var countedOrders = new HashSet<string>();
            // SortedDictionary keeps the years ascending, so rows are added in year order as well
            // as sorted by the view.
            var years = new SortedDictionary<int, List<DataRow>>();
            foreach (DataRow order in data.Rows)
            {
                // The date is tested before the Name is recorded, so a row with a bad date does
                // not stop a later row of the same order from counting.
                DateTime createdAt;
                // Line items of one order share its Name; the order is counted once.
                if (!DateTime.TryParse(order["Createdat"].ToString(), out createdAt) || !countedOrders.Add(order["Name"].ToString()))
                    continue;

                List<DataRow> orders;
                if (!years.TryGetValue(createdAt.Year, out orders))
                    years.Add(createdAt.Year, orders = new List<DataRow>());
                orders.Add(order);
            }

            foreach (KeyValuePair<int, List<DataRow>> year in years)
            {
                // Customers are the distinct non-empty e-mails of the year's orders; the
                // firstYears lookup below expects each of them to appear in allOrders with a
                // readable date, else it throws KeyNotFoundException.
                var customers = new HashSet<string>(year.Value.Select(o => o["Email"].ToString()).Where(c => c.Length > 0));
                decimal sales = year.Value.Sum(o => ParseAmount(o["Total"]));
                decimal taxes = year.Value.Sum(o => ParseAmount(o["Taxes"]));

                // Every year holds at least one order, so the division never sees zero; Math.Round
                // rounds half to even, e.g. 100.00 over 3 orders gives 33.33 and 0.125 gives 0.12.
                outputTable.Rows.Add(year.Key, year.Value.Count, customers.Count,
                    customers.Count(c => firstYears[c] == year.Key), sales, taxes,
                    Math.Round(sales / year.Value.Count, 2));
            }

            return outputTable;
        }

        private static decimal ParseAmount(object value)
        {
            decimal amount;
            // An empty or unreadable amount counts as 0 rather than failing the report.
            return decimal.TryParse(value.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out amount) ? amount : 0m;
        }
    }
}
