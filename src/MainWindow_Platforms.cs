using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using GameLauncher.HardwareAcceleration;
using GameLauncher.Localization;
using GameLauncher.Models;
using GameLauncher.Models.App;
using GameLauncher.Models.Patcher.Manifest;
using GameLauncher.Converters;
using GameLauncher.Services.Session;
using GameLauncher.Services.Analytics;
using GameLauncher.Services.LauncherPopup;
using GameLauncher.Services;
using GameLauncher.Services.Configuration;
using System.Runtime.Versioning;
using GameLauncher.Services.Popup;
using GameLauncher.Models.Patcher.Popups;
using GameLauncher.Services.Patcher;
using GameLauncher.Models.Privilege;
using GameLauncher.Services.Privilege;
using GameLauncher.Models.Patcher.SyncQueue;
using GameLauncher.Services.Offline;
using GameLauncher.Models.Login;
using GameLauncher.Services.Authentication;
using GameLauncher.Services.App;
using GameLauncher.Services.Download;
using GameLauncher.Services.Animation;
using GameLauncher.Controls;
using GameLauncher.ViewModels.News;
using GameLauncher.ViewModels.Favorites;
using GameLauncher.Services.Notifications;
using Microsoft.Extensions.DependencyInjection;
using GameLauncherCore.DownloadMonitor;
using GameLauncherCore.DownloadMonitor.Events;
using GameLauncherCore.DownloadMonitor.Models;
using Projektanker.Icons.Avalonia;

namespace GameLauncher;

public partial class MainWindow : Window, ILocalizable
{
}
