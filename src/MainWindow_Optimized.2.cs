using Avalonia.Controls;
using Avalonia.Threading;
using GameLauncher.Services.ServiceBackground;

namespace GameLauncher;

public partial class MainWindow : Window, ILocalizable
{
}
