using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Reflection;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using GameLauncher.Localization;
using GameLauncher.Models;
using GameLauncher.Models.App;
using GameLauncher.Models.Downloads;
using GameLauncher.Services.Dialog;
using GameLauncher.Tests.Startup;
using GameLauncher.ViewModels.Windows;
using GameLauncher.Views;
using Microsoft.Extensions.DependencyInjection;

namespace GameLauncher.Tests.Jobs;

/// <summary>Uninstall and the per-game settings window, from the program's start against the stand-in.</summary>
public class UninstallAndSettingsTests : IDisposable
{
    private static readonly FieldInfo StateService = typeof(DownloadStateManager).GetField("_stateService", BindingFlags.NonPublic | BindingFlags.Instance)!;
    private readonly object? _stateService = StateService.GetValue(DownloadStateManager.Instance);

    public void Dispose()
    {
        if (_stateService != null) StateService.SetValue(DownloadStateManager.Instance, _stateService); // undoes a test's swap (a start never replaces it)
        DownloadStateManager.Instance.ClearHistory(); // the process-wide download history holds these installs
    }

    /// <summary>Star Hopper's Production installed by the program into a folder of the test's own.</summary>
    private static async Task<(MainWindow Main, AppInfo App, AppEnvironmentDto Env, string Dir)> InstallAsync(ClassicDesktopStyleApplicationLifetime desktop)
    {
        var main = await EnvironmentAndLibraryTests.StartAsync(desktop);
        var (app, env) = (main.CurrentApp!, main.GameEnvironmentService.CurrentSelectedEnvironment!);
        string dir = Path.Combine(Directory.CreateTempSubdirectory("job-uninst").FullName, "1", "Production");
        app.SetInstallPathForEnvironment(env, dir);
        main.GameEnvironmentService.UpdateMainAppDirectory(app);
        Assert.True(await main.GameInstallationService.StartGameInstallationAsync(app, 0)); // as the install window starts it
        Assert.True(await StandIn.Until(() => env.IsInstalled && File.Exists(Path.Combine(dir, "data/readme.txt")) && !DownloadStateManager.Instance.HasActiveDownload()));
        return (main, app, env, dir);
    }

    [AvaloniaFact]
    public async Task Uninstall_DeletesTheFilesWithProgress_AndTheGameIsNotInstalled()
    {
        await using var backend = await StandIn.StartAsync();
        using var desktop = new ClassicDesktopStyleApplicationLifetime();
        var (main, app, env, dir) = await InstallAsync(desktop);

        var vm = new UninstallWindowViewModel(app, main.GameInstallationService, GameLauncher.App.ServiceProvider!.GetRequiredService<IDialogService>(), env);
        vm.RequestClose.RegisterHandler(c => c.SetOutput(Unit.Default));
        await vm.ConfirmCommand.Execute();

        Assert.Equal(UninstallState.Success, vm.CurrentState);
        Assert.False(Directory.Exists(dir));
        Assert.True(await StandIn.Until(() => vm.ProgressPercentage == 100));
        Assert.False(env.IsInstalled);
        Assert.False(app.IsInstalledGlobally);
    }

