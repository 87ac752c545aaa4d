/*
 * Holds one orders table loaded from a CSV export and answers the report screens' queries over it.
 * Assigning the table checks for required order columns and rewrites product names in place, and
 * every other member reads that stored table, so it must be set first. The value-list methods
 * build sorted distinct lists headed by "All" for the filter choices. GetFilteredData walks the
 * rows in file order, fills blank cells of later line items from the row above, and copies each
 * row no filter rejects into a new table. GetFirstOrderInfo and GetLastOrderInfo scan the creation
 * dates for the earliest and latest order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace KellermanSoftware.CheapReportsForShopify
{
    class OrdersManager
    {
        #region Variables

        /// <summary>
        /// Null until the setter runs; GetFilteredData writes into its rows in place.
        /// </summary>
        private DataTable _orderTable;

        #endregion

        #region Properties

        public DataTable OrderTable
        {
            get
            {
                return _orderTable;
            }
            set
            {
                
                // A null value throws NullReferenceException here. The table also needs
                // Lineitemname, which FixProductNames reads next, and the other columns the
                // filters index, such as Name and Email; those are not checked here.
                if (!value.Columns.Contains("FinancialStatus")
                    || !value.Columns.Contains("Taxes")
                    || !value.Columns.Contains("Createdat")
                    || !value.Columns.Contains("BillingZip")
                    || !value.Columns.Contains("Subtotal"))
                {
                    throw new ApplicationException("The chosen CSV file is not an orders export from Shopify. Please see the help file for how to export orders from Shopify.");
                }
                // Rewrites the caller's table itself before storing it, so the DataTable passed in
                // is changed.
                FixProductNames(value);
                _orderTable = value;
            }
        }
        #endregion

        #region Methods


        /// <summary>
        /// Scans every row and skips those whose Createdat does not parse with the current culture;
        /// the strict less-than keeps the first row among equal earliest times. When no date
        /// parses, date stays DateTime.Now and number stays empty.
        /// </summary>
        public void GetFirstOrderInfo(out DateTime date, out string number)
        {
            DateTime? minDate = null;
            
            date = DateTime.Now;
            number = "";
            
            foreach (var row in OrderTable.Rows)
            {
                DateTime rowDate;
                if (DateTime.TryParse(((DataRow)row)["Createdat"].ToString(), out rowDate))
                {
                    string orderNumber = ((DataRow)row)["Name"].ToString();
                    if (!minDate.HasValue || rowDate < minDate)
                    {
                        date = rowDate;
                        number = orderNumber;
                        minDate = rowDate;
                    }
                }
            }
        }

        /// <summary>
        /// Same scan as GetFirstOrderInfo but with greater-than, so ties at the latest time keep
        /// the earlier row; with no parsable date the outputs stay DateTime.Now and an empty
        /// string.
        /// </summary>
        public void GetLastOrderInfo(out DateTime date, out string number)
        {
            DateTime? maxDate = null;
            date = DateTime.Now;
            number = "";

            foreach (var row in OrderTable.Rows)
            {
                DateTime rowDate;
                if (DateTime.TryParse(((DataRow)row)["Createdat"].ToString(), out rowDate))
                {
                    string orderNumber = ((DataRow)row)["Name"].ToString();
                    if (!maxDate.HasValue || rowDate > maxDate)
                    {
                        date = rowDate;
                        number = orderNumber;
                        maxDate = rowDate;
                    }
                }
            }
        }
        /// <summary>
        /// Returns a new table with the same columns, holding copies of the kept rows; the stored
        /// table keeps all its rows, but NormalizeData writes into them. An order's line items must
        /// sit next to each other for the filling to work.
        /// </summary>
        public DataTable GetFilteredData(OrderFilters filters)
        {
            DataTable filteredTable = _orderTable.Clone();
            // Holds the row before, kept or not, so a later line item is filled from its order
            // even when the earlier line items were filtered out.
            DataRow previousRow = null;

            foreach (DataRow row in _orderTable.Rows)
            {
                // Runs before filtering, so a later line item is judged on its order's values; the
                // table's first row has no previous row and is left as is. Because the filled row
                // becomes previousRow, values carry down a run: a status of "paid" on row one
                // fills the blanks in rows two and three.
                NormalizeData(row, previousRow);

                // Each Filter method returns true to exclude; && stops at the first true, so the
                // later filters are not evaluated for that row.
                if (!FilterByDate(row, filters)
                    && !FilterByFinancialStatus(row, filters)
                    && !FilterByFulfillmentStatus(row, filters)
                    && !FilterByDiscountCode(row, filters)
                    && !FilterByShippingMethod(row, filters)
                    && !FilterByProduct(row, filters)
                    && !FilterBySku(row, filters)
                    && !FilterByPaymentMethod(row, filters)
                    && !FilterByShipmentState(row, filters)
                    && !FilterByIgnoreEmailsAndOrderNumbers(row, filters)
                    )
                {
                    // ItemArray copies the values, so the returned table does not share rows with
                    // the stored one.
                    filteredTable.Rows.Add(row.ItemArray);
                }
                previousRow = row;
            }

            return filteredTable;
        }

        public List<string> GetFinancialStatuses()
        {
            return GetAllValues("FinancialStatus");
        }
        public List<string> GetDiscountCodes()
        {
            return GetAllValues("DiscountCode");
        }
        public List<string> GetFulfillmentStatuses()
        {
            return GetAllValues("FulfillmentStatus");
        }
        public List<string> GetShippingMethods()
        {
            return GetAllValues("ShippingMethod");
        }
        public List<string> GetSKUs()
        {
            return GetAllValues("Lineitemsku");
        }
        public List<string> GetPaymentMethods()
        {
            return GetAllValues("PaymentMethod");
        }
        public List<string> GetShipmentStates()
        {
            return GetAllValues("ShippingProvince");
        }

        /// <summary>
        /// Each product is the result of Common.GetProductFromLineItem on Lineitemname, the same
        /// transform FilterByProduct applies, so each listed product can match that filter. Unlike
        /// GetAllValues, null or empty results are not dropped.
        /// </summary>
        public List<string> GetProducts()
        {
            var products = _orderTable.AsEnumerable()
                .Select(r => Common.GetProductFromLineItem(r.Field<string>("Lineitemname")))
                .Distinct()
                .ToList();

            products.Sort();
            // "All" heads each list: the filters read it as "no filter".
            products.Insert(0, "All");
            return products;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Field&lt;string&gt; yields null for DBNull cells, which the Where drops along with empty
        /// strings; List.Sort uses the default culture-aware string comparer.
        /// </summary>
        private List<string> GetAllValues(string columnName)
        {
            var statuses = _orderTable.AsEnumerable()
                .Select(r => r.Field<string>(columnName))
                .Where(r => (r != null && !r.Equals("")))
                .Distinct()
                .ToList();

            statuses.Sort();
            statuses.Insert(0, "All");

            return statuses;
        }

        /// <summary>
        /// Fills the blank cells of a row from the row above when both carry the same order Name. A
        /// cell counts as blank when it is not a non-empty string, so DBNull cells are filled too.
        /// </summary>
        private static void NormalizeData(DataRow row, DataRow previousRow)
        {
            if (previousRow == null)
            {
                return;
            }

            if (row["Name"] as string == previousRow["Name"] as string)
            {
                //Many of the order columns that may vary are empty when there are multiple items in the order. So we need to normalize the data by copying the first occurrence into the remaining holes
                for (int i = 0; i < row.Table.Columns.Count; i++)
                {
                    if (string.IsNullOrEmpty(row[i] as string))
                    {
                        row[i] = previousRow[i];
                    }
                }
            }
        }

        /// <summary>
        /// Writes each row's rewritten Lineitemname back into the same table. ToString turns DBNull
        /// into an empty string, which matches no prefix and is stored back as an empty string.
        /// </summary>
        static void FixProductNames(DataTable dt)
        {
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                dt.Rows[i]["Lineitemname"] = FixProductName(dt.Rows[i]["Lineitemname"].ToString());
            }
        }

        /// <summary>
        /// Prefixes are tested in this order and the first match returns. Replace rewrites every
        /// occurrence of the matched text, not only the leading one: "NET Foo NET Bar" becomes
        /// ".NET Foo .NET Bar". A name that matches no prefix comes back unchanged; a null lineItem
        /// throws at StartsWith.
        /// </summary>
        public static string FixProductName(string lineItem)
        {
            if(lineItem.StartsWith("NET "))
            {
                return lineItem.Replace("NET ", ".NET ");
            }

            if (lineItem.StartsWith("NET-"))
            {
                return lineItem.Replace("NET-", ".NET-");
            }

            if (lineItem.StartsWith("Tortalia Logger"))
            {
                return lineItem.Replace("Tortalia Logger", ".NET Logging Library");
            }

            if (lineItem.StartsWith("Tortalia FTP"))
            {
                return lineItem.Replace("Tortalia FTP", ".NET FTP Library");
            }

            if (lineItem.StartsWith("Encryption Library"))
            {
                return lineItem.Replace("Encryption Library", ".NET Encryption Library");
            }

            if (lineItem.StartsWith("Ninja Database Pro"))
            {
                return lineItem.Replace("Ninja Database Pro", "Ninja .NET Database Pro");
            }

            if (lineItem.StartsWith("Ninja-Database-Pro"))
            {
                return lineItem.Replace("Ninja-Database-Pro", "Ninja .NET Database Pro");
            }

            if (lineItem.StartsWith("Ninja-NET-Database-Pro"))
            {
                return lineItem.Replace("Ninja-NET-Database-Pro", "Ninja .NET Database Pro");
            }

            if (lineItem.StartsWith("Ninja NET Database Pro"))
            {
                return lineItem.Replace("Ninja NET Database Pro", "Ninja .NET Database Pro");
            }

            return lineItem;
        }


        /// <summary>
        /// Compares the date column that DateType names ("Paid at" is column Paidat). An unparseable
        /// or missing date excludes the row. Only dates are compared, so the whole end day is included.
        /// </summary>
        private static bool FilterByDate(DataRow row, OrderFilters filters)
        {
            DateTime orderDate;
            if (!DateTime.TryParse(row[filters.DateType.Replace(" ", "")] as string, out orderDate))
            {
                return true;
            }

            bool outsideDateRange = orderDate.Date < filters.StartDate.Date || orderDate.Date > filters.EndDate.Date;
            return outsideDateRange;
        }
        private static bool FilterByFinancialStatus(DataRow row, OrderFilters filters)
        {
            // Each equality filter is off when its choice is "All". Otherwise a cell that is
            // DBNull or not a string casts to null and never equals a chosen value, so the row is
            // excluded. Matching is exact and case-sensitive.
            bool outsideFilter = (filters.FinancialStatus != "All" && (row["FinancialStatus"] as string != filters.FinancialStatus));
            return outsideFilter;
        }
        private static bool FilterByFulfillmentStatus(DataRow row, OrderFilters filters)
        {
            bool outsideFilter = (filters.FulfillmentStatus != "All" && (row["FulfillmentStatus"] as string != filters.FulfillmentStatus));
            return outsideFilter;
        }
        private static bool FilterByDiscountCode(DataRow row, OrderFilters filters)
        {
            bool outsideFilter = (filters.DiscountCode != "All" && (row["DiscountCode"] as string != filters.DiscountCode));
            return outsideFilter;
        }
        private static bool FilterByShippingMethod(DataRow row, OrderFilters filters)
        {
            bool outsideFilter = (filters.ShippingMethod != "All" && (row["ShippingMethod"] as string != filters.ShippingMethod));
            return outsideFilter;
        }
        private static bool FilterByProduct(DataRow row, OrderFilters filters)
        {
            bool outsideFilter = (filters.Product != "All" && Common.GetProductFromLineItem(row["Lineitemname"].ToString()) != filters.Product);
            return outsideFilter;
        }
        private static bool FilterBySku(DataRow row, OrderFilters filters)
        {
            bool outsideFilter = (filters.Sku != "All" && (row["Lineitemsku"] as string != filters.Sku));
            return outsideFilter;
        }
        private static bool FilterByPaymentMethod(DataRow row, OrderFilters filters)
        {
            bool outsideFilter = (filters.PaymentMethod != "All" && (row["PaymentMethod"] as string != filters.PaymentMethod));
            return outsideFilter;
        }
        private static bool FilterByShipmentState(DataRow row, OrderFilters filters)
        {
            bool outsideFilter = (filters.ShipmentState != "All" && (row["ShippingProvince"] as string != filters.ShipmentState));
            return outsideFilter;
        }

        private static bool FilterByIgnoreEmailsAndOrderNumbers(DataRow row, OrderFilters filters)
        {
            // One list holds both order names and emails. A null list turns the filter off, and a
            // row is excluded when either its Name or its Email cell is in the list.
            bool outsideFilter = (filters.IgnoreEmailsAndOrderNumbers != null && (filters.IgnoreEmailsAndOrderNumbers.Contains(row["Name"]) || filters.IgnoreEmailsAndOrderNumbers.Contains(row["Email"])));
            return outsideFilter;
        }
        #endregion

    }
}
