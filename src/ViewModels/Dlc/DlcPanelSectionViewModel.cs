/*
 * Holds the DLC list for one app. LoadAsync stores the app id and the given DLC service, fetches
 * the manifest, and wraps each entry in a DlcInfo whose ownership comes from the entitlement
 * service. It adds the same instances, in the same order, to both collections, then sets HasDlc
 * and the count badge. Clear empties everything and forgets the app id, which the interaction-URL
 * command passes along when opening a link.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using ReactiveUI;
using GameLauncher.Localization;
using GameLauncher.Models;
using GameLauncher.Models.Dlc;
using GameLauncher.Services.Dlc;

namespace GameLauncher.ViewModels.Dlc;
using App = global::GameLauncher.App;

public sealed class DlcPanelSectionViewModel : ReactiveObject
{
    private IDlcService? _dlcService;
    private bool _hasDlc;
    private string _dlcCountBadge = string.Empty;
    /// <summary>
    /// Set by LoadAsync and nulled by Clear; passed as appId when a DLC link is opened.
    /// </summary>
    private long? _appId;

    public ObservableCollection<DlcInfo> VisibleDlcItems { get; } = new();
    public ObservableCollection<DlcInfo> AllDlcItems { get; } = new();

    public bool HasDlc
    {
        get => _hasDlc;
        set => this.RaiseAndSetIfChanged(ref _hasDlc, value);
    }

    public string DlcCountBadge
    {
        get => _dlcCountBadge;
        set => this.RaiseAndSetIfChanged(ref _dlcCountBadge, value);
    }

    public ReactiveCommand<DlcInfo, System.Reactive.Unit> OpenInteractionUrlCommand { get; }

    public DlcPanelSectionViewModel()
    {
        OpenInteractionUrlCommand = ReactiveCommand.Create<DlcInfo>(OnOpenInteractionUrl);
    }

    public async Task LoadAsync(long appId, IDlcService dlcService)
    {
        _dlcService = dlcService;
        _appId = appId;

        try
        {
            // The fetch happens before the collections are cleared. If it throws, the previous
            // items remain while HasDlc becomes false.
            var manifest = await _dlcService.GetDlcManifestAsync(appId);

            AllDlcItems.Clear();
            VisibleDlcItems.Clear();

            // Resolved again on each load. When no entitlement service is available, every item
            // gets IsOwned false.
            var entitlementService = App.ServiceProvider?.GetService(typeof(GameLauncher.Services.Licensing.IEntitlementService))
                as GameLauncher.Services.Licensing.IEntitlementService;

            foreach (var dlc in manifest)
            {
                var dlcInfo = new DlcInfo
                {
                    Dlc = dlc,
                    IsOwned = entitlementService != null && entitlementService.IsDlcOwned(dlc.Id)
                };
                AllDlcItems.Add(dlcInfo);
                VisibleDlcItems.Add(dlcInfo);
            }

            HasDlc = AllDlcItems.Count > 0;
            // Example: three manifest entries give "3", and an empty manifest gives "0". On an
            // exception, the badge keeps its old value.
            DlcCountBadge = AllDlcItems.Count.ToString();
        }
        catch (Exception ex)
        {
            App.LogErrorToFile($"[DlcPanelSectionViewModel] LoadAsync error: {ex.Message}");
            HasDlc = false;
        }
    }

    public void Clear()
    {
        AllDlcItems.Clear();
        VisibleDlcItems.Clear();
        HasDlc = false;
        DlcCountBadge = string.Empty;
        _appId = null;
    }

    private void OnOpenInteractionUrl(DlcInfo dlcInfo)
    {
        // Items without an interaction URL are ignored.
        if (!dlcInfo.HasInteractionUrl) return;

        try
        {
            Utility.OpenURL(dlcInfo.Dlc.InteractionUrl,
                "link-dlc",
                elementId: $"dlc-{dlcInfo.Dlc.Id}",
                dlcInfo.Dlc.Title,
                appId: _appId);
        }
        catch (Exception ex)
        {
            // A failure to open the link is logged and swallowed, so the command does not fault.
            App.LogErrorToFile($"[DlcPanelSectionVM] Failed to open interaction URL: {ex.Message}");
        }
    }
}
