using Avalonia.Controls.ApplicationLifetimes;
using GameLauncher.Helpers;
using GameLauncher.Localization;
using GameLauncher.Services.Connectivity;
using GameLauncher.Services.Dialog;
using GameLauncher.Services.Configuration;
using GameLauncher.Models.Patcher.Manifest;
using GameLauncher.Models.Window;
using GameLauncher.Views.Dialogs;
using DiscordRPC;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Avalonia;

namespace GameLauncher.Models.Patcher.Manifest
{
    using App = global::GameLauncher.App;
    /// <summary>
    /// Static holder for the active launcher manifest and the startup sequence. All the properties
    /// below read CurrentManifest on each access and fall back to fixed defaults until a manifest
    /// is loaded.
    /// </summary>
    public static class LauncherManifestFunctions
    {
        /// <summary>
        /// Currently loaded manifest (null if not yet loaded)
        /// </summary>
        public static LauncherManifestJSON? CurrentManifest { get; private set; }

        /// <summary>
        /// Timestamp of the most recent successful network manifest fetch in this launch (null if never fetched successfully).
        /// When set, the manifest used for the current session is freshly downloaded and matches the live backend.
        /// Stays null on cache-only launches or after a failed fetch.
        /// </summary>
        public static DateTime? LastNetworkFetchUtc { get; private set; }

        /// <summary>
        /// Timestamp of the most recent network fetch attempt in this launch, successful or not.
        /// Comparing it to <see cref="LastNetworkFetchUtc"/> tells startup code whether a fetch was attempted but failed,
        /// so it can retry once connectivity is back without duplicating a fetch that already won.
        /// </summary>
        public static DateTime? LastNetworkAttemptUtc { get; private set; }

        /// <summary>
        /// Whether the login system is enabled from the addon subscription.
        /// </summary>
        public static bool IsLoginSystemEnabled =>
            CurrentManifest?.AddonServicesSettings?.LoginSystemEnabled ??
            false;

        /// <summary>
        /// Whether a working authentication backend is available. Supabase auth uses Supabase credentials;
        /// custom auth uses its provider endpoints and validates them when the manifest is applied.
        /// Note: OAuth provider enable flags are configured server-side in Supabase, not by the launcher.
        /// </summary>
        public static bool IsAuthenticationBackendUsable => IsSupabaseConfigured || IsCustomAuthMode;

        /// <summary>
        /// Whether the anti-cheat system is enabled from the addon subscription.
        /// </summary>
        public static bool IsAntiCheatSystemEnabled =>
            CurrentManifest?.AddonServicesSettings?.AntiCheatSystemEnabled ??
            false;

        /// <summary>
        /// Anti-cheat addon subscription settings (sensitivity + feature toggles). Null when the addon is not subscribed.
        /// </summary>
        public static LauncherAddonAntiCheat? AddonAntiCheat =>
            CurrentManifest?.AntiCheatSystemSubscription;

        /// <summary>
        /// Configured anti-cheat sensitivity. Defaults to <see cref="AntiCheatSensitivity.Medium"/> when not configured
        /// or when the anti-cheat addon is not subscribed.
        /// </summary>
        public static AntiCheatSensitivity AntiCheatSensitivity =>
            AddonAntiCheat?.Sensitivity ?? AntiCheatSensitivity.Medium;

        /// <summary>
        /// Whether memory scanning should run. Requires the addon to be subscribed; defaults on when not configured.
        /// </summary>
        public static bool IsAntiCheatMemoryScanningEnabled =>
            IsAntiCheatSystemEnabled && (AddonAntiCheat?.MemoryScanningEnabled ?? true);

        /// <summary>
        /// Whether behavior analysis should run. Requires the addon to be subscribed; defaults on when not configured.
        /// </summary>
        public static bool IsAntiCheatBehaviorAnalysisEnabled =>
            IsAntiCheatSystemEnabled && (AddonAntiCheat?.BehaviorAnalysisEnabled ?? true);

        /// <summary>
        /// Whether exploit detection should run. Requires the addon to be subscribed; defaults on when not configured.
        /// </summary>
        public static bool IsAntiCheatExploitDetectionEnabled =>
            IsAntiCheatSystemEnabled && (AddonAntiCheat?.ExploitDetectionEnabled ?? true);

        /// <summary>
        /// Whether HW ID ban enforcement is enabled from the addon subscription.
        /// </summary>
        public static bool IsAntiCheatHardwareIdBanListEnabled =>
            IsAntiCheatSystemEnabled && (AddonAntiCheat?.HardwareIdBanListEnabled ?? false);

        /// <summary>
        /// Whether AI chat support is enabled from the addon subscription.
        /// </summary>
        public static bool IsAIChatSupportEnabled =>
            CurrentManifest?.AddonServicesSettings?.AIChatSupportEnabled ??
            false;

        /// <summary>
        /// Whether marketplace is enabled from the addon subscription.
        /// </summary>
        public static bool IsMarketplaceEnabled =>
            CurrentManifest?.AddonServicesSettings?.MarketplaceEnabled ??
            false;

        /// <summary>
        /// Whether the WebView panel system is enabled in the manifest.
        /// </summary>
        public static bool IsWebViewEnabled =>
            CurrentManifest?.WebViewSettings?.IsEnabled ??
            false;

        /// <summary>
        /// The configured WebView panels, filtered to enabled panels with a valid URL.
        /// Empty when the WebView system is disabled by the owner.
        /// </summary>
        public static IReadOnlyList<LauncherWebViewPanel> WebViewPanels
        {
            get
            {
                if (!IsWebViewEnabled)
                {
                    // A new empty list on each call while WebView is disabled, so callers may
                    // modify what they get.
                    return new List<LauncherWebViewPanel>();
                }
                // FindAll builds a new list. Panels that are disabled or have a blank Url are
                // dropped, and a null panel list gives an empty result.
                return CurrentManifest?.WebViewSettings?.Panels?.FindAll(p => p.IsEnabled && !string.IsNullOrWhiteSpace(p.Url)) ?? new List<LauncherWebViewPanel>();
            }
        }

        /// <summary>
        /// Returns true when a game ships mod.io integration that is ON for the linked mod.io game.
        /// Requires the backend to have linked a mod.io game (GameId present), a mod.io API key, and an embed
        /// host to embed from. Without any of these the Mods panel stays unavailable for that game.
        /// </summary>
        public static bool IsModioEnabledFor(GameLauncher.API.Models.AppModel.AppDto app)
        {
            // A null app or missing integration settings makes this false. GameId must be
            // positive, so 0 counts as not linked.
            var modio = app?.IntegrationsSettings?.Modio;
            return modio != null
                && modio.Enabled
                && modio.GameId > 0
                && !string.IsNullOrWhiteSpace(modio.ApiKey)
                && !string.IsNullOrWhiteSpace(modio.EmbedHubUrl);
        }

        /// <summary>
        /// Login and authentication settings from the addon subscription.
        /// The active login settings live here after startup manifest application.
        /// </summary>
        public static LauncherAddonLogin? AddonLogin =>
            CurrentManifest?.LoginSystemSubscription;

        /// <summary>
        /// Selected login backend. Defaults to Supabase when not configured.
        /// </summary>
        public static AuthProviderType AuthProviderType =>
            AddonLogin?.AuthProviderType ?? AuthProviderType.Supabase;

