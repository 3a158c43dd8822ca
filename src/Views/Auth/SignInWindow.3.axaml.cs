using System;
using System.Reactive;
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GameLauncher.Localization;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;

namespace GameLauncher.Views.Auth;

public partial class SignInWindow : Window, ILocalizable
{
    public SignInWindow()
    {
        InitializeComponent();

        // The registration is disposed on deactivation, so ShowWindow only has a handler while
        // this view is active.
        this.WhenActivated(d => d(ViewModel!.ShowWindow.RegisterHandler(
            async interaction =>
            {
                Show();
                Activate();
                // Completing the interaction resumes the view model's awaiting call.
                await interaction.SetOutputAsync(Unit.Default);
            })
        ));

        // Close the sign-in window when authentication completes.
        ViewModel!.AuthenticationCompleted += async (_, _) =>
        {
            // The handler is async void, so exceptions leaving it would not reach the raiser; this
            // catch logs them instead.
            try
            {
                App.ServiceProvider?.GetService<GameLauncher.Services.Discord.IDiscordPresenceManager>()?.SetLauncherIdlePresence();

                // Mark authentication as finished and notify any awaiters
                _authenticationCompletionSource.TrySetResult(true);
                AuthenticationCompleted?.Invoke(this, EventArgs.Empty);

                // Only navigate to MainWindow if NOT in startup auth flow
                // When in startup flow, SignInWindow is shown as a blocking modal
                // and the startup flow will continue after we close
                if (!IsStartupAuthenticationFlow)
                {
                    var mainWindow = new MainWindow();

                    // Update desktop shutdown behavior so shutdown still happens when MainWindow is closed
                    if (Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktopLifetime)
                    {
                        // Set before Close() below, so the desktop lifetime no longer points at
                        // this window when it closes.
                        desktopLifetime.MainWindow = mainWindow;
                        App.LogErrorToFile("[SignInWindow] Updated desktop.MainWindow to new MainWindow after authentication");
                    }

                    mainWindow.Show();
                    mainWindow.Activate();
                    Close();
                }
            }
            catch (Exception ex)
            {
                // Presence, subscriber and window failures all land here with this text.
                App.LogErrorToFile($"[SignInWindow] Failed to navigate to MainWindow: {ex.Message}");
            }
        };

        // Handle close-specific behavior
        Closed += OnWindowClosed;
    }
}
