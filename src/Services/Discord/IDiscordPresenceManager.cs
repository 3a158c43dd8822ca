using Avalonia.Controls;
using GameLauncher.Localization;
using GameLauncher.Models.Discord;
using GameLauncher.Services.Patching;

namespace GameLauncher.Services.Discord
{
    /// <summary>
    /// Manages Discord Rich Presence updates based on launcher state
    /// </summary>
    public interface IDiscordPresenceManager
    {
        /// <summary>Set presence to idle launcher state</summary>
        void SetLauncherIdlePresence();

        /// <summary>Set presence when viewing a game's details</summary>
        void SetViewingGamePresence(long gameId, string gameTitle);

        /// <summary>Set presence when browsing game library</summary>
        void SetBrowsingLibraryPresence();

        /// <summary>Set presence for a game with custom presence data</summary>
        void SetGamePresence(DiscordGamePresence gamePresence);

        /// <summary>Set presence when downloading or installing a game</summary>
        void SetDownloadingPresence(string gameTitle, bool isInstalling, int progress = 0);

        /// <summary>Set presence when a download is paused</summary>
        void SetDownloadPausedPresence(string gameTitle, int progress = 0);

        /// <summary>Clear the download tracking state so the download completes fresh (no "Resume Download" label)</summary>
        void ClearDownloadTracking();
        
        /// <summary>Clear all presence (e.g., on exit)</summary>
        void ClearPresence();

        /// <summary>Update the presence text directly (details and state) for account actions</summary>
        void UpdatePresenceText(string details, string state);

        /// <summary>Set presence when user is on sign-in window</summary>
        void SetSignInPresence();

        /// <summary>Set presence when user is on register/create account window</summary>
        void SetRegisterPresence();

        /// <summary>Set presence when user is on forgot password window</summary>
        void SetForgotPasswordPresence();

        /// <summary>Set presence when user is on change password window</summary>
        void SetChangePasswordPresence();
    }
}
