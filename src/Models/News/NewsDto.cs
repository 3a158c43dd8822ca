/*
 * Describes a news entry record with its identity, status and type. It also holds optional links
 * to an app or launcher, the feed content, categories, version snapshots and analytics.
 */
using System.Collections.Generic;
using GameLauncher.API.Models.AppModel;
using GameLauncher.Models.App;

namespace GameLauncher.Models.News
{
    public class NewsDto
    {
        public long Id { get; set; }

        public string Name { get; set; } = string.Empty;
        
        public string Description { get; set; } = string.Empty;

        public NewsStatusDto Status { get; set; }

        public NewsTypeDto NewsType { get; set; }

        /// <summary>
        /// Each link is a nullable id plus a nullable object, so an entry may name an app, a
        /// launcher, both or neither.
        /// </summary>
        public long? AppId { get; set; }

        public AppDto? App { get; set; }

        public long? LauncherId { get; set; }

        public LauncherDto? Launcher { get; set; }

        /// <summary>
        /// NewsContent, Analytics and the lists start as new empty objects, and RowVersion starts
        /// as an empty array, so none of them is null after construction.
        /// </summary>
        public NewsContentDto NewsContent { get; set; } = new();

        public List<AppEnvironmentDto> Environments { get; set; } = new();

        public System.DateTimeOffset? PublishDate { get; set; }

        public System.DateTimeOffset? ScheduledDate { get; set; }

        public System.DateTimeOffset CreatedDate { get; set; } = System.DateTimeOffset.UtcNow;

        public System.DateTimeOffset UpdatedDate { get; set; } = System.DateTimeOffset.UtcNow;

        public List<NewsCategoryDto> Categories { get; set; } = new();

        public List<NewsVersionDto> Versions { get; set; } = new();

        public string AuthorUserId { get; set; } = string.Empty;

        public bool IsActiveBySystem { get; set; } = true;

        public byte[] RowVersion { get; set; } = [];

        public NewsAnalyticsDto Analytics { get; set; } = new();
    }

    public class NewsCategoryDto
    {
        public long Id { get; set; }

        public string Name { get; set; } = string.Empty;
    }

    public class NewsVersionDto
    {
        public long Id { get; set; }

        public long NewsId { get; set; }

        /// <summary>
        /// Each version keeps its content as one string snapshot, tied back to its entry by NewsId.
        /// </summary>
        public string ContentSnapshot { get; set; } = string.Empty;

        public System.DateTimeOffset CreatedAt { get; set; } = System.DateTimeOffset.UtcNow;
    }
}