    [AvaloniaFact]
    public async Task VerifyAtStart_SelectingTheInstalledGameAndPlayRestoreADeletedFile()
    {
        await using var backend = await StandIn.StartAsync(edit: d => StandIn.EditJson(d, "launchers/1001/manifest.json", m =>
            (m["advancedSettings"]!["verifyFilesAtLauncherStart"], m["advancedSettings"]!["verifyFilesAtAppStart"]) = (true, true)), testEndpoints: true);
        // As in a fresh process, this start's download monitor runs the downloads (the one-per-process manager keeps the
        // first start's otherwise; Dispose puts it back), so its main window hears the verify end and launches.
        StateService.SetValue(DownloadStateManager.Instance, null);
        using var desktop = new ClassicDesktopStyleApplicationLifetime();
        var (main, app, env, dir) = await InstallAsync(desktop);
        string readme = Path.Combine(dir, "data/readme.txt");
        try
        {
            // Verify at launcher start: selecting the installed game (as the start does) verifies its files.
            File.Delete(readme);
            await main.GameSelectionManager.SelectGameAsync(app);
            Assert.True(await StandIn.Until(() => File.Exists(readme) && !DownloadStateManager.Instance.HasActiveDownload()));

            // Verify at app start: Play verifies first, then runs the game.
            File.Delete(readme);
            await main.GameLaunchOrchestrator.HandlePlayButtonClickAsync();
            Assert.True(await StandIn.Until(() => File.Exists(Path.Combine(dir, "saves/progress.txt"))));
            Assert.Equal("Star Hopper 1.0.0", File.ReadAllText(readme).Trim());
            Assert.True(await StandIn.Until(() => !main.OptimizedModeControl.IsVisible && app.CurrentStatus == GameLauncher.Models.Patcher.AppStatus.play));

            // A newer build with automatic updates off: selecting the game offers the update, and its verify does not install it.
            app.AutomaticUpdates = false;
            using var http = new HttpClient();
            (await http.PostAsync(GameLauncher.Models.Patcher.LauncherConfig.BACKEND_URL.Replace("/api/", "/test/environments/11/build/102"), null)).EnsureSuccessStatusCode();
            Assert.True(await main.GameUtilityService.RefreshAppBuildsFromServerAsync(app, TimeSpan.Zero)); // as a later start fetches it
            await main.GameSelectionManager.SelectGameAsync(app);
            Assert.Equal(GameLauncher.Models.Patcher.AppStatus.readyToUpdate, app.CurrentStatus);
            Assert.False(DownloadStateManager.Instance.HasActiveDownload());
        }
        finally
        {
            // As the stand-in's own manifest leaves them, and Star Hopper (still selected) uninstalled again.
            app.AutomaticUpdates = true;
            GameLauncher.Models.Patcher.LauncherConfig.VerifyFilesAtLauncherStart = GameLauncher.Models.Patcher.LauncherConfig.VerifyFilesAtAppStart = false;
            await main.GameInstallationService.ExecuteUninstallAsync(app);
        }
        Assert.False(env.IsInstalled);
    }

    [AvaloniaFact]
    public async Task GameSettings_MoveTheFiles_SaveLaunchArguments_AndLocateFindsTheMovedInstall()
    {
        await using var backend = await StandIn.StartAsync();
        using var desktop = new ClassicDesktopStyleApplicationLifetime();
        var (main, app, env, dir) = await InstallAsync(desktop);
        string root = Directory.CreateTempSubdirectory("job-moved").FullName, moved = Path.Combine(root, "1", "Production");

        AppSettingsWindow.ShowFor(main);
        var settings = Assert.Single(backend.Opened<AppSettingsWindow>());
        settings.ViewModel.ShowFolderPicker.RegisterHandler(c => c.SetOutput(moved)); // what the picker hands back
        var change = settings.ViewModel.ChangeLocationCommand.Execute().ToTask();
        Assert.True(await StandIn.Until(() => backend.Opened<MoveFilesWindow>().Any(w => w.IsVisible)));
        await backend.Opened<MoveFilesWindow>().Single().ViewModel.MoveCommand.Execute();
        await change;
        settings.ViewModel.UseAdditionalLaunchParameters = true;
        settings.ViewModel.AdditionalLaunchParameters = "-windowed";
        await settings.ViewModel.DoneCommand.Execute();
        Assert.True(await StandIn.Until(() => !settings.IsVisible));

        Assert.True(File.Exists(Path.Combine(moved, "data/readme.txt")));
        Assert.False(File.Exists(Path.Combine(dir, "data/readme.txt")));
        var saved = SettingsManager.LoadGamesInfo()!.Single(g => g.App.Id == 1);
        Assert.Equal(moved, saved.GetFullInstallPathForEnvironment(saved.App.Environments.Single(e => e.Id == 11)));
        Assert.Equal(("-windowed", true), (saved.AdditionalLaunchArgs, saved.UseAdditionalLaunchArgs));

        // PLAY runs the game from the new folder.
        Environment.SetEnvironmentVariable("GAME_SECONDS", "1");
        await main.GameLaunchOrchestrator.HandlePlayButtonClickAsync();
        var game = GameLauncher.App.ServiceProvider!.GetRequiredService<GameLauncher.Services.App.IAppExecutionService>().GetMonitoredProcess(1);
        Assert.Equal(Path.Combine(moved, "bin/run.sh"), game?.StartInfo.FileName);
        Assert.True(await StandIn.Until(() => game!.HasExited && !main.OptimizedModeControl.IsVisible));
        Environment.SetEnvironmentVariable("GAME_SECONDS", null);

        // Locate the game: the folder the picker returns is searched for the install.
        var locate = main.LeftPanelContainer.GetType().GetMethod("FindValidInstallationPath", BindingFlags.NonPublic | BindingFlags.Instance)!;
        Assert.Equal(moved, locate.Invoke(main.LeftPanelContainer, [root, app, env]));
        Assert.Null(locate.Invoke(main.LeftPanelContainer, [Directory.CreateTempSubdirectory("job-empty").FullName, app, env]));
    }

