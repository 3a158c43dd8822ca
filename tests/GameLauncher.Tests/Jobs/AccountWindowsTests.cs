using System.Reactive.Linq;
using System.Text.Json.Nodes;
using Avalonia.Headless.XUnit;
using GameLauncher.Localization;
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

/// <summary>Issue 14: the sign-in window's view model and the launcher settings, with the App's services, against the stand-in.</summary>
public class AccountWindowsTests
{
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
        var vm = (SignInWindowViewModel)new SignInWindow().DataContext!;

        async Task<string> Login(string email, string password)
        {
            vm.LoginEmail = email;
            vm.LoginPassword = password;
            await vm.LoginCommand.Execute();
            Assert.True(vm.IsLoginStatusVisible);
            return vm.LoginStatusMessage;
        }

        Assert.Equal(DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_EnterValidEmail), await Login("", "player-pass"));
        // A known e-mail with no password would draw the server's refusal if it were sent.
        Assert.Equal(DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_PasswordMinLength), await Login("player@example.test", ""));
        Assert.Equal("Invalid login credentials", await Login("player@example.test", "wrong-pass"));
    }

    [AvaloniaFact]
    public async Task LauncherSettings_SpeedLimitReachesThePatcherAndIsSaved_AndATakenUsernameIsNeverSent()
    {
        await using var backend = await StandIn.StartAsync(login: true, testEndpoints: true);
        var services = await LoadAsync(backend);
        var auth = services.GetRequiredService<ISupabaseAuthService>();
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
            Assert.Equal(2_500_000, GameLauncherCore.PatchParameters.MaxBandwidthBytesPerSecond);
            var saved = JsonNode.Parse(File.ReadAllText(Path.Combine(GameLauncher.Models.Utility.GetSettingsDirectory(), "settings.json")))!;
            Assert.Equal(2.5, (double)saved["MaxDownloadSpeedMBps"]!);

            Assert.True(await StandIn.Until(() => vm.CanChangeUsername));
            vm.StartEditUsernameCommand.Execute().Subscribe();
            vm.NewCustomUsername = "Tester_1";
            await vm.SaveUsernameCommand.Execute();
            Assert.Equal(DesktopLocalization.Get(DesktopLocalizationID.Desktop_Account_UsernameTaken), vm.UsernameErrorText);
            using var http = new HttpClient();
            var puts = await http.GetStringAsync(LauncherConfig.BACKEND_URL.Replace("/api/", "/test/received?kind=profile/username"));
            Assert.Empty(JsonNode.Parse(puts)!.AsArray());
        }
        finally
        {
            // The limit, the saved settings and the cached session are shared with the other tests.
            GameLauncherCore.PatchParameters.MaxBandwidthBytesPerSecond = 0;
            GameLauncher.Models.SettingsManager.Settings.MaxDownloadSpeedMBps = 0;
            GameLauncher.Models.SettingsManager.SaveSettings();
            await auth.ClearSessionAsync();
            window.Close();
        }
    }
}
