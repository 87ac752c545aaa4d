/*
 * Marks an index as unique or non-unique. The default value is Unique.
 */
namespace KellermanSoftware.NinjaDatabasePro
{
    public enum IndexStyle
    {
        Unique,
        NonUnique
    }
}
