/*
 * Defines the stored configuration for one launcher: a root record with identity, owner, activity,
 * concurrency and time fields, which holds one object per settings group plus lists of linked apps
 * and webhooks. The root creates its settings groups with new() in their initializers, and the
 * groups here give their own properties defaults the same way, so a newly constructed launcher
 * starts with a full set of default values. Length and range limits are data-annotation
 * attributes, which take effect only when a validator or the data layer reads them; the setters
 * themselves accept any value. The authentication and OAuth classes expose computed flags that
 * read their own string fields on each access.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GameLauncher.Models.Patcher.Manifest
{
    /// <summary>
    /// Root record for one launcher. Constructing it fills in a fresh client id, both timestamps
    /// and empty settings groups, so callers get a complete object without building each group
    /// first.
    /// </summary>
    public class LauncherManifestJSON
    {
        /// <summary>
        /// Numeric key; stays 0 on a new instance until something assigns it.
        /// </summary>
        public long Id { get; set; }
        public LauncherType Type { get; set; }
        /// <summary>
        /// Unlike the settings groups further down, this reference and the next two have no
        /// initializer and are null on a new instance, so code reading them has to check for null.
        /// </summary>
        public LauncherAddonLogin LoginSystemSubscription { get; set; }
        public LauncherAddonAntiCheat AntiCheatSystemSubscription { get; set; }
        public LauncherWebViewSettings WebViewSettings { get; set; }
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        public string UserId { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to true, so a new launcher counts as active until this flag is cleared.
        /// </summary>
        public bool IsActiveBySystem { get; set; } = true;

        /// <summary>
        /// [Required] rejects null, empty or whitespace-only strings during validation, and
        /// [MaxLength(50)] caps the title at 50 characters; the default title passes both.
        /// </summary>
        [Required]
        [MaxLength(50)]
        public string Title { get; set; } = "Game Launcher";

        /// <summary>
        /// A validation limit only: a 501-character description can still be assigned, and it fails
        /// only when the annotations are checked.
        /// </summary>
        [MaxLength(500)]
        public string Description { get; set; } = "My Game Launcher";

        [MaxLength(50)]
        public string Version { get; set; } = "1.0.0";

        /// <summary>
        /// A new GUID in the "N" format (32 hex digits, no hyphens) is made for each instance. An
        /// object built by a deserializer or data layer also runs this initializer before its
        /// stored value overwrites it.
        /// </summary>
        public string ClientId { get; set; } = Guid.NewGuid().ToString("N");

        /// <summary>
        /// Both timestamps read the UTC clock at construction, so on a new instance they are equal
        /// or a few ticks apart.
        /// </summary>
        public DateTimeOffset CreatedDate { get; set; } = DateTimeOffset.UtcNow;

        /// <summary>
        /// Nothing in this class moves UpdatedDate forward; the initializer runs only when an
        /// instance is created, so the code that changes a record has to set it.
        /// </summary>
        public DateTimeOffset UpdatedDate { get; set; } = DateTimeOffset.UtcNow;

        /// <summary>
        /// [Timestamp] marks RowVersion as the Entity Framework concurrency token. It is null until
        /// the record has been saved or loaded, and the database fills it on each write. An update
        /// carrying a stale value fails with a concurrency exception instead of overwriting the
        /// other change.
        /// </summary>
        [Timestamp]
        public byte[]? RowVersion { get; set; }

        // Database-driven settings to avoid large JSON columns
        public LauncherControlPanelSettings ControlPanelSettings { get; set; } = new();
        /// <summary>
        /// Each group is created with new(), so a new root never starts with a missing group; a
        /// caller can still put null in through the setter.
        /// </summary>
        public LauncherPlatformsSettings PlatformsSettings { get; set; } = new();
        public LauncherAdvancedSettings AdvancedSettings { get; set; } = new();
        public LauncherAppearanceSettings AppearanceSettings { get; set; } = new();
        public LauncherURLSettings URLSettings { get; set; } = new();
        public LauncherAddonServicesSettings AddonServicesSettings { get; set; } = new();
        public LauncherIntegrationsSettings IntegrationsSettings { get; set; } = new();
        public LauncherDiscordRPCSettings DiscordRPCSettings { get; set; } = new();
        public LauncherWebhooksSettings WebhooksSettings { get; set; } = new();

        // Essential related entities
        public ICollection<LauncherApp> LinkedApps { get; set; } = new List<LauncherApp>();
        /// <summary>
        /// Both collections start as empty List instances, so adding a webhook to a new launcher
        /// works without creating the list first.
        /// </summary>
        public ICollection<LauncherWebhook> Webhooks { get; set; } = new List<LauncherWebhook>();
    }

    /// <summary>
    /// Defaults: enabled, not in maintenance, and an empty alert that may hold up to 500
    /// characters.
    /// </summary>
    public class LauncherControlPanelSettings
    {
        public bool IsEnabled { get; set; } = true;
        public bool MaintenanceMode { get; set; } = false;

        [MaxLength(500)]
        public string AlertMessage { get; set; } = string.Empty;
    }



    /// <summary>
    /// Visual configuration. Most choices are short strings rather than enums, so an unlisted value
    /// such as "Huge" passes validation as long as it fits the MaxLength, and consumers receive it
    /// as is.
    /// </summary>
    public class LauncherAppearanceSettings
    {
        /// <summary>
        /// Image addresses default to empty strings, not null, and carry no length limit here,
        /// unlike the addresses in the URL settings class.
        /// </summary>
        public string IconUrl { get; set; } = ""; // Logo
        public string SplashUrl { get; set; } = ""; // Hero banner
        public string BannerUrl { get; set; } = ""; // Right image
        public string BackgroundUrl { get; set; } = ""; // Background overlay style
        public bool UseCustomBackground { get; set; } = false;

        /// <summary>
        /// Opacities are fractions from 0.0 to 1.0 inclusive. For example, the setter accepts 1.2,
        /// but [Range] rejects it during validation; the default 0.3 passes.
        /// </summary>
        [Range(0.0, 1.0)]
        public double LauncherBaseOpacity { get; set; } = 0.3;

        [Range(0.0, 1.0)]
        public double BackgroundOpacity { get; set; } = 1.0;

        [Range(0.0, 1.0)]
        public double BackgroundOverlayOpacity { get; set; } = 0.5;

        public WindowTransparencyMode WindowTransparencyMode { get; set; } = WindowTransparencyMode.AcrylicBlur;

        [MaxLength(20)]
        public string ThemeColor { get; set; } = "Gray"; // Legacy Blue, Red, Green, Purple / Modern Gray

        // Modernized Settings
        [MaxLength(10)]
        public string PanelTransparency { get; set; } = "Low"; // High, Medium, Low
        [MaxLength(20)]
        public string PlayButtonVariant { get; set; } = "Default"; // Default, Compact
        [MaxLength(20)]
        public string PlayButtonPosition { get; set; } = "LeftPanel"; // LeftPanel or AboveSocials
        public bool ShowAppLogo { get; set; } = true;
        public bool ShowLeftPanel { get; set; } = true;
        
        [MaxLength(20)]
        public string LeftPanelBackgroundStyle { get; set; } = "Hidden"; // Glass, Color, Hidden
        /// <summary>
        /// Colors are strings such as "#000000", 7 characters under a 20-character cap; the
        /// attribute checks only the length, not the format.
        /// </summary>
        [MaxLength(20)]
        public string LeftPanelCustomColor { get; set; } = "#000000";
        [Range(0.0, 1.0)]
        public double LeftPanelCustomOpacity { get; set; } = 0.4;
        
        /// <summary>
        /// These four flags start false, so a new launcher has all of them off.
        /// </summary>
        public bool ShowGameLauncherCloudWatermark { get; set; } = false;
        public bool ShowSettingsDropdownWatermarks { get; set; } = false;
        public bool ShowAboutWatermark { get; set; } = false;
        public bool TopLeftPlayReplacesLogoDropdown { get; set; } = false;

        /// <summary>
        /// The top and bottom panels have the same shape: a style string, a color string, an
        /// opacity in 0.0–1.0, and a visibility flag that starts false.
        /// </summary>
        [MaxLength(20)]
        public string TopGlassPanelStyle { get; set; } = "Glass";
        [MaxLength(20)]
        public string TopPanelCustomColor { get; set; } = "#000000";
        [Range(0.0, 1.0)]
        public double TopPanelCustomOpacity { get; set; } = 0.4;
        public bool ShowTopGlassPanel { get; set; } = false;

        [MaxLength(20)]
        public string BottomGlassPanelStyle { get; set; } = "Glass";
        [MaxLength(20)]
        public string BottomPanelCustomColor { get; set; } = "#000000";
        [Range(0.0, 1.0)]
        public double BottomPanelCustomOpacity { get; set; } = 0.4;
        public bool ShowBottomGlassPanel { get; set; } = false;
        
        public bool PinSubNewsToBottom { get; set; } = false;
        public bool MirrorPanel { get; set; } = false;

        [MaxLength(20)]
        public string SocialIconStyle { get; set; } = "Default"; // Minimal // Default // Cards // Rainbow
        [MaxLength(20)]
        public string SocialIconBackground { get; set; } = "Dark"; // None // Dark
        [MaxLength(20)]
        public string SocialIconColor { get; set; } = "Color"; // White // Color

        // Library button settings
        public bool ShowLibraryButton { get; set; } = true;
        [MaxLength(10)]
        public string LibraryButtonPosition { get; set; } = "Left"; // Left // Right

        // Layout direction settings
        [MaxLength(10)]
        public string LayoutDirection { get; set; } = "LTR"; // LTR // RTL

        // Update button settings
        public bool ShowUpdateInNavBar { get; set; } = true;
        public bool ShowUpdateInAppSettings { get; set; } = false;
        /// <summary>
        /// A 7-character hex color fits within MaxLength(10); a color name longer than 10
        /// characters would fail validation.
        /// </summary>
        [MaxLength(10)]
        public string UpdateButtonColor { get; set; } = "#4CAF50"; // Green color for positive action

        // Downloads button settings
        [MaxLength(10)]
        public string DownloadsButtonPosition { get; set; } = "Left";
        [MaxLength(10)]
        public string DownloadsButtonBackground { get; set; } = "Glass";
        /// <summary>
        /// This field allows 15 characters instead of 10, so the default "Always" (6 characters)
        /// and longer values up to 15 pass.
        /// </summary>
        [MaxLength(15)]
        public string DownloadsButtonVisibility { get; set; } = "Always";

        [MaxLength(10)]
        public string NavSelectionStyle { get; set; } = "Letters"; // None // Letters // Arrows // Starts
        [MaxLength(10)]
        public string AlertDisplayLocation { get; set; } = "News"; // NavBar // News
        [MaxLength(10)]
        public string AlertNavBarPosition { get; set; } = "Right"; // Left or Right
        [MaxLength(10)]
        public string AlertNavBarBackground { get; set; } = "None"; // None or Glass
        [MaxLength(10)]
        public string AlertNavBarAnimation { get; set; } = "None"; // None or GlowBorder

    }

    /// <summary>
    /// Link configuration. Each link is spread across parallel properties: an Enable flag, an
    /// address capped at 300 characters and, for some links, navigation, icon, icon-only and color
    /// fields. Adding a link means adding each of these properties for it. Flags default to false,
    /// and strings default to empty, "Default" or "None", so a new instance turns on no link.
    /// </summary>
    public class LauncherURLSettings
    {
        // Social Media URLs with enable flags
        public bool EnableWebsiteUrl { get; set; } = false;
        public bool EnableForumsUrl { get; set; } = false;
        public bool EnableSupportUrl { get; set; } = false;
        public bool EnableReportBugUrl { get; set; } = false;
        public bool EnablePrivacyPolicyUrl { get; set; } = false;
        /// <summary>
        /// Policy pages carry extra fields. The display mode starts as External, and the content
        /// and update time are nullable and stay null until assigned, unlike the empty-string
        /// address fields.
        /// </summary>
        public PolicyDisplayMode PrivacyPolicyMode { get; set; } = PolicyDisplayMode.External;
        public string? PrivacyPolicyContent { get; set; }
        public DateTimeOffset? PrivacyPolicyUpdatedAt { get; set; }
        public bool EnableTermsOfServiceUrl { get; set; } = false;
        public PolicyDisplayMode TermsOfServiceMode { get; set; } = PolicyDisplayMode.External;
        public string? TermsOfServiceContent { get; set; }
        public DateTimeOffset? TermsOfServiceUpdatedAt { get; set; }
        public bool EnableMyAccountUrl { get; set; } = false;
        public bool EnablePatchNotesUrl { get; set; } = false;
        public bool EnableDiscordUrl { get; set; } = false;
        public bool EnableFacebookUrl { get; set; } = false;
        public bool EnableXUrl { get; set; } = false;
        public bool EnableInstagramUrl { get; set; } = false;
        public bool EnableYouTubeUrl { get; set; } = false;
        public bool EnableTwitchUrl { get; set; } = false;
        public bool EnableTikTokUrl { get; set; } = false;
        public bool EnablePatreonUrl { get; set; } = false;
        public bool EnableKickstarterUrl { get; set; } = false;
        public bool EnableCustomLinkUrl { get; set; } = false;
        public bool EnableCustomLink2Url { get; set; } = false;
        public bool EnableCustomLink3Url { get; set; } = false;
        public bool EnableCustomLink4Url { get; set; } = false;
        public bool EnableCustomLink5Url { get; set; } = false;
        public bool EnableRedditUrl { get; set; } = false;
        public bool EnableTelegramUrl { get; set; } = false;
        public bool EnableThreadsUrl { get; set; } = false;
        public bool EnableBlueskyUrl { get; set; } = false;

        /// <summary>
        /// MaxLength checks length only, so any text of up to 300 characters passes, not just a
        /// well-formed address.
        /// </summary>
        [MaxLength(300)]
        public string WebsiteUrl { get; set; } = "";

        [MaxLength(300)]
        public string ForumsUrl { get; set; } = "";

        [MaxLength(300)]
        public string SupportUrl { get; set; } = "";

        [MaxLength(300)]
        public string ReportBugUrl { get; set; } = "";

        [MaxLength(300)]
        public string PrivacyPolicyUrl { get; set; } = "";

        [MaxLength(300)]
        public string TermsOfServiceUrl { get; set; } = "";

        [MaxLength(300)]
        public string MyAccountUrl { get; set; } = "";

        [MaxLength(300)]
        public string PatchNotesUrl { get; set; } = "";

        [MaxLength(300)]
        public string DiscordUrl { get; set; } = "";

        [MaxLength(300)]
        public string FacebookUrl { get; set; } = "";

        [MaxLength(300)]
        public string XUrl { get; set; } = "";

        [MaxLength(300)]
        public string InstagramUrl { get; set; } = "";

        [MaxLength(300)]
        public string YouTubeUrl { get; set; } = "";

        [MaxLength(300)]
        public string TwitchUrl { get; set; } = "";

        [MaxLength(300)]
        public string TikTokUrl { get; set; } = "";

        [MaxLength(300)]
        public string PatreonUrl { get; set; } = "";

        [MaxLength(300)]
        public string KickstarterUrl { get; set; } = "";

        [MaxLength(300)]
        public string CustomLinkUrl { get; set; } = "";

        // Navigation Display Settings for each social URL
        public bool WebsiteShowInNavigation { get; set; } = false;
        /// <summary>
        /// In this block, show-in-navigation and show-icon pairs exist only for the eight links
        /// from Website to PatchNotes; social links such as Discord have no matching pair in this
        /// class.
        /// </summary>
        public bool WebsiteNavigationShowIcon { get; set; } = false;
        public bool ForumsShowInNavigation { get; set; } = false;
        public bool ForumsNavigationShowIcon { get; set; } = false;
        public bool SupportShowInNavigation { get; set; } = false;
        public bool SupportNavigationShowIcon { get; set; } = false;
        public bool ReportBugShowInNavigation { get; set; } = false;
        public bool ReportBugNavigationShowIcon { get; set; } = false;
        public bool PrivacyPolicyShowInNavigation { get; set; } = false;
        public bool PrivacyPolicyNavigationShowIcon { get; set; } = false;
        public bool TermsOfServiceShowInNavigation { get; set; } = false;
        public bool TermsOfServiceNavigationShowIcon { get; set; } = false;
        public bool MyAccountShowInNavigation { get; set; } = false;
        public bool MyAccountNavigationShowIcon { get; set; } = false;
        public bool PatchNotesShowInNavigation { get; set; } = false;
        public bool PatchNotesNavigationShowIcon { get; set; } = false;

        // Custom Link Text and Icon
        [MaxLength(100)]
        public string CustomLinkText { get; set; } = "";

        /// <summary>
        /// The custom link icons default to a non-empty icon name; the external link icons further
        /// down default to "None" instead.
        /// </summary>
        [MaxLength(50)]
        public string CustomLinkIcon { get; set; } = "fas fa-link"; // Default icon

        // Additional Custom Link Sets
        [MaxLength(300)]
        public string CustomLink2Url { get; set; } = "";

        /// <summary>
        /// Sets 2 to 5 repeat the first set's limits: 300 characters for the address, 100 for the
        /// text and 50 for the icon.
        /// </summary>
        [MaxLength(100)]
        public string CustomLink2Text { get; set; } = "";

        [MaxLength(50)]
        public string CustomLink2Icon { get; set; } = "fas fa-link";

        [MaxLength(300)]
        public string CustomLink3Url { get; set; } = "";

        [MaxLength(100)]
        public string CustomLink3Text { get; set; } = "";

        [MaxLength(50)]
        public string CustomLink3Icon { get; set; } = "fas fa-link";

        [MaxLength(300)]
        public string CustomLink4Url { get; set; } = "";

        [MaxLength(100)]
        public string CustomLink4Text { get; set; } = "";

        [MaxLength(50)]
        public string CustomLink4Icon { get; set; } = "fas fa-link";

        [MaxLength(300)]
        public string CustomLink5Url { get; set; } = "";

        [MaxLength(100)]
        public string CustomLink5Text { get; set; } = "";

        [MaxLength(50)]
        public string CustomLink5Icon { get; set; } = "fas fa-link";

        // Additional Social Media Links
        [MaxLength(300)]
        public string RedditUrl { get; set; } = "";

        [MaxLength(300)]
        public string TelegramUrl { get; set; } = "";

        [MaxLength(300)]
        public string ThreadsUrl { get; set; } = "";

        [MaxLength(300)]
        public string BlueskyUrl { get; set; } = "";

        // Color Settings for each social URL  
        [MaxLength(20)]
        public string WebsiteNavigationColor { get; set; } = "Default";
        /// <summary>
        /// Navigation colors default to the word "Default" rather than a hex value; the
        /// 20-character cap holds either form.
        /// </summary>
        [MaxLength(20)]
        public string ForumsNavigationColor { get; set; } = "Default";
        [MaxLength(20)]
        public string SupportNavigationColor { get; set; } = "Default"; 
        [MaxLength(20)]
        public string ReportBugNavigationColor { get; set; } = "Default";
        [MaxLength(20)]
        public string PrivacyPolicyNavigationColor { get; set; } = "Default";
        [MaxLength(20)]
        public string TermsOfServiceNavigationColor { get; set; } = "Default";
        [MaxLength(20)]
        public string MyAccountNavigationColor { get; set; } = "Default";
        [MaxLength(20)]
        public string PatchNotesNavigationColor { get; set; } = "Default";

        // Store and DLC URLs with navigation settings
        public bool EnableStoreUrl { get; set; } = false;
        /// <summary>
        /// Store, DLC and the five external links form a second group with enable,
        /// show-in-navigation, address and color fields. Store and DLC also have show-icon flags,
        /// while the five external links have text and icon fields but no show-icon flag.
        /// </summary>
        public bool EnableDlcUrl { get; set; } = false;
        public bool EnableCustomExternalLinkUrl { get; set; } = false;
        public bool EnableCustomExternalLink2Url { get; set; } = false;
        public bool EnableCustomExternalLink3Url { get; set; } = false;
        public bool EnableCustomExternalLink4Url { get; set; } = false;
        public bool EnableCustomExternalLink5Url { get; set; } = false;

        public bool StoreShowInNavigation { get; set; } = false;
        public bool StoreNavigationShowIcon { get; set; } = false;
        public bool DlcShowInNavigation { get; set; } = false;
        public bool DlcNavigationShowIcon { get; set; } = false;
        public bool CustomExternalLinkShowInNavigation { get; set; } = false;
        public bool CustomExternalLink2ShowInNavigation { get; set; } = false;
        public bool CustomExternalLink3ShowInNavigation { get; set; } = false;
        public bool CustomExternalLink4ShowInNavigation { get; set; } = false;
        public bool CustomExternalLink5ShowInNavigation { get; set; } = false;

        [MaxLength(300)]
        public string StoreUrl { get; set; } = "";

        [MaxLength(300)]
        public string DlcUrl { get; set; } = "";

        [MaxLength(300)]
        public string CustomExternalLinkUrl { get; set; } = "";

        [MaxLength(100)]
        public string CustomExternalLinkText { get; set; } = "";

        [MaxLength(50)]
        public string CustomExternalLinkIcon { get; set; } = "None";

        [MaxLength(300)]
        public string CustomExternalLink2Url { get; set; } = "";

        [MaxLength(100)]
        public string CustomExternalLink2Text { get; set; } = "";

        [MaxLength(50)]
        public string CustomExternalLink2Icon { get; set; } = "None";

        [MaxLength(300)]
        public string CustomExternalLink3Url { get; set; } = "";

        [MaxLength(100)]
        public string CustomExternalLink3Text { get; set; } = "";

        [MaxLength(50)]
        public string CustomExternalLink3Icon { get; set; } = "None";

        [MaxLength(300)]
        public string CustomExternalLink4Url { get; set; } = "";

        [MaxLength(100)]
        public string CustomExternalLink4Text { get; set; } = "";

        [MaxLength(50)]
        public string CustomExternalLink4Icon { get; set; } = "None";

        [MaxLength(300)]
        public string CustomExternalLink5Url { get; set; } = "";

        [MaxLength(100)]
        public string CustomExternalLink5Text { get; set; } = "";

        [MaxLength(50)]
        public string CustomExternalLink5Icon { get; set; } = "None";

        [MaxLength(20)]
        public string StoreNavigationColor { get; set; } = "Default";
        [MaxLength(20)]
        public string DlcNavigationColor { get; set; } = "Default";
        [MaxLength(20)]
        public string CustomExternalLinkNavigationColor { get; set; } = "Default";
        [MaxLength(20)]
        public string CustomExternalLink2NavigationColor { get; set; } = "Default";
        [MaxLength(20)]
        public string CustomExternalLink3NavigationColor { get; set; } = "Default";
        [MaxLength(20)]
        public string CustomExternalLink4NavigationColor { get; set; } = "Default";
        [MaxLength(20)]
        public string CustomExternalLink5NavigationColor { get; set; } = "Default";

        /// <summary>
        /// HomeNavigationIcon defaults to "None". The icon-only flags below cover Home plus every
        /// link that has a navigation color, and each starts false.
        /// </summary>
        [MaxLength(50)]
        public string HomeNavigationIcon { get; set; } = "None";

        public bool HomeNavigationIconOnly { get; set; } = false;
        public bool WebsiteNavigationIconOnly { get; set; } = false;
        public bool ForumsNavigationIconOnly { get; set; } = false;
        public bool SupportNavigationIconOnly { get; set; } = false;
        public bool ReportBugNavigationIconOnly { get; set; } = false;
        public bool PrivacyPolicyNavigationIconOnly { get; set; } = false;
        public bool TermsOfServiceNavigationIconOnly { get; set; } = false;
        public bool MyAccountNavigationIconOnly { get; set; } = false;
        public bool PatchNotesNavigationIconOnly { get; set; } = false;
        public bool StoreNavigationIconOnly { get; set; } = false;
        public bool DlcNavigationIconOnly { get; set; } = false;
        public bool CustomExternalLinkNavigationIconOnly { get; set; } = false;
        public bool CustomExternalLink2NavigationIconOnly { get; set; } = false;
        public bool CustomExternalLink3NavigationIconOnly { get; set; } = false;
        public bool CustomExternalLink4NavigationIconOnly { get; set; } = false;
        public bool CustomExternalLink5NavigationIconOnly { get; set; } = false;
        public bool EnableLargeLinkButtons { get; set; } = false;
        /// <summary>
        /// A flag with the same name exists in LauncherAppearanceSettings; the two are separate
        /// properties, and no code here links them.
        /// </summary>
        public bool ShowGameLauncherCloudWatermark { get; set; } = false;
    }

    /// <summary>
    /// Rich-presence content: off by default, with an application id capped at 50 characters and
    /// the text fields at 100.
    /// </summary>
    public class LauncherDiscordRPCSettings
    {
        public bool IsEnabled { get; set; } = false;

        [MaxLength(50)]
        public string ApplicationId { get; set; } = "";

        [MaxLength(100)]
        public string Details { get; set; } = "";

        [MaxLength(100)]
        public string State { get; set; } = "";

        /// <summary>
        /// The large image is on by default and the small one off; both image keys start empty.
        /// </summary>
        public bool ShowLargeImage { get; set; } = true;

        [MaxLength(100)]
        public string LargeImageKey { get; set; } = "";

        [MaxLength(100)]
        public string LargeImageText { get; set; } = "";

        public bool ShowSmallImage { get; set; } = false;

        [MaxLength(100)]
        public string SmallImageKey { get; set; } = "";

        [MaxLength(100)]
        public string SmallImageText { get; set; } = "";

        /// <summary>
        /// Unlike the other text fields, this one has a non-empty default, so it holds text on a
        /// new instance.
        /// </summary>
        [MaxLength(100)]
        public string IdleStateText { get; set; } = "Browsing Library";

        // Rich Presence button (Discord shows a "Ask to Join"-style button when both are set)
        public bool EnableButton { get; set; } = true;

        /// <summary>
        /// The label and address default to non-empty values and the button flag starts true, so
        /// the button fields are filled even while IsEnabled is false.
        /// </summary>
        [MaxLength(32)]
        public string ButtonLabel { get; set; } = "Ask to Join";

        [MaxLength(512)]
        public string ButtonUrl { get; set; } = "https://launcher-portal.example/";
    }

    public class LauncherWebhooksSettings
    {
        public bool IsEnabled { get; set; } = false;
        /// <summary>
        /// No length limit or validation attribute applies; it starts empty with the webhook switch
        /// off.
        /// </summary>
        public string SecretKey { get; set; } = "";
    }

    /// <summary>
    /// One webhook row. [Key] makes Id the primary key, so under the usual Entity Framework
    /// conventions a long Id left at 0 on a new row is generated by the database.
    /// </summary>
    public class LauncherWebhook
    {
        [Key]
        public long Id { get; set; }

        /// <summary>
        /// Links the row to a launcher by a long, the same type as LauncherManifestJSON.Id. As a
        /// value type it always holds a number, 0 when unset, so [Required] is met by any value.
        /// </summary>
        [Required]
        public long LauncherId { get; set; }

        /// <summary>
        /// Each webhook starts disabled; this flag and the IsEnabled flag in
        /// LauncherWebhooksSettings are independent in this code.
        /// </summary>
        public bool IsEnabled { get; set; } = false;

        /// <summary>
        /// The empty default fails [Required], so a caller must set an address of up to 300
        /// characters before validation passes.
        /// </summary>
        [Required]
        [MaxLength(300)]
        public string WebhookUrl { get; set; } = "";

        /// <summary>
        /// No initializer, so a new webhook holds the enum's zero value.
        /// </summary>
        public LauncherWebhookEventType EventType { get; set; }
    }

    /// <summary>
    /// Feature switches, all off by default, plus nested authentication settings. Those settings
    /// are created eagerly, so reading AuthenticationSettings on a new instance never yields null.
    /// </summary>
    public class LauncherAddonServicesSettings
    {
        public bool LoginSystemEnabled { get; set; } = false;
        public bool AntiCheatSystemEnabled { get; set; } = false;
        public bool AIChatSupportEnabled { get; set; } = false;
        public bool MarketplaceEnabled { get; set; } = false;

        public LauncherAuthenticationSettings AuthenticationSettings { get; set; } = new();
    }

    public class LauncherAuthenticationSettings
    {
        /// <summary>
        /// Computed on each read, with no backing field or setter. It is true only when both
        /// SupabaseUrl and SupabaseAnonKey contain a non-whitespace character. For example, a
        /// filled address with a key of "   " gives false, as does a new instance.
        /// </summary>
        public bool IsSupabaseConfigured => !string.IsNullOrWhiteSpace(SupabaseUrl) && !string.IsNullOrWhiteSpace(SupabaseAnonKey);
        /// <summary>
        /// The provider flags all start false. Except for magic link, each provider has a config
        /// object below, and nothing in these classes ties an Allow flag to its config's state, so
        /// either can be true while the other is false.
        /// </summary>
        public bool AllowMagicLinkLogin { get; set; } = false;
        public bool AllowGoogleLogin { get; set; } = false;
        public bool AllowFacebookLogin { get; set; } = false;
        public bool AllowAppleLogin { get; set; } = false;
        public bool AllowDiscordLogin { get; set; } = false;
        public bool AllowTwitchLogin { get; set; } = false;
        public bool AllowPatreonLogin { get; set; } = false;

        public string SupabaseUrl { get; set; } = string.Empty;
        public string SupabaseAnonKey { get; set; } = string.Empty;

        // Module Toggles
        public bool AllowGuestLogin { get; set; } = true;
        /// <summary>
        /// Guest and email login start enabled, unlike the provider flags above.
        /// </summary>
        public bool AllowEmailLogin { get; set; } = true;

        // OAuth Configurations
        public GoogleOAuthConfig GoogleConfig { get; set; } = new();
        /// <summary>
        /// All six config objects are created with new(), so reading a provider's config on a new
        /// instance never meets null.
        /// </summary>
        public FacebookOAuthConfig FacebookConfig { get; set; } = new();
        public AppleOAuthConfig AppleConfig { get; set; } = new();
        public DiscordOAuthConfig DiscordConfig { get; set; } = new();
        public TwitchOAuthConfig TwitchConfig { get; set; } = new();
        public PatreonOAuthConfig PatreonConfig { get; set; } = new();
    }

    public class GoogleOAuthConfig
    {
        /// <summary>
        /// Recomputed on each read: true only when both ClientId and ClientSecret contain
        /// non-whitespace characters. A new instance gives false.
        /// </summary>
        public bool IsConfigured => !string.IsNullOrWhiteSpace(ClientId) && !string.IsNullOrWhiteSpace(ClientSecret);

        public string ClientId { get; set; } = string.Empty;

        public string ClientSecret { get; set; } = string.Empty;
    }

    public class FacebookOAuthConfig
    {
        /// <summary>
        /// The same rule as the Google config, applied to AppId and AppSecret.
        /// </summary>
        public bool IsConfigured => !string.IsNullOrWhiteSpace(AppId) && !string.IsNullOrWhiteSpace(AppSecret);

        public string AppId { get; set; } = string.Empty;

        public string AppSecret { get; set; } = string.Empty;
    }

    public class AppleOAuthConfig
    {
        /// <summary>
        /// Only ServiceId and TeamId decide the result. For example, ServiceId "svc" and TeamId
        /// "team" give true even while KeyId is empty.
        /// </summary>
        public bool IsConfigured => !string.IsNullOrWhiteSpace(ServiceId) && !string.IsNullOrWhiteSpace(TeamId);

        public string ServiceId { get; set; } = string.Empty;

        public string TeamId { get; set; } = string.Empty;

        public string KeyId { get; set; } = string.Empty;
    }

    public class PatreonOAuthConfig
    {
        /// <summary>
        /// True only when both ClientId and ClientSecret contain non-whitespace characters, the
        /// same as the Google config.
        /// </summary>
        public bool IsConfigured => !string.IsNullOrWhiteSpace(ClientId) && !string.IsNullOrWhiteSpace(ClientSecret);

        public string ClientId { get; set; } = string.Empty;

        public string ClientSecret { get; set; } = string.Empty;
    }

    public class DiscordOAuthConfig
    {
        /// <summary>
        /// Same two-field rule: a whitespace-only ClientSecret makes this false even when ClientId
        /// is set.
        /// </summary>
        public bool IsConfigured => !string.IsNullOrWhiteSpace(ClientId) && !string.IsNullOrWhiteSpace(ClientSecret);

        public string ClientId { get; set; } = string.Empty;

        public string ClientSecret { get; set; } = string.Empty;
    }
}
