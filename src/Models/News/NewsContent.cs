/*
 * Plain data classes for the news feed: one NewsContent root holding ordered lists of alerts, main
 * stories and sub stories, along with site links and metadata, and comment threads nested through
 * Replies. Collections and most strings start initialized, so a freshly constructed or partly
 * filled object can be walked without null checks on those members. Three MainNews button
 * properties are mapped to camelCase names for Newtonsoft.Json.
 */
using System;
using System.Collections.Generic;

namespace GameLauncher.Models.News
{
    /// <summary>
    /// Represents the complete news content structure
    /// </summary>
    public class NewsContent
    {
        /// <summary>
        /// An integer key with a default of 0; nothing in these classes sorts by it.
        /// </summary>
        public int DisplayOrder { get; set; }
        public NewsAnalyticsDto? Analytics { get; set; }
        public long? NewsId { get; set; }
        /// <summary>
        /// These strings default to empty rather than null, so an absent field reads as "".
        /// </summary>
        public string AppTitle { get; set; } = string.Empty;
        public string Language { get; set; } = string.Empty;
        public string Environment { get; set; } = string.Empty;
        public string Region { get; set; } = string.Empty;
        public string ServerStatus { get; set; } = string.Empty;
        public string MyAccountUrl { get; set; } = string.Empty;
        public string WebpageUrl { get; set; } = string.Empty;
        public string PatchNotesUrl { get; set; } = string.Empty;
        public string TermsOfServiceUrl { get; set; } = string.Empty;
        public string PrivacyPolicyUrl { get; set; } = string.Empty;
        public string ReportBugUrl { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to the construction time in UTC when no value is supplied.
        /// </summary>
        public DateTimeOffset Date { get; set; } = DateTimeOffset.UtcNow;

        /// <summary>
        /// Alerts to display in the news section
        /// </summary>
        public List<Alert> Alerts { get; set; } = new List<Alert>();
        
        /// <summary>
        /// Main news items
        /// </summary>
        public List<MainNews> News { get; set; } = new List<MainNews>();
        
        /// <summary>
        /// Sub news items
        /// </summary>
        public List<SubNews> SubNews { get; set; } = new List<SubNews>();
    }

    /// <summary>
    /// Represents a main news item
    /// </summary>
    public class MainNews
    {
        /// <summary>
        /// Shares its name with the DisplayOrder fields on Alert and SubNews; none of these classes
        /// enforces uniqueness.
        /// </summary>
        public int DisplayOrder { get; set; }
        public string Header { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public bool UseSubtitleCustomColor { get; set; }
        /// <summary>
        /// The Show flags all default to true, so content is visible unless explicitly turned off.
        /// </summary>
        public bool ShowHeader { get; set; } = true;
        public bool ShowTitle { get; set; } = true;
        public bool ShowSubTitle { get; set; } = true;
        /// <summary>
        /// A hex color string defaulting to white, paired with UseSubtitleCustomColor.
        /// </summary>
        public string SubtitleColor { get; set; } = "#FFFFFF";
        public DateTimeOffset? Date { get; set; }
        public string ImageURL { get; set; }
        public bool UseHorizontalImageLayout { get; set; }
        public bool ShowDate { get; set; } = true;
        public string VideoURL { get; set; }
        public bool ShowVideo { get; set; } = true;
        public bool IsInteractable { get; set; }
        public string InteractionUrl { get; set; }
        public string Content { get; set; }
        public bool ShowContent { get; set; } = true;
        /// <summary>
        /// The explicit JsonProperty names bind these three properties to the lowercase-first keys
        /// buttonLabel, showButton and buttonUrl.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("buttonLabel")]
        public string ButtonLabel { get; set; }
        [Newtonsoft.Json.JsonProperty("showButton")]
        public bool ShowButton { get; set; } = true;
        [Newtonsoft.Json.JsonProperty("buttonUrl")]
        public string ButtonUrl { get; set; }
        public bool EnableDetailNavigation { get; set; } = true;

        // Countdown timer
        public bool UseCountdown { get; set; }
        /// <summary>
        /// Nullable, so UseCountdown can be true with no target set; nothing here checks that the
        /// two agree.
        /// </summary>
        public DateTimeOffset? CountdownTarget { get; set; }

        // Engagement fields
        public string NewsId { get; set; }
        public int LikesCount { get; set; }
        public bool IsLikedByUser { get; set; }
        public int ViewsCount { get; set; }
        public int CommentsCount { get; set; }
        /// <summary>
        /// Starts empty, so it can be enumerated even when the feed carries no comments;
        /// CommentsCount is a separate number and is not derived from this list.
        /// </summary>
        public List<NewsComment> Comments { get; set; } = new List<NewsComment>();
    }

