using Avalonia.Controls;
using GameLauncher.HardwareAcceleration;
using GameLauncher.Localization;
using GameLauncher.Models;
using GameLauncher.Services;
using GameLauncher.Services.Configuration;
using Avalonia.Media.Imaging;
using GameLauncher.Services.Session;
using GameLauncher.Services.Session.Models;
using System.Runtime.Versioning;
using GameLauncher.ViewModels;
using GameLauncherCore.VersionChecker;
using GameLauncher.Services.Launch;
using Avalonia.Threading;
using GameLauncher.Services.Legal;
using GameLauncher.Services.File;

namespace GameLauncher
{
    public partial class MainWindow : Window, ILocalizable
    {
    }
}