        /// <summary>
        /// True when the owner selected the self-hosted GameLauncherAuth backend.
        /// </summary>
        public static bool IsCustomAuthMode =>
            AuthProviderType == AuthProviderType.CustomAuth;

        /// <summary>
        /// Whether the owner wants email or username based credentials.
        /// Defaults to Email when not configured.
        /// </summary>
        public static LoginIdentifierType IdentifierType =>
            AddonLogin?.IdentifierType ?? LoginIdentifierType.Email;

        /// <summary>
        /// Label shown for the email/username input. Falls back to "Email" or "Username" based on mode.
        /// </summary>
        public static string IdentifierLabel
        {
            get
            {
                // A blank configured label is ignored and the default for the identifier type is
                // used instead.
                if (!string.IsNullOrWhiteSpace(AddonLogin?.IdentifierLabel))
                {
                    return AddonLogin!.IdentifierLabel!;
                }
                return IdentifierType == LoginIdentifierType.Username ? "Username" : "Email";
            }
        }

        /// <summary>
        /// External create-account URL configured by the owner.
        /// </summary>
        public static string? CustomAuthCreateAccountUrl =>
            AddonLogin?.CustomAuthCreateAccountUrl;

        /// <summary>
        /// External forgot-password URL configured by the owner.
        /// </summary>
        public static string? CustomAuthForgotPasswordUrl =>
            AddonLogin?.CustomAuthForgotPasswordUrl;

        /// <summary>
        /// Whether guest login is enabled. Defaults to true until login settings are loaded.
        /// </summary>
        public static bool IsGuestLoginAllowed =>
            AddonLogin?.AllowGuestLogin ?? true;

        /// <summary>
        /// Whether email/password login is enabled. Defaults to true until login settings are loaded.
        /// </summary>
        public static bool IsEmailLoginAllowed =>
            AddonLogin?.AllowEmailLogin ?? true;

        /// <summary>
        /// Whether Google login should be offered (flag on and all three credentials configured).
        /// </summary>
        public static bool IsGoogleLoginAllowed =>
            (AddonLogin?.AllowGoogleLogin ?? false) && (AddonLogin?.IsGoogleConfigured ?? false);

        /// <summary>
        /// Whether Facebook login should be offered (flag on and all three credentials configured).
        /// </summary>
        public static bool IsFacebookLoginAllowed =>
            (AddonLogin?.AllowFacebookLogin ?? false) && (AddonLogin?.IsFacebookConfigured ?? false);

        /// <summary>
        /// Whether Apple login should be offered (flag on and all credentials configured).
        /// </summary>
        public static bool IsAppleLoginAllowed =>
            (AddonLogin?.AllowAppleLogin ?? false) && (AddonLogin?.IsAppleConfigured ?? false);

        /// <summary>
        /// Whether Patreon login should be offered (flag on and all credentials configured).
        /// </summary>
        public static bool IsPatreonLoginAllowed =>
            (AddonLogin?.AllowPatreonLogin ?? false) && (AddonLogin?.IsPatreonConfigured ?? false);

        /// <summary>
        /// Whether Discord login should be offered (flag on and all credentials configured).
        /// </summary>
        public static bool IsDiscordLoginAllowed =>
            (AddonLogin?.AllowDiscordLogin ?? false) && (AddonLogin?.IsDiscordConfigured ?? false);

        /// <summary>
        /// Whether Twitch login should be offered (flag on and all credentials configured).
        /// </summary>
        public static bool IsTwitchLoginAllowed =>
            (AddonLogin?.AllowTwitchLogin ?? false) && (AddonLogin?.IsTwitchConfigured ?? false);

        /// <summary>
        /// True when at least one OAuth provider is fully configured for sign-in.
        /// Used to decide whether the login screen's OAuth provider buttons are worth rendering.
        /// </summary>
        public static bool HasAnyOAuthProvider =>
            IsGoogleLoginAllowed || IsFacebookLoginAllowed || IsAppleLoginAllowed ||
            IsPatreonLoginAllowed || IsDiscordLoginAllowed || IsTwitchLoginAllowed;

        /// <summary>
        /// Whether Terms of Service should be shown to users.
        /// </summary>
        public static bool IsTermsOfServiceEnabled =>
            CurrentManifest?.URLSettings?.EnableTermsOfServiceUrl ?? false;

        /// <summary>
        /// Terms of Service URL (empty when not set).
        /// </summary>
        public static string TermsOfServiceUrl =>
            CurrentManifest?.URLSettings?.TermsOfServiceUrl ?? "";

        /// <summary>
        /// Whether Terms of Service should open as an external URL or show integrated game content.
        /// </summary>
        public static PolicyDisplayMode TermsOfServiceMode =>
            CurrentManifest?.URLSettings?.TermsOfServiceMode ?? PolicyDisplayMode.External;

        /// <summary>
        /// True when Terms of Service should be displayed in the launcher instead of navigating to an external URL.
        /// </summary>
        public static bool IsTermsOfServiceIntegrated =>
            TermsOfServiceMode == PolicyDisplayMode.Integrated;

        /// <summary>
        /// Game-owned Terms of Service content shown when integrated mode is selected.
        /// </summary>
        public static string TermsOfServiceContent =>
            CurrentManifest?.URLSettings?.TermsOfServiceContent ?? "";

        /// <summary>
        /// When the integrated Terms of Service content was last saved by the game owner.
        /// </summary>
        public static DateTimeOffset? TermsOfServiceUpdatedAt =>
            CurrentManifest?.URLSettings?.TermsOfServiceUpdatedAt;

        /// <summary>
        /// True when Terms of Service can be opened using the selected display mode.
        /// </summary>
        public static bool IsTermsOfServiceConfigured =>
            IsTermsOfServiceIntegrated
                ? !string.IsNullOrWhiteSpace(TermsOfServiceContent)
                : !string.IsNullOrWhiteSpace(TermsOfServiceUrl);

        /// <summary>
        /// Whether Privacy Policy should be shown to users.
        /// </summary>
        public static bool IsPrivacyPolicyEnabled =>
            CurrentManifest?.URLSettings?.EnablePrivacyPolicyUrl ?? false;

        /// <summary>
        /// Privacy Policy URL (empty when not set).
        /// </summary>
        public static string PrivacyPolicyUrl =>
            CurrentManifest?.URLSettings?.PrivacyPolicyUrl ?? "";

        /// <summary>
        /// Whether Privacy Policy should open as an external URL or show integrated game content.
        /// </summary>
        public static PolicyDisplayMode PrivacyPolicyMode =>
            CurrentManifest?.URLSettings?.PrivacyPolicyMode ?? PolicyDisplayMode.External;

        /// <summary>
        /// True when Privacy Policy should be displayed in the launcher instead of navigating to an external URL.
        /// </summary>
        public static bool IsPrivacyPolicyIntegrated =>
            PrivacyPolicyMode == PolicyDisplayMode.Integrated;

        /// <summary>
        /// Game-owned Privacy Policy content shown when integrated mode is selected.
        /// </summary>
        public static string PrivacyPolicyContent =>
            CurrentManifest?.URLSettings?.PrivacyPolicyContent ?? "";

        /// <summary>
        /// When the integrated Privacy Policy content was last saved by the game owner.
        /// </summary>
        public static DateTimeOffset? PrivacyPolicyUpdatedAt =>
            CurrentManifest?.URLSettings?.PrivacyPolicyUpdatedAt;