    [AvaloniaFact]
    public async Task Queue_TheSecondInstallIsTheCurrentDownloadWhileItRuns_AndBothEndInstalledWithPlay()
    {
        // Bigger files in the data copy and the launcher's speed limit keep each download running.
        await using var backend = await StandIn.StartAsync(edit: d =>
        {
            foreach (var build in new[] { "1/Builds/101", "2/Builds/201" })
                File.WriteAllBytes(Path.Combine(d, $"users/local-dev/Apps/{build}/files/data/big.bin"), new byte[1_500_000]);
        });
        StateService.SetValue(DownloadStateManager.Instance, null); // this start's download monitor runs the downloads, as in a fresh process
        using var desktop = new ClassicDesktopStyleApplicationLifetime();
        var main = await EnvironmentAndLibraryTests.StartAsync(desktop);
        string root = Directory.CreateTempSubdirectory("job-queue").FullName, play = DesktopLocalization.Get(DesktopLocalizationID.Desktop_PlayButton_Play);
        var games = new List<(AppInfo App, AppEnvironmentDto Env)>();
        async Task Select(AppInfo app)
        {
            await main.GameSelectionManager.SelectGameAsync(app);
            Assert.True(await StandIn.Until(() => main.GameEnvironmentService.CurrentSelectedEnvironment?.Id == app.App.Id * 10 + 1));
        }
        GameLauncherCore.PatchParameters.MaxBandwidthBytesPerSecond = 500_000;
        try
        {
            // Install Star Hopper, then Block Puzzle while Star Hopper downloads: the second waits in the queue.
            foreach (var app in main.GameLibraryService.AvailableGames.Where(g => g.App.Id is 1 or 2).OrderBy(g => g.App.Id))
            {
                await Select(app);
                var env = main.GameEnvironmentService.CurrentSelectedEnvironment!;
                app.SetInstallPathForEnvironment(env, Path.Combine(root, app.App.Id.ToString()));
                Assert.True(await main.GameInstallationService.StartGameInstallationAsync(app, 0));
                games.Add((app, env));
            }
            // The selected Block Puzzle's button: CHECKING while it waits, DOWNLOADING while it downloads.
            Assert.Equal(2, Assert.Single(DownloadStateManager.Instance.GetQueueItems()).GameInfo.App.Id);
            Assert.True(await StandIn.Until(() => main.PlayButtonVM!.PlayButtonText == DesktopLocalization.Get(DesktopLocalizationID.Desktop_PlayButton_Checking)));
            Assert.True(await StandIn.Until(() => DownloadStateManager.Instance.GetCurrentDownload()?.GameInfo.App.Id == 2
                && main.PlayButtonVM!.PlayButtonText == DesktopLocalization.Get(DesktopLocalizationID.Desktop_PlayButton_Downloading)));
        }
        finally { GameLauncherCore.PatchParameters.MaxBandwidthBytesPerSecond = 0; }

        // Both end installed, and the selected Block Puzzle's button shows PLAY, as Star Hopper's does once selected again.
        Assert.True(await StandIn.Until(() => games[1].App.CurrentStatus == GameLauncher.Models.Patcher.AppStatus.play && main.PlayButtonVM!.PlayButtonText == play));
        Assert.All(games, g => Assert.True(File.Exists(Path.Combine(g.App.GetFullInstallPathForEnvironment(g.Env), "data/big.bin"))));
        await Select(games[0].App);
        Assert.True(await StandIn.Until(() => games[0].App.CurrentStatus == GameLauncher.Models.Patcher.AppStatus.play && main.PlayButtonVM!.PlayButtonText == play));

        // Uninstalled again, Star Hopper selected last (the selection the next start restores).
        foreach (var (app, _) in Enumerable.Reverse(games))
        {
            await Select(app);
            await main.GameInstallationService.ExecuteUninstallAsync(app);
        }
    }

