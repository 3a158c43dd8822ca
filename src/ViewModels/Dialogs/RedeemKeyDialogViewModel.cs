/*
 * Drives a dialog where a signed-in, non-guest user types a product key and redeems it through an
 * entitlement service resolved from App.ServiceProvider. The key is uppercased as it is typed, and
 * the redeem command is enabled only while the key is non-blank and no request is running.
 * RedeemAsync marks the dialog busy, clears any old error and awaits the service. On success it
 * builds a localized success message and sets IsSuccess; on failure it maps the returned error
 * code to localized text, and any exception becomes the network error. Setters raise notifications
 * for the computed properties that depend on them, and closing reports IsSuccess through
 * CloseRequested.
 */
using System;
using GameLauncher.Localization;
using GameLauncher.Models;
using GameLauncher.Models.App;
using GameLauncher.Services.Licensing;
using GameLauncher.Services.Session;
using ReactiveUI;

namespace GameLauncher.ViewModels.Dialogs;
using App = global::GameLauncher.App;

public sealed class RedeemKeyDialogViewModel : ReactiveObject
{
    /// <summary>
    /// These stay null when App.ServiceProvider is null or has no registration. In that case
    /// IsSignInRequired is true and RedeemAsync returns without doing anything.
    /// </summary>
    private readonly IEntitlementService? _entitlementService;
    private readonly IUserSessionService? _sessionService;
    private readonly AppInfo? _appInfo;

    /// <summary>
    /// The argument is IsSuccess at the moment CancelCommand runs, so it is true once a key has
    /// been redeemed.
    /// </summary>
    public event EventHandler<bool>? CloseRequested;

    private string _keyInput = string.Empty;
    public string KeyInput
    {
        get => _keyInput;
        // Null becomes empty, and the text is uppercased with the invariant culture before
        // comparing and storing. For example, "ab12-cd" is stored as "AB12-CD", and canRedeem
        // observes this normalized value.
        set => this.RaiseAndSetIfChanged(ref _keyInput, (value ?? string.Empty).ToUpperInvariant());
    }

