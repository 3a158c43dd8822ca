using System;
using GameLauncher.Models.App;
using ReactiveUI;

namespace GameLauncher.ViewModels.UI;

/// <summary>
/// ViewModel managing visibility and content of social media link buttons in the launcher UI.
/// </summary>
public class SocialMediaLinksViewModel : ReactiveObject
{
	/// <summary>
	/// Reference to the main window for accessing configuration and current app data.
	/// </summary>
	private MainWindow? _mainWindow;

    /// <summary>Gets or sets whether the Discord link button is visible.</summary>
    public bool DiscordVisible { get => _discordVisible; set => this.RaiseAndSetIfChanged(ref _discordVisible, value); }
    
    /// <summary>Gets or sets whether the Facebook link button is visible.</summary>
    public bool FacebookVisible { get => _facebookVisible; set => this.RaiseAndSetIfChanged(ref _facebookVisible, value); }
    
    /// <summary>Gets or sets whether the X (Twitter) link button is visible.</summary>
    public bool XVisible { get => _xVisible; set => this.RaiseAndSetIfChanged(ref _xVisible, value); }
    
    /// <summary>Gets or sets whether the Instagram link button is visible.</summary>
    public bool InstagramVisible { get => _instagramVisible; set => this.RaiseAndSetIfChanged(ref _instagramVisible, value); }
    
    /// <summary>Gets or sets whether the YouTube link button is visible.</summary>
    public bool YouTubeVisible { get => _youTubeVisible; set => this.RaiseAndSetIfChanged(ref _youTubeVisible, value); }
    
    /// <summary>Gets or sets whether the Twitch link button is visible.</summary>
    public bool TwitchVisible { get => _twitchVisible; set => this.RaiseAndSetIfChanged(ref _twitchVisible, value); }
    
    /// <summary>Gets or sets whether the TikTok link button is visible.</summary>
    public bool TikTokVisible { get => _tikTokVisible; set => this.RaiseAndSetIfChanged(ref _tikTokVisible, value); }
    
    /// <summary>Gets or sets whether the Patreon link button is visible.</summary>
    public bool PatreonVisible { get => _patreonVisible; set => this.RaiseAndSetIfChanged(ref _patreonVisible, value); }
    
    /// <summary>Gets or sets whether the Kickstarter link button is visible.</summary>
    public bool KickstarterVisible { get => _kickstarterVisible; set => this.RaiseAndSetIfChanged(ref _kickstarterVisible, value); }
    
    /// <summary>Gets or sets whether the primary custom link button is visible.</summary>
    public bool CustomLinkVisible { get => _customLinkVisible; set => this.RaiseAndSetIfChanged(ref _customLinkVisible, value); }
    
    /// <summary>Gets or sets whether the secondary custom link button is visible.</summary>
    public bool CustomLink2Visible { get => _customLink2Visible; set => this.RaiseAndSetIfChanged(ref _customLink2Visible, value); }
    
    /// <summary>Gets or sets whether the tertiary custom link button is visible.</summary>
    public bool CustomLink3Visible { get => _customLink3Visible; set => this.RaiseAndSetIfChanged(ref _customLink3Visible, value); }
    
    /// <summary>Gets or sets whether the quaternary custom link button is visible.</summary>
    public bool CustomLink4Visible { get => _customLink4Visible; set => this.RaiseAndSetIfChanged(ref _customLink4Visible, value); }
    
    /// <summary>Gets or sets whether the quinary custom link button is visible.</summary>
    public bool CustomLink5Visible { get => _customLink5Visible; set => this.RaiseAndSetIfChanged(ref _customLink5Visible, value); }
    
    /// <summary>Gets or sets whether the Reddit link button is visible.</summary>
    public bool RedditVisible { get => _redditVisible; set => this.RaiseAndSetIfChanged(ref _redditVisible, value); }
    
    /// <summary>Gets or sets whether the Telegram link button is visible.</summary>
    public bool TelegramVisible { get => _telegramVisible; set => this.RaiseAndSetIfChanged(ref _telegramVisible, value); }
    
    /// <summary>Gets or sets whether the Threads link button is visible.</summary>
    public bool ThreadsVisible { get => _threadsVisible; set => this.RaiseAndSetIfChanged(ref _threadsVisible, value); }
    
