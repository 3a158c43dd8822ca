/*
 * Holds an app's outbound link settings as flat properties, not a collection, so each link is
 * spread across parallel fields matched only by a shared name stem: an Enable flag, a URL and, for
 * some links, text, icon, navigation visibility, icon display and color. Every flag starts false
 * and every URL empty, so a new object has all links switched off. Links form groups with
 * different field sets: social links have only a flag and a URL, the five CustomLink slots add
 * text and icon, and ten named links plus five CustomExternalLink slots add navigation fields.
 * Adding a link means adding each of its parallel properties.
 */
using System.ComponentModel.DataAnnotations;

namespace GameLauncher.API.Models.AppModel
{
    public class AppURLSettings
    {
        /// <summary>
        /// The Enable flags follow the same order as the URL properties below; nothing in the class
        /// ties a flag to its URL except the name, such as EnableWebsiteUrl and WebsiteUrl.
        /// </summary>
        public bool EnableWebsiteUrl { get; set; } = false;
        public bool EnableForumsUrl { get; set; } = false;
        public bool EnableSupportUrl { get; set; } = false;
        public bool EnableReportBugUrl { get; set; } = false;
        public bool EnablePrivacyPolicyUrl { get; set; } = false;
        public bool EnableTermsOfServiceUrl { get; set; } = false;
        public bool EnableMyAccountUrl { get; set; } = false;
        public bool EnablePatchNotesUrl { get; set; } = false;
        /// <summary>
        /// From Discord through Kickstarter these links have a flag and a URL only, with no
        /// navigation, icon or color fields.
        /// </summary>
        public bool EnableDiscordUrl { get; set; } = false;
        public bool EnableFacebookUrl { get; set; } = false;
        public bool EnableXUrl { get; set; } = false;
        public bool EnableInstagramUrl { get; set; } = false;
        public bool EnableYouTubeUrl { get; set; } = false;
        public bool EnableTwitchUrl { get; set; } = false;
        public bool EnableTikTokUrl { get; set; } = false;
        public bool EnablePatreonUrl { get; set; } = false;
        public bool EnableKickstarterUrl { get; set; } = false;
        /// <summary>
        /// The first CustomLink slot has no number, so the slots run CustomLink, CustomLink2 up to
        /// CustomLink5, each with Url, Text and Icon properties below.
        /// </summary>
        public bool EnableCustomLinkUrl { get; set; } = false;
        public bool EnableCustomLink2Url { get; set; } = false;
        public bool EnableCustomLink3Url { get; set; } = false;
        public bool EnableCustomLink4Url { get; set; } = false;
        public bool EnableCustomLink5Url { get; set; } = false;

        /// <summary>
        /// Four more social links with the same flag-and-URL-only shape as Discord through
        /// Kickstarter.
        /// </summary>
        public bool EnableRedditUrl   { get; set; } = false;
        public bool EnableTelegramUrl { get; set; } = false;
        public bool EnableThreadsUrl  { get; set; } = false;
        public bool EnableBlueskyUrl  { get; set; } = false;

        /// <summary>
        /// The only Enable flag here without a matching URL property.
        /// </summary>
        public bool EnableLargeLinkButtons { get; set; } = false;

        /// <summary>
        /// Store and DLC have the full navigation field set, grouping them with the named
        /// navigation links rather than with the social links above.
        /// </summary>
        public bool EnableStoreUrl { get; set; } = false;
        public bool EnableDlcUrl   { get; set; } = false;

        /// <summary>
        /// Five external slots numbered like CustomLink; unlike CustomLink they also get navigation
        /// visibility, icon-only and color fields, but no NavigationShowIcon flag.
        /// </summary>
        public bool EnableCustomExternalLinkUrl  { get; set; } = false;
        public bool EnableCustomExternalLink2Url { get; set; } = false;
        public bool EnableCustomExternalLink3Url { get; set; } = false;
        public bool EnableCustomExternalLink4Url { get; set; } = false;
        public bool EnableCustomExternalLink5Url { get; set; } = false;

