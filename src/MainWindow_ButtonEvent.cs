using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using GameLauncher.HardwareAcceleration;
using GameLauncher.Localization;
using GameLauncher.Models;
using GameLauncher.Models.App;
using GameLauncher.Models.Patcher.Manifest;
using GameLauncher.Services.Session;
using GameLauncher.Services;
using GameLauncher.Services.Configuration;
using System.Runtime.Versioning;
using GameLauncher.Services.Launch;
using GameLauncher.Controls;
using GameLauncher.Services.Installation;
using GameLauncher.Services.Authentication;
using GameLauncher.Services.App;
using GameLauncher.HardwareAcceleration.Performance;
using GameLauncher.Services.UI;
using GameLauncher.Services.Background;
using GameLauncher.Services.Popup;
using GameLauncher.Models.Launch;
using GameLauncher.Services.Patcher;
using GameLauncher.Services.Monitoring;
using GameLauncher.Services.Notifications;
using Microsoft.Extensions.DependencyInjection;
using GameLauncher;
using GameLauncherCore.DownloadMonitor;

namespace GameLauncher
{
    public partial class MainWindow : Window, ILocalizable
    {
    }
}
