/*
 * Keeps the launcher itself up to date. A server status object is compared with the running build
 * id, and the published Windows build's zip is downloaded into a temp updates folder. The zip is
 * checked against its published SHA-256 and recorded in an XML metadata file, so a later run can
 * reuse it. Applying the update extracts the zip, writes an instruction file, moves in the
 * packaged SelfPatcher and starts it, then shuts the Avalonia app down. The calls are expected in
 * order: CheckForUpdatesAsync, DownloadUpdateAsync, then ApplyUpdateAsync. Each step reads the
 * state the previous one left in AvailableUpdate, CachedUpdate and the flag properties.
 */
using System;
using System.Net.Http;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Reflection;
using GameLauncher.Models;
using GameLauncher.Models.Patcher.Manifest;
using GameLauncher.Models.Security;
using GameLauncher.Models.Update;
using GameLauncher.Services.Platform;
using Avalonia.Threading;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;


namespace GameLauncher.Services.Update
{
    using App = global::GameLauncher.App;
    /// <summary>
    /// No lock guards the state fields, and every event is invoked directly on whichever thread
    /// runs the step that raises it. That includes the progress events raised from inside the
    /// download loop.
    /// </summary>
    public class LauncherSelfUpdateService : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Backing fields for the bindable properties below. They are only assigned through the
        /// private setters, so every change also raises PropertyChanged.
        /// </summary>
        private bool _isUpdateAvailable;
        private bool _isMandatoryUpdate;
        private bool _isUpdateReadyToInstall;
        private bool _isDownloading;
        private bool _isApplyingUpdate;
        private bool _hasUpdateError;
        private double _downloadProgress;
        /// <summary>
        /// Holds the server's build record only while it is newer than the running build.
        /// DownloadUpdateAsync later overwrites its ZipFileSize and ZipFileHash in place, and the
        /// same object becomes the BuildInfo of the saved cache record.
        /// </summary>
        private LastLauncherBuildInfo _availableUpdate;
        /// <summary>
        /// The download recorded on disk, either restored at construction or created after a
        /// verified download. ApplyUpdateAsync requires it, and cleanup, a failed hash recheck or
        /// ClearCacheAsync set it back to null.
        /// </summary>
        private LauncherUpdateCache _cachedUpdate;
        
        // Cache file to track downloaded zip
        private const string CACHE_METADATA_FILE = "update_cache.xml";
        /// <summary>
        /// File name that both FindSelfPatcherExecutable and MoveSelfPatcherFromExtractedFilesAsync
        /// build their paths from.
        /// </summary>
        private const string SELFPATCHER_EXE = "SelfPatcher.exe";
        
        /// <summary>
        /// One client serves every zip download for the service's lifetime and is released in
        /// Dispose.
        /// </summary>
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Temp updates folder from Utility. It holds the downloaded zip, the XML metadata, the
        /// extracted folder and the instruction text file, and the cleanup methods empty or delete
        /// it.
        /// </summary>
        private readonly string _cacheFolderPath;
        private readonly string _cacheMetadataPath;
        /// <summary>
        /// Build id of the running launcher. Every "newer" decision compares against it with a
        /// strict greater-than.
        /// </summary>
        private readonly long _currentBuildId;
        /// <summary>
        /// Exists only while DownloadUpdateAsync runs. CancelDownload and Dispose use it to stop
        /// the transfer, and the download's finally block disposes and clears it.
        /// </summary>
        private CancellationTokenSource? _downloadCancellationTokenSource;

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// UpdateCheckCompleted ends each check that doesn't throw, and its first argument is true
        /// only when a newer build was found. UpdateError reports both thrown failures and rejected
        /// preconditions.
        /// </summary>
        public event EventHandler<UpdateCheckCompletedEventArgs>? UpdateCheckCompleted;
        public event EventHandler<UpdateDownloadProgressEventArgs>? DownloadProgressChanged;
        public event EventHandler<UpdateDownloadCompletedEventArgs>? DownloadCompleted;
        public event EventHandler<UpdateErrorEventArgs>? UpdateError;

        /// <summary>
        /// Every property below follows the same pattern: a public getter and a private setter that
        /// stores and notifies only when the value differs. Repeated assignments of the same value,
        /// as in the reset blocks of CheckForUpdatesAsync, raise no events.
        /// </summary>
        public bool IsUpdateAvailable
        {
            get => _isUpdateAvailable;
            private set
            {
                if (_isUpdateAvailable != value)
                {
                    _isUpdateAvailable = value;
                    OnPropertyChanged(nameof(IsUpdateAvailable));
                }
            }
        }

        public bool IsMandatoryUpdate
        {
            get => _isMandatoryUpdate;
            private set
            {
                if (_isMandatoryUpdate != value)
                {
                    _isMandatoryUpdate = value;
                    OnPropertyChanged(nameof(IsMandatoryUpdate));
                }
            }
        }

        public bool IsUpdateReadyToInstall
        {
            get => _isUpdateReadyToInstall;
            private set
            {
                if (_isUpdateReadyToInstall != value)
                {
                    _isUpdateReadyToInstall = value;
                    OnPropertyChanged(nameof(IsUpdateReadyToInstall));
                }
            }
        }

        public bool IsDownloading
        {
            get => _isDownloading;
            private set
            {
                if (_isDownloading != value)
                {
                    _isDownloading = value;
                    OnPropertyChanged(nameof(IsDownloading));
                }
            }
        }

