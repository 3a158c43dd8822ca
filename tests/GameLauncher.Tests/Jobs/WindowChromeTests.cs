/*
 * Drives the launcher's main window through its title bar, its game-running overlay and its tray
 * icon on Avalonia's headless platform. Each test starts the backend with StandIn.StartAsync and
 * opens the window in a fresh desktop lifetime through EnvironmentAndLibraryTests.StartAsync.
 * Buttons are pressed by raising their Click routed event, and tray items through the menu
 * exporter bridge, so no pointer input is needed. The second test installs app 1 first and sets
 * XDG_DOCUMENTS_DIR and GAME_SECONDS for it, clearing both at its end.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using GameLauncher.Models.Patcher;
using GameLauncher.Services.App;
using GameLauncher.Tests.Startup;
using Microsoft.Extensions.DependencyInjection;

namespace GameLauncher.Tests.Jobs;

/// <summary>The main window's title bar buttons, its tray icon and hiding to the tray while a game runs, from the program's start against the stand-in.</summary>
public class WindowChromeTests
{
    /// <summary>
    /// Raising ClickEvent on the button runs the handlers attached to its Click event.
    /// </summary>
    private static void Click(Button button) => button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    /// <summary>What the platform's tray does when the user picks the item.</summary>
    private static void Pick(NativeMenuItem item) => ((INativeMenuItemExporterEventsImplBridge)item).RaiseClicked();

    [AvaloniaFact]
    public async Task TitleBar_MinimiseMinimisesTheLauncher_AndCloseClosesIt()
    {
        await using var backend = await StandIn.StartAsync();
        using var desktop = new ClassicDesktopStyleApplicationLifetime();
        var main = await EnvironmentAndLibraryTests.StartAsync(desktop);
        bool closed = false;
        main.Closed += (_, _) => closed = true;
        // Only visible buttons under TopNavigation are kept, so each Single lookup by caption
        // below fails the test if that caption is on no visible button or on more than one.
        var buttons = main.TopNavigation.GetVisualDescendants().OfType<Button>().Where(b => b.IsVisible).ToList();

        Click(buttons.Single(b => Equals(b.Content, "_")));
        Assert.Equal(WindowState.Minimized, main.WindowState);
        main.WindowState = WindowState.Normal; // back from the taskbar
        Click(buttons.Single(b => Equals(b.Content, "X")));
        // The window may close on a later dispatcher pass, so the flag is polled with
        // StandIn.Until, which runs pending UI jobs for up to 60 s.
        Assert.True(await StandIn.Until(() => closed));
    }

    [AvaloniaFact]
    public async Task WhileAGameRuns_ClosingHidesToTheTray_WhoseMenuShowsTheLauncherAgain_AndExitEndsLauncherAndGame()
    {
        await using var backend = await StandIn.StartAsync();
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(PlayAndCloudSaveTests.Scratch, "docs"));
        Environment.SetEnvironmentVariable("GAME_SECONDS", "60");
        await PlayAndCloudSaveTests.InstallAsync(1, 101);
        using var desktop = new ClassicDesktopStyleApplicationLifetime();
        var main = await EnvironmentAndLibraryTests.StartAsync(desktop);
        // The play button is only pressed once the library has a current app whose status has
        // reached play.
        Assert.True(await StandIn.Until(() => main.GameLibraryService.CurrentApp?.CurrentStatus == AppStatus.play));
        bool closed = false;
        main.Closed += (_, _) => closed = true;
        // Exactly one tray icon must be registered on the App.
        var tray = Assert.Single(TrayIcon.GetIcons(StandIn.App)!);
        // Separators are also NativeMenuItems, so they are dropped to leave the clickable entries.
        // The next assert pins their order, which makes menu[0] Show Launcher and menu[1] Exit.
        var menu = tray.Menu!.Items.OfType<NativeMenuItem>().Where(i => i is not NativeMenuItemSeparator).ToList();
        Assert.Equal(new[] { "Show Launcher", "Exit" }, menu.Select(i => i.Header));
        Assert.False(tray.IsVisible);

        // Launching the game is what shows the tray icon. The monitored process for app 1 is kept
        // so the test can later check that Exit ended it.
        await main.GameLaunchOrchestrator.HandlePlayButtonClickAsync();
        var game = App.ServiceProvider!.GetRequiredService<IAppExecutionService>().GetMonitoredProcess(1)!;
        Assert.True(tray.IsVisible);
        // The game-running overlay's minimise only minimises; its close hides the launcher to the tray.
        Click(main.OptimizedModeControl.OptimizedMinimizeButton);
        Assert.Equal(WindowState.Minimized, main.WindowState);
        main.WindowState = WindowState.Normal;
        Click(main.OptimizedModeControl.OptimizedCloseButton);
        Assert.False(main.IsVisible);
        Pick(menu[0]);
        Assert.True(main.IsVisible);
        // While the game runs, a window-manager close hides the window, just as the overlay's
        // close button does.
        main.Close(); // the window manager's close
        Assert.False(main.IsVisible);

        Pick(menu[1]);
        // Exit must both close the window and end the game process, and either may finish
        // asynchronously, so both are polled together.
        Assert.True(await StandIn.Until(() => closed && game.HasExited));
        Assert.False(tray.IsVisible); // taken down with the window
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", null);
        Environment.SetEnvironmentVariable("GAME_SECONDS", null);
    }
}
