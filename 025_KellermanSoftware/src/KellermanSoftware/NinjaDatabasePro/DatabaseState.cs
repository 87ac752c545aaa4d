/*
 * Byte-backed database state: open, inside a transaction, or closed.
 */
namespace KellermanSoftware.NinjaDatabasePro
{
    internal enum DatabaseState : byte
    {
        Open,
        Transaction,
        Closed
    }
}
