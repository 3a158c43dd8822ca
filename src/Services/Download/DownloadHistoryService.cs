/*
 * Keeps an in-memory, newest-first list of download queue items, capped at 50 entries and guarded
 * by one lock so every read and write runs one at a time. Adding, removing and clearing each log a
 * message and raise HistoryChanged; reads hand back copies so callers can iterate without holding
 * the lock. Nothing is saved, so each new instance starts with an empty history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameLauncher.Models.Downloads;
using Microsoft.Extensions.Logging;

namespace GameLauncher.Services.Download;

/// <summary>
/// Implementation of download history service
/// </summary>
public class DownloadHistoryService : IDownloadHistoryService
{
    private readonly ILogger<DownloadHistoryService> _logger;
    private readonly List<DownloadQueueItem> _downloadHistory = new();
    /// <summary>
    /// Single lock shared by every member, including the HistoryCount getter.
    /// </summary>
    private readonly object _historyLock = new();
    private const int MAX_HISTORY_ITEMS = 50;

    public event EventHandler? HistoryChanged;

    public int HistoryCount
    {
        get
        {
            lock (_historyLock)
            {
                return _downloadHistory.Count;
            }
        }
    }

    public DownloadHistoryService(ILogger<DownloadHistoryService> logger)
    {
        _logger = logger;
        _logger.LogInformation("DownloadHistoryService initialized");
    }

    public void AddToHistory(DownloadQueueItem queueItem)
    {
        if (queueItem == null) return;

        lock (_historyLock)
        {
            _downloadHistory.Insert(0, queueItem); // Add to beginning
            
            // Keep only last MAX_HISTORY_ITEMS
            if (_downloadHistory.Count > MAX_HISTORY_ITEMS)
            {
                // Trims from the tail, so the oldest entries go first: with 50 items, inserting
                // one makes 51 and RemoveRange(50, 1) drops the last.
                _downloadHistory.RemoveRange(MAX_HISTORY_ITEMS, 
                    _downloadHistory.Count - MAX_HISTORY_ITEMS);
            }

            _logger.LogInformation($"Added {queueItem.GameInfo.App.Title} to history (Total: {_downloadHistory.Count})");
            // Subscribers are called while the lock is still held.
            HistoryChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public List<DownloadQueueItem> GetHistory()
    {
        lock (_historyLock)
        {
            // Returns a copy, so later adds or removes do not change a list a caller already
            // holds.
            return _downloadHistory.ToList();
        }
    }

    public void ClearHistory()
    {
        lock (_historyLock)
        {
            _downloadHistory.Clear();
            _logger.LogInformation("Download history cleared");
            HistoryChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public void RemoveFromHistory(Guid itemId)
    {
        lock (_historyLock)
        {
            // Only the first item with a matching Id is removed; an unknown Id changes nothing and
            // raises no event.
            var item = _downloadHistory.FirstOrDefault(item => item.Id == itemId);
            if (item != null)
            {
                _downloadHistory.Remove(item);
                _logger.LogInformation($"Removed {item.GameInfo.App.Title} from history");
                HistoryChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public List<DownloadQueueItem> GetHistoryForGame(long gameId, long environmentId)
    {
        // Matches on the string returned by GetUniqueKey(); for gameId 12 and environmentId 3 the
        // key compared is "12_3".
        var uniqueKey = $"{gameId}_{environmentId}";
        lock (_historyLock)
        {
            return _downloadHistory
                .Where(item => item.GetUniqueKey() == uniqueKey)
                .ToList();
        }
    }
}
