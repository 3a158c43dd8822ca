using System.Collections.Generic;
using GameLauncher.Models.Downloads;

namespace GameLauncher.Services.Download;

/// <summary>
/// What download_state.json holds: the running download, the queue and the history.
/// </summary>
public class DownloadStateData
{
    public DownloadQueueItem? CurrentDownload { get; set; }
    public List<DownloadQueueItem>? QueueItems { get; set; }
    public List<DownloadQueueItem>? HistoryItems { get; set; }
}
