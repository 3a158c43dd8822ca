using Avalonia.Controls;

namespace GameLauncher.Views.Navigation;

public partial class LogoDropdownMenuControl : UserControl, GameLauncher.Localization.ILocalizable
{
}
