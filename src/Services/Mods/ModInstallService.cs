/*
 * Manages the mods for one app session. BeginSession finds the mods directory inside the selected
 * environment's install path and loads the JSON registry stored there. It then checks API access
 * in the background and reinstalls any mod whose current modfile id differs from the recorded one.
 * Bridge calls from the embedded hub start installs, uninstalls and activation changes, while
 * files the web view downloads directly are extracted or copied into the mods directory without a
 * registry entry. A one-slot semaphore runs installs, uninstalls and intercepted-download
 * processing one at a time, and a separate lock guards the in-memory registry and its file.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using GameLauncher.API.Models.AppModel;
using GameLauncher.Models;
using GameLauncher.Models.App;
using GameLauncher.Models.App.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace GameLauncher.Services.Mods
{
    using App = global::GameLauncher.App;
    /// <summary>
    /// Downloads and installs mods for the current app. Fetches zip files from
    /// mod.io into the app cache, extracts them into
    /// <c>{appInstallPath}/{InstallFolderName}/{mod}</c> and keeps the launcher
    /// informed through <see cref="StatusChanged"/> so the mods manager can show
    /// a progress overlay.
    /// </summary>
    public class ModInstallService : IModInstallService, IModioBridgeHandler, IWebViewDownloadHandler
    {
        /// <summary>
        /// The registry file sits inside the mods directory itself, next to the mod folders, so
        /// both SaveState and LoadState build its path from _modsDirectory.
        /// </summary>
        private const string STATE_FILE_NAME = "modio_state.json";
        /// <summary>
        /// Subfolder of the app data cache that holds downloads in progress; each downloaded file
        /// is deleted after processing, whether it succeeded or failed.
        /// </summary>
        private const string DOWNLOADS_SUBDIRECTORY = "ModioDownloads";
        /// <summary>
        /// Used when the app's mod.io settings leave InstallFolderName null, empty or whitespace.
        /// </summary>
        private const string DEFAULT_MODS_FOLDER_NAME = "Mods";

        private readonly IModioApiClient _apiClient;

        // Serializes mod operations — the whole flow is sequential
        // (download -> zip -> extract -> cleanup) and mods are rarely installed at once.
        private readonly SemaphoreSlim _operationLock = new(1, 1);
        /// <summary>
        /// Guards _installedMods and the registry file. It is held only for short synchronous
        /// sections, never across an await, so it can be taken while _operationLock is held.
        /// </summary>
        private readonly object _stateLock = new();

        private AppInfo? _currentApp;
        /// <summary>
        /// Set by BeginSession. Until then this is null and _modsDirectory is empty, so
        /// InstallModAsync returns at once and intercepted downloads fail with "No active mods
        /// session".
        /// </summary>
        private AppModioSettings? _modioSettings;
        private string _modsDirectory = "";
        /// <summary>
        /// LoadState replaces this list as a whole, so code that loops over it outside _stateLock
        /// works on a copy, as CheckForUpdatesAsync does.
        /// </summary>
        private List<InstalledModEntry> _installedMods = new();

        /// <summary>
        /// Raised on whichever thread runs the operation, such as a background task or a download
        /// progress callback, so handlers cannot assume the UI thread.
        /// </summary>
        public event EventHandler<ModInstallStatusEventArgs>? StatusChanged;
        /// <summary>Raised after the installed-mod state changed.</summary>
        public event EventHandler? HostStateChanged;
        /// <summary>Raised once when the mod.io embed Hub reports it has initialized.</summary>
        public event EventHandler? HubInitReceived;

        /// <summary>One entry of the installed-mods registry persisted next to the mod folders.</summary>
        public class InstalledModEntry
        {
            public long ModId { get; set; }
            /// <summary>
            /// CheckForUpdatesAsync compares this with the mod's current modfile id; any
            /// difference, not only a newer id, triggers a reinstall.
            /// </summary>
            public long ModfileId { get; set; }
            public string Name { get; set; } = "";
            public string Version { get; set; } = "";
            /// <summary>
            /// A single sanitized path segment under the mods directory, for example "cool-mod-42".
            /// UninstallModAsync deletes this folder.
            /// </summary>
            public string FolderName { get; set; } = "";
            /// <summary>
            /// Only activated entries are reported to the hub as subscribedMods. InstallModAsync
            /// always stores true, so a reinstall or update reactivates the mod.
            /// </summary>
            public bool Activated { get; set; } = true;
        }

        public ModInstallService(IModioApiClient apiClient)
        {
            _apiClient = apiClient;
        }

        /// <summary>
        /// Call this before any bridge call. Calling it again points the service at another app's
        /// directory and reloads the registry from there, replacing the in-memory list.
        /// </summary>
        public void BeginSession(AppInfo app)
        {
            _currentApp = app;
            _modioSettings = app.App?.IntegrationsSettings?.Modio;

            // For example, an InstallFolderName of "  " yields the folder name "Mods".
            var folderName = string.IsNullOrWhiteSpace(_modioSettings?.InstallFolderName)
                ? DEFAULT_MODS_FOLDER_NAME
                : _modioSettings!.InstallFolderName!;

            // Falls back to the app's first environment, or null, when the launcher's selection
            // cannot be matched.
            var currentEnvironment = ResolveCurrentEnvironment(app);
            var appInstallPath = app.GetFullInstallPathForEnvironment(currentEnvironment);
            // Sanitizing keeps the folder name to one path segment; "My:Mods" becomes "My_Mods".
            _modsDirectory = Path.Combine(appInstallPath, SanitizeFileName(folderName));

            // Must run after _modsDirectory is set, because the registry path is derived from it.
            LoadState();

            Console.WriteLine($"[MODIO] Session started for '{app.App?.Title}' - mods directory: {_modsDirectory} ({_installedMods.Count} installed)");

            // Verify API access up-front, then bring installed mods up to date.
            _ = Task.Run(async () =>
            {
                // Fire-and-forget task. VerifyApiAccessAsync only logs its result, so the update
                // check runs whether or not verification succeeded.
                await VerifyApiAccessAsync();
                // Updates are installed one after another, because each reinstall is awaited
                // inside the loop.
                await CheckForUpdatesAsync();
            });
        }

        // == State snapshot for the mod.io embed Hub ==

        public string GetHostStateJson()
        {
            // Prevents building the snapshot while another thread edits or replaces the list.
            lock (_stateLock)
            {
                // installedMods lists every registered mod and subscribedMods only the activated
                // ones. Pending operations and events are always empty, and locale is the
                // two-letter UI language, such as "en".
                var state = new
                {
                    subscribedMods = _installedMods.Where(m => m.Activated).Select(m => m.ModId).ToArray(),
                    subscribedPendingOperations = Array.Empty<string>(),
                    modManagementEvents = Array.Empty<object>(),
                    installedMods = _installedMods.Select(m => m.ModId).ToArray(),
                    locale = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName,
                    platform = "windows",
                    gogOwnershipTicket = "",
                };
                return JsonConvert.SerializeObject(state);
            }
        }

        /// <summary>
        /// Returns an email only for a signed-in user who is not a guest, and null otherwise. A
        /// failure while resolving the session service is logged and also yields null.
        /// </summary>
        public string? GetAuthEmailForHub()
        {
            try
            {
                var sessionService = App.ServiceProvider?.GetService<Services.Session.IUserSessionService>();
                if (sessionService != null && sessionService.IsAuthenticated && !sessionService.IsGuest)
                {
                    return sessionService.CurrentUser?.Email;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[MODIO] Could not resolve user email for hub auth: {ex.Message}");
            }

            return null;
        }

        // ============================================================
        // Bridge calls from the mod.io embed Hub
        // ============================================================

        public void OnModioCall(string functionName, JArray args)
        {
            try
            {
                // Each case reads positional arguments. A missing or wrongly typed argument throws
                // before any state changes, and the catch below logs it instead of letting it
                // reach the hub.
                switch (functionName)
                {
                    case "notifySubscriptionChange":
                    {
                        var modId = args[0].Value<long>();
                        var subscribed = args[1].Value<bool>();
                        Console.WriteLine($"[MODIO] notifySubscriptionChange: mod {modId}, subscribed={subscribed}");

                        if (subscribed)
                        {
                            // Runs on the thread pool so the bridge callback returns at once. The
                            // semaphore queues the install behind any running operation, and
                            // failures are reported through StatusChanged, not here.
                            _ = Task.Run(() => InstallModAsync(modId));
                        }
                        else
                        {
                            // Uninstalling an id that is not in the registry does nothing and
                            // raises no status.
                            _ = Task.Run(() => UninstallModAsync(modId));
                        }
                        break;
                    }
                    case "notifyActivationChange":
                    {
                        var modId = args[0].Value<long>();
                        var activated = args[1].Value<bool>();
                        Console.WriteLine($"[MODIO] notifyActivationChange: mod {modId}, activated={activated}");
                        // Saves and notifies only when the stored flag actually changes.
                        SetActivation(modId, activated);
                        break;
                    }
                    case "setActivations":
                    {
                        // Full activation list — every installed mod is available to the game.
                        var activeMods = args.Count > 0 && args[0] is JArray array
                            ? new HashSet<long>(array.Select(t => t.Value<long>()))
                            : new HashSet<long>();

                        Console.WriteLine($"[MODIO] setActivations: {activeMods.Count} mods activated");

                        // Example: the list [5] with mods 5 and 7 installed leaves 5 activated and
                        // 7 deactivated. Ids that are not installed are ignored, and a missing or
                        // non-array first argument deactivates every mod.
                        lock (_stateLock)
                        {
                            foreach (var entry in _installedMods)
                            {
                                entry.Activated = activeMods.Contains(entry.ModId);
                            }
                        }

                        // Saved and announced even when no flag changed, unlike SetActivation.
                        SaveState();
                        HostStateChanged?.Invoke(this, EventArgs.Empty);
                        break;
                    }
                    default:
                        Console.WriteLine($"[MODIO] Bridge call ignored: {functionName}");
                        break;
                }
            }
            catch (Exception ex)
            {
                var errorMsg = $"[MODIO] Error handling bridge call '{functionName}': {ex.Message}";
                Console.WriteLine(errorMsg);
                App.LogErrorToFile(errorMsg);
            }
        }

        /// <summary>
        /// Only the presence of the "modioInit" key is checked; its value is not read.
        /// HubInitReceived fires for each event that carries the key, and all other payloads are
        /// ignored.
        /// </summary>
        public void OnModioEvent(JObject data)
        {
            if (data["modioInit"] != null)
            {
                Console.WriteLine("[MODIO] Embed Hub initialized (modioInit)");
                HubInitReceived?.Invoke(this, EventArgs.Empty);
            }
        }

        // ============================================================
        // Raw download interception (IWebViewDownloadHandler)
        // ============================================================

        public string? GetDownloadTargetPath(string suggestedFileName)
        {
            // Hand the engine a path inside our app cache so it never hits the
            // visible Downloads folder. The completed file is extracted into the
            // mods directory and then deleted (see OnDownloadCompleted).
            var targetDir = Path.Combine(GameLauncher.Models.Utility.GetAppDataCacheDirectory(),
                DOWNLOADS_SUBDIRECTORY, Guid.NewGuid().ToString("N"));
            // Each download gets its own GUID folder, so two downloads with the same suggested
            // name cannot overwrite each other.
            Directory.CreateDirectory(targetDir);
            // An empty or whitespace suggestion becomes "mod.zip". Sanitizing stops a suggested
            // name from adding path segments.
            return Path.Combine(targetDir, SanitizeFileName(string.IsNullOrWhiteSpace(suggestedFileName) ? "mod.zip" : suggestedFileName));
        }

        public void OnDownloadProgress(string fileName, double percent)
        {
            // The percentage is forwarded unchanged, and the phase is always Downloading.
            RaiseStatus(ModInstallPhase.Downloading, fileName, percent);
        }

        /// <summary>
        /// Zips are extracted into a folder named after the file, so "cool-mod.zip" goes to
        /// "cool-mod". Other files are copied flat into the mods directory. Neither case adds a
        /// registry entry, so these mods are absent from the host state and from update checks.
        /// </summary>
        public void OnDownloadCompleted(string filePath)
        {
            _ = Task.Run(async () =>
            {
                var modName = Path.GetFileNameWithoutExtension(filePath);

                await _operationLock.WaitAsync();
                try
                {
                    // Checked after the semaphore is taken, so the throw goes through the catch,
                    // which reports Failed, and the finally, which releases the semaphore and
                    // deletes the file.
                    if (string.IsNullOrEmpty(_modsDirectory))
                    {
                        throw new InvalidOperationException("No active mods session");
                    }

                    RaiseStatus(ModInstallPhase.Installing, modName, null);

                    if (Path.GetExtension(filePath).Equals(".zip", StringComparison.OrdinalIgnoreCase))
                    {
                        var folderName = SanitizeFileName(modName);
                        var destination = Path.Combine(_modsDirectory, folderName);
                        ExtractZipSafely(filePath, destination);
                    }
                    else
                    {
                        Directory.CreateDirectory(_modsDirectory);
                        var destination = Path.Combine(_modsDirectory, Path.GetFileName(filePath));
                        // overwrite: true lets the same file name downloaded again replace the
                        // earlier copy.
                        File.Copy(filePath, destination, overwrite: true);
                    }

                    RaiseStatus(ModInstallPhase.Completed, modName, 100);
                }
                catch (Exception ex)
                {
                    var errorMsg = $"[MODIO] Failed to install downloaded file '{filePath}': {ex.Message}";
                    Console.WriteLine(errorMsg);
                    App.LogErrorToFile(errorMsg);
                    RaiseStatus(ModInstallPhase.Failed, modName, null, ex.Message);
                }
                finally
                {
                    // The semaphore is released first, then the downloaded file is deleted on both
                    // the success path and the failure path.
                    _operationLock.Release();
                    TryDeleteFile(filePath);
                }
            });
        }

        public void OnDownloadFailed(string reason)
        {
            Console.WriteLine($"[MODIO] Intercepted download failed: {reason}");
            // No file name is known here, so the status carries an empty mod name.
            RaiseStatus(ModInstallPhase.Failed, "", null, reason);
        }

        // ============================================================
        // Install / uninstall
        // ============================================================

        /// <summary>
        /// Resolves the latest modfile for a mod, downloads it into the app cache,
        /// checks its MD5, extracts it into the mods directory and records it in
        /// the installed-mods registry.
        /// </summary>
        private async Task InstallModAsync(long modId, bool isUpdate = false)
        {
            // Read once into a local so every API call below uses the same settings object.
            // Without a session the method returns without raising any status.
            var settings = _modioSettings;
            if (settings == null || string.IsNullOrEmpty(_modsDirectory))
            {
                return;
            }

            // Acquired before the try so the finally releases only a semaphore that was actually
            // taken.
            await _operationLock.WaitAsync();
            string? tempFile = null;
            // Placeholder shown until the real name is known, for example "#42" for mod 42.
            var modName = $"#{modId}";

            try
            {
                // A null percent first marks the progress as indeterminate; once the metadata
                // arrives it is reported again at 0.
                RaiseStatus(isUpdate ? ModInstallPhase.Updating : ModInstallPhase.Downloading, modName, null);

                var mod = await _apiClient.GetModAsync(settings.GameId, modId, settings.ApiKey);
                // Throws when there is no modfile, no download info or no URL, and the catch
                // reports this as Failed.
                if (mod?.Modfile?.Download == null || string.IsNullOrWhiteSpace(mod.Modfile.Download.BinaryUrl))
                {
                    throw new InvalidOperationException($"mod.io returned no downloadable modfile for mod {modId}");
                }

                modName = string.IsNullOrWhiteSpace(mod.Name) ? modName : mod.Name;
                RaiseStatus(isUpdate ? ModInstallPhase.Updating : ModInstallPhase.Downloading, modName, 0);

                // 1. Stream the zip to a temp location (not the visible Downloads folder).
                tempFile = Path.Combine(GameLauncher.Models.Utility.GetAppDataCacheDirectory(),
                    DOWNLOADS_SUBDIRECTORY, $"{modId}_{mod.Modfile.Id}.zip");

                // Progress callbacks always report Downloading, even when the earlier phase was
                // Updating.
                var progress = new Progress<double>(p => RaiseStatus(ModInstallPhase.Downloading, modName, p));

                // Throws on an HTTP error or an MD5 mismatch. The hash check is skipped when
                // mod.io supplies no MD5.
                await _apiClient.DownloadFileAsync(mod.Modfile.Download.BinaryUrl, tempFile, progress, mod.Modfile.Filehash?.Md5);

                RaiseStatus(ModInstallPhase.Installing, modName, null);

                // 2. Extract into the mods directory and clean up the zip.
                var folderName = SanitizeFileName(
                    $"{(string.IsNullOrWhiteSpace(mod.NameId) ? mod.Name : mod.NameId)}-{modId}");
                // Example: NameId "cool-mod" for mod 42 gives the folder "cool-mod-42". When
                // NameId is blank, Name is used instead.
                var destination = Path.Combine(_modsDirectory, folderName);
                // Extraction empties the destination first, so a reinstall into the same folder
                // leaves none of the old files.
                ExtractZipSafely(tempFile, destination);

                // 3. Record the installation.
                lock (_stateLock)
                {
                    // Deletes the old folder only when the folder name has changed, compared
                    // case-insensitively. A folder with the same name was already replaced by the
                    // extraction.
                    var existing = _installedMods.FirstOrDefault(m => m.ModId == modId);
                    if (existing != null && !string.Equals(existing.FolderName, folderName, StringComparison.OrdinalIgnoreCase))
                    {
                        TryDeleteDirectory(Path.Combine(_modsDirectory, existing.FolderName));
                    }

                    // RemoveAll followed by Add keeps at most one entry per mod id. An updated
                    // entry moves to the end of the list.
                    _installedMods.RemoveAll(m => m.ModId == modId);
                    _installedMods.Add(new InstalledModEntry
                    {
                        ModId = modId,
                        ModfileId = mod.Modfile.Id,
                        Name = mod.Name,
                        Version = mod.Modfile.Version,
                        FolderName = folderName,
                        Activated = true
                    });
                }

                // SaveState takes _stateLock again; it is called after the block, so the lock is
                // not held twice.
                SaveState();
                RaiseStatus(ModInstallPhase.Completed, modName, 100);
                HostStateChanged?.Invoke(this, EventArgs.Empty);
                Console.WriteLine($"[MODIO] Installed mod '{modName}' ({modId}) into {destination}");
            }
            catch (Exception ex)
            {
                var errorMsg = $"[MODIO] Failed to install mod {modId}: {ex.Message}";
                Console.WriteLine(errorMsg);
                App.LogErrorToFile(errorMsg);
                RaiseStatus(ModInstallPhase.Failed, modName, null, ex.Message);
            }
            finally
            {
                // Releases the semaphore, then deletes the cached zip, which also runs when the
                // install failed partway.
                _operationLock.Release();
                if (tempFile != null)
                {
                    TryDeleteFile(tempFile);
                }
            }
        }

        private async Task UninstallModAsync(long modId)
        {
            await _operationLock.WaitAsync();
            try
            {
                InstalledModEntry? entry;
                lock (_stateLock)
                {
                    entry = _installedMods.FirstOrDefault(m => m.ModId == modId);
                    if (entry != null)
                    {
                        // Removed under the lock before the folder is deleted. TryDeleteDirectory
                        // logs instead of throwing, so the entry is dropped even if the folder
                        // cannot be removed.
                        _installedMods.Remove(entry);
                    }
                }

                if (entry == null)
                {
                    return;
                }

                TryDeleteDirectory(Path.Combine(_modsDirectory, entry.FolderName));
                SaveState();

                RaiseStatus(ModInstallPhase.Removed, entry.Name, null);
                HostStateChanged?.Invoke(this, EventArgs.Empty);
                Console.WriteLine($"[MODIO] Uninstalled mod '{entry.Name}' ({modId})");
            }
            catch (Exception ex)
            {
                var errorMsg = $"[MODIO] Failed to uninstall mod {modId}: {ex.Message}";
                Console.WriteLine(errorMsg);
                App.LogErrorToFile(errorMsg);
            }
            finally
            {
                _operationLock.Release();
            }
        }

        /// <summary>
        /// Only logs. A null game means GetGameAsync already logged the HTTP status or exception,
        /// and this adds a configuration hint.
        /// </summary>
        private async Task VerifyApiAccessAsync()
        {
            var settings = _modioSettings;
            if (settings == null) return;

            var game = await _apiClient.GetGameAsync(settings.GameId, settings.ApiKey);
            if (game != null)
            {
                Console.WriteLine($"[MODIO] API access verified: game '{game.Name}' ({game.Id}), status={game.Status}");
                return;
            }

            var warning = $"[MODIO] API access check failed for game {settings.GameId}. " +
                          "Review the Game ID and API Key in the dashboard mod.io integration. " +
                          "Note: while a game is pending go-live approval it stays hidden on mod.io, but its API still works with the game's own key.";
            Console.WriteLine(warning);
            App.LogErrorToFile(warning);
        }

        /// <summary>
        /// Loops over a copy, so installs that change the registry do not disturb the loop.
        /// InstallModAsync takes the semaphore itself, which this method does not hold. A null mod
        /// from GetModAsync is skipped.
        /// </summary>
        private async Task CheckForUpdatesAsync()
        {
            var settings = _modioSettings;
            if (settings == null) return;

            List<InstalledModEntry> snapshot;
            lock (_stateLock)
            {
                snapshot = _installedMods.ToList();
            }

            foreach (var entry in snapshot)
            {
                try
                {
                    var mod = await _apiClient.GetModAsync(settings.GameId, entry.ModId, settings.ApiKey);
                    if (mod?.Modfile != null && mod.Modfile.Id != entry.ModfileId)
                    {
                        Console.WriteLine($"[MODIO] Update available for '{entry.Name}' (modfile {entry.ModfileId} -> {mod.Modfile.Id})");
                        await InstallModAsync(entry.ModId, isUpdate: true);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[MODIO] Update check failed for mod {entry.ModId}: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// An unknown mod id, or a flag that already matches, changes nothing and raises no event.
        /// </summary>
        private void SetActivation(long modId, bool isActivated)
        {
            bool changed = false;
            lock (_stateLock)
            {
                var entry = _installedMods.FirstOrDefault(m => m.ModId == modId);
                if (entry != null && entry.Activated != isActivated)
                {
                    entry.Activated = isActivated;
                    changed = true;
                }
            }

            if (changed)
            {
                SaveState();
                HostStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        // ============================================================
        // Persistence
        // ============================================================

        private void LoadState()
        {
            // A missing file, a JSON null or an unreadable file all leave an empty registry; a
            // read failure is logged.
            lock (_stateLock)
            {
                _installedMods = new List<InstalledModEntry>();
                try
                {
                    var statePath = Path.Combine(_modsDirectory, STATE_FILE_NAME);
                    if (File.Exists(statePath))
                    {
                        var loaded = JsonConvert.DeserializeObject<List<InstalledModEntry>>(File.ReadAllText(statePath));
                        if (loaded != null)
                        {
                            _installedMods = loaded;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[MODIO] Failed to load mods registry: {ex.Message}");
                }
            }
        }

        private void SaveState()
        {
            lock (_stateLock)
            {
                try
                {
                    // Creating the directory first lets the first save succeed before any mod
                    // folder exists. On failure the in-memory list stays as it is.
                    Directory.CreateDirectory(_modsDirectory);
                    var json = JsonConvert.SerializeObject(_installedMods, Formatting.Indented);
                    File.WriteAllText(Path.Combine(_modsDirectory, STATE_FILE_NAME), json);
                }
                catch (Exception ex)
                {
                    var errorMsg = $"[MODIO] Failed to save mods registry: {ex.Message}";
                    Console.WriteLine(errorMsg);
                    App.LogErrorToFile(errorMsg);
                }
            }
        }

        // ============================================================
        // Helpers
        // ============================================================

        private void RaiseStatus(ModInstallPhase phase, string modName, double? percent, string? errorMessage = null)
        {
            // Handlers run synchronously on the calling thread before RaiseStatus returns.
            StatusChanged?.Invoke(this, new ModInstallStatusEventArgs
            {
                Phase = phase,
                ModName = modName,
                ProgressPercent = percent,
                ErrorMessage = errorMessage
            });
        }

        /// <summary>
        /// Picks the environment the launcher currently has selected so the mods
        /// land in that environment's install directory.
        /// </summary>
        private static AppEnvironmentDto? ResolveCurrentEnvironment(AppInfo app)
        {
            try
            {
                var manager = App.ServiceProvider?.GetService<IAppEnvironmentManager>();
                var selected = manager?.CurrentSelectedEnvironment;

                if (selected != null && app.App?.Environments != null)
                {
                    // Returns the matching instance from the app's own environment list, found by
                    // id, not the manager's object.
                    var match = app.App.Environments.FirstOrDefault(e => e.Id == selected.Id);
                    if (match != null)
                    {
                        return match;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[MODIO] Could not resolve current environment: {ex.Message}");
            }

            return app.App?.Environments?.FirstOrDefault();
        }

        /// <summary>
        /// Extracts a zip into a fresh destination directory, rejecting any entry
        /// that would escape it (zip-slip protection).
        /// </summary>
        private static void ExtractZipSafely(string zipPath, string targetDirectory)
        {
            // Start clean so stale files from a previous version don't linger.
            TryDeleteDirectory(targetDirectory);
            Directory.CreateDirectory(targetDirectory);

            // The trailing separator makes the prefix check match whole path segments. With the
            // target "C:\Mods\a", a path "C:\Mods\ab\x" does not count as inside.
            var fullTargetPath = Path.GetFullPath(targetDirectory + Path.DirectorySeparatorChar);

            using var archive = ZipFile.OpenRead(zipPath);
            foreach (var entry in archive.Entries)
            {
                // GetFullPath resolves "..", so an entry "../evil.dll" lands outside the target
                // and is rejected. Entries extracted before it stay on disk.
                var destinationPath = Path.GetFullPath(Path.Combine(targetDirectory, entry.FullName));
                if (!destinationPath.StartsWith(fullTargetPath, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException($"Zip entry escapes the target directory: {entry.FullName}");
                }

                // Directory entries end with a separator and have no file name.
                if (string.IsNullOrEmpty(entry.Name))
                {
                    Directory.CreateDirectory(destinationPath);
                    continue;
                }

                // Ensures the folders exist even for archives that list files without separate
                // directory entries.
                var parentDir = Path.GetDirectoryName(destinationPath);
                if (!string.IsNullOrEmpty(parentDir))
                {
                    Directory.CreateDirectory(parentDir);
                }

                // A later entry with the same resolved path replaces an earlier one.
                entry.ExtractToFile(destinationPath, overwrite: true);
            }
        }

        private static string SanitizeFileName(string name)
        {
            var invalidChars = Path.GetInvalidFileNameChars();
            // Trimming can leave nothing, so an empty or all-space name falls back to "mod", as
            // does a name of dots only, which would name the folder itself or its parent.
            // Invalid characters become '_', for example "a:b" becomes "a_b".
            var sanitized = new string(name.Select(c => invalidChars.Contains(c) ? '_' : c).ToArray()).Trim();
            return string.IsNullOrEmpty(sanitized.Trim('.')) ? "mod" : sanitized;
        }

        /// <summary>
        /// Errors are swallowed silently, unlike TryDeleteDirectory, which logs them.
        /// </summary>
        private static void TryDeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch
            {
                // Best-effort cleanup.
            }
        }

        /// <summary>
        /// Recursive delete. A failure is logged and not thrown, so callers carry on.
        /// </summary>
        private static void TryDeleteDirectory(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, recursive: true);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[MODIO] Could not delete directory '{path}': {ex.Message}");
            }
        }
    }
}
