/*
 * Creates, replaces and disposes the DiscordRpcClient used for presence updates, and enforces
 * Discord's update rate. InitializeAsync replaces any existing client with one built from the
 * config, and a later connection failure shuts that client down from a background task.
 * IsInitialized and IsEnabled decide whether callers send presences, and ShutdownClient clears
 * both along with Client. CanUpdatePresence counts updates in a sliding window shared by all
 * callers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DiscordRPC;
using GameLauncher.Models.Discord;

namespace GameLauncher.Services.Discord
{
    /// <summary>
    /// Owns the DiscordRpcClient. Without a running Discord client the connection fails in the
    /// background; the service then shuts the client down and stays quiet.
    /// </summary>
    public class DiscordRpcService : IDiscordRpcService
    {
        // Discord accepts about 5 presence updates per 20 seconds.
        private const int MaxUpdates = 5;
        private static readonly TimeSpan UpdateWindow = TimeSpan.FromSeconds(20);

        /// <summary>
        /// Times of counted updates, oldest first, so expired ones are dropped from the front.
        /// </summary>
        private readonly Queue<DateTime> _recentUpdates = new();
        private readonly object _lock = new();

        public bool IsInitialized { get; private set; }
        public bool IsEnabled { get; private set; }
        public DiscordRpcConfig Config { get; private set; } = new();
        public DiscordRpcClient? Client { get; private set; }

        public Task<bool> InitializeAsync(DiscordRpcConfig config)
        {
            Config = config ?? new DiscordRpcConfig();
            // A disabled or invalid config leaves IsEnabled false and returns false without
            // creating a client.
            if (!Config.Enabled || !Config.IsValid())
            {
                IsEnabled = false;
                return Task.FromResult(false);
            }

            try
            {
                // Any earlier client is disposed first, so only one connection exists at a time.
                ShutdownClient();
                var client = new DiscordRpcClient(Config.ApplicationId);
                client.OnConnectionFailed += (_, e) =>
                {
                    // The Client == client check below keeps a failure on a replaced client from
                    // shutting down its successor.
                    GameLauncher.App.LogErrorToFile($"Discord RPC: No Discord client reachable (pipe {e.FailedPipe}); presence off");
                    // Disposing from the client's own thread would wait on itself.
                    Task.Run(() => { if (Client == client) ShutdownClient(); });
                };
                client.OnError += (_, e) => GameLauncher.App.LogErrorToFile($"Discord RPC error: {e.Message}");
                IsInitialized = client.Initialize();
                // When Initialize returns false, the new client is disposed and Client stays null.
                Client = IsInitialized ? client : null;
                if (!IsInitialized) client.Dispose();
                IsEnabled = IsInitialized;
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile($"Discord RPC: initialization failed - {ex.Message}");
                // Any exception leaves the service shut down, so the method returns false.
                ShutdownClient();
            }
            return Task.FromResult(IsInitialized);
        }

        public void UpdateConfig(DiscordRpcConfig config)
        {
            var appChanged = config.ApplicationId != Config.ApplicationId;
            Config = config;
            // Only a changed application id while initialized reconnects; otherwise the new config
            // is just stored and used by the next presence built.
            if (appChanged && IsInitialized)
                _ = InitializeAsync(config);
        }

        /// <summary>
        /// Enable never reconnects: it takes effect only while a client is still initialized.
        /// </summary>
        public void Enable() => IsEnabled = IsInitialized && Config.Enabled;

        public void Disable()
        {
            ClearPresence();
            IsEnabled = false;
        }

        public void ClearPresence()
        {
            try { Client?.ClearPresence(); }
            catch (Exception ex) { GameLauncher.App.LogErrorToFile($"Discord RPC: clear failed - {ex.Message}"); }
        }

        /// <summary>True when one more update fits in the rate window; counts it when it does.</summary>
        public bool CanUpdatePresence()
        {
            lock (_lock)
            {
                var now = DateTime.UtcNow;
                // Example: updates at 0, 5, 10, 15 and 18 s; at 19 s all five are within 20 s and
                // the call returns false; at 21 s the one at 0 s expires, leaving four, so the
                // call is counted and returns true.
                while (_recentUpdates.Count > 0 && now - _recentUpdates.Peek() > UpdateWindow)
                    _recentUpdates.Dequeue();
                if (_recentUpdates.Count >= MaxUpdates) return false;
                _recentUpdates.Enqueue(now);
                return true;
            }
        }

        public void Dispose() => ShutdownClient();

        private void ShutdownClient()
        {
            var client = Client;
            // Client is cleared before disposal, so later checks of Client see null while the old
            // client is disposed.
            Client = null;
            IsInitialized = false;
            IsEnabled = false;
            try { client?.Dispose(); }
            catch (Exception ex) { GameLauncher.App.LogErrorToFile($"Discord RPC: dispose failed - {ex.Message}"); }
        }
    }
}
