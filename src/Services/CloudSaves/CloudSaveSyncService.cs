using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GameLauncher.API.Models.AppModel;
using GameLauncher.Services.Session;
using GameLauncher.Utilities;
using GameLauncherCore;

namespace GameLauncher.Services.CloudSaves;

/// <summary>
/// Main cloud save synchronization service — the source of truth for the launcher's save sync logic.
/// </summary>
/// <remarks>
/// Orchestrates API client calls and app configuration + path resolution to download, compare,
/// apply, and upload save files.
/// </remarks>
public sealed class CloudSaveSyncService : ICloudSaveSyncService
{
    /// <summary>How many times an upload is retried before recording the failure for a later retry.</summary>
    private const int UPLOAD_RETRIES = 2;
    /// <summary>Local pre-restore backups kept per app.</summary>
    private const int BACKUPS_TO_KEEP = 2;

    private readonly ICloudSaveApiClient _apiClient;
    private readonly ICloudSaveLocalStateService _localState;
    private readonly ISavePathResolver _pathResolver;
    private readonly IUserSessionService _sessionService;

    private int _activeUploads;       // transfers in progress, read by IsSyncing / CurrentTransfer
    private int _activeDownloads;
    private readonly object _inFlightLock = new();
    private readonly List<Task> _inFlight = new(); // syncs the shutdown waits for

    public CloudSaveSyncService(
        ICloudSaveApiClient apiClient,
        ICloudSaveLocalStateService localState,
        ISavePathResolver pathResolver,
        IUserSessionService sessionService)
    {
        _apiClient = apiClient;
        _localState = localState;
        _pathResolver = pathResolver;
        _sessionService = sessionService;
    }

    public event EventHandler? SyncStateChanged;

    /// <summary>
    /// This is true while any BeginTransfer is still waiting for its matching EndTransfer.
    /// </summary>
    public bool IsSyncing => Volatile.Read(ref _activeUploads) + Volatile.Read(ref _activeDownloads) > 0;

    public CloudSaveTransferDirection CurrentTransfer
    {
        get
        {
            // When uploads and downloads overlap, Upload is reported.
            if (Volatile.Read(ref _activeUploads) > 0)
            {
                return CloudSaveTransferDirection.Upload;
            }

            return Volatile.Read(ref _activeDownloads) > 0
                ? CloudSaveTransferDirection.Download
                : CloudSaveTransferDirection.None;
        }
    }

    public bool IsEligible(AppDto app, string installDir)
    {
        if (_localState.IsSyncDisabledGlobally())
        {
            return false;
        }

        if (!app.AddonServicesSettings.CloudSavesEnabled)
        {
            return false;
        }

        // Guests have no cloud account behind them.
        if (!_sessionService.IsAuthenticated || _sessionService.IsGuest
            || _sessionService.CurrentUser == null || _sessionService.CurrentSession == null)
        {
            return false;
        }

        if (IsSyncDisabledOnThisMachine(app.Id))
        {
            return false;
        }

        // No confirmed, existing save location means nothing safe to sync.
        return _pathResolver.Resolve(app.CloudSaveSettings, installDir) != null;
    }

    public bool IsSyncDisabledOnThisMachine(long appId)
    {
        var playerId = _sessionService.CurrentUser?.Id;
        // With no signed-in user, sync reads as not disabled on this machine.
        return playerId != null && _localState.Get(appId, playerId).PerMachineDisabled;
    }

    public void SetSyncDisabledOnThisMachine(long appId, bool disabled)
    {
        var playerId = _sessionService.CurrentUser?.Id;
        // With no signed-in user there is no per-player state to store into, so the call does
        // nothing and raises no event.
        if (playerId == null)
        {
            return;
        }

        var state = _localState.Get(appId, playerId);
        state.PerMachineDisabled = disabled;
        _localState.Save(state);

        SyncStateChanged?.Invoke(this, EventArgs.Empty);
    }

    public bool IsSyncDisabledGlobally() => _localState.IsSyncDisabledGlobally();

    public void SetSyncDisabledGlobally(bool disabled)
    {
        _localState.SetSyncDisabledGlobally(disabled);
        SyncStateChanged?.Invoke(this, EventArgs.Empty);
    }

