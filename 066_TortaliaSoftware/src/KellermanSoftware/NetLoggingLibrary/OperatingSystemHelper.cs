namespace KellermanSoftware.NetLoggingLibrary;

/// <summary>
/// Tells which operating system the library runs on
/// </summary>
public static class OperatingSystemHelper
{
    /// <summary>
    /// True on Windows
    /// </summary>
    public static bool IsWindows()
    {
        return Environment.OSVersion.Platform == PlatformID.Win32NT
               || Environment.OSVersion.Platform == PlatformID.Win32Windows;
    }
}
