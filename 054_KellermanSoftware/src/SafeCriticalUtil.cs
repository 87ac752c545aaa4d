/*
 * Forwards monitor entry and three-string concatenation through methods marked
 * SecuritySafeCritical.
 */
using System.Security;
using System.Threading;

internal sealed class SafeCriticalUtil
{
    [SecuritySafeCritical()]
    internal static void Monitor_Safecritical_Enter<T0>(T0 lockObject, ref bool lockTaken)
    {
        // lockTaken must start false; it becomes true once the lock is held, so callers release
        // only when it is set.
        System.Threading.Monitor.Enter(lockObject, ref lockTaken);
    }

    [SecuritySafeCritical()]
    internal static string String_Safecritical_Concat<T0, T1, T2>(T0 first, T1 second, T2 third)
        where T0 : class
        where T1 : class
        where T2 : class
    {
        return string.Concat((string)(object)first, (string)(object)second, (string)(object)third);
    }
}
