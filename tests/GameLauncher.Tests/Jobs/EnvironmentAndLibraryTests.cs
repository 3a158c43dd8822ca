/*
 * Covers the environment selector with a private beta code, the live player badge, the game
 * library's counts, search and favourites, the refresh button, and offline start and recovery.
 * StartAsync, which other test classes also call, sets the App's lifetime, starts the program and
 * waits until environment 11 is selected and news has loaded. EnvironmentNames reads the
 * selector's entries from each item's Tag. Tests change saved favourites, unlocks, category and
 * the selected environment, and set them back before ending so later starts see the same state.
 */
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using GameLauncher.Models.App;
using GameLauncher.Models.Patcher.Manifest;
using GameLauncher.Tests.Startup;
using GameLauncher.Views;
using GameLauncher.Views.App;
using GameLauncher.Views.UI;

namespace GameLauncher.Tests.Jobs;

/// <summary>Environments, live server status, offline mode and the game library, from the program's start against the stand-in.</summary>
public class EnvironmentAndLibraryTests
{
    /// <summary>The program's start, with the desktop as the App's lifetime (the settings window and covers look up the main window through it).</summary>
    internal static async Task<MainWindow> StartAsync(ClassicDesktopStyleApplicationLifetime desktop)
    {
        // The settings window and covers look up the main window through this lifetime, so it must
        // be set before the start.
        StandIn.Lifetime.SetValue(StandIn.App, desktop); // as Program's StartWithClassicDesktopLifetime sets it
        StandIn.Start(desktop);
        // Startup counts as done only when environment 11 is selected and the news slideshow has
        // items.
        Assert.True(await StandIn.Until(() => desktop.MainWindow is MainWindow { IsVisible: true } m
            && m.GameEnvironmentService?.CurrentSelectedEnvironment?.Id == 11 && m.NewsSlideshow?.ViewModel?.MainNewsElements?.Count > 0));
        return (MainWindow)desktop.MainWindow!;
    }

    /// <summary>
    /// The Tag of each ComboBoxItem holds the environment; an item without one gives null.
    /// </summary>
    private static List<string?> EnvironmentNames(MainWindow main) =>
        main.LeftPanelContainer.EnvironmentSelectorControl.FindControl<ComboBox>("Dropdown_Environment")!
            .Items.OfType<ComboBoxItem>().Select(i => (i.Tag as AppEnvironmentDto)?.Name).ToList();

    [AvaloniaFact]
    public async Task PrivateBetaCode_ShowsTheHiddenEnvironment_AndSwitchingToItLoadsItsBuildAndNews()
    {
        await using var backend = await StandIn.StartAsync();
        using var desktop = new ClassicDesktopStyleApplicationLifetime();
        var main = await StartAsync(desktop);
        Assert.Equal(new[] { "Production" }, EnvironmentNames(main));

        AppSettingsWindow.ShowFor(main);
        var settings = Assert.Single(backend.Opened<AppSettingsWindow>());
        settings.ViewModel.BetaAccessCode = "WRONG-1";
        await settings.ViewModel.VerifyBetaCodeCommand.Execute();
        // A wrong code leaves the list unchanged.
        Assert.Equal(new[] { "Production" }, EnvironmentNames(main));
        settings.ViewModel.BetaAccessCode = "BETA-2024";
        await settings.ViewModel.VerifyBetaCodeCommand.Execute();
        // The right code adds Beta as the second entry.
        Assert.True(await StandIn.Until(() => EnvironmentNames(main).SequenceEqual(new[] { "Production", "Beta" })));
        settings.Close();

        var combo = main.LeftPanelContainer.EnvironmentSelectorControl.FindControl<ComboBox>("Dropdown_Environment")!;
        combo.SelectedIndex = 1;
        // Selecting Beta loads environment 12 with build 102, and its news list is empty.
        Assert.True(await StandIn.Until(() => main.GameEnvironmentService.CurrentSelectedEnvironment?.Id == 12
            && main.CurrentApp?.App.Environments.Single(e => e.Id == 12).AppBuild?.Id == 102 && main.NewsSlideshow!.ViewModel!.MainNewsElements.Count == 0));
        combo.SelectedIndex = 0; // back to Production, which the next start restores
        Assert.True(await StandIn.Until(() => main.GameEnvironmentService.CurrentSelectedEnvironment?.Id == 11 && main.NewsSlideshow!.ViewModel!.MainNewsElements.Count > 0));
    }

    [AvaloniaFact]
    public async Task LiveStatusBadge_ShowsThePlayersTheStandInCounts()
    {
        await using var backend = await StandIn.StartAsync();
        using var desktop = new ClassicDesktopStyleApplicationLifetime();
        var main = await StartAsync(desktop);

        Assert.True(await StandIn.Until(() => main.LiveStatusVM.HasContent));
        // The badge text is a whole number followed by " online".
        Assert.Matches(@"^\d+ online$", main.LiveStatusVM.Text);
        Assert.True(main.LeftPanelContainer.EnvironmentSelectorControl.LiveStatusIndicator!.IsVisible);
    }

