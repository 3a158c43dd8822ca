/*
 * Window code-behind that creates a move-files view model and sets it as its data context,
 * exposing that view model's Result to the caller. The path-taking constructor also applies the
 * current language's flow direction, keeps it updated until the window closes, and closes the
 * window when the view model asks.
 */
using Avalonia;
using Avalonia.Controls;
using GameLauncher.Localization;
using GameLauncher.ViewModels.Windows;
using ReactiveUI;
using System;

namespace GameLauncher.Views;

public partial class MoveFilesWindow : Window, ILocalizable
{
    public MoveFilesWindowViewModel ViewModel { get; }

    public bool Result => ViewModel.Result;

    public MoveFilesWindow()
    {
        InitializeComponent();
        // Unlike the path-taking constructor, this one sets up neither localization nor the close
        // handler.
        ViewModel = new MoveFilesWindowViewModel();
        DataContext = ViewModel;
    }

    public MoveFilesWindow(string oldPath, string newPath)
    {
        InitializeComponent();
        ViewModel = new MoveFilesWindowViewModel(oldPath, newPath);
        DataContext = ViewModel;

        // Register for localization updates
        LocalizationManager.Register(this);
        RefreshLocalization();

        // Unregister when window closes
        Closed += MoveFilesWindow_Closed;

        // Close the window when the view model asks for it
        ViewModel.RequestClose.RegisterHandler(context =>
        {
            Close();
            // Supplying Unit as output completes the interaction, so the view model's close
            // request can finish.
            context.SetOutput(System.Reactive.Unit.Default);
            return;
        });
    }

    /// <summary>
    /// Refreshes UI localization when language changes
    /// Called automatically by LocalizationManager
    /// </summary>
    public void RefreshLocalization()
    {
        try
        {
            FlowDirection = Localization.DesktopLocalization.CurrentFlowDirection;
            GameLauncher.App.LogErrorToFile($"[MoveFilesWindow] RefreshLocalization completed - FlowDirection: {FlowDirection}");
        }
        catch (Exception ex)
        {
            // Failures are only logged, so a language change never throws out of this window.
            GameLauncher.App.LogErrorToFile($"[MoveFilesWindow] Error in RefreshLocalization: {ex.Message}");
        }
    }

    /// <summary>
    /// Pairs with the Register call in the constructor, so a closed window stops receiving
    /// localization refreshes.
    /// </summary>
    private void MoveFilesWindow_Closed(object? sender, EventArgs e)
    {
        // Unregister from localization manager
        LocalizationManager.Unregister(this);
    }
}
