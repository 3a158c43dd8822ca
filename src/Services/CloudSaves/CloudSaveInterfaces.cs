/*
 * Cloud save contracts: an API client for per-app save versions, a sync service that runs around a
 * play session, a per-app local state store, and a save-path resolver. An upload starts with size,
 * content hash, client timestamp and an optional base version. UploadZipAsync then sends a zip to
 * a presigned URL, and the version is completed or aborted by its id. Syncing down before launch
 * and up afterward takes a caller-supplied prompt that picks a CloudSaveConflictChoice.
 */
using System.Text.Json;
using GameLauncher.API.Models.AppModel;

namespace GameLauncher.Services.CloudSaves;

public enum CloudSaveTransferDirection
{
    None,
    Upload,
    Download
}

public interface ICloudSaveApiClient
{
    Task<CloudSaveApiResult<CloudSaveStatusDto>> GetStatusAsync(long appId, CancellationToken cancellationToken = default);
    /// <summary>
    /// baseVersionId may be null, so an upload can name no base version; force and appVersion are
    /// passed separately.
    /// </summary>
    Task<CloudSaveApiResult<CloudSaveBeginUploadResponseDto>> BeginUploadAsync(long appId, long sizeBytes, string contentHash, DateTimeOffset clientTimestampUtc, long? baseVersionId, bool force, string? appVersion = null, CancellationToken cancellationToken = default);
    Task<CloudSaveApiResult<CloudSaveStatusDto>> CompleteUploadAsync(long appId, long versionId, CancellationToken cancellationToken = default);
    Task<CloudSaveApiResult<bool>> AbortUploadAsync(long appId, long versionId, CancellationToken cancellationToken = default);
    /// <summary>
    /// A null versionId requests a download without naming a specific version.
    /// </summary>
    Task<CloudSaveApiResult<CloudSaveDownloadResponseDto>> GetDownloadAsync(long appId, long? versionId, CancellationToken cancellationToken = default);
    Task<CloudSaveApiResult<CloudSaveStatusDto>> RestoreAsync(long appId, long versionId, CancellationToken cancellationToken = default);

    Task<bool> UploadZipAsync(string presignedUrl, string zipFilePath, CancellationToken cancellationToken = default);
    /// <summary>
    /// expectedSizeBytes gives the size the downloaded file should have.
    /// </summary>
    Task<bool> DownloadZipAsync(string presignedUrl, string destinationFilePath, long expectedSizeBytes, CancellationToken cancellationToken = default);
}

/// <summary>
/// Orchestrates cloud save sync before/after a play session.
/// </summary>
public interface ICloudSaveSyncService
{
    /// <summary>Cheap predicate to decide whether the launcher should call SyncDownBeforeLaunchAsync at all.</summary>
    bool IsEligible(AppDto app, string installDir);

    // Per-machine opt-out helpers.
    bool IsSyncDisabledOnThisMachine(long appId);
    /// <summary>
    /// Opt-out works per app id on this machine and also globally, in the same shape as the global
    /// switch on ICloudSaveLocalStateService.
    /// </summary>
    void SetSyncDisabledOnThisMachine(long appId, bool disabled);
    bool IsSyncDisabledGlobally();
    void SetSyncDisabledGlobally(bool disabled);

    /// <summary>
    /// The prompt receives a CloudSaveConflictContext and returns the player's choice, which can be
    /// CancelLaunch.
    /// </summary>
    Task<CloudSaveSyncResult> SyncDownBeforeLaunchAsync(
        AppDto                                       app,
        string                                       installDir,
        Func<CloudSaveConflictContext, Task<CloudSaveConflictChoice>> conflictPrompt,
        CancellationToken                            cancellationToken = default);

    Task<CloudSaveSyncResult> SyncUpAsync(
        AppDto                                       app,
        string                                       installDir,
        Func<CloudSaveConflictContext, Task<CloudSaveConflictChoice>> conflictPrompt,
        CancellationToken                            cancellationToken = default);

    Task<CloudSaveSyncResult> RestoreVersionAsync(AppDto app, string installDir, long versionId, CancellationToken cancellationToken = default);
    Task<CloudSaveApiResult<CloudSaveStatusDto>> GetStatusAsync(long appId, CancellationToken cancellationToken = default);

    // Transfer state.
    bool                       IsSyncing            { get; }
    CloudSaveTransferDirection CurrentTransfer      { get; }
    event EventHandler?        SyncStateChanged;

    Task<CloudSaveSyncResult> RetryOutstandingUploadAsync(AppDto app, string installDir, CancellationToken cancellationToken = default);
    CloudSaveLocalState GetLocalState(long appId);
    void ClearLastError(long appId);
    /// <summary>
    /// RegisterInFlight and WaitForInFlightAsync let a sync task be tracked and then awaited with a
    /// timeout.
    /// </summary>
    void RegisterInFlight(Task syncTask);
    Task<bool> WaitForInFlightAsync(TimeSpan timeout);
}

public interface ICloudSaveLocalStateService
{
    /// <summary>
    /// State is keyed by app id and player user id, so each player on a machine has separate state.
    /// </summary>
    CloudSaveLocalState Get(long appId, string playerUserId);
    void Save(CloudSaveLocalState state);

    // Global kill switch (applies to all cloud-saves games on this machine).
    bool IsSyncDisabledGlobally();
    void SetSyncDisabledGlobally(bool disabled);
}

public interface ISavePathResolver
{
    /// <summary>
    /// Turns an app's cloud save settings and install directory into a SavePathResolution.
    /// </summary>
    SavePathResolution Resolve(AppCloudSaveSettings settings, string installDir);
}
