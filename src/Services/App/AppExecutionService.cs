/*
 * Launches app executables, tracks the processes it started, and reacts when they exit.
 * LaunchGameAsync checks the file and applies the per-platform instance rules. It then starts the
 * process, asking for elevation when the executable needs it or when access is denied. The new
 * process is recorded in a table keyed by app id and process id, the last-played date is saved,
 * and Discord presence is set. Each recorded process gets a two-second polling timer; once the
 * process has exited, the timer removes the entry, posts the exit callback to the UI thread and
 * sets presence to idle when nothing else is running. The query and stop methods read or trim the
 * same table under one shared lock, matching entries by full path and normalized arguments.
 */
using Avalonia.Threading;
using GameLauncher.API.Models.AppModel;
using GameLauncher.Models.App;
using GameLauncher.Models.App.Interfaces;
using GameLauncher.Models.Discord;
using GameLauncher.Models.Security;
using GameLauncher.Services.Discord;
using GameLauncher.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace GameLauncher.Services.App
{
    using App = global::GameLauncher.App;

    public class AppExecutionService : IAppExecutionService
    {
        /// <summary>
        /// The outer key is the app id and the inner key is the OS process id. An app's inner map
        /// is created on its first tracked launch, and the outer entry is removed once the inner
        /// map empties. So an app with no tracked process is absent from the table rather than
        /// mapped to an empty map.
        /// </summary>
        private readonly Dictionary<long, Dictionary<int, AppProcessInfo>> _monitoredProcesses = new();
        /// <summary>
        /// Every method that reads or changes the process table takes this lock. Launch calls and
        /// timer callbacks on pool threads can reach the table at the same time.
        /// </summary>
        private readonly object _lockObject = new();
        /// <summary>
        /// When null, UpdateDiscordPresenceForGame does nothing and OnMonitorCallback skips the
        /// switch to idle presence.
        /// </summary>
        private readonly IDiscordPresenceManager? _presenceManager;
        /// <summary>
        /// When null, LastPlayedDate is still updated but not saved.
        /// </summary>
        private readonly IAppLibraryManager? _libraryManager;
        /// <summary>
        /// Created only on Windows; elsewhere it stays null, and the ?. calls skip assigning
        /// processes to it.
        /// </summary>
        private readonly WindowsJobObject? _jobObject;

        public AppExecutionService(IDiscordPresenceManager? presenceManager = null, IAppLibraryManager? libraryManager = null)
        {
            _presenceManager = presenceManager;
            _libraryManager = libraryManager;

            // Initialize job object on Windows
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                _jobObject = new WindowsJobObject();
            }
        }

        /// <summary>
        /// The method has no await, so it runs to completion on the caller's thread and returns an
        /// already finished task. Failures come back as AppLaunchResult.Failed with a reason rather
        /// than as exceptions, because every exception from the start step is caught below.
        /// </summary>
        public async Task<AppLaunchResult> LaunchGameAsync(
            AppInfo gameInfo,
            AppEnvironmentDto currentEnvironment,
            string executable,
            string launchArgs,
            bool isSecondaryExecutable = false,
            Action<Process>? onGameStarted = null,
            Action? onGameExited = null)
        {
            // Verify file exists
            if (!File.Exists(executable))
            {
                App.LogErrorToFile($"GameExecutionService.LaunchGameAsync(): Executable not found - {executable}");
                return AppLaunchResult.Failed(LaunchFailureReason.ExecutableNotFound, $"Executable not found: {Path.GetFileName(executable)}");
            }

            // GetProcessesByName expects the name without its extension; for example,
            // Games/foo.exe gives foo.
            string processName = Path.GetFileNameWithoutExtension(executable);
            // This check looks at every process on the machine, not just tracked ones, so a copy
            // started outside the launcher also counts as already running.
            if (IsProcessRunning(processName, executable))
            {
                var platformSettings = gameInfo.GetPlatformSettings(currentEnvironment);
                
                // Primary and secondary executables each have their own multiple-execution switch
                // and their own instance limit.
                bool canLaunchMultiple = isSecondaryExecutable ? 
                    platformSettings.EnableSecondaryMultipleExecutions : 
                    platformSettings.EnableMultipleExecutions;

                if (canLaunchMultiple)
                {
                    int maxInstances = isSecondaryExecutable ? 
                        platformSettings.SecondaryMaxSimultaneousExecutions : 
                        platformSettings.MaxSimultaneousExecutions;

                    // Unlike the system-wide check above, this count includes only live processes
                    // this service launched and still tracks. A copy started elsewhere can lead
                    // into this branch yet count as 0 here.
                    int currentInstances = GetRunningInstanceCount(gameInfo.App.Id, isSecondaryExecutable);
                    // A limit of -1 is read as a cap of 100. For example, with a limit of 3 and
                    // three tracked live instances, 3 >= 3 and the launch is refused.
                    int effectiveMax = maxInstances == -1 ? 100 : maxInstances;

                    if (currentInstances >= effectiveMax)
                    {
                        App.LogErrorToFile($"GameExecutionService.LaunchGameAsync(): Max instances reached ({currentInstances}/{effectiveMax}) for '{gameInfo.App.Title}'");
                        return AppLaunchResult.Failed(LaunchFailureReason.MaxInstancesReached, $"Max instances reached ({currentInstances}/{effectiveMax})");
                    }

                    // This goes to the error log although it is not a failure; the count shown
                    // includes the instance about to start.
                    App.LogErrorToFile($"GameExecutionService.LaunchGameAsync(): Multiple execution allowed ({currentInstances + 1}/{effectiveMax}) for '{gameInfo.App.Title}'");
                }
                else if (!(platformSettings.EnableSecondaryExecutable && platformSettings.AllowSimultaneousExecution))
                {
                    // Reached when multiple runs are switched off. The launch still goes ahead
                    // only when a secondary executable is enabled and simultaneous execution is
                    // allowed; otherwise it is refused here.
                    App.LogErrorToFile($"GameExecutionService.LaunchGameAsync(): Simultaneous execution not allowed for '{gameInfo.App.Title}'");
                    return AppLaunchResult.Failed(LaunchFailureReason.SimultaneousExecutionNotAllowed, "Game is already running");
                }
            }

            try
            {
                // Downloaded files carry no unix mode, so the game's executable gets its execute bits here.
                if (!OperatingSystem.IsWindows())
                    File.SetUnixFileMode(executable, File.GetUnixFileMode(executable) | UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute);
                // UseShellExecute must be true for the runas verb set below to take effect. The
                // working directory is the executable's own folder, so relative paths inside the
                // game resolve there.
                var startInfo = new ProcessStartInfo(executable)
                {
                    WorkingDirectory = Path.GetDirectoryName(executable),
                    Arguments = launchArgs,
                    UseShellExecute = true
                };

                // Check if we need elevation
                bool needsElevation = AdminPermissionManager.ExecutableRequiresAdminPrivileges(executable);
                // Elevation is requested only when the executable needs admin rights and the
                // launcher is not already running as administrator.
                bool isCurrentlyElevated = AdminPermissionManager.IsRunningAsAdministrator();

                if (needsElevation && !isCurrentlyElevated)
                {
                    App.LogErrorToFile($"GameExecutionService.LaunchGameAsync(): Requesting UAC elevation for '{gameInfo.App.Title}'");
                    startInfo.Verb = "runas";
                }

                // With shell execute, Process.Start can return null when no new process is
                // created; that case is reported as ProcessStartFailed.
                var process = Process.Start(startInfo);

                if (process == null)
                {
                    App.LogErrorToFile($"GameExecutionService.LaunchGameAsync(): Failed to start process for '{gameInfo.App.Title}'");
                    return AppLaunchResult.Failed(LaunchFailureReason.ProcessStartFailed, "Failed to start process");
                }

                // Add to job object for termination tracking
                _jobObject?.AssignProcess(process);

                // Track the process
                lock (_lockObject)
                {
                    // The path is stored in full form and the constructor normalizes the
                    // arguments, so later MatchesExecutable lookups compare like with like.
                    var processInfo = new AppProcessInfo(process, gameInfo.App.Id, gameInfo.App.Title, NormalizeExecutablePath(executable), launchArgs, isSecondaryExecutable)
                    {
                        OnExitCallback = onGameExited
                    };

                    // Creates the app's inner map for its first tracked process.
                    if (!_monitoredProcesses.ContainsKey(gameInfo.App.Id))
                    {
                        _monitoredProcesses[gameInfo.App.Id] = new Dictionary<int, AppProcessInfo>();
                    }

                    // Keyed by process id, so several instances of the same app sit side by side
                    // under one app id.
                    _monitoredProcesses[gameInfo.App.Id][process.Id] = processInfo;
                    // The timer starts only after the entry is in the table, so its first tick,
                    // two seconds later, finds the entry it has to remove.
                    StartProcessMonitoring(processInfo);
                }

                // LastPlayedDate is stamped in local time and saved at once through the library
                // manager, if one was supplied.
                if (currentEnvironment != null)
                {
                    currentEnvironment.LastPlayedDate = DateTime.Now;
                    App.LogErrorToFile($"[AppExecutionService] Updated LastPlayedDate for environment '{currentEnvironment.Name}'");
                    _libraryManager?.SaveGamesInfo();
                }

                // Errors are caught inside this call, so a Discord problem never fails a launch
                // that has already started.
                UpdateDiscordPresenceForGame(gameInfo);

                // Invoke started callback
                onGameStarted?.Invoke(process);

                // Success means only that the process started; the method does not wait for the
                // game to initialize.
                return AppLaunchResult.Succeeded();
            }
            catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == 1223)
            {
                // Native error 1223 is handled as the user declining the UAC prompt. Nothing was
                // started, so nothing is tracked.
                App.LogErrorToFile($"GameExecutionService.LaunchGameAsync(): User cancelled UAC elevation for '{gameInfo.App.Title}'");
                return AppLaunchResult.Failed(LaunchFailureReason.UacCancelled, "UAC elevation was cancelled");
            }
            catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == 5)
            {
                // Native error 5 is handled as access denied. The launch is retried once, this
                // time always with the runas verb.
                App.LogErrorToFile($"GameExecutionService.LaunchGameAsync(): Access denied, retrying with elevation for '{gameInfo.App.Title}'");

                try
                {
                    var elevatedStartInfo = new ProcessStartInfo(executable)
                    {
                        WorkingDirectory = Path.GetDirectoryName(executable),
                        Arguments = launchArgs,
                        UseShellExecute = true,
                        Verb = "runas"
                    };

                    var process = Process.Start(elevatedStartInfo);

                    if (process == null)
                    {
                        App.LogErrorToFile($"GameExecutionService.LaunchGameAsync(): Failed to start elevated process for '{gameInfo.App.Title}'");
                        return AppLaunchResult.Failed(LaunchFailureReason.ElevationFailed, "Failed to start elevated process");
                    }

                    _jobObject?.AssignProcess(process);

                    // Same tracking steps as the normal path, except that the LastPlayedDate save
                    // and the presence update run while the lock is held.
                    lock (_lockObject)
                    {
                        var processInfo = new AppProcessInfo(process, gameInfo.App.Id, gameInfo.App.Title, NormalizeExecutablePath(executable), launchArgs, isSecondaryExecutable)
                        {
                            OnExitCallback = onGameExited
                        };

                        if (!_monitoredProcesses.ContainsKey(gameInfo.App.Id))
                        {
                            _monitoredProcesses[gameInfo.App.Id] = new Dictionary<int, AppProcessInfo>();
                        }

                        _monitoredProcesses[gameInfo.App.Id][process.Id] = processInfo;

                        // Update last played date for environment
                        if (currentEnvironment != null)
                        {
                            currentEnvironment.LastPlayedDate = DateTime.Now;
                            App.LogErrorToFile($"[AppExecutionService] Updated LastPlayedDate for environment '{currentEnvironment.Name}' (elevated)");
                            _libraryManager?.SaveGamesInfo();
                        }

                        UpdateDiscordPresenceForGame(gameInfo);
                        StartProcessMonitoring(processInfo);
                    }

                    onGameStarted?.Invoke(process);
                    return AppLaunchResult.Succeeded();
                }
                catch (Exception innerEx)
                {
                    // Any failure of the retry, a declined prompt included, is reported as
                    // ElevationFailed.
                    App.LogErrorToFile($"GameExecutionService.LaunchGameAsync(): Failed to launch with elevation - {innerEx.Message}");
                    return AppLaunchResult.Failed(LaunchFailureReason.ElevationFailed, $"Elevation failed: {innerEx.Message}");
                }
            }
            catch (Exception ex)
            {
                // Every other exception, such as a failed permission change on Unix or a start
                // error, maps to UnknownError carrying the exception message.
                App.LogErrorToFile($"GameExecutionService.LaunchGameAsync(): Error - {ex.Message}");
                return AppLaunchResult.Failed(LaunchFailureReason.UnknownError, ex.Message);
            }
        }

        /// <summary>
        /// Finds machine-wide processes by name. When a path is given, it keeps only those whose
        /// main module resolves to the same full path, compared case-insensitively. Any outer error
        /// returns false, so a failed check never blocks a launch.
        /// </summary>
        public bool IsProcessRunning(string processName, string? executableFullPath = null)
        {
            try
            {
                // Get processes by name
                Process[] processes = Process.GetProcessesByName(processName);

                // If no processes found with that name, game is not running
                if (processes.Length == 0)
                    return false;

                App.LogErrorToFile($"[GAME_EXEC] Found {processes.Length} process(es) with name '{processName}'");

                // If no executable path is provided, just use the process name check
                if (string.IsNullOrEmpty(executableFullPath))
                {
                    App.LogErrorToFile($"[GAME_EXEC] No executable path provided, returning true");
                    return true;
                }

                // Get the full path of the executable we're looking for
                string targetPath = Path.GetFullPath(executableFullPath);
                // GetFullPath on both sides turns relative or mixed-separator paths into
                // comparable absolute paths.
                bool foundMatch = false;

                // Check each process to see if it's running from the same executable path
                foreach (Process process in processes)
                {
                    try
                    {
                        // Reading MainModule can throw for processes the launcher cannot inspect
                        // or that exit during the loop. Such processes are skipped and can never
                        // count as a match.
                        string processPath = Path.GetFullPath(process.MainModule.FileName);
                        App.LogErrorToFile($"[GAME_EXEC] Comparing: '{processPath}' vs '{targetPath}'");

                        if (processPath.Equals(targetPath, StringComparison.OrdinalIgnoreCase))
                        {
                            App.LogErrorToFile($"[GAME_EXEC] Match found! Game is already running");
                            foundMatch = true;
                            break; // Exit loop once we find a matching process
                        }
                    }
                    catch
                    {
                        App.LogErrorToFile($"[GAME_EXEC] Could not access process module (Access denied or exited)");
                        // Rare access exceptions should not harm game launch code so we just ignore them
                    }
                }

                if (!foundMatch)
                {
                    App.LogErrorToFile($"[GAME_EXEC] No matching executable path found, game is NOT running");
                }

                return foundMatch;
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[GAME_EXEC] ERROR checking if process running: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Returns the first live tracked process of the app in dictionary order, whichever
        /// executable it came from, or null when none is live.
        /// </summary>
        public Process? GetMonitoredProcess(long gameId)
        {
            lock (_lockObject)
            {
                if (_monitoredProcesses.TryGetValue(gameId, out var processes))
                {
                    foreach (var processInfo in processes.Values)
                    {
                        if (!processInfo.Process.HasExited)
                            return processInfo.Process;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Like GetMonitoredProcess, but limited to entries matching the path and, when launchArgs
        /// is not null, the normalized arguments.
        /// </summary>
        public Process? GetMonitoredProcessByExecutable(long gameId, string executablePath, string? launchArgs = null)
        {
            lock (_lockObject)
            {
                if (_monitoredProcesses.TryGetValue(gameId, out var processes))
                {
                    foreach (var processInfo in processes.Values)
                    {
                        if (MatchesExecutable(processInfo, executablePath, launchArgs) && !processInfo.Process.HasExited)
                        {
                            return processInfo.Process;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Returns true at the first matching live process. An exception from HasExited on a
        /// matching entry ends the search and returns false.
        /// </summary>
        public bool IsExecutableRunning(long gameId, string executablePath, string? launchArgs = null)
        {
            lock (_lockObject)
            {
                if (_monitoredProcesses.TryGetValue(gameId, out var processes))
                {
                    foreach (var processInfo in processes.Values)
                    {
                        if (MatchesExecutable(processInfo, executablePath, launchArgs))
                        {
                            try
                            {
                                if (!processInfo.Process.HasExited)
                                    return true;
                            }
                            catch
                            {
                                return false;
                            }
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Matches on the primary or secondary role instead of the path, with the same rules:
        /// return true early, and treat an exception as false.
        /// </summary>
        public bool IsExecutableRunning(long gameId, bool isSecondaryExecutable)
        {
            lock (_lockObject)
            {
                if (!_monitoredProcesses.TryGetValue(gameId, out var processes))
                    return false;

                foreach (var processInfo in processes.Values)
                {
                    if (processInfo.IsSecondaryExecutable == isSecondaryExecutable)
                    {
                        try
                        {
                            if (!processInfo.Process.HasExited)
                                return true;
                        }
                        catch
                        {
                            return false;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Drops every tracked process of the app and disposes their timers. It does not kill the
        /// processes or post their exit callbacks, so no exit steps run for them from this service.
        /// </summary>
        public void StopMonitoring(long gameId)
        {
            App.LogErrorToFile($"[GAME_EXEC] StopMonitoring called for game ID: {gameId}");
            lock (_lockObject)
            {
                if (_monitoredProcesses.TryGetValue(gameId, out var processes))
                {
                    foreach (var processInfo in processes.Values)
                    {
                        // Disposing the timer stops further polls; a callback that is already
                        // running may still finish.
                        processInfo.MonitorTimer?.Dispose();
                    }
                    _monitoredProcesses.Remove(gameId);
                    App.LogErrorToFile($"[GAME_EXEC] Stopped monitoring all processes for game ID: {gameId}");
                }
            }
        }

        /// <summary>
        /// Removes only entries whose path, and arguments when given, match. Process ids are
        /// collected first because a Dictionary cannot be changed while it is being enumerated.
        /// </summary>
        public void StopMonitoringExecutable(long gameId, string executablePath, string? launchArgs = null)
        {
            App.LogErrorToFile($"[GAME_EXEC] StopMonitoringExecutable called for game ID: {gameId}, executable: {executablePath}");
            lock (_lockObject)
            {
                if (_monitoredProcesses.TryGetValue(gameId, out var processes))
                {
                    var processesToRemove = new List<int>();
                    foreach (var kvp in processes)
                    {
                        if (MatchesExecutable(kvp.Value, executablePath, launchArgs))
                        {
                            kvp.Value.MonitorTimer?.Dispose();
                            processesToRemove.Add(kvp.Key);
                        }
                    }
                    
                    foreach (var pid in processesToRemove)
                    {
                        processes.Remove(pid);
                    }
                    
                    if (processesToRemove.Count > 0)
                    {
                        App.LogErrorToFile($"[GAME_EXEC] Stopped monitoring executable: {executablePath} ({processesToRemove.Count} instance(s))");
                    }
                    
                    // Keeps the rule that an app id never maps to an empty inner map.
                    if (processes.Count == 0)
                    {
                        _monitoredProcesses.Remove(gameId);
                    }
                }
            }
        }

        /// <summary>
        /// Exceptions from HasExited are swallowed, so an entry that cannot be read counts as not
        /// running.
        /// </summary>
        public bool IsAnyGameRunning()
        {
            lock (_lockObject)
            {
                foreach (var processes in _monitoredProcesses.Values)
                {
                    foreach (var processInfo in processes.Values)
                    {
                        try
                        {
                            if (!processInfo.Process.HasExited)
                                return true;
                        }
                        catch { }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Used by the instance limit in LaunchGameAsync. It counts the live processes of one role;
        /// for example, two live primary processes and one secondary give 2 for false and 1 for
        /// true.
        /// </summary>
        public int GetRunningInstanceCount(long gameId, bool isSecondaryExecutable)
        {
            lock (_lockObject)
            {
                if (!_monitoredProcesses.TryGetValue(gameId, out var processes))
                    return 0;

                int count = 0;
                foreach (var processInfo in processes.Values)
                {
                    if (processInfo.IsSecondaryExecutable == isSecondaryExecutable)
                    {
                        try
                        {
                            if (!processInfo.Process.HasExited)
                                count++;
                        }
                        catch { }
                    }
                }

                return count;
            }
        }

        /// <summary>
        /// Returns a new list the caller can keep; the lock covers only the scan, not later use of
        /// the processes.
        /// </summary>
        public List<Process> GetAllMonitoredProcesses(long gameId, bool isSecondaryExecutable)
        {
            var processes = new List<Process>();

            lock (_lockObject)
            {
                if (!_monitoredProcesses.TryGetValue(gameId, out var monitoredProcesses))
                    return processes;

                foreach (var processInfo in monitoredProcesses.Values)
                {
                    if (processInfo.IsSecondaryExecutable == isSecondaryExecutable)
                    {
                        try
                        {
                            if (!processInfo.Process.HasExited)
                                processes.Add(processInfo.Process);
                        }
                        catch { }
                    }
                }
            }

            return processes;
        }

        /// <summary>
        /// Removes one process entry, disposes its timer and drops the app id once no process is
        /// left. Because the timer no longer polls, this method posts the exit callback itself, and
        /// only when the process has already exited. If the process is still running, no exit
        /// callback for it will come from this service.
        /// </summary>
        public void StopMonitoringProcess(long gameId, int processId)
        {
            App.LogErrorToFile($"[GAME_EXEC] StopMonitoringProcess called for game ID: {gameId}, PID: {processId}");
            lock (_lockObject)
            {
                if (_monitoredProcesses.TryGetValue(gameId, out var processes))
                {
                    if (processes.TryGetValue(processId, out var processInfo))
                    {
                        processInfo.MonitorTimer?.Dispose();
                        processes.Remove(processId);
                        
                        if (processes.Count == 0)
                        {
                            _monitoredProcesses.Remove(gameId);
                        }
                        
                        App.LogErrorToFile($"[GAME_EXEC] Stopped monitoring process PID: {processId}");
                        // A process closed from the launcher has exited too: its exit steps (cloud-save upload, session end) still run.
                        if (processInfo.Process.HasExited) Dispatcher.UIThread.Post(() => processInfo.OnExitCallback?.Invoke());
                    }
                }
            }
        }

        /// <summary>
        /// Kills every tracked process together with its child tree, then clears the whole table.
        /// Each timer is disposed before its process is killed. No exit callbacks are posted and
        /// presence is left unchanged.
        /// </summary>
        public void KillAllMonitoredProcesses()
        {
            App.LogErrorToFile($"[GAME_EXEC] KillAllMonitoredProcesses called - terminating all launched apps");
            lock (_lockObject)
            {
                foreach (var kvp in _monitoredProcesses)
                {
                    foreach (var processInfo in kvp.Value.Values)
                    {
                        processInfo.MonitorTimer?.Dispose();
                        try
                        {
                            if (!processInfo.Process.HasExited)
                            {
                                App.LogErrorToFile($"[GAME_EXEC] Killing process '{processInfo.GameTitle}' (PID: {processInfo.Process.Id}, Executable: {processInfo.ExecutablePath})");
                                // Use true to kill entire process tree (child processes too)
                                processInfo.Process.Kill(true);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Kill(true) can fail, for example when part of the tree cannot be
                            // reached. The fallback kills only the main process.
                            App.LogErrorToFile($"[GAME_EXEC] Failed to kill process PID {processInfo.Process.Id}: {ex.Message}");
                            // Fallback: try kill without killing tree
                            try
                            {
                                if (!processInfo.Process.HasExited)
                                    processInfo.Process.Kill();
                            }
                            catch (Exception innerEx)
                            {
                                App.LogErrorToFile($"[GAME_EXEC] Fallback kill also failed for PID {processInfo.Process.Id}: {innerEx.Message}");
                            }
                        }
                    }
                }
                // The table is cleared even when some kills failed, so any surviving process is no
                // longer tracked.
                _monitoredProcesses.Clear();
                App.LogErrorToFile($"[GAME_EXEC] All monitored processes terminated and cleared");
            }
        }

        /// <summary>
        /// Polls every two seconds, starting two seconds from now. The timer is stored on the entry
        /// so that every stop path can dispose it.
        /// </summary>
        private void StartProcessMonitoring(AppProcessInfo processInfo)
        {
            App.LogErrorToFile($"[GAME_EXEC] Starting process monitoring for '{processInfo.GameTitle}' (PID: {processInfo.Process.Id})");

            processInfo.MonitorTimer = new Timer(
                _ => OnMonitorCallback(processInfo),
                null,
                TimeSpan.FromSeconds(2),
                TimeSpan.FromSeconds(2));
        }

        /// <summary>
        /// Collapses runs of whitespace into single spaces and trims the ends, so "  -windowed
        /// -fps 60 " becomes "-windowed -fps 60". Null, empty or blank input gives an empty string,
        /// and quoting is not interpreted.
        /// </summary>
        private static string NormalizeLaunchArguments(string? launchArguments)
        {
            if (string.IsNullOrWhiteSpace(launchArguments))
            {
                return string.Empty;
            }

            // A null separator array makes Split break on every whitespace character.
            return string.Join(" ", launchArguments.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Stored paths pass through this at launch, so lookups compare absolute paths with
        /// absolute paths.
        /// </summary>
        private static string NormalizeExecutablePath(string executablePath) =>
            Path.GetFullPath(executablePath);

        /// <summary>
        /// Path and arguments are both compared case-insensitively. A null launchArgs matches any
        /// arguments, while an empty string matches only entries launched with blank arguments.
        /// </summary>
        private static bool MatchesExecutable(AppProcessInfo processInfo, string executablePath, string? launchArgs)
        {
            string normalizedExecutablePath = NormalizeExecutablePath(executablePath);
            if (!string.Equals(processInfo.ExecutablePath, normalizedExecutablePath, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (launchArgs == null)
            {
                return true;
            }

            string normalizedLaunchArgs = NormalizeLaunchArguments(launchArgs);
            return string.Equals(processInfo.LaunchArguments, normalizedLaunchArgs, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Runs on a thread-pool thread. A poll on a running process does nothing. Once the process
        /// has exited, the callback disposes its own timer, removes the entry, posts the exit
        /// callback to the UI thread and sets idle presence when no tracked process is left.
        /// </summary>
        private void OnMonitorCallback(AppProcessInfo processInfo)
        {
            try
            {
                if (processInfo.Process.HasExited)
                {
                    var runningTime = DateTime.Now - processInfo.StartTime;

                    App.LogErrorToFile($"[GAME_EXEC] Game '{processInfo.GameTitle}' executable '{processInfo.ExecutablePath}' has exited");
                    App.LogErrorToFile($"[GAME_EXEC] Exit code: {processInfo.Process.ExitCode}");
                    App.LogErrorToFile($"[GAME_EXEC] Running time: {runningTime.TotalMinutes:F2} minutes");

                    // Disposed first so that no further ticks are scheduled for this entry.
                    processInfo.MonitorTimer?.Dispose();

                    lock (_lockObject)
                    {
                        if (_monitoredProcesses.TryGetValue(processInfo.GameId, out var processes))
                        {
                            // Removed using the id of the exited Process. If a stop method already
                            // removed the entry, this does nothing.
                            processes.Remove(processInfo.Process.Id);
                            if (processes.Count == 0)
                            {
                                _monitoredProcesses.Remove(processInfo.GameId);
                            }
                        }
                    }

                    // Posted rather than called directly, so the callback runs on the UI thread
                    // and outside the lock.
                    Dispatcher.UIThread.Post(() => processInfo.OnExitCallback?.Invoke());

                    // IsAnyGameRunning takes the lock itself and is called after the lock above
                    // has been released.
                    if (!IsAnyGameRunning())
                    {
                        _presenceManager?.SetLauncherIdlePresence();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; the timer keeps polling unless it has already been
                // disposed.
                App.LogErrorToFile($"[GAME_EXEC] ERROR in monitor callback: {ex.Message}");
            }
        }

        /// <summary>
        /// Builds the presence from the app's id and title. A button and a party are added only
        /// when Discord integration is on and RPC settings exist. Without a presence manager this
        /// does nothing, and any error is logged rather than thrown.
        /// </summary>
        private void UpdateDiscordPresenceForGame(AppInfo gameInfo)
        {
            if (_presenceManager == null)
                return;

            try
            {
                var presence = new DiscordGamePresence(gameInfo.App.Id, gameInfo.App.Title);

                if ((gameInfo.App.IntegrationsSettings?.DiscordEnabled == true) &&
                    gameInfo.App.IntegrationsSettings.DiscordRPC != null)
                {
                    var discordSettings = gameInfo.App.IntegrationsSettings.DiscordRPC;

                    // Configure button if available
                    bool hasButtonConfigured = false;
                    // The button needs both a label and a URL; if either is blank, no button is
                    // set.
                    if (!string.IsNullOrWhiteSpace(discordSettings.ButtonLabel) &&
                        !string.IsNullOrWhiteSpace(discordSettings.ButtonUrl))
                    {
                        presence.ButtonLabel = discordSettings.ButtonLabel;
                        presence.ButtonUrl = discordSettings.ButtonUrl;
                        hasButtonConfigured = true;
                        App.LogErrorToFile($"[AppExecutionService]: Discord RPC Button configured - '{discordSettings.ButtonLabel}' -> '{discordSettings.ButtonUrl}'");
                    }

                    // Configure party if a button is present or party is explicitly enabled
                    if ((discordSettings.EnableParty || hasButtonConfigured) &&
                        !string.IsNullOrWhiteSpace(discordSettings.PartyIdFormat))
                    {
                        // A party is set when the party is enabled or a button was configured, and
                        // the id format is not blank; a blank generated id leaves the party off.
                        var partyId = GeneratePartyId(discordSettings.PartyIdFormat, gameInfo.App.Id);
                        if (!string.IsNullOrWhiteSpace(partyId))
                        {
                            presence.PartyId = partyId;
                            presence.PartySize = 1;
                            // A PartyMaxSize of zero or less falls back to 4; for example, 0 gives
                            // 1/4 and 8 gives 1/8.
                            presence.PartyMax = discordSettings.PartyMaxSize > 0 ? discordSettings.PartyMaxSize : 4;
                            // Discord requires a secret for joining - use the party ID as the secret
                            presence.JoinSecret = partyId;
                            App.LogErrorToFile($"[AppExecutionService]: Discord RPC Party configured - ID: '{partyId}', Size: 1/{presence.PartyMax}");
                        }
                    }
                }
                _presenceManager.SetGamePresence(presence);
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"AppExecutionService.UpdateDiscordPresenceForGame(): Error - {ex.Message}");
            }
        }

        /// <summary>
        /// Replaces {appId}, {userId} (the OS user name) and {timestamp} (Unix seconds, UTC) in the
        /// format, matching case-sensitively. For example, "lobby-{appId}-{userId}" for app 42 and
        /// user "player" gives "lobby-42-player". Other text, including unknown placeholders, is
        /// kept as it is.
        /// </summary>
        private string GeneratePartyId(string format, long appId)
        {
            if (string.IsNullOrWhiteSpace(format))
                return string.Empty;

            try
            {
                var timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

                var partyId = format
                    .Replace("{appId}", appId.ToString())
                    .Replace("{userId}", Environment.UserName)
                    .Replace("{timestamp}", timestamp.ToString());

                return partyId;
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"AppExecutionService.GeneratePartyId(): Error - {ex.Message}");
                return string.Empty;
            }
        }

        /// <summary>
        /// One tracked launch: the process, its polling timer and exit callback, and the normalized
        /// path and arguments that the matching lookups compare against.
        /// </summary>
        private class AppProcessInfo
        {
            public Process Process { get; set; }
            public Timer? MonitorTimer { get; set; }
            public Action? OnExitCallback { get; set; }
            public DateTime StartTime { get; set; }
            public long GameId { get; set; }
            public string GameTitle { get; set; }
            public string ExecutablePath { get; set; }
            public string LaunchArguments { get; set; }
            public bool IsSecondaryExecutable { get; set; }

            public AppProcessInfo(Process process, long gameId, string gameTitle, string executablePath, string launchArguments, bool isSecondaryExecutable)
            {
                Process = process;
                GameId = gameId;
                GameTitle = gameTitle;
                ExecutablePath = executablePath;
                // The arguments are normalized here, while the caller normalizes the path before
                // construction.
                LaunchArguments = NormalizeLaunchArguments(launchArguments);
                IsSecondaryExecutable = isSecondaryExecutable;
                // Local time when the record was created, used only for the running time logged on
                // exit.
                StartTime = DateTime.Now;
            }
        }
    }
}
