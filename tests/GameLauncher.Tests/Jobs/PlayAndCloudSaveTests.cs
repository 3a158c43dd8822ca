/*
 * Drives the launcher end to end through StandIn and checks three areas. The first test installs
 * two builds into a Scratch Documents tree and starts the app. It then plays Star Hopper, switches
 * games while the game runs, hits the redeem path for the unowned Castle Siege, and closes the
 * launcher while a cloud upload is still pending. The second test reads DiscordPresenceManager's
 * text through HostService, then through AppExecutionService launching a shell script, then
 * through a DiscordRpcService with no Discord to reach. The third test signs in, drives a
 * CloudSavesPanelViewModel, and has a second CloudSaveSyncService with its own local state meet a
 * conflict.
 */
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using DiscordRPC;
using GameLauncher.Models.App;
using GameLauncher.Models.Discord;
using GameLauncher.Models.Patcher;
using GameLauncher.Models.Patcher.Manifest;
using GameLauncher.Services.App;
using GameLauncher.Services.Auth;
using GameLauncher.Services.CloudSaves;
using GameLauncher.Services.Configuration;
using GameLauncher.Services.Discord;
using GameLauncher.Services.Session;
using GameLauncher.Tests.Startup;
using GameLauncher.ViewModels.CloudSaves;
using GameLauncher.Views;
using GameLauncher.Views.Dialogs;
using GameLauncherCore;
using GameLauncherCore.DownloadMonitor.Services;
using Microsoft.Extensions.DependencyInjection;

namespace GameLauncher.Tests.Jobs;

/// <summary>Play, cloud saves and Discord presence from the program's start against the stand-in.</summary>
public class PlayAndCloudSaveTests
{
    /// <summary>
    /// Computed once per process, so every test here and InstallAsync share one folder; the "N"
    /// GUID format gives 32 hex digits with no dashes, keeping each run's folder separate from
    /// earlier ones.
    /// </summary>
    internal static readonly string Scratch = Path.Combine(AppContext.BaseDirectory, "play-scratch", Guid.NewGuid().ToString("N"));

    /// <summary>Installs a stand-in build where the launcher looks for it (the Documents folder is moved to the scratch folder).</summary>
    internal static async Task<string> InstallAsync(long appId, long buildId)
    {
        // For appId 1 this is Scratch/docs/Launcher/Games/1/Production, which matches the
        // Documents folder the first test points XDG_DOCUMENTS_DIR at.
        string dir = Path.Combine(Scratch, "docs/Launcher/Games", appId.ToString(), "Production");
        using var http = new HttpClient();
        // UsersHostUrl is joined with no separator, so it must end in a slash; appId 1, buildId
        // 101 fetches local-dev/Apps/1/Builds/101/VersionInfo.info, and the ! asserts the parsed
        // result is not null.
        var info = PatchUtils.DeserializeXMLToVersionInfo(await http.GetStringAsync($"{LauncherSettings.Get("UsersHostUrl")}local-dev/Apps/{appId}/Builds/{buildId}/VersionInfo.info"))!;
        // The progress callback ignores its argument; the last path sits beside the install
        // folder, e.g. .../Production.c.json.
        await new DownloadManager(_ => { }).StartDownloadFromVersionInfoAsync(appId.ToString(), "game", dir, info, dir + ".c.json");
        return dir;
    }

