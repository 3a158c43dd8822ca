/*
 * Contract for launching games and tracking their processes per game id. LaunchGameAsync takes the
 * environment, the executable and its arguments. It returns an AppLaunchResult and can call back
 * with the Process when the game starts and again when it exits. Monitored processes can be looked
 * up by game, by executable path plus arguments, or by main versus secondary executable. They can
 * also be counted, and stopped or killed one at a time or all together.
 */
using System.Diagnostics;
using GameLauncher.Models.App;

namespace GameLauncher.Services.App;

public interface IAppExecutionService
{
    Task<AppLaunchResult> LaunchGameAsync(AppInfo gameInfo, AppEnvironmentDto currentEnvironment, string executable, string launchArgs, bool isSecondaryExecutable = false, Action<Process>? onGameStarted = null, Action? onGameExited = null);

    bool IsProcessRunning(string processName, string? executableFullPath = null);
    Process? GetMonitoredProcess(long gameId);
    Process? GetMonitoredProcessByExecutable(long gameId, string executablePath, string? launchArgs = null);
    bool IsExecutableRunning(long gameId, string executablePath, string? launchArgs = null);
    bool IsExecutableRunning(long gameId, bool isSecondaryExecutable);
    void StopMonitoring(long gameId);
    void StopMonitoringExecutable(long gameId, string executablePath, string? launchArgs = null);
    bool IsAnyGameRunning();

    int GetRunningInstanceCount(long gameId, bool isSecondaryExecutable);
    List<Process> GetAllMonitoredProcesses(long gameId, bool isSecondaryExecutable);

    void StopMonitoringProcess(long gameId, int processId);
    void KillAllMonitoredProcesses();
}
