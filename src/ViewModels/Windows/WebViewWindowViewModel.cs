/*
 * Backs a web-page window by holding its address and status as change-notifying properties for
 * binding, offering a command that opens the current address in an external browser, and turning
 * the base class's close hook into a CloseRequested event.
 */
using System;
using System.Reactive;
using GameLauncher.Models;
using GameLauncher.ViewModels.Base;
using ReactiveUI;

namespace GameLauncher.ViewModels.Windows;

public class WebViewWindowViewModel : WindowViewModelBase
{
    /// <summary>
    /// Fallback address, used by the parameterless constructor and whenever a blank address is
    /// given.
    /// </summary>
    private const string DEFAULT_URL = "https://launcher.example/";

    public event EventHandler? CloseRequested;

    private string currentUrl = DEFAULT_URL;
    public string CurrentUrl
    {
        get => currentUrl;
        set => this.RaiseAndSetIfChanged(ref currentUrl, value);
    }

    private bool isRuntimeMissing;
    public bool IsRuntimeMissing
    {
        get => isRuntimeMissing;
        set => this.RaiseAndSetIfChanged(ref isRuntimeMissing, value);
    }

    private string statusText;
    public string StatusText
    {
        get => statusText;
        set => this.RaiseAndSetIfChanged(ref statusText, value);
    }

    public ReactiveCommand<Unit, Unit> OpenInBrowserCommand { get; }

    public WebViewWindowViewModel()
        : this(DEFAULT_URL, "Web View")
    {
    }

    public WebViewWindowViewModel(string url, string title)
    {
        // A null, empty or whitespace-only url such as " " falls back to DEFAULT_URL.
        CurrentUrl = string.IsNullOrWhiteSpace(url) ? DEFAULT_URL : url;
        Title = title;

        // CurrentUrl is read when the command runs, so later changes to the address are followed.
        OpenInBrowserCommand = CreateCommand(() =>
        {
            Utility.OpenURL(CurrentUrl, "link-misc", "webview-open-in-browser", Title, null);
        });
    }

    protected override void OnClose()
    {
        // Nothing happens unless a handler is subscribed.
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }
}