    /// <summary>Gets or sets whether the Bluesky link button is visible.</summary>
    public bool BlueskyVisible { get => _blueskyVisible; set => this.RaiseAndSetIfChanged(ref _blueskyVisible, value); }
    
    /// <summary>Gets or sets the display text for the primary custom link.</summary>
    public string CustomLinkText { get => _customLinkText; set => this.RaiseAndSetIfChanged(ref _customLinkText, value); }
    
    /// <summary>Gets or sets the icon identifier for the primary custom link.</summary>
    public string CustomLinkIcon { get => _customLinkIcon; set => this.RaiseAndSetIfChanged(ref _customLinkIcon, value); }
    
    /// <summary>Gets or sets the display text for the secondary custom link.</summary>
    public string CustomLink2Text { get => _customLink2Text; set => this.RaiseAndSetIfChanged(ref _customLink2Text, value); }
    
    /// <summary>Gets or sets the icon identifier for the secondary custom link.</summary>
    public string CustomLink2Icon { get => _customLink2Icon; set => this.RaiseAndSetIfChanged(ref _customLink2Icon, value); }
    
    /// <summary>Gets or sets the display text for the tertiary custom link.</summary>
    public string CustomLink3Text { get => _customLink3Text; set => this.RaiseAndSetIfChanged(ref _customLink3Text, value); }
    
    /// <summary>Gets or sets the icon identifier for the tertiary custom link.</summary>
    public string CustomLink3Icon { get => _customLink3Icon; set => this.RaiseAndSetIfChanged(ref _customLink3Icon, value); }
    
    /// <summary>Gets or sets the display text for the quaternary custom link.</summary>
    public string CustomLink4Text { get => _customLink4Text; set => this.RaiseAndSetIfChanged(ref _customLink4Text, value); }
    
    /// <summary>Gets or sets the icon identifier for the quaternary custom link.</summary>
    public string CustomLink4Icon { get => _customLink4Icon; set => this.RaiseAndSetIfChanged(ref _customLink4Icon, value); }
    
    /// <summary>Gets or sets the display text for the quinary custom link.</summary>
    public string CustomLink5Text { get => _customLink5Text; set => this.RaiseAndSetIfChanged(ref _customLink5Text, value); }
    
    /// <summary>Gets or sets the icon identifier for the quinary custom link.</summary>
    public string CustomLink5Icon { get => _customLink5Icon; set => this.RaiseAndSetIfChanged(ref _customLink5Icon, value); }

    /// <summary>
    /// All start false, so every button stays hidden until UpdateVisibility runs.
    /// </summary>
    private bool _discordVisible, _facebookVisible, _xVisible, _instagramVisible, _youTubeVisible, _twitchVisible, _tikTokVisible, 
                 _patreonVisible, _kickstarterVisible, _customLinkVisible, _customLink2Visible, _customLink3Visible, 
                 _customLink4Visible, _customLink5Visible, _redditVisible, _telegramVisible, _threadsVisible, _blueskyVisible;
                 
    /// <summary>
    /// Null until UpdateVisibility runs, which always assigns a non-null label through its fallback
    /// chain.
    /// </summary>
    private string _customLinkText = null!, _customLink2Text = null!, _customLink3Text = null!, 
                   _customLink4Text = null!, _customLink5Text = null!;
                   
    /// <summary>
    /// Same default ResolveIconValue returns for a blank value, so icons look alike before and
    /// after the first update.
    /// </summary>
    private string _customLinkIcon = "fa-link", _customLink2Icon = "fa-link", _customLink3Icon = "fa-link", 
                   _customLink4Icon = "fa-link", _customLink5Icon = "fa-link";

    /// <summary>
    /// Initializes a new instance of the <see cref="SocialMediaLinksViewModel"/> class.
    /// </summary>
    public SocialMediaLinksViewModel()
    {
    }

	/// <summary>
	/// Sets the reference to the main window for accessing configuration and current app data.
	/// </summary>
	/// <param name="mainWindow">The main window instance.</param>
	public void SetMainWindow(MainWindow mainWindow)
	{
		// Until this is called, UpdateVisibility takes the launcher branch with a null window, so
		// every button becomes hidden and each label falls back to its default.
		_mainWindow = mainWindow;
	}