    private bool _isBusy;
    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            this.RaiseAndSetIfChanged(ref _isBusy, value);
            // RedeemButtonText is computed from IsBusy, so bound text only refreshes because of
            // this explicit notification.
            this.RaisePropertyChanged(nameof(RedeemButtonText));
        }
    }

    private string? _errorMessage;
    public string? ErrorMessage
    {
        get => _errorMessage;
        set
        {
            this.RaiseAndSetIfChanged(ref _errorMessage, value);
            // HasError is derived from ErrorMessage and needs its own notification.
            this.RaisePropertyChanged(nameof(HasError));
        }
    }

    private bool _isSuccess;
    public bool IsSuccess
    {
        get => _isSuccess;
        set
        {
            this.RaiseAndSetIfChanged(ref _isSuccess, value);
            // ShowKeyEntry and CancelButtonText both derive from IsSuccess, so both are notified.
            this.RaisePropertyChanged(nameof(ShowKeyEntry));
            this.RaisePropertyChanged(nameof(CancelButtonText));
        }
    }

    private string _successMessage = string.Empty;
    public string SuccessMessage
    {
        get => _successMessage;
        set => this.RaiseAndSetIfChanged(ref _successMessage, value);
    }

    /// <summary>
    /// Any one condition is enough: no session service, not authenticated, a guest, or no current
    /// session. The value is recomputed on each read.
    /// </summary>
    public bool IsSignInRequired =>
        _sessionService is null ||
        !_sessionService.IsAuthenticated ||
        _sessionService.IsGuest ||
        _sessionService.CurrentSession is null;

    public bool ShowKeyEntry => !IsSignInRequired && !IsSuccess;

    public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

    /// <summary>
    /// Requires the enable flag to be exactly true and a non-blank URL. Any null along the chain
    /// gives false.
    /// </summary>
    public bool HasStoreUrl =>
        _appInfo?.App?.URLSettings?.EnableStoreUrl == true &&
        !string.IsNullOrWhiteSpace(_appInfo?.App?.URLSettings?.StoreUrl);

    public string TargetTitle => _appInfo?.App?.Title ?? string.Empty;
    public bool HasTargetTitle => !string.IsNullOrEmpty(TargetTitle);

    /// <summary>
    /// After a successful redeem, the cancel button shows the OK text instead.
    /// </summary>
    public string CancelButtonText => IsSuccess ? CloseText : CancelText;

    public string TitleText => DesktopLocalization.Get(DesktopLocalizationID.Desktop_RedeemDialog_Title);
    public string PromptText => DesktopLocalization.Get(DesktopLocalizationID.Desktop_RedeemDialog_Prompt);
    public string PlaceholderText => DesktopLocalization.Get(DesktopLocalizationID.Desktop_RedeemDialog_Placeholder);
    public string CancelText => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Cancel);
    public string CloseText => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_OK);
    public string SignInRequiredText => DesktopLocalization.Get(DesktopLocalizationID.Desktop_RedeemDialog_SignInRequired);
    public string VisitStoreText => DesktopLocalization.Get(DesktopLocalizationID.Desktop_AppLocked_VisitStore);
    public string RedeemButtonText => IsBusy
        ? DesktopLocalization.Get(DesktopLocalizationID.Desktop_RedeemDialog_Redeeming)
        : DesktopLocalization.Get(DesktopLocalizationID.Desktop_RedeemDialog_Redeem);

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> RedeemCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CancelCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> OpenStoreCommand { get; }

    /// <summary>
    /// With no app info, TargetTitle is empty and HasStoreUrl is false.
    /// </summary>
    public RedeemKeyDialogViewModel() : this(null) { }

    public RedeemKeyDialogViewModel(AppInfo? appInfo)
    {
        _appInfo = appInfo;
        var sp = App.ServiceProvider;
        if (sp is not null)
        {
            _entitlementService = sp.GetService(typeof(IEntitlementService)) as IEntitlementService;
            _sessionService = sp.GetService(typeof(IUserSessionService)) as IUserSessionService;
        }

        // Example: KeyInput "   " with busy false gives false; "AB12" with busy true also gives
        // false.
        var canRedeem = this.WhenAnyValue(
            vm => vm.KeyInput,
            vm => vm.IsBusy,
            (key, busy) => !busy && !string.IsNullOrWhiteSpace(key));

        RedeemCommand = ReactiveCommand.CreateFromTask(RedeemAsync, canRedeem);
        // This command is not gated by canRedeem, so it stays usable while a redeem is in flight.
        CancelCommand = ReactiveCommand.Create(() => CloseRequested?.Invoke(this, IsSuccess));
        OpenStoreCommand = ReactiveCommand.Create(OpenStore);
    }

    private async System.Threading.Tasks.Task RedeemAsync()
    {
        if (_entitlementService is null || IsSignInRequired) return;
        try
        {
            IsBusy = true;
            ErrorMessage = null;
            // Trim removes only leading and trailing whitespace; inner characters are sent as
            // typed, after uppercasing.
            var result = await _entitlementService.RedeemKeyAsync(KeyInput.Trim());
            if (result.IsSuccess)
            {
                // The localized success template gets the entitlement's target title, or an empty
                // string when there is none.
                SuccessMessage = string.Format(
                    DesktopLocalization.Get(DesktopLocalizationID.Desktop_RedeemDialog_Success),
                    result.Entitlement?.TargetTitle ?? string.Empty);
                IsSuccess = true;
            }
            else
            {
                ErrorMessage = MapErrorCode(result.ErrorCode);
            }
        }
        catch (Exception ex)
        {
            // Only the exception message is logged, and the user sees the generic network error.
            App.LogErrorToFile($"[RedeemKeyDialogViewModel] RedeemAsync error: {ex.Message}");
            ErrorMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_RedeemDialog_Error_Network);
        }
        finally
        {
            // Resetting busy in finally re-enables the redeem command after success, failure or an
            // exception.
            IsBusy = false;
        }
    }

    private void OpenStore()
    {
        var storeUrl = _appInfo?.App?.URLSettings?.StoreUrl;
        // A missing or blank store URL makes this do nothing.
        if (!string.IsNullOrWhiteSpace(storeUrl))
            Utility.OpenURL(storeUrl,
                "link-misc",
                elementId: "locked-app-store",
                _appInfo?.App?.Title,
                appId: _appInfo?.App?.Id);
    }

    /// <summary>
    /// A null or unrecognized code falls through to the network error text.
    /// LICENSING.INVALID_SESSION reuses the sign-in-required message.
    /// </summary>
    private static string MapErrorCode(string? errorCode) => errorCode switch
    {
        "LICENSING.INVALID_KEY" => DesktopLocalization.Get(DesktopLocalizationID.Desktop_RedeemDialog_Error_Invalid),
        "LICENSING.KEY_ALREADY_REDEEMED" => DesktopLocalization.Get(DesktopLocalizationID.Desktop_RedeemDialog_Error_AlreadyRedeemed),
        "LICENSING.KEY_EXPIRED" => DesktopLocalization.Get(DesktopLocalizationID.Desktop_RedeemDialog_Error_Expired),
        "LICENSING.KEY_REVOKED" => DesktopLocalization.Get(DesktopLocalizationID.Desktop_RedeemDialog_Error_Revoked),
        "LICENSING.ALREADY_OWNED" => DesktopLocalization.Get(DesktopLocalizationID.Desktop_RedeemDialog_Error_AlreadyOwned),
        "LICENSING.APP_NOT_ON_LAUNCHER" => DesktopLocalization.Get(DesktopLocalizationID.Desktop_RedeemDialog_Error_NotOnLauncher),
        "LICENSING.INVALID_SESSION" => DesktopLocalization.Get(DesktopLocalizationID.Desktop_RedeemDialog_SignInRequired),
        _ => DesktopLocalization.Get(DesktopLocalizationID.Desktop_RedeemDialog_Error_Network)
    };
}
