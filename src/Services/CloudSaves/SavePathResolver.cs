/*
 * Maps an app's cloud-save settings for the current operating system to a SavePathResolution. The
 * named base location is turned into a real folder, and the relative path is expanded and
 * normalized onto it. The result is rejected if it lands outside that base. Glob strings are split
 * into lists, and every file is included when no include globs are given. Disabled settings, an
 * unknown base and an escaping path all return null.
 */
using System;
using System.IO;
using System.Linq;
using GameLauncher.API.Models.AppModel;

namespace GameLauncher.Services.CloudSaves;

/// <summary>
/// Turns the app's per-platform save settings into a folder: a named base location plus a
/// relative path (environment variables expanded). Null when this platform has no cloud saves.
/// </summary>
public sealed class SavePathResolver : ISavePathResolver
{
    public SavePathResolution Resolve(AppCloudSaveSettings settings, string installDir)
    {
        // Any platform other than Windows and macOS uses the Linux settings; a null settings
        // object yields null here.
        var platform = OperatingSystem.IsWindows() ? settings?.Windows
            : OperatingSystem.IsMacOS() ? settings?.Mac
            : settings?.Linux;
        // Null is returned through a non-nullable return type, so callers must check for it.
        if (platform == null || !platform.Enabled) return null!;

        var baseDir = ResolveBase(platform.BaseLocation, installDir);
        if (string.IsNullOrEmpty(baseDir)) return null!;

        // Both separator styles become the native one, and leading separators are trimmed so
        // Path.Combine below treats the part as relative: /Saves becomes Saves instead of
        // replacing the base.
        var relative = Environment.ExpandEnvironmentVariables(platform.RelativePath ?? string.Empty)
            .Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar)
            .TrimStart(Path.DirectorySeparatorChar);
        // GetFullPath collapses .. segments, so base C:\Games\X with relative ..\Other gives
        // C:\Games\Other, which fails the check below.
        var root = Path.GetFullPath(Path.Combine(baseDir, relative));
        // The relative part may not climb out of its base folder.
        if (!root.StartsWith(Path.GetFullPath(baseDir), StringComparison.OrdinalIgnoreCase)) return null!;

        return new SavePathResolution
        {
            RootDirectory = root,
            IncludeGlobs = SplitGlobs(platform.IncludeGlobs, "**/*"),
            ExcludeGlobs = SplitGlobs(platform.ExcludeGlobs, null)
        };
    }

    private static string? ResolveBase(string? location, string installDir)
    {
        var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        // Names are trimmed and compared case-insensitively; an empty name means the install
        // folder, and an unknown name gives null, which makes Resolve return null.
        return (location ?? string.Empty).Trim().ToLowerInvariant() switch
        {
            "" or "installdir" or "install" or "gamefolder" => string.IsNullOrEmpty(installDir) ? null : installDir,
            "documents" or "mydocuments" => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "appdata" or "roamingappdata" => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "localappdata" => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "locallow" or "localappdatalow" => Path.Combine(home, "AppData", "LocalLow"),
            "savedgames" => Path.Combine(home, "Saved Games"),
            "userprofile" or "home" => home,
            _ => null
        };
    }

    private static string[] SplitGlobs(string? globs, string? fallback)
    {
        var parts = (globs ?? string.Empty).Split(new[] { ';', ',', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return parts.Length > 0 ? parts : fallback != null ? new[] { fallback } : Array.Empty<string>();
    }
}
