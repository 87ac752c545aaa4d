/*
 * Declares an internal enum with three values: pass, fail and disabled.
 */
namespace TortaliaSoftware.NetEmailValidation
{
    #region Enums

    internal enum PassStatus
    {
        Pass,
        Fail,
        Disabled
    }

    #endregion Enums
}
