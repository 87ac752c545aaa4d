using System;
using System.Collections.Generic;

namespace KellermanSoftware.CheapReportsForShopify
{
    /// <summary>
    /// The filters of the main window that OrdersManager.GetFilteredData applies; "All" turns a
    /// filter off
    /// </summary>
    class OrderFilters
    {
        public string DateType { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string FinancialStatus { get; set; }
        public string FulfillmentStatus { get; set; }
        public string DiscountCode { get; set; }
        public string ShippingMethod { get; set; }
        public string Product { get; set; }
        public string Sku { get; set; }
        public string PaymentMethod { get; set; }
        public string ShipmentState { get; set; }
        /// <summary>Order numbers (Name) and e-mails of orders to leave out, null for none</summary>
        public List<string> IgnoreEmailsAndOrderNumbers { get; set; }
    }
}
