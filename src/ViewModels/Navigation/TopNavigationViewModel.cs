/*
 * Holds bindable text and visibility state for the top navigation bar. HomeText comes from the
 * localization table at field initialization. The other four labels receive fixed English strings
 * in the constructor. The account and forum visibility flags, the download badge and the version
 * text keep their defaults until assigned through their setters.
 */
using GameLauncher.Localization;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;

namespace GameLauncher.ViewModels.Navigation;

public class TopNavigationViewModel : ReactiveObject
{
    // Text properties
    private string _homeText = DesktopLocalization.Get( DesktopLocalizationID.Desktop_Navigation_Home);
    /// <summary>
    /// Empty here and replaced in the constructor. The setter raises a change notification there,
    /// but no binding is attached yet.
    /// </summary>
    private string _myAccountButtonText = "";
    private bool _myAccountButtonVisibility = false;
    private string _forumButtonText = "";
    private bool _forumButtonVisibility = false;
    private string _webpageLabelText = "";
    private string _patchNotesLabelText = "";
    private string _launcherVersionText = "";
    /// <summary>
    /// Hidden by default; the badge appears only when this is set to true.
    /// </summary>
    private bool _downloadBadgeVisible = false;

    public string HomeText
    {
        get => _homeText;
        set => this.RaiseAndSetIfChanged(ref _homeText, value);
    }

    public string MyAccountButtonText
    {
        get => _myAccountButtonText;
        set => this.RaiseAndSetIfChanged(ref _myAccountButtonText, value);
    }

    public bool MyAccountButtonVisibility
    {
        get => _myAccountButtonVisibility;
        set => this.RaiseAndSetIfChanged(ref _myAccountButtonVisibility, value);
    }

    public string ForumButtonText
    {
        get => _forumButtonText;
        set => this.RaiseAndSetIfChanged(ref _forumButtonText, value);
    }

    public bool ForumButtonVisibility
    {
        get => _forumButtonVisibility;
        set => this.RaiseAndSetIfChanged(ref _forumButtonVisibility, value);
    }

    public string WebpageLabelText
    {
        get => _webpageLabelText;
        set => this.RaiseAndSetIfChanged(ref _webpageLabelText, value);
    }

    public string PatchNotesLabelText
    {
        get => _patchNotesLabelText;
        set => this.RaiseAndSetIfChanged(ref _patchNotesLabelText, value);
    }

    public string LauncherVersionText
    {
        get => _launcherVersionText;
        set => this.RaiseAndSetIfChanged(ref _launcherVersionText, value);
    }

    public bool DownloadBadgeVisible
    {
        get => _downloadBadgeVisible;
        set => this.RaiseAndSetIfChanged(ref _downloadBadgeVisible, value);
    }

    /// <summary>
    /// Only HomeText is localized. The four labels assigned here are literal strings, and this
    /// class has no refresh method, so they stay the same after a language change.
    /// </summary>
    public TopNavigationViewModel()
    {
        // Initialize text properties
        MyAccountButtonText = "My Account";
        ForumButtonText = "Forum";
        WebpageLabelText = "Website";
        PatchNotesLabelText = "Patch Notes";
    }
}