        /// <summary>
        /// True when Privacy Policy can be opened using the selected display mode.
        /// </summary>
        public static bool IsPrivacyPolicyConfigured =>
            IsPrivacyPolicyIntegrated
                ? !string.IsNullOrWhiteSpace(PrivacyPolicyContent)
                : !string.IsNullOrWhiteSpace(PrivacyPolicyUrl);

        /// <summary>
        /// Whether Supabase configuration is available (from the active addon login settings or the manifest).
        /// </summary>
        public static bool IsSupabaseConfigured =>
            (AddonLogin?.IsSupabaseConfigured ?? false) ||
            (!string.IsNullOrWhiteSpace(SupabaseUrl) && !string.IsNullOrWhiteSpace(SupabaseAnonKey));

        /// <summary>
        /// Supabase project URL, read from the active addon login settings.
        /// </summary>
        public static string SupabaseUrl => AddonLogin?.SupabaseUrl ?? string.Empty;

        /// <summary>
        /// Supabase anonymous key, read from the active addon login settings.
        /// </summary>
        public static string SupabaseAnonKey => AddonLogin?.SupabaseAnonKey ?? string.Empty;

        /// <summary>
        /// Gets the dialog service from DI container
        /// </summary>
        private static IDialogService? GetDialogService()
        {
            // The service provider can be null before DI is built. Callers then get null and skip
            // their dialogs.
            var services = App.ServiceProvider;
            // ReSharper disable once ConditionalAccessQualifierIsNonNullableAccordingToAPIContract
            return services?.GetService<IDialogService>();
        }

        private static IConnectivityService? GetConnectivityService()
        {
            // Same as for dialogs: null before DI is built, so connectivity reports are silently
            // skipped.
            var services = App.ServiceProvider;
            // ReSharper disable once ConditionalAccessQualifierIsNonNullableAccordingToAPIContract
            return services?.GetService<IConnectivityService>();
        }

        /// <summary>
        /// Shuts down the application
        /// </summary>
        private static void ShutdownApplication()
        {
            // Outside a classic desktop lifetime this does nothing, so callers return false to
            // stop startup themselves.
            if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                desktop.Shutdown();
            }
        }

