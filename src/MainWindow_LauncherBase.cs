using Avalonia.Controls;
using GameLauncher.Services;
using GameLauncher.Models;
using GameLauncher.Models.App;
using Avalonia.Media.Imaging;
using GameLauncher.ViewModels;
using GameLauncher.Services.Monitoring;
using GameLauncher.Services.Background;
using GameLauncher.Services.UI;

namespace GameLauncher
{
    public partial class MainWindow : Window, ILocalizable
    {
    }
}
