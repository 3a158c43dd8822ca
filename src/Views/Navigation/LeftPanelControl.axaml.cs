using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using GameLauncher.Services;
using GameLauncher.Models.App;
using GameLauncher.Localization;
using GameLauncher.ViewModels.News;
using Microsoft.Extensions.DependencyInjection;
using GameLauncher.ViewModels.Navigation;
using GameLauncher.Models.Patcher;
using GameLauncher.Extensions;
using ReactiveUI;
using System.Reactive.Linq;
using GameLauncher.Services.LauncherPopup;
using Projektanker.Icons.Avalonia;
using GameLauncher.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Animation;

namespace GameLauncher.Views.Navigation;

public partial class LeftPanelControl : Avalonia.Controls.UserControl, GameLauncher.Localization.ILocalizable
{
}