    [AvaloniaFact]
    public async Task CancellingAFreshInstall_LeavesTheGameNotInstalled_WithInstallOnTheButton()
    {
        await using var backend = await StandIn.StartAsync(edit: d => File.WriteAllBytes(Path.Combine(d, "users/local-dev/Apps/2/Builds/201/files/data/big.bin"), new byte[3_000_000]));
        StateService.SetValue(DownloadStateManager.Instance, null); // this start's download monitor runs the download, as in a fresh process
        using var desktop = new ClassicDesktopStyleApplicationLifetime();
        var main = await EnvironmentAndLibraryTests.StartAsync(desktop);
        var app = main.GameLibraryService.AvailableGames.Single(g => g.App.Id == 2);
        await main.GameSelectionManager.SelectGameAsync(app);
        Assert.True(await StandIn.Until(() => main.GameEnvironmentService.CurrentSelectedEnvironment?.Id == 21));
        var env = main.GameEnvironmentService.CurrentSelectedEnvironment!;
        string dir = Path.Combine(Directory.CreateTempSubdirectory("job-cancel").FullName, "Production"), part = Path.Combine(dir, "data/big.bin.part");
        app.SetInstallPathForEnvironment(env, dir);
        main.GameEnvironmentService.UpdateMainAppDirectory(app);
        var page = (GameLauncher.ViewModels.Downloads.DownloadsPageViewModel)main.DownloadsPageContent.DataContext!;
        GameLauncherCore.PatchParameters.MaxBandwidthBytesPerSecond = 500_000;
        try
        {
            Assert.True(await main.GameInstallationService.StartGameInstallationAsync(app, 0));
            Assert.True(await StandIn.Until(() => File.Exists(part) && new FileInfo(part).Length > 0));
            await page.CancelCommand.Execute(); // the downloads page's Cancel
        }
        finally { GameLauncherCore.PatchParameters.MaxBandwidthBytesPerSecond = 0; }

        // Not installed (and saved so), INSTALL on the button at once, and the page doesn't call it installed.
        Assert.False(env.IsInstalled);
        Assert.False(SettingsManager.LoadGamesInfo()!.Single(g => g.App.Id == 2).App.Environments.Single(e => e.Id == 21).IsInstalled);
        Assert.True(await StandIn.Until(() => main.PlayButtonVM!.PlayButtonText == DesktopLocalization.Get(DesktopLocalizationID.Desktop_PlayButton_Install)
            && page.StatusMessageText == DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_NotInstalled)));

