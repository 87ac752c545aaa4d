using System;
using System.Collections.Generic;
using KellermanSoftware.NetDataAccessLayer.Attributes;

// Classes mapped to tables by the data access library's tests (one namespace, for the namespace jobs).
namespace Tests.DataAccess.Model
{
    public class Customer
    {
        public int Id { get; set; }

        [ColumnIndex(false, true, "IX_Customer_Name")]
        public string Name { get; set; }

        public string City { get; set; }

        public decimal? Credit { get; set; }

        public DateTime? CreateDate { get; set; }

        public string CreateUser { get; set; }

        public List<Purchase> Purchases { get; set; }
    }

    public class Purchase
    {
        public int Id { get; set; }

        public int CustomerId { get; set; }

        public string Product { get; set; }

        public int Quantity { get; set; }

        public Customer Customer { get; set; }
    }

    public enum Color
    {
        Red = 1,
        Green = 2,
        Blue = 3
    }
}

// A class with a GUID key, outside the namespace above.
namespace Tests.DataAccess.GuidModel
{
    public class Tag
    {
        public Guid Id { get; set; }

        public string Label { get; set; }
    }
}