        /// <summary>
        /// Fifteen ShowInNavigation flags: ten named links plus the five CustomExternalLink slots;
        /// social and CustomLink entries have none.
        /// </summary>
        public bool WebsiteShowInNavigation { get; set; } = false;
        public bool ForumsShowInNavigation { get; set; } = false;
        public bool SupportShowInNavigation { get; set; } = false;
        public bool ReportBugShowInNavigation { get; set; } = false;
        public bool PrivacyPolicyShowInNavigation { get; set; } = false;
        public bool TermsOfServiceShowInNavigation { get; set; } = false;
        public bool MyAccountShowInNavigation { get; set; } = false;
        public bool PatchNotesShowInNavigation { get; set; } = false;
        public bool StoreShowInNavigation { get; set; } = false;
        public bool DlcShowInNavigation { get; set; } = false;

        /// <summary>
        /// The CustomExternalLink flags follow the same numbering, so the first slot's flag has no
        /// digit.
        /// </summary>
        public bool CustomExternalLinkShowInNavigation { get; set; } = false;
        public bool CustomExternalLink2ShowInNavigation { get; set; } = false;
        public bool CustomExternalLink3ShowInNavigation { get; set; } = false;
        public bool CustomExternalLink4ShowInNavigation { get; set; } = false;
        public bool CustomExternalLink5ShowInNavigation { get; set; } = false;

        /// <summary>
        /// Only the ten named navigation links get this flag; the CustomExternalLink slots have an
        /// icon string but no NavigationShowIcon.
        /// </summary>
        public bool WebsiteNavigationShowIcon { get; set; } = false;
        public bool ForumsNavigationShowIcon { get; set; } = false;
        public bool SupportNavigationShowIcon { get; set; } = false;
        public bool ReportBugNavigationShowIcon { get; set; } = false;
        public bool PrivacyPolicyNavigationShowIcon { get; set; } = false;
        public bool TermsOfServiceNavigationShowIcon { get; set; } = false;
        public bool MyAccountNavigationShowIcon { get; set; } = false;
        public bool PatchNotesNavigationShowIcon { get; set; } = false;
        public bool StoreNavigationShowIcon { get; set; } = false;
        public bool DlcNavigationShowIcon { get; set; } = false;

        /// <summary>
        /// Home appears only here and in HomeNavigationIcon, with no Enable flag, URL,
        /// ShowInNavigation or color property; it makes sixteen IconOnly flags with the ten named
        /// links and five CustomExternalLink slots.
        /// </summary>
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
        /// <summary>
        /// Every URL here is capped at 300 characters when validated; no attribute checks that the
        /// text is a well-formed URL.
        /// </summary>
        [MaxLength(300)] public string WebsiteUrl { get; set; } = "";
        [MaxLength(300)] public string ForumsUrl { get; set; } = "";
        [MaxLength(300)] public string SupportUrl { get; set; } = "";
        [MaxLength(300)] public string ReportBugUrl { get; set; } = "";
        [MaxLength(300)] public string PrivacyPolicyUrl { get; set; } = "";
        [MaxLength(300)] public string TermsOfServiceUrl { get; set; } = "";
        [MaxLength(300)] public string MyAccountUrl { get; set; } = "";
        [MaxLength(300)] public string PatchNotesUrl { get; set; } = "";
        [MaxLength(300)] public string DiscordUrl { get; set; } = "";
        [MaxLength(300)] public string FacebookUrl { get; set; } = "";
        [MaxLength(300)] public string XUrl { get; set; } = "";
        [MaxLength(300)] public string InstagramUrl { get; set; } = "";
        [MaxLength(300)] public string YouTubeUrl { get; set; } = "";
        [MaxLength(300)] public string TwitchUrl { get; set; } = "";
        [MaxLength(300)] public string TikTokUrl { get; set; } = "";
        [MaxLength(300)] public string PatreonUrl { get; set; } = "";
        [MaxLength(300)] public string KickstarterUrl { get; set; } = "";
        [MaxLength(300)] public string CustomLinkUrl { get; set; } = "";
        /// <summary>
        /// Link text allows 100 characters and the icon 50, the same caps in every CustomLink and
        /// CustomExternalLink slot.
        /// </summary>
        [MaxLength(100)] public string CustomLinkText { get; set; } = "";
        /// <summary>
        /// Default "fas fa-link" takes 11 of the 50 allowed characters; CustomExternalLink icons
        /// start as "None" instead, so the two slot families begin from different icon values.
        /// </summary>
        [MaxLength(50)] public string CustomLinkIcon { get; set; } = "fas fa-link";
        [MaxLength(300)] public string CustomLink2Url { get; set; } = "";
        [MaxLength(100)] public string CustomLink2Text { get; set; } = "";
        [MaxLength(50)] public string CustomLink2Icon { get; set; } = "fas fa-link";
        [MaxLength(300)] public string CustomLink3Url { get; set; } = "";
        [MaxLength(100)] public string CustomLink3Text { get; set; } = "";
        [MaxLength(50)] public string CustomLink3Icon { get; set; } = "fas fa-link";
        [MaxLength(300)] public string CustomLink4Url { get; set; } = "";
        [MaxLength(100)] public string CustomLink4Text { get; set; } = "";
        [MaxLength(50)] public string CustomLink4Icon { get; set; } = "fas fa-link";
        [MaxLength(300)] public string CustomLink5Url { get; set; } = "";
        [MaxLength(100)] public string CustomLink5Text { get; set; } = "";
        [MaxLength(50)] public string CustomLink5Icon { get; set; } = "fas fa-link";

