using Avalonia.Controls;
using Avalonia.Input;
using GameLauncher.Models;
using GameLauncher.Models.Patcher;
using GameLauncher.Models.Patcher.Popups;
using GameLauncher.Services;
using GameLauncher.Services.Notifications;

namespace GameLauncher;

public partial class MainWindow : Window, ILocalizable
{
}
