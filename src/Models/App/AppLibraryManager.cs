/*
 * Builds the launcher's game library by merging saved per-app settings into the launcher manifest,
 * which is read from the cache first and from the server only if that fails. Each enabled app
 * becomes an AppInfo entry in AvailableGames and a cover control in the main window.
 * AvailableGames is the shared state that the favorites section, category counts and saving all
 * read. SetMainWindow must run before loading or any refresh method, because their posted
 * callbacks dereference the window with the null-forgiving operator. UI changes are posted to
 * Avalonia's UI-thread dispatcher, so they run later than the calling code, in the order they were
 * posted.
 */
using Avalonia.Media;
using Avalonia.Threading;
using GameLauncher.API.Models.AppModel;
using GameLauncher.Localization;
using GameLauncher.Models.Patcher;
using GameLauncher.Models.Patcher.Manifest;
using GameLauncher.Models.App.Interfaces;
using GameLauncher.Models.Window;
using GameLauncher.Views.App;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GameLauncher.Models.App;

public class AppLibraryManager : IAppLibraryManager
{
    /// <summary>
    /// Set only by SetMainWindow, which rejects null; it stays null until that call.
    /// </summary>
    private MainWindow? _mainWindow;

    public AppInfo? CurrentApp { get; set; }
    /// <summary>
    /// The list object is never replaced here, only cleared and refilled by LoadGamesInfoAsync.
    /// </summary>
    public List<AppInfo> AvailableGames { get; private set; } = new();

    public AppLibraryManager()
    { }

    public void SetMainWindow(MainWindow mainWindow)
    {
        _mainWindow = mainWindow ?? throw new ArgumentNullException(nameof(mainWindow));
    }

    /// <summary>
    /// Each enabled app starts with these defaults: automatic updates on, language en_US, marked as
    /// favorite and no extra launch arguments. A saved entry with the same App.Id overrides these
    /// defaults and also supplies per-environment install data.
    /// </summary>
    public async Task LoadGamesInfoAsync()
    {
        Console.WriteLine("[FLOW-5.1] ========== GameLibraryManager.LoadGamesInfoAsync() - Loading Games from Manifest ==========");
        // The list empties at once, but the covers vanish only when the posted clear runs; since
        // posts run in order, the clear comes before the cover additions that AddGame posts.
        AvailableGames.Clear();
        Dispatcher.UIThread.Post(() =>
        {
            _mainWindow!.GamesCovers_List?.Children.Clear();
        });

        // May be null or empty, in which case every app keeps the defaults set below.
        List<AppInfo>? appListLocal = SettingsManager.LoadGamesInfo();

        LauncherManifestJSON? manifestJson = await LauncherManifestCache.LoadAsync();

        if (manifestJson == null)
        {
            Console.WriteLine("[FLOW-5.1.1] GameLibraryManager.LoadGamesInfoAsync(): Cache not found, downloading manifest from server");
            manifestJson = await LauncherManifestFunctions.FetchManifestAsync();
        }

        // If neither the cache nor the server gives a manifest, the library stays empty and the
        // favorites and category counts are not refreshed.
        if (manifestJson == null)
        {
            GameLauncher.App.LogErrorToFile("[ERROR] GameLibraryManager.LoadGamesInfoAsync(): Cannot load apps from server or cache");
            return;
        }

        foreach (LauncherApp linkedAppHost in manifestJson.LinkedApps)
        {
            // Disabled apps are skipped entirely, so no cover or entry is made for them here.
            if (!linkedAppHost.App.ControlPanelSettings.IsEnabled)
            {
                continue;
            }

            AppInfo gameInfo = new()
            {
                App = linkedAppHost.App,
                AutomaticUpdates = true,
                DefaultLanguage = "en_US",
                IsFavorite = true,
                AdditionalLaunchArgs = string.Empty,
            };

            if (appListLocal != null && appListLocal.Count > 0)
            {
                // Matching is by App.Id; if the saved list holds duplicates, the first match wins.
                AppInfo? localGameInfo = appListLocal.FirstOrDefault(g => g.App.Id == linkedAppHost.App.Id);

                if (localGameInfo != null)
                {
                    gameInfo.AutomaticUpdates = localGameInfo.AutomaticUpdates;
                    gameInfo.DefaultLanguage = localGameInfo.DefaultLanguage;
                    gameInfo.IsFavorite = localGameInfo.IsFavorite;
                    gameInfo.FavoriteOrder = localGameInfo.FavoriteOrder;
                    gameInfo.AdditionalLaunchArgs = localGameInfo.AdditionalLaunchArgs;
                    gameInfo.UseAdditionalLaunchArgs = localGameInfo.UseAdditionalLaunchArgs;
                    // A null saved list becomes an empty one, so later code here never reads null.
                    gameInfo.UnlockedEnvironmentIds = localGameInfo.UnlockedEnvironmentIds ?? new List<long>();
                    // Only apps with saved settings start as checkingForUpdates; the others keep
                    // the status an AppInfo starts with.
                    gameInfo.CurrentStatus = AppStatus.checkingForUpdates;

                    if (localGameInfo.App?.Environments != null)
                    {
                        if (gameInfo.App?.Environments != null)
                        {
                            // Environments come from the manifest, and install state is copied
                            // only for those whose Id also appears in the saved entry.
                            // Manifest-only environments keep the manifest's values, and saved
                            // environments missing from the manifest are dropped.
                            foreach (AppEnvironmentDto hostEnv in gameInfo.App.Environments)
                            {
                                AppEnvironmentDto? localEnv = localGameInfo.App.Environments.FirstOrDefault(e => e.Id == hostEnv.Id);
                                if (localEnv != null)
                                {
                                    hostEnv.InstallPath = localEnv.InstallPath;
                                    hostEnv.IsInstalled = localEnv.IsInstalled;
                                    hostEnv.InstallDate = localEnv.InstallDate;
                                    hostEnv.LastPlayedDate = localEnv.LastPlayedDate;
                                    Console.WriteLine($"[DEBUG] Merged environment '{hostEnv.Name}' for '{gameInfo.App.Title}': InstallPath={hostEnv.InstallPath}, IsInstalled={hostEnv.IsInstalled}");
                                }
                            }
                        }
                    }
                }
            }

            // Link-only apps keep their status. For other apps, IsInstalledGlobally being false
            // forces requireInstall, overriding checkingForUpdates.
            var platformSettings = gameInfo.GetPlatformSettings(null);
            if (!platformSettings.IsLinkOnly)
            {
                Console.WriteLine($"[DEBUG] GameLibraryManager.LoadGamesInfoAsync(): '{gameInfo.App.Title}' loaded - installation will be verified per-environment");
                if (!gameInfo.IsInstalledGlobally)
                {
                    gameInfo.CurrentStatus = AppStatus.requireInstall;
                }
            }

            AddGame(gameInfo);
        }

        int installedCount = AvailableGames.Count(g => g.IsInstalledGlobally);
        Console.WriteLine($"[FLOW-6] ========== GameLibraryManager.LoadGamesInfoAsync() - Install Check Complete ==========");
        Console.WriteLine($"[FLOW-6.1] GameLibraryManager.LoadGamesInfoAsync(): Loaded {AvailableGames.Count} games ({installedCount} installed, {AvailableGames.Count - installedCount} not installed)");

        // The covers come back all visible: the selected category, then the typed search, are applied to them again, after their posts above.
        Dispatcher.UIThread.Post(() =>
        {
            var categories = _mainWindow!.GameCategoryService;
            categories?.SelectCategory(categories.SelectedCategory);
            var search = _mainWindow.GameLibraryContent?.SearchBarControl.SearchTextBox.Text;
            if (!string.IsNullOrWhiteSpace(search)) categories?.SearchFieldTextChanged(search);
        });
        // Both calls read the finished list, and their UI work is posted after the category and
        // search re-filter above.
        this.PopulateFavoriteGamesSection();
        this.UpdateCategoryListsCount();
    }

