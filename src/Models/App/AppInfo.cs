using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics;
using Newtonsoft.Json;
using GameLauncher.API.Models.AppModel;
using GameLauncher.Models.Patcher;
using System.IO;
using GameLauncher;

namespace GameLauncher.Models.App
{
    using App = global::GameLauncher.App;
    /// <summary>
    /// Holds one app's saved record plus runtime state. Members marked [JsonIgnore] are not saved,
    /// so after loading they hold only their initializer or default values.
    /// </summary>
    public class AppInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // App details from API
        public AppDto App { get; set; } = new AppDto();

        // Installation status
        [JsonIgnore]
        public bool IsInstalledGlobally 
        { 
            // Derived from the environments. The empty setter lets callers and deserialization
            // assign a value without changing anything. InstallDate and LastPlayedDate work the
            // same way.
            get => App?.Environments?.Any(env => env.IsInstalled) ?? false;
            set { }
        }
        
        [JsonIgnore]
        public DateTime InstallDate 
        { 
            get
            {
                // Gives the earliest install date among installed environments. With none
                // installed, or no environments, it gives today's date.
                var installedEnvironments = App?.Environments?.Where(env => env.IsInstalled);
                if (installedEnvironments?.Any() == true)
                {
                    return installedEnvironments.Min(env => env.InstallDate);
                }
                return DateTime.Today;
            }
            set { }
        }
        
        [JsonIgnore]
        public DateTime LastPlayedDate 
        { 
            get
            {
                var environments = App?.Environments;
                if (environments?.Any() == true)
                {
                    // Takes the latest date across all environments, installed or not. An empty or
                    // null list gives today's date.
                    return environments.Max(env => env.LastPlayedDate);
                }
                return DateTime.Today;
            }
            set { }
        }

        // Download settings
        public bool AutomaticUpdates { get; set; } = true;

        // Platform detection and settings
        public AppPlatformConfiguration GetPlatformSettings(AppEnvironmentDto environment)
        {
            // Prefer environment-level override, fall back to app-level default.
            return environment?.PlatformsSettingsOverride?.Windows ?? App.PlatformsSettings.Windows;
        }

