/*
 * Avalonia control whose XAML bindings resolve against a launcher alert view model, either passed
 * in by the caller or created by the parameterless constructor.
 */
using Avalonia.Controls;
using GameLauncher.ViewModels.Launcher;

namespace GameLauncher.Views.Launcher;

public partial class LauncherAlertDropdown : UserControl
{
    private readonly LauncherAlertViewModel _viewModel;

    public LauncherAlertViewModel ViewModel => _viewModel;

    public LauncherAlertDropdown(LauncherAlertViewModel viewModel)
    {
        _viewModel = viewModel;
        // XAML bindings resolve against this view model.
        DataContext = _viewModel;
        InitializeComponent();
    }

    /// <summary>
    /// Creates its own view model.
    /// </summary>
    public LauncherAlertDropdown() : this(new LauncherAlertViewModel())
    {
    }
}
