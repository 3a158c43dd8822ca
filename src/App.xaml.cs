using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input.Platform;
using Avalonia.Threading;
using GameLauncher.Services.Startup;
using GameLauncher.Services.Exceptions;
using GameLauncher.Services.Discord;
using GameLauncher.Services.Monitoring;
using GameLauncher.Services.Background;
using Microsoft.Extensions.DependencyInjection;
using Avalonia.Media;
using Avalonia.Media.Fonts;
using Projektanker.Icons.Avalonia;
using Projektanker.Icons.Avalonia.FontAwesome;
using System.Runtime.Versioning;
using GameLauncher.Programming;
using GameLauncher.Programming.Interfaces;
using DiscordRPC;
using System.Collections.Concurrent;
using GameLauncher.Localization;
using GameLauncherCore.Network;
using GameLauncher.Services;

namespace GameLauncher
{
    public partial class App : Application
    {
    }
}
