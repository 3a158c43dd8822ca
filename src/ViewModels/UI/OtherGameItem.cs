/*
 * Backs one entry in the optimized-mode list of other games. It starts instances of a single game
 * in the chosen environment through the execution service, closes all of them, and shows how many
 * are running. Both launch commands go through LaunchGameInstanceAsync, which builds the
 * executable path and arguments and hands them to the service. The service's start and exit
 * callbacks queue UpdateRunningState on the UI thread, and that method recomputes the running
 * count, status texts and CanLaunchAnother. The parent view model supplies the failure text and
 * the error interaction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia.Threading;
using GameLauncher.API.Models.AppModel;
using GameLauncher.Helpers;
using GameLauncher.Localization;
using GameLauncher.Models.App;
using GameLauncher.Services.App;
using GameLauncher.Services.Analytics;
using ReactiveUI;

namespace GameLauncher.ViewModels.UI;
using App = global::GameLauncher.App;

/// <summary>
/// Represents a game item in the OtherGames (Optimized Mode) tab.
/// Handles launching individual instances of one game and tracking them.
/// </summary>
public class OtherGameItem : ReactiveObject
{
    /// <summary>
    /// Used only when a launch fails, for LaunchFailedText and the ShowError interaction.
    /// </summary>
    private readonly OptimizedModeViewModel _parentVM;
    private readonly IAppExecutionService _executionService;

    public AppInfo GameInfo { get; }
    public string GameTitle { get; }
    public List<AppEnvironmentDto> InstalledEnvironments { get; }

    /// <summary>
    /// True only when two or more environments are installed.
    /// </summary>
    public bool HasMultipleEnvironments => InstalledEnvironments.Count > 1;

    /// <summary>
    /// Starts as the first installed environment, or null if the list is empty. Both launch
    /// commands return early while it is null.
    /// </summary>
    private AppEnvironmentDto _selectedEnvironment;

    public AppEnvironmentDto SelectedEnvironment
    {
        get => _selectedEnvironment;
        set => this.RaiseAndSetIfChanged(ref _selectedEnvironment, value);
    }

    /// <summary>
    /// Both launch commands return early while this is true, so a click that lands during a launch
    /// is ignored, even across the two commands.
    /// </summary>
    private bool _isLaunching;

    public bool IsLaunching
    {
        get => _isLaunching;
        set => this.RaiseAndSetIfChanged(ref _isLaunching, value);
    }

    private bool _isClosing;

    public bool IsClosing
    {
        get => _isClosing;
        set => this.RaiseAndSetIfChanged(ref _isClosing, value);
    }

    private bool _isRunning;

    public bool IsRunning
    {
        get => _isRunning;
        set => this.RaiseAndSetIfChanged(ref _isRunning, value);
    }

    private int _runningInstanceCount;

    public int RunningInstanceCount
    {
        get => _runningInstanceCount;
        set => this.RaiseAndSetIfChanged(ref _runningInstanceCount, value);
    }

    private string _runningText = "";

    public string RunningText
    {
        get => _runningText;
        set => this.RaiseAndSetIfChanged(ref _runningText, value);
    }

    private bool _canLaunchAnother;

    public bool CanLaunchAnother
    {
        get => _canLaunchAnother;
        set => this.RaiseAndSetIfChanged(ref _canLaunchAnother, value);
    }

    private string _launchButtonText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_OtherGames_Launch);

    public string LaunchButtonText
    {
        get => _launchButtonText;
        set => this.RaiseAndSetIfChanged(ref _launchButtonText, value);
    }

    private string _launchAnotherText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_OtherGames_LaunchAnother);

    public string LaunchAnotherText
    {
        get => _launchAnotherText;
        set => this.RaiseAndSetIfChanged(ref _launchAnotherText, value);
    }

    private string _closeAllText = "";

    public string CloseAllText
    {
        get => _closeAllText;
        set => this.RaiseAndSetIfChanged(ref _closeAllText, value);
    }

    public ICommand LaunchCommand { get; }
    public ICommand LaunchAnotherCommand { get; }
    public ICommand CloseAllCommand { get; }

    /// <summary>
    /// Throws ArgumentNullException for any null argument. An empty environment list is accepted
    /// and leaves SelectedEnvironment null.
    /// </summary>
    public OtherGameItem(AppInfo gameInfo, List<AppEnvironmentDto> installedEnvironments, OptimizedModeViewModel parentVM, IAppExecutionService executionService)
    {
        GameInfo = gameInfo ?? throw new ArgumentNullException(nameof(gameInfo));
        InstalledEnvironments = installedEnvironments ?? throw new ArgumentNullException(nameof(installedEnvironments));
        _parentVM = parentVM ?? throw new ArgumentNullException(nameof(parentVM));
        _executionService = executionService ?? throw new ArgumentNullException(nameof(executionService));

        GameTitle = gameInfo.App.Title;
        SelectedEnvironment = installedEnvironments.FirstOrDefault();

        // Each command runs its method as a task. Cancelling the command passes cancellation
        // through the token to the Task.Delay calls.
        LaunchCommand = ReactiveCommand.CreateFromTask(LaunchAsync);
        LaunchAnotherCommand = ReactiveCommand.CreateFromTask(LaunchAnotherAsync);
        CloseAllCommand = ReactiveCommand.CreateFromTask(CloseAllAsync);
    }

    /// <summary>
    /// Asks the service how many instances of this game id are running, passing false unchanged,
    /// then derives every running-related property from that one count. It is called from the
    /// launch callbacks, after a successful launch, and from RefreshLocalization.
    /// </summary>
    public void UpdateRunningState()
    {
        var gameId = GameInfo.App.Id;
        var instanceCount = _executionService.GetRunningInstanceCount(gameId, false);

        RunningInstanceCount = instanceCount;
        IsRunning = instanceCount > 0;

        if (IsRunning)
        {
            RunningText = string.Format(
                DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_OtherGames_Running),
                instanceCount);
            // While CloseAllAsync is running, its "closing" label stays in place instead of being
            // replaced with the count.
            if (!IsClosing)
            {
                CloseAllText = string.Format(
                    DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_OtherGames_CloseAll),
                    instanceCount);
            }
        }
        else
        {
            RunningText = "";
            CloseAllText = "";
            // With nothing running, the closing state ends here even if CloseAllAsync has not yet
            // reached its finally block.
            IsClosing = false;
        }

        // CanLaunchAnother: game must support multiple executions AND be within the max instance limit
        AppPlatformConfiguration platformSettings = GameInfo.GetPlatformSettings(SelectedEnvironment);
        // A maximum of -1 is treated as a cap of 100. For example, max -1 with 3 running gives
        // limit 100, so another launch is allowed, while max 2 with 2 running gives false. The
        // first instance is started by LaunchCommand, because this requires IsRunning.
        if (platformSettings.EnableMultipleExecutions && IsRunning)
        {
            int max = platformSettings.MaxSimultaneousExecutions;
            int limit = (max == -1) ? 100 : max;
            CanLaunchAnother = instanceCount < limit;
        }
        else
        {
            CanLaunchAnother = false;
        }
    }

    private async Task LaunchAsync(CancellationToken ct)
    {
        // First-launch path: it records the click for analytics and then delegates to the shared
        // launch routine.
        if (IsLaunching || SelectedEnvironment == null) return;
        AnalyticsService.TrackUiClick(
            "action-app",
            "optimized-launch-other",
            "Launch Other Game (Optimized Mode)",
            null,
            GameInfo?.App?.Id);
        await LaunchGameInstanceAsync(ct);
    }

    private async Task LaunchAnotherAsync(CancellationToken ct)
    {
        // Also requires CanLaunchAnother, as last computed by UpdateRunningState.
        if (IsLaunching || SelectedEnvironment == null || !CanLaunchAnother) return;
        AnalyticsService.TrackUiClick(
            "action-app",
            "optimized-launch-another",
            "Launch Another (Optimized Mode)",
            null,
            GameInfo?.App?.Id);
        await LaunchGameInstanceAsync(ct);
    }

    /// <summary>
    /// Any exception is only logged. The finally block always clears IsLaunching and restores the
    /// button text, whether the launch succeeded, failed or threw.
    /// </summary>
    private async Task LaunchGameInstanceAsync(CancellationToken ct)
    {
        try
        {
            IsLaunching = true;
            LaunchButtonText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_OtherGames_Launching);

            AppPlatformConfiguration platformSettings = GameInfo.GetPlatformSettings(SelectedEnvironment);
            string ext = ExecutableExtensionHelper.Resolve(platformSettings.ExecutableExtension);
            // ExecutableName and the resolved extension are joined with no separator, then
            // combined with the selected environment's install folder.
            string exePath = System.IO.Path.Combine(
                GameInfo.GetFullInstallPathForEnvironment(SelectedEnvironment),
                platformSettings.ExecutableName + ext);

            string args = LaunchArgumentsHelper.BuildBaseLaunchArguments(
                GameInfo, platformSettings, false);

            App.LogErrorToFile($"[OtherGameItem] Launching '{GameTitle}' env='{SelectedEnvironment.Name}' exe='{exePath}'");

            // Post queues UpdateRunningState on the Avalonia UI thread, because it sets bound
            // properties and the service may call these callbacks from another thread.
            AppLaunchResult result = await _executionService.LaunchGameAsync(
                GameInfo,
                SelectedEnvironment,
                exePath,
                args,
                false,
                process =>
                {
                    App.LogErrorToFile($"[OtherGameItem] '{GameTitle}' started - PID: {process.Id}");
                    Dispatcher.UIThread.Post(UpdateRunningState);
                },
                () =>
                {
                    App.LogErrorToFile($"[OtherGameItem] '{GameTitle}' exited");
                    Dispatcher.UIThread.Post(UpdateRunningState);
                });

            if (!result.Success)
            {
                // Gives "<LaunchFailedText>: <error>" when the service reports a message,
                // otherwise the bare LaunchFailedText. The error is awaited through the parent's
                // interaction before the finally block runs.
                string msg = result.ErrorMessage != null
                    ? _parentVM.LaunchFailedText + ": " + result.ErrorMessage
                    : _parentVM.LaunchFailedText;
                await _parentVM.ShowError.Handle(msg);
            }
            else
            {
                // Brief delay so the process registers in monitoring before we re-evaluate
                await Task.Delay(500, ct);
                // If the token is cancelled during the delay, the delay throws, the catch block
                // logs it, and this refresh is skipped.
                UpdateRunningState();
            }
        }
        catch (Exception ex)
        {
            App.LogErrorToFile($"[OtherGameItem] Error launching '{GameTitle}': {ex.Message}");
        }
        finally
        {
            IsLaunching = false;
            LaunchButtonText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_OtherGames_Launch);
        }
    }

    private async Task CloseAllAsync(CancellationToken ct)
    {
        // Ignored while a close is already in progress or when the last refresh found nothing
        // running.
        if (IsClosing || !IsRunning) return;
        AnalyticsService.TrackUiClick(
            "action-app",
            "optimized-close-all",
            "Close All (Optimized Mode)",
            null,
            GameInfo?.App?.Id);

        try
        {
            IsClosing = true;
            CloseAllText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_OtherGames_Closing);

            long gameId = GameInfo.App.Id;
            // This list is a snapshot taken now, so instances started after this point are not
            // closed.
            List<Process> processes = _executionService.GetAllMonitoredProcesses(gameId, false);
            App.LogErrorToFile($"[OtherGameItem] Closing all {processes.Count} instances of '{GameTitle}'");

            // Runs on a worker thread so the blocking waits stay off the UI thread. Each process
            // is first asked to close its main window, or killed if that request cannot be sent.
            // If it has not exited within 3 seconds, its whole process tree is killed. Three
            // unresponsive processes can therefore take about 9 seconds. A failure on one process
            // is logged and the loop moves on to the others.
            await Task.Run(() =>
            {
                foreach (Process process in processes)
                {
                    try
                    {
                        if (!process.HasExited)
                        {
                            if (!process.CloseMainWindow())
                                process.Kill();

                            if (!process.WaitForExit(3000))
                                process.Kill(entireProcessTree: true);
                        }
                    }
                    catch (Exception ex)
                    {
                        App.LogErrorToFile($"[OtherGameItem] Error killing PID {process.Id}: {ex.Message}");
                    }
                }
            }, ct);

            // Each snapshot PID is removed from the service's monitoring once the closing loop has
            // finished.
            foreach (Process process in processes)
            {
                _executionService.StopMonitoringProcess(gameId, process.Id);
            }

            // A short pause before the finally block clears IsClosing. This method does not itself
            // call UpdateRunningState.
            await Task.Delay(100, ct);
        }
        catch (Exception ex)
        {
            App.LogErrorToFile($"[OtherGameItem] Error closing all instances of '{GameTitle}': {ex.Message}");
        }
        finally
        {
            IsClosing = false;
        }
    }

    /// <summary>
    /// Re-reads localized labels after a language change. The launch label is left alone during a
    /// launch, because that launch's finally block restores it. UpdateRunningState then rebuilds
    /// the running and close-all texts with the current count.
    /// </summary>
    public void RefreshLocalization()
    {
        if (!IsLaunching)
        {
            LaunchButtonText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_OtherGames_Launch);
        }
        LaunchAnotherText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_OtherGames_LaunchAnother);
        UpdateRunningState();
    }
}
