using Avalonia.Controls;
using GameLauncher.Localization;
using GameLauncher.Models;
using GameLauncher.Services;
using GameLauncher.Services.Configuration;
using System.Runtime.Versioning;
using GameLauncher.Converters;
using GameLauncher.Controls;
using GameLauncher.Services.Session;
using GameLauncher.Services.Session.Models;
using GameLauncher.ViewModels.News;
using Avalonia.Threading;
using GameLauncher.Services.UI;

namespace GameLauncher
{
    public partial class MainWindow : Window, ILocalizable
    {
    }
}