        public bool IsApplyingUpdate
        {
            get => _isApplyingUpdate;
            private set
            {
                if (_isApplyingUpdate != value)
                {
                    _isApplyingUpdate = value;
                    OnPropertyChanged(nameof(IsApplyingUpdate));
                }
            }
        }

        public bool HasUpdateError
        {
            get => _hasUpdateError;
            private set
            {
                if (_hasUpdateError != value)
                {
                    _hasUpdateError = value;
                    OnPropertyChanged(nameof(HasUpdateError));
                }
            }
        }

        public double DownloadProgress
        {
            get => _downloadProgress;
            private set
            {
                // Changes of 0.001 percentage points or less are dropped. For example, 50.0004
                // arriving after 50.0 keeps 50.0 and raises nothing, while a reset to 0 from real
                // progress still notifies.
                if (Math.Abs(_downloadProgress - value) > 0.001)
                {
                    _downloadProgress = value;
                    OnPropertyChanged(nameof(DownloadProgress));
                }
            }
        }

        public LastLauncherBuildInfo? AvailableUpdate
        {
            get => _availableUpdate;
            private set
            {
                if (_availableUpdate != value)
                {
                    _availableUpdate = value;
                    OnPropertyChanged(nameof(AvailableUpdate));
                }
            }
        }

        public LauncherUpdateCache? CachedUpdate
        {
            get => _cachedUpdate;
            private set
            {
                if (_cachedUpdate != value)
                {
                    _cachedUpdate = value;
                    OnPropertyChanged(nameof(CachedUpdate));
                }
            }
        }

        /// <summary>
        /// The folder is created here so later file writes can assume it exists. Loading the
        /// metadata at construction means CachedUpdate and IsUpdateReadyToInstall can already be
        /// set before the first check, for a zip downloaded in an earlier run.
        /// </summary>
        public LauncherSelfUpdateService(long currentBuildId)
        {
            _httpClient = new HttpClient();
            _currentBuildId = currentBuildId;
            _cacheFolderPath = Utility.GetTempUpdatesDirectory();
            _cacheMetadataPath = Path.Combine(_cacheFolderPath, CACHE_METADATA_FILE);
            
            // Ensure cache directory exists
            Directory.CreateDirectory(_cacheFolderPath);
            
            // Load any existing cached update
            LoadCachedUpdate();
        }

        /// <summary>
        /// Decides availability from the Windows entry of the status object, then settles whether a
        /// cached download can be installed. Normal paths end with UpdateCheckCompleted. An
        /// exception resets the flags and raises UpdateError instead.
        /// </summary>
        public async Task CheckForUpdatesAsync(LauncherStatusJSON launcherStatus)
        {
            try
            {
                // Check if running as packaged app (special case)
                if (PackagedAppInfo.IsPackaged)
                {
                    // Packaged installs never self-update, so all state is cleared and the check
                    // reports no update without reading the status object.
                    IsUpdateAvailable = false;
                    AvailableUpdate = null;
                    IsUpdateReadyToInstall = false;
                    IsApplyingUpdate = false;
                    HasUpdateError = false;
                    IsMandatoryUpdate = false;
                    
                    Console.WriteLine("[SELF-UPDATE] Running as a packaged app; updates are delivered by the Microsoft Store.");
                    UpdateCheckCompleted?.Invoke(this, new UpdateCheckCompletedEventArgs(false, null, "Updates are managed by the Microsoft Store"));
                    return;
                }

                var windowsBuild = launcherStatus.LastLauncherBuilds?.Windows;
                if (windowsBuild == null)
                {
                    // Without a Windows build record there is nothing to compare, so the same full
                    // reset applies.
                    IsUpdateAvailable = false;
                    AvailableUpdate = null;
                    IsUpdateReadyToInstall = false;
                    IsApplyingUpdate = false;
                    HasUpdateError = false;
                    IsMandatoryUpdate = false;
                    
                    UpdateCheckCompleted?.Invoke(this, new UpdateCheckCompletedEventArgs(false, null, "No Windows build information available"));
                    return;
                }

                // Only strictly newer builds count: with current build 120, a published 121 is an
                // update, while 120 or 119 is not.
                bool updateAvailable = windowsBuild.LauncherBuildId > _currentBuildId;
                IsUpdateAvailable = updateAvailable;
                // AvailableUpdate is assigned here because DownloadUpdateAsync reads it after the
                // check.
                AvailableUpdate = updateAvailable ? windowsBuild : null;

                // Check if it's a mandatory update (current build is below minimum required)
                bool isMandatory = false;
                if (launcherStatus.MinimumRequiredBuildId.HasValue && 
                    launcherStatus.MinimumRequiredBuildId.Value > 0)
                {
                    // The update is mandatory when the running build is below a positive minimum.
                    // Current 100 with minimum 105 gives true, current 100 with minimum 100 gives
                    // false, and a missing or zero minimum disables the rule.
                    isMandatory = _currentBuildId < launcherStatus.MinimumRequiredBuildId.Value;
                }
                IsMandatoryUpdate = isMandatory;

                if (!updateAvailable)
                {
                    IsUpdateReadyToInstall = false;
                    IsApplyingUpdate = false;
                    HasUpdateError = false;
                    // Being up to date overrides the mandatory result computed above, so a minimum
                    // above the latest published build never leaves the flag set.
                    IsMandatoryUpdate = false;
                    
                    // Clean up any cached zip if we're up to date
                    await CleanupTempCacheAsync();
                    
                    UpdateCheckCompleted?.Invoke(this, new UpdateCheckCompletedEventArgs(false, null, "Current build is up to date"));
                    return;
                }

                // Check if we already have the update cached
                await CheckCachedUpdateStatus(windowsBuild);
                
                // Mandatory takes precedence over readiness: a mandatory update that is already
                // downloaded still reports the critical message.
                string message = IsMandatoryUpdate ? "Critical update required - launcher must be updated to continue" : 
                                IsUpdateReadyToInstall ? "Update ready to install" : "Update available for download";
                
                UpdateCheckCompleted?.Invoke(this,
                    new UpdateCheckCompletedEventArgs(true, windowsBuild, message));
            }
            catch (Exception ex)
            {
                // Any failure, including one while hashing a cached zip, leaves the service
                // reporting no update and no error flag. Listeners learn of it only through
                // UpdateError.
                IsUpdateAvailable = false;
                AvailableUpdate = null;
                IsUpdateReadyToInstall = false;
                IsApplyingUpdate = false;
                HasUpdateError = false;
                
                App.LogErrorToFile($"LauncherSelfUpdateService: Error checking for updates: {ex.Message}");
                UpdateError?.Invoke(this, new UpdateErrorEventArgs("Failed to check for updates", ex));
            }
        }

