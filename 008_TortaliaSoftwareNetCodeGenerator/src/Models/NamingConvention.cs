namespace TortaliaSoftware.NetCodeGenerator.Logic.Models
{

    /// <summary>
    /// The comments show sample entity and property names under each convention.
    /// </summary>
    public enum NamingConvention
    {
        CamelCaseSingular, //Employee, firstName
        CamelCasePlural, //Employees, firstName

        PascalCaseSingular, //Employee, FirstName
        PascalCasePlural, // Employees, FirstName

        LowerUnderscoreSingular, //employee, first_name
        LowerUnderscorePlural, // employees, first_name

        UpperUnderscoreSingular, //Employee, First_Name
        UpperUnderscorePlural, // Employees, First_Name

        WithSpaces, // "Databinding Demonstration or DataBinding Demonstration"

        /// <summary>
        /// These members carry no singular or plural form.
        /// </summary>
        PascalCase,
        CamelCase,
        KebabLower,
        LowerUnderscore,
        UpperUnderscore


    }

}
