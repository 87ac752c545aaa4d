/*
 * Writes two in-memory Customer objects to a CSV file, echoes the raw file text, then parses the
 * same file into a DataTable and prints each row by column name, so the written and parsed forms
 * can be compared. The path is the first argument, or customers.csv in the temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using KellermanSoftware.CsvReports;
using TortaliaSoftware.CsvReports;

namespace Examples
{
    /// <summary>
    /// csv [file]: writes a class list to a CSV file (a temp file by default) and reads it back.
    /// </summary>
    internal static class CsvExample
    {
        /// <summary>
        /// The read-back loop indexes rows by these property names, so it depends on the written
        /// header row using them; a missing column makes the DataRow indexer throw.
        /// </summary>
        public class Customer
        {
            public string FirstName { get; set; }
            public string City { get; set; }
            public decimal Balance { get; set; }
        }

        public static void Run(string[] args)
        {
            string path = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "customers.csv");
            // Ann's city holds a comma and Bo's first name holds double quotes, values a CSV
            // writer has to quote or escape to keep each field in its own column.
            var customers = new List<Customer>
            {
                new Customer { FirstName = "Ann", City = "Springfield, IL", Balance = 12.5m },
                new Customer { FirstName = "Bo \"Jr\"", City = "Shelbyville", Balance = 0m },
            };

            new CsvWriter().ClassListToCsvFile(customers, path);
            Console.WriteLine("Wrote " + path + ":");
            Console.Write(File.ReadAllText(path));

            Console.WriteLine("Read back:");
            // Reading starts only after the write has returned, and it uses the same path.
            var table = new CsvReader().CsvFileToDataTable(path);
            foreach (System.Data.DataRow row in table.Rows)
            {
                Console.WriteLine("FirstName=" + row["FirstName"] + " | City=" + row["City"] + " | Balance=" + row["Balance"]);
            }
        }
    }
}
