using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using GameLauncher.Controls;
using GameLauncherCore.VersionChecker;
using Avalonia.Threading;
using GameLauncher.Services.Background;

namespace GameLauncher;

public partial class MainWindow : Window, ILocalizable
{
}
