/*
 * Installs, repairs and uninstalls an app for the environment currently selected in the main
 * window's GameEnvironmentService. That service's selected environment and MainAppDirectory are
 * the state every method here reads or writes. The install paths mark the environment installed,
 * save the library, and then either start the main app patch directly or queue a download,
 * choosing Repair when the environment was already installed. Uninstall is split in two:
 * UninstallGameAsync only opens a modal dialog, while ExecuteUninstallAsync deletes the
 * environment folder on a worker thread, clears that environment's path, resets the status, saves,
 * and refreshes the UI on the UI thread.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using GameLauncher.Models;
using GameLauncher.Models.App;
using GameLauncher.Models.Patcher;
using GameLauncher.Models.App.Interfaces;
using GameLauncher.Models.Downloads;
using GameLauncher.Views;
using GameLauncher.Services.Analytics;

namespace GameLauncher.Services.App
{
    /// <summary>
    /// Every operation reaches the environment service, patching service and service provider
    /// through the one MainWindow held here.
    /// </summary>
    public class AppInstallationService : IAppInstallationService
    {
        /// <summary>
        /// The same window also owns the uninstall dialog and supplies its size.
        /// </summary>
        private readonly MainWindow _mainWindow;
        
        public AppInstallationService(MainWindow mainWindow)
        {
            // Rejecting null here is what lets every later use of _mainWindow skip a null check on
            // the window itself.
            _mainWindow = mainWindow ?? throw new ArgumentNullException(nameof(mainWindow));
        }
        
        /// <summary>
        /// Deletes nothing itself. It returns silently for a null app, or while a download is
        /// running and not paused; otherwise it awaits a modal UninstallWindow until that window
        /// closes.
        /// </summary>
        public async Task UninstallGameAsync(AppInfo appInfo)
        {
            if (appInfo == null) return;
            
            // Only allow uninstall when download is not running (paused is OK)
            var app = Avalonia.Application.Current as GameLauncher.App;
            // If the App instance or its monitor is missing, the download check is skipped and the
            // dialog still opens.
            if (app?.DownloadMonitorService != null)
            {
                if (app.DownloadMonitorService.IsDownloadActive() && !app.DownloadMonitorService.IsPaused())
                {
                    GameLauncher.App.LogErrorToFile("UninstallGameAsync: Cannot uninstall while download is active (not paused)");
                    return; // Don't show dialog if download is actively running
                }
            }
            
            UninstallWindow uninstallDialogWindow = new UninstallWindow(appInfo);
            uninstallDialogWindow.WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterOwner;
            // Copying the main window's bounds, and its ViewBox size when both ViewBoxes exist,
            // makes the dialog cover the owner at the same scale.
            uninstallDialogWindow.Height = _mainWindow.Bounds.Height;
            uninstallDialogWindow.Width = _mainWindow.Bounds.Width;
            if (uninstallDialogWindow.ViewBox != null && _mainWindow.ViewBox != null)
            {
                uninstallDialogWindow.ViewBox.Width = _mainWindow.ViewBox.Width;
                uninstallDialogWindow.ViewBox.Height = _mainWindow.ViewBox.Height;
            }
            await uninstallDialogWindow.ShowDialog(_mainWindow);
        }
        
        /// <summary>
        /// The whole body runs inside Task.Run, so an exception thrown in it reaches the awaiting
        /// caller. progressCallback gets (deleted, total) and may run on a worker thread. For
        /// example, 25 files that all delete give (0,25), (10,25), (20,25) and (25,25).
        /// </summary>
        public async Task ExecuteUninstallAsync(AppInfo appInfo, Action<int, int>? progressCallback = null)
        {
            await Task.Run(async () =>
            {
                // Get current environment
                var currentEnv = _mainWindow.GameEnvironmentService?.CurrentSelectedEnvironment;
                // Throwing here stops the method before any file is deleted or any status is
                // changed.
                if (currentEnv == null)
                {
                    GameLauncher.App.LogErrorToFile("ExecuteUninstallAsync: Cannot determine current environment");
                    throw new Exception("Cannot determine current environment");
                }
                
                // Get environment path (not app folder)
                string environmentPath = appInfo.GetFullInstallPathForEnvironment(currentEnv);
                GameLauncher.App.LogErrorToFile($"ExecuteUninstallAsync: Environment: {currentEnv.Name}");
                GameLauncher.App.LogErrorToFile($"ExecuteUninstallAsync: Full environment path: {environmentPath}");
                
                // When the path is empty or missing, deletion is skipped and only the records are
                // reset, so a record whose files are already gone can still be uninstalled.
                if (!string.IsNullOrEmpty(environmentPath) && Directory.Exists(environmentPath))
                {
                    // Delete the environment folder (e.g., Demo/)
                    GameLauncher.App.LogErrorToFile($"ExecuteUninstallAsync: Deleting environment directory: {environmentPath}");
                    
                    // Count total files for progress
                    int totalFiles = 0;
                    int deletedFiles = 0;
                    try
                    {
                        // If counting throws, totalFiles stays 0, and the delete then takes the
                        // branch without progress below.
                        totalFiles = Directory.GetFiles(environmentPath, "*", SearchOption.AllDirectories).Length;
                        GameLauncher.App.LogErrorToFile($"ExecuteUninstallAsync: Total files to delete: {totalFiles}");
                    }
                    catch (Exception countEx)
                    {
                        GameLauncher.App.LogErrorToFile($"ExecuteUninstallAsync: Error counting files: {countEx.Message}");
                    }
                    
                    // The first report is always zero progress; when the count is unknown it is
                    // (0,0).
                    progressCallback?.Invoke(0, totalFiles);
                    
                    if (totalFiles > 0)
                    {
                        // Use delete with progress ONLY if we know the file count
                        try
                        {
                            // The lambda forwards the running count that DeleteDirectoryRecursive
                            // reports, paired with the fixed total.
                            await DeleteDirectoryWithProgressAsync(environmentPath, totalFiles, (current) =>
                            {
                                deletedFiles = current;
                                progressCallback?.Invoke(current, totalFiles);
                            });
                        }
                        catch (Exception ex)
                        {
                            // The recursive delete logs and skips its own per-file and
                            // per-directory errors, so this catch mostly sees enumeration
                            // failures. The fallback then sends the whole folder to the recycle
                            // bin.
                            GameLauncher.App.LogErrorToFile($"ExecuteUninstallAsync: Error during deletion: {ex.Message}");
                            // Fallback: try simple delete without progress
                            Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(
                                environmentPath, 
                                Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, 
                                Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                        }
                    }
                    else
                    {
                        // Fallback: delete without progress (for empty or unknown directories)
                        Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(
                            environmentPath, 
                            Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, 
                            Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                    }
                    
                    // Check if deletion was successful
                    if (Directory.Exists(environmentPath))
                    {
                        // Files or folders that failed to delete leave the directory in place, and
                        // this throw leaves the install path and status unchanged.
                        throw new Exception("Failed to delete game files.");
                    }
                    
                    GameLauncher.App.LogErrorToFile("ExecuteUninstallAsync: Environment directory deleted successfully");
                }
                else
                {
                    GameLauncher.App.LogErrorToFile($"ExecuteUninstallAsync: Environment path not found ('{environmentPath}'), resetting game status only");
                }
                
                // Check if other environments are still installed (bool)
                bool otherEnvInstalled = false;
                // The scan stops at the first other environment whose path IsValidGameInstallation
                // accepts; its result is logged.
                var environments = _mainWindow.GameEnvironmentService?.Environments;
                if (environments != null)
                {
                    foreach (var env in environments)
                    {
                        // Find a DIFFERENT environment (not the one we just uninstalled)
                        if (env.Id != currentEnv.Id)
                        {
                            // Check if THIS environment has files
                            string envPath = appInfo.GetFullInstallPathForEnvironment(env);
                            if (appInfo.IsValidGameInstallation(envPath))
                            {
                                otherEnvInstalled = true;
                                break;
                            }
                        }
                    }
                }
                
                GameLauncher.App.LogErrorToFile($"ExecuteUninstallAsync: Other environments installed: {otherEnvInstalled}");
                
                // Clear install path for THIS environment only
                if (currentEnv != null)
                {
                    // Only the current environment loses its path and installed flag, so other
                    // environments keep their records. The app's status then returns to
                    // requireInstall with zero progress.
                    appInfo.SetInstallPathForEnvironment(currentEnv, null);
                    currentEnv.IsInstalled = false;
                    GameLauncher.App.LogErrorToFile($"ExecuteUninstallAsync: Cleared install path and marked environment '{currentEnv.Name}' as not installed");
                }
                appInfo.UpdateGameStatus(AppStatus.requireInstall, 0, "");
                
                // Update UI for apps
                if (_mainWindow.ServiceProvider?.GetService(typeof(IAppLibraryManager)) is IAppLibraryManager appLibraryManager)
                {
                    // Recounting and then saving makes the stored library match the cleared path.
                    // Both are skipped if no IAppLibraryManager is registered.
                    appLibraryManager.UpdateCategoryListsCount();
                    appLibraryManager.SaveGamesInfo();
                }
                
                // The body runs off the UI thread, so status text and game status are changed
                // through the dispatcher. Awaiting it means the task completes only after the UI
                // has been refreshed.
                await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                {
                    if (_mainWindow?.StatusTextVM != null)
                    {
                        _mainWindow.StatusTextVM.StatusText = "";
                        _mainWindow.StatusTextVM.StatusTextVisible = false;
                    }
                    _mainWindow.GameStatusManager?.UpdateGameStatus();
                });
                
                GameLauncher.App.LogErrorToFile($"ExecuteUninstallAsync: '{appInfo.App.Title}' uninstall completed successfully");
                
                // Track uninstall event
                var analytics = GameLauncher.App.AnalyticsService;
                if (analytics != null)
                {
                    // The id and title are copied before the fire-and-forget task, so the tracking
                    // call does not read appInfo later. Its failures are only logged and never
                    // reach the caller.
                    long appId = appInfo.App.Id;
                    string title = appInfo.App.Title ?? string.Empty;
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            await analytics.TrackUninstallAsync(appId, title);
                        }
                        catch (Exception ex)
                        {
                            GameLauncher.App.LogErrorToFile($"ExecuteUninstallAsync: Analytics uninstall event failed: {ex.Message}");
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Starts the patch directly, with no disk space check or queue. Any exception, including a
        /// missing environment service at the MainAppDirectory assignment, is logged and swallowed.
        /// </summary>
        public async Task AutoStartGameInstallationAsync(AppInfo appInfo)
        {
            if (appInfo == null) return;

            try
            {
                // Get current selected environment
                var currentEnv = _mainWindow.GameEnvironmentService?.CurrentSelectedEnvironment;

                // Check if environment is already installed (reinstall scenario)
                bool isReinstall = currentEnv?.IsInstalled ?? false;

                // Mark current environment as Installed before saving/starting patch
                if (currentEnv != null)
                {
                    // The environment is marked installed, and saved, before any file has
                    // downloaded.
                    currentEnv.IsInstalled = true;
                    currentEnv.InstallDate = DateTime.Now; // Set install date so it shows as installed
                }

                // Persist settings
                if (_mainWindow.ServiceProvider?.GetService(typeof(IAppLibraryManager)) is IAppLibraryManager appLibraryManager)
                {
                    appLibraryManager.SaveGamesInfo();
                }

                string installPath = appInfo.GetFullInstallPathForEnvironment(currentEnv);
                _mainWindow.GameEnvironmentService.MainAppDirectory = installPath;
                GameLauncher.App.LogErrorToFile($"[AppInstallationService] AutoStart - Using full install path: {installPath}");

                // Start main app patch (downloads the actual app files)
                var patchingService = _mainWindow.PatchingService;
                // A previously installed environment maps to Repair and a fresh one to Install. If
                // PatchingService is null, nothing starts.
                patchingService?.StartMainAppPatch(false, isReinstall ? DownloadOperationKind.Repair : DownloadOperationKind.Install);
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile($"GameInstallationService.AutoStartGameInstallationAsync(): Error - {ex.Message}");
            }
        }

        public bool HasRequiredDiskSpace(string installPath, long requiredSize)
        {
            try
            {
                // Any exception from the free-space lookup is treated as not enough space.
                long available = Utility.GetFreeDiskSpace(installPath);
                // Equal values pass: with 500 available and 500 required, the result is true.
                return available >= requiredSize;
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile($"GameInstallationService: Error checking disk space: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Returns true once the download is queued, not when it finishes. It returns false for a
        /// null app, too little space or any exception. Nothing inside is awaited, so it completes
        /// synchronously.
        /// </summary>
        public async Task<bool> StartGameInstallationAsync(AppInfo appInfo, long requiredSize)
        {
            if (appInfo == null) return false;

            try
            {
                // Get full path including environment subdirectory
                var currentEnv = _mainWindow.GameEnvironmentService?.CurrentSelectedEnvironment;
                string installPath = appInfo.GetFullInstallPathForEnvironment(currentEnv);
                
                GameLauncher.App.LogErrorToFile($"[AppInstallationService] Starting installation for '{appInfo.App.Title}'");
                GameLauncher.App.LogErrorToFile($"[AppInstallationService] - Full install path: {installPath}");
                GameLauncher.App.LogErrorToFile($"[AppInstallationService] - Environment: {currentEnv?.Name ?? "null"}");
                
                // The space check runs before any state changes, so a failure leaves
                // MainAppDirectory and the environment flags untouched.
                if (!HasRequiredDiskSpace(installPath, requiredSize))
                {
                    GameLauncher.App.LogErrorToFile($"[AppInstallationService] Insufficient disk space for '{appInfo.App.Title}'");
                    return false;
                }

                // Apply the install path to the game before proceeding (with environment subdirectory)
                _mainWindow.GameEnvironmentService.MainAppDirectory = installPath;
                GameLauncher.App.LogErrorToFile($"[AppInstallationService] - MainAppDirectory set to: {installPath}");

                // Check if environment is already installed (reinstall scenario)
                bool isReinstall = _mainWindow.GameEnvironmentService.CurrentSelectedEnvironment?.IsInstalled ?? false;

                // Mark current environment as Installed before any navigation/patch updates
                if (_mainWindow.GameEnvironmentService.CurrentSelectedEnvironment != null)
                {
                    _mainWindow.GameEnvironmentService.CurrentSelectedEnvironment.IsInstalled = true;
                    _mainWindow.GameEnvironmentService.CurrentSelectedEnvironment.InstallDate = DateTime.Now; // Set install date so it shows as installed
                }

                // Persist the chosen path first so page readiness doesn't get stuck
                if (_mainWindow.ServiceProvider?.GetService(typeof(IAppLibraryManager)) is IAppLibraryManager appLibraryManager)
                {
                    appLibraryManager.SaveGamesInfo();
                }

                string? versionInfoUrl = _mainWindow.GameEnvironmentService.MainAppVersionInfoUrl;
                var versionInfoUrls = _mainWindow.GameEnvironmentService.MainAppVersionInfoUrls;
                // The queued entry carries the environment, the full path and both forms of the
                // version info address; the single address may be null.
                DownloadStateManager.Instance.QueueDownload(
                    appInfo,
                    _mainWindow.GameEnvironmentService.CurrentSelectedEnvironment,
                    installPath,
                    versionInfoUrl,
                    versionInfoUrls,
                    isReinstall ? DownloadOperationKind.Repair : DownloadOperationKind.Install);
                return true;
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile($"GameInstallationService.StartGameInstallationAsync(): Error - {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Changes only the stored path for the current environment and saves it. It moves no files
        /// and leaves MainAppDirectory unchanged; a null app or an empty path is ignored.
        /// </summary>
        public void UpdateInstallPath(AppInfo appInfo, string newPath)
        {
            if (appInfo == null || string.IsNullOrEmpty(newPath)) return;
            var currentEnv = _mainWindow.GameEnvironmentService?.CurrentSelectedEnvironment;
            appInfo.SetInstallPathForEnvironment(currentEnv, newPath);
            if (_mainWindow.ServiceProvider?.GetService(typeof(IAppLibraryManager)) is IAppLibraryManager appLibraryManager)
            {
                appLibraryManager.SaveGamesInfo();
            }
        }

        private async Task DeleteDirectoryWithProgressAsync(string path, int totalFiles, Action<int> progressCallback)
        {
            // The recursion runs on a pool thread, so progressCallback fires there and not on the
            // UI thread.
            await Task.Run(() =>
            {
                int deletedCount = 0;
                // The counter lives here and is passed by ref through every level, so the reported
                // counts add up across the whole tree.
                DeleteDirectoryRecursive(path, ref deletedCount, totalFiles, progressCallback);
            });
        }

        /// <summary>
        /// Works depth-first: the files of a directory, then each subdirectory, then the now-empty
        /// directory itself. Each failure is logged and skipped, so a single locked file leaves its
        /// parent directories in place for the caller to detect.
        /// </summary>
        private void DeleteDirectoryRecursive(string path, ref int deletedCount, int totalFiles, Action<int> progressCallback)
        {
            if (!Directory.Exists(path))
                return;

            // Delete all files in current directory
            foreach (string file in Directory.GetFiles(path))
            {
                try
                {
                    // Resetting attributes lets read-only files be deleted.
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                    deletedCount++;
                    
                    // Update progress every 10 files or at 100%
                    if (deletedCount % 10 == 0 || deletedCount == totalFiles)
                    {
                        // Reports come on every tenth file and when the count reaches the total.
                        // If any file fails, the total is never reached: 23 files with one failure
                        // report only 10 and 20.
                        progressCallback?.Invoke(deletedCount);
                    }
                }
                catch (Exception fileEx)
                {
                    GameLauncher.App.LogErrorToFile($"Error deleting file {file}: {fileEx.Message}");
                }
            }

            // Delete all subdirectories
            foreach (string subDir in Directory.GetDirectories(path))
            {
                // Subdirectories are removed before the parent, since the parent can only be
                // deleted once it is empty.
                DeleteDirectoryRecursive(subDir, ref deletedCount, totalFiles, progressCallback);
            }

            // Delete the empty directory
            try
            {
                // A non-recursive delete throws if anything is left inside; that error is caught
                // and only logged.
                Directory.Delete(path, false);
            }
            catch (Exception dirEx)
            {
                GameLauncher.App.LogErrorToFile($"Error deleting directory {path}: {dirEx.Message}");
            }
        }
    }
}