        await main.GameInstallationService.ExecuteUninstallAsync(app); // clears the partial folder and its path
        await main.GameSelectionManager.SelectGameAsync(main.GameLibraryService.AvailableGames.Single(g => g.App.Id == 1)); // the next start restores Star Hopper
    }

    [AvaloniaFact]
    public async Task PlayButton_PausesAndResumesTheDownload_AndABuyToPlayGameOpensRedeemInsteadOfInstalling()
    {
        // A bigger file in the data copy and the launcher's speed limit keep the download running.
        await using var backend = await StandIn.StartAsync(edit: d => File.WriteAllBytes(Path.Combine(d, "users/local-dev/Apps/1/Builds/101/files/data/big.bin"), new byte[3_000_000]));
        using var desktop = new ClassicDesktopStyleApplicationLifetime();
        var main = await EnvironmentAndLibraryTests.StartAsync(desktop);
        var (app, env) = (main.CurrentApp!, main.GameEnvironmentService.CurrentSelectedEnvironment!);
        string dir = Path.Combine(Directory.CreateTempSubdirectory("job-pause").FullName, "Production"), part = Path.Combine(dir, "data/big.bin.part");
        app.SetInstallPathForEnvironment(env, dir);
        main.GameEnvironmentService.UpdateMainAppDirectory(app);
        GameLauncherCore.PatchParameters.MaxBandwidthBytesPerSecond = 500_000;
        try
        {
            Assert.True(await main.GameInstallationService.StartGameInstallationAsync(app, 0)); // as the install window starts it
            Assert.True(await StandIn.Until(() => File.Exists(part) && new FileInfo(part).Length > 0));
            await main.GameLaunchOrchestrator.HandlePlayButtonClickAsync();
            Assert.Equal(GameLauncher.Models.Patcher.AppStatus.downloadingPaused, app.CurrentStatus);
            long paused = new FileInfo(part).Length;
            await StandIn.Until(() => false, 2);
            Assert.Equal(paused, new FileInfo(part).Length);
            await main.GameLaunchOrchestrator.HandlePlayButtonClickAsync();
            Assert.True(await StandIn.Until(() => !File.Exists(part) || new FileInfo(part).Length > paused));
        }
        finally { GameLauncherCore.PatchParameters.MaxBandwidthBytesPerSecond = 0; }
        Assert.True(await StandIn.Until(() => env.IsInstalled && File.Exists(Path.Combine(dir, "data/big.bin"))));

        // Castle Siege is buy-to-play and the stand-in grants nothing: Install opens the redeem dialog and installs nothing.
        var castle = main.GameLibraryService.AvailableGames.Single(g => g.App.Id == 3);
        await main.GameSelectionManager.SelectGameAsync(castle);
        var click = main.GameLaunchOrchestrator.HandlePlayButtonClickAsync(); // ends when the install window closes
        Assert.True(await StandIn.Until(() => backend.Opened<InstallWindow>().Any(w => w.IsVisible && w.ViewModel.InstallButtonEnabled)));
        var install = backend.Opened<InstallWindow>().Single(w => w.IsVisible);
        _ = install.ViewModel.InstallCommand.Execute().ToTask();
        Assert.True(await StandIn.Until(() => backend.Opened<GameLauncher.Views.Dialogs.RedeemKeyDialog>().Any(w => w.IsVisible)));
        backend.Opened<GameLauncher.Views.Dialogs.RedeemKeyDialog>().Single().Close();
        await StandIn.Until(() => false, 1);
        Assert.False(Directory.Exists(castle.GetFullInstallPathForEnvironment(castle.App.Environments[0])));
        Assert.False(DownloadStateManager.Instance.HasActiveDownload());
        install.Close();
        await click;
        await main.GameSelectionManager.SelectGameAsync(app); // the next start restores Star Hopper
    }
}
