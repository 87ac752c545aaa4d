/*
 * Declares the record types that the database tests save. It covers primary keys marked by
 * attribute, a column left out of storage, child and parent foreign-key members, validation
 * attributes on Customer, and an enum member on Trip.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using KellermanSoftware.NinjaDatabasePro;
using KellermanSoftware.NinjaDatabasePro.Constraint;

namespace Tests.NinjaDatabasePro
{
    public class Person
    {
        /// <summary>
        /// Set by the database on save, starting at 1 for the first record of the type.
        /// </summary>
        [PrimaryKey]
        public long PersonId { get; set; }

        public string Name { get; set; }

        public int Age { get; set; }

        /// <summary>
        /// Not stored, so a Person that has been loaded has it null.
        /// </summary>
        [IgnoreColumn]
        public string Scratch { get; set; }

        /// <summary>
        /// Stored as separate Address rows and deleted together with the parent.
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

    public class Note
    {
        [PrimaryKey]
        public long NoteId { get; set; }

        public string Text { get; set; }
    }

    public class Tag
    {
        [PrimaryKey]
        public int TagId { get; set; }

        public string Label { get; set; }
    }

    public class Customer
    {
        [PrimaryKey]
        public long CustomerId { get; set; }

        [Required, Caption("Customer name")]
        public string Name { get; set; }

        [NotNull]
        public string Email { get; set; }

        [MaxLength(5)]
        public string Code { get; set; }

        /// <summary>
        /// Applied when the member is left at 0 on save; a non-zero value is kept.
        /// </summary>
        [DefaultValue(7)]
        public int Level { get; set; }
    }

    /// <summary>
    /// Its children sit in an ObservableCollection; its owner is a parent that may never be stored.
    /// </summary>
    public class Folder
    {
        [PrimaryKey]
        public long FolderId { get; set; }

        [ForeignKey(Relationship.Parent)]
        public Customer Owner { get; set; }

        [ForeignKey(Relationship.Child)]
        public ObservableCollection<Note> Notes { get; set; }
    }

    public enum Season
    {
        Winter,
        Summer,
    }

    public class Trip
    {
        [PrimaryKey]
        public long TripId { get; set; }

        public string Title { get; set; }

        public Season Season { get; set; }
    }
}
