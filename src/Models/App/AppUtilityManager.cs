using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GameLauncher.API.Models.AppModel;
using GameLauncher.Models.App.Interfaces;
using GameLauncher.Models.Patcher.Manifest;

namespace GameLauncher.Models.App;

using App = global::GameLauncher.App;

/// <summary>
/// Keeps an AppInfo in step with the manifest (app data, environment builds) and with the disk
/// (install folders), and opens the install folder.
/// </summary>
public class AppUtilityManager : IAppUtilityManager
{
    private static readonly TimeSpan DefaultBuildsMaxAge = TimeSpan.FromMinutes(2);
    private readonly ConcurrentDictionary<long, DateTime> _lastBuildsRefresh = new();

    /// <summary>Copies the loaded manifest's data for this app, keeping local install fields.</summary>
    public Task RefreshAppDataFromManifestAsync(AppInfo appInfo)
    {
        var fresh = FindApp(LauncherManifestFunctions.CurrentManifest, appInfo?.App?.Id);
        if (fresh != null) Merge(appInfo!, fresh);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Fetches the manifest again when the last fetch for this app is older than maxAge (default
    /// two minutes; an explicit zero always fetches) and takes over the environments' builds.
    /// </summary>
    public async Task<bool> RefreshAppBuildsFromServerAsync(AppInfo appInfo, TimeSpan? maxAge = null)
    {
        if (appInfo?.App == null) return false;
        var age = maxAge ?? DefaultBuildsMaxAge;
        if (_lastBuildsRefresh.TryGetValue(appInfo.App.Id, out var last) && DateTime.UtcNow - last < age)
            return true;

        try
        {
            var manifest = await LauncherManifestFunctions.FetchManifestAsync();
            var fresh = FindApp(manifest, appInfo.App.Id);
            if (fresh == null) return false;
            Merge(appInfo, fresh);
            _lastBuildsRefresh[appInfo.App.Id] = DateTime.UtcNow;
            return true;
        }
        catch (Exception ex)
        {
            App.LogErrorToFile($"[AppUtilityManager] Build refresh for '{appInfo.App.Title}' failed: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Marks each environment installed exactly when its folder holds a valid install; not while the app is
    /// downloading, as its install marked itself installed up front and the folder fills only as it goes.
    /// </summary>
    public Task AutoRefreshInstallationPathAsync(AppInfo appInfo)
    {
        if (appInfo?.App != null && Downloads.DownloadStateManager.Instance.CurrentDownloadingGame?.App.Id == appInfo.App.Id) return Task.CompletedTask;
        foreach (var env in appInfo?.App?.Environments ?? Enumerable.Empty<AppEnvironmentDto>())
        {
            var path = appInfo!.GetFullInstallPathForEnvironment(env);
            var valid = !string.IsNullOrEmpty(path) && Directory.Exists(path) && appInfo.IsValidGameInstallation(path);
            if (valid != env.IsInstalled)
            {
                App.LogErrorToFile($"[AppUtilityManager] '{appInfo.App.Title}' / {env.Name}: installed {env.IsInstalled} -> {valid} ({path})");
                env.IsInstalled = valid;
            }
        }
        return Task.CompletedTask;
    }

    public Task ShowGameInExplorerAsync(AppInfo appInfo)
    {
        var env = appInfo?.App?.Environments?.FirstOrDefault(e => e.IsInstalled);
        var path = env != null ? appInfo!.GetFullInstallPathForEnvironment(env) : null;
        if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
        {
            App.LogErrorToFile($"[AppUtilityManager] No install folder to show for '{appInfo?.App?.Title}'");
            return Task.CompletedTask;
        }

        try
        {
            Process.Start(new ProcessStartInfo { FileName = path, UseShellExecute = true });
        }
        catch (Exception ex)
        {
            App.LogErrorToFile($"[AppUtilityManager] Opening '{path}' failed: {ex.Message}");
        }
        return Task.CompletedTask;
    }

    private static AppDto? FindApp(LauncherManifestJSON? manifest, long? appId)
        => appId == null ? null : manifest?.LinkedApps?.FirstOrDefault(l => l.App?.Id == appId)?.App;

    /// <summary>
    /// Server data wins. Environment objects already known are updated in place (others hold
    /// them), keeping this machine's install path, state and dates.
    /// </summary>
    private static void Merge(AppInfo appInfo, AppDto fresh)
    {
        if (ReferenceEquals(appInfo.App, fresh)) return;
        var merged = new List<AppEnvironmentDto>();
        foreach (var env in fresh.Environments ?? new())
        {
            var local = appInfo.App.Environments?.FirstOrDefault(e => e.Id == env.Id);
            if (local == null)
            {
                merged.Add(env);
                continue;
            }
            local.Name = env.Name;
            local.Alias = env.Alias;
            local.IsEnabled = env.IsEnabled;
            local.IsHidden = env.IsHidden;
            local.AccessCode = env.AccessCode;
            local.AppBuildId = env.AppBuildId;
            local.AppBuild = env.AppBuild;
            local.NewsId = env.NewsId;
            local.PlatformsSettingsOverride = env.PlatformsSettingsOverride;
            local.IsTierLocked = env.IsTierLocked;
            local.RequiredTierNames = env.RequiredTierNames;
            local.TierLockReason = env.TierLockReason;
            merged.Add(local);
        }
        fresh.Environments = merged;
        appInfo.App = fresh;
    }
}
