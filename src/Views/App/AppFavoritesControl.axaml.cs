/*
 * Manages a row of favorite app icons, keeping a private list of icon controls in step with the
 * container's children so both always share one order. Icons are added one at a time or reconciled
 * against a favorites list sorted by FavoriteOrder. Before icons are cleared or refreshed, the
 * bitmaps they show are kept in a cache keyed by app ID, so an icon for the same app can be set
 * directly instead of loaded again from its URL. Dropping one icon onto another reorders both
 * collections, renumbers FavoriteOrder and saves through the main window's library service. A
 * remove request from an icon unfavorites the app, saves it and refreshes the matching cover's
 * favorite state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using GameLauncher.Models;
using GameLauncher.Models.App;
using GameLauncher.Services.Analytics;
using AvaloniaBrireTro.Helpers;
using GameLauncher.Localization;

namespace GameLauncher.Views.App
{
    public partial class AppFavoritesControl : UserControl, ILocalizable
    {
        /// <summary>
        /// Registered with the Bubble strategy, so after handlers on this control run, the event
        /// travels up to handlers on its ancestors.
        /// </summary>
        public new static readonly RoutedEvent<SelectionChangedEventArgs> SelectionChangedEvent =
           RoutedEvent.Register<AppFavoritesControl, SelectionChangedEventArgs>(nameof(SelectionChanged), Avalonia.Interactivity.RoutingStrategies.Bubble);

        public new event EventHandler<SelectionChangedEventArgs>? SelectionChanged
        {
            // The CLR event only forwards to the routed-event system, so += and -= here are the
            // same as calling AddHandler or RemoveHandler with SelectionChangedEvent.
            add => AddHandler(SelectionChangedEvent, value);
            remove => RemoveHandler(SelectionChangedEvent, value);
        }

        /// <summary>
        /// Its order must match GameIconsContainer.Children, because the drag reorder applies the
        /// same indexes to both collections.
        /// </summary>
        private readonly List<AppIconControl> gameIconControls = new List<AppIconControl>();
        /// <summary>
        /// Entries outlive ClearAllGameIcons and RefreshGameIcons. They are dropped only by
        /// RemoveGameIcon for a single app or by ClearIconCache for all of them.
        /// </summary>
        private readonly Dictionary<long, Avalonia.Media.Imaging.Bitmap> iconCache = new Dictionary<long, Avalonia.Media.Imaging.Bitmap>();

        public AppFavoritesControl()
        {
            // Must run first: the named controls used by LoadAddGameIcon and RefreshLocalization
            // exist only after the markup has loaded.
            InitializeComponent();

            LocalizationManager.Register(this);
            LoadAddGameIcon();
            RefreshLocalization();
        }

        public void RefreshLocalization()
        {
            // Reapplied on every language change, so right-to-left languages mirror the whole
            // strip.
            FlowDirection = DesktopLocalization.CurrentFlowDirection;

            if (lbl_FAVORITES != null)
            {
                // Falls back to the literal "FAVORITES" when the lookup returns null.
                lbl_FAVORITES.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Library_Favorites) ?? "FAVORITES";
            }
        }

        public event EventHandler<RoutedEventArgs>? AddGameClicked;
        public event EventHandler<SelectionChangedEventArgs>? GameIconSelected;

        private void LoadAddGameIcon()
        {
            try
            {
                // A load failure is caught and written to the console, and the add button is left
                // without an image.
                var iconBitmap = ImageHelper.LoadFromResource("/Assets/Icons/Actions/action_add_game.png");
                if (AddGameIconImage != null)
                {
                    AddGameIconImage.Source = iconBitmap;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to load add game icon: {ex.Message}");
            }
        }

        public void AddGameIcon(AppInfo gameInfo)
        {
            // These trace messages go to the app's error log file even when nothing has failed.
            GameLauncher.App.LogErrorToFile($"[FavoriteGamesControl] AddGameIcon called for game: {gameInfo?.App?.Title} (ID: {gameInfo?.App?.Id})");

            // Matching is by app ID, so a second call for an app that already has an icon changes
            // nothing, even with a different AppInfo instance.
            if (gameIconControls.FirstOrDefault(x => x.GameInfo?.App?.Id == gameInfo?.App?.Id) != null)
            {
                GameLauncher.App.LogErrorToFile($"[FavoriteGamesControl] Game icon already exists for {gameInfo?.App?.Title}, skipping");
                return;
            }

            GameLauncher.App.LogErrorToFile($"[FavoriteGamesControl] Creating new GameIconControl for {gameInfo?.App?.Title}");
            var gameIconControl = new AppIconControl(gameInfo);
            // New icons start unselected, with an 8-pixel gap on the right to space them from the
            // next icon.
            gameIconControl.IsSelected = false;
            gameIconControl.Margin = new Thickness(0, 0, 8, 0);
            GameLauncher.App.LogErrorToFile($"[FavoriteGamesControl] GameIconControl created with Opacity: {gameIconControl.Opacity}");

            // When the icon loads from its URL, it fades in once IconLoaded is raised. The cached
            // branch below fades in at once because no load will happen.
            gameIconControl.IconLoaded += (s, e) =>
            {
                GameLauncher.App.LogErrorToFile($"[FavoriteGamesControl] Icon loaded for {gameInfo?.App?.Title}, fading in");
                gameIconControl.FadeIn(0.3f, 1);
            };

            // Example: after a refresh has cached the bitmap for app 42, re-adding app 42 uses
            // that bitmap and skips the URL request.
            var cachedIcon = GetCachedIcon(gameInfo.App.Id);
            if (cachedIcon != null)
            {
                GameLauncher.App.LogErrorToFile($"[FavoriteGamesControl] Using cached icon for {gameInfo?.App?.Title}");
                gameIconControl.SetIconDirectly(cachedIcon);
                gameIconControl.FadeIn(0.3f, 1);
            }
            else
            {
                GameLauncher.App.LogErrorToFile($"[FavoriteGamesControl] Loading icon from URL for {gameInfo?.App?.Title}: {gameInfo.App?.AppearanceSettings?.IconUrl}");
                gameIconControl.ImageURL = gameInfo.App?.AppearanceSettings?.IconUrl;
            }

            // These three handlers are detached in RemoveGameIcon. The drop handler is what makes
            // drag reordering work.
            gameIconControl.PointerPressed += GameIconControl_PreviewMouseDown;
            gameIconControl.DroppedOnItem += GameIconControl_DroppedOn;
            gameIconControl.RemoveFromFavoritesRequested += GameIconControl_RemoveFromFavoritesRequested;

            // Both collections are appended together so their indexes stay aligned.
            gameIconControls.Add(gameIconControl);
            GameIconsContainer.Children.Add(gameIconControl);

            GameLauncher.App.LogErrorToFile($"[FavoriteGamesControl] GameIconControl added to container. Total icons: {gameIconControls.Count}, Container children: {GameIconsContainer.Children.Count}");
        }

        public void RemoveGameIcon(AppInfo gameInfo)
        {
            // Lookup by app ID, as in AddGameIcon. The cache entry is also dropped, so re-adding
            // this app later loads its icon from the URL again.
            var iconControl = gameIconControls.FirstOrDefault(x => x.GameInfo?.App?.Id == gameInfo?.App?.Id);
            if (iconControl != null)
            {
                iconControl.PointerPressed -= GameIconControl_PreviewMouseDown;
                iconControl.DroppedOnItem -= GameIconControl_DroppedOn;
                iconControl.RemoveFromFavoritesRequested -= GameIconControl_RemoveFromFavoritesRequested;

                gameIconControls.Remove(iconControl);
                GameIconsContainer.Children.Remove(iconControl);

                if (iconCache.ContainsKey(gameInfo.App.Id))
                {
                    iconCache.Remove(gameInfo.App.Id);
                }
            }
        }

        public void SetSelectedGame(AppInfo gameInfo)
        {
            foreach (var iconControl in gameIconControls)
            {
                // Selects every icon whose app ID equals the given one and deselects all the
                // others.
                iconControl.IsSelected = iconControl.GameInfo?.App?.Id == gameInfo?.App?.Id;
            }
        }

        public void ClearSelection()
        {
            foreach (var iconControl in gameIconControls)
            {
                iconControl.IsSelected = false;
            }
        }

        public List<AppIconControl> GetGameIconControls()
        {
            // Returns a copy, so callers can keep or walk the list while this control adds,
            // removes or reorders its own.
            return new List<AppIconControl>(gameIconControls);
        }

        public void ClearAllGameIcons()
        {
            // Bitmaps are cached before the icons are dropped, so a following AddGameIcon or
            // RefreshGameIcons can reuse them.
            CacheCurrentIcons();

            foreach (var iconControl in gameIconControls)
            {
                iconControl.PointerPressed -= GameIconControl_PreviewMouseDown;
                iconControl.DroppedOnItem -= GameIconControl_DroppedOn;
            }
            gameIconControls.Clear();
            GameIconsContainer.Children.Clear();
        }

        public void RefreshGameIcons(List<AppInfo> favoriteApps)
        {
            GameLauncher.App.LogErrorToFile($"[FavoriteGamesControl] RefreshGameIcons called with {favoriteApps?.Count ?? 0} favorite apps");

            // The cache is taken first so that icons kept or re-added below can reuse bitmaps
            // already on screen.
            CacheCurrentIcons();

            // OrderBy is stable, so apps with equal FavoriteOrder keep the order they had in
            // favoriteApps.
            var sortedGames = favoriteApps.OrderBy(x => x.FavoriteOrder).ToList();

            var newFavoriteIds = sortedGames.Select(x => x.App.Id).ToList();
            // Icons without an app ID are left out, and the nullable IDs are unwrapped for
            // comparison.
            var currentIconIds = gameIconControls.Select(x => x.GameInfo?.App?.Id).Where(x => x != null).Select(x => x.Value).ToList();

            GameLauncher.App.LogErrorToFile($"[FavoriteGamesControl] New favorite IDs: [{string.Join(", ", newFavoriteIds)}]");
            GameLauncher.App.LogErrorToFile($"[FavoriteGamesControl] Current icon IDs: [{string.Join(", ", currentIconIds)}]");

            // Example: current [1, 2, 3] and new [3, 1, 4] remove icon 2, update icons 3 and 1,
            // and add 4 at the end.
            var iconsToRemove = currentIconIds.Where(x => !newFavoriteIds.Contains(x)).ToList();
            if (iconsToRemove.Any())
            {
                GameLauncher.App.LogErrorToFile($"[FavoriteGamesControl] Removing {iconsToRemove.Count} icons: [{string.Join(", ", iconsToRemove)}]");
            }

            foreach (var id in iconsToRemove)
            {
                var iconControl = gameIconControls.FirstOrDefault(x => x.GameInfo?.App?.Id == id);
                if (iconControl != null)
                {
                    iconControl.PointerPressed -= GameIconControl_PreviewMouseDown;
                    iconControl.DroppedOnItem -= GameIconControl_DroppedOn;
                    gameIconControls.Remove(iconControl);
                    GameIconsContainer.Children.Remove(iconControl);
                }
            }

            // Existing icons keep their place in the container. Only newly added icons follow
            // sortedGames, each appended at the end.
            foreach (var appInfo in sortedGames)
            {
                var existingIcon = gameIconControls.FirstOrDefault(x => x.GameInfo?.App?.Id == appInfo.App.Id);
                if (existingIcon != null)
                {
                    GameLauncher.App.LogErrorToFile($"[FavoriteGamesControl] Updating existing icon for {appInfo?.App?.Title}");
                    existingIcon.GameInfo = appInfo; // the reloaded game object, not the one from before a refresh
                    // A cached bitmap is preferred. Otherwise the icon is pointed back at the
                    // app's URL.
                    var cachedIcon = GetCachedIcon(appInfo.App.Id);
                    if (cachedIcon != null)
                    {
                        existingIcon.SetIconDirectly(cachedIcon);
                    }
                    else
                    {
                        existingIcon.ImageURL = appInfo.App?.AppearanceSettings?.IconUrl;
                    }
                }
                else
                {
                    GameLauncher.App.LogErrorToFile($"[FavoriteGamesControl] Adding new icon for {appInfo?.App?.Title}");
                    AddGameIcon(appInfo);
                }
            }

            GameLauncher.App.LogErrorToFile($"[FavoriteGamesControl] RefreshGameIcons completed. Total icons: {gameIconControls.Count}");
        }

        private void CacheCurrentIcons()
        {
            foreach (var iconControl in gameIconControls)
            {
                // Only icons that currently show a Bitmap and whose app has a non-empty IconUrl
                // are cached. An existing entry for the same app is overwritten with the bitmap
                // now shown.
                if (iconControl.GameInfo?.App?.Id != null)
                {
                    var source = iconControl.Image_Game?.Source;
                    if (source is Avalonia.Media.Imaging.Bitmap bitmap)
                    {
                        var appId = iconControl.GameInfo.App.Id;
                        if (!string.IsNullOrEmpty(iconControl.GameInfo.App?.AppearanceSettings?.IconUrl))
                        {
                            iconCache[appId] = bitmap;
                        }
                    }
                }
            }
        }

        private Avalonia.Media.Imaging.Bitmap? GetCachedIcon(long appId)
        {
            // Returns null on a miss, which makes callers fall back to loading from the URL.
            if (iconCache.ContainsKey(appId))
            {
                return iconCache[appId];
            }
            return null;
        }

        public void ClearIconCache()
        {
            // After this, the next refresh or add loads every icon from its URL.
            iconCache.Clear();
        }

        public void FadeInIcons()
        {
            // Fades the whole container, separate from the per-icon fades started in AddGameIcon.
            GameIconsContainer.FadeIn(0.3f, 1);
        }

        public async void PreLoadFavoriteIcons(List<AppInfo> favoriteApps)
        {
            foreach (var gameInfo in favoriteApps)
            {
                // Only apps with no cached bitmap and a non-empty icon URL reach the delay.
                // Nothing here writes to iconCache.
                if (!iconCache.ContainsKey(gameInfo.App.Id))
                {
                    if (!string.IsNullOrEmpty(gameInfo.App?.AppearanceSettings?.IconUrl))
                    {
                        try
                        {
                            await Task.Delay(1);
                        }
                        catch (Exception) { }
                    }
                }
            }
        }

        /// <summary>
        /// A value set here lasts only until the next RefreshLocalization, which rewrites the label
        /// from the current language.
        /// </summary>
        public string FavoritesLabel
        {
            get
            {
                return lbl_FAVORITES.Text;
            }
            set
            {
                lbl_FAVORITES.Text = value;
            }
        }

        public AppInfo? SelectedGameInfo
        {
            get
            {
                // Returns the first selected icon's AppInfo, or null when no icon is selected.
                var selectedIcon = gameIconControls.FirstOrDefault(x => x.IsSelected == true);
                return selectedIcon?.GameInfo;
            }
        }

        public int FavoriteGamesCount => gameIconControls.Count;

        public void UpdateFavoritesLabel(string text)
        {
            lbl_FAVORITES.Text = text;
        }

        /// <summary>
        /// Exposes the named panel itself, not a copy, so callers can change it directly.
        /// </summary>
        public StackPanel InternalStackPanel => FavoritesGames_List;

        private void AddGameButton_Click(object sender, RoutedEventArgs e)
        {
            // The click is recorded for analytics before the original sender and arguments are
            // passed to AddGameClicked listeners.
            AnalyticsService.TrackUiClick("action-launcher", "favorites-add-game", "Add Game to Favorites");
            AddGameClicked?.Invoke(sender, e);
        }

        private void GameIconControl_RemoveFromFavoritesRequested(object? sender, EventArgs e)
        {
            // Only icons from this strip raise this event, and an icon without GameInfo is
            // ignored.
            if (sender is AppIconControl iconControl && iconControl.GameInfo != null)
            {
                GameLauncher.App.LogErrorToFile($"[AppFavoritesControl] Remove from favorites requested for {iconControl.GameInfo.App?.Title}");

                // The icon is detached and its cache entry dropped before the favorite flags
                // change.
                RemoveGameIcon(iconControl.GameInfo);

                iconControl.GameInfo.IsFavorite = false;
                // -1 is the order written for an app that is no longer a favorite.
                iconControl.GameInfo.FavoriteOrder = -1;

                // The change is saved only when the main window is a MainWindow with a library
                // service. Otherwise the flags change only in memory and the cover is not updated.
                if (Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop &&
                    desktop.MainWindow is MainWindow mainWindow && mainWindow.GameLibraryService != null)
                {
                    mainWindow.GameLibraryService.SaveGamesInfo();
                    mainWindow.GameLibraryService.UpdateCategoryListsCount();
                    GameLauncher.App.LogErrorToFile($"[AppFavoritesControl] Favorite removed and saved");

                    // Keeps the cover's favorite indicator in line with the strip after the
                    // removal.
                    UpdateAppCoverFavoriteIcon(iconControl.GameInfo.App.Id);
                }
            }
        }

        private void UpdateAppCoverFavoriteIcon(long appId)
        {
            if (Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop &&
                desktop.MainWindow is MainWindow mainWindow)
            {
                if (mainWindow.GamesCovers_List != null)
                {
                    // Scans the cover list for the first cover with this app ID, updates it, then
                    // stops.
                    foreach (var child in mainWindow.GamesCovers_List.Children)
                    {
                        if (child is AppCoverControl gameCover)
                        {
                            if (gameCover.GameInfo?.App?.Id == appId)
                            {
                                gameCover.UpdateFavoriteIconState();
                                GameLauncher.App.LogErrorToFile($"[AppFavoritesControl] Updated favorite icon for AppCover: {gameCover.GameInfo.App?.Title}");
                                break;
                            }
                        }
                    }
                }
            }
        }

        private void GameIconControl_PreviewMouseDown(object? sender, PointerPressedEventArgs e)
        {
        }

        private void GameIconControl_DroppedOn(object? sender, DragEventArgs e)
        {
            // Only drops onto an icon that has GameInfo are handled.
            if (sender is not AppIconControl targetControl || targetControl.GameInfo == null)
                return;

            // The drag data must carry both the "AppIconControl" and the "AppInfo" entries. A drag
            // from anywhere else is ignored.
            if (!e.Data.Contains("AppIconControl") || !e.Data.Contains("AppInfo"))
                return;

            AppIconControl? draggedControl = e.Data.Get("AppIconControl") as AppIconControl;
            AppInfo? draggedGameInfo = e.Data.Get("AppInfo") as AppInfo;

            // Dropping an icon onto itself does nothing.
            if (draggedControl == null || draggedGameInfo == null || draggedControl == targetControl)
                return;

            GameLauncher.App.LogErrorToFile($"[AppFavoritesControl] Reordering: Moving '{draggedGameInfo.App.Title}' to position of '{targetControl.GameInfo.App.Title}'");

            var index = gameIconControls.IndexOf(draggedControl);
            var targetIndex = gameIconControls.IndexOf(targetControl);

            // An index of -1 means one of the controls is not in this strip, for example a dragged
            // icon from elsewhere.
            if (index == -1 || targetIndex == -1) return;

            // Example: [A, B, C, D], drag A (0) onto C (2): RemoveAt gives [B, C, D], Insert gives
            // [B, C, A, D]. Drag D (3) onto B (1) gives [A, D, B, C].
            gameIconControls.RemoveAt(index);
            gameIconControls.Insert(targetIndex, draggedControl);

            // The same removal and insertion on Children keeps the visible order equal to the
            // list, which depends on the two being aligned beforehand.
            GameIconsContainer.Children.RemoveAt(index);
            GameIconsContainer.Children.Insert(targetIndex, draggedControl);

            // Renumbers FavoriteOrder 0..n-1 from the new positions, so the saved order matches
            // what is on screen.
            for (int i = 0; i < gameIconControls.Count; i++)
            {
                if (gameIconControls[i].GameInfo != null)
                {
                    gameIconControls[i].GameInfo!.FavoriteOrder = i;
                }
            }

            // The new order is saved only when the main window and its library service are
            // available.
            if (Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop &&
                desktop.MainWindow is MainWindow mainWindow && mainWindow.GameLibraryService != null)
            {
                mainWindow.GameLibraryService.SaveGamesInfo();
                GameLauncher.App.LogErrorToFile($"[AppFavoritesControl] Favorite order saved");
            }
        }
    }
}
