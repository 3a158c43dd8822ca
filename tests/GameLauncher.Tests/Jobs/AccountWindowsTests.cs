/*
 * Covers the sign-in window's view model, password recovery, a sign-out and sign-in cycle through
 * the logo menu, and the launcher settings window. Each test starts its own StandIn backend and
 * disposes of it with await using. LoadAsync builds the App's services and applies the backend's
 * launcher configuration; the view models only reach the backend once that has happened. Several
 * tests change process-wide state: the bandwidth limit, saved settings, the cached session, the
 * window resolution and the navigation page. They put it back in finally blocks or by navigating
 * home, so later tests start from the same state.
 */
using System.Reactive.Linq;
using System.Text.Json.Nodes;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using GameLauncher.Localization;
using GameLauncher.Models;
using GameLauncher.Models.Window;
using GameLauncher.Models.Patcher;
using GameLauncher.Models.Patcher.Manifest;
using GameLauncher.Services.Auth;
using GameLauncher.Services.Configuration;
using GameLauncher.Services.Session;
using GameLauncher.Tests.Startup;
using GameLauncher.ViewModels.Auth;
using GameLauncher.ViewModels.Windows;
using GameLauncher.Views;
using GameLauncher.Views.Auth;
using Microsoft.Extensions.DependencyInjection;

namespace GameLauncher.Tests.Jobs;

/// <summary>The sign-in window's view model and the launcher settings, with the App's services, against the stand-in.</summary>
public class AccountWindowsTests
{
    /// <summary>A left click on a menu item, as the pointer sends it (the menus act on PointerPressed).</summary>
    private static void Press(Control item) => item.RaiseEvent(new PointerPressedEventArgs(item, new Pointer(Pointer.GetNextFreeId(), PointerType.Mouse, true),
        item, default, 0, new PointerPointProperties(RawInputModifiers.LeftMouseButton, PointerUpdateKind.LeftButtonPressed), KeyModifiers.None));

    /// <summary>
    /// Builds the service provider through StandIn.ConfigureServices, then loads and applies the
    /// backend's configuration. The Loaded flag must be true, so a backend that cannot serve its
    /// configuration fails the test here rather than at a later step.
    /// </summary>
    private static async Task<IServiceProvider> LoadAsync(StandIn backend)
    {
        var services = StandIn.ConfigureServices();
        Assert.True((await backend.LoadAndApplyAsync(services.GetRequiredService<ILauncherConfigurationService>())).Loaded);
        return services;
    }