    /// <summary>
    /// Renumbers favorites, refreshes the favorites icons on the UI thread, then preloads custom
    /// backgrounds for all games without blocking the caller.
    /// </summary>
    public void PopulateFavoriteGamesSection()
    {
        // The favorites are taken as a snapshot now, so the posted refresh shows exactly this
        // list.
        List<AppInfo> favoriteApps = AvailableGames.Where(x => x.IsFavorite).ToList();
        NormalizeFavoriteOrder(favoriteApps);

        Dispatcher.UIThread.Post(() =>
        {
            try
            {
                if (_mainWindow!.AppFavoritesSection != null)
                {
                    _mainWindow.AppFavoritesSection.RefreshGameIcons(favoriteApps);
                }
            }
            catch (Exception ex)
            {
                string errorMsg = $"[ERROR] GameLibraryManager.PopulateFavoriteGamesSection(): Error populating favorite games - {ex.Message}";
                Console.WriteLine(errorMsg);
                GameLauncher.App.LogErrorToFile(errorMsg);
            }
        });

        // Fire-and-forget on a thread-pool thread, with failures written only to the console. The
        // 50 ms wait spaces out the preload starts for apps that use a custom background URL.
        _ = Task.Run(async () =>
        {
            try
            {
                foreach (AppInfo gameInfo in AvailableGames)
                {
                    if (gameInfo.App.AppearanceSettings != null &&
                        gameInfo.App.AppearanceSettings.UseCustomBackground &&
                        !string.IsNullOrEmpty(gameInfo.App.AppearanceSettings.BackgroundUrl))
                    {
                        ThemeManager.PreloadBackgroundImageAsync(gameInfo.App.AppearanceSettings.BackgroundUrl);
                        await Task.Delay(50);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[WARN] GameLibraryManager [BACKGROUND]: Error preloading images - {ex.Message}");
            }
        });
    }

    /// <summary>
    /// Persists every entry through SettingsManager, including the environment install state merged
    /// in during loading.
    /// </summary>
    public void SaveGamesInfo()
    {
        if (AvailableGames != null)
        {
            SettingsManager.SaveGamesInfo(AvailableGames);
        }
    }

    /// <summary>
    /// Null is ignored. Otherwise the entry joins AvailableGames at once and its cover is built
    /// later on the UI thread; a failure there is logged, which leaves the entry in the list
    /// without a cover.
    /// </summary>
    public void AddGame(AppInfo appInfo)
    {
        if (appInfo == null)
        {
            return;
        }

        AvailableGames.Add(appInfo);

        Dispatcher.UIThread.Post(() =>
        {
            try
            {
                AppCoverControl gameCover = new(appInfo)
                {
                    DisplayTitle = appInfo.App.Title,
                    CoverUrl = appInfo.App.AppearanceSettings.CoverUrl,
                    LogoUrl = appInfo.App.AppearanceSettings.LogoUrl,
                    IconUrl = appInfo.App.AppearanceSettings.IconUrl,
                    Subtitle = appInfo.App.SubTitle,
                };

                UpdateAppCoverControlPanelState(gameCover, appInfo);
                _mainWindow!.GamesCovers_List?.Children.Add(gameCover);
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile($"GameLibraryManager: Error adding game cover for '{appInfo.App.Title}': {ex.Message}");
            }
        });
    }

    /// <summary>
    /// Every path sets HasStatusBadge, IsMaintenanceOrDisabled and HasAlertMessage, so none of them
    /// keeps a value from an earlier state. Nothing changes when the cover, its view model or the
    /// control panel settings are missing.
    /// </summary>
    private void UpdateAppCoverControlPanelState(AppCoverControl gameCover, AppInfo appInfo)
    {
        if (gameCover?.ViewModel == null || appInfo?.App?.ControlPanelSettings == null)
        {
            return;
        }

        var settings = appInfo.App.ControlPanelSettings;
        var viewModel = gameCover.ViewModel;

        // Check if disabled (Priority 1)
        if (!settings.IsEnabled)
        {
            viewModel.HasStatusBadge = true;
            viewModel.StatusBadgeBackground = new SolidColorBrush(Color.Parse("#616161"));
            viewModel.StatusBadgeIcon = "fa-solid fa-ban";
            viewModel.StatusBadgeText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Patcher_DisabledMessage);
            viewModel.IsMaintenanceOrDisabled = true;
        }
        // Check if maintenance (Priority 2)
        else if (settings.MaintenanceMode)
        {
            viewModel.HasStatusBadge = true;
            viewModel.StatusBadgeBackground = new SolidColorBrush(Color.Parse("#FF9800"));
            viewModel.StatusBadgeIcon = "fa-solid fa-wrench";
            viewModel.StatusBadgeText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Patcher_MaintenanceMessage);
            viewModel.IsMaintenanceOrDisabled = true;
        }
        else
        {
            viewModel.HasStatusBadge = false;
            viewModel.IsMaintenanceOrDisabled = false;
        }

        // Check if alert message exists (only if not maintenance/disabled)
        if (!string.IsNullOrWhiteSpace(settings.AlertMessage) && settings.IsEnabled && !settings.MaintenanceMode)
        {
            viewModel.HasAlertMessage = true;
            viewModel.AlertMessage = settings.AlertMessage;
        }
        else
        {
            viewModel.HasAlertMessage = false;
            viewModel.AlertMessage = string.Empty;
        }
    }

