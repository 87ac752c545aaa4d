/*
 * Renders a three-row list of orders as one HTML table and writes it to the path from the first
 * argument, or orders.html in the temp folder, then prints the path. The page title, the heading
 * and the table heading are set on a ReportDefinition passed in with the list, and the generator
 * writes the file only after the table has been added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using KellermanSoftware.HtmlReports;

namespace Examples
{
    /// <summary>
    /// html [file]: writes a report of three rows to an HTML file (a temp file by default) and prints its path.
    /// </summary>
    internal static class HtmlExample
    {
        /// <summary>
        /// One column per property, covering text, date, decimal and boolean values.
        /// </summary>
        public class Order
        {
            public string Customer { get; set; }
            public DateTime Date { get; set; }
            public decimal Amount { get; set; }
            public bool Paid { get; set; }
        }

        public static void Run(string[] args)
        {
            string path = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "orders.html");
            // The third customer's name contains angle brackets, characters that have meaning in
            // HTML.
            var orders = new List<Order>
            {
                new Order { Customer = "Ann", Date = new DateTime(2024, 3, 1), Amount = 12.5m, Paid = true },
                new Order { Customer = "Bo", Date = new DateTime(2024, 3, 2), Amount = 1200m, Paid = false },
                new Order { Customer = "Cy <cy@example.org>", Date = new DateTime(2024, 3, 5), Amount = 7m, Paid = true },
            };

            var reportDefinition = new ReportDefinition();
            reportDefinition.H1 = "Orders";
            reportDefinition.Title = "Orders";
            reportDefinition.TableHeading = "March";

            var generator = new HtmlReportsGenerator(string.Empty, string.Empty);
            generator.AddTableFromList(orders, reportDefinition);
            // Writes everything added to the generator so far.
            generator.GenerateToFile(path);
            Console.WriteLine(path);
        }
    }
}