    /// <summary>
    /// Represents an alert item displayed in the news section
    /// </summary>
    public class Alert
    {
        public AlertType AlertType { get; set; }
        public string Message { get; set; } = string.Empty;
        public int DisplayOrder { get; set; }
        /// <summary>
        /// Each Show flag sits beside its nullable date; nothing here ties a true flag to a
        /// non-null date.
        /// </summary>
        public bool ShowFromDateTime { get; set; }
        public DateTimeOffset? ShowFromDate { get; set; }
        public bool ShowUntilDateTime { get; set; }
        public DateTimeOffset? ShowUntilDate { get; set; }
        /// <summary>
        /// Defaults to true, so an alert is active unless the data says otherwise.
        /// </summary>
        public bool IsActive { get; set; } = true;
        public bool ShowDate { get; set; }
        public DateTimeOffset? Date { get; set; }
        public bool IsInteractable { get; set; }
        public string InteractionURL { get; set; }

    }

    /// <summary>
    /// Represents a sub news item
    /// </summary>
    public class SubNews
    {
        public int DisplayOrder { get; set; }
        public string Title { get; set; }
        public bool UseTitleCustomColor { get; set; }
        public string Subtitle { get; set; }
        public bool UseSubtitleCustomColor { get; set; }
        public bool IsActive { get; set; } = true;
        public bool ShowContent { get; set; } = true;
        public bool ShowTitle { get; set; } = true;
        /// <summary>
        /// A hex color string defaulting to orange, used together with UseTitleCustomColor.
        /// </summary>
        public string TitleColor { get; set; } = "#FFAF00";
        public bool ShowSubtitle { get; set; } = true;
        public string SubtitleColor { get; set; } = "#FFFFFF";
        public bool IsInteractable { get; set; } = true;
        public string InteractionUrl { get; set; }
        public bool ShowDate { get; set; } = true;
        public DateTimeOffset? Date { get; set; }
        public string ImageURL { get; set; }
        /// <summary>
        /// An integer defaulting to 3 when the feed omits it.
        /// </summary>
        public int WideSize { get; set; } = 3;
        public bool UseWideLayout { get; set; }
        public bool UseBannerLayout { get; set; }
        public bool ShowBannerButton { get; set; }
        public string BannerButtonLabel { get; set; }
        public string BannerButtonUrl { get; set; }
        public bool ShowIcon { get; set; }
        public string IconUrl { get; set; }
        public bool ShowHeaderBadge { get; set; }
        /// <summary>
        /// The badge text and color have defaults, but ShowHeaderBadge defaults to false, so the
        /// badge is off unless enabled.
        /// </summary>
        public string HeaderBadgeText { get; set; } = "NEW";
        public string HeaderBadgeColor { get; set; } = "#4CAF50";
        public bool UseCountdown { get; set; }
        public DateTimeOffset? CountdownTarget { get; set; }
    }

    /// <summary>
    /// Represents a comment on a news item
    /// </summary>
    public class NewsComment
    {
        public string CommentId { get; set; } = string.Empty;
        public string Username { get; set; } = string.Empty;
        public string? AvatarUrl { get; set; }
        public string Content { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to the construction time in UTC.
        /// </summary>
        public DateTimeOffset CreatedDate { get; set; } = DateTimeOffset.UtcNow;
        public int LikesCount { get; set; }
        public bool IsLikedByUser { get; set; }
        /// <summary>
        /// A nullable parent ID; replies can also be nested directly through Replies, so a thread
        /// can be stored either way.
        /// </summary>
        public string? ParentCommentId { get; set; }
        public List<NewsComment> Replies { get; set; } = new List<NewsComment>();
    }

    /// <summary>
    /// Marked Obsolete, so any use produces a compiler warning pointing to Alert; its camelCase,
    /// string-typed fields differ from Alert's.
    /// </summary>
    [Obsolete("Use Alert instead")]
    public class Alerts
    {
        public string type { get; set; }
        public string date { get; set; }
        public DateTime? showAfterDate { get; set; }
        public bool showAfterDateBool { get; set; }
        public string message { get; set; }
        public string interactionURL { get; set; }
    }

}
