/*
 * Holds the desktop UI's tooltip texts in one shared, bindable instance. The private constructor
 * loads the current language with Refresh, then subscribes to DesktopLocalization.LanguageChanged,
 * so each language switch runs Refresh again. Refresh writes three stored texts and then raises a
 * change with an empty property name, which binding listeners read as every property changing. The
 * computed properties call DesktopLocalization.Get on each read, so they return the new language
 * when views re-read them. The other stored texts are not touched by Refresh and keep whatever was
 * last assigned to them.
 */
namespace GameLauncher.Localization
{
    public class DesktopTooltips : ObservableObjectX
    {
        private string setDefault = "";
        /// <summary>
        /// Public setter and no entry in Refresh, so it holds the empty string until other code
        /// assigns it, and a language change does not reload it.
        /// </summary>
        public string SetDefault
        {
            get => setDefault;
            set => SetProperty(ref setDefault, value);
        }

        /// <summary>
        /// The English literal is overwritten when the constructor's Refresh runs, before Instance
        /// hands the object out; the private setter leaves Refresh as the only writer.
        /// </summary>
        private string resetSettings = "Reset all settings to defaults";
        public string ResetSettings
        {
            get => resetSettings;
            private set => SetProperty(ref resetSettings, value);
        }

        /// <summary>
        /// Curse, GitHub, Music, Steam and Mirror are, like SetDefault, plain stored texts that
        /// Refresh never assigns, so a language change leaves them as they are.
        /// </summary>
        private string curse = "";

        public string Curse
        {
            get => curse;
            set
            {
                SetProperty(ref curse, value);
            }
        }

        private string discord = "";
        /// <summary>
        /// One of the three stored texts Refresh reloads on every language change; its setter is
        /// public, so an outside assignment lasts only until the next change.
        /// </summary>
        public string Discord
        {
            get => discord;
            set
            {
                SetProperty(ref discord, value);
            }
        }

        private string github = "";
        public string GitHub
        {
            get => github;
            set
            {
                SetProperty(ref github, value);
            }
        }

        private string music = "";
        public string Music
        {
            get => music;
            set
            {
                SetProperty(ref music, value);
            }
        }

        private string site = "";

        /// <summary>
        /// Reloaded in Refresh from the VisitWebsite entry, and it has the same public-setter rule
        /// as Discord.
        /// </summary>
        public string Site
        {
            get => site;
            set
            {
                SetProperty(ref site, value);
            }
        }

        private string steam = "";

        public string Steam
        {
            get => steam;
            set
            {
                SetProperty(ref steam, value);
            }
        }

        private string mirror = "";

        public string Mirror
        {
            get => mirror;
            set
            {
                SetProperty(ref mirror, value);
            }
        }

        /// <summary>
        /// Created by the static initializer; the private constructor rules out any other instance,
        /// and the LanguageChanged handler it adds is not removed here, so this one object follows
        /// every language change for the program's life.
        /// </summary>
        public static DesktopTooltips Instance { get; } = new();

        /// <summary>
        /// Refresh runs before the subscription, so the texts are loaded even if no language change
        /// ever fires; the handler ignores its sender and arguments and reloads everything each
        /// time.
        /// </summary>
        private DesktopTooltips()
        {
            Refresh();
            DesktopLocalization.LanguageChanged += (_, _) => Refresh();
        }

        /// <summary>
        /// Re-reads the texts for the current language. The computed tooltips below are announced
        /// with one all-properties change (empty name).
        /// </summary>
        private void Refresh()
        {
            ResetSettings = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_ResetSettings);
            Discord = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_Discord);
            Site = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_VisitWebsite);
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Computed texts have no backing field and raise no notification of their own; each read
        /// calls DesktopLocalization.Get, and bound views pick up a new language only through the
        /// all-properties change at the end of Refresh.
        /// </summary>
        public string AddGame => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_AddGame);
        public string AppSettings => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_AppSettings);
        public string Bluesky => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_Bluesky);
        /// <summary>
        /// Close takes the text of the on-launch Close dropdown option, and Forums, Minimize,
        /// MyAccount and ReportBug take menu or common entries instead of Tooltip ids, so their
        /// wording follows those entries.
        /// </summary>
        public string Close => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_OnAppLaunchDropdown_Close);
        public string CustomLink => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_CustomLink);
        public string Downloads => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_ViewDownloads);
        public string EnvironmentSelector => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_SelectEnvironment);
        public string Facebook => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_Facebook);
        public string FilesDownloaded => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_FilesDownloaded);
        public string FilesProcessed => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_FilesProcessed);
        public string Forums => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Menu_Forums);
        public string Home => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_ReturnToHome);
        public string Instagram => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_Instagram);
        /// <summary>
        /// InstalledGameVersion reads the RegionGameVersion id, and ProgressDetail and
        /// RefreshLibrary read ActualProcess and RefreshNews; names and ids do not match one to
        /// one, so look up the id when tracing a tooltip's text.
        /// </summary>
        public string InstalledGameVersion => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_RegionGameVersion);
        public string Kickstarter => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_Kickstarter);
        public string LauncherBuildId => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_LauncherBuildID);
        public string Minimize => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Minimize);
        public string MyAccount => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_MyAccount);
        public string NewsComments => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_ViewComments);
        public string NewsLike => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_LikeNews);
        public string OfflineStatus => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_OfflineRefresh);
        public string OpenExternalLink => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_OpenExternalLink);
        public string OverallProgress => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_OverallProgress);
        public string PatchNotes => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_ViewPatchNotes);
        public string Patreon => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_Patreon);
        public string PlayPauseSlideshow => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_PlayPauseSlideshow);
        public string ProgressDetail => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_ActualProcess);
        public string Reddit => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_Reddit);
        public string RefreshLibrary => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_RefreshNews);
        public string ReportBug => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_ReportABug);
        public string ServerStatus => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_ServerStatus);
        public string SingleProcessProgress => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_SingleProcessProgress);
        public string StatusText => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_CurrentStatus);
        public string Support => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_GetSupport);
        public string Telegram => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_Telegram);
        public string Threads => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_Threads);
        public string TikTok => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_TikTok);
        public string Twitch => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_Twitch);
        public string X => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_TwitterX);
        public string YouTube => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_YouTube);
    }
}
