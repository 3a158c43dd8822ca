/*
 * Shows a yes/no confirmation window that fades in when opened, formats the message with all-caps
 * lines in bold white, and colours its icon by severity. Callers await ShowConfirmAsync, which
 * builds the dialog, calls SetMessage (which ends by calling SetConfirmType), sizes the window to
 * the configured resolution and waits for the answer. The Yes and No handlers store the answer in
 * _result, fade the window out, then close with that value. When the owner is the splash window,
 * its topmost behaviour is turned off while the dialog is open and restored in a finally block.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Projektanker.Icons.Avalonia;
using Avalonia.Media;
using System;
using System.Linq;
using System.Threading.Tasks;
using GameLauncher.Models.Window;

namespace GameLauncher.Views.Dialogs
{
    public partial class LauncherConfirmDialog : Window
    {
        /// <summary>
        /// Holds the answer that is handed to Close and read by the ownerless Closed handler.
        /// Closing the window other than through the buttons leaves it false, so that path reports
        /// No.
        /// </summary>
        private bool _result = false;

        public LauncherConfirmDialog()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the zero opacity set here is not overwritten by
            // the loaded markup.
            InitializeDialogAppearance();
        }

        private void InitializeDialogAppearance()
        {
            // Start with fade-in animation
            Opacity = 0;
            
            // Animate fade-in when dialog opens
            Opened += async (s, e) =>
            {
                await FadeInAsync();
            };
        }

        public void SetMessage(string title, string message, LauncherConfirmType type = LauncherConfirmType.Question)
        {
            // Set title
            if (TitleTextBlock != null)
            {
                TitleTextBlock.Text = title;
            }

            // Set message with formatting (similar to error popup)
            if (MessageTextBlock != null)
            {
                // Clearing first means a second SetMessage call replaces the text instead of
                // appending to it.
                MessageTextBlock.Inlines?.Clear();
                
                // Split message into lines and format
                var lines = message.Split(new[] { "\n" }, StringSplitOptions.None);
                
                for (int i = 0; i < lines.Length; i++)
                {
                    // Splits only on "\n". "A\nB" becomes Run A, LineBreak, Run B, and a trailing
                    // "\n" ends the text with an empty Run.
                    var line = lines[i];
                    
                    // Check if line is all caps, ignoring spaces, periods and commas
                    if (!string.IsNullOrWhiteSpace(line) && 
                        line.Replace(" ", "").Replace(".", "").Replace(",", "").All(c => !char.IsLetter(c) || char.IsUpper(c)))
                    {
                        // Any character that is not a letter passes the test, so "WARNING: DATA
                        // LOSS" is bold, "Are you sure?" is not, and a letterless line such as
                        // "---" is also bold.
                        var run = new Avalonia.Controls.Documents.Run(line)
                        {
                            FontWeight = FontWeight.Bold,
                            Foreground = Brushes.White
                        };
                        MessageTextBlock.Inlines?.Add(run);
                    }
                    else
                    {
                        MessageTextBlock.Inlines?.Add(new Avalonia.Controls.Documents.Run(line));
                    }
                    
                    // Breaks go only between lines, so no extra empty line follows the last one.
                    if (i < lines.Length - 1)
                    {
                        MessageTextBlock.Inlines?.Add(new Avalonia.Controls.Documents.LineBreak());
                    }
                }
            }

            // Set icon and color based on type
            SetConfirmType(type);
        }

        private void SetConfirmType(LauncherConfirmType type)
        {
            string iconValue;
            string iconForeground;
            string circleBackground;
            string circleBorder;

            // Question and any unlisted value share the default blue style. The eight-digit
            // colours add an alpha byte in front of the icon colour, which gives a translucent
            // circle fill and border.
            switch (type)
            {
                case LauncherConfirmType.Critical:
                    iconValue = "fa-circle-exclamation";
                    iconForeground = "#EF4444";
                    circleBackground = "#20EF4444";
                    circleBorder = "#40EF4444";
                    break;
                case LauncherConfirmType.Warning:
                    iconValue = "fa-triangle-exclamation";
                    iconForeground = "#F59E0B";
                    circleBackground = "#20F59E0B";
                    circleBorder = "#40F59E0B";
                    break;
                case LauncherConfirmType.Question:
                default:
                    iconValue = "fa-circle-question";
                    iconForeground = "#00A8FF";
                    circleBackground = "#2000A8FF";
                    circleBorder = "#4000A8FF";
                    break;
            }

            // Each named control is null-checked, so a missing element skips only its own styling.
            if (AlertIcon != null)
            {
                AlertIcon.Value = iconValue;
                AlertIcon.Foreground = Avalonia.Media.SolidColorBrush.Parse(iconForeground);
            }

            if (IconCircle != null)
            {
                IconCircle.Background = Avalonia.Media.SolidColorBrush.Parse(circleBackground);
                IconCircle.BorderBrush = Avalonia.Media.SolidColorBrush.Parse(circleBorder);
            }
        }

        private async void YesButton_Click(object? sender, RoutedEventArgs e)
        {
            // Set before the fade so Close passes the chosen value as the ShowDialog result.
            _result = true;
            await CloseWithAnimationAsync();
        }

        private async void NoButton_Click(object? sender, RoutedEventArgs e)
        {
            _result = false;
            await CloseWithAnimationAsync();
        }

        // Animation methods
        private async Task FadeInAsync()
        {
            // Sixteen opacity steps from 0 to 1 (0, 1/15, …, 1), with 13 ms between them, take
            // about 208 ms.
            var iterations = 15;
            var delay = 13;

            for (int i = 0; i <= iterations; i++)
            {
                double progress = (double)i / iterations;
                Opacity = progress;

                await Task.Delay(delay);
            }
        }

        private async Task FadeOutAsync()
        {
            // Counts down from 12, so opacity runs from 1 to 0 in thirteen steps of 12 ms, about
            // 156 ms, before Close is called.
            var iterations = 12;
            var delay = 12;

            for (int i = iterations; i >= 0; i--)
            {
                double progress = (double)i / iterations;
                Opacity = progress;

                await Task.Delay(delay);
            }
        }

        private async Task CloseWithAnimationAsync()
        {
            await FadeOutAsync();
            Close(_result);
        }

        public static async Task<bool> ShowConfirmAsync(Window? owner, string title, string message, LauncherConfirmType type = LauncherConfirmType.Question)
        {
            // If this dialog is being shown from the splash window, temporarily allow main window to go behind it
            bool wasSplashWindow = false;
            // Topmost is dropped so the dialog can appear above the splash window. The flag lets
            // the finally block know it must restore it.
            if (owner is SplashScreenWindow splashWindow)
            {
                splashWindow.DisableTopmost();
                wasSplashWindow = true;
            }

            try
            {
                var dialog = new LauncherConfirmDialog();
                dialog.SetMessage(title, message, type);
                
                // Apply resolution - 1:1 scale with preview (no scaling beyond what Viewbox provides)
                try
                {
                    // The settings index maps to pixel dimensions. On any failure the error is
                    // logged and the dialog keeps its markup size.
                    var (width, height) = WindowResolution.GetResolutionDimensionsByIndex(GameLauncher.Models.SettingsManager.Settings.CurrentResolution);
                    // Set the window size directly to the resolution dimensions
                    dialog.Width = width;
                    dialog.Height = height;
                    // The Viewbox will handle scaling to fit the window while maintaining aspect ratio
                    var viewBox = dialog.FindControl<Avalonia.Controls.Viewbox>("ViewBox");
                    if (viewBox != null)
                    {
                        // The Viewbox gets the same dimensions so its content fills the window at
                        // 1:1.
                        viewBox.Width = width;
                        viewBox.Height = height;
                    }
                }
                catch (Exception ex)
                {
                    GameLauncher.App.LogErrorToFile($"[LauncherConfirmDialog] Failed to apply resolution: {ex.Message}");
                }
                
                // With an owner the dialog is modal and ShowDialog returns the value passed to
                // Close. Without one it is shown modeless, and the result comes from the Closed
                // event.
                if (owner != null)
                {
                    var result = await dialog.ShowDialog<bool>(owner);
                    return result;
                }
                else
                {
                    var tcs = new TaskCompletionSource<bool>();
                    dialog.Closed += (s, e) =>
                    {
                        if (s is LauncherConfirmDialog dlg)
                        {
                            // TrySetResult ignores later completions, so a second Closed event
                            // cannot throw.
                            tcs.TrySetResult(dlg._result);
                        }
                    };
                    dialog.Show();
                    return await tcs.Task;
                }
            }
            finally
            {
                // Re-enable main window topmost when dialog closes
                if (wasSplashWindow)
                {
                    // Runs in finally, so the splash window regains topmost even when building or
                    // showing the dialog throws.
                    if (owner is SplashScreenWindow splash)
                    {
                        splash.EnableTopmost();
                    }
                }
            }
        }
    }
}