        /// <summary>
        /// Loads and applies the manifest with proper error handling and handles all update/alert logic.
        /// This method fetches the launcher status, enforces required updates, handles alert messages,
        /// then fetches the manifest and applies all settings.
        /// </summary>
        /// <param name="launcherConfigService">Optional launcher configuration service used when applying the fetched manifest.</param>
        /// <returns>True if the manifest was applied, false if the launcher must stop (forced update, disabled launcher) or no manifest could be loaded.</returns>
        public static async Task<bool> LoadAndApply(ILauncherConfigurationService? launcherConfigService = null)
        {
            var launcherStatus = await FetchLauncherStatusJSON();
            // Without a status response, the update, maintenance and disabled checks are all
            // skipped. The launcher config service is still passed on, so the cache-then-network
            // load applies link, navigation, watermark and appearance settings as usual.
            if (launcherStatus == null)
            {
                // Status unavailable: fall back to cached or remote manifest
                return await ApplyManifestChanges(null, launcherConfigService);
            }

            // 1) Required update by commit timestamp
            var minimumCommitTimestamp = launcherStatus.GlobalMinimumRequiredCommitTimestamp;
            var currentCommitTimestamp = LauncherConfig.GITHUB_COMMIT_TIMESTAMP;
            // A build with no embedded commit timestamp counts as older than any minimum. Example:
            // minimum 1700000500, current 1700000000, so an update is required. With no current
            // value, an update is required whenever a minimum is set.
            if (minimumCommitTimestamp.HasValue &&
                (!currentCommitTimestamp.HasValue || currentCommitTimestamp.Value < minimumCommitTimestamp.Value))
            {
                var windowsBuild = launcherStatus.LastLauncherBuilds?.Windows;
                // Automatic updating is offered only when the published Windows build itself meets
                // the minimum. If it is missing or still older, the user gets the "no update
                // available" warning below and the launcher shuts down.
                if (windowsBuild?.GitHubCommitTimestamp != null && windowsBuild.GitHubCommitTimestamp.Value >= minimumCommitTimestamp.Value)
                {
                    var updateDialog = GetDialogService();
                    if (updateDialog != null)
                    {
                        // Awaited so the user acknowledges the notice before the update starts.
                        await updateDialog.ShowLauncherAlertAsync("Update Required", "Your launcher version is too old and needs to be updated. The update will start automatically.", LauncherAlertType.Alert);
                    }

                    if (Application.Current is App updateApp && updateApp.LauncherSelfUpdateService != null)
                    {
                        try
                        {
                            // The check runs first so IsUpdateReadyToInstall and CachedUpdate
                            // reflect the current status before deciding whether to download.
                            await updateApp.LauncherSelfUpdateService.CheckForUpdatesAsync(launcherStatus);

                            // Only reuse a downloaded update if it satisfies the required minimum
                            bool cachedUpdateMeetsMinimum = false;
                            // A cached download is reused only when it is ready and its own commit
                            // timestamp is at or above the minimum. A ready update with no
                            // timestamp is treated as not meeting it and is downloaded again.
                            if (updateApp.LauncherSelfUpdateService.IsUpdateReadyToInstall)
                            {
                                var cachedTimestamp = updateApp.LauncherSelfUpdateService.CachedUpdate?.BuildInfo?.GitHubCommitTimestamp;
                                if (cachedTimestamp.HasValue)
                                {
                                    cachedUpdateMeetsMinimum = cachedTimestamp.Value >= minimumCommitTimestamp.Value;
                                }
                            }

                            if (!updateApp.LauncherSelfUpdateService.IsUpdateReadyToInstall || !cachedUpdateMeetsMinimum)
                            {
                                await updateApp.LauncherSelfUpdateService.DownloadUpdateAsync();
                            }

                            await updateApp.LauncherSelfUpdateService.ApplyUpdateAsync();
                        }
                        catch (Exception ex)
                        {
                            App.LogErrorToFile("LauncherManifestFunctions: Error applying platform update: " + ex.Message);
                            var errorDialog = GetDialogService();
                            if (errorDialog != null)
                            {
                                await errorDialog.ShowLauncherAlertAsync("Update Error", "Failed to apply platform update: " + ex.Message + "\n\nPlease try again or download manually.", LauncherAlertType.Alert);
                            }
                        }
                        // Shutdown runs whether the update applied or threw. This path always ends
                        // with return false, so startup never continues on a build below the
                        // minimum.
                        ShutdownApplication();
                    }
                    else
                    {
                        var manualDialog = GetDialogService();
                        if (manualDialog != null)
                        {
                            await manualDialog.ShowWarningAsync("Update Required", "Your launcher version is too old and needs to be updated.\n\nPlease download the latest version manually.");
                        }
                        ShutdownApplication();
                    }
                    return false;
                }

                var noUpdateDialog = GetDialogService();
                if (noUpdateDialog != null)
                {
                    await noUpdateDialog.ShowWarningAsync("Update Required", "Your launcher version is too old and needs to be updated.\n\nNo update is currently available. Please try again later or download manually.");
                }
                // No usable build exists, so nothing is downloaded; the launcher only warns and
                // exits.
                ShutdownApplication();
                return false;
            }

            // 2) Required update by build id
            if (launcherStatus.MinimumRequiredBuildId.HasValue &&
                launcherStatus.MinimumRequiredBuildId.Value > 0 &&
                LauncherConfig.LAUNCHER_BUILD_ID < launcherStatus.MinimumRequiredBuildId.Value)
            {
                // Captured for the localized and plain messages, which show the current, minimum
                // and published build ids.
                long currentBuildId = LauncherConfig.LAUNCHER_BUILD_ID;
                var windowsBuild = launcherStatus.LastLauncherBuilds?.Windows;
                if (windowsBuild != null && windowsBuild.LauncherBuildId >= launcherStatus.MinimumRequiredBuildId.Value)
                {
                    var criticalDialog = GetDialogService();
                    if (criticalDialog != null)
                    {
                        await criticalDialog.ShowWarningAsync(
                            DesktopLocalization.Get(DesktopLocalizationID.Desktop_LauncherUpdate_CriticalUpdateRequired_Title),
                            DesktopLocalization.Get(DesktopLocalizationID.Desktop_LauncherUpdate_CriticalUpdateRequired_Message,
                                currentBuildId, launcherStatus.MinimumRequiredBuildId.Value, windowsBuild.LauncherBuildId));
                    }

                    if (Application.Current is App criticalUpdateApp && criticalUpdateApp.LauncherSelfUpdateService != null)
                    {
                        try
                        {
                            await criticalUpdateApp.LauncherSelfUpdateService.CheckForUpdatesAsync(launcherStatus);
                            // A ready update is reused only when its build id meets the minimum.
                            bool cachedBuildMeetsMinimum = criticalUpdateApp.LauncherSelfUpdateService.IsUpdateReadyToInstall &&
                                criticalUpdateApp.LauncherSelfUpdateService.CachedUpdate?.BuildInfo?.LauncherBuildId >= launcherStatus.MinimumRequiredBuildId.Value;
                            if (!cachedBuildMeetsMinimum)
                            {
                                await criticalUpdateApp.LauncherSelfUpdateService.DownloadUpdateAsync();
                            }
                            await criticalUpdateApp.LauncherSelfUpdateService.ApplyUpdateAsync();
                            // Shutdown is called in both the success and failure branches so the
                            // outdated build never proceeds past this point.
                            ShutdownApplication();
                        }
                        catch (Exception ex)
                        {
                            App.LogErrorToFile("LauncherManifestFunctions: Error applying forced update: " + ex.Message);
                            var failedDialog = GetDialogService();
                            if (failedDialog != null)
                            {
                                await failedDialog.ShowErrorAsync("Update Failed", "Failed to apply critical update: " + ex.Message + "\n\nPlease download the latest version manually or contact support.");
                            }
                            ShutdownApplication();
                        }
                    }
                    else
                    {
                        var serviceErrorDialog = GetDialogService();
                        if (serviceErrorDialog != null)
                        {
                            await serviceErrorDialog.ShowErrorAsync("Update Service Error", "Update service unavailable. Please download the latest version manually.");
                        }
                        // Without the self-update service there is no way to update, so only
                        // manual download is suggested.
                        ShutdownApplication();
                    }
                    return false;
                }

                var unsupportedDialog = GetDialogService();
                if (unsupportedDialog != null)
                {
                    await unsupportedDialog.ShowWarningAsync("Launcher Version Not Supported",
                        $"Your launcher version (Build {currentBuildId}) is no longer supported.\n" +
                        $"Minimum required: Build {launcherStatus.MinimumRequiredBuildId.Value}\n\n" +
                        "No suitable update is currently available. Please check back later or contact support.");
                }
                // The published build is missing or below the minimum, so no download is
                // attempted.
                ShutdownApplication();
                return false;
            }

            // 3) Maintenance and alert messages
            var dialogService = GetDialogService();
            // Notices depend on the dialog service being resolvable; without it they are silently
            // skipped. In maintenance, AlertMessage replaces the default maintenance text and is
            // not shown a second time as a separate alert.
            if (dialogService != null)
            {
                if (launcherStatus.MaintenanceMode)
                {
                    string maintenanceMessage = !string.IsNullOrWhiteSpace(launcherStatus.AlertMessage)
                        ? launcherStatus.AlertMessage
                        : "The launcher is currently in maintenance. Please try again later.";
                    await dialogService.ShowLauncherAlertAsync("Maintenance", maintenanceMessage, LauncherAlertType.Maintenance);
                }
                else if (!string.IsNullOrWhiteSpace(launcherStatus.AlertMessage))
                {
                    await dialogService.ShowLauncherAlertAsync("Alert", launcherStatus.AlertMessage, LauncherAlertType.Alert);
                }
            }

            // 4) Background check for optional updates
            if (Application.Current is App currentApp && currentApp.LauncherSelfUpdateService != null)
            {
                try
                {
                    // A failing optional-update check is only logged; startup continues to the
                    // disabled check and the manifest load.
                    await currentApp.LauncherSelfUpdateService.CheckForUpdatesAsync(launcherStatus);
                }
                catch (Exception ex)
                {
                    App.LogErrorToFile("LauncherManifestFunctions: Error checking for updates: " + ex.Message);
                }
            }

            // 5) Disabled launcher
            if (!launcherStatus.IsActiveBySystem || !launcherStatus.IsEnabled)
            {
                string reason = !launcherStatus.IsActiveBySystem ? "disabled by system (subscription issue)" : "disabled by owner";
                App.LogErrorToFile("[ManifestLoad] Launcher is " + reason + " - shutting down application");
                // Only a null AlertMessage falls back to the default text; an empty or whitespace
                // message is shown as it is.
                string disabledMessage = launcherStatus.AlertMessage ?? "This launcher is currently unavailable.";
                var disabledDialog = GetDialogService();
                if (disabledDialog != null)
                {
                    await disabledDialog.ShowWarningAsync("Launcher Disabled", disabledMessage);
                }
                Console.WriteLine("Launcher disabled: " + disabledMessage);
                ShutdownApplication();
                return false;
            }

            // 6) Fetch and apply the manifest
            if (launcherStatus.MaintenanceMode)
            {
                App.LogErrorToFile("[ManifestLoad] Launcher is in maintenance, fetching manifest...");
                // A failed fetch passes null, so ApplyManifestChanges falls back to the cached
                // manifest and then retries the network once.
                return await ApplyManifestChanges(await FetchManifestAsync(), launcherConfigService);
            }

            App.LogErrorToFile("[ManifestLoad] Fetching manifest from server...");
            var fetchedManifest = await FetchManifestAsync();
            // Only the fetch outcome is logged here. A null result still goes to
            // ApplyManifestChanges, which tries the cache next.
            App.LogErrorToFile("[ManifestLoad] Manifest fetched: " + (fetchedManifest != null ? "Success" : "Failed"));
            return await ApplyManifestChanges(fetchedManifest, launcherConfigService);
        }

