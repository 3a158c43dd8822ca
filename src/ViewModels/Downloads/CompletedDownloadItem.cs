using System;

namespace GameLauncher.ViewModels.Downloads
{
    /// <summary>
    /// Represents a completed download item for display in the Recent Downloads section
    /// </summary>
    public class CompletedDownloadItem
    {
        public long GameId { get; set; }
        public string GameName { get; set; } = string.Empty;
        public string EnvironmentName { get; set; } = string.Empty;
        public string EnvironmentColor { get; set; } = string.Empty;
        public string CompletedTime { get; set; } = string.Empty;
        public string? IconUrl { get; set; }
        
        /// <summary>
        /// Both callbacks take the GameId of this item. Either may be null, so callers must check
        /// before invoking.
        /// </summary>
        public Action<long>? OnPlayAction { get; set; }
        public Action<long>? OnRemoveAction { get; set; }
    }
}
