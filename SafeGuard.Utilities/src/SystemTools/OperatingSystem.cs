using System;

namespace SafeGuard.Utilities.SystemTools
{
    /// <summary>
    /// Facts about the operating system the program runs on.
    /// </summary>
    public static class OperatingSystem
    {
        /// <summary>
        /// True on Windows NT 6.1 (Windows 7) or later; false elsewhere, Linux included.
        /// </summary>
        public static bool IsWindows7()
        {
            System.OperatingSystem os = Environment.OSVersion;
            return os.Platform == PlatformID.Win32NT && os.Version >= new Version(6, 1);
        }
    }
}
