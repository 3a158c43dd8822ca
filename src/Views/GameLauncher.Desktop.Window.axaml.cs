/*
 * Exposes the shared StatusTextViewModel.Instance as a property on the main window, so the
 * window's bindings can reach the status-text state through it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using GameLauncher.Helpers;
using GameLauncher.Localization;
using GameLauncher.Services;
using GameLauncher.Windows.Helpers;
using GameLauncher.ViewModels;
using Projektanker.Icons.Avalonia;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using GameLauncher.Services.Services.Patch;
using static GameLauncher.Helpers.HRConverter;
using GameLauncher.ViewModels.UI;

namespace GameLauncher.Views;

public partial class MainWindow : Window
{
    public StatusTextViewModel StatusTextViewModelInstance { get; } = StatusTextViewModel.Instance;
}
