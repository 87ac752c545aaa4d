namespace Tortalia.EasyDatabaseCreatorLogic
{
    /// <summary>
    /// How table and column names are written. Whether table names are plural is its own option
    /// (IOptionsView.PluralTableNames), so the conventions carry no singular or plural form; they
    /// are the members of the code generator's (008) NamingConvention that carry none.
    /// </summary>
    public enum NamingConvention
    {
        PascalCase, //FirstName
        CamelCase, //firstName
        KebabLower, //first-name
        LowerUnderscore, //first_name
        UpperUnderscore //First_Name
    }
}
