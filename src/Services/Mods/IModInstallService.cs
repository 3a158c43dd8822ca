/*
 * Combines the mod.io bridge and WebView download handlers with events for install status, host
 * state and hub init.
 */
using System;
using GameLauncher.Models.App;
using Newtonsoft.Json.Linq;

namespace GameLauncher.Services.Mods;

/// <summary>
/// Stages a mod operation can be in.
/// </summary>
public enum ModInstallPhase
{
    Downloading,
    Installing,
    Completed,
    Failed,
    Removed,
    Updating,
}

public interface IModInstallService : IModioBridgeHandler, IWebViewDownloadHandler
{
    event EventHandler<ModInstallStatusEventArgs>? StatusChanged;

    event EventHandler? HostStateChanged;

    event EventHandler? HubInitReceived;

    void BeginSession(AppInfo app);

    string GetHostStateJson();

    string GetAuthEmailForHub();
}
