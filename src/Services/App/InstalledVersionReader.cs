using System;
using GameLauncherCore;

namespace GameLauncher.Services.App
{
    using App = GameLauncher.App;

    /// <summary>
    /// Single source of truth for the locally-installed version/build of the
    /// app currently loaded into the launcher. Reads the file the installed
    /// build itself stamps (see PatchUtils.GetVersion / VersionCode).
    /// </summary>
    public static class InstalledVersionReader
    {
        /// <summary>
        /// The project whose defining class carries the installed build's
        /// version stamp. Kept as a named constant so it only has to change
        /// in one place.
        /// </summary>
        private const string VersionHolderProjectName = "App";

        /// <summary>
        /// The full installed version string (e.g. "4.17.0.38317"), read from
        /// the given installation directory. Returns null when there is no
        /// installation directory or the stamp can't be read/parsed.
        /// </summary>
        public static string? GetInstalledVersion(string? installDirectory)
        {
            if (string.IsNullOrWhiteSpace(installDirectory)) return null;

            try
            {
                var version = PatchUtils.GetVersion(installDirectory, VersionHolderProjectName);
                return version.IsValid ? version.ToString() : null;
            }
            catch (Exception ex)
            {
                App.LogErrorToFile(
                    $"[InstalledVersionReader] Could not read installed version from '{installDirectory}': {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// The installed build parsed into its numeric buildId and the
        /// branch-version prefix (e.g. "4.12.1"), or an empty tuple when the
        /// build can't be determined.
        /// </summary>
        public static (long? BuildId, string? BranchVersion) GetInstalledBuild(string? installDirectory)
        {
            string? versionString = GetInstalledVersion(installDirectory);
            if (string.IsNullOrEmpty(versionString)) return (null, null);

            // A non-numeric build segment fails TryParse, so the whole result becomes (null,
            // null).
            string buildStr = ExtractBuildNumber(versionString);
            // NumberStyles.None rejects signs, whitespace and separators; only plain digits parse.
            if (!long.TryParse(buildStr, System.Globalization.NumberStyles.None,
                    System.Globalization.CultureInfo.InvariantCulture, out long builtBuildId))
                return (null, null);

            // Branch is everything before the last dot, e.g. "4.12.1.38317" → "4.12.1"; a string
            // with no dot gives null branch.
            int lastDotIdx = versionString.LastIndexOf('.');
            string? branchVersion = lastDotIdx > 0 ? versionString.Substring(0, lastDotIdx) : null;
            return (builtBuildId, branchVersion);
        }

        /// <summary>
        /// Extracts the build segment from a version string: the trailing
        /// segment after the last "." (e.g. "4.9.0.33999" → "33999").
        /// Returns the string unchanged when it has no ".".
        /// </summary>
        public static string ExtractBuildNumber(string versionString)
        {
            // Null, empty and "-" pass through untouched.
            if (string.IsNullOrEmpty(versionString) || versionString == "-")
                return versionString;

            // Strip leading #
            versionString = versionString.TrimStart('#');

            int lastDot = versionString.LastIndexOf('.');
            if (lastDot < 0)
                return versionString;

            string tail = versionString.Substring(lastDot + 1);
            return tail; // Don't require digits - builds may be non-numeric
        }
    }
}
