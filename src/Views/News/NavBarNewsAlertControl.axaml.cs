/*
 * Provides a nav-bar news alert button that creates its own view model and uses it as the
 * DataContext. It answers the view model's open-link interaction by opening the link, tagged with
 * the current app's id. Callers restyle the button's background and its attention animation by
 * string keys. Bounce and Pulse run as looping style animations on the button's render transform.
 * Glow instead runs a timer that posts drop-shadow updates to the UI thread. ApplyAnimation first
 * removes the previous timer, icon effect and button styles, so it can be called again to switch
 * modes.
 */
using System;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using GameLauncher.Models;
using GameLauncher.ViewModels.News;

namespace GameLauncher.Views.News;

public partial class NavBarNewsAlertControl : UserControl
{
    private readonly NavBarNewsAlertViewModel _viewModel;
    private System.Threading.Timer? _glowTimer;
    private double _glowPhase;

    public NavBarNewsAlertViewModel ViewModel => _viewModel;

    public NavBarNewsAlertControl()
    {
        // The view model is assigned as DataContext before InitializeComponent loads the markup.
        _viewModel = new NavBarNewsAlertViewModel();
        DataContext = _viewModel;
        InitializeComponent();

        _viewModel.OpenUrlInteraction.RegisterHandler(async context =>
        {
            // The link is opened with fixed labels and the current app id, and the interaction is
            // then answered with true.
            Utility.OpenURL(context.Input, "link-alert", "navbar-alert", "Nav bar alert link", GetCurrentAppId());
            context.SetOutput(true);
        });

    }

    private static long? GetCurrentAppId()
    {
        // Yields null when the lifetime is not a classic desktop one, when the main window is not
        // a MainWindow, or when no current app is set.
        MainWindow? mainWindow = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow as MainWindow;
        return mainWindow?.CurrentApp?.App?.Id;
    }

    public void ApplyBackground(string background)
    {
        var button = this.FindControl<Button>("NewsAlertButton");
        if (button == null) return;

        // "Theme" gives a stronger white tint (alpha 0x40 fill, 0x50 border) and "None" gives a
        // transparent button. Any other string falls back to a lighter tint (0x20 fill, 0x30
        // border).
        switch (background)
        {
            case "Theme":
                button.Background = new SolidColorBrush(Color.Parse("#40FFFFFF"));
                button.BorderBrush = new SolidColorBrush(Color.Parse("#50FFFFFF"));
                break;
            case "None":
                button.Background = Brushes.Transparent;
                button.BorderBrush = Brushes.Transparent;
                break;
            default:
                button.Background = new SolidColorBrush(Color.Parse("#20FFFFFF"));
                button.BorderBrush = new SolidColorBrush(Color.Parse("#30FFFFFF"));
                break;
        }
    }

