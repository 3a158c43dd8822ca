using Avalonia.Controls;
using GameLauncher.Localization;

namespace GameLauncher.Views;

public partial class DiagnosticsWindow : Window, ILocalizable
{
}