    /// <summary>
    /// Rewrites FavoriteOrder on the AppInfo objects themselves to 0..n-1, keeping the old relative
    /// order and breaking ties by App.Id. Example: orders 5, 2, 2 with Ids 9, 7, 3 become Id 3 → 0,
    /// Id 7 → 1, Id 9 → 2.
    /// </summary>
    private void NormalizeFavoriteOrder(List<AppInfo> favoriteApps)
    {
        if (favoriteApps == null || favoriteApps.Count == 0)
        {
            return;
        }

        List<AppInfo> ordered = favoriteApps
            .OrderBy(x => x.FavoriteOrder)
            .ThenBy(x => x.App.Id)
            .ToList();

        for (int i = 0; i < ordered.Count; i++)
        {
            ordered[i].FavoriteOrder = i;
        }
    }

    /// <summary>
    /// Returns when no library view exists; otherwise the view recounts its categories from the
    /// whole AvailableGames list on the UI thread, and errors are logged rather than thrown.
    /// </summary>
    public void UpdateCategoryListsCount()
    {
        if (_mainWindow!.GameLibraryContent == null)
        {
            return;
        }

        Dispatcher.UIThread.Post(() =>
        {
            try
            {
                int activeCount = AvailableGames.Count;
                int installedCount = AvailableGames.Count(x => x.IsInstalledGlobally);
                int favoritesCount = AvailableGames.Count(x => x.IsFavorite);
                _mainWindow.GameLibraryContent.UpdateCategoryCounts(AvailableGames);
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile($"GameLibraryManager: Error updating category counts: {ex.Message}");
            }
        });
    }
}