        /// <summary>
        /// Fetches the launcher status from the API (separate from manifest)
        /// </summary>
        /// <returns>LauncherStatusJSON or null if fetch failed</returns>
        public static async Task<LauncherStatusJSON?> FetchLauncherStatusJSON()
        {
            string statusUrl = $"{LauncherConfig.LAUNCHERS_HOST_URL}{LauncherConfig.LAUNCHER_ID}/{LauncherConfig.STATUS_NAME}";
            // Mirror URLs come first, with index 0 as the primary. The user-configured mirror is
            // appended last and added only if it is not already in the list, so it is tried only
            // after all the built-in URLs fail.
            var urls = new List<string>(CdnMirrorHelper.GetMirrorUrls(statusUrl));
            
            // Add user-configured mirror only when system URL fails
            var mirrorUrl = LauncherConfig.SYSTEM_MIRROR_HOST_URL;
            if (!string.IsNullOrWhiteSpace(mirrorUrl) && Uri.TryCreate(statusUrl, UriKind.Absolute, out var originalUri))
            {
                // Only the path of the status URL is kept, and any query string is dropped. The
                // trailing slash is trimmed from the mirror base so joining it does not produce a
                // double slash.
                var mirrorFullUrl = mirrorUrl.TrimEnd('/') + originalUri.AbsolutePath;
                if (!urls.Contains(mirrorFullUrl))
                {
                    urls.Add(mirrorFullUrl);
                }
            }

            for (int i = 0; i < urls.Count; i++)
            {
                var currentUrl = urls[i];
                if (i > 0) Console.WriteLine($"[FetchLauncherStatusJSON] Primary failed, trying mirror: {currentUrl}");
                
                try
                {
                    var handler = new HttpClientHandler();
                    // The certificate override applies only to loopback hosts; every other URL
                    // uses default validation.
                    if (Uri.TryCreate(currentUrl, UriKind.Absolute, out var currentUri) && currentUri.IsLoopback)
                    {
                        handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => true;
                    }

                    using (var client = new HttpClient(handler))
                    {
                        client.DefaultRequestHeaders.UserAgent.ParseAdd("GameLauncherClient/1.0");
                        var response = await client.GetAsync(currentUrl);
                        // A non-2xx status throws here, is caught below, and the loop moves on to
                        // the next URL.
                        response.EnsureSuccessStatusCode();

                        var json = await response.Content.ReadAsStringAsync();
                        // An empty body is skipped silently and the next URL is tried; the using
                        // block still disposes the client.
                        if (string.IsNullOrWhiteSpace(json)) continue;

                        var status = Newtonsoft.Json.JsonConvert.DeserializeObject<LauncherStatusJSON>(json, new Newtonsoft.Json.JsonSerializerSettings
                        {
                            NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                            MissingMemberHandling = Newtonsoft.Json.MissingMemberHandling.Ignore
                        });

                        // Returns on the first URL with a non-empty body, even if it deserializes
                        // to null. In that case the mirrors are not tried and LoadAndApply takes
                        // the status-unavailable path.
                        return status;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[FetchLauncherStatusJSON] Failed for {currentUrl}: {ex.Message}");
                }
            }

            // Reached only when every URL threw or returned an empty body.
            Console.WriteLine("[FetchLauncherStatusJSON] All URLs failed");
            return null;
        }

        /// <summary>
        /// Fetches the launcher manifest from the server URL
        /// Returns null if fetch failed
        /// Uses the v2 API endpoint; falls back to the v1 endpoint only when v2 returns 404.
        /// </summary>
        public static async Task<LauncherManifestJSON?> FetchManifestAsync()
        {
            try
            {
                // v2 wraps the manifest in an APIResponse envelope, so it uses a different parse
                // path than the plain v1 file.
                var (manifest, statusCode) = await FetchManifestFromUrlAsync(
                    LauncherConfig.BACKEND_URL + "Launchers/" + LauncherConfig.LAUNCHER_MANIFEST_FILENAME_V2,
                    useApiResponse: true
                );

                if (manifest != null)
                {
                    Console.WriteLine("[ManifestLoad/Fetch] Successfully loaded manifest from v2 endpoint");
                    return manifest;
                }

                // A null statusCode means no HTTP response arrived (dead host, timeout). Like a
                // 500, a 401 or a 200 with an unusable body, it is not a 404, so it returns null
                // here. Only an explicit 404 from v2 reaches the v1 endpoint.
                if (statusCode != HttpStatusCode.NotFound)
                {
                    // v2 endpoint failed with something other than 404 - don't fall back to v1
                    Console.WriteLine($"[ManifestLoad/Fetch] v2 endpoint failed (" + (statusCode.HasValue ? ((int)statusCode.Value).ToString() : "no response") + "), not falling back to v1");
                    return null;
                }

                Console.WriteLine("[ManifestLoad/Fetch] v2 endpoint not found (404), falling back to v1 endpoint");
                // v2 returned 404 specifically: try the legacy v1 endpoint as a fallback
                manifest = (await FetchManifestFromUrlAsync(
                    LauncherConfig.BACKEND_URL + "Launchers/" + LauncherConfig.LAUNCHER_MANIFEST_FILENAME,
                    useApiResponse: false
                )).LauncherManifestJSON;

                if (manifest != null)
                {
                    Console.WriteLine("[ManifestLoad/Fetch] Successfully loaded manifest from v1 endpoint (fallback)");
                    return manifest;
                }

                Console.WriteLine("[ManifestLoad/Fetch] Both v2 and v1 endpoints failed");
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("[ManifestLoad/Fetch] Exception: " + ex.Message);
                Console.WriteLine(ex);
                return null;
            }
            finally
            {
                // Runs on every exit path, including the v1 fallback and the exception branch.
                // LastNetworkAttemptUtc is therefore always refreshed, while LastNetworkFetchUtc
                // is only set inside FetchManifestFromUrlAsync after a manifest deserializes and
                // is cached. When a fetch has succeeded, the attempt time is never earlier than
                // the fetch time. An attempt newer than the last fetch means the latest try
                // failed.
                LastNetworkAttemptUtc = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Attempts to fetch manifest from a specific URL.
        /// Returns the manifest alongside the HTTP status it came from, so callers can tell a legitimate
        /// 404 (manifest does not exist yet) apart from other failures (network down, 500, etc.).
        /// </summary>
        private static async Task<(LauncherManifestJSON? LauncherManifestJSON, HttpStatusCode? StatusCode)> FetchManifestFromUrlAsync(string url, bool useApiResponse)
        {
            HttpStatusCode? statusCode = null;
            try
            {
                Console.WriteLine("[ManifestLoad/Fetch] Attempting to fetch from: " + url);

                var handler = new HttpClientHandler();
                // Allow invalid certificates for localhost development server
                if (Uri.TryCreate(url, UriKind.Absolute, out var requestUri) && requestUri.IsLoopback)
                {
                    handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => true;
                }

                using (var client = new HttpClient(handler))
                {
                    client.DefaultRequestHeaders.UserAgent.ParseAdd("GameLauncherClient/1.0");
                    // The client-id header is sent on manifest requests only; the status request
                    // above goes out without it.
                    client.DefaultRequestHeaders.Add("X-API-KEY", LauncherConfig.CLIENT_ID);
                    using (var response = await client.GetAsync(url))
                    {
                        // Captured before any later work so the catch block can tell "a response
                        // arrived, then something failed" apart from "no response at all". Moving
                        // this assignment below the parsing would make parse or cache failures
                        // look like an unreachable backend.
                        statusCode = response.StatusCode;

                        // Record the real reachability of the backend: dead host or 5xx means unreachable,
                        // but a live API answering 4xx (auth/404 for the manifest) still counts as reachable.
                        GetConnectivityService()?.ReportBackendResponse(response.StatusCode);

                        // The failing status is returned rather than thrown so FetchManifestAsync
                        // can decide on the v1 fallback.
                        if (!response.IsSuccessStatusCode)
                        {
                            Console.WriteLine($"[ManifestLoad/Fetch] Error fetching from {url}: {(int)response.StatusCode} {response.ReasonPhrase}");
                            return (null, statusCode);
                        }

                        var json = await response.Content.ReadAsStringAsync();

                        // An empty 2xx body is returned with its success status, so it does not
                        // trigger the v1 fallback.
                        if (string.IsNullOrWhiteSpace(json))
                        {
                            Console.WriteLine("[ManifestLoad/Fetch] Response is empty");
                            return (null, statusCode);
                        }

                        LauncherManifestJSON? manifest;

                        // Parse as APIResponse<LauncherManifestJSON> for v2 endpoint, or LauncherManifestJSON for direct file
                        if (useApiResponse)
                        {
                            var apiResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<APIResponse<LauncherManifestJSON>>(json,
                                new Newtonsoft.Json.JsonSerializerSettings
                                {
                                    NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                                    MissingMemberHandling = Newtonsoft.Json.MissingMemberHandling.Ignore,
                                    ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver
                                    {
                                        NamingStrategy = new Newtonsoft.Json.Serialization.CamelCaseNamingStrategy()
                                    }
                                });
                            // The "as" cast yields null when Result is absent or not a manifest,
                            // which the caller treats like any other failed 2xx fetch.
                            manifest = apiResponse?.Result as LauncherManifestJSON;
                        }
                        else
                        {
                            manifest = Newtonsoft.Json.JsonConvert.DeserializeObject<LauncherManifestJSON>(json,
                                new Newtonsoft.Json.JsonSerializerSettings
                                {
                                    NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                                    MissingMemberHandling = Newtonsoft.Json.MissingMemberHandling.Ignore,
                                    ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver
                                    {
                                        NamingStrategy = new Newtonsoft.Json.Serialization.CamelCaseNamingStrategy()
                                    }
                                });
                        }

                        // Debug logging for manifest structure
                        if (manifest != null)
                        {
                            Console.WriteLine($"[ManifestLoad/Fetch] Manifest deserialized - URLSettings is null: {manifest.URLSettings == null}");
                            Console.WriteLine("[ManifestLoad/Fetch] Manifest Title: " + manifest.Title);
                            Console.WriteLine($"[ManifestLoad/Fetch] LinkedApps count: {manifest.LinkedApps?.Count ?? 0}");
                            Console.WriteLine($"[ManifestLoad/Fetch] DiscordRPCSettings is null: {manifest.DiscordRPCSettings == null}");
                            if (manifest.DiscordRPCSettings != null)
                            {
                                Console.WriteLine($"[ManifestLoad/Fetch] DiscordRPCSettings.IsEnabled: {manifest.DiscordRPCSettings.IsEnabled}");
                                Console.WriteLine("[ManifestLoad/Fetch] DiscordRPCSettings.ApplicationId: " + (manifest.DiscordRPCSettings.ApplicationId ?? "null"));
                            }

                            // Save manifest to cache for fast loading on next start
                            await LauncherManifestCache.SaveAsync(manifest);

                            // Mark this launch as having used a freshly downloaded manifest, so startup connectivity checks that run this later in the launch treat the session as online.
                            LastNetworkFetchUtc = DateTime.UtcNow;
                        }

                        // If LauncherManifestCache.SaveAsync throws, the catch below returns
                        // (null, 2xx). The downloaded manifest is then discarded,
                        // LastNetworkFetchUtc stays unset, and FetchManifestAsync does not fall
                        // back to v1 because the status is not 404. A body of JSON null also
                        // yields (null, 200), with the same result.
                        return (manifest, statusCode);
                    }
                }
            }
            catch (Exception ex)
            {
                // Report as unreachable only when there was no HTTP response at all
                // (dead host / blocked / timed out).
                bool noHttpResponseReceived = statusCode == null && (ex is HttpRequestException || ex is TaskCanceledException);
                // Only transport-level failures with no status code count as unreachable. A JSON
                // parse error or a cache-save failure after a 2xx already reported the backend as
                // reachable above, and is not reported again here.
                if (noHttpResponseReceived)
                {
                    GetConnectivityService()?.ReportBackendUnreachable();
                }

                Console.WriteLine("[ManifestLoad/Fetch] Error fetching from " + url + ": " + ex.Message);
                return (null, statusCode);
            }
        }
        /// <summary>
        /// Applies the manifest changes from the loaded manifest
        /// </summary>
        /// <param name="launcherManifest">The manifest to apply (if null, tries cache then server)</param>
        /// <param name="launcherConfigService">Optional launcher configuration service for updating URLs</param>
        public static async Task<bool> ApplyManifestChanges(LauncherManifestJSON? launcherManifest, ILauncherConfigurationService? launcherConfigService = null)
        {
            App.LogErrorToFile("[ManifestLoad] ApplyManifestChanges started");
            bool isFromCache = false;

            // 1) Fetch manifest - try cache first, then fallback to remote
            if (launcherManifest == null)
            {
                launcherManifest = await LauncherManifestCache.LoadAsync();

                if (launcherManifest != null)
                {
                    isFromCache = true;
                }
                else
                {
                    Console.WriteLine("Cache not found, attempting to download manifest from server...");
                    launcherManifest = await FetchManifestAsync();
                }

                // Reached only when both the cache and the network gave nothing. CurrentManifest
                // keeps its previous value, or stays null on a first load.
                if (launcherManifest == null)
                {
                    Console.WriteLine("[ManifestLoad] Cannot load manifest from server or cache.");
                    App.LogErrorToFile("[ManifestLoad] Cannot load manifest from server or cache. Connection error troubleshoot will be shown.");
                    return false;
                }
            }

            // Store the loaded manifest in static property
            CurrentManifest = launcherManifest;

            // 2) Apply manifest changes (appearance, URLs, etc.)
            App.LogErrorToFile("[ManifestLoad] Manifest stored, applying basic configuration...");

            // Apply basic launcher config first
            LauncherConfig.ShowServerStatus = launcherManifest.AdvancedSettings.ShowServerStatus;
            LauncherConfig.VerifyFilesAtLauncherStart = launcherManifest.AdvancedSettings.VerifyFilesAtLauncherStart;
            LauncherConfig.VerifyFilesAtAppStart = launcherManifest.AdvancedSettings.VerifyFilesAtAppStart;
            LauncherConfig.GlobalCustomLaunchArguments = launcherManifest.AdvancedSettings.GlobalCustomLaunchArguments;
            LauncherConfig.CheckForUpdatesInterval = launcherManifest.AdvancedSettings.CheckForUpdatesInterval;
            LauncherConfig.PlaySlideShowOnStart = launcherManifest.AdvancedSettings.PlaySlideShowOnStart;
            LauncherConfig.SlideShowInterval = launcherManifest.AdvancedSettings.SlideShowInterval;
            LauncherConfig.MAINAPP_SUBDIRECTORY_NAME = launcherManifest.AdvancedSettings.MainAppSubdirectoryName;

            Console.WriteLine("[ManifestLoad] Basic config applied, applying URL settings...");

            // CRITICAL: Ensure URLSettings is not null, initialize if needed
            if (launcherManifest.URLSettings == null)
            {
                // The manifest object itself is mutated. CurrentManifest refers to the same
                // instance and also sees the empty settings instead of null, which keeps the URL
                // and policy properties on their defaults.
                Console.WriteLine("[ManifestLoad] URLSettings is NULL - initializing to empty object");
                launcherManifest.URLSettings = new LauncherURLSettings();
            }

            Console.WriteLine($"[ManifestLoad] URLSettings is null: {launcherManifest.URLSettings == null}");

            // Update URLs from manifest
            if (launcherManifest.URLSettings != null && launcherConfigService != null)
            {
                Console.WriteLine($"[ManifestLoad] URLSettings is NOT null and LauncherConfigService provided, updating URLs...");
                launcherConfigService.UpdateUrls(
                    myAccount: launcherManifest.URLSettings.MyAccountUrl ?? "",
                    webpage: launcherManifest.URLSettings.WebsiteUrl ?? "",
                    forums: launcherManifest.URLSettings.ForumsUrl ?? "",
                    patchNotes: launcherManifest.URLSettings.PatchNotesUrl ?? "",
                    reportBug: launcherManifest.URLSettings.ReportBugUrl ?? "",
                    termsOfService: launcherManifest.URLSettings.TermsOfServiceUrl ?? "",
                    privacyPolicy: launcherManifest.URLSettings.PrivacyPolicyUrl ?? "",
                    support: launcherManifest.URLSettings.SupportUrl ?? "",
                    discord: launcherManifest.URLSettings.DiscordUrl ?? "",
                    facebook: launcherManifest.URLSettings.FacebookUrl ?? "",
                    x: launcherManifest.URLSettings.XUrl ?? "",
                    instagram: launcherManifest.URLSettings.InstagramUrl ?? "",
                    youtube: launcherManifest.URLSettings.YouTubeUrl ?? "",
                    twitch: launcherManifest.URLSettings.TwitchUrl ?? "",
                    tiktok: launcherManifest.URLSettings.TikTokUrl ?? "",
                    patreon: launcherManifest.URLSettings.PatreonUrl ?? "",
                    kickstarter: launcherManifest.URLSettings.KickstarterUrl ?? "",
                    customLink: launcherManifest.URLSettings.CustomLinkUrl ?? "",
                    customLinkText: launcherManifest.URLSettings.CustomLinkText ?? "",
                    reddit: launcherManifest.URLSettings.RedditUrl ?? "",
                    telegram: launcherManifest.URLSettings.TelegramUrl ?? "",
                    threads: launcherManifest.URLSettings.ThreadsUrl ?? "",
                    bluesky: launcherManifest.URLSettings.BlueskyUrl ?? "",
                    store: launcherManifest.URLSettings.StoreUrl ?? "",
                    customExternalLink: launcherManifest.URLSettings.CustomExternalLinkUrl ?? "",
                    customExternalLinkText: launcherManifest.URLSettings.CustomExternalLinkText ?? "",
                    dlc: launcherManifest.URLSettings.DlcUrl ?? "",
                    enableWebsite: launcherManifest.URLSettings.EnableWebsiteUrl,
                    enableForums: launcherManifest.URLSettings.EnableForumsUrl,
                    enableSupport: launcherManifest.URLSettings.EnableSupportUrl,
                    enableReportBug: launcherManifest.URLSettings.EnableReportBugUrl,
                    enablePrivacyPolicy: launcherManifest.URLSettings.EnablePrivacyPolicyUrl,
                    enableTermsOfService: launcherManifest.URLSettings.EnableTermsOfServiceUrl,
                    enableMyAccount: launcherManifest.URLSettings.EnableMyAccountUrl,
                    enablePatchNotes: launcherManifest.URLSettings.EnablePatchNotesUrl,
                    enableDiscord: launcherManifest.URLSettings.EnableDiscordUrl,
                    enableFacebook: launcherManifest.URLSettings.EnableFacebookUrl,
                    enableX: launcherManifest.URLSettings.EnableXUrl,
                    enableInstagram: launcherManifest.URLSettings.EnableInstagramUrl,
                    enableYouTube: launcherManifest.URLSettings.EnableYouTubeUrl,
                    enableTwitch: launcherManifest.URLSettings.EnableTwitchUrl,
                    enableTikTok: launcherManifest.URLSettings.EnableTikTokUrl,
                    enablePatreon: launcherManifest.URLSettings.EnablePatreonUrl,
                    enableKickstarter: launcherManifest.URLSettings.EnableKickstarterUrl,
                    enableCustomLink: launcherManifest.URLSettings.EnableCustomLinkUrl,
                    enableReddit: launcherManifest.URLSettings.EnableRedditUrl,
                    enableTelegram: launcherManifest.URLSettings.EnableTelegramUrl,
                    enableThreads: launcherManifest.URLSettings.EnableThreadsUrl,
                    enableBluesky: launcherManifest.URLSettings.EnableBlueskyUrl,
                    enableStore: launcherManifest.URLSettings.EnableStoreUrl,
                    enableCustomExternalLink: launcherManifest.URLSettings.EnableCustomExternalLinkUrl,
                    enableDlc: launcherManifest.URLSettings.EnableDlcUrl,
                    websiteShowInNav: launcherManifest.URLSettings.WebsiteShowInNavigation,
                    websiteNavColor: launcherManifest.URLSettings.WebsiteNavigationColor ?? "Default",
                    websiteNavShowIcon: launcherManifest.URLSettings.WebsiteNavigationShowIcon,
                    forumsShowInNav: launcherManifest.URLSettings.ForumsShowInNavigation,
                    forumsNavColor: launcherManifest.URLSettings.ForumsNavigationColor ?? "Default",
                    forumsNavShowIcon: launcherManifest.URLSettings.ForumsNavigationShowIcon,
                    supportShowInNav: launcherManifest.URLSettings.SupportShowInNavigation,
                    supportNavColor: launcherManifest.URLSettings.SupportNavigationColor ?? "Default",
                    supportNavShowIcon: launcherManifest.URLSettings.SupportNavigationShowIcon,
                    reportBugShowInNav: launcherManifest.URLSettings.ReportBugShowInNavigation,
                    reportBugNavColor: launcherManifest.URLSettings.ReportBugNavigationColor ?? "Default",
                    reportBugNavShowIcon: launcherManifest.URLSettings.ReportBugNavigationShowIcon,
                    privacyPolicyShowInNav: launcherManifest.URLSettings.PrivacyPolicyShowInNavigation,
                    privacyPolicyNavColor: launcherManifest.URLSettings.PrivacyPolicyNavigationColor ?? "Default",
                    privacyPolicyNavShowIcon: launcherManifest.URLSettings.PrivacyPolicyNavigationShowIcon,
                    termsOfServiceShowInNav: launcherManifest.URLSettings.TermsOfServiceShowInNavigation,
                    termsOfServiceNavColor: launcherManifest.URLSettings.TermsOfServiceNavigationColor ?? "Default",
                    termsOfServiceNavShowIcon: launcherManifest.URLSettings.TermsOfServiceNavigationShowIcon,
                    myAccountShowInNav: launcherManifest.URLSettings.MyAccountShowInNavigation,
                    myAccountNavColor: launcherManifest.URLSettings.MyAccountNavigationColor ?? "Default",
                    myAccountNavShowIcon: launcherManifest.URLSettings.MyAccountNavigationShowIcon,
                    patchNotesShowInNav: launcherManifest.URLSettings.PatchNotesShowInNavigation,
                    patchNotesNavColor: launcherManifest.URLSettings.PatchNotesNavigationColor ?? "Default",
                    patchNotesNavShowIcon: launcherManifest.URLSettings.PatchNotesNavigationShowIcon,
                    storeShowInNav: launcherManifest.URLSettings.StoreShowInNavigation,
                    storeNavColor: launcherManifest.URLSettings.StoreNavigationColor ?? "Default",
                    storeNavShowIcon: launcherManifest.URLSettings.StoreNavigationShowIcon,
                    dlcShowInNav: launcherManifest.URLSettings.DlcShowInNavigation,
                    dlcNavColor: launcherManifest.URLSettings.DlcNavigationColor ?? "Default",
                    dlcNavShowIcon: launcherManifest.URLSettings.DlcNavigationShowIcon,
                    customExternalLinkShowInNav: launcherManifest.URLSettings.CustomExternalLinkShowInNavigation,
                    customExternalLinkNavColor: launcherManifest.URLSettings.CustomExternalLinkNavigationColor ?? "Default",
                    homeNavigationIcon: launcherManifest.URLSettings.HomeNavigationIcon ?? "None",
                    homeNavigationIconOnly: launcherManifest.URLSettings.HomeNavigationIconOnly,
                    websiteNavIconOnly: launcherManifest.URLSettings.WebsiteNavigationIconOnly,
                    forumsNavIconOnly: launcherManifest.URLSettings.ForumsNavigationIconOnly,
                    supportNavIconOnly: launcherManifest.URLSettings.SupportNavigationIconOnly,
                    reportBugNavIconOnly: launcherManifest.URLSettings.ReportBugNavigationIconOnly,
                    privacyPolicyNavIconOnly: launcherManifest.URLSettings.PrivacyPolicyNavigationIconOnly,
                    termsOfServiceNavIconOnly: launcherManifest.URLSettings.TermsOfServiceNavigationIconOnly,
                    myAccountNavIconOnly: launcherManifest.URLSettings.MyAccountNavigationIconOnly,
                    patchNotesNavIconOnly: launcherManifest.URLSettings.PatchNotesNavigationIconOnly,
                    storeNavIconOnly: launcherManifest.URLSettings.StoreNavigationIconOnly,
                    dlcNavIconOnly: launcherManifest.URLSettings.DlcNavigationIconOnly
                );

                // Update custom links collection from GameURLLink array
                launcherConfigService.UpdateCustomLinks(launcherManifest.URLSettings);

                // Also set EnableLargeLinkButtons directly if service is available
                launcherConfigService.EnableLargeLinkButtons = launcherManifest.URLSettings.EnableLargeLinkButtons;

                var appearanceSettings = launcherManifest.AppearanceSettings;
                bool legacyWatermarkVisible = launcherManifest.URLSettings.ShowGameLauncherCloudWatermark;
                // An appearance value that is not set falls back to the older single watermark
                // flag on URLSettings, so manifests without the split settings keep their previous
                // visibility.
                bool showSettingsDropdownWatermarks = appearanceSettings?.ShowSettingsDropdownWatermarks ?? legacyWatermarkVisible;
                bool showAboutWatermark = appearanceSettings?.ShowAboutWatermark ?? legacyWatermarkVisible;
                launcherConfigService.ApplyWatermarkVisibility(showSettingsDropdownWatermarks, showAboutWatermark);
                // The two update-indicator defaults differ on purpose in the code: hidden in app
                // settings, shown in the nav bar.
                launcherConfigService.ShowUpdateInAppSettings = appearanceSettings?.ShowUpdateInAppSettings ?? false;
                launcherConfigService.ShowUpdateInNavBar = appearanceSettings?.ShowUpdateInNavBar ?? true;

                // Load appearance settings into config service
                launcherConfigService.DownloadsButtonPosition = appearanceSettings?.DownloadsButtonPosition ?? "Left";
                launcherConfigService.DownloadsButtonBackground = appearanceSettings?.DownloadsButtonBackground ?? "Glass";
                launcherConfigService.DownloadsButtonVisibility = appearanceSettings?.DownloadsButtonVisibility ?? "Always";
                launcherConfigService.NavSelectionStyle = appearanceSettings?.NavSelectionStyle ?? "Letters";
                launcherConfigService.AlertDisplayLocation = appearanceSettings?.AlertDisplayLocation ?? "News";
                launcherConfigService.AlertNavBarPosition = appearanceSettings?.AlertNavBarPosition ?? "Right";
                launcherConfigService.AlertNavBarBackground = appearanceSettings?.AlertNavBarBackground ?? "None";
                launcherConfigService.AlertNavBarAnimation = appearanceSettings?.AlertNavBarAnimation ?? "None";

                Console.WriteLine("[ManifestLoad] URLs updated successfully");
            }
            else
            {
                Console.WriteLine("[ManifestLoad] URLSettings is null or LauncherConfigService not provided - skipping URL update");
            }

            App.LogErrorToFile("[ManifestLoad] URL settings applied, applying appearance settings...");

            // Apply appearance settings
            if (launcherManifest.AppearanceSettings != null)
            {
                App.LogErrorToFile("[ManifestLoad] ⚠️ STARTING ApplyLauncherAppearanceAsync - Now fully async!");
                // Appearance is applied even when no config service was passed.
                await Models.Window.ThemeManager.ApplyLauncherAppearanceAsync(launcherManifest.AppearanceSettings);
                App.LogErrorToFile("[ManifestLoad] ✓ FINISHED ApplyLauncherAppearanceAsync without blocking UI");
            }

            // Apply launcher alert settings from control panel (not from AppearanceSettings)
            if (launcherManifest.ControlPanelSettings != null)
            {
                // These come from ControlPanelSettings but are stored in LauncherConfig for easy access
                LauncherConfig.LauncherEnabled = launcherManifest.ControlPanelSettings.IsEnabled;
                // These values come from the manifest's ControlPanelSettings, which may be cached
                // and older than the live status checked in LoadAndApply.
                LauncherConfig.LauncherMaintenanceMode = launcherManifest.ControlPanelSettings.MaintenanceMode;
                LauncherConfig.LauncherAlertMessage = launcherManifest.ControlPanelSettings.AlertMessage ?? string.Empty;
                // NotifyManifestLoaded fires only when ControlPanelSettings is present. Without
                // it, listeners waiting on that notification are not signalled by this load.
                App.LogErrorToFile($"[ManifestLoad] Launcher alert settings stored - IsEnabled: {LauncherConfig.LauncherEnabled}, MaintenanceMode: {LauncherConfig.LauncherMaintenanceMode}");

                // Notify that manifest loaded and alert settings are ready
                LauncherConfig.NotifyManifestLoaded();
            }

            // Log config (helpful for debugging)
            LauncherConfig.LogConfigurationContent(isFromCache ? "Cached Manifest" : "Remote Manifest");
            
            // Update Discord RPC config with new settings
            try
            {
                // A Discord RPC failure is logged and does not fail the load, so the method still
                // returns true.
                if (Application.Current is App app)
                {
                    app.UpdateDiscordRpcConfig();
                }
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[ManifestLoad] Warning: Could not update Discord RPC config - {ex.Message}");
                // Continue anyway - RPC is optional
            }

            App.LogErrorToFile("[ManifestLoad] ✓ ApplyManifestChanges completed successfully");
            return true;
        }
    }
}
