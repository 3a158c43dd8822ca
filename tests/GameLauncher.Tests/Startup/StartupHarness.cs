using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using GameLauncher.Models.Patcher;
using GameLauncher.Tests.Startup;
using GameLauncher.Views;
using Microsoft.AspNetCore.Builder;
using ReactiveUI;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;

[assembly: AvaloniaTestApplication(typeof(HeadlessApp))]

namespace GameLauncher.Tests.Startup;

/// <summary>The program's App (as Program.BuildAvaloniaApp sets it up) on the headless platform.</summary>
public static class HeadlessApp
{
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UseSkia().UseReactiveUI()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false })
        .AfterSetup(_ => RxApp.MainThreadScheduler = new RefusalDroppingScheduler(RxApp.MainThreadScheduler));

    /// <summary>
    /// The UI scheduler, less StandIn's refusal: the view models of earlier tests' windows still post progress from Rx
    /// timer threads, and a post that the refusal meets is dropped instead of ending the test host as an unhandled exception.
    /// </summary>
    private sealed class RefusalDroppingScheduler(IScheduler ui) : IScheduler
    {
        public DateTimeOffset Now => ui.Now;
        public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action) => Try(() => ui.Schedule(state, action));
        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action) => Try(() => ui.Schedule(state, dueTime, action));
        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action) => Try(() => ui.Schedule(state, dueTime, action));

        private static IDisposable Try(Func<IDisposable> schedule)
        {
            try { return schedule(); }
            catch (InvalidOperationException e) when (e.Message == StandIn.RefusedMessage) { return Disposable.Empty; }
        }
    }
}

/// <summary>
/// The backend stand-in (stubs/Backend) in-process on a free 127.0.0.1 port, serving a copy of its data folder
/// (edited by the test first); the checked-in launcher.config.json is applied as overrides pointing at it.
/// Also the App's own private start steps, called by reflection.
/// </summary>
public sealed class StandIn : IAsyncDisposable
{
    private static readonly string Root = FindRoot(AppContext.BaseDirectory);
    // Under the test output, emptied once per run.
    private static readonly string Scratch = Path.Combine(AppContext.BaseDirectory, "startup-scratch");
    private static readonly List<Window> OpenedWindows = new();
    private static Thread? UiThread;
    private readonly string[] _args;
    private WebApplication _backend;
    private readonly List<string> _keys = new();
    // The App's lifetime as this stand-in found it: a test may set its own desktop (Lifetime), put back at the end.
    internal static readonly FieldInfo Lifetime = typeof(Application).GetField("_applicationLifetime", BindingFlags.NonPublic | BindingFlags.Instance)!;
    private readonly object? _lifetime = Lifetime.GetValue(Application.Current);
    private readonly int _firstWindow = OpenedWindows.Count;

