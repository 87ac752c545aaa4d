/*
 * Enumerates four security levels, from not specified through none and weak to strong.
 */
namespace TortaliaSoftware.UserAgentParser
{
    public enum SecurityLevel
    {
        NotSpecified,
        NoSecurity,
        WeakSecurity,
        StrongSecurity
    }
}
