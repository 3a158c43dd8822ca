/*
 * Provides shared static templates that show tag items as rounded chips in a right-aligned
 * wrapping row, and loads the current user's avatar into the window's avatar image. The avatar
 * step gets the session service from the app's service provider and passes the URL and the image
 * control to a shared loading utility; any exception is only logged.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using GameLauncher;
using GameLauncher.Services.Session;
using GameLauncher.Localization;

namespace GameLauncher.Views;

public partial class LauncherSettingsWindow : Window, ILocalizable
{
    private static readonly FuncTemplate<Panel?> TagItemsPanel = new(() => new WrapPanel
    {
        Orientation = Orientation.Horizontal,
        HorizontalAlignment = HorizontalAlignment.Right
    });

    /// <summary>
    /// The empty Binding binds the TextBlock's text to the item itself, so each tag's value shows
    /// as its label.
    /// </summary>
    private static readonly FuncDataTemplate<object> TagItemTemplate = new((_, _) =>
    {
        var border = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8, 4, 8, 4),
            Margin = new Thickness(0, 0, 8, 0),
            Child = new TextBlock
            {
                FontSize = 13,
                FontWeight = FontWeight.Medium,
                Foreground = Brushes.White,
                TextWrapping = TextWrapping.Wrap,
                [!TextBlock.TextProperty] = new Binding()
            }
        };
        // The background is bound as a resource observable, so it resolves once the border is in a
        // tree and follows later changes to that resource.
        border.Bind(Border.BackgroundProperty, border.GetResourceObservable("GlassBackground"));
        return border;
    });

    /// <summary>
    /// Nothing is awaited, and the catch keeps any exception from escaping this async void method.
    /// </summary>
    private async void LoadUserAvatar()
    {
        try
        {
            var sessionService = GameLauncher.App.ServiceProvider?.GetService(typeof(GameLauncher.Services.Session.IUserSessionService)) as GameLauncher.Services.Session.IUserSessionService;
            if (sessionService != null)
            {
                // With no user, no URL or no image control, nothing happens and the image stays as
                // it was.
                if (sessionService.CurrentUser?.AvatarUrl != null && UserAvatarImage != null)
                {
                    var url = sessionService.CurrentUser.AvatarUrl;
                    GameLauncher.App.LogErrorToFile($"[LauncherSettingsWindow] Loading avatar from: {url}");
                    // Use unified avatar loader with mirror fallback
                    GameLauncher.Models.Utility.LoadImageWithMirrorFallback(url, UserAvatarImage);
                }
            }
        }
        catch (Exception ex)
        {
            GameLauncher.App.LogErrorToFile($"[LauncherSettingsWindow] Error loading avatar: {ex.Message}");
        }
    }
}
