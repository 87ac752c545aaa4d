/*
 * Kinds of value a search term can be compared as; each selects which column types and SQL
 * comparisons are used.
 */
namespace KellermanSoftware.DatabaseSearcher
{
    public enum SearchDataType { String, Date, Integer, Real };
}
