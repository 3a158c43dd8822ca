using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.Platform;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media.Imaging;
using Avalonia.Data.Converters;
using GameLauncher.HardwareAcceleration;
using GameLauncher.Models;
using GameLauncher.Services;
using System.Net.NetworkInformation;
using GameLauncher.ViewModels;
using GameLauncher.Controls;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;
using GameLauncher.Converters;
using GameLauncher.Services.Session;
using GameLauncher.ViewModels.Shared.Pagination;
using GameLauncherCore.VersionChecker;
using GameLauncher.HardwareAcceleration.Performance;
using System.Runtime.InteropServices.JavaScript;
using GameLauncher.Localization;
using GameLauncher.Services.UI;
using GameLauncher.Services.Stats;
using GameLauncher.ViewModels.News;
using GameLauncher.Models.Game;
using Microsoft.Extensions.DependencyInjection;
using GameLauncher.Services.Background;
using GameLauncher.Services.Launch;

namespace GameLauncher
{
    public partial class MainWindow : Window, ILocalizable
    {
    }
}
