using System;

namespace KellermanSoftware.NetDataAccessLayer.Attributes
{
    /// <summary>
    /// Designate the start of a composition.  This is very useful when you expect an 
    /// object to have the same property names as another object because they are 
    /// essentially the same objecttype.  For example:
    /// 
    /// Public class Customer
    /// {
    ///     [Composition]
    ///     public Address Billing { get; set; }
    ///     
    ///     [Composition]
    ///     public Address Shipping { get; set; }
    /// }
    /// 
    /// Public class Address
    /// {
    ///     string Name {get; set;}
    ///     string City { get; set;}
    ///     string Country { get; set;}
    /// }
    /// 
    /// Normally a SQL statement that combined Shipping and Billing addresses into one table would 
    /// break the DAL since there is no clear mapping as the Name, City, and Country are actually
    /// a combination of both addresses.  Having the composition attribute defines the start of 
    /// a compisition object and the DAL is able to map the Name, City, and Company to the correct
    /// object
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CompositionAttribute : Attribute
    {
    }
}