    public async Task<CloudSaveSyncResult> SyncDownBeforeLaunchAsync(
        AppDto app, string installDir,
        Func<CloudSaveConflictContext, Task<CloudSaveConflictChoice>> conflictPrompt,
        CancellationToken cancellationToken = default)
    {
        var started = false;
        try
        {
            var resolution = ResolveEligible(app, installDir, out var playerId);
            if (resolution == null || playerId == null)
            {
                return CloudSaveSyncResult.Skipped;
            }

            // started becomes true only after the eligibility check passes. EndTransfer in the
            // finally block decrements only what was incremented, which keeps the counters
            // balanced on a skip or an early throw.
            started = BeginTransfer(CloudSaveTransferDirection.Download);

            var state = _localState.Get(app.Id, playerId);

            // A finished-but-unsent upload from an earlier session goes up before anything else.
            await RecoverPendingUploadAsync(app, state, resolution, installDir, conflictPrompt, cancellationToken);

            var statusResult = await _apiClient.GetStatusAsync(app.Id, cancellationToken);
            if (!statusResult.IsSuccess || statusResult.Data == null)
            {
                Log(app, $"SyncDown: status failed ({statusResult.ErrorCode}); launching with local files");
                return CloudSaveSyncResult.Failed(statusResult.ErrorCode);
            }

            var status = statusResult.Data;
            var localFiles = resolution.EnumerateFiles();
            var localHash = ComputeLocalHash(localFiles);

            // Nothing in the cloud at all.
            if (status.Head == null)
            {
                return CloudSaveSyncResult.UpToDate;
            }

            // Everything is already in step.
            if (status.Head.Id == state.LastSyncedVersionId && localFiles.Count > 0)
            {
                return CloudSaveSyncResult.UpToDate;
            }

            // The save folder is empty: the cloud becomes the local state without a conflict
            // question (the divergence check below treats an empty folder as not diverged).
            if (localFiles.Count == 0)
            {
                Log(app, $"SyncDown: no local save files found, restoring cloud version {status.Head.Id}");
            }

            // Local files exist and differ from what was last synced: downloading would
            // overwrite them without asking.
            var localDiverged = localFiles.Count > 0
                && !string.Equals(localHash, state.LastSyncedLocalHash, StringComparison.Ordinal);

            if (!localDiverged)
            {
                // This is also the path for an empty save folder that has a cloud head.
                return await ApplyCloudVersionAsync(app, resolution, state, status.Head, cancellationToken)
                    ? CloudSaveSyncResult.Synced
                    : CloudSaveSyncResult.Failed(null);
            }

            var context = BuildConflictContext(app, resolution, localFiles, status.Head, isPreLaunch: true);
            var choice = await conflictPrompt(context);

            switch (choice)
            {
                case CloudSaveConflictChoice.UseCloud:
                    return await ApplyCloudVersionAsync(app, resolution, state, status.Head, cancellationToken)
                        ? CloudSaveSyncResult.Synced
                        : CloudSaveSyncResult.Failed(null);

                case CloudSaveConflictChoice.UseLocal:
                    // The local files win; the next upload is based on the current cloud head.
                    state.LastSyncedVersionId = status.Head.Id;
                    _localState.Save(state);
                    return CloudSaveSyncResult.Synced;

                default:
                    return CloudSaveSyncResult.Cancelled;
            }
        }
        catch (Exception ex)
        {
            Log(app, $"SyncDown error: {ex.Message}");
            return CloudSaveSyncResult.Failed(null);
        }
        finally
        {
            EndTransfer(started, CloudSaveTransferDirection.Download);
        }
    }

    public async Task<CloudSaveSyncResult> SyncUpAsync(
        AppDto app, string installDir,
        Func<CloudSaveConflictContext, Task<CloudSaveConflictChoice>>? conflictPrompt,
        CancellationToken cancellationToken = default)
    {
        var started = false;
        try
        {
            var resolution = ResolveEligible(app, installDir, out var playerId);
            if (resolution == null || playerId == null)
            {
                return CloudSaveSyncResult.Skipped;
            }

            var state = _localState.Get(app.Id, playerId);
            var localFiles = resolution.EnumerateFiles();
            if (localFiles.Count == 0)
            {
                return CloudSaveSyncResult.UpToDate;
            }

            var localHash = ComputeLocalHash(localFiles);
            // If the files are unchanged since the last upload or apply, nothing is sent, even
            // when a pending zip is still recorded.
            if (localHash == state.LastSyncedLocalHash)
            {
                return CloudSaveSyncResult.UpToDate;
            }

            started = BeginTransfer(CloudSaveTransferDirection.Upload);

            // The zip comes from staging copies under upload-src, which stay until the upload
            // succeeds or is refused for good.
            var zipPath = BuildUploadZip(app.Id, localFiles);
            return await UploadZipAsNewVersionAsync(app, resolution, state, zipPath, localHash,
                baseVersionId: state.LastSyncedVersionId, force: false, installDir, conflictPrompt, cancellationToken);
        }
        catch (Exception ex)
        {
            Log(app, $"SyncUp error: {ex.Message}");
            return CloudSaveSyncResult.Failed(null);
        }
        finally
        {
            EndTransfer(started, CloudSaveTransferDirection.Upload);
        }
    }

