using System;
using System.Threading.Tasks;
using DiscordRPC;
using DiscordRPC.Message;
using GameLauncher.Models.Discord;

namespace GameLauncher.Services.Discord
{
    /// <summary>
    /// Discord Rich Presence service using DiscordRpc library
    /// </summary>
    public interface IDiscordRpcService : IDisposable
    {
        /// <summary>Indicates if Discord RPC is initialized</summary>
        bool IsInitialized { get; }
        
        /// <summary>Indicates if Discord RPC is enabled</summary>
        bool IsEnabled { get; }
        
        /// <summary>Current Discord RPC configuration</summary>
        DiscordRpcConfig Config { get; }
        
        /// <summary>Discord RPC client instance (for event subscriptions)</summary>
        DiscordRpcClient? Client { get; }

        /// <summary>Initialize Discord Rich Presence with the provided configuration</summary>
        Task<bool> InitializeAsync(DiscordRpcConfig config);
        
        /// <summary>Update Discord RPC configuration</summary>
        void UpdateConfig(DiscordRpcConfig config);
        
        /// <summary>Enable Discord Rich Presence</summary>
        void Enable();
        
        /// <summary>Disable Discord Rich Presence</summary>
        void Disable();
        
        /// <summary>Clear current Discord presence</summary>
        void ClearPresence();

        /// <summary>Check if Discord RPC is blocked by rate limiter</summary>
        bool CanUpdatePresence();
    }
}
