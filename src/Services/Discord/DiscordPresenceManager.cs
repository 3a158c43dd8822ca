/*
 * Builds Discord rich presences for launcher, game and download states and sends them through the
 * RPC service. Build fills in text, the launcher's images and an optional button from the RPC
 * config, and each public setter hands its presence to Send. Send drops presences when the RPC
 * client is not usable. When the rate limit refuses an update, Send keeps only the latest presence
 * and retries it after a delay. Download presences share a start time and a paused flag that
 * persist across calls until ClearDownloadTracking.
 */
using System;
using System.Threading.Tasks;
using DiscordRPC;
using GameLauncher.Models.Discord;

namespace GameLauncher.Services.Discord
{
    /// <summary>
    /// Turns launcher states into Discord presences. Updates beyond the rate limit are held and
    /// the latest one is sent once the window allows; with no Discord client nothing is sent.
    /// </summary>
    public class DiscordPresenceManager : IDiscordPresenceManager
    {
        /// <summary>
        /// Delay before a held presence is retried; a retry that is still refused is held and
        /// delayed again.
        /// </summary>
        private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(4);

        private readonly IDiscordRpcService _rpc;
        private readonly object _lock = new();
        /// <summary>
        /// Only the newest held presence is kept; a newer one replaces it before the retry fires.
        /// </summary>
        private RichPresence? _pending;
        /// <summary>
        /// Ensures at most one delayed retry is waiting at a time.
        /// </summary>
        private bool _retryScheduled;
        /// <summary>
        /// Set on the first download presence and kept through later progress updates, so Discord's
        /// elapsed timer counts from the start of the download.
        /// </summary>
        private DateTime? _downloadStartedUtc;
        /// <summary>
        /// Once a download is paused, every later downloading or installing presence reads
        /// "Resuming download of" until ClearDownloadTracking resets it.
        /// </summary>
        private bool _downloadWasPaused;

        public DiscordPresenceManager(IDiscordRpcService rpc)
        {
            _rpc = rpc;
        }

        public void SetLauncherIdlePresence() => Send(Build("In the launcher", _rpc.Config.IdleStateText, withButton: true));

        public void SetViewingGamePresence(long gameId, string gameTitle) => Send(Build($"Viewing {gameTitle}", _rpc.Config.IdleStateText, withButton: true));

        public void SetBrowsingLibraryPresence() => Send(Build("Browsing the library", _rpc.Config.IdleStateText, withButton: true));

        public void SetGamePresence(DiscordGamePresence gamePresence)
        {
            var presence = Build($"Playing {gamePresence.Title}", "In game", withButton: false);
            // Elapsed time counts from this call, so each new game presence restarts the timer.
            presence.Timestamps = Timestamps.Now;
            if (!string.IsNullOrWhiteSpace(gamePresence.PartyId))
                presence.Party = new Party { ID = gamePresence.PartyId, Size = gamePresence.PartySize, Max = gamePresence.PartyMax };

            // Discord refuses buttons together with a join secret; the secret (Ask to Join) wins.
            if (!string.IsNullOrWhiteSpace(gamePresence.JoinSecret))
                presence.Secrets = new Secrets { JoinSecret = gamePresence.JoinSecret };
            else if (!string.IsNullOrWhiteSpace(gamePresence.ButtonLabel) && Uri.IsWellFormedUriString(gamePresence.ButtonUrl, UriKind.Absolute))
                presence.Buttons = new[] { new Button { Label = gamePresence.ButtonLabel, Url = gamePresence.ButtonUrl } };
            Send(presence);
        }

        public void SetDownloadingPresence(string gameTitle, bool isInstalling, int progress = 0)
        {
            var verb = _downloadWasPaused ? "Resuming download of" : isInstalling ? "Installing" : "Downloading";
            _downloadStartedUtc ??= DateTime.UtcNow;
            // Progress is clamped to 0 through 100: 130 shows 100% and -5 shows 0%.
            var presence = Build($"{verb} {gameTitle}", $"{Math.Clamp(progress, 0, 100)}%", withButton: false);
            presence.Timestamps = new Timestamps(_downloadStartedUtc.Value);
            Send(presence);
        }

        public void SetDownloadPausedPresence(string gameTitle, int progress = 0)
        {
            _downloadWasPaused = true;
            Send(Build($"Download paused: {gameTitle}", $"{Math.Clamp(progress, 0, 100)}%", withButton: false));
        }

        public void ClearDownloadTracking()
        {
            // Without this reset, the next download keeps the old start time and the paused
            // wording.
            _downloadStartedUtc = null;
            _downloadWasPaused = false;
        }

        public void ClearPresence()
        {
            // Dropping the held presence stops a pending retry from restoring a presence right
            // after it was cleared.
            lock (_lock) _pending = null;
            _rpc.ClearPresence();
        }

        public void UpdatePresenceText(string details, string state) => Send(Build(details, state, withButton: true));

        public void SetSignInPresence() => Send(Build("Signing in", _rpc.Config.IdleStateText, withButton: false));

        public void SetRegisterPresence() => Send(Build("Creating an account", _rpc.Config.IdleStateText, withButton: false));

        public void SetForgotPasswordPresence() => Send(Build("Recovering a password", _rpc.Config.IdleStateText, withButton: false));

        public void SetChangePasswordPresence() => Send(Build("Changing password", _rpc.Config.IdleStateText, withButton: false));

        private RichPresence Build(string details, string state, bool withButton)
        {
            var config = _rpc.Config;
            var presence = new RichPresence
            {
                Details = details,
                State = state,
                Assets = new Assets
                {
                    LargeImageKey = config.LauncherLargeImageKey,
                    LargeImageText = config.LauncherLargeImageText,
                    SmallImageKey = config.ShowSmallImage && !string.IsNullOrEmpty(config.LauncherSmallImageKey) ? config.LauncherSmallImageKey : null
                }
            };
            // The config button is added only when the caller allows it, the config enables it,
            // and it has a label and an absolute URL.
            if (withButton && config.EnableButton && !string.IsNullOrWhiteSpace(config.ButtonLabel)
                && Uri.IsWellFormedUriString(config.ButtonUrl, UriKind.Absolute))
                presence.Buttons = new[] { new Button { Label = config.ButtonLabel, Url = config.ButtonUrl } };
            return presence;
        }

        private void Send(RichPresence presence)
        {
            // With no usable client the presence is dropped, not held for later.
            if (!_rpc.IsInitialized || !_rpc.IsEnabled || _rpc.Client == null) return;

            // CanUpdatePresence also counts this update when it returns true, so every accepted
            // send uses up one slot of the rate window.
            if (!_rpc.CanUpdatePresence())
            {
                lock (_lock)
                {
                    _pending = presence;
                    // With a retry already waiting, the newer presence just replaces the held one.
                    if (_retryScheduled) return;
                    _retryScheduled = true;
                }
                // After the delay, the newest held presence goes back through Send, which checks
                // the rate limit again and may hold it once more.
                _ = Task.Delay(RetryDelay).ContinueWith(_ =>
                {
                    RichPresence? next;
                    lock (_lock)
                    {
                        next = _pending;
                        _pending = null;
                        _retryScheduled = false;
                    }
                    if (next != null) Send(next);
                });
                return;
            }

            try
            {
                _rpc.Client.SetPresence(presence);
            }
            catch (Exception ex)
            {
                // A rejected presence is logged and not retried.
                GameLauncher.App.LogErrorToFile($"Discord RPC: presence rejected - {ex.Message}");
            }
        }
    }
}
