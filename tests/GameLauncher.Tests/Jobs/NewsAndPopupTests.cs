/*
 * StandInFixture starts the Backend program in-process on a free loopback port and points
 * XDG_DATA_HOME at a scratch folder. Its Apply sets the LauncherSettings overrides that the
 * launcher's services read, and DisposeAsync undoes all of these. NewsAndPopupTests takes it as a
 * class fixture, calls Apply in its constructor, and checks news fetching, the slideshow, the
 * article page and the popup flow from fetch to scheduling to dialog against that backend. UI work
 * runs through Ui.Dispatch on the assembly's single headless session.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using GameLauncher.API.Models.AppModel;
using GameLauncher.Localization;
using GameLauncher.Models.App;
using GameLauncher.Models.LauncherPopup;
using GameLauncher.Models.Patcher;
using GameLauncher.Services.LauncherPopup;
using GameLauncher.Services.News;
using GameLauncher.ViewModels.Dialogs.LauncherPopupDialog;
using GameLauncher.ViewModels.News;
using GameLauncher.Views.Dialogs;
using GameLauncher.Views.News;
using Microsoft.Extensions.Logging.Abstractions;

namespace GameLauncher.Tests.Jobs;

/// <summary>
/// The backend stand-in (stubs/Backend) in-process on a free loopback port, the launcher's settings
/// pointed at it and a scratch data folder; one headless Avalonia session (the launcher's App) for UI work.
/// </summary>
public sealed class StandInFixture : IAsyncLifetime
{
    private Microsoft.AspNetCore.Builder.WebApplication? _app;
    /// <summary>
    /// Read when the fixture is constructed, so DisposeAsync can put back the caller's value.
    /// </summary>
    private readonly string? _oldData = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
    /// <summary>
    /// A GUID in "N" format (32 hex digits, no hyphens) makes a separate folder for each fixture
    /// instance.
    /// </summary>
    private readonly string _scratch = Path.Combine(Path.GetTempPath(), "gl-jobs-" + Guid.NewGuid().ToString("N"));
    public string Url { get; private set; } = "";
    // The assembly's one headless session (HeadlessApp): a second session would run a second UI thread beside it.
    public static readonly HeadlessUnitTestSession Ui = HeadlessUnitTestSession.GetOrStartForAssembly(typeof(StandInFixture).Assembly);

    public async Task InitializeAsync()
    {
        // Port 0 lets the operating system choose a free port; the listener is stopped once the
        // port is read, so the backend can bind it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
        probe.Stop();
        // The backend reads its data from the data folder copied beside the test assembly.
        _app = Backend.Program.Create(["--urls", Url, "--data", Path.Combine(AppContext.BaseDirectory, "data")]);
        await _app.StartAsync();
        // From here on the launcher's data folder resolves under the scratch folder, which
        // DisposeAsync deletes.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _scratch);
    }

    /// <summary>Called by each test first, since other tests move the same process-wide settings.</summary>
    public void Apply()
    {
        // The "/api/" suffix matters: other code builds addresses by replacing that segment.
        LauncherSettings.SetOverride("BackendUrl", Url + "/api/");
        LauncherSettings.SetOverride("ClientId", "local-client-1001");
        LauncherSettings.SetOverride("LauncherId", "1001");
        LauncherSettings.SetOverride("UseNewsManifest", "true");
        // The slideshow test relies on this short interval to see exactly one step within 1.5 s.
        LauncherSettings.SetOverride("SlideShowInterval", "1");
    }

    public async Task DisposeAsync()
    {
        // Resets the same five keys that Apply sets.
        foreach (var key in new[] { "BackendUrl", "ClientId", "LauncherId", "UseNewsManifest", "SlideShowInterval" })
            LauncherSettings.SetOverride(key, null);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _oldData);
        if (_app != null) await _app.DisposeAsync();
        // A failed delete is ignored so cleanup does not fail the run.
        try { Directory.Delete(_scratch, true); } catch { }
    }
}

public class NewsAndPopupTests : IClassFixture<StandInFixture>
{
    private readonly StandInFixture _f;
    /// <summary>
    /// A new test class instance is made for each test, so Apply runs before every test.
    /// </summary>
    public NewsAndPopupTests(StandInFixture f) { _f = f; f.Apply(); }

    private static AppInfo StarHopper => new() { App = new AppDto { Id = 1, Title = "Star Hopper" } };
    private static AppEnvironmentDto Env(long id) => new() { Id = id, Name = "Production" };

    [Fact]
    public async Task News_FillTheSlideshow_WithImages_AndItPlaysPausesAndMovesOn()
    {
        // Runs on the headless UI thread; Dispatch needs a result value, hence the return true.
        await StandInFixture.Ui.Dispatch(async () =>
        {
            var service = new NewsService(NullLogger<NewsService>.Instance);
            var slideshow = new NewsSlideshowViewModel(service, NullLogger<NewsSlideshowViewModel>.Instance);
            var content = await service.FetchNewsAsync(StarHopper, Env(11), DesktopLocalization.CurrentLanguage);
            // The slideshow was built on the same service; the 100 ms gives it time to fill from
            // this fetch before it is checked.
            await Task.Delay(100);

            // The third story has no body and no image and still shows.
            Assert.Equal(["Star Hopper launches", "Mods are here", "Server maintenance"], slideshow.MainNewsElements.Select(n => n.Title));
            Assert.Equal("Star Hopper launches", slideshow.News_Title);
            Assert.Equal("Servers restart on Sunday at 06:00 UTC.", content.Alerts.Single().Message);
            using var http = new HttpClient();
            foreach (var url in new[] { content.News[0].ImageURL, content.SubNews[0].ImageURL })
                Assert.Equal(0x89, (await http.GetByteArrayAsync(url))[0]);   // PNG

            // About 1.5 s of playing must move the index from 0 to 1, and the same time paused
            // must leave it at 1.
            slideshow.PlaySlideshow();
            await Task.Delay(1500);
            Assert.Equal(1, slideshow.CurrentNewsIndex);
            slideshow.PauseSlideshow();
            await Task.Delay(1500);
            Assert.Equal(1, slideshow.CurrentNewsIndex);
            return true;
        }, CancellationToken.None);
    }

    [Fact]
    public async Task News_FollowTheEnvironmentAndTheLaunchersLanguage()
    {
        var service = new NewsService(NullLogger<NewsService>.Instance);
        // Environment 21 gets its own news list, so its first title differs from environment 11's.
        Assert.Equal("Block Puzzle 1.0", (await service.FetchNewsAsync(StarHopper, Env(21), "en_US")).News[0].Title);
        // The launcher language is switched for this block; the finally restores en_US and calls
        // Apply again, since the block overrides BackendUrl.
        DesktopLocalization.Initialize("fr_FR");
        try
        {
            Assert.Equal("Star Hopper est sorti", (await service.FetchNewsAsync(StarHopper, Env(11), "fr_FR")).News[0].Title);
            Assert.Equal("Star Hopper launches", (await service.FetchNewsAsync(StarHopper, Env(11), "en_US")).News[0].Title);
            // With the backend gone, the cached news answers in the language asked for, not in the last one fetched.
            LauncherSettings.SetOverride("BackendUrl", $"http://127.0.0.1:{SignInAndSettingsTests.FreePort()}/api/");
            Assert.Equal("Star Hopper est sorti", (await service.FetchNewsAsync(StarHopper, Env(11), "fr_FR")).News[0].Title);
        }
        finally { DesktopLocalization.Initialize("en_US"); _f.Apply(); }
    }

    [Fact]
    public async Task ArticlePage_ShowsTheMarkdown_AndViewsAndLikesComeBackFromTheStandIn()
    {
        var service = new NewsService(NullLogger<NewsService>.Instance);
        var story = (await service.FetchNewsAsync(StarHopper, Env(11), "en_US")).News[0];
        await StandInFixture.Ui.Dispatch(() =>
        {
            var page = new NewsDetailControl();
            // Loading the story fills the markdown viewer; liking it goes through the page's view
            // model.
            page.LoadNews(story);
            Assert.Contains("Hop between **stars**", page.MarkdownViewer.MarkdownContent);
            page.ViewModel.ToggleLike();
            return true;
        }, CancellationToken.None);

        using var http = new HttpClient();
        JsonNode? stats = null;
        // Polls the backend's analytics up to 50 times, 100 ms apart, until the story shows
        // exactly 1 like and 1 view, counted from this page's load and like.
        for (int i = 0; i < 50 && !((int?)stats?["result"]?["totalLikes"] == 1 && (int?)stats?["result"]?["totalViews"] == 1); i++)
        {
            await Task.Delay(100);
            stats = JsonNode.Parse(await http.GetStringAsync($"{_f.Url}/api/news/analytics/{story.NewsId}/analytics"));
        }
        // A fresh fetch must carry the same counts back on the story: 1 view and 1 like.
        var again = (await service.FetchNewsAsync(StarHopper, Env(11), "en_US")).News[0];
        Assert.Equal((1, 1), (again.ViewsCount, again.LikesCount));
    }

    [Fact]
    public async Task Popup_FromTheManifest_ShowsOnce_AndItsButtonDoesItsAction()
    {
        // Exactly one popup must be active for this launcher, language and client.
        var popup = Assert.Single(await new LauncherPopupService(NullLogger<LauncherPopupService>.Instance)
            .FetchActivePopupsAsync(LauncherConfig.LAUNCHER_ID, "en_US", LauncherConfig.CLIENT_ID));
        var scheduling = new LauncherPopupSchedulingService(NullLogger<LauncherPopupSchedulingService>.Instance);
        // Loads the saved scheduling state before asking whether the popup may show.
        await scheduling.LoadAsync();
        Assert.True(scheduling.ShouldShowPopup(popup));

        var navigation = new LauncherNavigationService(NullLogger<LauncherNavigationService>.Instance);
        LauncherPopupNavigationRequest? asked = null;
        navigation.NavigationRequested += (_, r) => asked = r;
        var errors = new List<Exception>();
        // The dispatched work returns whether the dialog closed within 5 s.
        bool closed = await StandInFixture.Ui.Dispatch(async () =>
        {
            var owner = new Window { Width = 800, Height = 450 };
            owner.Show();
            var vm = new LauncherPopupDialogViewModel(popup, scheduling, NullLogger<LauncherPopupDialogViewModel>.Instance, navigation);
            var dialog = new LauncherPopupDialog(vm, owner);
            var gone = new TaskCompletionSource();
            dialog.Closed += (_, _) => gone.TrySetResult();
            dialog.Show();
            // Errors are gathered from both ThrownExceptions and the subscription's error path, so
            // either way of failing leaves errors non-empty.
            vm.ButtonClickCommand.ThrownExceptions.Subscribe(errors.Add);
            vm.ButtonClickCommand.Execute().Subscribe(_ => { }, errors.Add);
            // WhenAny returns the first task to finish; done is true only if Closed fired before
            // the 5000 ms delay ran out.
            bool done = await Task.WhenAny(gone.Task, Task.Delay(5000)) == gone.Task;
            owner.Close();
            return done;
        }, CancellationToken.None);

        Assert.Empty(errors);
        Assert.True(closed);
        // The button's action reaches the navigation service's event as NAVIGATE_NEWS.
        Assert.Equal(PopupButtonAction.NAVIGATE_NEWS, asked?.Action);
        // ONCE: the state file now keeps it from showing again.
        var next = new LauncherPopupSchedulingService(NullLogger<LauncherPopupSchedulingService>.Instance);
        // A new instance reading the saved state proves the once-only rule was written to disk,
        // not just held in memory.
        await next.LoadAsync();
        Assert.False(next.ShouldShowPopup(popup));
    }
}
