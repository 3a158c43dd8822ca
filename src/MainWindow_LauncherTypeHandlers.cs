using Avalonia.Controls;
using GameLauncher.Models;
using GameLauncher.Models.App;
using GameLauncher.Models.Patcher.Manifest;
using GameLauncher.Services;

namespace GameLauncher
{
    public partial class MainWindow : Window, ILocalizable
    {
    }
}