    [AvaloniaFact]
    public async Task SignInViewModel_RefusesEmptyFieldsBeforeSending_AndShowsTheServerMessageForAWrongPassword()
    {
        await using var backend = await StandIn.StartAsync(login: true);
        await LoadAsync(backend);
        // The window constructor sets its own DataContext, so the view model is wired exactly as
        // the app wires it.
        var vm = (SignInWindowViewModel)new SignInWindow().DataContext!;

        // Sets both fields, runs the command and requires the status line to be visible. Every
        // case, refused locally or by the server, must therefore show some message.
        async Task<string> Login(string email, string password)
        {
            vm.LoginEmail = email;
            vm.LoginPassword = password;
            await vm.LoginCommand.Execute();
            Assert.True(vm.IsLoginStatusVisible);
            return vm.LoginStatusMessage;
        }

        // The expected texts come from the localization table, so these checks hold in whatever
        // language is active.
        Assert.Equal(DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_EnterValidEmail), await Login("", "player-pass"));
        // A known e-mail with no password would draw the server's refusal if it were sent.
        Assert.Equal(DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_PasswordMinLength), await Login("player@example.test", ""));
        // A wrong password does reach the server, and the server's own text is shown unchanged
        // rather than a localized one.
        Assert.Equal("Invalid login credentials", await Login("player@example.test", "wrong-pass"));
    }

    [AvaloniaFact]
    public async Task PasswordRecovery_AWrongCodeShowsTheServersRefusalAtTheCodeStep()
    {
        await using var backend = await StandIn.StartAsync(login: true);
        await LoadAsync(backend);
        var vm = (SignInWindowViewModel)new SignInWindow().DataContext!;
        vm.ForgotPasswordEmail = "player@example.test";
        // Sending a code must switch to the code input; only then does VerifyRecoveryCode apply.
        await vm.SendRecoveryCodeCommand.Execute();
        Assert.True(vm.ShowRecoveryCodeInput);

        vm.RecoveryCode = "WRONG1"; // never the six digits the stand-in made
        await vm.VerifyRecoveryCodeCommand.Execute();

        // A refused code keeps the code step on screen and never shows the new-password fields.
        Assert.True(vm.ShowRecoveryCodeInput && !vm.ShowPasswordFields);
        Assert.True(vm.IsRecoveryStatusVisible);
        Assert.Equal("Token has expired or is invalid", vm.RecoveryStatusMessage);
    }

    [AvaloniaFact]
    public async Task SignOutAndSignInAgain_TheNewMainWindowNavigatesToLibraryAndDownloadsAndBackHome_WithItsNews()
    {
        await using var backend = await StandIn.StartAsync(login: true);
        using var desktop = new ClassicDesktopStyleApplicationLifetime();
        StandIn.Lifetime.SetValue(StandIn.App, desktop); // the logo menu and the sign-in window swap the desktop's main window
        StandIn.Start(desktop);
        // Waits for a visible sign-in window as the desktop's main window and signs in with the
        // backend's account. It then waits until the main window is visible with an app selected,
        // a visible alert and a playing news slideshow, the point at which startup has finished.
        async Task<MainWindow> SignIn()
        {
            Assert.True(await StandIn.Until(() => desktop.MainWindow is SignInWindow { IsVisible: true }));
            var vm = (SignInWindowViewModel)desktop.MainWindow!.DataContext!;
            vm.LoginEmail = "player@example.test";
            vm.LoginPassword = "player-pass";
            await vm.LoginCommand.Execute();
            Assert.True(await StandIn.Until(() => desktop.MainWindow is MainWindow { IsVisible: true } m && m.CurrentApp != null
                && m.AlertNotification?.ViewModel?.IsVisible == true && m.NewsSlideshow?.ViewModel?.IsSlideshowPlaying == true));
            return (MainWindow)desktop.MainWindow!;
        }
        var first = await SignIn();
        try
        {
            // Log out from the logo menu: the sign-in window replaces the main window; signing in again opens a new one.
            typeof(GameLauncher.Views.Navigation.LogoDropdownMenuControl).GetMethod("MenuItem_Logout_Click", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!
                .Invoke(first.TopNavigation.LogoDropdownMenu, [null, new RoutedEventArgs()]);
            // The helper waits for the sign-in window again, so this step only passes if the
            // logout really replaced the main window.
            var main = await SignIn();
            // A new MainWindow instance, not the first one shown again.
            Assert.NotSame(first, main);

            // NavigationService.Instance is shared across tests, which is why the last step
            // returns to PatchAndNews.
            var navigation = GameLauncher.Services.Navigation.NavigationService.Instance;
            navigation.NavigateTo(GameLauncher.Services.Navigation.NavigationPage.GameLibrary);
            Assert.True(main.ViewModel.GameLibraryContentVisible && !main.ViewModel.PatchAndNewsContentVisible);
            navigation.NavigateTo(GameLauncher.Services.Navigation.NavigationPage.Downloads);
            // The downloads page hides the left panel; going back to PatchAndNews shows it again.
            Assert.True(main.ViewModel.DownloadsPageContentVisible && main.LeftPanelVM!.IsVisible == false);
            navigation.NavigateTo(GameLauncher.Services.Navigation.NavigationPage.PatchAndNews);
            Assert.True(main.ViewModel.PatchAndNewsContentVisible && main.LeftPanelVM!.IsVisible);
        }
        finally
        {
            // No session kept for the next start.
            await GameLauncher.App.ServiceProvider!.GetRequiredService<ISupabaseAuthService>().ClearSessionAsync();
        }
    }

    [AvaloniaFact]
    public async Task LauncherSettings_SpeedLimitReachesThePatcherAndIsSaved_AndATakenUsernameIsNeverSent()
    {
        // testEndpoints: true is needed for the query of received requests further down.
        await using var backend = await StandIn.StartAsync(login: true, testEndpoints: true);
        var services = await LoadAsync(backend);
        var auth = services.GetRequiredService<ISupabaseAuthService>();
        // Signs in straight through the auth service and puts the user and session into the
        // session service. The settings window then opens as a signed-in user without going
        // through the sign-in window.
        await auth.InitializeAsync(LauncherManifestFunctions.SupabaseUrl, LauncherManifestFunctions.SupabaseAnonKey);
        Assert.True((await auth.SignInWithEmailAsync("player@example.test", "player-pass")).IsSuccess);
        services.GetRequiredService<IUserSessionService>().SetSession(auth.CurrentUser, auth.CurrentSession);

        var window = new LauncherSettingsWindow();
        window.Show();
        var vm = (LauncherSettingsWindowViewModel)window.DataContext!;
        try
        {
            vm.EnableSpeedLimit = true;
            vm.DownloadSpeedLimit = "2.5";
            await vm.ApplySpeedLimitCommand.Execute();
            // The 2.5 typed in megabytes per second becomes 2.5 × 1,000,000 = 2,500,000 bytes per
            // second, decimal rather than 1,048,576-based.
            Assert.Equal(2_500_000, GameLauncherCore.PatchParameters.MaxBandwidthBytesPerSecond);
            // Reads settings.json from disk, so the check proves the limit was saved and not only
            // set in memory.
            var saved = JsonNode.Parse(File.ReadAllText(Path.Combine(GameLauncher.Models.Utility.GetSettingsDirectory(), "settings.json")))!;
            Assert.Equal(2.5, (double)saved["MaxDownloadSpeedMBps"]!);

            // The username editor works only once CanChangeUsername turns true, and the wait
            // avoids racing the window's own loading.
            Assert.True(await StandIn.Until(() => vm.CanChangeUsername));
            // Subscribe fires the command without waiting for it to finish.
            vm.StartEditUsernameCommand.Execute().Subscribe();
            vm.NewCustomUsername = "Tester_1";
            await vm.SaveUsernameCommand.Execute();
            // The backend reports this name as taken, and the localized taken message must appear.
            Assert.Equal(DesktopLocalization.Get(DesktopLocalizationID.Desktop_Account_UsernameTaken), vm.UsernameErrorText);
            using var http = new HttpClient();
            // Asks the backend for the requests it received of kind profile/username, swapping
            // /api/ in BACKEND_URL for the test path. An empty list shows that the availability
            // check stopped the change before any username request was sent.
            var puts = await http.GetStringAsync(LauncherConfig.BACKEND_URL.Replace("/api/", "/test/received?kind=profile/username"));
            Assert.Empty(JsonNode.Parse(puts)!.AsArray());
        }
        finally
        {
            // The limit, the saved settings and the cached session are shared with the other tests.
            GameLauncherCore.PatchParameters.MaxBandwidthBytesPerSecond = 0;
            GameLauncher.Models.SettingsManager.Settings.MaxDownloadSpeedMBps = 0;
            // Saving the reset value rewrites settings.json, so the next start does not load the
            // 2.5 limit.
            GameLauncher.Models.SettingsManager.SaveSettings();
            await auth.ClearSessionAsync();
            window.Close();
        }
    }

    [AvaloniaFact]
    public async Task LauncherSettings_OpensFromThePlayButtonMenuAndFromTheAppSettingsDropdown()
    {
        // The app puts its settings menu on the play button.
        await using var backend = await StandIn.StartAsync(edit: d => StandIn.EditJson(d, "launchers/1001/manifest.json", m =>
        {
            // Every linked app's appSettingsButtonMode is set to Integrated in the served
            // manifest, which puts the settings menu on the play button.
            foreach (var link in m["linkedApps"]!.AsArray()) link!["app"]!["appearanceSettings"]!["appSettingsButtonMode"] = "Integrated";
        }));
        using var desktop = new ClassicDesktopStyleApplicationLifetime();
        var main = await EnvironmentAndLibraryTests.StartAsync(desktop);
        var play = main.LeftPanelContainer.PlayButtonControl;
        Assert.True(await StandIn.Until(() => play.IntegratedSettingsButton.IsEffectivelyVisible));

        play.IntegratedSettingsButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.True(play.IntegratedSettingsPopup.IsOpen);
        // Press raises PointerPressed because these menus act on it, not on Click.
        Press(play.Integrated_Option_LauncherSettings);
        Assert.True(await StandIn.Until(() => backend.Opened<LauncherSettingsWindow>().Count(w => w.IsVisible) == 1));
        // Choosing an option also closes the popup it came from.
        Assert.False(play.IntegratedSettingsPopup.IsOpen);
        // Closed first, so the next count of visible windows can again expect exactly one.
        backend.Opened<LauncherSettingsWindow>()[0].Close();

        var dropdown = main.LeftPanelContainer.AppSettingsDropdownControl;
        dropdown.OpenDropdown();
        Press(dropdown.Option_LauncherSettings);
        Assert.True(await StandIn.Until(() => backend.Opened<LauncherSettingsWindow>().Count(w => w.IsVisible) == 1));
        // Opened keeps closed windows too: two entries show that each menu opened its own window.
        Assert.Equal(2, backend.Opened<LauncherSettingsWindow>().Count);
        backend.Opened<LauncherSettingsWindow>()[1].Close();
    }

    [AvaloniaFact]
    public async Task LauncherSettings_WindowSizeChosenResizesTheMainWindowAndIsSaved()
    {
        await using var backend = await StandIn.StartAsync();
        using var desktop = new ClassicDesktopStyleApplicationLifetime();
        var main = await EnvironmentAndLibraryTests.StartAsync(desktop);
        // The current resolution index is kept so the finally block can put it back.
        int before = SettingsManager.Settings.CurrentResolution;
        var window = new LauncherSettingsWindow();
        window.Show(main);
        try
        {
            Assert.Contains(window.ComboBox_WindowSize1280x720, window.ComboBox_WindowSize.Items.OfType<object>());
            Press(window.ComboBox_WindowSize1280x720);
            // Both the window and its view model must report the new size.
            Assert.Equal((1280, 720), (main.Width, main.Height));
            Assert.Equal((1280, 720), (main.ViewModel.Width, main.ViewModel.Height));
            var saved = JsonNode.Parse(File.ReadAllText(Path.Combine(GameLauncher.Models.Utility.GetSettingsDirectory(), "settings.json")))!;
            // The size is stored as an index into the resolution list, not as a width and height.
            Assert.Equal(4, (int)saved["CurrentResolution"]!);
        }
        finally
        {
            window.Close();
            // The size is reset on the main window first, then the stored index is reset and
            // saved.
            WindowResolution.SetResolutionByIndex(before);
            SettingsManager.Settings.CurrentResolution = before;
            SettingsManager.SaveSettings();
        }
    }

    [AvaloniaFact]
    public async Task LauncherSettings_ShowsTheManifestsTermsAndPrivacy_AndItsLinksOpenTheirTabs()
    {
        await using var backend = await StandIn.StartAsync();
        await LoadAsync(backend);
        var window = new LauncherSettingsWindow();
        window.Show();
        var vm = (LauncherSettingsWindowViewModel)window.DataContext!;
        try
        {
            // Both tabs are shown for the texts that come from the manifest.
            Assert.True(window.tabTermsOfService.IsVisible && window.tabPrivacyPolicy.IsVisible);
            await vm.OpenPrivacyPolicyCommand.Execute();
            Assert.True(await StandIn.Until(() => window.tabPrivacyPolicy.IsSelected));
            // The viewer holds the manifest's markdown text after the command selects the tab.
            Assert.Contains("keeps what you send in memory", window.PrivacyPolicyMarkdownViewer.MarkdownContent);
            await vm.OpenTermsOfServiceCommand.Execute();
            Assert.True(await StandIn.Until(() => window.tabTermsOfService.IsSelected));
            Assert.Contains("For local testing.", window.TermsOfServiceMarkdownViewer.MarkdownContent);
        }
        finally
        {
            window.Close();
        }
    }
}
