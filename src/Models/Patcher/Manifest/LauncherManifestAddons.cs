using System;
using System.Collections.Generic;
using GameLauncher.API.Models.AppModel;

namespace GameLauncher.Models.Patcher.Manifest
{
    /// <summary>
    /// Login add-on subscription: the authentication settings plus the login backend choice.
    /// </summary>
    public class LauncherAddonLogin : LauncherAuthenticationSettings
    {
        public AuthProviderType AuthProviderType { get; set; } = AuthProviderType.Supabase;
        public LoginIdentifierType IdentifierType { get; set; } = LoginIdentifierType.Email;
        public string? IdentifierLabel { get; set; }
        public string? CustomAuthCreateAccountUrl { get; set; }
        public string? CustomAuthForgotPasswordUrl { get; set; }
        public bool ShowMyAccountTopNav { get; set; } = true;

        public bool IsGoogleConfigured => GoogleConfig?.IsConfigured ?? false;
        public bool IsFacebookConfigured => FacebookConfig?.IsConfigured ?? false;
        public bool IsAppleConfigured => AppleConfig?.IsConfigured ?? false;
        public bool IsPatreonConfigured => PatreonConfig?.IsConfigured ?? false;
        public bool IsDiscordConfigured => DiscordConfig?.IsConfigured ?? false;
        public bool IsTwitchConfigured => TwitchConfig?.IsConfigured ?? false;
    }

    public class TwitchOAuthConfig
    {
        /// <summary>
        /// Both values must hold non-whitespace text.
        /// </summary>
        public bool IsConfigured => !string.IsNullOrWhiteSpace(ClientId) && !string.IsNullOrWhiteSpace(ClientSecret);

        public string ClientId { get; set; } = string.Empty;

        public string ClientSecret { get; set; } = string.Empty;
    }

    /// <summary>
    /// Anti-cheat add-on subscription (sensitivity and feature toggles).
    /// </summary>
    public class LauncherAddonAntiCheat
    {
        public AntiCheatSensitivity Sensitivity { get; set; } = AntiCheatSensitivity.Medium;
        public bool MemoryScanningEnabled { get; set; } = true;
        public bool BehaviorAnalysisEnabled { get; set; } = true;
        public bool ExploitDetectionEnabled { get; set; } = true;
        public bool HardwareIdBanListEnabled { get; set; } = false;
    }

    public class LauncherWebViewSettings
    {
        public bool IsEnabled { get; set; } = false;
        public List<LauncherWebViewPanel> Panels { get; set; } = new();
    }

    /// <summary>
    /// A web page the launcher shows as a tab or a window.
    /// </summary>
    public class LauncherWebViewPanel
    {
        public bool IsEnabled { get; set; } = true;
        public string Title { get; set; } = string.Empty;
        public string Url { get; set; } = string.Empty;
        public string Icon { get; set; } = string.Empty;
        public WebViewPresentation Presentation { get; set; } = WebViewPresentation.Tab;
        public List<string> AllowedDomains { get; set; } = new();

        /// <summary>
        /// The panel's own host plus its allowed domains, without duplicates.
        /// </summary>
        public List<string> GetEffectiveAllowedHosts()
        {
            var hosts = new List<string>();
            if (Uri.TryCreate(Url, UriKind.Absolute, out var uri) && !string.IsNullOrEmpty(uri.Host))
            {
                hosts.Add(uri.Host);
            }
            foreach (var domain in AllowedDomains ?? new List<string>())
            {
                if (!string.IsNullOrWhiteSpace(domain) && !hosts.Contains(domain.Trim(), StringComparer.OrdinalIgnoreCase))
                {
                    hosts.Add(domain.Trim());
                }
            }
            return hosts;
        }
    }

    /// <summary>
    /// Launcher-wide behaviour settings, copied into LauncherConfig when the manifest is applied.
    /// </summary>
    public class LauncherAdvancedSettings
    {
        public string MainAppSubdirectoryName { get; set; } = string.Empty;
        public bool ShowServerStatus { get; set; } = false;
        public bool VerifyFilesAtLauncherStart { get; set; } = false;
        public bool VerifyFilesAtAppStart { get; set; } = false;
        public string GlobalCustomLaunchArguments { get; set; } = string.Empty;
        public int CheckForUpdatesInterval { get; set; } = 0;
        public bool PlaySlideShowOnStart { get; set; } = false;
        public int SlideShowInterval { get; set; } = 0;
        public bool EnableCrossGameLaunch { get; set; } = false;
    }

    /// <summary>
    /// Launcher platform block of the manifest; no field of it is read by the launcher.
    /// </summary>
    public class LauncherPlatformsSettings
    {
    }

    /// <summary>
    /// Launcher integrations block of the manifest; no field of it is read by the launcher.
    /// </summary>
    public class LauncherIntegrationsSettings
    {
    }

    /// <summary>
    /// An app linked to the launcher (manifest "linkedApps").
    /// </summary>
    public class LauncherApp
    {
        public AppDto App { get; set; } = new();
    }
}
