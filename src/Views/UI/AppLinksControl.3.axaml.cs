using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using GameLauncher.Localization;
using GameLauncher.Utils;
using DiscordRPC;
using Avalonia.Threading;
#pragma warning disable CS4014

namespace GameLauncher.Views.UI;

public partial class AppLinksControl : UserControl, ILocalizable
{
}
