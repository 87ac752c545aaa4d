/*
 * Enumerates six join kinds, from cross join to singleton left outer.
 */
namespace IQToolkit.Data.Common
{
    public enum JoinType
    {
        CrossJoin,
        InnerJoin,
        CrossApply,
        OuterApply,
        LeftOuter,
        SingletonLeftOuter
    }
}
