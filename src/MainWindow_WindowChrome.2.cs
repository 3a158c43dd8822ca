using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace GameLauncher;

public partial class MainWindow : Window, ILocalizable
{
}
