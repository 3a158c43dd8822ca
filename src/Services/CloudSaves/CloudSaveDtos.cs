/*
 * Defines the data passed between the launcher and the cloud-save backend, along with what is kept
 * on this machine. The version, status, upload and download classes map to camelCase JSON fields
 * through JsonPropertyName, and CloudSaveApiResult wraps any of them with success, error and
 * conflict fields. SavePathResolution holds a save root plus glob lists and lists the files they
 * select, with paths relative to the root. The error code constants are shared by
 * IsTerminalRejection, which picks out refusals not worth retrying, and by CloudSaveErrorText,
 * which maps codes to localized player text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Serialization;
using Microsoft.Extensions.FileSystemGlobbing;

namespace GameLauncher.Services.CloudSaves;

/// <summary>Result of one cloud-save API call; a 409 carries the server head as ConflictHead.</summary>
public sealed class CloudSaveApiResult<T>
{
    public bool IsSuccess { get; init; }
    public T? Data { get; init; }
    public string? ErrorCode { get; init; }
    public string? ErrorMessage { get; init; }
    public bool IsConflict { get; init; }
    public CloudSaveVersionDto? ConflictHead { get; init; }
}

public sealed class CloudSaveVersionDto
{
    [JsonPropertyName("id")] public long Id { get; set; }
    [JsonPropertyName("versionNumber")] public int VersionNumber { get; set; }
    [JsonPropertyName("sizeBytes")] public long SizeBytes { get; set; }
    [JsonPropertyName("contentHash")] public string? ContentHash { get; set; }
    [JsonPropertyName("createdAt")] public DateTimeOffset CreatedAt { get; set; }
    [JsonPropertyName("clientTimestampUtc")] public DateTimeOffset? ClientTimestampUtc { get; set; }
    [JsonPropertyName("machineName")] public string? MachineName { get; set; }
    [JsonPropertyName("appVersion")] public string? AppVersion { get; set; }
    [JsonPropertyName("isHead")] public bool IsHead { get; set; }
}

public sealed class CloudSaveStatusDto
{
    [JsonPropertyName("head")] public CloudSaveVersionDto? Head { get; set; }
    /// <summary>
    /// Starts as an empty list, so a response without a versions field still deserializes with an
    /// empty list rather than null.
    /// </summary>
    [JsonPropertyName("versions")] public List<CloudSaveVersionDto> Versions { get; set; } = new();
    [JsonPropertyName("usedBytes")] public long UsedBytes { get; set; }
    [JsonPropertyName("perPlayerQuotaBytes")] public long PerPlayerQuotaBytes { get; set; }
}

public sealed class CloudSaveBeginUploadResponseDto
{
    [JsonPropertyName("versionId")] public long VersionId { get; set; }
    [JsonPropertyName("uploadUrl")] public string UploadUrl { get; set; } = string.Empty;
}

public sealed class CloudSaveDownloadResponseDto
{
    [JsonPropertyName("versionId")] public long VersionId { get; set; }
    [JsonPropertyName("downloadUrl")] public string DownloadUrl { get; set; } = string.Empty;
    [JsonPropertyName("sizeBytes")] public long SizeBytes { get; set; }
}

/// <summary>What this machine remembers about one app's saves for one player.</summary>
public sealed class CloudSaveLocalState
{
    public long AppId { get; set; }
    public string PlayerUserId { get; set; } = string.Empty;
    public bool PerMachineDisabled { get; set; }
    public long? LastSyncedVersionId { get; set; }
    public string? LastSyncedLocalHash { get; set; }
    public DateTimeOffset? LastSyncTimeUtc { get; set; }
    public string? LastErrorCode { get; set; }
    public DateTimeOffset? LastErrorTimeUtc { get; set; }
    public string? PendingUploadZipPath { get; set; }
    public long? PendingUploadBaseVersionId { get; set; }
}

/// <summary>The resolved save folder and the include/exclude globs applied to it.</summary>
public sealed class SavePathResolution
{
    public required string RootDirectory { get; init; }
    public IReadOnlyList<string> IncludeGlobs { get; init; } = new[] { "**/*" };
    public IReadOnlyList<string> ExcludeGlobs { get; init; } = Array.Empty<string>();

    /// <summary>Matching files under the root, with '/'-separated relative paths.</summary>
    public IReadOnlyList<(string FullPath, string RelativePath)> EnumerateFiles()
    {
        var files = new List<(string, string)>();
        // A missing root is not an error: it yields an empty list, the same as a folder with no
        // matching files.
        if (!Directory.Exists(RootDirectory)) return files;

        // Matching ignores case, so an include of *.SAV also selects save.sav.
        var matcher = new Matcher(StringComparison.OrdinalIgnoreCase);
        matcher.AddIncludePatterns(IncludeGlobs);
        matcher.AddExcludePatterns(ExcludeGlobs);
        // Each result is already a full path under RootDirectory; the relative form is computed
        // from it below.
        foreach (var relative in matcher.GetResultsInFullPath(RootDirectory))
        {
            // Example: root C:\Games\Saves and file C:\Games\Saves\slot1\data.sav give
            // slot1/data.sav; forcing '/' keeps relative paths the same on every platform.
            var rel = Path.GetRelativePath(RootDirectory, relative).Replace('\\', '/');
            files.Add((relative, (string)rel));
        }
        return files;
    }
}

/// <summary>Error codes the cloud-save backend and client use.</summary>
public static class CloudSaveErrorCodes
{
    public const string Conflict = "CLOUD_SAVES.CONFLICT";
    public const string QuotaExceeded = "CLOUD_SAVES.QUOTA_EXCEEDED";
    public const string TooLarge = "CLOUD_SAVES.TOO_LARGE";
    public const string Disabled = "CLOUD_SAVES.DISABLED";
    public const string NotEntitled = "CLOUD_SAVES.NOT_ENTITLED";
    public const string InvalidSession = "CLOUD_SAVES.INVALID_SESSION";
    public const string NetworkError = "CLOUD_SAVES.NETWORK_ERROR";

    /// <summary>Refusals that a retry with the same upload cannot fix.</summary>
    public static bool IsTerminalRejection(string? errorCode)
        => errorCode is QuotaExceeded or TooLarge or Disabled or NotEntitled;
}

/// <summary>The player-facing text for a cloud-save error code.</summary>
public static class CloudSaveErrorText
{
    /// <summary>
    /// QuotaExceeded and TooLarge share one message, and Disabled and NetworkError share another;
    /// every other code, null included, falls through to the generic text.
    /// </summary>
    public static string Describe(string? errorCode) => GameLauncher.Localization.DesktopLocalization.Get(errorCode switch
    {
        CloudSaveErrorCodes.QuotaExceeded or CloudSaveErrorCodes.TooLarge => GameLauncher.Localization.DesktopLocalizationID.Desktop_CloudSaves_Error_QuotaExceeded,
        CloudSaveErrorCodes.Disabled or CloudSaveErrorCodes.NetworkError => GameLauncher.Localization.DesktopLocalizationID.Desktop_CloudSaves_Error_Unavailable,
        _ => GameLauncher.Localization.DesktopLocalizationID.Desktop_CloudSaves_Error_Generic
    });
}
