/*
 * Starts the whole program against a StandIn backend and checks the DLC manager (install, update,
 * uninstall, and a locked DLC that opens the redeem dialog), the key-redeem dialog for a guest and
 * for a signed-in player, and installing a mod through the mod.io bridge. StartAsync waits for the
 * main window showing app 1 and points the Production environment's InstallPath at a fresh temp
 * folder, so every file the tests check is written there. Tests that change the backend's data
 * capture its folder through the edit callback and rewrite JSON files in it while the program
 * runs. The program's next load then picks up the change.
 */
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using GameLauncher.Services.Mods;
using GameLauncher.Tests.Startup;
using GameLauncher.ViewModels.Auth;
using GameLauncher.ViewModels.Dialogs;
using GameLauncher.Views.Auth;
using GameLauncher.Views.Dialogs;
using GameLauncher.Views.Windows;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace GameLauncher.Tests.Jobs;

/// <summary>DLC manager, mods (mod.io) and key redeem, from the program's start against the stand-in.</summary>
public class DlcRedeemModTests
{
    /// <summary>Starts the program and returns its main window with Star Hopper, installed (as located) in a fresh folder.</summary>
    private static async Task<(MainWindow Main, string Game)> StartAsync(ClassicDesktopStyleApplicationLifetime desktop)
    {
        StandIn.Start(desktop);
        Assert.True(await StandIn.Until(() => desktop.MainWindow is MainWindow { IsVisible: true, CurrentApp.App.Id: 1 }, 120));
        var main = (MainWindow)desktop.MainWindow!;
        // A new temp folder for each start, so files left by earlier runs never count as
        // installed.
        string game = Directory.CreateTempSubdirectory("job12-game").FullName;
        // Only Production gets the folder; all later file checks build their paths from it.
        main.CurrentApp!.App.Environments.First(e => e.Name == "Production").InstallPath = game;
        return (main, game);
    }

    private static void Press(Button button) => button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    [AvaloniaFact]
    public async Task DlcManager_TogglesTheFreeDlcInUpdatesAndOut_AndThePaidOneStaysLockedAndOpensRedeem()
    {
        string data = "";
        // The edit callback is used only to capture the backend's data folder, which the test
        // later rewrites.
        await using var backend = await StandIn.StartAsync(edit: d => data = d);
        using var desktop = new ClassicDesktopStyleApplicationLifetime();
        var (main, game) = await StartAsync(desktop);
        var window = new DlcManagerWindow(main.CurrentApp!);
        window.Show(main);
        Assert.True(await StandIn.Until(() => window.ViewModel.DlcItems.Count == 2));
        var items = window.ViewModel.DlcItems;
        // Finds the ToggleSwitch inside the item container at index i, so toggling goes through
        // the view's bindings as a click would.
        ToggleSwitch Toggle(int i) => window.FindControl<ItemsControl>("DlcItemsControl")!.ContainerFromIndex(i)!
            .GetVisualDescendants().OfType<ToggleSwitch>().First();
        // Waits for any visible confirm dialog, then clicks its Yes or No button by name.
        async Task Answer(bool yes)
        {
            Assert.True(await StandIn.Until(() => backend.Opened<LauncherConfirmDialog>().Any(d => d.IsVisible)));
            Press(backend.Opened<LauncherConfirmDialog>().First(d => d.IsVisible).FindControl<Button>(yes ? "YesButton" : "NoButton")!);
        }
        string skins = Path.Combine(game, "DLC/NebulaSkins/data/skins.txt");

        Toggle(0).IsChecked = true;
        await Answer(true);
        Assert.True(await StandIn.Until(() => items[0] is { IsInstalled: true, IsDownloading: false }));
        // The text of skins.txt tells which build is installed.
        Assert.Equal("Nebula Skins 1.0.0", File.ReadAllText(skins).Trim());

        // The stand-in publishes DLC build 112 for Production; the reopened manager offers and applies it.
        File.WriteAllText(Path.Combine(data, "users/local-dev/Apps/1/Dlcs/1001/dlc.json"),
            File.ReadAllText(Path.Combine(data, "users/local-dev/Apps/1/Dlcs/1001/dlc.json")).Replace("\"11\": 111", "\"11\": 112"));
        // Reloading reads the edited dlc.json, whose entry for environment 11 now names build 112.
        await window.ViewModel.LoadDlcAsync();
        Assert.True(items[0].HasUpdate);
        // The update is started but not awaited, because it waits on the confirm dialog that
        // Answer clicks next.
        var update = window.ViewModel.UpdateDlcCommand.Execute(items[0]).ToTask();
        await Answer(true);
        await update;
        Assert.Equal("Nebula Skins (beta) 1.1.0", File.ReadAllText(skins).Trim());

        // Waits for the switch to show the installed state again after the update; setting false
        // before then might not count as a change.
        Assert.True(await StandIn.Until(() => Toggle(0).IsChecked == true));
        Toggle(0).IsChecked = false;
        await Answer(true);
        Assert.True(await StandIn.Until(() => !items[0].IsInstalled && !File.Exists(skins)));

        // Not owned: the switch goes back off, nothing is installed, the redeem dialog opens.
        Toggle(1).IsChecked = true;
        Assert.True(await StandIn.Until(() => backend.Opened<RedeemKeyDialog>().Any(d => d.IsVisible)));
        // The switch turns itself back off, and the item stays locked, disabled and not installed.
        Assert.True(await StandIn.Until(() => Toggle(1).IsChecked == false));
        Assert.True(items[1] is { IsLocked: true, IsEnabled: false, IsInstalled: false });
        Assert.False(Directory.Exists(Path.Combine(game, "DLC/DeepSpace")));
        backend.Opened<RedeemKeyDialog>().First(d => d.IsVisible).Close();
        window.Close();
    }

