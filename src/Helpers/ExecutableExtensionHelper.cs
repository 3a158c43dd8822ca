using System.Runtime.InteropServices;

namespace GameLauncher.Helpers
{
    /// <summary>
    /// Resolves the final game executable extension based on the user's custom extension
    /// preference and the current OS platform. Storage keeps the user's raw value,
    /// and the OS default is computed here at resolution time.
    /// </summary>
    public static class ExecutableExtensionHelper
    {
        /// <summary>
        /// Returns the platform-specific executable extension:
        /// .app on macOS, .sh on Linux, .exe on Windows.
        /// </summary>
        public static string GetPlatformDefaultExtension()
        {
            // macOS is checked before Linux; anything other than macOS or Linux falls back to
            // ".exe".
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                return ".app";
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                return ".sh";
            return ".exe";
        }

        /// <summary>
        /// Returns the user's custom extension if non-empty, otherwise the platform default.
        /// </summary>
        public static string Resolve(string customExtension)
        {
            // A whitespace-only value counts as unset. Any other value is returned exactly as
            // given, with no leading dot added.
            return string.IsNullOrWhiteSpace(customExtension)
                ? GetPlatformDefaultExtension()
                : customExtension;
        }
    }
}
