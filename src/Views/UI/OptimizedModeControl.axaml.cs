/*
 * Hosts the optimized-mode UI. When the control loads, it takes its DataContext as the view model
 * and registers handlers for three view-model interactions: close confirmation, error display and
 * exit requests. The first two show modal message boxes over the parent window, and exit requests
 * are forwarded to the hosting MainWindow. The minimize and close buttons act on that window
 * directly. If DataContext is not an OptimizedModeViewModel at load time, no handler is wired.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using GameLauncher.Localization;
using GameLauncher.ViewModels.UI;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using System;
using System.Reactive;

namespace GameLauncher.Views.UI;
using App = global::GameLauncher.App;

public partial class OptimizedModeControl : UserControl, ILocalizable
{
    public OptimizedModeViewModel? ViewModel { get; set; }

    public OptimizedModeControl()
    {
        InitializeComponent();
        LocalizationManager.Register(this);
        App.LogErrorToFile("[OptimizedModeControl] Constructor called");
        // Setup reads DataContext when Loaded fires rather than in the constructor.
        this.Loaded += OnLoaded;
    }

    private void OnLoaded(object? sender, RoutedEventArgs e)
    {
        App.LogErrorToFile($"[OptimizedModeControl] OnLoaded - DataContext type: {DataContext?.GetType().Name ?? "null"}");
        
        if (DataContext is OptimizedModeViewModel vm)
        {
            // ViewModel must be assigned before SetupInteractions, which returns early when it is
            // null.
            ViewModel = vm;
            SetupInteractions();
            RefreshLocalization();
        }
        else
        {
            App.LogErrorToFile("[OptimizedModeControl] ERROR: DataContext is not OptimizedModeViewModel!");
        }
    }

    private void SetupInteractions()
    {
        if (ViewModel == null)
        {
            App.LogErrorToFile("[OptimizedModeControl] SetupInteractions - ViewModel is NULL!");
            return;
        }

        App.LogErrorToFile("[OptimizedModeControl] SetupInteractions - Registering handlers");

        // The interaction output is true only for Yes, so No or closing the dialog counts as
        // declining. The title falls back to the localized default when the view model's text is
        // null.
        ViewModel.ConfirmClose.RegisterHandler(async context =>
        {
            var result = await MessageBoxManager.GetMessageBoxStandard(
                ViewModel?.ConfirmCloseTitleText ?? GameLauncher.Localization.DesktopLocalization
                    .Get(DesktopLocalizationID.Desktop_OptimizedMode_ConfirmClose_Title),
                context.Input,
                ButtonEnum.YesNo,
                MsBox.Avalonia.Enums.Icon.Warning).ShowWindowDialogAsync(GetParentWindow());
            
            context.SetOutput(result == ButtonResult.Yes);
        });

        // Output is set only after the dialog is dismissed, so whoever awaits the interaction
        // resumes after the user closes the error box.
        ViewModel.ShowError.RegisterHandler(async context =>
        {
            var title = ViewModel?.ErrorTitleText 
                ?? GameLauncher.Localization.DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Error);
            await MessageBoxManager.GetMessageBoxStandard(
                title,
                context.Input,
                ButtonEnum.Ok,
                MsBox.Avalonia.Enums.Icon.Error).ShowWindowDialogAsync(GetParentWindow());
            context.SetOutput(Unit.Default);
        });

        // Register handler for exit optimized mode request
        ViewModel.RequestExitOptimizedMode.RegisterHandler(async context =>
        {
            // Exceptions here are logged and swallowed so SetOutput below still runs. One source
            // is GetParentWindow throwing when no Window is found.
            try
            {
                App.LogErrorToFile("[OptimizedModeControl] RequestExitOptimizedMode handler called");
                // Run on UI thread
                await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                {
                    var parentWindow = GetParentWindow();
                    // When the top level is not a MainWindow, the request is only logged and the
                    // output is still set.
                    if (parentWindow is MainWindow mainWindow)
                    {
                        App.LogErrorToFile("[OptimizedModeControl] Calling ExitOptimizedMode on MainWindow");
                        mainWindow.ExitOptimizedMode();
                        App.LogErrorToFile("[OptimizedModeControl] ExitOptimizedMode completed");
                    }
                    else
                    {
                        App.LogErrorToFile("[OptimizedModeControl] ERROR: Parent window is not MainWindow!");
                    }
                });
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[OptimizedModeControl] ERROR in RequestExitOptimizedMode handler: {ex.Message}");
            }
            context.SetOutput(Unit.Default);
        });

        App.LogErrorToFile("[OptimizedModeControl] All handlers registered successfully");
    }

    public void RefreshLocalization()
    {
        // This does nothing until OnLoaded has assigned ViewModel.
        ViewModel?.RefreshLocalization();
    }

    private void ButtonMinimize_Click(object? sender, RoutedEventArgs e)
    {
        var parentWindow = GetParentWindow();
        // GetParentWindow throws InvalidOperationException when the control is not inside a
        // Window, and this handler does not catch it.
        parentWindow.WindowState = WindowState.Minimized;
    }

    private void ButtonClose_Click(object? sender, RoutedEventArgs e)
    {
        // In optimized mode, close button just hides to tray like normal mode
        var parentWindow = GetParentWindow();
        // The click is ignored unless the host is a MainWindow.
        if (parentWindow is MainWindow mainWindow)
        {
            mainWindow.HideToTray();
        }
    }

    /// <summary>
    /// The 'as' cast yields null for any top level that is not a Window, which turns into the
    /// exception.
    /// </summary>
    private Window GetParentWindow()
    {
        // Find parent window
        return TopLevel.GetTopLevel(this) as Window ?? throw new InvalidOperationException("Cannot find parent window");
    }
}
