/*
 * Round-trips an object graph: a customer with twenty orders and a Favourite that points at one of
 * them. The graph is serialized to bytes and compressed, and both sizes are printed. It is then
 * decompressed and deserialized, and the copy is checked for its values and for whether Favourite
 * still refers to the same object as in the Orders list. Decompression must come before
 * deserialization, the reverse of the write order.
 */
using System;
using System.Collections.Generic;
using KellermanSoftware.Serialization;

namespace Examples
{
    internal static class SerializationExample
    {
        public class Customer
        {
            public string Name { get; set; }
            public DateTime Since { get; set; }
            public List<Order> Orders { get; set; }
            public Order Favourite { get; set; }
        }

        public class Order
        {
            public int Number { get; set; }
            public decimal Total { get; set; }
        }

        public static void Run(string[] args)
        {
            var customer = new Customer { Name = args.Length > 0 ? args[0] : "Ann Example", Since = new DateTime(2020, 1, 2), Orders = new List<Order>() };
            // Order i has total i * 10.5, so the last of the twenty totals 210.0.
            for (int i = 1; i <= 20; i++)
                customer.Orders.Add(new Order { Number = i, Total = i * 10.5m });
            // Orders[2] is the third order, Number 3 with total 31.5; Favourite and the list share
            // this one object.
            customer.Favourite = customer.Orders[2];

            var serializer = new Serializer();
            var compression = new Compression();

            byte[] bytes = serializer.Serialize(customer);
            byte[] compressed = compression.CompressBytes(bytes);
            Console.WriteLine("serialized: " + bytes.Length + " bytes, LZO-compressed: " + compressed.Length + " bytes");

            Customer copy = serializer.Deserialize<Customer>(compression.DecompressBytes(compressed));
            Console.WriteLine("name: " + copy.Name + ", since: " + copy.Since.ToString("yyyy-MM-dd") + ", orders: " + copy.Orders.Count
                + ", last total: " + copy.Orders[copy.Orders.Count - 1].Total);
            // True only if the serializer keeps shared references; a by-value copy would print
            // False while still showing Number 3.
            Console.WriteLine("favourite is order " + copy.Favourite.Number + ", same object as in the list: " + ReferenceEquals(copy.Favourite, copy.Orders[2]));
        }
    }
}