    public async Task<CloudSaveSyncResult> RetryOutstandingUploadAsync(
        AppDto app, string installDir, CancellationToken cancellationToken = default)
    {
        try
        {
            var playerId = _sessionService.CurrentUser?.Id;
            if (playerId == null)
            {
                return CloudSaveSyncResult.Skipped;
            }

            var state = _localState.Get(app.Id, playerId);
            // Either a recorded error or a pending zip triggers a full SyncUp without a prompt.
            // SyncUp builds a fresh zip from the current files rather than resending the pending
            // one.
            if (!string.IsNullOrEmpty(state.LastErrorCode) || !string.IsNullOrEmpty(state.PendingUploadZipPath))
            {
                Log(app, $"Retrying an upload refused earlier ({state.LastErrorCode ?? "pending"})");
                return await SyncUpAsync(app, installDir, conflictPrompt: null, cancellationToken);
            }

            return CloudSaveSyncResult.Skipped;
        }
        catch (Exception ex)
        {
            Log(app, $"Retry error: {ex.Message}");
            return CloudSaveSyncResult.Failed(null);
        }
    }

    public async Task<CloudSaveSyncResult> RestoreVersionAsync(
        AppDto app, string installDir, long versionId, CancellationToken cancellationToken = default)
    {
        // started stays false on a skip, so the finally block leaves the counters alone.
        var started = false;
        try
        {
            var resolution = ResolveEligible(app, installDir, out var playerId);
            if (resolution == null || playerId == null)
            {
                return CloudSaveSyncResult.Skipped;
            }

            started = BeginTransfer(CloudSaveTransferDirection.Download);

            var restoreResult = await _apiClient.RestoreAsync(app.Id, versionId, cancellationToken);
            if (!restoreResult.IsSuccess || restoreResult.Data?.Head == null)
            {
                Log(app, $"Restore failed ({restoreResult.ErrorCode})");
                return CloudSaveSyncResult.Failed(restoreResult.ErrorCode);
            }

            var state = _localState.Get(app.Id, playerId);
            // The server has already moved its head to the restored version; this step brings the
            // local files to it and backs up the current ones first.
            var applied = await ApplyCloudVersionAsync(app, resolution, state, restoreResult.Data.Head, cancellationToken);
            return applied ? CloudSaveSyncResult.Synced : CloudSaveSyncResult.Failed(null);
        }
        catch (Exception ex)
        {
            Log(app, $"Restore error: {ex.Message}");
            return CloudSaveSyncResult.Failed(null);
        }
        finally
        {
            EndTransfer(started, CloudSaveTransferDirection.Download);
        }
    }

    public Task<CloudSaveApiResult<CloudSaveStatusDto>> GetStatusAsync(long appId, CancellationToken cancellationToken = default)
        => _apiClient.GetStatusAsync(appId, cancellationToken);

    public CloudSaveLocalState GetLocalState(long appId)
    {
        var playerId = _sessionService.CurrentUser?.Id ?? string.Empty;
        return _localState.Get(appId, playerId);
    }

    public void ClearLastError(long appId)
    {
        var playerId = _sessionService.CurrentUser?.Id;
        if (playerId == null)
        {
            return;
        }

        var state = _localState.Get(appId, playerId);
        if (state.LastErrorCode == null && state.LastErrorTimeUtc == null)
        {
            return;
        }

        state.LastErrorCode = null;
        state.LastErrorTimeUtc = null;
        _localState.Save(state);
    }

    public void RegisterInFlight(Task syncTask)
    {
        lock (_inFlightLock)
        {
            // Completed tasks are pruned on each registration so the list does not grow across
            // sessions.
            _inFlight.RemoveAll(t => t.IsCompleted);
            _inFlight.Add(syncTask);
        }
    }

    public async Task<bool> WaitForInFlightAsync(TimeSpan timeout)
    {
        Task[] pending;
        lock (_inFlightLock)
        {
            pending = _inFlight.Where(t => !t.IsCompleted).ToArray();
        }

        if (pending.Length == 0)
        {
            return true;
        }

        var all = Task.WhenAll(pending);
        // This returns true only if every registered sync finishes before the timeout; faulted
        // tasks count as finished. On false, the syncs keep running.
        return await Task.WhenAny(all, Task.Delay(timeout)) == all;
    }

    // ---------------------------------------------------------------- private

    private bool BeginTransfer(CloudSaveTransferDirection direction)
    {
        if (direction == CloudSaveTransferDirection.Upload)
        {
            Interlocked.Increment(ref _activeUploads);
        }
        else
        {
            Interlocked.Increment(ref _activeDownloads);
        }

        SyncStateChanged?.Invoke(this, EventArgs.Empty);
        return true;
    }

