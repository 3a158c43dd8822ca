/*
 * Holds, for seven mini links, a flag for whether each is shown and the label each shows, as
 * bindable state for a view. Every property goes through ReactiveUI's RaiseAndSetIfChanged, so
 * bindings are notified only when a new value differs from the stored one, and assigning the same
 * value again raises nothing. No member reads or combines another, so callers can set each flag
 * and text on its own and in any order.
 */
using System;
using Avalonia.Media;
using ReactiveUI;

namespace GameLauncher.ViewModels.App
{
    /// <summary>
    /// ViewModel for mini links section in Launcher-Index page.
    /// Each link has a Visible flag that maps 1:1 to its linkable availability from the API.
    /// CustomLink is excluded since it is handled by the main links in the first menu column.
    /// </summary>
    public class AppMiniLinksViewModel : ReactiveObject
    {
        /// <summary>
        /// All seven flags start false, so every link stays hidden until something sets its flag to
        /// true.
        /// </summary>
        private bool _websiteVisible = false;
        private bool _supportVisible = false;
        private bool _reportBugVisible = false;
        private bool _patchNotesVisible = false;
        private bool _myAccountVisible = false;
        private bool _privacyVisible = false;
        private bool _termsVisible = false;
        /// <summary>
        /// The text fields have no initializer and so start as null; a link made visible before its
        /// text is assigned binds to null.
        /// </summary>
        private string _websiteText;
        private string _supportText;
        private string _reportBugText;
        private string _patchNotesText;
        private string _myAccountText;
        private string _privacyText;
        private string _termsText;

        /// <summary>
        /// Assigning the value already stored does not notify, because RaiseAndSetIfChanged
        /// compares the old and new values before raising.
        /// </summary>
        public bool WebsiteVisible
        {
            get => _websiteVisible;
            set => this.RaiseAndSetIfChanged(ref _websiteVisible, value);
        }

        public bool SupportVisible
        {
            get => _supportVisible;
            set => this.RaiseAndSetIfChanged(ref _supportVisible, value);
        }

        public bool ReportBugVisible
        {
            get => _reportBugVisible;
            set => this.RaiseAndSetIfChanged(ref _reportBugVisible, value);
        }

        public bool PatchNotesVisible
        {
            get => _patchNotesVisible;
            set => this.RaiseAndSetIfChanged(ref _patchNotesVisible, value);
        }

        public bool MyAccountVisible
        {
            get => _myAccountVisible;
            set => this.RaiseAndSetIfChanged(ref _myAccountVisible, value);
        }

        public bool PrivacyVisible
        {
            get => _privacyVisible;
            set => this.RaiseAndSetIfChanged(ref _privacyVisible, value);
        }

        public bool TermsVisible
        {
            get => _termsVisible;
            set => this.RaiseAndSetIfChanged(ref _termsVisible, value);
        }

        /// <summary>
        /// Text and visibility are independent: setting WebsiteText leaves WebsiteVisible
        /// unchanged, so a label can sit on a hidden link, and showing a link does not fill in its
        /// text.
        /// </summary>
        public string WebsiteText
        {
            get => _websiteText;
            set => this.RaiseAndSetIfChanged(ref _websiteText, value);
        }

        public string SupportText
        {
            get => _supportText;
            set => this.RaiseAndSetIfChanged(ref _supportText, value);
        }

        public string ReportBugText
        {
            get => _reportBugText;
            set => this.RaiseAndSetIfChanged(ref _reportBugText, value);
        }

        public string PatchNotesText
        {
            get => _patchNotesText;
            set => this.RaiseAndSetIfChanged(ref _patchNotesText, value);
        }

        public string MyAccountText
        {
            get => _myAccountText;
            set => this.RaiseAndSetIfChanged(ref _myAccountText, value);
        }

        public string PrivacyText
        {
            get => _privacyText;
            set => this.RaiseAndSetIfChanged(ref _privacyText, value);
        }

        public string TermsText
        {
            get => _termsText;
            set => this.RaiseAndSetIfChanged(ref _termsText, value);
        }
    }
}
