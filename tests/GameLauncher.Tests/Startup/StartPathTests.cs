/*
 * Runs the App's start path through StandIn.Start in a new desktop lifetime: a splash window, then
 * services, then StartupAsync on a pool thread. StandIn.Until runs UI jobs until the expected
 * window shows or 60 s pass.
 */
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using GameLauncher.Views.Auth;

namespace GameLauncher.Tests.Startup;

/// <summary>The App's start path (services, MainWindow, its content) against the stand-in.</summary>
public class StartPathTests
{
    [AvaloniaFact]
    public async Task Start_OpensMainWindow_WithLibraryAndNews()
    {
        await using var backend = await StandIn.StartAsync();
        using var desktop = new ClassicDesktopStyleApplicationLifetime();

        StandIn.Start(desktop);

        // Waits for both a visible MainWindow and loaded news elements, since the news arrives
        // after the window appears.
        Assert.True(await StandIn.Until(() => desktop.MainWindow is MainWindow { IsVisible: true } m
            && m.NewsSlideshow?.ViewModel?.MainNewsElements?.Count > 0));
        var main = (MainWindow)desktop.MainWindow!;
        Assert.Equal(new[] { "Star Hopper", "Block Puzzle", "Castle Siege" }, main.GameLibraryService.AvailableGames.Select(g => g.App.Title));
        Assert.Contains(main.NewsSlideshow!.ViewModel!.MainNewsElements, n => n.Title == "Star Hopper launches");
        // Without the login option, no sign-in window may open.
        Assert.Empty(backend.Opened<SignInWindow>());
    }

    [AvaloniaFact]
    public async Task Start_WithLoginAddon_OpensSignInWindow_BeforeMainWindow()
    {
        await using var backend = await StandIn.StartAsync(login: true);
        using var desktop = new ClassicDesktopStyleApplicationLifetime();

        StandIn.Start(desktop);

        // The wait also ends if a MainWindow becomes visible first, so a wrong start order fails
        // quickly instead of timing out.
        Assert.True(await StandIn.Until(() => desktop.MainWindow is SignInWindow { IsVisible: true } || backend.Opened<MainWindow>().Any(w => w.IsVisible)));
        Assert.IsType<SignInWindow>(desktop.MainWindow);
        Assert.DoesNotContain(backend.Opened<MainWindow>(), w => w.IsVisible);
    }
}
