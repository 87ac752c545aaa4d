/*
 * Kinds of value a search can target, numbered explicitly 0 through 4.
 */
namespace TortaliaSoftware.DatabaseSearcher.Entities
{
    public enum SearchDataType
    {
        String = 0,
        Date = 1,
        Integer = 2,
        Real = 3,
        GUID = 4
    }
}
