namespace GameLauncher.Localization
{
    /// <summary>
    /// Tooltip texts for the launcher's desktop buttons; each setter raises a change so bound
    /// tooltips update when the language is switched.
    /// </summary>
    public class DesktopTooltips : ObservableObjectX
    {
        private string setDefault = "";
        public string SetDefault
        {
            get => setDefault;
            set => SetProperty(ref setDefault, value);
        }

        /// <summary>
        /// Unlike the other entries this one has a default English text and a private setter, so
        /// only this class can replace it.
        /// </summary>
        private string resetSettings = "Reset all settings to defaults";
        public string ResetSettings
        {
            get => resetSettings;
            private set => SetProperty(ref resetSettings, value);
        }

        /// <summary>
        /// Empty until a localized text is assigned; a bound tooltip shows nothing while the value
        /// stays empty.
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
    }
}