    /// <summary>
    /// Updates visibility and content of all social media buttons based on current configuration.
    /// </summary>
    public void UpdateVisibility()
    {
        // The game's own URL settings, when present, replace the launcher settings fully for the
        // enable flags; launcher values are used only to fill missing texts and icons.
        var app = _mainWindow?.CurrentApp;

        // In this branch visibility comes only from the Enable flags, so a link can be shown even
        // if its URL is empty.
        if (app?.App?.URLSettings != null)
        {
            var urlSettings = app.App.URLSettings;

            DiscordVisible = urlSettings.EnableDiscordUrl;
            FacebookVisible = urlSettings.EnableFacebookUrl;
            XVisible = urlSettings.EnableXUrl;
            InstagramVisible = urlSettings.EnableInstagramUrl;
            YouTubeVisible = urlSettings.EnableYouTubeUrl;
            TwitchVisible = urlSettings.EnableTwitchUrl;
            TikTokVisible = urlSettings.EnableTikTokUrl;
            PatreonVisible = urlSettings.EnablePatreonUrl;
            KickstarterVisible = urlSettings.EnableKickstarterUrl;

            CustomLinkVisible = urlSettings.EnableCustomLinkUrl;
            // Fallback order is game setting, then launcher setting, then a fixed label; an empty
            // string from the game stops the chain and gives an empty label.
            CustomLinkText = app?.App?.URLSettings?.CustomLinkText ?? _mainWindow?.LauncherConfigService?.CustomLinkText ?? "Custom Link";
            // A null game icon falls back to the launcher icon; an empty or blank game icon does
            // not fall back but becomes "fa-link" in ResolveIconValue.
            CustomLinkIcon = ResolveIconValue(
                app?.App?.URLSettings?.CustomLinkIcon ?? _mainWindow?.LauncherConfigService?.CustomLinkIcon);

            CustomLink2Visible = urlSettings.EnableCustomLink2Url;
            CustomLink2Text = app?.App?.URLSettings?.CustomLink2Text ?? _mainWindow?.LauncherConfigService?.CustomLink2Text ?? "Custom Link 2";
            CustomLink2Icon = ResolveIconValue(
                app?.App?.URLSettings?.CustomLink2Icon ?? _mainWindow?.LauncherConfigService?.CustomLink2Icon);

            CustomLink3Visible = urlSettings.EnableCustomLink3Url;
            CustomLink3Text = app?.App?.URLSettings?.CustomLink3Text ?? _mainWindow?.LauncherConfigService?.CustomLink3Text ?? "Custom Link 3";
            CustomLink3Icon = ResolveIconValue(
                app?.App?.URLSettings?.CustomLink3Icon ?? _mainWindow?.LauncherConfigService?.CustomLink3Icon);

            CustomLink4Visible = urlSettings.EnableCustomLink4Url;
            CustomLink4Text = app?.App?.URLSettings?.CustomLink4Text ?? _mainWindow?.LauncherConfigService?.CustomLink4Text ?? "Custom Link 4";
            CustomLink4Icon = ResolveIconValue(
                app?.App?.URLSettings?.CustomLink4Icon ?? _mainWindow?.LauncherConfigService?.CustomLink4Icon);

            CustomLink5Visible = urlSettings.EnableCustomLink5Url;
            CustomLink5Text = app?.App?.URLSettings?.CustomLink5Text ?? _mainWindow?.LauncherConfigService?.CustomLink5Text ?? "Custom Link 5";
            CustomLink5Icon = ResolveIconValue(
                app?.App?.URLSettings?.CustomLink5Icon ?? _mainWindow?.LauncherConfigService?.CustomLink5Icon);

            RedditVisible = urlSettings.EnableRedditUrl;
            TelegramVisible = urlSettings.EnableTelegramUrl;
            ThreadsVisible = urlSettings.EnableThreadsUrl;
            BlueskyVisible = urlSettings.EnableBlueskyUrl;
        }
        else
        {
            // With no game URL settings, a button shows only when the launcher has a non-empty URL
            // for it; a null window or config service hides every button.
            DiscordVisible = !string.IsNullOrEmpty(_mainWindow?.LauncherConfigService?.DiscordUrl);
            FacebookVisible = !string.IsNullOrEmpty(_mainWindow?.LauncherConfigService?.FacebookUrl);
            XVisible = !string.IsNullOrEmpty(_mainWindow?.LauncherConfigService?.XUrl);
            InstagramVisible = !string.IsNullOrEmpty(_mainWindow?.LauncherConfigService?.InstagramUrl);
            YouTubeVisible = !string.IsNullOrEmpty(_mainWindow?.LauncherConfigService?.YouTubeUrl);
            TwitchVisible = !string.IsNullOrEmpty(_mainWindow?.LauncherConfigService?.TwitchUrl);
            TikTokVisible = !string.IsNullOrEmpty(_mainWindow?.LauncherConfigService?.TikTokUrl);
            PatreonVisible = !string.IsNullOrEmpty(_mainWindow?.LauncherConfigService?.PatreonUrl);
            KickstarterVisible = !string.IsNullOrEmpty(_mainWindow?.LauncherConfigService?.KickstarterUrl);

            CustomLinkVisible = !string.IsNullOrEmpty(_mainWindow?.LauncherConfigService?.CustomLinkUrl);
            // This branch only has launcher texts, so a null text gets the numbered default label.
            CustomLinkText = _mainWindow?.LauncherConfigService?.CustomLinkText ?? "Custom Link";
            CustomLinkIcon = ResolveIconValue(_mainWindow?.LauncherConfigService?.CustomLinkIcon);

            CustomLink2Visible = !string.IsNullOrEmpty(_mainWindow?.LauncherConfigService?.CustomLink2Url);
            CustomLink2Text = _mainWindow?.LauncherConfigService?.CustomLink2Text ?? "Custom Link 2";
            CustomLink2Icon = ResolveIconValue(_mainWindow?.LauncherConfigService?.CustomLink2Icon);

            CustomLink3Visible = !string.IsNullOrEmpty(_mainWindow?.LauncherConfigService?.CustomLink3Url);
            CustomLink3Text = _mainWindow?.LauncherConfigService?.CustomLink3Text ?? "Custom Link 3";
            CustomLink3Icon = ResolveIconValue(_mainWindow?.LauncherConfigService?.CustomLink3Icon);

            CustomLink4Visible = !string.IsNullOrEmpty(_mainWindow?.LauncherConfigService?.CustomLink4Url);
            CustomLink4Text = _mainWindow?.LauncherConfigService?.CustomLink4Text ?? "Custom Link 4";
            CustomLink4Icon = ResolveIconValue(_mainWindow?.LauncherConfigService?.CustomLink4Icon);

            CustomLink5Visible = !string.IsNullOrEmpty(_mainWindow?.LauncherConfigService?.CustomLink5Url);
            CustomLink5Text = _mainWindow?.LauncherConfigService?.CustomLink5Text ?? "Custom Link 5";
            CustomLink5Icon = ResolveIconValue(_mainWindow?.LauncherConfigService?.CustomLink5Icon);

            RedditVisible = !string.IsNullOrEmpty(_mainWindow?.LauncherConfigService?.RedditUrl);
            TelegramVisible = !string.IsNullOrEmpty(_mainWindow?.LauncherConfigService?.TelegramUrl);
            ThreadsVisible = !string.IsNullOrEmpty(_mainWindow?.LauncherConfigService?.ThreadsUrl);
            BlueskyVisible = !string.IsNullOrEmpty(_mainWindow?.LauncherConfigService?.BlueskyUrl);
        }
    }

    /// <summary>
    /// Normalizes icon identifiers by stripping known FontAwesome family prefixes when passed by configuration.
    /// </summary>
    /// <param name="icon">Raw icon value from config/app settings.</param>
    /// <returns>Normalized icon value (for example: fa-link).</returns>
    private static string ResolveIconValue(string? icon)
    {
        // Null, empty and whitespace-only values all become the default "fa-link".
        if (string.IsNullOrWhiteSpace(icon))
        {
            return "fa-link";
        }

        // Strips one leading family prefix with its space, for example "fab fa-discord" becomes
        // "fa-discord". The match is case-sensitive, needs exactly one space, and leaves other
        // prefixes untouched.
        return icon.StartsWith("fas ", StringComparison.Ordinal)
               || icon.StartsWith("fab ", StringComparison.Ordinal)
               || icon.StartsWith("far ", StringComparison.Ordinal)
            ? icon[4..]
            : icon;
    }
}
