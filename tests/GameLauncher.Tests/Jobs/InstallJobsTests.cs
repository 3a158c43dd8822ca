/*
 * Runs the launcher's real install classes end to end. A DownloadManager fetches a build that a
 * LoopbackBuildServer publishes into a temp folder, and repeating the same call after a file is
 * deleted works as a repair. InstallWindowViewModel is driven with DispatchProxy stubs for its
 * services. Saved download state is written to disk, and the process-wide DownloadStateManager
 * singleton is pointed at it through reflection, so the downloads page can be checked as it reads
 * and clears that state. WaitUntil polls for the asynchronous state changes these steps depend on.
 */
using System.Reactive.Linq;
using System.Reflection;
using GameLauncher.API.Models.AppModel;
using GameLauncher.Models.App;
using GameLauncher.Models.App.Interfaces;
using GameLauncher.Models.Downloads;
using GameLauncher.Services.App;
using GameLauncher.Services.Dialog;
using GameLauncher.Services.Download;
using GameLauncher.Services.Monitor;
using GameLauncher.Tests.Core;
using GameLauncher.Tests.Foundation;
using GameLauncher.ViewModels.Downloads;
using GameLauncher.ViewModels.Windows;
using GameLauncherCore.DownloadMonitor.Services;
using Microsoft.Extensions.Logging.Abstractions;

namespace GameLauncher.Tests.Jobs;

/// <summary>Install, downloads page, update/repair, through the launcher's own classes.</summary>
[Collection("Foundation")]
public class InstallJobsTests
{
    /// <summary>
    /// Calls condition every 10 ms, up to 1500 times (about 15 s plus the time condition itself
    /// takes), and returns at the first true; if it never holds, the test fails.
    /// </summary>
    private static async Task WaitUntil(Func<bool> condition)
    {
        for (int i = 0; i < 1500; i++)
        {
            if (condition()) return;
            await Task.Delay(10);
        }
        Assert.Fail("condition not reached");
    }

    [Fact]
    public async Task FinishedDownloadIsSeenAsAnInstallOfItsBuildAndARepairRestoresADeletedFile()
    {
        using var server = new LoopbackBuildServer();
        // The checkpoint path is built by appending to dir, so it lands in a sibling folder (for
        // example job-instAB12.cache/c.json beside job-instAB12), not inside the install folder.
        string dir = Directory.CreateTempSubdirectory("job-inst").FullName, checkpoint = dir + ".cache/c.json";
        var build = server.Publish("1.0.0.101", ("bin/run.sh", "#!/bin/sh\n"u8.ToArray()), ("data/readme.txt", "Star Hopper"u8.ToArray()));
        var manager = new DownloadManager(_ => { });
        await manager.StartDownloadFromVersionInfoAsync("1", "Star Hopper", dir, build, checkpoint);

        // After the first download the folder must count as an installation, and the build id read
        // back must be 101, the last part of the published version 1.0.0.101.
        Assert.True(new AppInfo().IsValidGameInstallation(dir));
        Assert.Equal(101, InstalledVersionReader.GetInstalledBuild(dir).BuildId);

        File.Delete(Path.Combine(dir, "data/readme.txt"));
        // Same build, folder and checkpoint again: exactly one file is expected to be fetched, the
        // deleted readme, so the untouched bin/run.sh is not downloaded a second time.
        var repair = await manager.StartDownloadFromVersionInfoAsync("1", "Star Hopper", dir, build, checkpoint);
        Assert.Equal(1, repair.FilesDownloaded);
        Assert.Equal("Star Hopper", File.ReadAllText(Path.Combine(dir, "data/readme.txt")));
    }

    [Fact]
    public async Task InstallWindowWithNoBuildStaysNotReadyAfterTheFolderChanges()
    {
        // The override is process-wide; it stays in force for every caller until it is set back to
        // null at the end of this test.
        GameLauncher.Models.Patcher.LauncherSettings.SetOverride("MainAppSubdirectoryName", "Games");
        var app = new AppInfo { App = new AppDto { Id = 1, Title = "Star Hopper" } };
        // Only HasRequiredDiskSpace gets an answer (true); every other call on this stub returns
        // null or the default value of its return type.
        var install = Stub<IAppInstallationService>(m => m.Name == nameof(IAppInstallationService.HasRequiredDiskSpace) ? true : null);
        var vm = new InstallWindowViewModel(app, new AppEnvironmentDto { Id = 11, Name = "Production" }, Array.Empty<string>(), Stub<IAppLibraryManager>(_ => null), install, Stub<IDialogService>(_ => null));
        // The view model settles into NoBuild asynchronously after construction, so the test waits
        // for it before changing the folder.
        await WaitUntil(() => vm.CurrentState == InstallState.NoBuild);

        // A new, empty folder must leave the state at NoBuild and the install button disabled.
        await vm.HandleChangeLocationAsync(Directory.CreateTempSubdirectory("job-folder").FullName);

        Assert.Equal(InstallState.NoBuild, vm.CurrentState);
        Assert.False(vm.InstallButtonEnabled);
        GameLauncher.Models.Patcher.LauncherSettings.SetOverride("MainAppSubdirectoryName", null);
    }