    /// <summary>
    /// AvaloniaFact runs the test on Avalonia's headless UI thread, so windows and view models can
    /// be created and shown here.
    /// </summary>
    [AvaloniaFact]
    public async Task Play_RunsTheGameWithItsArguments_InOptimizedModeUntilItExits_AnUnownedGameStaysLocked_AndCloseWaitsForTheUpload()
    {
        // await using disposes the backend at the end of the test even when an assertion throws.
        await using var backend = await StandIn.StartAsync();
        // Redirects the Documents folder on Linux to Scratch/docs, so the launcher finds the
        // builds InstallAsync puts there.
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(Scratch, "docs"));
        // Both variables are process-wide and are cleared again at the end of this test.
        Environment.SetEnvironmentVariable("GAME_SECONDS", "2");
        // Both builds are installed before the launcher starts, so its start finds app 1 (build
        // 101) and app 3 (build 301) already on disk.
        string star = await InstallAsync(1, 101), castle = await InstallAsync(3, 301);
        using var desktop = new ClassicDesktopStyleApplicationLifetime();
        StandIn.Start(desktop);
        // The status play shows that the start selected the installed Star Hopper and considers it
        // ready.
        Assert.True(await StandIn.Until(() => desktop.MainWindow is MainWindow { IsVisible: true } m
            && m.GameLibraryService?.CurrentApp?.CurrentStatus == AppStatus.play));
        var main = (MainWindow)desktop.MainWindow!;
        var execution = App.ServiceProvider!.GetRequiredService<IAppExecutionService>();
        Assert.True(main.PlayButtonVM!.ShowDoublePlayButton); // the manifest's secondary executable is offered

        // Awaiting the click returns while the game still runs, as the monitored-process checks
        // below show.
        await main.GameLaunchOrchestrator.HandlePlayButtonClickAsync();

        // Monitored processes are looked up by app id; the ! relies on the launch having
        // registered app 1.
        var game = execution.GetMonitoredProcess(1)!.StartInfo;
        Assert.Equal(Path.Combine(star, "bin/run.sh"), game.FileName);
        // StartsWith, because further arguments may follow the launcher flag.
        Assert.StartsWith("--from-launcher", game.Arguments);
        Assert.True(main.OptimizedModeControl.IsVisible);
        // Castle Siege is picked while the game runs: the game's exit still ends Star Hopper's run, not Castle Siege's.
        var starHopper = main.GameLibraryService.CurrentApp!;
        await main.GameSelectionManager.SelectGameAsync(main.GameLibraryService.AvailableGames.Single(g => g.App.Id == 3));
        Assert.NotNull(execution.GetMonitoredProcess(1)); // still running
        Assert.True(await StandIn.Until(() => !main.OptimizedModeControl.IsVisible && starHopper.CurrentStatus == AppStatus.play));
        // The saves file in Star Hopper's folder shows the run happened from its install
        // directory.
        Assert.True(File.Exists(Path.Combine(star, "saves/progress.txt")));

        // Castle Siege is buy-to-play and not owned: installed, it shows locked and Play opens the redeem dialog instead.
        Assert.True(await StandIn.Until(() => main.GameLibraryService.CurrentApp!.CurrentStatus == AppStatus.locked));
        Assert.False(main.GameLibraryService.CurrentApp!.IsEntitled);
        // Not awaited, so the test can find and close the redeem dialog that the click opens.
        _ = main.GameLaunchOrchestrator.HandlePlayButtonClickAsync();
        Assert.True(await StandIn.Until(() => backend.Opened<RedeemKeyDialog>().Any(d => d.IsVisible)));
        backend.Opened<RedeemKeyDialog>().ForEach(d => d.Close());
        // No monitored process for app 3 and no saves folder in its directory together show that
        // Castle Siege never ran.
        Assert.Null(execution.GetMonitoredProcess(3));
        Assert.False(Directory.Exists(Path.Combine(castle, "saves")));
        // Star Hopper again, the selection the next start restores.
        await main.GameSelectionManager.SelectGameAsync(main.GameLibraryService.AvailableGames.Single(g => g.App.Id == 1));
        Assert.True(await StandIn.Until(() => main.GameLibraryService.CurrentApp!.CurrentStatus == AppStatus.play));