    [AvaloniaFact]
    public async Task RedeemDialog_AsksAGuestToSignIn_RefusesAnEmptyKey_AndShowsTheStandInsRefusal()
    {
        await using var backend = await StandIn.StartAsync(login: true);
        // Reset so the start below stops at the sign-in window.
        GameLauncher.Models.SettingsManager.Settings.AutoLogin = false; // an earlier test's "keep me logged in" would skip the sign-in window
        using var desktop = new ClassicDesktopStyleApplicationLifetime();
        StandIn.Start(desktop);
        Assert.True(await StandIn.Until(() => desktop.MainWindow is SignInWindow { IsVisible: true }, 120));

        // Created before anyone signs in: even with a key typed, it asks for sign-in and hides key
        // entry.
        var guest = new RedeemKeyDialogViewModel() { KeyInput = "ABCDE-12345" };
        Assert.True(guest.IsSignInRequired);
        Assert.False(guest.ShowKeyEntry);

        var signIn = (SignInWindowViewModel)desktop.MainWindow!.DataContext!;
        signIn.LoginEmail = "player@example.test";
        signIn.LoginPassword = "player-pass";
        // Fired without awaiting, and the wait below watches for the main window it opens.
        signIn.LoginCommand.Execute().Subscribe();
        Assert.True(await StandIn.Until(() => backend.Opened<MainWindow>().Any(w => w.IsVisible)));

        var vm = new RedeemKeyDialogViewModel(backend.Opened<MainWindow>().First().CurrentApp);
        Assert.True(vm.ShowKeyEntry);
        // The redeem command cannot run while the key is empty.
        Assert.False(await vm.RedeemCommand.CanExecute.FirstAsync());
        vm.KeyInput = "abcde-12345-fghij";
        // The backend refuses this key, and the view model shows the localized invalid-key
        // message, not the server's text.
        await vm.RedeemCommand.Execute();
        Assert.Equal(GameLauncher.Localization.DesktopLocalization.Get(GameLauncher.Localization.DesktopLocalizationID.Desktop_RedeemDialog_Error_Invalid), vm.ErrorMessage);
        Assert.False(vm.IsSuccess);
    }

    [AvaloniaFact]
    public async Task ModsTab_StartsASession_TheBridgeInstallsTheMod_AndTheNextSessionUpdatesIt()
    {
        string data = "";
        await using var backend = await StandIn.StartAsync(edit: d => data = d);
        using var desktop = new ClassicDesktopStyleApplicationLifetime();
        var (main, game) = await StartAsync(desktop);
        // The same service instance the Mods page and bridge use, so its StatusChanged events show
        // the install phases.
        var mods = GameLauncher.App.ServiceProvider!.GetRequiredService<IModInstallService>();
        var phases = new List<ModInstallPhase>();
        // Events may arrive on other threads, so the phase list is locked on every add and read.
        mods.StatusChanged += (_, e) => { lock (phases) phases.Add(e.Phase); };
        bool Saw(ModInstallPhase p) { lock (phases) return phases.Contains(p); }
        // Raises PointerPressed on the visible tab label with the given text, the way these tabs
        // are switched.
        void ClickTab(string text)
        {
            var tab = main.GetVisualDescendants().OfType<TextBlock>().First(t => t.Text == text && t.IsEffectivelyVisible);
            tab.RaiseEvent(new PointerPressedEventArgs(tab, new Pointer(Pointer.GetNextFreeId(), PointerType.Mouse, true), main, default, 0,
                new PointerPointProperties(RawInputModifiers.LeftMouseButton, PointerUpdateKind.LeftButtonPressed), KeyModifiers.None));
        }
        string folder = Path.Combine(game, "Mods/neon-ships-7001/neon-ships"), state = Path.Combine(game, "Mods/modio_state.json");

        ClickTab("Mods");
        // What the hub page sends through the WebView bridge when the player subscribes.
        mods.OnModioCall("notifySubscriptionChange", new JArray(7001, true));
        Assert.True(await StandIn.Until(() => Saw(ModInstallPhase.Completed)));
        Assert.True(File.Exists(Path.Combine(folder, "colors.txt")));
        // The state file records the installed file id, 70011 before the edit below.
        Assert.Equal(70011, JArray.Parse(File.ReadAllText(state))[0]!["ModfileId"]!.Value<long>());

        // The stand-in publishes a newer file; the next visit to the tab installs it without the page.
        StandIn.EditJson(data, "modio/5001/mods/7001/mod.json", m => { m["modfile_id"] = 70012; m["version"] = "1.1.0"; });
        File.WriteAllText(Path.Combine(data, "modio/5001/mods/7001/files/neon-ships/trails.txt"), "neon trails");
        // Leaving the tab and coming back makes the program check for updates again.
        ClickTab("Home");
        ClickTab("Mods");
        // An Updating phase, the new file on disk and the new id in the state file together show
        // that the second file was installed.
        Assert.True(await StandIn.Until(() => Saw(ModInstallPhase.Updating) && File.Exists(Path.Combine(folder, "trails.txt"))
            && File.ReadAllText(state).Contains("70012")));
        ClickTab("Home"); // the navigation service outlives this window: later starts expect the home page
    }
}