        /// <summary>
        /// Downloads the zip for AvailableUpdate, verifies it, records it in the metadata file and
        /// marks it ready to install; a check that found an update must come first. Cancellation
        /// ends with an unsuccessful DownloadCompleted and no UpdateError, while other failures
        /// raise both.
        /// </summary>
        public async Task DownloadUpdateAsync()
        {
            if (AvailableUpdate == null || string.IsNullOrEmpty(AvailableUpdate.DownloadZipUrl))
            {
                UpdateError?.Invoke(this, new UpdateErrorEventArgs ("No update available to download", null));
                return;
            }

            // A second call while a download runs returns without any event. This test comes after
            // the precondition test, so a missing update is still reported.
            if (IsDownloading)
                return;

            try
            {
                IsDownloading = true;
                DownloadProgress = 0;
                _downloadCancellationTokenSource = new CancellationTokenSource();

                // Create filename for the zip
                string zipFileName = AvailableUpdate.ZipFileName ?? 
                                   $"launcher_build_{AvailableUpdate.LauncherBuildId}.zip";
                // When the record has no zip name, one is built from the build id: build 42 gives
                // launcher_build_42.zip. FileMode.Create in the download overwrites an existing
                // file with that name.
                string zipFilePath = Path.Combine(_cacheFolderPath, zipFileName);

                // Download the zip file
                await DownloadFileWithProgressAsync(AvailableUpdate.DownloadZipUrl, zipFilePath, _downloadCancellationTokenSource.Token);

                // Extract executable name without moving files
                ExtractExecutableInfo(zipFilePath);
                
                // Calculate and verify hash
                string calculatedHash = await CalculateFileHashAsync(zipFilePath);
                // A published hash is required: an empty or blank expected value counts as a
                // mismatch, so the zip is deleted and the download fails.
                string? expectedHash = AvailableUpdate.ZipFileHash;
                if (string.IsNullOrWhiteSpace(expectedHash) || !HashMatches(calculatedHash, expectedHash))
                {
                    File.Delete(zipFilePath);
                    throw new InvalidDataException("Update package hash does not match the published hash");
                }
                // The size is read after verification, so the metadata records the bytes actually
                // on disk.
                long calculatedSize = new FileInfo(zipFilePath).Length;

                // Update build info with calculated values
                AvailableUpdate.ZipFileSize = calculatedSize;
                // The stored hash becomes the Base64 digest computed here, even if the server
                // published hex. CheckCachedUpdateStatus later compares this stored value with a
                // fresh Base64 digest by exact string match.
                AvailableUpdate.ZipFileHash = calculatedHash;
                
                // Save cache metadata
                var cacheData = new LauncherUpdateCache
                {
                    BuildInfo = AvailableUpdate,
                    DownloadedAt = DateTime.UtcNow,
                    IsDownloadComplete = true,
                    ZipFilePath = zipFilePath
                };
                
                // The metadata is written before the in-memory state changes, so a later launcher
                // start can restore this download through LoadCachedUpdate.
                SaveCacheMetadata(cacheData);
                CachedUpdate = cacheData;
                IsUpdateReadyToInstall = true;

                DownloadCompleted?.Invoke(this, new UpdateDownloadCompletedEventArgs(true, zipFilePath, null));
            }
            catch (OperationCanceledException)
            {
                // Cancellation from CancelDownload arrives as OperationCanceledException and is
                // reported only as an unsuccessful completion.
                DownloadCompleted?.Invoke(this, new UpdateDownloadCompletedEventArgs(false, null, "Download was cancelled"));
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"LauncherSelfUpdateService: Download failed: {ex.Message}");
                UpdateError?.Invoke(this, new UpdateErrorEventArgs("Download failed", ex));
                DownloadCompleted?.Invoke(this, new UpdateDownloadCompletedEventArgs(false, null, ex.Message));
            }
            finally
            {
                // Runs on every outcome, so a new download can start and CancelDownload does
                // nothing until then.
                IsDownloading = false;
                _downloadCancellationTokenSource?.Dispose();
                _downloadCancellationTokenSource = null;
            }
        }

        /// <summary>
        /// Only signals the token. The running DownloadUpdateAsync observes it in the HTTP request
        /// or the read and write loop and reports the cancellation itself.
        /// </summary>
        public void CancelDownload()
        {
            if (IsDownloading && _downloadCancellationTokenSource != null)
            {
                _downloadCancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Installs the download recorded in CachedUpdate. Without IsUpdateReadyToInstall and a zip
        /// path it only raises UpdateError.
        /// </summary>
        public async Task ApplyUpdateAsync()
        {
            if (!IsUpdateReadyToInstall || CachedUpdate == null || string.IsNullOrEmpty(CachedUpdate.ZipFilePath))
            {
                UpdateError?.Invoke(this, new UpdateErrorEventArgs("No update ready to install", null));
                return;
            }

            try
            {
                // Clear any previous error state
                HasUpdateError = false;
                IsApplyingUpdate = true;
                
                // SelfPatcher replaces the running launcher executable; that requires administrator rights.
                // Request elevation upfront so users see a UAC prompt rather than a cryptic failure later.
                if (!AdminPermissionManager.IsRunningAsAdministrator())
                {
                    App.LogErrorToFile("LauncherSelfUpdateService: Administrator privileges required to apply launcher update (replace running executable)");
                    // A true result from the elevation request ends this call with no event and
                    // IsApplyingUpdate left true. Only a false result is treated as cancelled
                    // elevation and clears the flag.
                    if (AdminPermissionManager.RequestElevationDirectly("apply the launcher update", "--apply-pending-update"))
                        return;

                    IsApplyingUpdate = false;
                    UpdateError?.Invoke(this, new UpdateErrorEventArgs("Update cancelled: Administrator elevation was cancelled or failed", null));
                    return;
                }

                // Reached only when already elevated. ProceedWithUpdateAsync handles its own
                // exceptions, so the catch below sees failures raised before this call.
                await ProceedWithUpdateAsync();
            }
            catch (Exception ex)
            {
                HasUpdateError = true;
                IsApplyingUpdate = false;
                App.LogErrorToFile($"LauncherSelfUpdateService: Failed to apply update: {ex.Message}");
                UpdateError?.Invoke(this, new UpdateErrorEventArgs("Failed to apply update", ex));
            }
        }
        
        /// <summary>
        /// Prepares the patcher's files on a background thread, starts the patcher and queues the
        /// app's shutdown. Inside that step the order matters: PrepareUpdateInstructionsAsync
        /// extracts the zip that MoveSelfPatcherFromExtractedFilesAsync reads, and the move runs
        /// before FindSelfPatcherExecutable so the packaged copy is the one found. Any failure sets
        /// HasUpdateError, clears IsApplyingUpdate and raises UpdateError without rethrowing.
        /// </summary>
        private async Task ProceedWithUpdateAsync()
        {
            try
            {
                // Move file operations to a background thread to avoid UI deadlock
                var (updateInstructionsPath, completedInstructionsPath, currentExecutablePath, selfPatcherExePath) = await Task.Run(async () =>
                {
                    // Prepare update instructions
                    var instructionsPath = await PrepareUpdateInstructionsAsync();
                    
                    // Set up paths on background thread
                    var completedPath = Path.Combine(_cacheFolderPath, "completed_instructions.txt");
                    // Resolves the running executable's path the same way as
                    // PrepareUpdateInstructionsAsync, except that the last fallback scans the
                    // current working directory rather than the base directory. The result becomes
                    // the patcher's third argument.
                    var execPath = Process.GetCurrentProcess().MainModule?.FileName;
                    
                    if (string.IsNullOrEmpty(execPath))
                    {
                        var assembly = Assembly.GetEntryAssembly();
                        execPath = assembly?.Location;

                        if (string.IsNullOrEmpty(execPath) || execPath.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                        {
                            var currentDir = Directory.GetCurrentDirectory();
                            var exeFiles = Directory.GetFiles(currentDir, "*.exe");
                            // With several executables in the folder, the first one returned is
                            // used. With none, GameLauncher.exe in that folder is assumed whether
                            // or not it exists.
                            execPath = exeFiles.Length > 0 ? exeFiles[0] : Path.Combine(currentDir, "GameLauncher.exe");
                        }
                    }

                    // Move SelfPatcher from extracted files
                    await MoveSelfPatcherFromExtractedFilesAsync();

                    // Find SelfPatcher
                    var selfPatcherPath = FindSelfPatcherExecutable();
                    // A package without a SelfPatcher folder still works if a patcher already sits
                    // in either searched location. The update stops here only when both searches
                    // miss.
                    if (string.IsNullOrEmpty(selfPatcherPath))
                    {
                        throw new FileNotFoundException("SelfPatcher.exe not found in SelfPatcher folder");
                    }
                    
                    return (instructionsPath, completedPath, execPath, selfPatcherPath);
                });

                // Start SelfPatcher
                var processStartInfo = new ProcessStartInfo
                {
                    FileName = selfPatcherExePath,
                    Arguments = $"\"{updateInstructionsPath}\" \"{completedInstructionsPath}\" \"{currentExecutablePath}\"",
                    UseShellExecute = false,
                    CreateNoWindow = false
                };

                // Arguments are passed quoted and in this order: the instruction file, the
                // completed_instructions.txt path in the cache folder, and the running
                // executable's path.
                var process = Process.Start(processStartInfo);
                if (process == null)
                {
                    throw new InvalidOperationException("Failed to start SelfPatcher process");
                }

                // Give SelfPatcher a moment to start up before shutting down
                await Task.Delay(1000);

                // Shutdown the launcher
                if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
                {
                    // The shutdown is queued on the UI thread and not awaited. Without a classic
                    // desktop lifetime, the launcher keeps running alongside the patcher.
                    Dispatcher.UIThread.InvokeAsync(() => lifetime.Shutdown(0));
                }
            }
            catch (Exception ex)
            {
                HasUpdateError = true;
                IsApplyingUpdate = false;
                App.LogErrorToFile($"LauncherSelfUpdateService: Failed during update process: {ex.Message}");
                UpdateError?.Invoke(this, new UpdateErrorEventArgs("Failed during update process", ex));
            }
        }

        /// <summary>
        /// Synchronous despite the Task signature. It removes the whole cache folder, including the
        /// metadata, the zip and the extracted files, recreates it empty, then clears the in-memory
        /// state. A missing folder is not created, and a failure skips the state reset and raises
        /// UpdateError.
        /// </summary>
        public Task ClearCacheAsync()
        {
            try
            {
                if (Directory.Exists(_cacheFolderPath))
                {
                    Directory.Delete(_cacheFolderPath, true);
                    Directory.CreateDirectory(_cacheFolderPath);
                }
                CachedUpdate = null;
                IsUpdateReadyToInstall = false;
                IsApplyingUpdate = false;
                HasUpdateError = false;
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"LauncherSelfUpdateService: Failed to clear cache: {ex.Message}");
                UpdateError?.Invoke(this, new UpdateErrorEventArgs("Failed to clear cache", ex));
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Restores a completed download from the XML metadata only if the zip is still present and
        /// its build is newer than the running one. The hash isn't checked here but in
        /// CheckCachedUpdateStatus during the next check. Unreadable or malformed metadata is only
        /// logged, leaving nothing cached.
        /// </summary>
        private void LoadCachedUpdate()
        {
            try
            {
                if (!File.Exists(_cacheMetadataPath))
                    return;

                var serializer = new XmlSerializer(typeof(LauncherUpdateCache));
                using var stream = new FileStream(_cacheMetadataPath, FileMode.Open);
                var cacheData = (LauncherUpdateCache)serializer.Deserialize(stream)!;

                // Verify the cached zip still exists and matches
                if (cacheData != null && 
                    cacheData.IsDownloadComplete && 
                    !string.IsNullOrEmpty(cacheData.ZipFilePath) && 
                    File.Exists(cacheData.ZipFilePath) &&
                    cacheData.BuildInfo != null &&
                    cacheData.BuildInfo.LauncherBuildId > _currentBuildId)
                {
                    CachedUpdate = cacheData;
                    IsUpdateReadyToInstall = true;
                }
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"LauncherSelfUpdateService: Failed to load cached update: {ex.Message}");
            }
        }

        /// <summary>
        /// A cached zip counts as installable only when it has the published build id, is complete
        /// and present on disk, and its fresh Base64 SHA-256 equals the stored hash. A failed test
        /// for the same build drops only the in-memory reference, leaving the files on disk. A
        /// cache for another build id stays in CachedUpdate, but the ready flag ends false.
        /// </summary>
        private async Task CheckCachedUpdateStatus(LastLauncherBuildInfo availableBuild)
        {
            // Check if we have a valid cached update for the current available build
            if (CachedUpdate != null && 
                CachedUpdate.BuildInfo != null &&
                CachedUpdate.BuildInfo.LauncherBuildId == availableBuild.LauncherBuildId)
            {
                // Verify the cached file is still valid
                if (!string.IsNullOrEmpty(CachedUpdate.ZipFilePath) && 
                    File.Exists(CachedUpdate.ZipFilePath) && 
                    CachedUpdate.IsDownloadComplete)
                {
                    // Quick hash check to ensure file wasn't corrupted
                    string currentHash = await CalculateFileHashAsync(CachedUpdate.ZipFilePath);
                    if (currentHash == CachedUpdate.BuildInfo.ZipFileHash)
                    {
                        IsUpdateReadyToInstall = true;
                        return;
                    }
                }
                
                // Cache is invalid, clear it
                CachedUpdate = null;
            }
            
            IsUpdateReadyToInstall = false;
        }

        /// <summary>
        /// Streams the response body to the file in 8192-byte chunks, so the whole zip is never
        /// held in memory, and reports progress after each chunk. A non-success status throws
        /// before the file is created.
        /// </summary>
        private async Task<string> DownloadFileWithProgressAsync(string url, string filePath, CancellationToken cancellationToken)
        {
            using var response = await _httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            response.EnsureSuccessStatusCode();

            // -1 marks a missing Content-Length. With it, or with a zero length, the loop still
            // downloads everything but raises no progress.
            var totalBytes = response.Content.Headers.ContentLength ?? -1L;
            var totalBytesRead = 0L;

            using var contentStream = await response.Content.ReadAsStreamAsync();
            using var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);

            var buffer = new byte[8192];
            bool isMoreToRead = true;

            do
            {
                var bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
                if (bytesRead == 0)
                {
                    isMoreToRead = false;
                    continue;
                }

                await fileStream.WriteAsync(buffer, 0, bytesRead, cancellationToken);
                totalBytesRead += bytesRead;

                if (totalBytes > 0)
                {
                    // For example, 4,096,000 of 8,192,000 bytes gives 50.0; the value is a
                    // percentage from 0 to 100, not a fraction.
                    var progressPercentage = (double)totalBytesRead / totalBytes * 100;
                    DownloadProgress = progressPercentage;
                    DownloadProgressChanged?.Invoke(this,
                        new UpdateDownloadProgressEventArgs(progressPercentage, totalBytesRead, totalBytes));
                }
            } while (isMoreToRead);

            return filePath;
        }

        /// <summary>
        /// Returns the file name of the first entry ending in .exe, or null when there is none.
        /// Opening throws for a file that isn't a readable zip, which fails the download before
        /// hashing.
        /// </summary>
        private string? ExtractExecutableInfo(string zipFilePath)
        {
            using var archive = ZipFile.OpenRead(zipFilePath);
            foreach (var entry in archive.Entries)
            {
                if (entry.Name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                {
                    return entry.Name;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the SHA-256 of the file's bytes as Base64, a 44-character string for the 32-byte
        /// digest. The hashing runs on the thread pool while the file stays open.
        /// </summary>
        private async Task<string> CalculateFileHashAsync(string filePath)
        {
            using var sha256 = SHA256.Create();
            using var stream = File.OpenRead(filePath);
            var hashBytes = await Task.Run(() => sha256.ComputeHash(stream));
            return Convert.ToBase64String(hashBytes);
        }

        /// <summary>
        /// Accepts the published hash either in the same Base64 form, compared exactly, or as hex
        /// in any letter case, compared after converting the digest. For SHA-256 that means a
        /// 44-character Base64 or a 64-character hex string, with surrounding whitespace ignored.
        /// </summary>
        private static bool HashMatches(string calculatedBase64, string expectedHash)
        {
            var expected = expectedHash.Trim();
            if (string.Equals(calculatedBase64, expected, StringComparison.Ordinal))
                return true;
            var calculatedHex = Convert.ToHexString(Convert.FromBase64String(calculatedBase64));
            return string.Equals(calculatedHex, expected, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Overwrites any earlier metadata file, so the file always holds a single record, for the
        /// most recent verified download.
        /// </summary>
        private void SaveCacheMetadata(LauncherUpdateCache cacheData)
        {
            var serializer = new XmlSerializer(typeof(LauncherUpdateCache));
            using var stream = new FileStream(_cacheMetadataPath, FileMode.Create);
            serializer.Serialize(stream, cacheData);
        }

        /// <summary>
        /// Extracts the cached zip into a fresh extracted folder, picks the package's executable
        /// and writes the instruction text the patcher receives, returning that file's path. Throws
        /// when nothing is cached or the package holds no executable.
        /// </summary>
        private async Task<string> PrepareUpdateInstructionsAsync()
        {
            if (CachedUpdate?.BuildInfo == null || string.IsNullOrEmpty(CachedUpdate.ZipFilePath))
            {
                throw new InvalidOperationException("No cached update available");
            }

            var instructionsPath = Path.Combine(_cacheFolderPath, "update_instructions.txt");
            // The new executable goes where the running launcher lives (its base directory),
            // whatever the working directory.
            var updateFolder = AppContext.BaseDirectory;
            // Falls back to the entry assembly and then to scanning the base directory, since a
            // .dll location is not accepted as the executable. With no executable found,
            // GameLauncher.exe there is assumed.
            var currentExePath = Process.GetCurrentProcess().MainModule?.FileName;
            
            // Handle case where MainModule is null
            if (string.IsNullOrEmpty(currentExePath))
            {
                var assembly = Assembly.GetEntryAssembly();
                currentExePath = assembly?.Location;

                // If still null or it's a .dll, find the launcher executable
                if (string.IsNullOrEmpty(currentExePath) || currentExePath.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                {
                    var launcherExeFiles = Directory.GetFiles(updateFolder, "*.exe");
                    currentExePath = launcherExeFiles.Length > 0 ? launcherExeFiles[0] : Path.Combine(updateFolder, "GameLauncher.exe");
                }
            }

            // Extract zip contents to a temp directory to get the executable
            string extractedPath = Path.Combine(_cacheFolderPath, "extracted");
            // The old folder is removed first because ExtractToDirectory throws on files that
            // already exist, so a second attempt would otherwise fail.
            if (Directory.Exists(extractedPath))
            {
                Directory.Delete(extractedPath, true);
            }

            ZipFile.ExtractToDirectory(CachedUpdate.ZipFilePath, extractedPath);

            // Find the new executable
            string newExecutablePath = string.Empty;
            // Takes the first .exe returned from anywhere under the extracted tree, subfolders
            // included, in whatever order the file system enumeration yields.
            var exeFiles = Directory.GetFiles(extractedPath, "*.exe", SearchOption.AllDirectories);
            foreach (var exeFile in exeFiles)
            {
                newExecutablePath = exeFile;
                break;
            }

            if (string.IsNullOrEmpty(newExecutablePath))
            {
                throw new FileNotFoundException("No executable found in update package");
            }

            // Create instructions in format expected by SelfPatcher
            string instructions = $"{CachedUpdate.BuildInfo.LauncherBuildId}><";
            
            // Check if we need to delete the currently running executable
            string currentExeName = Path.GetFileName(currentExePath);
            string newExeName = Path.GetFileName(newExecutablePath);
            // The new executable goes into the launcher's base directory under its own file name.
            string destinationPath = Path.Combine(updateFolder, newExeName);
            
            // Only add delete instruction if the executable name is different
            if (!string.Equals(currentExeName, newExeName, StringComparison.OrdinalIgnoreCase))
            {
                // Each field is followed by ><: the build id, an optional _#DELETE#_ with a path,
                // then _#MOVE#_ with source and destination. For build 57 shipping
                // GameLauncher.exe while Old.exe runs, the text is 57><_#DELETE#_>< and Old.exe's
                // path. It continues with ><_#MOVE#_><, the extracted path, >< and the
                // base-directory path, ending in ><.
                instructions += $"_#DELETE#_><{currentExePath}><";
            }
            
            // Always add move instruction for the new executable
            instructions += $"_#MOVE#_><{newExecutablePath}><{destinationPath}><";

            // Written as UTF-8 text, overwriting an earlier instruction file.
            await File.WriteAllTextAsync(instructionsPath, instructions);

            return instructionsPath;
        }

        /// <summary>
        /// Looks where PatchUtils places the self-patcher: the SelfPatcher folder beside the launcher.
        /// </summary>
        private string? FindSelfPatcherExecutable()
        {
            // Try in the SelfPatcher folder beside the launcher
            var selfPatcherPath = GameLauncherCore.PatchUtils.GetDefaultSelfPatcherExecutablePath(SELFPATCHER_EXE);
            if (File.Exists(selfPatcherPath))
            {
                return selfPatcherPath;
            }

            // Try in the SelfPatcher folder in the application base directory
            var baseSelfPatcherPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SelfPatcher", SELFPATCHER_EXE);
            if (File.Exists(baseSelfPatcherPath))
            {
                return baseSelfPatcherPath;
            }

            // Null makes ProceedWithUpdateAsync fail with FileNotFoundException.
            return null;
        }

        /// <summary>
        /// Moves every file of the package's SelfPatcher folder, keeping relative paths, into the
        /// directory holding the default patcher executable, replacing files already there. A
        /// missing extracted or SelfPatcher folder is only logged, so an installed patcher is then
        /// used as is.
        /// </summary>
        private async Task MoveSelfPatcherFromExtractedFilesAsync()
        {
            try
            {
                var extractedPath = Path.Combine(_cacheFolderPath, "extracted");
                if (!Directory.Exists(extractedPath))
                {
                    App.LogErrorToFile("LauncherSelfUpdateService: Extracted files directory not found, skipping SelfPatcher move");
                    return;
                }

                var extractedSelfPatcherPath = Path.Combine(extractedPath, "SelfPatcher");
                if (!Directory.Exists(extractedSelfPatcherPath))
                {
                    App.LogErrorToFile("LauncherSelfUpdateService: SelfPatcher folder not found in update package");
                    return;
                }

                var targetSelfPatcherPath = Path.GetDirectoryName(GameLauncherCore.PatchUtils.GetDefaultSelfPatcherExecutablePath(SELFPATCHER_EXE))!;
                
                // Check permissions for writing to SelfPatcher directory
                var permissionCheck = AdminPermissionManager.CheckUpdatePermissions(targetSelfPatcherPath, "update SelfPatcher files");
                // Stops before touching any file when the permission check says elevation is
                // needed and not held.
                if (permissionCheck.RequiresElevation && !permissionCheck.HasPermission)
                {
                    throw new UnauthorizedAccessException($"Administrator permissions required to update SelfPatcher: {permissionCheck.Message}");
                }

                Directory.CreateDirectory(targetSelfPatcherPath);

                // Get all files and subdirectories in the extracted SelfPatcher folder
                var allFiles = Directory.GetFiles(extractedSelfPatcherPath, "*", SearchOption.AllDirectories);
                
                foreach (var sourceFile in allFiles)
                {
                    // Calculate relative path from the extracted SelfPatcher folder
                    var relativePath = Path.GetRelativePath(extractedSelfPatcherPath, sourceFile);
                    var targetFile = Path.Combine(targetSelfPatcherPath, relativePath);
                    
                    // Ensure target directory exists
                    var targetDir = Path.GetDirectoryName(targetFile);
                    if (!string.IsNullOrEmpty(targetDir))
                    {
                        Directory.CreateDirectory(targetDir);
                    }

                    // Move the file (delete if exists and then move)
                    await Task.Run(() =>
                    {
                        try
                        {
                            // The two-argument File.Move fails on an existing target, hence the
                            // delete first.
                            if (File.Exists(targetFile))
                            {
                                File.Delete(targetFile);
                            }
                            File.Move(sourceFile, targetFile);
                        }
                        catch (UnauthorizedAccessException ex)
                        {
                            // The wrappers add both paths to the message and keep the original as
                            // InnerException.
                            throw new UnauthorizedAccessException($"Permission denied moving SelfPatcher file '{sourceFile}' to '{targetFile}': {ex.Message}", ex);
                        }
                        catch (IOException ex)
                        {
                            throw new IOException($"I/O error moving SelfPatcher file '{sourceFile}' to '{targetFile}': {ex.Message}", ex);
                        }
                    });
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // Permission failures, from the check or from a move, reach ProceedWithUpdateAsync
                // and abort the update.
                App.LogErrorToFile($"LauncherSelfUpdateService: Permission denied moving SelfPatcher files: {ex.Message}");
                throw; // Re-throw permission errors to be handled by the caller
            }
            catch (Exception ex)
            {
                // Other failures, such as an I/O error partway through, are logged and swallowed,
                // and only one whose inner exception is a permission error is rethrown. Files
                // moved before the error stay moved, and the update continues with whichever
                // patcher is found.
                App.LogErrorToFile($"LauncherSelfUpdateService: Failed to move SelfPatcher from extracted files: {ex.Message}");
                // Don't throw for other errors - we can still proceed with the update
                if (ex is UnauthorizedAccessException || ex.InnerException is UnauthorizedAccessException)
                {
                    throw; // Re-throw if it's permission-related
                }
            }
        }

        /// <summary>
        /// Empties the cache folder but keeps the folder itself. Each file and subfolder is deleted
        /// separately, so one locked item doesn't stop the rest, and failures are logged per item.
        /// The in-memory cache state is cleared even when some deletions failed.
        /// </summary>
        private async Task CleanupTempCacheAsync()
        {
            try
            {
                // Run cleanup on background thread to avoid blocking
                await Task.Run(() =>
                {
                    if (Directory.Exists(_cacheFolderPath))
                    {
                        var cacheDir = new DirectoryInfo(_cacheFolderPath);
                        
                        // Delete all files in cache directory
                        foreach (var file in cacheDir.GetFiles())
                        {
                            try
                            {
                                file.Delete();
                            }
                            catch (Exception ex)
                            {
                                // Log individual file deletion failure but continue
                                App.LogErrorToFile($"LauncherSelfUpdateService: Failed to delete cache file {file.Name}: {ex.Message}");
                            }
                        }
                        
                        // Delete subdirectories
                        foreach (var subDir in cacheDir.GetDirectories())
                        {
                            try
                            {
                                subDir.Delete(true);
                            }
                            catch (Exception ex)
                            {
                                // Log individual directory deletion failure but continue
                                App.LogErrorToFile($"LauncherSelfUpdateService: Failed to delete cache directory {subDir.Name}: {ex.Message}");
                            }
                        }
                    }
                });
                
                // Clear cached update references regardless
                CachedUpdate = null;
                IsUpdateReadyToInstall = false;
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"LauncherSelfUpdateService: Failed to cleanup temp cache: {ex.Message}");
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            // Raised synchronously on the thread that changed the property.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            // Cancels a running download before the token source and the HTTP client are disposed.
            _downloadCancellationTokenSource?.Cancel();
            _downloadCancellationTokenSource?.Dispose();
            _httpClient?.Dispose();
        }
    }

    /// <summary>
    /// Payload of UpdateCheckCompleted: UpdateAvailable is true only together with the newer build
    /// record in UpdateInfo. Message is the status text chosen by the check.
    /// </summary>
    public class UpdateCheckCompletedEventArgs : EventArgs
    {
        public bool UpdateAvailable { get; }
        public LastLauncherBuildInfo? UpdateInfo { get; }
        public string? Message { get; }

        public UpdateCheckCompletedEventArgs(bool updateAvailable, LastLauncherBuildInfo? updateInfo, string? message)
        {
            UpdateAvailable = updateAvailable;
            UpdateInfo = updateInfo;
            Message = message;
        }
    }

    /// <summary>
    /// Only raised when the total length is known and positive, so TotalBytes is never -1 here, and
    /// ProgressPercentage runs from just above 0 up to 100.
    /// </summary>
    public class UpdateDownloadProgressEventArgs : EventArgs
    {
        public double ProgressPercentage { get; }
        public long BytesReceived { get; }
        public long TotalBytes { get; }

        public UpdateDownloadProgressEventArgs(double progressPercentage, long bytesReceived, long totalBytes)
        {
            ProgressPercentage = progressPercentage;
            BytesReceived = bytesReceived;
            TotalBytes = totalBytes;
        }
    }

    /// <summary>
    /// Success comes with the zip path and no Error. Failures carry no path and a message, which is
    /// "Download was cancelled" after cancellation.
    /// </summary>
    public class UpdateDownloadCompletedEventArgs : EventArgs
    {
        public bool Success { get; }
        public string? FilePath { get; }
        public string? Error { get; }

        public UpdateDownloadCompletedEventArgs(bool success, string? filePath, string? error)
        {
            Success = success;
            FilePath = filePath;
            Error = error;
        }
    }

    /// <summary>
    /// Exception is null for rejected preconditions such as nothing to download or install, and set
    /// when an operation threw.
    /// </summary>
    public class UpdateErrorEventArgs : EventArgs
    {
        public string Message { get; }
        public Exception? Exception { get; }

        public UpdateErrorEventArgs(string message, Exception? exception)
        {
            Message = message;
            Exception = exception;
        }
    }
}
