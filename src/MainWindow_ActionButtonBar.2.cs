using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using GameLauncher.HardwareAcceleration;
using GameLauncher.Models;
using GameLauncher.Services;
using GameLauncher.Services.Configuration;
using Avalonia.Media.Imaging;
using GameLauncher.Services.Session;
using System.Runtime.Versioning;
using GameLauncher.Localization;
using GameLauncher.Services.Session.Core;
using GameLauncher.Services.Session.Models;
using GameLauncher.HardwareAcceleration.Performance;
using GameLauncher.Models.App;
using GameLauncher.Services.UI;

namespace GameLauncher
{
    public partial class MainWindow : Window, ILocalizable
    {
    }
}
