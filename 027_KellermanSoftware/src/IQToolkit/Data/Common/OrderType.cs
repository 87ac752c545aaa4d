/*
 * Lists the two sort directions, ascending and descending.
 */
namespace IQToolkit.Data.Common
{
    public enum OrderType
    {
        Ascending,
        Descending
    }
}
