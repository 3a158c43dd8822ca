/*
 * Shows a web page in a window. The view model holds the address and title, and the embedded web
 * host's events drive its status text. Every constructor chains into the url/title one, which
 * builds the UI and wires the events; the panel constructor then restricts the allowed hosts.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using GameLauncher.Models.Patcher.Manifest;
using GameLauncher.ViewModels.Windows;

namespace GameLauncher.Views.Windows;

public partial class WebViewWindow : Window
{
    public WebViewWindowViewModel ViewModel { get; }

    public WebViewWindow() : this("https://portal.example/", "Web View") { }

    public WebViewWindow(LauncherWebViewPanel panel)
        : this(panel.Url, string.IsNullOrWhiteSpace(panel.Title) ? "Web View" : panel.Title)
    {
        // This runs after the chained constructor, so WebHost already exists from
        // InitializeComponent.
        WebHost.AllowedHosts = panel.GetEffectiveAllowedHosts();
    }

    public WebViewWindow(string url, string title)
    {
        InitializeComponent();

        // Dev-only: viewbox the content DOWN to a 1680x1092 frame (scale ~0.7) so the
        // native WebView behaves like a scaled viewport. Only active with --webview-viewbox.
        if (Environment.GetCommandLineArgs().Contains("--webview-viewbox") &&
            Content is Avalonia.Controls.Control contentRoot)
        {
            // The root is detached first because a control can have only one parent, so it cannot
            // become the Viewbox child while it is still the window content.
            Content = null;
            contentRoot.Width = 1200;
            contentRoot.Height = 780;
            Content = new Avalonia.Controls.Viewbox { Stretch = Avalonia.Media.Stretch.Fill, Child = contentRoot };
            Width = 1680;
            Height = 1092;
        }

        ViewModel = new WebViewWindowViewModel(url, title);
        DataContext = ViewModel;

        ViewModel.CloseRequested += (_, _) => Close();

        TitleBar.PointerPressed += OnTitleBarPointerPressed;
        WebHost.InitializationFailed += (_, _) =>
        {
            ViewModel.IsRuntimeMissing = true;
            ViewModel.StatusText = "WebView2 runtime unavailable";
        };
        WebHost.NavigationCompleted += (_, success) =>
            ViewModel.StatusText = success ? null : "Failed to load page";
    }

    private void OnTitleBarPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            BeginMoveDrag(e);
    }
}