        [MaxLength(300)] public string RedditUrl   { get; set; } = "";
        [MaxLength(300)] public string TelegramUrl { get; set; } = "";
        [MaxLength(300)] public string ThreadsUrl  { get; set; } = "";
        [MaxLength(300)] public string BlueskyUrl  { get; set; } = "";
        /// <summary>
        /// Store and DLC URLs are declared here beside the later social URLs, apart from the other
        /// navigation URLs at the top.
        /// </summary>
        [MaxLength(300)] public string StoreUrl { get; set; } = "";
        [MaxLength(300)] public string DlcUrl   { get; set; } = "";

        [MaxLength(300)] public string CustomExternalLinkUrl  { get; set; } = "";
        [MaxLength(100)] public string CustomExternalLinkText { get; set; } = "";
        /// <summary>
        /// Defaults to the word "None" rather than an empty string, as HomeNavigationIcon does.
        /// </summary>
        [MaxLength(50)]  public string CustomExternalLinkIcon { get; set; } = "None";

        [MaxLength(300)] public string CustomExternalLink2Url  { get; set; } = "";
        [MaxLength(100)] public string CustomExternalLink2Text { get; set; } = "";
        [MaxLength(50)]  public string CustomExternalLink2Icon { get; set; } = "None";

        [MaxLength(300)] public string CustomExternalLink3Url  { get; set; } = "";
        [MaxLength(100)] public string CustomExternalLink3Text { get; set; } = "";
        [MaxLength(50)]  public string CustomExternalLink3Icon { get; set; } = "None";

        [MaxLength(300)] public string CustomExternalLink4Url  { get; set; } = "";
        [MaxLength(100)] public string CustomExternalLink4Text { get; set; } = "";
        [MaxLength(50)]  public string CustomExternalLink4Icon { get; set; } = "None";

        [MaxLength(300)] public string CustomExternalLink5Url  { get; set; } = "";
        [MaxLength(100)] public string CustomExternalLink5Text { get; set; } = "";
        [MaxLength(50)]  public string CustomExternalLink5Icon { get; set; } = "None";

        /// <summary>
        /// The fifteen color properties match the fifteen ShowInNavigation links one for one; none
        /// carries MaxLength, so validation sets no length cap, and each starts as the word
        /// "Default".
        /// </summary>
        public string WebsiteNavigationColor { get; set; } = "Default";
        public string ForumsNavigationColor { get; set; } = "Default";
        public string SupportNavigationColor { get; set; } = "Default";
        public string ReportBugNavigationColor { get; set; } = "Default";
        public string PrivacyPolicyNavigationColor { get; set; } = "Default";
        public string TermsOfServiceNavigationColor { get; set; } = "Default";
        public string MyAccountNavigationColor { get; set; } = "Default";
        public string PatchNotesNavigationColor { get; set; } = "Default";
        public string StoreNavigationColor { get; set; } = "Default";
        public string DlcNavigationColor { get; set; } = "Default";
        public string CustomExternalLinkNavigationColor { get; set; } = "Default";
        public string CustomExternalLink2NavigationColor { get; set; } = "Default";
        public string CustomExternalLink3NavigationColor { get; set; } = "Default";
        public string CustomExternalLink4NavigationColor { get; set; } = "Default";
        public string CustomExternalLink5NavigationColor { get; set; } = "Default";
        /// <summary>
        /// Capped at 50 characters like the link icon fields, and the sole Home property besides
        /// HomeNavigationIconOnly.
        /// </summary>
        [MaxLength(50)] public string HomeNavigationIcon { get; set; } = "None";
    }
}