    public void ApplyAnimation(string animation)
    {
        var button = this.FindControl<Button>("NewsAlertButton");
        var icon = this.FindControl<Projektanker.Icons.Avalonia.Icon>("AlertIcon");
        if (button == null) return;

        // Tears down any glow from an earlier call: the timer, its phase and the icon's shadow.
        _glowTimer?.Dispose();
        _glowTimer = null;
        _glowPhase = 0;
        if (icon != null) icon.Effect = null;

        // Clearing the styles drops any earlier Bounce or Pulse style. For that reason the hover
        // style is rebuilt on every call.
        button.Styles.Clear();

        // On hover, the background is set on the template's ContentPresenter rather than on the
        // Button itself.
        var hoverStyle = new Style(x =>
            x.OfType<Button>().Class(":pointerover").Template().OfType<Avalonia.Controls.Presenters.ContentPresenter>());
        hoverStyle.Setters.Add(new Setter(Avalonia.Controls.Presenters.ContentPresenter.BackgroundProperty,
            new SolidColorBrush(Color.Parse("#30FFFFFF"))));
        button.Styles.Add(hoverStyle);

        switch (animation)
        {
            case "Bounce":
                var bounceAnim = new Animation
                {
                    Duration = TimeSpan.FromSeconds(1),
                    IterationCount = IterationCount.Infinite
                };
                // Each one-second loop rises 6 px at 30%, lands at 50%, hops 3 px at 70% and rests
                // at the end.
                bounceAnim.Children.Add(new KeyFrame { Cue = new Cue(0.0), Setters = { new Setter(Visual.RenderTransformProperty, new TranslateTransform(0, 0)) } });
                bounceAnim.Children.Add(new KeyFrame { Cue = new Cue(0.30), Setters = { new Setter(Visual.RenderTransformProperty, new TranslateTransform(0, -6)) } });
                bounceAnim.Children.Add(new KeyFrame { Cue = new Cue(0.50), Setters = { new Setter(Visual.RenderTransformProperty, new TranslateTransform(0, 0)) } });
                bounceAnim.Children.Add(new KeyFrame { Cue = new Cue(0.70), Setters = { new Setter(Visual.RenderTransformProperty, new TranslateTransform(0, -3)) } });
                bounceAnim.Children.Add(new KeyFrame { Cue = new Cue(1.0), Setters = { new Setter(Visual.RenderTransformProperty, new TranslateTransform(0, 0)) } });
                var bounceStyle = new Style(x => x.OfType<Button>().Name("NewsAlertButton"));
                bounceStyle.Animations.Add(bounceAnim);
                button.Styles.Add(bounceStyle);
                break;
            case "Pulse":
                var pulseAnim = new Animation
                {
                    Duration = TimeSpan.FromSeconds(1.5),
                    IterationCount = IterationCount.Infinite
                };
                pulseAnim.Children.Add(new KeyFrame { Cue = new Cue(0.0), Setters = { new Setter(Visual.RenderTransformProperty, new ScaleTransform(1.0, 1.0)) } });
                // Grows to 112% at the midpoint of each 1.5-second loop.
                pulseAnim.Children.Add(new KeyFrame { Cue = new Cue(0.5), Setters = { new Setter(Visual.RenderTransformProperty, new ScaleTransform(1.12, 1.12)) } });
                pulseAnim.Children.Add(new KeyFrame { Cue = new Cue(1.0), Setters = { new Setter(Visual.RenderTransformProperty, new ScaleTransform(1.0, 1.0)) } });
                var pulseStyle = new Style(x => x.OfType<Button>().Name("NewsAlertButton"));
                pulseStyle.Animations.Add(pulseAnim);
                button.Styles.Add(pulseStyle);
                break;
            case "Glow":
                // Glow draws only on the icon. Without the icon, no animation is applied.
                if (icon == null) break;
                // The callback starts at once and repeats every 33 ms, about 30 times a second. It
                // posts its work to the UI thread, which owns the effect and _glowPhase.
                _glowTimer = new System.Threading.Timer(_ =>
                {
                    Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                    {
                        _glowPhase += 0.1;
                        // t maps the sine into 0..1, so blur runs from 6 to 26 and opacity from
                        // 0.4 to 1.0. For example, at phase π/2, t is 1, blur is 26 and opacity is
                        // 1.0. A full cycle takes about 63 ticks, roughly 2.1 seconds.
                        var t = (Math.Sin(_glowPhase) + 1.0) / 2.0;
                        var blurRadius = 6 + t * 20;
                        var opacity = 0.4 + t * 0.6;
                        icon!.Effect = new DropShadowEffect
                        {
                            Color = Colors.Orange,
                            BlurRadius = blurRadius,
                            OffsetX = 0,
                            OffsetY = 0,
                            Opacity = opacity
                        };
                    });
                }, null, 0, 33);
                break;
            default:
                // Any other key resets the render transform, leaving only the hover style.
                button.RenderTransform = null;
                break;
        }
    }
}