        // Closing the launcher waits for an upload still in flight.
        var upload = new TaskCompletionSource();
        // An uncompleted task registered as in flight is what makes the close below wait.
        App.ServiceProvider!.GetRequiredService<ICloudSaveSyncService>().RegisterInFlight(upload.Task);
        main.Close();
        // The result is ignored: after this bounded wait the window must still be visible, because
        // the upload has not finished.
        await StandIn.Until(() => !main.IsVisible, 2);
        Assert.True(main.IsVisible);
        // Completing the upload releases the pending close, and the window then goes away.
        upload.SetResult();
        Assert.True(await StandIn.Until(() => !main.IsVisible));
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", null);
        Environment.SetEnvironmentVariable("GAME_SECONDS", null);
    }

    /// <summary>
    /// IDiscordRpcService whose control calls do nothing and which always reports itself
    /// initialized, enabled and able to update. The test reads what the presence manager sent back
    /// from Client.CurrentPresence.
    /// </summary>
    private sealed class HostService : IDiscordRpcService
    {
        public bool IsInitialized => true;
        public bool IsEnabled => true;
        public DiscordRpcConfig Config { get; } = new() { IdleStateText = "Idle" };
        public DiscordRpcClient? Client { get; } = new("1");
        public Task<bool> InitializeAsync(DiscordRpcConfig config) => Task.FromResult(true);
        public void UpdateConfig(DiscordRpcConfig config) { }
        public void Enable() { }
        public void Disable() { }
        public void ClearPresence() { }
        public bool CanUpdatePresence() => true;
        /// <summary>
        /// Called by the using at the start of the Discord test; it disposes the client created
        /// with the property.
        /// </summary>
        public void Dispose() => Client!.Dispose();
    }

    [AvaloniaFact]
    public async Task DiscordPresence_FollowsTheLauncher_AndStaysQuietWithoutDiscord()
    {
        using var host = new HostService();
        var presence = new DiscordPresenceManager(host);
        presence.SetLauncherIdlePresence();
        Assert.Equal("In the launcher", host.Client!.CurrentPresence.Details);
        presence.SetViewingGamePresence(1, "Star Hopper");
        Assert.Equal("Viewing Star Hopper", host.Client.CurrentPresence.Details);
        // Title "Star Hopper", flag false and 40 produce details "Downloading Star Hopper" and
        // state "40%".
        presence.SetDownloadingPresence("Star Hopper", false, 40);
        Assert.Equal(("Downloading Star Hopper", "40%"), (host.Client.CurrentPresence.Details, host.Client.CurrentPresence.State));

        // A launch through the execution service shows the game, its exit the launcher again.
        string game = Path.Combine(Directory.CreateTempSubdirectory("discord-game").FullName, "run.sh");
        // The script sleeps 1 second and exits, so the exit path is reached quickly.
        File.WriteAllText(game, "#!/bin/sh\nsleep 1\n");
        var exited = new TaskCompletionSource();
        // Built with the presence manager, so a launch and its exit switch the Discord text
        // between playing and the launcher.
        var execution = new AppExecutionService(presence);
        var app = new AppInfo { App = new GameLauncher.API.Models.AppModel.AppDto { Id = 1, Title = "Star Hopper" } };
        // The last argument is the exit callback; it completes exited, which the wait below
        // watches.
        Assert.True((await execution.LaunchGameAsync(app, null, game, "", false, null, () => exited.TrySetResult())).Success);
        Assert.Equal("Playing Star Hopper", host.Client.CurrentPresence.Details);
        // The result is ignored; the next assertion, which waits up to 10, is the real check that
        // the text returned to the launcher after the exit.
        await StandIn.Until(() => exited.Task.IsCompleted, 20);
        Assert.True(await StandIn.Until(() => host.Client.CurrentPresence.Details == "In the launcher", 10));

        // No Discord client here: the real service gives its client up and nothing is sent.
        using var rpc = new DiscordRpcService();
        await rpc.InitializeAsync(new DiscordRpcConfig { Enabled = true, ApplicationId = "123456789012345678" });
        // With no Discord to connect to, the service must end with no client and disabled within
        // the 20 wait.
        Assert.True(await StandIn.Until(() => rpc.Client == null && !rpc.IsEnabled, 20));
        // No assertion follows: the call must simply not throw on a disabled service with no
        // client.
        new DiscordPresenceManager(rpc).SetLauncherIdlePresence();
    }

    [AvaloniaFact]
    public async Task CloudSaves_PanelSyncsRestoresAndToggles_AndASecondMachineResolvesTheConflictByKeepingTheCloud()
    {
        // login: true starts the backend with sign-in available, which SignInWithEmailAsync below
        // needs.
        await using var backend = await StandIn.StartAsync(login: true);
        var services = StandIn.ConfigureServices();
        // Loads the launcher manifest; CurrentManifest is read right after and must not be null.
        Assert.True(await LauncherManifestFunctions.LoadAndApply(services.GetRequiredService<ILauncherConfigurationService>()));
        var app = LauncherManifestFunctions.CurrentManifest!.LinkedApps.Single(a => a.App.Id == 1).App;
        string root = LauncherSettings.Get("BackendUrl").Replace("/api/", "");
        // A fresh session file per run, so no stored session from an earlier run affects the
        // sign-in.
        var auth = new SupabaseAuthService(Path.Combine(Scratch, Guid.NewGuid() + ".json"));
        await auth.InitializeAsync(root, "local-anon-key");
        Assert.True((await auth.SignInWithEmailAsync("tester@example.test", "tester-pass")).IsSuccess);
        var session = services.GetRequiredService<IUserSessionService>();
        // Hands the signed-in user and session to the session service, which the sync service
        // resolves from the same container.
        session.SetSession(auth.CurrentUser, auth.CurrentSession);
        var sync = services.GetRequiredService<ICloudSaveSyncService>();
        string dir = Path.Combine(Scratch, "cloud-" + Guid.NewGuid().ToString("N")), save = Path.Combine(dir, "saves/progress.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(save)!);
        File.WriteAllText(save, "level 1");
        var owner = new Window();
        // The conflict dialog is shown with owner as its parent, so owner has to be shown first.
        owner.Show();
        var panel = new CloudSavesPanelViewModel(app, dir, sync, c => CloudSaveConflictDialog.ShowAsync(owner, c), _ => Task.FromResult(true));

        await panel.SyncNowCommand.Execute();
        File.WriteAllText(save, "level 2");
        await panel.SyncNowCommand.Execute();
        // Two syncs with different contents ("level 1", then "level 2") give two versions.
        Assert.Equal(2, panel.Versions.Count);
        Assert.Contains("of 1 MB", panel.QuotaText);
        // The version that is not the head holds "level 1", which the restore writes back over the
        // local "level 2".
        await panel.Versions.Single(v => !v.IsHead).RestoreCommand.Execute();
        Assert.Equal("level 1", File.ReadAllText(save));
        // Turning sync off must make the app and folder ineligible; it is then turned back on for
        // the second machine.
        panel.SyncEnabledOnThisMachine = false;
        Assert.False(sync.IsEligible(app, dir));
        panel.SyncEnabledOnThisMachine = true;

        // Another machine (its own sync state) with other saves: the conflict dialog asks, keep cloud wins.
        string other = Path.Combine(Scratch, "cloud-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(other, "saves"));
        File.WriteAllText(Path.Combine(other, "saves/progress.txt"), "level 9");
        // Shares the API client and session but keeps its own local state under other/state, so it
        // has no record of the first machine's syncs and its "level 9" conflicts with the cloud.
        var machine2 = new CloudSaveSyncService(services.GetRequiredService<ICloudSaveApiClient>(),
            new CloudSaveLocalStateService(Path.Combine(other, "state")), new SavePathResolver(), session);
        // Not awaited: the sync stays pending on the conflict dialog until a choice is made.
        var down = machine2.SyncDownBeforeLaunchAsync(app, other, c => CloudSaveConflictDialog.ShowAsync(owner, c));
        Assert.True(await StandIn.Until(() => backend.Opened<CloudSaveConflictDialog>().Any(d => d.IsVisible)));
        await ((CloudSaveConflictDialogViewModel)backend.Opened<CloudSaveConflictDialog>().Single().DataContext!).UseCloudCommand.Execute();
        Assert.True(await StandIn.Until(() => down.IsCompleted));
        Assert.Equal(CloudSaveSyncOutcome.Synced, (await down).Outcome);
        // Keeping the cloud copy replaces the local "level 9" with "level 1", the first machine's
        // restored content.
        Assert.Equal("level 1", File.ReadAllText(Path.Combine(other, "saves/progress.txt")));
        owner.Close();
    }
}
