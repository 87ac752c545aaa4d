/*
 * Byte enum of four index kinds, numbered 0 to 3 in declaration order.
 */
namespace KellermanSoftware.NinjaWinRTDatabase
{

   
    internal enum IndexType : byte
    {
        PrimaryKey,
        ForeignKey,      
        DeletedPrimaryKey,
        DeletedForeignKey
       
    }
}
