/*
 * Declares the plain data shapes of a news feed: a content root holding alert, main news and sub
 * news lists, plus small launcher and analytics records. The classes hold no logic. Their
 * behaviour lies in the defaults each property starts with, which apply whenever an object is
 * built in code or a deserializer leaves a property unset. Non-nullable strings start empty and
 * lists start as new empty lists, so consumers can iterate without null checks.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace GameLauncher.Models.News
{
    public class NewsContentDto
    {
        public int DisplayOrder { get; set; }

        public string AppName { get; set; } = string.Empty;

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
        /// Date is stamped with the current UTC time when the object is constructed, so a feed read
        /// without a date carries the moment it was created.
        /// </summary>
        public DateTimeOffset Date { get; set; } = DateTimeOffset.UtcNow;


        public List<AlertDto> Alerts { get; set; } = new();

        public List<MainNewsDto> News { get; set; } = new();

        public List<SubNewsDto> SubNews { get; set; } = new();
    }

    public class MainNewsDto
    {
        public int DisplayOrder { get; set; }

        public string? Header { get; set; }
        
        /// <summary>
        /// Every Show flag in this class defaults to true, so a section is on unless the data turns
        /// it off. IsInteractable and UseCountdown default to false.
        /// </summary>
        public bool ShowHeader { get; set; } = true;

        public string? Title { get; set; }
        
        public bool ShowTitle { get; set; } = true;

        public string? Subtitle { get; set; }
        
        public bool ShowSubTitle { get; set; } = true;

        /// <summary>
        /// Colors are held as "#RRGGBB" hex strings. Each one sits beside a separate
        /// Use...CustomColor flag that defaults to false.
        /// </summary>
        public string SubtitleColor { get; set; } = "#FFFFFF";

        public bool UseSubtitleCustomColor { get; set; }

        public DateTimeOffset? Date { get; set; }
        
        public bool ShowDate { get; set; } = true;

        public string? ImageURL { get; set; } //Path or url.

        public string? VideoURL { get; set; }   //Path or url.
        
        public bool ShowVideo { get; set; } = true;

        public bool IsInteractable { get; set; }
        
        public string? InteractionUrl { get; set; }

        public string? Content { get; set; }
        
        public bool ShowContent { get; set; } = true;

        public string? ButtonLabel { get; set; }

        public string? ButtonUrl { get; set; }

        public bool ShowButton { get; set; } = true;

        public bool UseCountdown { get; set; }

        /// <summary>
        /// The target is nullable, so UseCountdown can be true with no target set; nothing in this
        /// class checks the two together.
        /// </summary>
        public DateTimeOffset? CountdownTarget { get; set; }
    }

    public class SubNewsDto
    {
        public int DisplayOrder { get; set; }

        public string? Title { get; set; }
        
        public bool ShowTitle { get; set; } = true;

        public string TitleColor { get; set; } = "#FFAF00";

        public bool UseTitleCustomColor { get; set; }

        public string? Subtitle { get; set; }
        
        public bool ShowSubTitle { get; set; } = true;

        public string SubtitleColor { get; set; } = "#FFFFFF";

        public bool UseSubtitleCustomColor { get; set; }

        /// <summary>
        /// Unlike MainNewsDto, sub news items start out both interactable and active.
        /// </summary>
        public bool IsInteractable { get; set; } = true;

        public bool IsActive { get; set; } = true;

        public string? InteractionUrl { get; set; }

        public string? Content { get; set; }

        public bool ShowContent { get; set; } = true;

        public DateTimeOffset? Date { get; set; }

        public bool ShowDate { get; set; } = true;
      
        public string? ImageURL { get; set; } //Path or url.

        /// <summary>
        /// WideSize starts at 3, while UseWideLayout, UseBannerLayout, ShowBannerButton and
        /// ShowIcon all start false.
        /// </summary>
        public int WideSize { get; set; } = 3;
        public bool UseWideLayout { get; set; }

        public bool UseBannerLayout { get; set; }

        public bool ShowBannerButton { get; set; }

        public string? BannerButtonLabel { get; set; }

        public string? BannerButtonUrl { get; set; }

        public bool ShowIcon { get; set; }
        
        public string? IconUrl { get; set; }

        public bool UseCountdown { get; set; }

        public DateTimeOffset? CountdownTarget { get; set; }

        public bool ShowHeaderBadge { get; set; }

        /// <summary>
        /// The badge text and color have non-empty defaults ("NEW" and a hex color), even though
        /// ShowHeaderBadge starts false.
        /// </summary>
        public string HeaderBadgeText { get; set; } = "NEW";

        public string HeaderBadgeColor { get; set; } = "#4CAF50";
    }

    public class AlertDto
    {
        public AlertTypeDto AlertType { get; set; }

        public int DisplayOrder { get; set; }

        public bool IsActive { get; set; } = true;

        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// Each time window pairs a bool with a nullable date. Either date may be null even when
        /// its flag is true, because the class does not link them.
        /// </summary>
        public bool ShowFromDateTime { get; set; }

        public DateTimeOffset? ShowFromDate { get; set; }

        public bool ShowUntilDateTime { get; set; }

        public DateTimeOffset? ShowUntilDate { get; set; }

        public bool ShowDate { get; set; }

        public DateTimeOffset? Date { get; set; }

        public bool IsInteractable { get; set; }

        public string? InteractionURL { get; set; }
    }

    public class LauncherDto
    {
        public long Id { get; set; }

        public string Name { get; set; } = string.Empty;
    }

    public class NewsAnalyticsDto
    {
        /// <summary>
        /// Aggregate totals sit beside the HasViewed, HasLiked and UserComments fields, and every
        /// field starts at zero or false.
        /// </summary>
        public int TotalViews { get; set; }

        public int UniqueViewers { get; set; }

        public int TotalLikes { get; set; }

        public int TotalComments { get; set; }

        public bool HasViewed { get; set; }

        public bool HasLiked { get; set; }

        public int UserComments { get; set; }
    }
}