        // Installation paths (environment-specific)
        /// <summary>
        /// The default install directory for this app, under the launcher's apps subdirectory.
        /// See <see cref="LauncherConfig.MAINAPP_SUBDIRECTORY_NAME"/>.
        /// </summary>
        [JsonIgnore]
        public string DefaultInstallPath 
        { 
            // For app id 42 this is <Documents>\Launcher\<MAINAPP_SUBDIRECTORY_NAME>\42, with no
            // environment subfolder.
            get => global::System.IO.Path.Combine(
                global::System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify), 
                    "Launcher",
                    GameLauncher.Models.Patcher.LauncherConfig.MAINAPP_SUBDIRECTORY_NAME),
                App.Id.ToString());
        }

        /// <summary>
        /// Gets the install path for a specific environment
        /// </summary>
        public string GetInstallPathForEnvironment(AppEnvironmentDto environment)
        {
            // A null environment, an empty path, or the text "null" in any case all fall back to
            // DefaultInstallPath.
            if (environment == null)
            {
                return DefaultInstallPath;
            }

            // If environment has a custom install path, use it (could be to another drive)
            if (!string.IsNullOrEmpty(environment.InstallPath) && 
                !environment.InstallPath.Equals("null", StringComparison.OrdinalIgnoreCase))
            {
                return environment.InstallPath;
            }

            return DefaultInstallPath;
        }

        /// <summary>
        /// Gets the actual full install path for a specific environment (including the environment subdirectory)
        /// </summary>
        public string GetFullInstallPathForEnvironment(AppEnvironmentDto environment)
        {
            // Unlike GetInstallPathForEnvironment, the default case here adds the environment name
            // as a subfolder. A custom path is returned as stored, with no subfolder added.
            if (environment == null)
            {
                return DefaultInstallPath;
            }

            // If environment has a custom install path, use it as-is (could be to another drive)
            if (!string.IsNullOrEmpty(environment.InstallPath) && 
                !environment.InstallPath.Equals("null", StringComparison.OrdinalIgnoreCase))
            {
                return environment.InstallPath;
            }

            // Otherwise, use the environment name as a subfolder of the app folder
            var basePath = DefaultInstallPath; // Already ends with the app id
            // For app id 42 and environment "Beta" the result is ...\42\Beta. If the default path
            // already ends with the name, it is returned unchanged.
            var environmentFolderName = environment.Name;
            
            // Check if the base path already ends with the environment folder name to avoid duplication
            if (basePath.EndsWith(Path.DirectorySeparatorChar + environmentFolderName, StringComparison.OrdinalIgnoreCase) ||
                basePath.EndsWith(environmentFolderName, StringComparison.OrdinalIgnoreCase))
            {
                return basePath; // Path already includes the environment folder, don't add it again
            }
            
            return Path.Combine(basePath, environmentFolderName);
        }

        /// <summary>
        /// Finds an existing environment that is already using the specified path
        /// </summary>
        public AppEnvironmentDto GetEnvironmentUsingPath(string path, AppEnvironmentDto excludeEnvironment)
        {
            if (string.IsNullOrEmpty(path) || App?.Environments == null)
                return null;

            // Paths are made absolute and trailing separators are trimmed, so "D:\Games\" matches
            // "D:\Games". Case is ignored. Exceptions from GetFullPath reach the caller.
            var normalizedPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            
            foreach (var env in App.Environments)
            {
                // Environments are matched by Id, so the environment being edited never collides
                // with itself.
                if (excludeEnvironment != null && env.Id == excludeEnvironment.Id)
                    continue;
                    
                var envPath = GetFullInstallPathForEnvironment(env);
                if (!string.IsNullOrEmpty(envPath))
                {
                    var normalizedEnvPath = Path.GetFullPath(envPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    if (normalizedPath.Equals(normalizedEnvPath, StringComparison.OrdinalIgnoreCase))
                    {
                        // The first match in list order is returned.
                        return env;
                    }
                }
            }
            
            return null;
        }

        /// <summary>
        /// Sets the install path for a specific environment
        /// </summary>
        public void SetInstallPathForEnvironment(AppEnvironmentDto environment, string path)
        {
            // The path is stored exactly as given, with no normalization or existence check. A
            // null environment is ignored.
            if (environment != null)
            {
                environment.InstallPath = path;
            }
        }

        // Launch settings
        public string DefaultLanguage { get; set; } = "en_US";
        public string AdditionalLaunchArgs { get; set; } = "";
        public bool UseAdditionalLaunchArgs { get; set; }

        // UI State
        public bool IsFavorite { get; set; } = true;
        public int FavoriteOrder { get; set; }
        /// <summary>
        /// IDs of environments the user has unlocked via a tier subscription.
        /// </summary>
        [JsonProperty("UnlockedEnvironmentIds")]
        public List<long> UnlockedEnvironmentIds { get; set; } = new();
        /// <summary>
        /// Whether the current user may play this app. Drives the locked/unlock UI.
        /// </summary>
        [JsonIgnore]
        public bool IsEntitled { get; set; } = true;
        [JsonIgnore]
        public AppStatus CurrentStatus { get; set; }
        [JsonIgnore]
        public bool IsDownloading { get; set; }
        [JsonIgnore]
        public bool IsVerifying { get; set; }
        [JsonIgnore]
        public bool IsPlaying { get; set; }
        [JsonIgnore]
        public bool HasUpdateAvailable { get; set; }
        [JsonIgnore]
        public string StatusText { get; set; } = "";
        [JsonIgnore]
        public double OverallProgress { get; set; }
        [JsonIgnore]
        public bool IsSelected { get; set; }

        /// <summary>
        /// Checks if the given path is a protected system directory that should never be scanned for game installations
        /// </summary>
        public static bool IsProtectedPath(string path)
        {
            // A null or empty path counts as protected, so callers skip it.
            if (string.IsNullOrEmpty(path))
                return true;

            // Any exception while resolving the path makes it count as protected.
            try
            {
                var normalizedPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                var upperPath = normalizedPath.ToUpperInvariant();

                // Block root drive paths (C:, D:, etc.)
                if (normalizedPath.Length <= 3 && Path.IsPathRooted(normalizedPath))
                    return true;
                // Trimming turns "C:\" into "C:", so the length checks catch drive roots in both
                // forms.
                if (normalizedPath.Length == 2 && char.IsLetter(normalizedPath[0]) && normalizedPath[1] == ':')
                    return true;

                // Block protected system directories
                var protectedDirs = new[]
                {
                    Environment.GetFolderPath(Environment.SpecialFolder.Windows),
                    Environment.GetFolderPath(Environment.SpecialFolder.System),
                    Environment.GetFolderPath(Environment.SpecialFolder.SystemX86),
                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles),
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86),
                    Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Temp")
                };

                // An exact match with any listed folder is blocked. Subfolders are blocked too,
                // except those of UserProfile. This means installs under Program Files are always
                // rejected.
                foreach (var protectedDir in protectedDirs)
                {
                    // GetFolderPath returns an empty string for folders that don't exist on this
                    // machine, so those entries are skipped.
                    if (string.IsNullOrEmpty(protectedDir))
                        continue;

                    var normalizedProtectedDir = Path.GetFullPath(protectedDir)
                        .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

                    // Block exact match
                    if (string.Equals(normalizedPath, normalizedProtectedDir, StringComparison.OrdinalIgnoreCase))
                        return true;

                    // Block child directories of protected paths
                    // Exception: C:\Users\<username> should not block C:\Users\<username>\Games
                    if (normalizedPath.StartsWith(normalizedProtectedDir + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    {
                        // Allow game libraries in user profile subdirectories (but not C:\Users itself)
                        var userProfileDir = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                        // Example: C:\Users\x is blocked by the exact match, C:\Users\x\Games is
                        // allowed, and C:\Windows\Temp\Game is blocked.
                        if (string.IsNullOrEmpty(userProfileDir) || 
                            !normalizedProtectedDir.Equals(Path.GetFullPath(userProfileDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), 
                            StringComparison.OrdinalIgnoreCase))
                        {
                            // Block all other subdirectories
                            return true;
                        }
                    }
                }

                // Block Windows directory path detection patterns
                var windowsDir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
                // Besides the Windows folder and its children, any path with a WINDOWS segment, in
                // any case and on any drive, is rejected. For example, D:\Games\Windows\Foo counts
                // as protected.
                if (!string.IsNullOrEmpty(windowsDir))
                {
                    var normalizedWindowsDir = Path.GetFullPath(windowsDir)
                        .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    
                    if (normalizedPath.StartsWith(normalizedWindowsDir + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(normalizedPath, normalizedWindowsDir, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                
                // Additional pattern-based blocking - blocks any path ending with \WINDOWS or containing \WINDOWS\
                if (upperPath.EndsWith("\\WINDOWS") || upperPath.Contains("\\WINDOWS\\"))
                {
                    return true;
                }

                return false;
            }
            catch
            {
                // If we can't determine the path safety, err on the side of caution
                return true;
            }
        }

        /// <summary>
        /// Determines if a directory contains a valid game installation
        /// </summary>
        public bool IsValidGameInstallation(string path)
        {
            // The checks run in this order: exists, not protected, version file, a game exe, then
            // file counts. Enumeration exceptions (for example, access denied in a subfolder) are
            // not caught here.
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                return false;

            // NEVER scan protected system directories - this prevents the C:\ scanning issue
            if (IsProtectedPath(path))
            {
                return false;
            }

            // Very confident check is the version file, shipped by the Launcher
            var appVersionPath = Path.Combine(path, "App_version.data");
            // The version file alone is enough, even with no exe present.
            if (File.Exists(appVersionPath))
            {
                return true;
            }

            // For other directories, require at least one .exe file for other projects
            var appFiles = Directory.GetFiles(path, "*.exe", SearchOption.TopDirectoryOnly);
            // Exclude launcher executable and SelfPatcher.exe from the count
            var currentExePath = Process.GetCurrentProcess().MainModule?.FileName;
            // If MainModule is unavailable, the name is null and the launcher exe is not excluded
            // from the count.
            var launcherExeName = currentExePath != null ? Path.GetFileName(currentExePath) : null;
            var filteredExeFiles = appFiles
                .Where(f =>
                    !string.Equals(Path.GetFileName(f), launcherExeName, StringComparison.OrdinalIgnoreCase) &&
                    !string.Equals(Path.GetFileName(f), "SelfPatcher.exe", StringComparison.OrdinalIgnoreCase))
                .ToArray();

            // Any other top-level exe counts as an install, even in the launcher's own folder. The
            // launcher-folder rule below applies only when no such exe exists.
            if (filteredExeFiles.Length > 0)
            {
                return true;
            }

            // Special case: if this is the launcher directory, only consider it valid if it has a substantial game installation
            var launcherPath = currentExePath != null ? Path.GetDirectoryName(currentExePath) : null;
            // Inside the launcher folder, files under SelfPatcher and the launcher exe don't
            // count. Six or more other files anywhere below it are needed.
            if (launcherPath != null && string.Equals(
                Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                Path.GetFullPath(launcherPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                StringComparison.OrdinalIgnoreCase))
            {
                // For the launcher directory, require more substantial evidence
                // Files inside the SelfPatcher directory don't count
                var selfPatcherDir = Path.Combine(path, "SelfPatcher");
                // This counts every file in the whole tree, so a large folder makes the check
                // slow.
                var allFiles = Directory.GetFiles(path, "*", SearchOption.AllDirectories);
                var nonLauncherFiles = allFiles.Where(f => 
                    !string.Equals(Path.GetFileName(f), launcherExeName, StringComparison.OrdinalIgnoreCase) &&
                    !f.StartsWith(selfPatcherDir + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) &&
                    !string.Equals(f, selfPatcherDir, StringComparison.OrdinalIgnoreCase)
                ).ToArray();
                
                // Be extremely conservative - require substantial non-launcher content
                // This should prevent the launcher directory from being detected in almost all cases
                return nonLauncherFiles.Length > 5;
            }

            // For non-launcher directories, require more than 5 total files as a fallback
            var totalFiles = Directory.GetFiles(path, "*", SearchOption.AllDirectories);
            // Example: 6 files anywhere below the path count as an install; 5 don't.
            return totalFiles.Length > 5;
        }

        /// <summary>
        /// Tries to find an existing installation in the possible previous install locations
        /// (or any alternate locations that are in the app.json advanced settings PossiblePreviousInstallLocations)
        /// </summary>
        public string TryFindPreviousInstallation(AppEnvironmentDto environment)
        {
            // With no configured locations, nothing is searched and null is returned.
            var possibleLocations = App?.AdvancedSettings?.PossiblePreviousInstallLocations;
            if (possibleLocations == null || possibleLocations.Count == 0)
                return null;

            // A null environment is searched under the name "Production".
            var environmentName = environment?.Name ?? "Production";
            // If App is null the id is empty, and the app-id subfolder checks are skipped.
            var appId = App?.Id.ToString() ?? "";

            // Locations are tried in list order and the first hit wins. Within each location the
            // order is: the location itself, <location>\<env>, <location>\<appId>\<env>, then
            // <location>\<appId>.
            foreach (var location in possibleLocations)
            {
                if (string.IsNullOrWhiteSpace(location))
                    continue;

                // Substitute the <LAUNCHER_ROOT> placeholder before env-var expansion (so an env var that
                // contains the placeholder text can't be mistaken for it). Track if the resolved path is the
                // launcher root itself: otherwise the app's own install folder would be validated as a previous
                // install and skipped by the in-use-folder guard, leaving the old env's files stranded in root.
                var launcherRoot = (Path.GetDirectoryName(Process.GetCurrentProcess().MainModule?.FileName)
                                    ?? AppContext.BaseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                // The placeholder is replaced wherever it appears. Relocation is considered only
                // when the location starts with it.
                var raw = location.Trim().Replace("<LAUNCHER_ROOT>", launcherRoot, StringComparison.OrdinalIgnoreCase);
                var isLauncherRootLocation = location.Trim().StartsWith("<LAUNCHER_ROOT>", StringComparison.OrdinalIgnoreCase);

                // Replace environment variables with proper fallback handling
                var basePath = Environment.ExpandEnvironmentVariables(raw)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

                // SAFETY CHECK - Skip protected system directories
                if (IsProtectedPath(basePath))
                {
                    // Subfolder candidates below a skipped base are never tried. Candidates under
                    // an allowed base are checked again inside IsValidGameInstallation.
                    continue;
                }

                try
                {
                    // 1) The configured location IS a complete game installation itself - accept it as-is. This is
                    // the typical case (e.g. %LOCALAPPDATA%\<Game>, with the game exe directly inside), so we
                    // deliberately do NOT require an environment subdirectory at the configured root.
                    var envSubfolderPath = Path.Combine(basePath, environmentName);
                    var appIdSubfolderPath = string.IsNullOrEmpty(appId) ? null : Path.Combine(basePath, appId);
                    var hasGameSubfolder = (Directory.Exists(envSubfolderPath) && IsValidGameInstallation(envSubfolderPath)) ||
                        (appIdSubfolderPath != null && Directory.Exists(appIdSubfolderPath) && IsValidGameInstallation(appIdSubfolderPath));
                    if (!hasGameSubfolder && IsValidGameInstallation(basePath))
                    {
                        // Relocation happens only when the resolved path is exactly the launcher
                        // root. A placeholder path pointing deeper is adopted as found.
                        if (isLauncherRootLocation &&
                            string.Equals(Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                                          Path.GetFullPath(launcherRoot).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                                          StringComparison.OrdinalIgnoreCase))
                        {
                            // The candidate is the launcher root itself. Adopting it would register the
                            // OLD env's loose game files at the root and strand them. Relocate them into an
                            // "<OldEnvironmentName>" subfolder (same drive, instant move) and register the moved
                            // install, so the user's settings are preserved and nothing is re-downloaded. A
                            // machine-wide launcher root (e.g. C:\ with game exes at the top) never reaches here,
                            // because IsValidGameInstallation rejects protected paths first.
                            var relocated = RelocateGameFilesFromLauncherRoot(basePath, environmentName);
                            if (!string.IsNullOrEmpty(relocated))
                            {
                                GameLauncher.App.LogErrorToFile($"[AppInfo.TryFindPreviousInstallation] Relocated game files from launcher root to: {relocated}");
                                return relocated;
                            }
                            // Files already moved before a relocation failure stay in the
                            // subfolder.
                            continue; // couldn't relocate - don't adopt, keep searching the other locations
                        }

                        GameLauncher.App.LogErrorToFile($"[AppInfo.TryFindPreviousInstallation] Found at configured path: {basePath}");
                        return basePath;
                    }

                    // 2) Otherwise the location is a parent folder: look for the game inside a same-named
                    // environment subfolder, then under the app id.
                    var environmentInstallPath = Path.Combine(basePath, environmentName);
                    // Subfolders are reached when the location itself is not accepted above.
                    if (Directory.Exists(environmentInstallPath) && IsValidGameInstallation(environmentInstallPath))
                    {
                        GameLauncher.App.LogErrorToFile($"[AppInfo.TryFindPreviousInstallation] Found at {environmentInstallPath}");
                        return environmentInstallPath;
                    }

                    if (!string.IsNullOrEmpty(appId))
                    {
                        var appIdEnvPath = Path.Combine(basePath, appId, environmentName);
                        if (Directory.Exists(appIdEnvPath) && IsValidGameInstallation(appIdEnvPath))
                        {
                            GameLauncher.App.LogErrorToFile($"[AppInfo.TryFindPreviousInstallation] Found at {appIdEnvPath}");
                            return appIdEnvPath;
                        }

                        // Check appId folder directly
                        var appIdGamePath = Path.Combine(basePath, appId);
                        if (Directory.Exists(appIdGamePath) && IsValidGameInstallation(appIdGamePath))
                        {
                            GameLauncher.App.LogErrorToFile($"[AppInfo.TryFindPreviousInstallation] Found at {appIdGamePath}");
                            return appIdGamePath;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An error at one location is logged and the search goes on with the next.
                    GameLauncher.App.LogErrorToFile($"[AppInfo.TryFindPreviousInstallation] Error checking path '{basePath}': {ex.Message}");
                }
            }

            GameLauncher.App.LogErrorToFile($"[AppInfo.TryFindPreviousInstallation] No valid previous installation found in configured locations");
            return null;
        }

        /// <summary>
        /// Moves the old environment's loose game files out of the launcher root into a per-environment subfolder
        /// ("&lt;envName&gt;") so the launcher root holds no orphan environment-pointed files while still preserving
        /// the user's settings (no re-download). Moves the root-level files and any subdirectories (e.g. "Game")
        /// except the launcher exe, SelfPatcher, and the target subfolder itself. Returns the new install path on
        /// success, or null if relocation isn't possible.
        /// </summary>
        private string RelocateGameFilesFromLauncherRoot(string launcherRootPath, string environmentName)
        {
            // Files are moved before subfolders. Any exception, including a name clash at the
            // target, stops the process and returns null.
            try
            {
                var currentExePath = Process.GetCurrentProcess().MainModule?.FileName;
                var launcherExeName = currentExePath != null ? Path.GetFileName(currentExePath) : null;
                var selfPatcherDirName = "SelfPatcher";
                // The subfolder is named after the environment, for example <root>\Production.
                var targetDir = Path.Combine(launcherRootPath, environmentName);

                GameLauncher.App.LogErrorToFile($"[AppInfo.RelocateGameFiles] Relocating game files from '{launcherRootPath}' to '{targetDir}'");
                // This does nothing if the folder already exists, so a leftover target from an
                // earlier run is reused.
                Directory.CreateDirectory(targetDir);

                // Move root-level files (same volume, so File.Move is an instant rename).
                foreach (var filePath in Directory.GetFiles(launcherRootPath, "*", SearchOption.TopDirectoryOnly))
                {
                    var fileName = Path.GetFileName(filePath);
                    if (launcherExeName != null && string.Equals(fileName, launcherExeName, StringComparison.OrdinalIgnoreCase))
                        continue; // keep the running launcher exe where it is

                    var dest = Path.Combine(targetDir, fileName);
                    // With overwrite disabled, a file of the same name already in the target
                    // throws. The catch then turns that into null.
                    File.Move(filePath, dest, overwrite: false);
                    GameLauncher.App.LogErrorToFile($"[AppInfo.RelocateGameFiles] Moved file: {fileName}");
                }

                // Move direct subdirectories (e.g. "Game") except launcher infrastructure and the target itself.
                foreach (var dirPath in Directory.GetDirectories(launcherRootPath, "*", SearchOption.TopDirectoryOnly))
                {
                    var dirName = Path.GetFileName(dirPath);
                    // Only the SelfPatcher folder is kept. A root-level file of that name is moved
                    // like any other file.
                    if (string.Equals(dirName, selfPatcherDirName, StringComparison.OrdinalIgnoreCase))
                        continue;
                    if (string.Equals(dirName, environmentName, StringComparison.OrdinalIgnoreCase))
                        continue; // the target subfolder itself

                    var dest = Path.Combine(targetDir, dirName);
                    // Directory.Move throws if the destination already exists.
                    Directory.Move(dirPath, dest);
                    GameLauncher.App.LogErrorToFile($"[AppInfo.RelocateGameFiles] Moved directory: {dirName}");
                }

                // The target is validated like any other candidate. If it fails, the files stay
                // moved and null is returned.
                if (IsValidGameInstallation(targetDir))
                {
                    GameLauncher.App.LogErrorToFile($"[AppInfo.RelocateGameFiles] Relocation successful. Game files now at: {targetDir}");
                    return targetDir;
                }

                GameLauncher.App.LogErrorToFile($"[AppInfo.RelocateGameFiles] Relocation completed but target directory failed validation");
                return null;
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile($"[AppInfo.RelocateGameFiles] Error relocating game files: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// patching, installingGame and verifyingFiles all count as downloading.
        /// GetAppropriateStatus relies on this flag to hold the current status during those steps.
        /// </summary>
        public void UpdateGameStatus(AppStatus status, double progress = 0, string statusText = "")
        {
            CurrentStatus = status;
            OverallProgress = progress;
            StatusText = statusText;
            
            // Update state flags based on status for consistency
            IsDownloading = status == AppStatus.downloadingUpdate || status == AppStatus.downloadingPaused ||
                           status == AppStatus.installingGame || status == AppStatus.patching || status == AppStatus.verifyingFiles;
            IsVerifying = status == AppStatus.verifyingFiles;
            IsPlaying = status == AppStatus.playing;
            HasUpdateAvailable = status == AppStatus.readyToUpdate;
            
            // The property setters raise no notifications. Only this method tells bound views
            // about status changes.
            OnPropertyChanged(nameof(CurrentStatus));
            OnPropertyChanged(nameof(OverallProgress));
            OnPropertyChanged(nameof(StatusText));
            OnPropertyChanged(nameof(IsDownloading));
            OnPropertyChanged(nameof(IsVerifying));
            OnPropertyChanged(nameof(IsPlaying));
            OnPropertyChanged(nameof(HasUpdateAvailable));
            
            if (status == AppStatus.verifyingFiles)
            {
                // Verifying status also logs the stack trace so the caller that set it can be
                // found.
                GameLauncher.App.LogErrorToFile($"GameInfo: ?? VERIFYING STATUS SET for '{App.Title}' - Status: {status}, Progress: {progress}%, Text: {statusText}\n{Environment.StackTrace}");
            }
            else
            {
                GameLauncher.App.LogErrorToFile($"GameInfo: Updated status for '{App.Title}' - Status: {status}, Progress: {progress}%, Text: {statusText}");
            }
        }

        /// <summary>
        /// This resets to play whether or not anything is installed. Unlike UpdateGameStatus, it
        /// raises no PropertyChanged events.
        /// </summary>
        public void ResetGameStatus()
        {
            CurrentStatus = AppStatus.play;
            IsDownloading = false;
            IsVerifying = false;
            IsPlaying = false;
            HasUpdateAvailable = false;
            OverallProgress = 0;
            StatusText = "";
        }

        /// <summary>
        /// The first matching rule wins: disabled, maintenance, failed, downloading family,
        /// verifying, playing, locked, tierLocked, link-only, update, requireInstall, play.
        /// Disabled and maintenance override even a running download or game.
        /// </summary>
        public AppStatus GetAppropriateStatus(AppEnvironmentDto currentEnvironment = null)
        {
            // Check if current environment is actually installed
            var currentEnvInstalled = currentEnvironment?.IsInstalled ?? IsInstalledGlobally;
            
            
            // With no environment given, "installed" means any environment is installed.
            GameLauncher.App.LogErrorToFile($"[GameInfo/GetAppropriateStatus] '{App.Title}' - IsDownloading: {IsDownloading}, IsVerifying: {IsVerifying}, IsPlaying: {IsPlaying}, HasUpdateAvailable: {HasUpdateAvailable}, IsInstalledGlobally: {IsInstalledGlobally}, CurrentEnvInstalled: {currentEnvInstalled}");

            // Check control panel disabled/maintenance mode first
            if (App.ControlPanelSettings != null && !App.ControlPanelSettings.IsEnabled)
            {
                GameLauncher.App.LogErrorToFile($"[GameInfo/GetAppropriateStatus] '{App.Title}' -> Returning disabled (ControlPanelSettings.IsEnabled = false)");
                return AppStatus.disabled;
            }

            if (App.ControlPanelSettings != null && App.ControlPanelSettings.MaintenanceMode)
            {
                GameLauncher.App.LogErrorToFile($"[GameInfo/GetAppropriateStatus] '{App.Title}' -> Returning maintenanceMode (ControlPanelSettings.MaintenanceMode = true)");
                return AppStatus.maintenanceMode;
            }

            // Check failed result, priority
            if (CurrentStatus == AppStatus.failed)
            {
                GameLauncher.App.LogErrorToFile($"[GameInfo/GetAppropriateStatus] '{App.Title}' -> Returning failed (current)");
                return AppStatus.failed;
            }

            if (IsDownloading)
            {
                GameLauncher.App.LogErrorToFile($"[GameInfo/GetAppropriateStatus] '{App.Title}' -> Returning CurrentStatus (downloading): {CurrentStatus}");
                // Returns whichever in-progress status was set. That includes verifyingFiles, so
                // the verifying branch below is reached only when the flags were assigned
                // directly.
                return CurrentStatus;
            }

            if (IsVerifying)
            {
                GameLauncher.App.LogErrorToFile($"[GameInfo/GetAppropriateStatus] '{App.Title}' -> Returning verifyingFiles");
                return AppStatus.verifyingFiles;
            }

            if (IsPlaying)
            {
                GameLauncher.App.LogErrorToFile($"[GameInfo/GetAppropriateStatus] '{App.Title}' -> Returning playing");
                return AppStatus.playing;
            }

            // Buy-to-Play entitlement gate: an installed Buy-to-Play app the user isn't entitled to is shown
            // locked, ahead of the normal requireInstall/readyToUpdate/play decisions.
            if ((App.MonetizationSettings?.IsBuyToPlay == true) && !IsEntitled && currentEnvInstalled)
            {
                GameLauncher.App.LogErrorToFile($"[GameInfo/GetAppropriateStatus] '{App.Title}' -> Returning locked (buy-to-play, installed, no entitlement)");
                return AppStatus.locked;
            }

            // Tier-gated environment that isn't installed -> tierLocked. Installed environments stay play-able.
            if (currentEnvironment?.IsTierLocked == true && !currentEnvInstalled)
            {
                GameLauncher.App.LogErrorToFile($"[GameInfo/GetAppropriateStatus] '{App.Title}' -> Returning tierLocked (requires {currentEnvironment.RequiredTierLabel}, not installed)");
                return AppStatus.tierLocked;
            }

            // Check platform isLinkOnly
            var effectiveSettings = GetPlatformSettings(currentEnvironment);
            // Only the Windows platform block is read, from the environment override or else the
            // app default.
            if (effectiveSettings.IsLinkOnly)
            {
                GameLauncher.App.LogErrorToFile($"[GameInfo/GetAppropriateStatus] '{App.Title}' -> Returning isLinkOnly");
                return AppStatus.isLinkOnly;
            }

            // An available update is reported before the install check, even for an environment
            // that is not installed.
            if (HasUpdateAvailable)
            {
                GameLauncher.App.LogErrorToFile($"[GameInfo/GetAppropriateStatus] '{App.Title}' -> Returning readyToUpdate");
                return AppStatus.readyToUpdate;
            }

            // Check if the CURRENT environment is installed, not just if ANY environment is installed
            if (!currentEnvInstalled)
            {
                GameLauncher.App.LogErrorToFile($"[GameInfo/GetAppropriateStatus] '{App.Title}' -> Returning requireInstall (CURRENT ENVIRONMENT NOT INSTALLED)");
                return AppStatus.requireInstall;
            }

            GameLauncher.App.LogErrorToFile($"[GameInfo/GetAppropriateStatus] '{App.Title}' -> Returning play (default)");
            return AppStatus.play;
        }
    }
}
