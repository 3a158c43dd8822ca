/*
 * Ties a popup to its owner window: an interaction handler fades the popup out, closes it and
 * reactivates the owner on the UI thread, while owner activation brings the popup forward until it
 * closes.
 */
using System;
using System.Reactive;
using Avalonia.Controls;
using Avalonia.Threading;
using ReactiveUI;

namespace GameLauncher.Views.Dialogs;

public partial class LauncherPopupDialog : Window
{
    public LauncherPopupDialog(Window ownerWindow)
    {
        InitializeComponent();
        _ownerWindow = ownerWindow;
        _handleInteraction = async ctx =>
        {
            await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                await FadeOutAsync();

                _allowClose = true;
                Close();
                _ownerWindow?.Activate();
            });
            // The output is set only after the fade and close finish, so the caller resumes once
            // the popup is gone.
            ctx.SetOutput(Unit.Default);
        };

        ownerWindow.Activated += OwnerWindowOnActivated;
        this.Closed += Closed;

        void OwnerWindowOnActivated(object? sender, EventArgs e)
        {
            Activate();
        }

        void Closed(object? a, EventArgs b)
        {
            // Unhooking stops the owner's event from holding this closed window and calling
            // Activate on it.
            ownerWindow.Activated -= OwnerWindowOnActivated;
            _disposables.Dispose();
        }
    }
}
