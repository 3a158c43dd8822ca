using System;
using System.Runtime.InteropServices;

namespace GameLauncher.Services.Platform
{
    /// <summary>
    /// Whether the launcher runs as a packaged (MSIX / Microsoft Store) app. Only Windows has
    /// package identity; everywhere else this is false.
    /// </summary>
    public static class PackagedAppInfo
    {
        private const int ERROR_INSUFFICIENT_BUFFER = 122;
        private static readonly Lazy<bool> _isPackaged = new(Detect);

        public static bool IsPackaged => _isPackaged.Value;

        private static bool Detect()
        {
            if (!OperatingSystem.IsWindowsVersionAtLeast(6, 2))
                return false;
            try
            {
                // With no buffer a packaged process gets "buffer too small"; others get APPMODEL_ERROR_NO_PACKAGE.
                int length = 0;
                return GetCurrentPackageFullName(ref length, IntPtr.Zero) == ERROR_INSUFFICIENT_BUFFER;
            }
            catch (EntryPointNotFoundException)
            {
                return false;
            }
        }

        [DllImport("kernel32.dll")]
        private static extern int GetCurrentPackageFullName(ref int packageFullNameLength, IntPtr packageFullName);
    }
}