    private void EndTransfer(bool started, CloudSaveTransferDirection direction)
    {
        if (!started)
        {
            return;
        }

        if (direction == CloudSaveTransferDirection.Upload)
        {
            Interlocked.Decrement(ref _activeUploads);
        }
        else
        {
            Interlocked.Decrement(ref _activeDownloads);
        }

        SyncStateChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Everything an operation needs, in one gate that every entry point passes through: kill switch,
    /// per-app switch, a signed-in (non-guest) account, not disabled on this machine, and a resolved
    /// save location. A miss on any of these means "nothing to do", never an error.
    /// </summary>
    private SavePathResolution? ResolveEligible(AppDto app, string installDir, out string? playerId)
    {
        playerId = null;

        if (_localState.IsSyncDisabledGlobally())
        {
            return null;
        }

        // The app's services must include cloud saves (there's separate settings for that in addition to the kill switch)
        if (!app.AddonServicesSettings.CloudSavesEnabled)
        {
            // The per-app switch is checked on top of the global kill switch.
            return null;
        }

        // Needs to be signed in, not a guest, and have a preexisting session
        if (!_sessionService.IsAuthenticated || _sessionService.IsGuest
            || _sessionService.CurrentUser == null || _sessionService.CurrentSession == null)
        {
            return null;
        }

        playerId = _sessionService.CurrentUser.Id;

        if (playerId == null || _localState.Get(app.Id, playerId).PerMachineDisabled)
        {
            return null;
        }

        return _pathResolver.Resolve(app.CloudSaveSettings, installDir);
    }

    /// <summary>
    /// An upload whose zip survived but never landed (the launcher died mid-transfer) is retried
    /// before the next download compares states. The zip is reused as built.
    /// </summary>
    private async Task RecoverPendingUploadAsync(
        AppDto app, CloudSaveLocalState state, SavePathResolution resolution, string installDir,
        Func<CloudSaveConflictContext, Task<CloudSaveConflictChoice>> conflictPrompt,
        CancellationToken cancellationToken)
    {
        var pendingZip = state.PendingUploadZipPath;
        if (string.IsNullOrEmpty(pendingZip))
        {
            return;
        }

        // If the zip has vanished there is nothing to resend, so the pending state is dropped.
        if (!File.Exists(pendingZip))
        {
            ClearPendingUpload(state);
            return;
        }

        Log(app, "Recovering interrupted cloud save upload");

        var zipInfo = new FileInfo(pendingZip);
        var zipHash = ComputeFileMd5(pendingZip);
        // The recovered zip keeps its original base version and file time, so the server judges it
        // against the head it was built on.
        var begin = await _apiClient.BeginUploadAsync(
            app.Id, zipInfo.Length, zipHash, zipInfo.LastWriteTimeUtc, state.PendingUploadBaseVersionId,
            force: false, ResolveAppVersion(installDir), cancellationToken);

        // The conflict prompt runs only when the server flags a conflict and returns its head. Any
        // other refusal goes to the failure branch below.
        if (!begin.IsSuccess && begin.IsConflict && begin.ConflictHead != null)
        {
            var context = new CloudSaveConflictContext
            {
                AppName = app.Title,
                IsPreLaunch = false,
                LocalLastModifiedUtc = zipInfo.LastWriteTimeUtc,
                LocalSizeBytes = zipInfo.Length,
                CloudHead = begin.ConflictHead
            };

            var choice = await conflictPrompt(context);
            if (choice == CloudSaveConflictChoice.UseLocal)
            {
                begin = await _apiClient.BeginUploadAsync(
                    app.Id, zipInfo.Length, zipHash, zipInfo.LastWriteTimeUtc, state.PendingUploadBaseVersionId,
                    force: true, ResolveAppVersion(installDir), cancellationToken);
            }
            else
            {
                TryDelete(pendingZip);
                // Any answer other than UseLocal drops the pending zip. UseCloud marks the current
                // files as in step, so the download that follows applies the cloud head without
                // asking again; any other answer rebases on the conflicting head and leaves the
                // local hash alone, so the divergence check that follows still compares the files.
                if (choice == CloudSaveConflictChoice.UseCloud)
                {
                    state.LastSyncedLocalHash = ComputeLocalHash(resolution.EnumerateFiles());
                }
                else
                {
                    state.LastSyncedVersionId = begin.ConflictHead.Id;
                }
                ClearPendingUpload(state);
                return;
            }
        }

        if (!begin.IsSuccess || begin.Data == null)
        {
            // A server refusal is definitive (quota, content safety, oversize): redelivering the
            // same zip can never succeed, so discard it and clear the pending state rather than
            // sending it every launch. Anything else is transient — keep the zip for the next launch.
            if (CloudSaveErrorCodes.IsTerminalRejection(begin.ErrorCode))
            {
                Log(app, $"Pending upload rejected permanently ({begin.ErrorCode}); discarding it");
                TryDelete(pendingZip);
                RecordSyncError(state, begin.ErrorCode);
                ClearPendingUpload(state);
                return;
            }

            Log(app, $"Pending upload recovery failed ({begin.ErrorCode}); will retry next launch");
            return;
        }

        var uploaded = await _apiClient.UploadZipAsync(begin.Data.UploadUrl, pendingZip, cancellationToken);
        if (uploaded)
        {
            var complete = await _apiClient.CompleteUploadAsync(app.Id, begin.Data.VersionId, cancellationToken);
            if (complete.IsSuccess)
            {
                state.LastSyncedVersionId = begin.Data.VersionId;
                state.LastSyncTimeUtc = DateTimeOffset.UtcNow;
                state.LastErrorCode = null;
                state.LastErrorTimeUtc = null;
                TryDelete(pendingZip);
                ClearPendingUpload(state);
                Log(app, "Pending upload recovered successfully");
                return;
            }
        }

        // The begun version is aborted, but the zip and its pending path stay in place for the
        // next launch.
        await _apiClient.AbortUploadAsync(app.Id, begin.Data.VersionId, cancellationToken);
        Log(app, "Pending upload recovery failed during transfer; will retry next launch");
    }

    /// <summary>
    /// Begin + transfer + complete for a given zip, shared by the normal upload and the
    /// "use local" re-send after a conflict.
    /// </summary>
    private async Task<CloudSaveSyncResult> UploadZipAsNewVersionAsync(
        AppDto app, SavePathResolution resolution, CloudSaveLocalState state,
        string zipPath, string localHash, long? baseVersionId, bool force, string installDir,
        Func<CloudSaveConflictContext, Task<CloudSaveConflictChoice>>? conflictPrompt,
        CancellationToken cancellationToken)
    {
        var zipInfo = new FileInfo(zipPath);
        var zipHash = ComputeFileMd5(zipPath);

        var begin = await _apiClient.BeginUploadAsync(
            app.Id, zipInfo.Length, zipHash, DateTimeOffset.UtcNow, baseVersionId, force,
            ResolveAppVersion(installDir), cancellationToken);

        // Without a prompt (the retry path), a conflict is not asked about. It falls into the
        // failure branch below and is treated like any other refusal.
        if (!begin.IsSuccess && begin.IsConflict && begin.ConflictHead != null && conflictPrompt != null)
        {
            var context = new CloudSaveConflictContext
            {
                AppName = app.Title,
                IsPreLaunch = false,
                LocalLastModifiedUtc = GetNewestFileTimeUtc(resolution),
                LocalSizeBytes = zipInfo.Length,
                CloudHead = begin.ConflictHead
            };

            var choice = await conflictPrompt(context);
            if (choice == CloudSaveConflictChoice.UseLocal)
            {
                // This re-sends the same zip with force: true. If the forced begin reports a
                // conflict again, the prompt is shown again.
                return await UploadZipAsNewVersionAsync(app, resolution, state, zipPath, localHash,
                    baseVersionId, force: true, installDir, conflictPrompt, cancellationToken);
            }

            // The cloud wins: throw the local changes away and adopt it (backed up first).
            TryDelete(zipPath);
            var applied = await ApplyCloudVersionAsync(app, resolution, state, begin.ConflictHead, cancellationToken);
            return applied ? CloudSaveSyncResult.Synced : CloudSaveSyncResult.Failed(null);
        }

        if (!begin.IsSuccess || begin.Data == null)
        {
            Log(app, $"SyncUp begin failed ({begin.ErrorCode}: {begin.ErrorMessage})");

            // A refusal (quota, rate limit, content safety, oversize) is permanent for this zip:
            // keeping it as the outstanding upload would only resend the same rejection on every
            // later exit. Drop it and surface the error instead; transient failures keep the zip
            // for the retry.
            if (CloudSaveErrorCodes.IsTerminalRejection(begin.ErrorCode))
            {
                // upload-src is cleared here and after success, but not on a transient failure.
                TryDelete(zipPath);
                RecordSyncError(state, begin.ErrorCode);
                CleanDirectory(GetStagingDirectory(app.Id, "upload-src"));
                return CloudSaveSyncResult.Failed(begin.ErrorCode);
            }

            // On a transient failure the zip becomes the pending upload, replacing any older
            // pending zip. RecoverPendingUploadAsync or RetryOutstandingUploadAsync will pick it
            // up later.
            SavePendingUpload(state, zipPath, baseVersionId, begin.ErrorCode);
            return CloudSaveSyncResult.Failed(begin.ErrorCode);
        }

        var uploaded = false;
        // These are attempts, not retries after a first try. With UPLOAD_RETRIES = 2 the zip is
        // sent at most twice, with a 2 s pause after the first failure (2 * attempt, attempt = 1)
        // and no pause after the last one.
        for (var attempt = 1; attempt <= UPLOAD_RETRIES && !uploaded; attempt++)
        {
            uploaded = await _apiClient.UploadZipAsync(begin.Data.UploadUrl, zipPath, cancellationToken);
            if (!uploaded && attempt < UPLOAD_RETRIES)
            {
                // If cancellation arrives during the pause, the delay throws out of this method,
                // and SyncUpAsync's catch turns that into Failed(null) without recording a pending
                // upload.
                await Task.Delay(TimeSpan.FromSeconds(2 * attempt), cancellationToken);
            }
        }

        if (!uploaded)
        {
            await _apiClient.AbortUploadAsync(app.Id, begin.Data.VersionId, cancellationToken);
            // This is a fixed error code, because the transfer reports only success or failure.
            SavePendingUpload(state, zipPath, baseVersionId, "CLOUD_SAVES.NETWORK_ERROR");
            return CloudSaveSyncResult.Failed("CLOUD_SAVES.NETWORK_ERROR");
        }

        var complete = await _apiClient.CompleteUploadAsync(app.Id, begin.Data.VersionId, cancellationToken);
        if (!complete.IsSuccess)
        {
            Log(app, $"SyncUp complete failed ({complete.ErrorCode})");

            // The version never landed; abort it and keep the zip for a retry.
            await _apiClient.AbortUploadAsync(app.Id, begin.Data.VersionId, cancellationToken);
            SavePendingUpload(state, zipPath, baseVersionId, complete.ErrorCode);
            return CloudSaveSyncResult.Failed(complete.ErrorCode);
        }

        // These fields are persisted by the Save inside ClearPendingUpload below; there is no
        // separate Save here.
        state.LastSyncedVersionId = begin.Data.VersionId;
        state.LastSyncedLocalHash = localHash;
        state.LastSyncTimeUtc = DateTimeOffset.UtcNow;
        state.LastErrorCode = null;
        state.LastErrorTimeUtc = null;
        ClearPendingUpload(state);
        TryDelete(zipPath);
        CleanDirectory(GetStagingDirectory(app.Id, "upload-src"));

        Log(app, $"SyncUp completed: version {begin.Data.VersionId}, {zipInfo.Length} bytes");
        return CloudSaveSyncResult.Synced;
    }

    /// <summary>
    /// Downloads the <paramref name="version"/> zip, backs up the local files, and replaces the
    /// resolved files with the version's. Returns false (leaving local files untouched) if any step
    /// fails before the replacement begins.
    /// </summary>
    private async Task<bool> ApplyCloudVersionAsync(
        AppDto app, SavePathResolution resolution, CloudSaveLocalState state,
        CloudSaveVersionDto version, CancellationToken cancellationToken)
    {
        var downloadInfo = await _apiClient.GetDownloadAsync(app.Id, version.Id, cancellationToken);
        if (!downloadInfo.IsSuccess || downloadInfo.Data == null)
        {
            Log(app, $"ApplyCloud: download begin failed ({downloadInfo.ErrorCode})");
            return false;
        }

        var stagingDir = GetStagingDirectory(app.Id, "download");
        var stagingZip = Path.Combine(stagingDir, $"cloud-{version.Id}.zip");
        var downloaded = await _apiClient.DownloadZipAsync(
            downloadInfo.Data.DownloadUrl, stagingZip, version.SizeBytes, cancellationToken);
        if (!downloaded)
        {
            return false;
        }

        // Extract to a staging folder first, so a corrupt zip never touches the real files.
        var extractDir = GetStagingDirectory(app.Id, "extract");
        CleanDirectory(extractDir);

        try
        {
            // If extraction fails, the local files are untouched; only the staging zip is removed.
            ZipUtils.DecompressFolder(stagingZip, extractDir);
        }
        catch (Exception ex)
        {
            Log(app, $"ApplyCloud: extract failed: {ex.Message}");
            TryDelete(stagingZip);
            return false;
        }

        // From here on failure keeps the backup; the staging copy is discarded either way.
        BackupLocalFiles(app.Id, resolution);

        try
        {
            // The current files are deleted only after the backup above. If a copy fails partway,
            // the folder may hold a mix of old and new files, and the backup is the way back.
            foreach (var (fullPath, _) in resolution.EnumerateFiles())
            {
                // Remove the current files so none outlive the applied version.
                TryDelete(fullPath);
            }

            foreach (var file in Directory.EnumerateFiles(extractDir, "*", SearchOption.AllDirectories))
            {
                var relative = Path.GetRelativePath(extractDir, file);
                var destination = Path.Combine(resolution.RootDirectory, relative);
                Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
                File.Copy(file, destination, overwrite: true);
            }
        }
        catch (Exception ex)
        {
            Log(app, $"ApplyCloud: applying files failed: {ex.Message}; local backup is available");
            return false;
        }
        finally
        {
            // This cleanup also runs on success, so no staging copy outlives an apply.
            TryDelete(stagingZip);
            CleanDirectory(extractDir);
        }

        // The hash is recomputed from the files now on disk, so the next SyncUp finds nothing to
        // upload unless the game changes them.
        state.LastSyncedVersionId = version.Id;
        state.LastSyncedLocalHash = ComputeLocalHash(resolution.EnumerateFiles());
        state.LastSyncTimeUtc = DateTimeOffset.UtcNow;
        state.LastErrorCode = null;
        state.LastErrorTimeUtc = null;
        _localState.Save(state);

        Log(app, $"ApplyCloud: version {version.Id} applied");
        return true;
    }

    /// <summary>
    /// Zips the resolved files into a fresh staging zip. The entry paths are the content-root
    /// relative paths. Built from a copy of the files rather than zipping the live directory,
    /// since anything still writing the save can hold a file open.
    /// </summary>
    private string BuildUploadZip(long appId, IReadOnlyList<(string FullPath, string RelativePath)> files)
    {
        var stagingRoot = GetStagingDirectory(appId, "upload-src");
        CleanDirectory(stagingRoot);
        foreach (var file in files)
        {
            var destination = Path.Combine(stagingRoot, file.RelativePath.Replace('/', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
            File.Copy(file.FullPath, destination, overwrite: true);
        }

        var zipDir = GetStagingDirectory(appId, "upload");
        var zipPath = Path.Combine(zipDir, $"save-{DateTime.UtcNow:yyyyMMdd-HHmmss}.zip");
        Directory.CreateDirectory(Path.GetDirectoryName(zipPath)!);

        ZipUtils.CompressFolder(stagingRoot, zipPath);
        return zipPath;
    }

    /// <summary>
    /// Snapshots the resolved files into a timestamped zip before overwriting. Backup failures are
    /// logged and swallowed — they must never block a sync.
    /// </summary>
    private void BackupLocalFiles(long appId, SavePathResolution resolution)
    {
        try
        {
            var files = resolution.EnumerateFiles();
            if (files.Count == 0)
            {
                return;
            }

            var stagingRoot = GetStagingDirectory(appId, "backup-src");
            CleanDirectory(stagingRoot);
            foreach (var file in files)
            {
                var destination = Path.Combine(stagingRoot, file.RelativePath.Replace('/', Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
                File.Copy(file.FullPath, destination, overwrite: true);
            }

            var backupDir = GetStagingDirectory(appId, "backups");
            var backupPath = Path.Combine(backupDir, $"backup-{DateTime.UtcNow:yyyyMMdd-HHmmss}.zip");
            ZipUtils.CompressFolder(stagingRoot, backupPath);
            CleanDirectory(stagingRoot);

            // Only the newest few stay — this runs before every sync and would grow unbounded.
            var backups = new DirectoryInfo(backupDir).GetFiles("backup-*.zip")
                .OrderByDescending(f => f.CreationTimeUtc)
                .Skip(BACKUPS_TO_KEEP);
            foreach (var old in backups)
            {
                TryDelete(old.FullName);
            }
        }
        catch (Exception ex)
        {
            GameLauncher.App.LogErrorToFile($"[CloudSaveSync] Backup failed (continuing): {ex.Message}");
        }
    }

    private CloudSaveConflictContext BuildConflictContext(
        AppDto app, SavePathResolution resolution, IReadOnlyList<(string FullPath, string RelativePath)> localFiles,
        CloudSaveVersionDto cloudHead, bool isPreLaunch)
    {
        // Unlike the post-play prompt, which reports the zip size, this size is the sum of the raw
        // file sizes.
        return new CloudSaveConflictContext
        {
            AppName = app.Title,
            IsPreLaunch = isPreLaunch,
            LocalLastModifiedUtc = GetNewestFileTimeUtc(resolution),
            LocalSizeBytes = localFiles.Sum(f => new FileInfo(f.FullPath).Length),
            CloudHead = cloudHead
        };
    }

    private static DateTimeOffset? GetNewestFileTimeUtc(SavePathResolution resolution)
    {
        var files = resolution.EnumerateFiles();
        // This is null when the save folder is empty.
        return files.Count == 0
            ? null
            : files.Max(f => new DateTimeOffset(File.GetLastWriteTimeUtc(f.FullPath)));
    }

    /// <summary>
    /// A deterministic fingerprint of the resolved files' names, sizes, and content (xxHash64 per
    /// file). Content participates on purpose: a same-length edit must not masquerade as
    /// "no changes".
    /// </summary>
    private static string ComputeLocalHash(IReadOnlyList<(string FullPath, string RelativePath)> files)
    {
        var sb = new StringBuilder();
        // Sorting case-insensitively and lowercasing the names means a change in enumeration order
        // or casing leaves the hash unchanged. Each file adds one manifest line such as
        // "saves/slot1.dat|2048|<xxhash>".
        var ordered = files.OrderBy(f => f.RelativePath, StringComparer.OrdinalIgnoreCase);
        foreach (var (fullPath, relativePath) in ordered)
        {
            var info = new FileInfo(fullPath);
            sb.Append(relativePath.ToLowerInvariant()).Append('|')
              .Append(info.Length).Append('|')
              .Append(PatchUtils.XxHash64(info)).Append('\n');
        }

        // The manifest is condensed to 32 lowercase hex characters, which are compared ordinally
        // against LastSyncedLocalHash.
        var bytes = MD5.HashData(Encoding.UTF8.GetBytes(sb.ToString()));
        return Convert.ToHexString(bytes).ToLowerInvariant();
    }

    /// <summary>
    /// The game's installed version, stamped onto uploads so every snapshot says which build wrote
    /// it.
    /// </summary>
    private static string? ResolveAppVersion(string installDir)
        => GameLauncher.Services.App.InstalledVersionReader.GetInstalledVersion(installDir);

    private static string ComputeFileMd5(string filePath)
    {
        using var stream = File.OpenRead(filePath);
        var bytes = MD5.HashData(stream);
        return Convert.ToHexString(bytes).ToLowerInvariant();
    }

    private void SavePendingUpload(CloudSaveLocalState state, string zipPath, long? baseVersionId, string? errorCode)
    {
        // A previous pending zip is deleted only if it is a different file. The path comparison
        // ignores case, so one file spelled two ways is not deleted.
        if (!string.IsNullOrEmpty(state.PendingUploadZipPath) &&
            !string.Equals(state.PendingUploadZipPath, zipPath, StringComparison.OrdinalIgnoreCase))
        {
            TryDelete(state.PendingUploadZipPath);
        }

        state.PendingUploadZipPath = zipPath;
        state.PendingUploadBaseVersionId = baseVersionId;
        state.LastErrorCode = errorCode;
        state.LastErrorTimeUtc = DateTimeOffset.UtcNow;
        _localState.Save(state);
    }

    private void RecordSyncError(CloudSaveLocalState state, string? errorCode)
    {
        state.LastErrorCode = errorCode;
        state.LastErrorTimeUtc = DateTimeOffset.UtcNow;
        _localState.Save(state);
    }

    private void ClearPendingUpload(CloudSaveLocalState state)
    {
        // Callers that already deleted the zip are unaffected, because TryDelete checks that the
        // file exists first.
        if (!string.IsNullOrEmpty(state.PendingUploadZipPath))
        {
            TryDelete(state.PendingUploadZipPath);
        }

        state.PendingUploadZipPath = null;
        state.PendingUploadBaseVersionId = null;
        _localState.Save(state);
    }

    /// <summary>{launcher data root}/CloudSaves/{appId}/{purpose} — working space that
    /// outlives a crashed launcher.</summary>
    private static string GetStagingDirectory(long appId, string purpose)
    {
        var dir = Path.Combine(LauncherDataPaths.GetRootDirectory(), "CloudSaves", appId.ToString(), purpose);
        // The directory is created on every call, so callers can write into it at once.
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>Recreates a directory empty.</summary>
    private static void CleanDirectory(string path)
    {
        try
        {
            if (Directory.Exists(path))
            {
                // Failures are logged and swallowed, so the directory may keep its old contents.
                Directory.Delete(path, recursive: true);
            }

            Directory.CreateDirectory(path);
        }
        catch (Exception ex)
        {
            GameLauncher.App.LogErrorToFile($"[CloudSaveSync] CleanDirectory '{path}' failed: {ex.Message}");
        }
    }

    private static void TryDelete(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception ex)
        {
            GameLauncher.App.LogErrorToFile($"[CloudSaveSync] Delete '{path}' failed: {ex.Message}");
        }
    }

    private static void Log(AppDto app, string message)
        => GameLauncher.App.LogErrorToFile($"[CloudSaveSync] [{app.Title}] {message}");
}