    [AvaloniaFact]
    public async Task Library_CountsCategories_FiltersBySearch_AndSavesAFavouriteToggle()
    {
        await using var backend = await StandIn.StartAsync();
        using var desktop = new ClassicDesktopStyleApplicationLifetime();
        var main = await StartAsync(desktop);
        var library = main.GameLibraryContent;
        string Count(string name) => library.FindControl<ListElementControl>(name)!.Count;
        // Three games give three covers and an all-games count of 3.
        Assert.True(await StandIn.Until(() => Count("ListElement_AllGames") == "3" && library.GamesCoversPanel.Children.Count == 3));
        Assert.Equal("2", Count("ListElement_FreeToPlay"));

        // The lowercase query matches only the title Block Puzzle, so search ignores case.
        library.SearchBarControl.FindControl<TextBox>("SearchTextBox")!.Text = "block";
        // Covers are taken after the search is set; filtering hides covers rather than removing
        // them from the panel.
        var covers = library.GamesCoversPanel.Children.OfType<AppCoverControl>().ToList();
        Assert.True(await StandIn.Until(() => covers.Where(c => c.IsVisible).Select(c => c.GameInfo!.App.Title).SequenceEqual(new[] { "Block Puzzle" })));

        int favourites = int.Parse(Count("ListElement_Favorites"));
        var block = covers.Single(c => c.IsVisible);
        bool was = block.GameInfo!.IsFavorite;
        block.FindControl<Button>("FavoriteButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        // The count moves by one in the direction of the toggle: with 1 favourite and the game not
        // yet one, it becomes 2.
        Assert.True(await StandIn.Until(() => Count("ListElement_Favorites") == (favourites + (was ? -1 : 1)).ToString()));
        // The change is written to the games info file, not only shown.
        Assert.Equal(!was, GameLauncher.Models.SettingsManager.LoadGamesInfo()!.Single(g => g.App.Id == 2).IsFavorite);
    }

    [AvaloniaFact]
    public async Task Refresh_KeepsTheFavoritesCategory_AndTheFavouritesBarPicksTheReloadedGameWithItsUnlockedEnvironment()
    {
        await using var backend = await StandIn.StartAsync();
        using var desktop = new ClassicDesktopStyleApplicationLifetime();
        var main = await StartAsync(desktop);
        var library = main.GameLibraryContent;
        List<AppCoverControl> Covers() => library.GamesCoversPanel.Children.OfType<AppCoverControl>().ToList();
        AppInfo Game(long id) => main.GameLibraryService.AvailableGames.Single(g => g.App.Id == id);
        // Each game's favourite flag is recorded so the finally block can restore it.
        var found = main.GameLibraryService.AvailableGames.ToDictionary(g => g.App.Id, g => g.IsFavorite);
        // Remove returns whether Beta was unlocked, and saving makes the library look as at a
        // first start.
        bool hadBeta = Game(1).UnlockedEnvironmentIds.Remove(12); // Beta still locked, as at a first start
        main.GameLibraryService.SaveGamesInfo();
        async Task Favourite(long id, bool on)
        {
            var cover = Covers().Single(c => c.GameInfo!.App.Id == id);
            // The button toggles, so it is clicked only when the state differs from the one
            // wanted.
            if (cover.GameInfo!.IsFavorite != on) cover.FindControl<Button>("FavoriteButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Assert.True(await StandIn.Until(() => Game(id).IsFavorite == on));
        }
        try
        {
            // Two of three games favourite, the Favorites category selected, then the top-right refresh.
            await Favourite(1, true);
            await Favourite(2, true);
            await Favourite(3, false);
            main.GameCategoryService.SelectCategory(GameLauncher.Models.Patcher.Category.Favorites);
            // Kept to show that the refresh replaces the game object, not just its data.
            var star = Game(1);
            main.FindControl<RefreshButtonControl>("RefreshButton")!.FindControl<Button>("Button_RefreshAll_Copy")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            // The library is empty for a moment while it reloads.
            Assert.True(await StandIn.Until(() => main.GameLibraryService.AvailableGames.FirstOrDefault(g => g.App.Id == 1) is { } reloaded
                && reloaded != star && main.CurrentApp == reloaded && Covers().Count == 3));
            // After the reload only games 1 and 2 are visible, so the Favorites category survived
            // the refresh.
            Assert.True(await StandIn.Until(() => Covers().Where(c => c.IsVisible).Select(c => c.GameInfo!.App.Id).OrderBy(i => i).SequenceEqual(new long[] { 1, 2 })));

            // After the refresh: Beta unlocked with its code, another game picked, then Star Hopper from the favourites bar.
            AppSettingsWindow.ShowFor(main);
            var settings = Assert.Single(backend.Opened<AppSettingsWindow>());
            settings.ViewModel.BetaAccessCode = "BETA-2024";
            await settings.ViewModel.VerifyBetaCodeCommand.Execute();
            settings.Close();
            await main.GameSelectionManager.SelectGameAsync(Game(2));
            // Selecting game 2 switches to its environment 21.
            Assert.True(await StandIn.Until(() => main.GameEnvironmentService.CurrentSelectedEnvironment?.Id == 21));
            var icon = main.AppFavoritesSection.GameIconsContainer.Children.OfType<AppIconControl>().Single(i => i.GameInfo.App.Id == 1);
            await main.GameSelectionManager.SelectGameAsync(icon.GameInfo); // what the icon's click selects
            // The icon's game is the reloaded one, and the unlock made after the refresh applies
            // to it: Beta is listed.
            Assert.True(await StandIn.Until(() => main.GameEnvironmentService.CurrentSelectedEnvironment?.Id == 11
                && EnvironmentNames(main).SequenceEqual(new[] { "Production", "Beta" })));

            // Another game picked and, while it still loads, Star Hopper again: the older pick stops, so only
            // Star Hopper is announced and saved.
            var announced = new List<long>();
            EventHandler<AppInfo?> onSelected = (_, game) => announced.Add(game!.App.Id);
            main.GameSelectionManager.GameSelected += onSelected;
            // Not awaited yet, so the second selection starts while this one still runs.
            var older = main.GameSelectionManager.SelectGameAsync(Game(2));
            await main.GameSelectionManager.SelectGameAsync(icon.GameInfo);
            await older;
            main.GameSelectionManager.GameSelected -= onSelected;
            // Only game 1 was announced, so the older selection stopped before announcing.
            Assert.Equal([1L], announced);
            Assert.Equal(1, GameLauncher.Models.SettingsManager.Settings.LastSelectedAppId);
        }
        finally
        {
            // Favourites, unlocks and category as found; Star Hopper (Production) stays selected.
            if (!hadBeta) Game(1).UnlockedEnvironmentIds.Remove(12);
            // Favourites are put back as found and saved.
            foreach (var (id, on) in found) Game(id).IsFavorite = on;
            main.GameLibraryService.SaveGamesInfo();
            // Category All, as later starts expect.
            main.GameCategoryService.SelectCategory(GameLauncher.Models.Patcher.Category.All);
        }
    }

    [AvaloniaFact]
    public async Task BackendGone_ShowsTheOfflineBannerAndConnectionError_AndRetryAfterItIsBackRestoresTheLibrary()
    {
        await using var backend = await StandIn.StartAsync();
        // Stopped before the program starts, so the first load already fails.
        await backend.StopServerAsync();
        // No manifest cache, as at a first start (with one, the program shows the cached library).
        string cache = Path.Combine(GameLauncher.Models.Utility.GetDataDirectory(), "manifest_cache.json");
        // The cache bytes are kept so the finally block can put the file back.
        byte[]? cached = File.Exists(cache) ? File.ReadAllBytes(cache) : null;
        File.Delete(cache);
        // Nor a manifest loaded yet (another test's, with the sign-in on, may still be held).
        typeof(LauncherManifestFunctions).GetProperty(nameof(LauncherManifestFunctions.CurrentManifest))!.SetValue(null, null);
        try
        {
            using var desktop = new ClassicDesktopStyleApplicationLifetime();
            StandIn.Lifetime.SetValue(StandIn.App, desktop);
            StandIn.Start(desktop);
            MainWindow? main = null;
            // The banner counts as shown when a visible TextBlock reading Offline is in the top
            // navigation.
            bool Banner() => main!.TopNavigation.GetVisualDescendants().OfType<TextBlock>().Any(t => t.Text == "Offline" && t.IsEffectivelyVisible);
            Assert.True(await StandIn.Until(() => (main = desktop.MainWindow as MainWindow) is { IsVisible: true }
                && Banner() && main.ConnectionErrorContainer.IsEffectivelyVisible));
            // No games without the backend and without a cache.
            Assert.Empty(main!.GameLibraryService.AvailableGames);

            // The backend runs again before Retry is clicked, so the retry can load the three
            // games.
            await backend.RestartServerAsync();
            main.ConnectionErrorRetryButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            // Back online, the program itself turns its offline state off again: the banner goes.
            Assert.True(await StandIn.Until(() => main.GameLibraryService.AvailableGames.Count == 3
                && !main.ConnectionErrorContainer.IsEffectivelyVisible && !Banner()));
        }
        finally
        {
            // The cache is restored if one existed, otherwise the file this run wrote is deleted.
            if (cached != null) File.WriteAllBytes(cache, cached); else File.Delete(cache);
        }
    }
}