    [Fact]
    public async Task DownloadsPageShowsTheRestoredQueueAndHistoryAndItsCommandsClearThem()
    {
        FoundationFixture.UseLauncherId(9410);
        // The manager is one per process: whatever ran before, start from an empty queue and history, and
        // let Initialize make its state file for this launcher (its path is fixed when it is made).
        DownloadStateManager.Instance.GetQueueItems().ToList().ForEach(i => DownloadStateManager.Instance.RemoveFromQueue(i.Id));
        DownloadStateManager.Instance.ClearHistory();
        // GetField needs the exact private field name; if the field were renamed it would return
        // null and the null-forgiving call would throw NullReferenceException.
        typeof(DownloadStateManager).GetField("_persistenceService", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.SetValue(DownloadStateManager.Instance, null);
        AppInfo Game(long id) => new() { App = new AppDto { Id = id, Title = "Game " + id } };
        // This instance writes the state file that Initialize later reads, and is used again at
        // the end to read back what the page's commands saved.
        var persistence = new DownloadPersistenceService(NullLogger<DownloadPersistenceService>.Instance);
        // One completed history entry for game 1 and one queued entry for game 2 on environment
        // 21, so each list should come back with exactly one item.
        await persistence.SaveStateAsync(new DownloadStateData
        {
            HistoryItems = [new DownloadQueueItem { GameInfo = Game(1), State = DownloadState.Completed }],
            QueueItems = [new DownloadQueueItem { GameInfo = Game(2), Environment = new AppEnvironmentDto { Id = 21, Name = "Production" } }]
        });
        // Sets the static App.ServiceProvider through reflection to a container with no
        // registrations.
        typeof(GameLauncher.App).GetProperty(nameof(GameLauncher.App.ServiceProvider))!.SetValue(null, Microsoft.Extensions.DependencyInjection.ServiceCollectionContainerBuilderExtensions.BuildServiceProvider(new Microsoft.Extensions.DependencyInjection.ServiceCollection()));
        var states = DownloadStateManager.Instance;
        // A start test may have made the singleton's state file service for another launcher; this one reads 9410's.
        typeof(DownloadStateManager).GetField("_persistenceService", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(states, null);
        // Initialize loads the saved state asynchronously, so the following wait checks that both
        // lists have been filled.
        states.Initialize(new DownloadMonitorService(), null!);
        await WaitUntil(() => states.GetHistory().Count == 1 && states.GetQueueItems().Count == 1);

        var page = new DownloadsPageViewModel { QueueCount = 1 };
        Assert.Equal(2, Assert.Single(page.QueueItems).GameInfo.App.Id);
        // Both commands are observables awaited to completion, so the singleton's lists and the
        // saved file are checked only after they finish.
        await page.RemoveQueueItemCommand.Execute(page.QueueItems[0]);
        await page.ClearHistoryCommand.Execute();

        Assert.Empty(states.GetQueueItems());
        Assert.Empty(states.GetHistory());
        // Reading the file again proves the removals were written to disk and not only applied in
        // memory.
        var saved = await persistence.LoadStateAsync();
        Assert.Empty(saved!.HistoryItems!);
        Assert.Empty(saved.QueueItems!);
    }

    /// <summary>An interface whose calls are answered by <paramref name="answer"/> (null = default).</summary>
    private static T Stub<T>(Func<MethodInfo, object?> answer) where T : class
    {
        // DispatchProxy.Create returns an object that implements T and sends every call to
        // StubProxy.Invoke; the answer function is set afterwards on that same object.
        var proxy = DispatchProxy.Create<T, StubProxy>();
        ((StubProxy)(object)proxy).Answer = answer;
        return proxy;
    }

    public class StubProxy : DispatchProxy
    {
        public Func<MethodInfo, object?> Answer = _ => null;

        /// <summary>
        /// A null answer becomes the default of a value-type return (false for bool, 0 for int),
        /// and null for void and reference types, including Task. Example: HasRequiredDiskSpace
        /// returns boxed true; any other bool method returns false.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args) =>
            Answer(method!) ?? (method!.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null);
    }
}