    static StandIn()
    {
        Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => OpenedWindows.Add(w));
        try { Directory.Delete(Scratch, true); } catch (DirectoryNotFoundException) { }
    }

    /// <summary>
    /// Each test gets a fresh Avalonia scope and UI dispatcher; between two tests neither exists, and pool threads left
    /// by earlier tests (the live-status poll of their main windows, through UIThreadService) then make their own:
    /// Dispatcher.UIThread, made on such a thread, passes CheckAccess there, the UI work runs inline and its layout
    /// request puts Avalonia's MediaContext in the root locator, on a dispatcher nobody runs, where every later test
    /// finds it (no layout, rendering or splash fade: the starts time out one after another); a dispatcher made while
    /// a test's scope is set up has no run loop and that test fails at once. So, looked up in the root, MediaContext
    /// refuses outside a test, and the dispatcher refuses other threads than the tests' one while a test is set up;
    /// each test still makes both in its own scope, and the plain [Fact] tests between them work as before.
    /// </summary>
    private static void GuardRootLocator()
    {
        if (UiThread != null) return;
        UiThread = Thread.CurrentThread;
        const BindingFlags Any = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        var current = typeof(AvaloniaLocator).GetProperty("Current", Any)!;
        var root = (AvaloniaLocator)current.GetValue(null)!;
        while (typeof(AvaloniaLocator).GetField("_parentScope", Any)!.GetValue(root) is AvaloniaLocator parent) root = parent;
        var registry = (Dictionary<Type, Func<object?>>)typeof(AvaloniaLocator).GetField("_registry", Any)!.GetValue(root)!;
        registry[typeof(Dispatcher).Assembly.GetType("Avalonia.Media.MediaContext")!] = () =>
            current.GetValue(null) == root ? throw Refused() : null;
        registry[typeof(Dispatcher).Assembly.GetType("Avalonia.Threading.IDispatcherImpl")!] = () =>
            current.GetValue(null) != root && Thread.CurrentThread != UiThread ? throw Refused() : null;
        static Exception Refused() => new InvalidOperationException(RefusedMessage);
    }

    internal const string RefusedMessage = "Avalonia UI work off the tests' UI thread";

    private StandIn(string[] args) => _backend = Backend.Program.Create(_args = args);

    public static App App => (App)Application.Current!;

    /// <summary>Starts the stand-in; <paramref name="edit"/> changes the data copy (its folder) before.</summary>
    public static async Task<StandIn> StartAsync(bool login = false, Action<string>? edit = null, bool testEndpoints = false)
    {
        GuardRootLocator();
        string data = Path.Combine(Scratch, "backend-" + Guid.NewGuid().ToString("N"));
        foreach (var f in Directory.EnumerateFiles(Path.Combine(Root, "stubs/Backend/data"), "*", SearchOption.AllDirectories))
        {
            var to = Path.Combine(data, Path.GetRelativePath(Path.Combine(Root, "stubs/Backend/data"), f));
            Directory.CreateDirectory(Path.GetDirectoryName(to)!);
            File.Copy(f, to);
        }
        edit?.Invoke(data);

        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string host = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var args = new List<string> { "--urls", "http://" + host, "--data", data, "--test-endpoints" };
        if (login) args.Add("--login");
        if (testEndpoints) args.Add("--test-endpoints");
        var standIn = new StandIn(args.ToArray());
        await standIn._backend.StartAsync();

        // The program's data folder goes to the scratch folder; its settings to the stand-in.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Scratch, "data"));
        foreach (var (key, value) in JsonNode.Parse(File.ReadAllText(Path.Combine(Root, "launcher.config.json")))!.AsObject())
        {
            LauncherSettings.SetOverride(key, ((string)value!).Replace("127.0.0.1:5080", host));
            standIn._keys.Add(key);
        }
        return standIn;
    }

    /// <summary>Rewrites one JSON file of the data copy.</summary>
    public static void EditJson(string data, string file, Action<JsonNode> edit)
    {
        var node = JsonNode.Parse(File.ReadAllText(Path.Combine(data, file)))!;
        edit(node);
        File.WriteAllText(Path.Combine(data, file), node.ToJsonString());
    }

    /// <summary>Windows of type T opened since this stand-in started.</summary>
    public List<T> Opened<T>() where T : Window => OpenedWindows.Skip(_firstWindow).OfType<T>().ToList();

    /// <summary>App.ConfigureServices, as OnFrameworkInitializationCompleted calls it.</summary>
    public static IServiceProvider ConfigureServices()
    {
        Call("ConfigureServices");
        return App.ServiceProvider!;
    }

    /// <summary>The rest of OnFrameworkInitializationCompleted: splash, services, then StartupAsync in the background.</summary>
    public static void Start(IClassicDesktopStyleApplicationLifetime desktop)
    {
        var splash = new SplashScreenWindow { Opacity = 1 };
        splash.Show();
        desktop.MainWindow = splash;
        typeof(App).GetField("_splashScreen", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(App, splash);
        ConfigureServices();
        _ = Task.Run(() => (Task)Call("StartupAsync", desktop)!);
    }

    private static object? Call(string method, params object[] args) =>
        typeof(App).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(App, args);

    /// <summary>Polls <paramref name="done"/> on the UI thread, running its jobs and the render clock, for up to 60 s.</summary>
    public static async Task<bool> Until(Func<bool> done, int seconds = 60)
    {
        for (var end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; await Task.Delay(50))
        {
            Dispatcher.UIThread.RunJobs();
            AvaloniaHeadlessPlatform.ForceRenderTimerTick();
            if (done()) return true;
        }
        return done();
    }

    private static string FindRoot(string dir) =>
        File.Exists(Path.Combine(dir, "GameLauncher.sln")) ? dir : FindRoot(Path.GetDirectoryName(dir)!);

    /// <summary>LoadAndApply as the user sees it: each alert it opens is read (title, message), then accepted.</summary>
    public async Task<(bool Loaded, List<(string? Title, string? Message)> Alerts)> LoadAndApplyAsync(GameLauncher.Services.Configuration.ILauncherConfigurationService config)
    {
        var alerts = new List<(string?, string?)>();
        var load = GameLauncher.Models.Patcher.Manifest.LauncherManifestFunctions.LoadAndApply(config);
        await Until(() =>
        {
            foreach (var alert in Opened<GameLauncher.Views.Dialogs.LauncherAlertDialog>().Where(a => a.IsVisible))
            {
                alerts.Add((alert.FindControl<TextBlock>("TitleTextBlock")?.Text, alert.FindControl<TextBlock>("MessageTextBlock")?.Text));
                alert.Close();
            }
            return load.IsCompleted;
        });
        return (await load, alerts);
    }

    /// <summary>Stops the server, keeping the program pointed at it (as when the backend goes down).</summary>
    public Task StopServerAsync() => _backend.StopAsync();

    /// <summary>Starts the stopped server again on the same address and data copy (as when the backend is back).</summary>
    public async Task RestartServerAsync()
    {
        await _backend.DisposeAsync();
        _backend = Backend.Program.Create(_args);
        await _backend.StartAsync();
    }

    public async ValueTask DisposeAsync()
    {
        foreach (var key in _keys) LauncherSettings.SetOverride(key, null);
        Lifetime.SetValue(App, _lifetime);
        await _backend.StopAsync();
        await _backend.DisposeAsync();
    }
}
