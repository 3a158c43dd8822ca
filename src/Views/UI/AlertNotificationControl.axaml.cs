/*
 * Shows an alert notification bound to its view model and mirrors that model's state in the view.
 * The constructor sets the data context before loading the markup, hooks hover handlers on the
 * container, and subscribes to expansion changes to switch the text between wrapped and one-line
 * ellipsis. It also answers the view model's URL interaction by opening the link along with the
 * current app id. Hover styling applies only while the interaction icon is shown.
 */
using System;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Media;
using GameLauncher.Models;
using GameLauncher.ViewModels.News;
using ReactiveUI;

namespace GameLauncher.Views.UI;

public partial class AlertNotificationControl : UserControl
{
    private readonly AlertNotificationViewModel _viewModel;
    /// <summary>
    /// Lets the exit handler undo only styling that the enter handler applied; if the icon was
    /// hidden on entry, exit leaves opacity unchanged.
    /// </summary>
    private bool _isHovering;

    public AlertNotificationViewModel ViewModel => _viewModel;

    public AlertNotificationControl(AlertNotificationViewModel viewModel)
    {
        _viewModel = viewModel;
        DataContext = _viewModel;
        InitializeComponent();

        var container = this.FindControl<Border>("AlertContainer");
        if (container != null)
        {
            container.PointerEntered += OnAlertContainerPointerEntered;
            container.PointerExited += OnAlertContainerPointerExited;
        }

        // WhenAnyValue also emits the current value on subscribe, so the text layout is set at
        // once; this must follow InitializeComponent for the TextBlock lookup to succeed.
        _viewModel.WhenAnyValue(x => x.IsExpanded)
            .Subscribe(expanded => OnExpandedChanged(expanded));

        _viewModel.OpenUrlInteraction.RegisterHandler(async context =>
        {
            Utility.OpenURL(context.Input, "link-alert", "alert-notification", "Alert notification link", GetCurrentAppId());
            // Setting an output completes the interaction for the view model awaiting it.
            context.SetOutput(true);
        });
    }

    public AlertNotificationControl()
        : this(new AlertNotificationViewModel())
    {
    }

    private static long? GetCurrentAppId()
    {
        // Yields null outside a desktop lifetime, when the main window isn't MainWindow, or when
        // no current app is set.
        if (Avalonia.Application.Current?.ApplicationLifetime is not Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop) return null;
        if (desktop.MainWindow is not MainWindow mainWindow) return null;
        return mainWindow.CurrentApp?.App?.Id;
    }

    private async void OnAlertContainerPressed(object? sender, PointerPressedEventArgs e)
    {
        await _viewModel.AlertClickedCommand.Execute();
    }

    private void OnAlertContainerPointerEntered(object? sender, PointerEventArgs e)
    {
        if (_viewModel.ShowInteractionIcon)
        {
            if (sender is Border border)
            {
                _isHovering = true;
                border.Opacity = 0.85;
                var overlay = border.FindControl<Border>("GlassOverlay");
                if (overlay != null) overlay.Opacity = 0.15;
            }
        }
    }

    private void OnAlertContainerPointerExited(object? sender, PointerEventArgs e)
    {
        if (_isHovering)
        {
            if (sender is Border border)
            {
                _isHovering = false;
                border.Opacity = 1.0;
                var overlay = border.FindControl<Border>("GlassOverlay");
                // Lowers the overlay from its hover value 0.15 back to 0.08.
                if (overlay != null) overlay.Opacity = 0.08;
            }
        }
    }

    private void OnExpandedChanged(bool isExpanded)
    {
        var alertText = this.FindControl<TextBlock>("AlertNotification_Text");
        if (alertText == null) return;

        if (isExpanded)
        {
            alertText.TextWrapping = TextWrapping.Wrap;
            alertText.TextTrimming = Avalonia.Media.TextTrimming.None;
        }
        else
        {
            // Collapsed text stays on one line, cut at a word boundary with an ellipsis.
            alertText.TextWrapping = TextWrapping.NoWrap;
            alertText.TextTrimming = Avalonia.Media.TextTrimming.WordEllipsis;
        }
    }
}
