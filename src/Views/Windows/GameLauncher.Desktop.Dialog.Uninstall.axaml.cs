/*
 * Creates its view model with itself as the window to close; the Cancel button closes with the
 * Cancelled result.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using GameLauncher.Localization;
using GameLauncher.ViewModels.Windows;

namespace GameLauncher.Views.Windows;

public partial class UninstallWindow : Window
{
    public UninstallWindow()
    {
        InitializeComponent();
        
        var viewModel = new UninstallWindowViewModel(this, isGameInstalled: true);
        DataContext = viewModel;
    }

    private void CancelButton_Click(object? sender, RoutedEventArgs e)
    {
        Close(UninstallWindowResult.Cancelled);
    }
}
