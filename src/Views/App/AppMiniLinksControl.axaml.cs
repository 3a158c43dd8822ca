/*
 * Shows a row of link buttons for the main window's current app, and opens the matching URL when
 * one is clicked. A button is visible only when the app's URL settings enable that link and give
 * it a non-empty URL. The control is its own binding source, so its localized label properties
 * reach the markup through PropertyChanged notifications. The main window is looked up from the
 * desktop lifetime at construction, or supplied later through SetMainWindow. Visibility is
 * recomputed in the constructor, in SetMainWindow and in RefreshVisibility, so callers must invoke
 * RefreshVisibility whenever the current app changes.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using GameLauncher.Models;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GameLauncher.Views.App
{
    public partial class AppMiniLinksControl : UserControl, INotifyPropertyChanged
    {
        private readonly GameLauncher.ViewModels.App.AppMiniLinksViewModel _viewModel;
        /// <summary>
        /// Supplies CurrentApp for both visibility and clicks. It is null when the lifetime is not
        /// a classic desktop one or its MainWindow is not a MainWindow; every button then hides and
        /// clicks pass null values on.
        /// </summary>
        private MainWindow _mainWindow;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each label property reads the localization table on every get. The UI shows a new
        /// language only after PropertyChanged is raised for that property.
        /// </summary>
        public string WebsiteText => Localization.DesktopLocalization.Get(Localization.DesktopLocalizationID.Desktop_Common_Website);

        public string SupportText => Localization.DesktopLocalization.Get(Localization.DesktopLocalizationID.Desktop_Common_Support);

        public string ReportBugText => Localization.DesktopLocalization.Get(Localization.DesktopLocalizationID.Desktop_Common_ReportBug);

        public string PatchNotesText => Localization.DesktopLocalization.Get(Localization.DesktopLocalizationID.Desktop_Common_PatchNotes);

        public string MyAccountText => Localization.DesktopLocalization.Get(Localization.DesktopLocalizationID.Desktop_Common_MyAccount);

        public string PrivacyText => Localization.DesktopLocalization.Get(Localization.DesktopLocalizationID.Desktop_Common_PrivacyPolicy);

        public string TermsText => Localization.DesktopLocalization.Get(Localization.DesktopLocalizationID.Desktop_Common_TermsOfService);
        
        public AppMiniLinksControl()
        {
            InitializeComponent();
            _viewModel = new GameLauncher.ViewModels.App.AppMiniLinksViewModel();
            // The control binds to itself, so the markup's label bindings resolve to the Text
            // properties declared here.
            DataContext = this;

            // The main window may not be assigned yet when this runs, which leaves the field null
            // until SetMainWindow supplies one.
            _mainWindow = Avalonia.Application.Current?.ApplicationLifetime
                is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop
                ? desktop.MainWindow as MainWindow
                : null;

            // Runs after InitializeComponent so the named button fields are already populated.
            UpdateVisibility();
        }

        public void SetMainWindow(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
            UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            // Both the enable flag and a non-empty URL are required. For example, EnableSupportUrl
            // true with SupportUrl "" hides Support, and so does a false flag with a set URL.
            var currentApp = _mainWindow?.CurrentApp;
            if (currentApp?.App?.URLSettings != null)
            {
                var urlSettings = currentApp.App.URLSettings;
                // Each button field is checked for null before use, so a button missing from the
                // markup is skipped rather than throwing.
                if (WebsiteButton != null)
                    WebsiteButton.IsVisible = urlSettings.EnableWebsiteUrl && !string.IsNullOrEmpty(urlSettings.WebsiteUrl);
                
                if (SupportButton != null)
                    SupportButton.IsVisible = urlSettings.EnableSupportUrl && !string.IsNullOrEmpty(urlSettings.SupportUrl);
                
                if (ReportBugButton != null)
                    ReportBugButton.IsVisible = urlSettings.EnableReportBugUrl && !string.IsNullOrEmpty(urlSettings.ReportBugUrl);
                
                if (PatchNotesButton != null)
                    PatchNotesButton.IsVisible = urlSettings.EnablePatchNotesUrl && !string.IsNullOrEmpty(urlSettings.PatchNotesUrl);
                
                if (MyAccountButton != null)
                    MyAccountButton.IsVisible = urlSettings.EnableMyAccountUrl && !string.IsNullOrEmpty(urlSettings.MyAccountUrl);
                
                if (PrivacyButton != null)
                    PrivacyButton.IsVisible = urlSettings.EnablePrivacyPolicyUrl && !string.IsNullOrEmpty(urlSettings.PrivacyPolicyUrl);
                
                if (TermsButton != null)
                    TermsButton.IsVisible = urlSettings.EnableTermsOfServiceUrl && !string.IsNullOrEmpty(urlSettings.TermsOfServiceUrl);
            }
            else
            {
                // Without an app or URL settings, every button is hidden rather than left in its
                // previous state.
                if (WebsiteButton != null) WebsiteButton.IsVisible = false;
                if (SupportButton != null) SupportButton.IsVisible = false;
                if (ReportBugButton != null) ReportBugButton.IsVisible = false;
                if (PatchNotesButton != null) PatchNotesButton.IsVisible = false;
                if (MyAccountButton != null) MyAccountButton.IsVisible = false;
                if (PrivacyButton != null) PrivacyButton.IsVisible = false;
                if (TermsButton != null) TermsButton.IsVisible = false;
            }
        }

        /// <summary>
        /// Call this when the current app changes to refresh button visibility
        /// </summary>
        public void RefreshVisibility()
        {
            // Public entry point so outside code can rerun the private visibility rules after the
            // current app changes.
            UpdateVisibility();
        }

        private void WebsiteButton_Click(object sender, RoutedEventArgs e)
        {
            // Handlers do not recheck the enable flag; they rely on hidden buttons being
            // unclickable. Each passes the URL and app Id through null-conditional access, so
            // either may reach OpenURL as null. All seven share the "link-mini" argument and
            // differ only in the per-link key and label.
            var currentApp = _mainWindow?.CurrentApp;
            Models.Utility.OpenURL(currentApp?.App?.URLSettings?.WebsiteUrl, "link-mini", "website", "Website", currentApp?.App?.Id);
        }

        private void SupportButton_Click(object sender, RoutedEventArgs e)
        {
            var currentApp = _mainWindow?.CurrentApp;
            Models.Utility.OpenURL(currentApp?.App?.URLSettings?.SupportUrl, "link-mini", "support", "Support", currentApp?.App?.Id);
        }

        private void ReportBugButton_Click(object sender, RoutedEventArgs e)
        {
            var currentApp = _mainWindow?.CurrentApp;
            Models.Utility.OpenURL(currentApp?.App?.URLSettings?.ReportBugUrl, "link-mini", "report-bug", "Report Bug", currentApp?.App?.Id);
        }

        private void PatchNotesButton_Click(object sender, RoutedEventArgs e)
        {
            var currentApp = _mainWindow?.CurrentApp;
            Models.Utility.OpenURL(currentApp?.App?.URLSettings?.PatchNotesUrl, "link-mini", "patch-notes", "Patch Notes", currentApp?.App?.Id);
        }

        private void MyAccountButton_Click(object sender, RoutedEventArgs e)
        {
            var currentApp = _mainWindow?.CurrentApp;
            Models.Utility.OpenURL(currentApp?.App?.URLSettings?.MyAccountUrl, "link-mini", "my-account", "My Account", currentApp?.App?.Id);
        }

        private void PrivacyButton_Click(object sender, RoutedEventArgs e)
        {
            var currentApp = _mainWindow?.CurrentApp;
            Models.Utility.OpenURL(currentApp?.App?.URLSettings?.PrivacyPolicyUrl, "link-mini", "privacy", "Privacy Policy", currentApp?.App?.Id);
        }

        private void TermsButton_Click(object sender, RoutedEventArgs e)
        {
            var currentApp = _mainWindow?.CurrentApp;
            Models.Utility.OpenURL(currentApp?.App?.URLSettings?.TermsOfServiceUrl, "link-mini", "terms", "Terms of Service", currentApp?.App?.Id);
        }

        public void RefreshLocalization()
        {
            // Raises one notification per label so every bound text re-reads the localization
            // table.
            OnPropertyChanged(nameof(WebsiteText));
            OnPropertyChanged(nameof(SupportText));
            OnPropertyChanged(nameof(ReportBugText));
            OnPropertyChanged(nameof(PatchNotesText));
            OnPropertyChanged(nameof(MyAccountText));
            OnPropertyChanged(nameof(PrivacyText));
            OnPropertyChanged(nameof(TermsText));
        }

        /// <summary>
        /// CallerMemberName fills the name only when the argument is omitted. RefreshLocalization
        /// passes each name explicitly because it is not the property being changed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
