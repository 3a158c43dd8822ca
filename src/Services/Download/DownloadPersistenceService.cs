/*
 * Saves, loads and deletes one JSON file holding DownloadStateData in the launcher's data root,
 * with the path fixed at construction. Every file operation except StateExists catches its own
 * exceptions and only logs them. Failures therefore never reach callers: a failed save or clear
 * just returns, and a failed load returns null, the same as when no file exists.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using GameLauncher.Utilities;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace GameLauncher.Services.Download;

/// <summary>
/// Implementation of download persistence service using JSON files
/// </summary>
public class DownloadPersistenceService : IDownloadPersistenceService
{
    private readonly ILogger<DownloadPersistenceService> _logger;
    /// <summary>
    /// Full path of the single state file that every method reads, writes or deletes.
    /// </summary>
    private readonly string _stateFilePath;

    public DownloadPersistenceService(ILogger<DownloadPersistenceService> logger)
    {
        _logger = logger;
        // Store state file in the launcher's data root directory
        var root = LauncherDataPaths.GetRootDirectory();
        _stateFilePath = Path.Combine(root, "download_state.json");
        
        _logger.LogInformation("DownloadPersistenceService initialized");
    }

    public async Task SaveStateAsync(DownloadStateData stateData)
    {
        try
        {
            var directory = Path.GetDirectoryName(_stateFilePath);
            // The data root may not exist yet on the first save, so it is created before writing.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory!);
            }

            // Indented output keeps the file readable by hand; each save overwrites the whole
            // file.
            var json = JsonConvert.SerializeObject(stateData, Formatting.Indented);
            await File.WriteAllTextAsync(_stateFilePath, json);
            
            _logger.LogInformation($"Download state saved to {_stateFilePath}");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error saving download state");
        }
    }

    public async Task<DownloadStateData?> LoadStateAsync()
    {
        try
        {
            if (!File.Exists(_stateFilePath))
            {
                _logger.LogInformation("No saved download state found");
                return null;
            }

            var json = await File.ReadAllTextAsync(_stateFilePath);
            // A file whose content is the JSON literal null also yields null here, the same result
            // as a missing file.
            var stateData = JsonConvert.DeserializeObject<DownloadStateData>(json);
            
            _logger.LogInformation("Download state loaded successfully");
            return stateData;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading download state");
            return null;
        }
    }

    public async Task ClearStateAsync()
    {
        try
        {
            if (File.Exists(_stateFilePath))
            {
                File.Delete(_stateFilePath);
                _logger.LogInformation("Download state cleared");
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error clearing download state");
        }
        
        // The work above is synchronous; awaiting a completed task keeps the async signature
        // without a real asynchronous step.
        await Task.CompletedTask;
    }

    public bool StateExists()
    {
        // File.Exists returns false rather than throwing for an unreadable or invalid path, so
        // this check cannot fail with an exception.
        return File.Exists(_stateFilePath);
    }
}
