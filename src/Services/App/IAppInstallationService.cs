/*
 * Contract for installing, uninstalling and relocating a game. ExecuteUninstallAsync can report
 * progress as two ints, and the install path is checked against a required size.
 */
using GameLauncher.Models.App;

namespace GameLauncher.Services.App;

public interface IAppInstallationService
{
    Task UninstallGameAsync(AppInfo appInfo);
    Task ExecuteUninstallAsync(AppInfo appInfo, Action<int, int>? progressCallback = null);
    Task AutoStartGameInstallationAsync(AppInfo appInfo);
    bool HasRequiredDiskSpace(string installPath, long requiredSize);
    Task<bool> StartGameInstallationAsync(AppInfo appInfo, long requiredSize);
    void UpdateInstallPath(AppInfo appInfo, string newPath);
}
