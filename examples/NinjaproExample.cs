/*
 * Stores people with child addresses in a file-backed database in the directory from the first
 * argument. It opens the database, empties Person, saves two people with their addresses and adds
 * a unique name index if it is missing. It then walks the people in index order, reloads each by
 * primary key to print its cities, and closes. Storage is assigned in the initializer, so it is in
 * place before OpenDatabase runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using KellermanSoftware.NinjaDatabasePro;

namespace Examples
{
    /// <summary>
    /// ninjapro [directory]: saves people with their addresses in a file database (a temp
    /// directory by default), indexes them by name, and reads them back.
    /// </summary>
    internal static class NinjaproExample
    {
        public class Person
        {
            [PrimaryKey]
            public long PersonId { get; set; }

            public string Name { get; set; }

            /// <summary>
            /// Marked as child rows, so a Person is saved and loaded together with its addresses.
            /// </summary>
            [ForeignKey(Relationship.Child)]
            public List<Address> Addresses { get; set; }
        }

        public class Address
        {
            [PrimaryKey]
            public long AddressId { get; set; }

            public string City { get; set; }
        }

        public static void Run(string[] args)
        {
            string directory = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "ninjapro-example");
            var db = new NinjaDbPro(directory, "People") { Storage = new FileDatabase() };
            db.OpenDatabase();

            // Emptying first keeps reruns from duplicating people.
            db.Truncate<Person>();
            db.Save(new List<Person>
            {
                new Person { Name = "Carl", Addresses = new List<Address> { new Address { City = "Oslo" } } },
                new Person { Name = "Ann", Addresses = new List<Address> { new Address { City = "Rome" }, new Address { City = "Lima" } } },
            });

            // The check keeps a rerun from adding ByName twice; the index is unique on Name, and
            // Carl and Ann differ.
            if (!db.IndexExists<Person>("ByName"))
                db.AddIndex<Person, string>("ByName", "Name", IndexStyle.Unique);

            // The true flag is passed along with the index name; in ascending name order Ann comes
            // before Carl.
            foreach (Person person in db.LoadAllByIndex<Person>("ByName", true))
            {
                // Each person is read again by primary key, and its Addresses come from that copy;
                // Ann should show Rome, Lima and Carl should show Oslo.
                Person loaded = db.Load<Person>(person.PersonId);
                var cities = new List<string>();
                loaded.Addresses.ForEach(a => cities.Add(a.City));
                Console.WriteLine("{0} {1}: {2}", loaded.PersonId, loaded.Name, string.Join(", ", cities));
            }

            Console.WriteLine("{0} people, {1} bytes in {2}", db.RowCount<Person>(), db.TotalFileSize, directory);
            db.CloseDatabase();
        }
    }
}
