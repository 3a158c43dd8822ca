/*
 * Shows a launcher alert window and lets callers await it until it closes. ShowAlertAsync builds
 * the dialog, sets its title, message and type-dependent icon and colours, sizes it to the saved
 * resolution, then shows it. The window starts transparent and fades in once opened, and the
 * accept button fades it out before closing. When the owner is the splash screen, its topmost
 * state is switched off for the alert and switched back on afterwards, even if showing throws.
 */
using System;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using GameLauncher.Models.Window;
using System.Threading.Tasks;

namespace GameLauncher.Views.Dialogs;

public partial class LauncherAlertDialog : Window
{
    public LauncherAlertDialog()
    {
        InitializeComponent();
        InitializeDialogAppearance();
    }

    private void InitializeDialogAppearance()
    {
        // Starting at zero opacity keeps the window from appearing fully drawn before the fade-in
        // handler below begins raising it.
        this.Opacity = 0;
        this.Opened += async (_, _) => await FadeInAsync();
    }

    public void SetMessage(string title, string message, LauncherAlertType type = LauncherAlertType.Alert)
    {
        if (TitleTextBlock != null)
        {
            TitleTextBlock.Text = title;
        }

        if (MessageTextBlock != null)
        {
            MessageTextBlock.Text = message;
        }

        SetAlertType(type);
    }
    
    private void SetAlertType(LauncherAlertType type)
    {
        string icon;
        string iconColor;
        string circleBackground;
        string circleBorder;

        // Each circle colour is the icon colour in ARGB form with a 0x20 or 0x40 alpha prefix,
        // giving a faint tint and a slightly stronger border. Any value not matched here,
        // including undefined enum values, gets the Alert styling.
        switch (type)
        {
            case LauncherAlertType.Maintenance:
                icon = "fa-wrench";
                iconColor = "#EF4444";
                circleBackground = "#20EF4444";
                circleBorder = "#40EF4444";
                break;

            case LauncherAlertType.Info:
                icon = "fa-circle-info";
                iconColor = "#00A8FF";
                circleBackground = "#2000A8FF";
                circleBorder = "#4000A8FF";
                break;

            case LauncherAlertType.Alert:
            default:
                icon = "fa-circle-exclamation";
                iconColor = "#F59E0B";
                circleBackground = "#20F59E0B";
                circleBorder = "#40F59E0B";
                break;
        }

        if (AlertIcon != null)
        {
            AlertIcon.Value = icon;
            AlertIcon.Foreground = SolidColorBrush.Parse(iconColor);
        }

        if (IconCircle != null)
        {
            IconCircle.Background = SolidColorBrush.Parse(circleBackground);
            IconCircle.BorderBrush = SolidColorBrush.Parse(circleBorder);
        }
    }

    /// <summary>
    /// Closing goes through the fade-out rather than calling Close directly, so the window
    /// disappears gradually.
    /// </summary>
    private async void AcceptButton_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        await CloseWithAnimationAsync();
    }

    private async System.Threading.Tasks.Task FadeInAsync()
    {
        const int delay = 13;
        // Sixteen steps from 0 to 1 in increments of 1/15, with 13 ms between steps.
        for (int i = 0; i <= 15; i++)
        {
            this.Opacity = i / 15.0;
            await System.Threading.Tasks.Task.Delay(delay);
        }
    }

    private async System.Threading.Tasks.Task FadeOutAsync()
    {
        const int delay = 12;
        // Thirteen steps from 1 down to 0 at 12 ms each, so opacity is already 0 when Close runs.
        for (int i = 12; i >= 0; i--)
        {
            this.Opacity = i / 12.0;
            await System.Threading.Tasks.Task.Delay(delay);
        }
    }

    private async System.Threading.Tasks.Task CloseWithAnimationAsync()
    {
        await FadeOutAsync();
        // True becomes the dialog result that completes ShowDialog's task; ShowAlertAsync does not
        // read it.
        this.Close(true);
    }

    public static async Task ShowAlertAsync(
        Window? owner,
        string title,
        string message,
        LauncherAlertType type = LauncherAlertType.Alert)
    {
        // Track if this is a SplashScreenWindow so we can restore topmost state
        bool wasSplashWindow = false;
        if (owner is SplashScreenWindow splashWindow)
        {
            splashWindow.DisableTopmost();
            // The flag is set only after DisableTopmost returns, so the finally block re-enables
            // topmost only when it was actually disabled.
            wasSplashWindow = true;
        }
        try{
            var dialog = new LauncherAlertDialog();
            dialog.SetMessage(title, message, type);

            try
            {
                // CurrentResolution is treated as an index. If the lookup or sizing throws, the
                // error is logged and the dialog keeps its markup-defined size instead of failing
                // the alert.
                var (width, height) = WindowResolution.GetResolutionDimensionsByIndex(
                    GameLauncher.Models.SettingsManager.Settings.CurrentResolution);

                dialog.Width = width;
                dialog.Height = height;

                // Resize the Viewbox (inner UI scaler) to match
                var viewbox = dialog.FindControl<Viewbox>("ViewBox");
                if (viewbox != null)
                {
                    viewbox.Width = width;
                    viewbox.Height = height;
                }
            }
            catch (System.Exception ex)
            {
                GameLauncher.App.LogErrorToFile($"[LauncherAlertDialog] Failed to apply resolution: {ex.Message}");
            }

            if (owner != null)
            {
                await dialog.ShowDialog(owner);
            }
            else
            {
                // Show returns at once, so with no owner the close is awaited here; callers (e.g.
                // the startup error path, which shuts down next) rely on the dialog being seen.
                var closed = new TaskCompletionSource();
                // The handler is attached before Show so the close cannot be missed. TrySetResult
                // ignores a second Closed event instead of throwing.
                dialog.Closed += (_, _) => closed.TrySetResult();
                dialog.Show();
                await closed.Task;
            }        }
        finally
        {
            // Restore topmost state to SplashScreenWindow after alert closes
            if (wasSplashWindow && owner is SplashScreenWindow sw)
            {
                sw.EnableTopmost();
            }
        }    }
}
