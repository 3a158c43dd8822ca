/*
 * Drives the sign-in window: a ReactiveUI view model that holds the state of four tabs (sign in,
 * register, forgot password, change password) and turns button presses into calls on the Supabase,
 * custom player-auth, session, Discord presence and offline-mode services. Construction starts an
 * asynchronous initialization that reads the launcher manifest and initializes Supabase when it is
 * configured. That initialization then tries to resume a cached or offline session before the user
 * types anything. Every successful path ends the same way: a user or guest session is stored in
 * the session service and CloseAndNavigateInteraction is raised with true, which the window's
 * code-behind handles. The saved email, the Base64-encoded password and the auto-login flag live
 * in SettingsManager.Settings and are rewritten on success and on most failures. Results reach the
 * user through bound status properties and the error, close and settings interactions rather than
 * through return values.
 */
using Avalonia.Media;
using GameLauncher.Helpers;
using GameLauncher.Localization;
using GameLauncher.Models;
using GameLauncher.Models.Patcher;
using GameLauncher.Models.Patcher.Manifest;
using GameLauncher.Services.Analytics;
using GameLauncher.Services.Auth;
using GameLauncher.Services.Discord;
using GameLauncher.Services.Offline;
using GameLauncher.Services.Session;
using GameLauncher.ViewModels.Base;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reactive;
using System.Reactive.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace GameLauncher.ViewModels.Auth
{
    using App = global::GameLauncher.App;
    /// <summary>
    /// Tab index 0 is sign in, 1 is register, 2 is forgot password and 3 is change password. The
    /// navigate methods and the recovery flows move between tabs by setting SelectedTabIndex and
    /// toggling the link-visibility flags the view binds to. Almost all state is exposed as
    /// properties that raise change notifications through RaiseAndSetIfChanged, so setting one from
    /// the flows below updates the bound controls.
    /// </summary>
    public class SignInWindowViewModel : ViewModelBase
    {
        // Interactions for communicating with Code-Behind
        public Interaction<string, Unit> ShowErrorInteraction { get; } = new Interaction<string, Unit>();
        public Interaction<string, Unit> ShowInfoInteraction { get; } = new Interaction<string, Unit>();
        /// <summary>
        /// Raised with true by every shown success path: email, OAuth, guest, restored and offline
        /// sessions. The code-behind handler decides what closing and navigating mean, and
        /// ReactiveUI's Handle throws when no handler is registered.
        /// </summary>
        public Interaction<bool, Unit> CloseAndNavigateInteraction { get; } = new Interaction<bool, Unit>();
        public Interaction<Unit, Unit> CloseWindowInteraction { get; } = new Interaction<Unit, Unit>();
        public Interaction<Unit, Unit> OpenSettingsInteraction { get; } = new Interaction<Unit, Unit>();

        private const string HOST_URL = "http://localhost:5255/api/";
        /// <summary>
        /// Length of the resend lock in seconds. StartRecoveryCountdownAsync counts it down by one
        /// per one-second pass, so 60 keeps the send button disabled for about a minute.
        /// </summary>
        private const int RECOVERY_CODE_COOLDOWN_SECONDS = 60;

        /// <summary>
        /// All five services are optional constructor arguments and may be null. Most paths test
        /// for null before use and either skip the step or show a not-configured message.
        /// </summary>
        private readonly ISupabaseAuthService? _supabaseAuthService;
        private readonly IPlayerAuthService? _customAuthService;
        private readonly IUserSessionService? _userSessionService;
        private readonly IDiscordPresenceManager? _discordPresenceManager;
        private readonly IOfflineModeService? _offlineModeService;

        /// <summary>
        /// Owned by StartRecoveryCountdownAsync. Each new countdown cancels the previous source and
        /// replaces it.
        /// </summary>
        private CancellationTokenSource? _recoveryCodeCooldownCts;

        /// <summary>
        /// Backing fields for the bound properties below. Each setter raises a change notification
        /// only when the value actually changes.
        /// </summary>
        private int _selectedTabIndex;
        private string _loginEmail = string.Empty;
        private string _loginPassword = string.Empty;
        private bool _keepMeLoggedIn = true;
        private bool _isLoginBusy;
        private string _loginStatusMessage = string.Empty;
        private bool _isLoginStatusVisible;
        private bool _isOfflineStatusVisible;
        private string _offlineStatusMessage = string.Empty;
        private string _offlineStatusSubtitle = string.Empty;
        private bool _isRefreshingOfflineStatus;
        private bool _isLoginStatusSuccess;
        /// <summary>
        /// Initial status background. LoginAsync resets to this same value at the start of every
        /// attempt. Only the email-confirmation branch of RegisterAsync switches to the other
        /// color, together with IsLoginStatusSuccess.
        /// </summary>
        private Color _loginStatusBackgroundColor = Color.Parse("#EF4444");
        private string _registerEmail = string.Empty;
        private string _registerPassword = string.Empty;
        private string _registerConfirmPassword = string.Empty;
        private bool _acceptTermsAndConditions;
        private bool _isRegisterBusy;
        private string _registerStatusMessage = string.Empty;
        private bool _isRegisterStatusVisible;
        private string _forgotPasswordEmail = string.Empty;
        private string _recoveryCode = string.Empty;
        /// <summary>
        /// Read from localization once, at construction, so it keeps the language active then until
        /// a countdown or NavigateToForgotPassword rewrites it.
        /// </summary>
        private string _sendCodeStatusText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_ReadyToSend);
        private bool _canSendRecoveryCode = true;
        private int _recoveryCountdown;
        private bool _isRecoveryBusy;
        private string _newPassword = string.Empty;
        private string _confirmNewPassword = string.Empty;
        private bool _isChangePasswordBusy;
        private string _recoveryStatusMessage = string.Empty;
        private bool _isRecoveryStatusVisible;
        private string _passwordChangeStatusMessage = string.Empty;
        private bool _isPasswordChangeStatusVisible;
        /// <summary>
        /// Starts true so tab 3 opens on the code step. VerifyRecoveryCodeAsync swaps it with
        /// ShowPasswordFields after a valid code.
        /// </summary>
        private bool _showRecoveryCodeInput = true;
        private bool _isVerifyingCode;
        private bool _showPasswordFields;
        /// <summary>
        /// Link visibility starts as for tab 0: create-account and forgot-password shown,
        /// already-have-account hidden. InitializeSupabaseAsync may hide the first two in
        /// CustomAuth mode.
        /// </summary>
        private bool _showCreateAccountLink = true;
        private bool _showAlreadyHaveAccountLink;
        private bool _showForgotPasswordLink = true;
        private bool _showPolicyLinksSection;
        private bool _isWaitingForOAuth;
        private bool _isAuthenticating;
        private string _currentAuthOperation = string.Empty;

        /// <summary>
        /// Holds Google before any flow runs. ExecuteOAuthFlowAsync overwrites it with the provider
        /// being waited on, and the setter also refreshes CurrentOAuthProviderLocalizedMessage.
        /// </summary>
        private string? _currentOAuthProvider = "Google";
        /// <summary>
        /// Captured once from the manifest in InitializeSupabaseAsync. It then chooses between the
        /// custom auth service and Supabase in login, auto-login, offline restore and identifier
        /// validation. Until that assignment runs it holds the enum's default value.
        /// </summary>
        private AuthProviderType _authProvider;

        // Track OAuth cancellation
        private CancellationTokenSource? _oauthCancellationTokenSource;
        /// <summary>
        /// Set true only after Supabase InitializeAsync completes with a non-blank URL and key. It
        /// is set back to false if initialization or the auto-login attempt throws. Login,
        /// registration and OAuth all check it before calling Supabase.
        /// </summary>
        private bool _useSupabaseAuth;

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set => this.RaiseAndSetIfChanged(ref _selectedTabIndex, value);
        }

        public string LoginEmail
        {
            get => _loginEmail;
            set => this.RaiseAndSetIfChanged(ref _loginEmail, value);
        }

        public string LoginPassword
        {
            get => _loginPassword;
            set => this.RaiseAndSetIfChanged(ref _loginPassword, value);
        }

        public bool KeepMeLoggedIn
        {
            get => _keepMeLoggedIn;
            set => this.RaiseAndSetIfChanged(ref _keepMeLoggedIn, value);
        }

        public bool IsLoginBusy
        {
            get => _isLoginBusy;
            set => this.RaiseAndSetIfChanged(ref _isLoginBusy, value);
        }

        public string LoginStatusMessage
        {
            get => _loginStatusMessage;
            set => this.RaiseAndSetIfChanged(ref _loginStatusMessage, value);
        }

        public bool IsLoginStatusVisible
        {
            get => _isLoginStatusVisible;
            set => this.RaiseAndSetIfChanged(ref _isLoginStatusVisible, value);
        }

        public bool IsOfflineStatusVisible
        {
            get => _isOfflineStatusVisible;
            set => this.RaiseAndSetIfChanged(ref _isOfflineStatusVisible, value);
        }

        public string OfflineStatusMessage
        {
            get => _offlineStatusMessage;
            set => this.RaiseAndSetIfChanged(ref _offlineStatusMessage, value);
        }

        public string OfflineStatusSubtitle
        {
            get => _offlineStatusSubtitle;
            set => this.RaiseAndSetIfChanged(ref _offlineStatusSubtitle, value);
        }

        public bool IsRefreshingOfflineStatus
        {
            get => _isRefreshingOfflineStatus;
            set => this.RaiseAndSetIfChanged(ref _isRefreshingOfflineStatus, value);
        }

        public bool IsLoginStatusSuccess
        {
            get => _isLoginStatusSuccess;
            set => this.RaiseAndSetIfChanged(ref _isLoginStatusSuccess, value);
        }

        public Color LoginStatusBackgroundColor
        {
            get => _loginStatusBackgroundColor;
            set => this.RaiseAndSetIfChanged(ref _loginStatusBackgroundColor, value);
        }

        public string RegisterEmail
        {
            get => _registerEmail;
            set => this.RaiseAndSetIfChanged(ref _registerEmail, value);
        }

        public string RegisterPassword
        {
            get => _registerPassword;
            set => this.RaiseAndSetIfChanged(ref _registerPassword, value);
        }

        public string RegisterConfirmPassword
        {
            get => _registerConfirmPassword;
            set => this.RaiseAndSetIfChanged(ref _registerConfirmPassword, value);
        }

        public bool AcceptTermsAndConditions
        {
            get => _acceptTermsAndConditions;
            set => this.RaiseAndSetIfChanged(ref _acceptTermsAndConditions, value);
        }

        public bool IsRegisterBusy
        {
            get => _isRegisterBusy;
            set => this.RaiseAndSetIfChanged(ref _isRegisterBusy, value);
        }

        public string RegisterStatusMessage
        {
            get => _registerStatusMessage;
            set => this.RaiseAndSetIfChanged(ref _registerStatusMessage, value);
        }

        public bool IsRegisterStatusVisible
        {
            get => _isRegisterStatusVisible;
            set => this.RaiseAndSetIfChanged(ref _isRegisterStatusVisible, value);
        }

        public string ForgotPasswordEmail
        {
            get => _forgotPasswordEmail;
            set => this.RaiseAndSetIfChanged(ref _forgotPasswordEmail, value);
        }

        public string RecoveryCode
        {
            get => _recoveryCode;
            set => this.RaiseAndSetIfChanged(ref _recoveryCode, value);
        }

        public string SendCodeStatusText
        {
            get => _sendCodeStatusText;
            set => this.RaiseAndSetIfChanged(ref _sendCodeStatusText, value);
        }

        public bool CanSendRecoveryCode
        {
            get => _canSendRecoveryCode;
            set => this.RaiseAndSetIfChanged(ref _canSendRecoveryCode, value);
        }

        public int RecoveryCountdown
        {
            get => _recoveryCountdown;
            set => this.RaiseAndSetIfChanged(ref _recoveryCountdown, value);
        }

        public bool IsRecoveryBusy
        {
            get => _isRecoveryBusy;
            set => this.RaiseAndSetIfChanged(ref _isRecoveryBusy, value);
        }

        public string NewPassword
        {
            get => _newPassword;
            set => this.RaiseAndSetIfChanged(ref _newPassword, value);
        }

        public string ConfirmNewPassword
        {
            get => _confirmNewPassword;
            set => this.RaiseAndSetIfChanged(ref _confirmNewPassword, value);
        }

        public bool IsChangePasswordBusy
        {
            get => _isChangePasswordBusy;
            set => this.RaiseAndSetIfChanged(ref _isChangePasswordBusy, value);
        }

        public string RecoveryStatusMessage
        {
            get => _recoveryStatusMessage;
            set => this.RaiseAndSetIfChanged(ref _recoveryStatusMessage, value);
        }

        public bool IsRecoveryStatusVisible
        {
            get => _isRecoveryStatusVisible;
            set => this.RaiseAndSetIfChanged(ref _isRecoveryStatusVisible, value);
        }

        public string PasswordChangeStatusMessage
        {
            get => _passwordChangeStatusMessage;
            set => this.RaiseAndSetIfChanged(ref _passwordChangeStatusMessage, value);
        }

        public bool IsPasswordChangeStatusVisible
        {
            get => _isPasswordChangeStatusVisible;
            set => this.RaiseAndSetIfChanged(ref _isPasswordChangeStatusVisible, value);
        }

        public bool ShowRecoveryCodeInput
        {
            get => _showRecoveryCodeInput;
            set => this.RaiseAndSetIfChanged(ref _showRecoveryCodeInput, value);
        }

        public bool IsVerifyingCode
        {
            get => _isVerifyingCode;
            set => this.RaiseAndSetIfChanged(ref _isVerifyingCode, value);
        }

        public bool ShowPasswordFields
        {
            get => _showPasswordFields;
            set => this.RaiseAndSetIfChanged(ref _showPasswordFields, value);
        }

        public bool ShowCreateAccountLink
        {
            get => _showCreateAccountLink;
            set => this.RaiseAndSetIfChanged(ref _showCreateAccountLink, value);
        }

        public bool ShowAlreadyHaveAccountLink
        {
            get => _showAlreadyHaveAccountLink;
            set => this.RaiseAndSetIfChanged(ref _showAlreadyHaveAccountLink, value);
        }

        public bool ShowForgotPasswordLink
        {
            get => _showForgotPasswordLink;
            set => this.RaiseAndSetIfChanged(ref _showForgotPasswordLink, value);
        }

        public bool ShowPolicyLinksSection
        {
            get => _showPolicyLinksSection;
            set => this.RaiseAndSetIfChanged(ref _showPolicyLinksSection, value);
        }

        public bool IsWaitingForOAuth
        {
            get => _isWaitingForOAuth;
            set => this.RaiseAndSetIfChanged(ref _isWaitingForOAuth, value);
        }

        public bool IsAuthenticating
        {
            get => _isAuthenticating;
            set => this.RaiseAndSetIfChanged(ref _isAuthenticating, value);
        }

        public string CurrentAuthOperation
        {
            get => _currentAuthOperation;
            set => this.RaiseAndSetIfChanged(ref _currentAuthOperation, value);
        }

        public string? CurrentOAuthProvider
        {
            get => _currentOAuthProvider;
            set
            {
                this.RaiseAndSetIfChanged(ref _currentOAuthProvider, value);
                // The localized waiting message is computed from this value and has no backing
                // field, so its change is announced here; RaiseAndSetIfChanged notifies only
                // CurrentOAuthProvider.
                this.RaisePropertyChanged(nameof(CurrentOAuthProviderLocalizedMessage));
            }
        }

        /// <summary>
        /// Empty for a null or empty provider. Otherwise the provider name is inserted into the
        /// localized waiting format, so Discord yields that text with Discord in its placeholder.
        /// </summary>
        public string CurrentOAuthProviderLocalizedMessage
        {
            get
            {
                if (string.IsNullOrEmpty(CurrentOAuthProvider)) return string.Empty;
                return string.Format(DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_WaitingForAuthFormat), CurrentOAuthProvider);
            }
        }

        /// <summary>
        /// These localized strings are read fresh on each access and raise no change notification
        /// of their own, so a binding shows a new language only when it reads them again.
        /// </summary>
        public string CompleteSignInBrowserText => DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_CompleteSignInBrowser);
        public string SigningInText => DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_SigningIn);
        public string CreatingAccountText => DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_CreatingAccount);
        public string SigningInWithProviderFormat => DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_SigningInWithProvider); 
        public string PleaseWaitText => DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_PleaseWait);
        public string CancelText => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Cancel);

        /// <summary>
        /// Computed from RecoveryCountdown, so StartRecoveryCountdownAsync raises its change
        /// notification by hand on each tick. With 42 seconds left it shows the resend-in text for
        /// 42; at 0 it shows the ready-to-send text.
        /// </summary>
        public string WaitSecondsBeforeResending => RecoveryCountdown > 0
            ? DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_ResendInSeconds, RecoveryCountdown)
            : DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_ReadyToSend);

        /// <summary>
        /// Feature switches are read straight from the launcher manifest on every access and are
        /// not cached here, so they reflect whatever LauncherManifestFunctions reports at read
        /// time.
        /// </summary>
        public bool ShowGuestLoginButton => LauncherManifestFunctions.IsGuestLoginAllowed;
        public bool ShowEmailLoginFields => LauncherManifestFunctions.IsEmailLoginAllowed;
        public bool ShowGoogleLoginButton => LauncherManifestFunctions.IsGoogleLoginAllowed;
        public bool ShowFacebookLoginButton => LauncherManifestFunctions.IsFacebookLoginAllowed;
        public bool ShowAppleLoginButton => LauncherManifestFunctions.IsAppleLoginAllowed;
        public bool ShowDiscordLoginButton => LauncherManifestFunctions.IsDiscordLoginAllowed;
        public bool ShowPatreonLoginButton => LauncherManifestFunctions.IsPatreonLoginAllowed;

        public bool ShowOAuthSection => LauncherManifestFunctions.HasAnyOAuthProvider;

        public bool ShowTermsAndConditions => LauncherManifestFunctions.IsTermsOfServiceEnabled;

        /// <summary>
        /// True only when the manifest selects CustomAuth. In that mode the create-account and
        /// forgot-password links open external pages instead of switching tabs, and only when the
        /// matching URL is non-blank.
        /// </summary>
        public bool IsCustomAuthMode => LauncherManifestFunctions.AuthProviderType == AuthProviderType.CustomAuth;
        public bool HasCustomAuthCreateAccountUrl => !string.IsNullOrWhiteSpace(LauncherManifestFunctions.CustomAuthCreateAccountUrl);
        public bool HasCustomAuthForgotPasswordUrl => !string.IsNullOrWhiteSpace(LauncherManifestFunctions.CustomAuthForgotPasswordUrl);
        /// <summary>
        /// Both conditions must hold. CustomAuth with a blank create-account URL gives false here,
        /// and InitializeSupabaseAsync and NavigateToLogin then hide that link.
        /// </summary>
        public bool IsCreateAccountLinkExternal => IsCustomAuthMode && HasCustomAuthCreateAccountUrl;
        public bool IsForgotPasswordLinkExternal => IsCustomAuthMode && HasCustomAuthForgotPasswordUrl;
        /// <summary>
        /// The privacy and terms links count as external whenever the manifest does not mark them
        /// as integrated.
        /// </summary>
        public bool IsPrivacyPolicyLinkExternal => !LauncherManifestFunctions.IsPrivacyPolicyIntegrated;
        public bool IsTermsOfServiceLinkExternal => !LauncherManifestFunctions.IsTermsOfServiceIntegrated;
        public string LoginIdentifierLabel => LauncherManifestFunctions.IdentifierLabel;
        /// <summary>
        /// Lowercases the manifest label with the invariant culture, so a label of Username gives
        /// Enter your username.
        /// </summary>
        public string LoginIdentifierWatermark => "Enter your " + LoginIdentifierLabel.ToLowerInvariant();

        public ReactiveCommand<Unit, Unit> LoginCommand { get; }
        public ReactiveCommand<Unit, Unit> RegisterCommand { get; }
        public ReactiveCommand<Unit, Unit> ContinueAsGuestCommand { get; }
        public ReactiveCommand<Unit, Unit> GoogleLoginCommand { get; }
        public ReactiveCommand<Unit, Unit> DiscordLoginCommand { get; }
        public ReactiveCommand<Unit, Unit> PatreonLoginCommand { get; }
        public ReactiveCommand<Unit, Unit> CancelOAuthCommand { get; }
        public ReactiveCommand<Unit, Unit> SendRecoveryCodeCommand { get; }
        public ReactiveCommand<Unit, Unit> ChangePasswordCommand { get; }
        public ReactiveCommand<Unit, Unit> VerifyRecoveryCodeCommand { get; }

        public ReactiveCommand<Unit, Unit> NavigateToLoginCommand { get; }

        public ReactiveCommand<Unit, Unit> NavigateToRegisterCommand { get; }
        public ReactiveCommand<Unit, Unit> NavigateToForgotPasswordCommand { get; }

        public ReactiveCommand<Unit, Unit> CloseCommand { get; }
        public ReactiveCommand<Unit, Unit> OpenSettingsCommand { get; }
        public ReactiveCommand<Unit, Unit> RefreshOfflineStatusCommand { get; }

        /// <summary>
        /// Services are stored first because InitializeSupabaseAsync reads them as soon as it runs.
        /// After that the order is: the async initialization is started without awaiting, the
        /// commands are built and saved credentials are loaded into the login fields. Then the
        /// offline events are wired and the current offline state is applied, and last the policy
        /// links and the sign-in presence are set.
        /// </summary>
        public SignInWindowViewModel(
            ISupabaseAuthService? supabaseAuthService = null,
            IPlayerAuthService? customAuthService = null,
            IUserSessionService? userSessionService = null,
            IDiscordPresenceManager? discordPresenceManager = null,
            IOfflineModeService? offlineModeService = null)
        {
            _supabaseAuthService = supabaseAuthService;
            _customAuthService = customAuthService;
            _userSessionService = userSessionService;
            _discordPresenceManager = discordPresenceManager;
            _offlineModeService = offlineModeService;

            // Fire-and-forget: the method is async void and runs synchronously only up to its
            // first await. The rest of the constructor, including LoadUserCredentials, may
            // therefore run before Supabase initialization and the auto-login attempt finish.
            // Exceptions are caught inside the method.
            InitializeSupabaseAsync();

            LoginCommand = ReactiveCommand.CreateFromTask(LoginAsync);
            RegisterCommand = ReactiveCommand.CreateFromTask(RegisterAsync);
            ContinueAsGuestCommand = ReactiveCommand.CreateFromTask(ContinueAsGuestAsync);
            GoogleLoginCommand = ReactiveCommand.CreateFromTask(GoogleLoginAsync);
            DiscordLoginCommand = ReactiveCommand.CreateFromTask(DiscordLoginAsync);
            PatreonLoginCommand = ReactiveCommand.CreateFromTask(PatreonLoginAsync);
            CancelOAuthCommand = ReactiveCommand.Create(CancelOAuthLogin);

            // The send button is enabled only while the forgot-password email is non-blank and no
            // cooldown is running. StartRecoveryCountdownAsync clears CanSendRecoveryCode for the
            // cooldown and sets it again at the end.
            var canSendCode = this.WhenAnyValue(
                x => x.ForgotPasswordEmail,
                x => x.CanSendRecoveryCode,
                (email, canSend) => !string.IsNullOrWhiteSpace(email) && canSend);
            SendRecoveryCodeCommand = ReactiveCommand.CreateFromTask(SendRecoveryCodeAsync, canSendCode);

            // Enabled only when both password fields are non-blank and no change is in progress.
            // Length and equality are checked inside ChangePasswordAsync so that it can show their
            // messages.
            var canChangePassword = this.WhenAnyValue(
                x => x.NewPassword,
                x => x.ConfirmNewPassword,
                x => x.IsChangePasswordBusy,
                (password, confirm, busy) => !string.IsNullOrWhiteSpace(password) && !string.IsNullOrWhiteSpace(confirm) && !busy);
            ChangePasswordCommand = ReactiveCommand.CreateFromTask(ChangePasswordAsync, canChangePassword);

            // Enabled only for a non-blank code while no verification is running, so a second
            // verification cannot start while the first is in flight.
            var canVerifyCode = this.WhenAnyValue(
                x => x.RecoveryCode,
                x => x.IsVerifyingCode,
                (code, busy) => !string.IsNullOrWhiteSpace(code) && !busy);
            VerifyRecoveryCodeCommand = ReactiveCommand.CreateFromTask(VerifyRecoveryCodeAsync, canVerifyCode);

            NavigateToLoginCommand = ReactiveCommand.Create(NavigateToLogin);
            NavigateToRegisterCommand = ReactiveCommand.Create(NavigateToRegister);
            NavigateToForgotPasswordCommand = ReactiveCommand.Create(NavigateToForgotPassword);
            CloseCommand = ReactiveCommand.CreateFromTask(CloseWindowAsync);
            OpenSettingsCommand = ReactiveCommand.Create(OpenSettings);
            RefreshOfflineStatusCommand = ReactiveCommand.CreateFromTask(RefreshOfflineStatusAsync);

            // Runs after the commands exist. It fills LoginEmail and KeepMeLoggedIn from saved
            // settings, and LoginPassword too when auto-login is on.
            LoadUserCredentials();

            // With an offline service, later connectivity and refresh changes reach the banner
            // through events, and ApplyOfflineStatus shows the state known right now. Without one,
            // the banner stays hidden.
            if (_offlineModeService is not null)
            {
                _offlineModeService.OfflineModeChanged += OnOfflineModeChanged;
                _offlineModeService.RefreshingChanged += OnOfflineRefreshingChanged;
                ApplyOfflineStatus(_offlineModeService.IsOffline);
            }

            // On a language change only the offline banner strings are re-localized; see
            // OnLanguageChanged.
            DesktopLocalization.LanguageChanged += OnLanguageChanged;

            UpdatePolicyLinks();

            _discordPresenceManager?.SetSignInPresence();
        }

        /// <summary>
        /// Prepares authentication, then attempts automatic sign-in. In CustomAuth mode the
        /// create-account and forgot-password links are hidden when their external URLs are blank.
        /// Supabase is initialized only when the service exists, the manifest says it is
        /// configured, and both URL and key are non-blank. An unusable backend shows a status
        /// message but does not stop the auto-login attempt that follows.
        /// </summary>
        private async void InitializeSupabaseAsync()
        {
            try
            {
                _authProvider = LauncherManifestFunctions.AuthProviderType;

                if (_authProvider == AuthProviderType.CustomAuth)
                {
                    ShowCreateAccountLink = HasCustomAuthCreateAccountUrl;
                    ShowForgotPasswordLink = HasCustomAuthForgotPasswordUrl;
                }

                if (_supabaseAuthService is not null && LauncherManifestFunctions.IsSupabaseConfigured)
                {
                    var url = LauncherManifestFunctions.SupabaseUrl;
                    var key = LauncherManifestFunctions.SupabaseAnonKey;

                    if (!string.IsNullOrWhiteSpace(url) && !string.IsNullOrWhiteSpace(key))
                    {
                        await _supabaseAuthService.InitializeAsync(url, key);
                        _useSupabaseAuth = true;
                    }
                }

                if (!LauncherManifestFunctions.IsAuthenticationBackendUsable)
                {
                    LoginStatusMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Account_UsernameAuthServiceUnavailable);
                    IsLoginStatusVisible = true;
                }

                // Runs after Supabase initialization so the restore path sees the final value of
                // _useSupabaseAuth.
                await TryAutoLoginWithSessionAsync();
            }
            catch (Exception)
            {
                // Any exception from initialization or from the auto-login attempt ends here. This
                // catch reports nothing to the user, and Supabase stays disabled for login,
                // registration and OAuth for the rest of this view model's life.
                _useSupabaseAuth = false;
            }
        }

        /// <summary>
        /// Returns to tab 0. In CustomAuth mode the create-account and forgot-password links
        /// reappear only when their external URLs exist; in other modes both are shown.
        /// </summary>
        private void NavigateToLogin()
        {
            AnalyticsService.TrackUiClick("action-auth", "navigate-login", "Already Have Account", null, null);

            SelectedTabIndex = 0;
            ShowAlreadyHaveAccountLink = false;
            ShowCreateAccountLink = !IsCustomAuthMode || HasCustomAuthCreateAccountUrl;
            ShowForgotPasswordLink = !IsCustomAuthMode || HasCustomAuthForgotPasswordUrl;
            UpdatePolicyLinks();

            _discordPresenceManager?.SetSignInPresence();
        }

        /// <summary>
        /// In CustomAuth mode this never switches tabs: it opens the external create-account page
        /// when a URL is configured and otherwise does nothing. In other modes it shows tab 1, with
        /// the forgot-password link available and the create-account link hidden.
        /// </summary>
        private void NavigateToRegister()
        {
            AnalyticsService.TrackUiClick("action-auth", "navigate-register", "Create Account Link", null, null);

            if (IsCustomAuthMode)
            {
                var url = LauncherManifestFunctions.CustomAuthCreateAccountUrl;
                if (!string.IsNullOrWhiteSpace(url)) OpenBrowserUrl(url);
                return;
            }

            SelectedTabIndex = 1;
            ShowAlreadyHaveAccountLink = true;
            ShowCreateAccountLink = false;
            ShowForgotPasswordLink = true;
            UpdatePolicyLinks();

            _discordPresenceManager?.SetRegisterPresence();
        }

        /// <summary>
        /// As in NavigateToRegister, CustomAuth mode only opens the external page. In other modes
        /// it moves to tab 2 and clears any old recovery status, so an earlier error does not sit
        /// next to a fresh request.
        /// </summary>
        private void NavigateToForgotPassword()
        {
            AnalyticsService.TrackUiClick("action-auth", "navigate-forgot-password", "Forgot Password Link", null, null);

            if (IsCustomAuthMode)
            {
                var url = LauncherManifestFunctions.CustomAuthForgotPasswordUrl;
                if (!string.IsNullOrWhiteSpace(url)) OpenBrowserUrl(url);
                return;
            }

            // Prefills the recovery email from the login field first and the register field
            // second. When both are blank, the recovery email typed earlier is kept.
            if (!string.IsNullOrWhiteSpace(LoginEmail))
            {
                ForgotPasswordEmail = LoginEmail;
            }
            else if (!string.IsNullOrWhiteSpace(RegisterEmail))
            {
                ForgotPasswordEmail = RegisterEmail;
            }

            SelectedTabIndex = 2;
            // Resets only the text, not the cooldown. If StartRecoveryCountdownAsync is still
            // running, its next tick writes the countdown text again and CanSendRecoveryCode stays
            // false.
            SendCodeStatusText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_ReadyToSend);
            IsRecoveryStatusVisible = false;
            RecoveryStatusMessage = string.Empty;

            ShowAlreadyHaveAccountLink = true;
            ShowCreateAccountLink = true;
            ShowForgotPasswordLink = false;

            _discordPresenceManager?.SetForgotPasswordPresence();
        }

        /// <summary>
        /// Shows tab 3 with all three navigation links visible and switches the Discord presence to
        /// the change-password state.
        /// </summary>
        private void NavigateToChangePassword()
        {
            SelectedTabIndex = 3;
            ShowAlreadyHaveAccountLink = true;
            ShowCreateAccountLink = true;
            ShowForgotPasswordLink = true;

            _discordPresenceManager?.SetChangePasswordPresence();
        }

        /// <summary>
        /// The policy section appears only when the privacy policy and the terms of service are
        /// both enabled and both configured. If any one of the four flags is false, the whole
        /// section is hidden.
        /// </summary>
        private void UpdatePolicyLinks()
        {
            ShowPolicyLinksSection = LauncherManifestFunctions.IsPrivacyPolicyEnabled &&
                                     LauncherManifestFunctions.IsPrivacyPolicyConfigured &&
                                     LauncherManifestFunctions.IsTermsOfServiceEnabled &&
                                     LauncherManifestFunctions.IsTermsOfServiceConfigured;
        }

        /// <summary>
        /// The saved email is always loaded. The saved password is loaded only when auto-login is
        /// on and both email and password are stored. A stored password that fails to decode comes
        /// back empty and leaves LoginPassword as it was.
        /// </summary>
        private void LoadUserCredentials()
        {
            LoginEmail = SettingsManager.Settings.Email ?? string.Empty;
            KeepMeLoggedIn = SettingsManager.Settings.AutoLogin;

            if (SettingsManager.Settings.AutoLogin &&
                !string.IsNullOrEmpty(SettingsManager.Settings.Email) &&
                !string.IsNullOrEmpty(SettingsManager.Settings.Password))
            {
                var decryptedPassword = DecryptPassword(SettingsManager.Settings.Password);
                if (!string.IsNullOrEmpty(decryptedPassword))
                {
                    LoginPassword = decryptedPassword;
                }
            }
        }

        /// <summary>
        /// Decides in order whether a previous sign-in can be resumed without user input: first an
        /// offline check, then a cached custom-auth session, then the auto-login setting, and last
        /// a Supabase session restore with a whitelist check. The first branch that applies
        /// returns. For example, a CustomAuth user with a cached session never reaches the Supabase
        /// restore, even when that custom restore fails.
        /// </summary>
        private async Task TryAutoLoginWithSessionAsync()
        {
            var offlineStatus = _offlineModeService is not null
                ? await _offlineModeService.RefreshStatusAsync()
                : default;

            // Offline, only an offline session can be used. If none restores, the connection-lost
            // message is shown and auto-login is turned off. Cached sessions are kept
            // (clearSession false), so they remain available once the network returns.
            if (offlineStatus.IsOffline)
            {
                ApplyOfflineStatus(true);

                if (await TryRestoreOfflineSessionAsync())
                    return;

                LoginStatusMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_ConnectionLost);
                IsLoginStatusVisible = true;
                await HandleAutoLoginFailureAsync(clearSession: false);
                return;
            }

            // When a cached custom session exists, TryAutoLoginCustomAuthAsync handles it and this
            // method stops whatever the outcome. That method does nothing at all when the
            // auto-login setting is off.
            if (_authProvider == AuthProviderType.CustomAuth)
            {
                var hasSession = _customAuthService is not null && await _customAuthService.HasCachedSessionAsync();

                if (hasSession)
                {
                    await TryAutoLoginCustomAuthAsync();
                    return;
                }
            }

            // With auto-login off, a restore is still attempted when a Supabase session is cached
            // and no credentials are saved. This matches OnOAuthLoginSuccessAsync, which blanks
            // the saved email and password. Example: AutoLogin false, a cached session, and empty
            // Email and Password give hasCredentials false, and the restore continues; any saved
            // email makes it skip.
            if (!SettingsManager.Settings.AutoLogin)
            {
                var hasCachedOAuthSession = _supabaseAuthService is not null && await _supabaseAuthService.HasCachedSessionAsync();
                var hasCredentials = !string.IsNullOrEmpty(SettingsManager.Settings.Email) ||
                                    !string.IsNullOrEmpty(SettingsManager.Settings.Password);

                if (!hasCachedOAuthSession || hasCredentials)
                {
                    App.LogErrorToFile("[AUTH/AUTO] Auto-login disabled - skipping session restore");
                    return;
                }
                App.LogErrorToFile("[AUTH/AUTO] Auto-login disabled but cached OAuth session found - attempting restore");
            }

            // Nothing more can be tried without an initialized Supabase client, so the window
            // stays on the sign-in tab.
            if (!_useSupabaseAuth || _supabaseAuthService is null)
            {
                App.LogErrorToFile("[AUTH/AUTO] Supabase not available - cannot restore session");
                return;
            }

            try
            {
                CurrentAuthOperation = SigningInText;
                IsAuthenticating = true;

                // IsAuthenticating stays true for the whole restore and is cleared in finally on
                // every path.
                var result = await _supabaseAuthService.RestoreSessionWithResultAsync();

                // The result and the service's own IsAuthenticated flag must both agree before the
                // session is used. A ban message takes priority over the error text; when neither
                // applies, the status line is left as it was.
                if (!result.IsSuccess || !_supabaseAuthService.IsAuthenticated)
                {
                    App.LogErrorToFile("[AUTH/AUTO] Session restore failed or session is not authenticated");

                    if (result.IsBanned)
                    {
                        LoginStatusMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_AccountBannedContactSupport);
                        IsLoginStatusVisible = true;
                    }
                    else if (!string.IsNullOrEmpty(result.ErrorMessage))
                    {
                        LoginStatusMessage = result.ErrorMessage;
                        IsLoginStatusVisible = true;
                    }

                    // If the restore failed while the network is down, fall back to the cached session.
                    if (_offlineModeService is not null)
                    {
                        // A fresh connectivity check decides whether the failure came from the
                        // network. Only then is the offline session tried; otherwise
                        // HandleAutoLoginFailureAsync clears every cached session.
                        var status = await _offlineModeService.RefreshStatusAsync();
                        if (status.IsOffline && await TryRestoreOfflineSessionAsync())
                            return;
                    }

                    await HandleAutoLoginFailureAsync();
                    return;
                }

                // Restored sessions are checked against the email whitelist again. A user without
                // an email skips this check.
                var userEmail = _supabaseAuthService.CurrentUser?.Email;
                if (!string.IsNullOrEmpty(userEmail))
                {
                    App.LogErrorToFile($"[AUTH/AUTO] Validating whitelist for restored session: {userEmail}");
                    // SignOutAsync has already run for a rejected email, so the failure handler is
                    // called with clearSession false. It still clears the user session and
                    // disables auto-login. The whitelist error text becomes the status message.
                    var (isWhitelisted, errorMessage) = await _supabaseAuthService.IsEmailWhitelistedAsync(userEmail);
                    if (!isWhitelisted)
                    {
                        App.LogErrorToFile($"[AUTH/AUTO] Email not whitelisted, signing out: {userEmail}");
                        await _supabaseAuthService.SignOutAsync();
                        LoginStatusMessage = errorMessage;
                        IsLoginStatusVisible = true;
                        await HandleAutoLoginFailureAsync(clearSession: false);
                        return;
                    }
                }

                // The session service receives the Supabase user and session before the window
                // closes, so whatever the navigation opens can read them.
                _userSessionService?.SetSession(_supabaseAuthService.CurrentUser, _supabaseAuthService.CurrentSession);

                await CloseAndNavigateInteraction.Handle(true);
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[AUTH/AUTO] Error during auto-login: {ex.Message}");
                await HandleAutoLoginFailureAsync();
            }
            finally
            {
                IsAuthenticating = false;
            }
        }

        /// <summary>
        /// Shared cleanup after a failed automatic sign-in. With clearSession true, both providers'
        /// cached sessions are cleared. In every case the user session is cleared and AutoLogin is
        /// switched off and saved, so later launches skip the auto-login branches that depend on
        /// that setting.
        /// </summary>
        private async Task HandleAutoLoginFailureAsync(bool clearSession = true)
        {
            if (clearSession)
            {
                if (_customAuthService is not null)
                {
                    await _customAuthService.ClearSessionAsync();
                }

                if (_supabaseAuthService is not null)
                {
                    await _supabaseAuthService.ClearSessionAsync();
                }
            }

            _userSessionService?.ClearSession();
            SettingsManager.Settings.AutoLogin = false;
            SettingsManager.SaveSettings();
        }

        /// <summary>
        /// Last-resort offline login path. Returns true when a previously signed-in user
        /// could be restored from the offline session of the active auth provider.
        /// </summary>
        private async Task<bool> TryRestoreOfflineSessionAsync()
        {
            // Tries the custom provider first when it is active, then Supabase whatever the active
            // provider is. The first successful restore sets the session, raises
            // CloseAndNavigateInteraction and returns true. A null result counts as failure.
            if (_authProvider == AuthProviderType.CustomAuth && _customAuthService is not null)
            {
                var restored = await _customAuthService.RestoreOfflineSessionAsync();
                if (restored is not null && restored.IsSuccess)
                {
                    _userSessionService?.SetSession(restored.User, restored.Session);
                    await CloseAndNavigateInteraction.Handle(true);
                    return true;
                }
            }

            if (_supabaseAuthService is not null)
            {
                var restored = await _supabaseAuthService.RestoreOfflineSessionAsync();
                if (restored is not null && restored.IsSuccess)
                {
                    _userSessionService?.SetSession(restored.User, restored.Session);
                    await CloseAndNavigateInteraction.Handle(true);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Restores a cached custom-auth session. It repeats the auto-login and cached-session
        /// checks and does nothing when either fails. It restores through
        /// RestoreOfflineSessionAsync even when the network is up. A failed restore shows the
        /// service's error text when there is one and then clears all cached sessions.
        /// </summary>
        private async Task TryAutoLoginCustomAuthAsync()
        {
            if (!SettingsManager.Settings.AutoLogin || _customAuthService is null)
                return;

            if (!await _customAuthService.HasCachedSessionAsync())
                return;

            try
            {
                CurrentAuthOperation = SigningInText;
                IsAuthenticating = true;

                var result = await _customAuthService.RestoreOfflineSessionAsync();

                if (!result.IsSuccess)
                {
                    if (!string.IsNullOrEmpty(result.ErrorMessage))
                    {
                        LoginStatusMessage = result.ErrorMessage;
                        IsLoginStatusVisible = true;
                    }
                    await HandleAutoLoginFailureAsync();
                    return;
                }

                _userSessionService?.SetSession(result.User, result.Session);

                await CloseAndNavigateInteraction.Handle(true);
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[AUTH/AUTO] Error during Custom Auth auto-login: {ex.Message}");
                await HandleAutoLoginFailureAsync();
            }
            finally
            {
                IsAuthenticating = false;
            }
        }

        private void OnOfflineModeChanged(object? sender, bool isOffline)
        {
            ApplyOfflineStatus(isOffline);
        }

        private void OnOfflineRefreshingChanged(object? sender, bool isRefreshing)
        {
            IsRefreshingOfflineStatus = isRefreshing;
        }

        /// <summary>
        /// Drives the offline banner. When offline and the service reports a firewall block, the
        /// firewall subtitle replaces the generic offline subtitle. When online, both texts are
        /// emptied and the banner is hidden.
        /// </summary>
        private void ApplyOfflineStatus(bool isOffline)
        {
            IsOfflineStatusVisible = isOffline;
            OfflineStatusMessage = isOffline ? DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Offline) : string.Empty;

            if (isOffline && _offlineModeService?.IsFirewallBlocked == true)
            {
                OfflineStatusSubtitle = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Firewall_BlockDetected);
            }
            else
            {
                OfflineStatusSubtitle = isOffline ? DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_OfflineSubtitle) : string.Empty;
            }
        }

        /// <summary>
        /// Reapplies the current offline state so the banner texts are fetched again in the new
        /// language. The stored login, register and recovery messages keep the language they were
        /// written in.
        /// </summary>
        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            if (_offlineModeService is not null)
            {
                ApplyOfflineStatus(_offlineModeService.IsOffline);
            }
        }

        /// <summary>
        /// Only asks the service to refresh. The banner changes only if the service then raises
        /// OfflineModeChanged or RefreshingChanged, which the constructor wired.
        /// </summary>
        private async Task RefreshOfflineStatusAsync()
        {
            AnalyticsService.TrackUiClick("action-launcher", "offline-status", "Refresh Offline Status (Sign In)", null, null);
            if (_offlineModeService is not null)
            {
                await _offlineModeService.RefreshStatusAsync();
            }
        }

        /// <summary>
        /// Saves the email and the encoded password after every successful email sign-in, even with
        /// KeepMeLoggedIn off. AutoLogin records that choice, and LoadUserCredentials reads the
        /// password back only when it is true.
        /// </summary>
        private void SaveUserCredentials()
        {
            SettingsManager.Settings.Email = LoginEmail;
            SettingsManager.Settings.Password = EncryptPassword(LoginPassword);
            SettingsManager.Settings.AutoLogin = KeepMeLoggedIn;
            SettingsManager.SaveSettings();
        }

        /// <summary>
        /// Encodes the UTF-8 bytes of the text as Base64, which DecryptPassword reverses without
        /// any key. Example: abc becomes the bytes 61 62 63 and then YWJj. Null or empty input
        /// gives an empty string.
        /// </summary>
        private static string EncryptPassword(string plaintext)
        {
            if (string.IsNullOrEmpty(plaintext))
                return string.Empty;

            var bytes = System.Text.Encoding.UTF8.GetBytes(plaintext);
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Reverses EncryptPassword: Base64 to bytes, then bytes to UTF-8 text. Text that is not
        /// valid Base64 makes FromBase64String throw, and the catch turns that into an empty
        /// string, which LoadUserCredentials treats as no saved password.
        /// </summary>
        private static string DecryptPassword(string ciphertext)
        {
            if (string.IsNullOrEmpty(ciphertext))
                return string.Empty;

            try
            {
                var bytes = Convert.FromBase64String(ciphertext);
                return System.Text.Encoding.UTF8.GetString(bytes);
            }
            catch
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Handles the Sign In button and is also called from ChangePasswordAsync. The status line
        /// is first reset to the failure style. The offline check runs before validation, so an
        /// offline user sees the connection-lost message even for malformed input. Next the
        /// identifier and a password of at least six characters are checked, and the active
        /// provider is asked to sign in. On success OnEmailLoginSuccessAsync saves the credentials
        /// and navigates; failures show a message, and most of them switch auto-login off.
        /// </summary>
        private async Task LoginAsync(CancellationToken ct)
        {
            AnalyticsService.TrackUiClick("action-auth", "login-submit", "Sign In", null, null);
            IsLoginBusy = true;
            IsLoginStatusVisible = false;
            IsLoginStatusSuccess = false;
            LoginStatusBackgroundColor = Color.Parse("#EF4444");
            LoginStatusMessage = string.Empty;

            try
            {
                if (_offlineModeService is not null)
                {
                    var status = await _offlineModeService.RefreshStatusAsync(ct);
                    if (status.IsOffline)
                    {
                        ApplyOfflineStatus(true);
                        LoginStatusMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_ConnectionLost);
                        IsLoginStatusVisible = true;
                        return;
                    }
                }

                if (!IsValidIdentifier(LoginEmail))
                {
                    LoginStatusMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_EnterValidEmail);
                    IsLoginStatusVisible = true;
                    return;
                }

                if (!IsValidPassword(LoginPassword))
                {
                    LoginStatusMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_PasswordMinLength);
                    IsLoginStatusVisible = true;
                    return;
                }

                CurrentAuthOperation = SigningInText;
                IsAuthenticating = true;

                bool success;
                // The custom service is used only when CustomAuth is active and the service
                // exists. Otherwise Supabase is used if it initialized; with neither, the attempt
                // counts as failed.
                if (_authProvider == AuthProviderType.CustomAuth && _customAuthService is not null)
                {
                    var result = await _customAuthService.SignInWithIdentifierAsync(LoginEmail, LoginPassword);
                    success = result.IsSuccess;

                    if (!success)
                    {
                        IsAuthenticating = false;
                        LoginStatusMessage = result.IsBanned
                            ? DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_AccountBanned)
                            : result.ErrorMessage ?? DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_InvalidEmailOrPassword);
                        IsLoginStatusVisible = true;
                        // A rejected sign-in turns auto-login off, so the next launch no longer
                        // fills the saved password from settings.
                        SettingsManager.Settings.AutoLogin = false;
                        SettingsManager.SaveSettings();
                        return;
                    }
                }
                else if (_useSupabaseAuth && _supabaseAuthService is not null)
                {
                    var result = await _supabaseAuthService.SignInWithEmailAsync(LoginEmail, LoginPassword);
                    success = result.IsSuccess;

                    // A Supabase failure without an error message skips this block. It falls
                    // through to the generic invalid-credentials text below and leaves the
                    // auto-login setting unchanged.
                    if (!success && !string.IsNullOrEmpty(result.ErrorMessage))
                    {
                        IsAuthenticating = false;

                        if (result.IsBanned)
                        {
                            LoginStatusMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_AccountBanned);
                        }
                        else if (result.IsManagedAccessDenied)
                        {
                            LoginStatusMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_AccessDenied_EmailNotWhitelisted);
                        }
                        else
                        {
                            LoginStatusMessage = result.ErrorMessage;
                        }

                        IsLoginStatusVisible = true;
                        SettingsManager.Settings.AutoLogin = false;
                        SettingsManager.SaveSettings();
                        return;
                    }
                }
                else
                {
                    // With neither provider available, the attempt is reported as invalid
                    // credentials, not as a configuration problem.
                    success = false;
                }

                if (success)
                {
                    await OnEmailLoginSuccessAsync();
                }
                else
                {
                    IsAuthenticating = false;
                    LoginStatusMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_InvalidEmailOrPassword);
                    IsLoginStatusVisible = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception shows its raw message and disables auto-login. IsLoginBusy is
                // cleared in finally on every path.
                IsAuthenticating = false;
                LoginStatusMessage = ex.Message;
                IsLoginStatusVisible = true;
                SettingsManager.Settings.AutoLogin = false;
                SettingsManager.SaveSettings();
            }
            finally
            {
                IsLoginBusy = false;
            }
        }

        /// <summary>
        /// Returns the signed-in user and session from whichever service matches the active
        /// provider. Both services expose the same Supabase user and session types, and a missing
        /// service yields a pair of nulls.
        /// </summary>
        private (GameLauncher.Services.Auth.SupabaseUser? User, GameLauncher.Services.Auth.SupabaseSession? Session) GetCurrentAuthState()
        {
            if (_authProvider == AuthProviderType.CustomAuth)
            {
                return (_customAuthService?.CurrentUser, _customAuthService?.CurrentSession);
            }
            return (_supabaseAuthService?.CurrentUser, _supabaseAuthService?.CurrentSession);
        }

        private async Task OnEmailLoginSuccessAsync()
        {
            // Settings are saved before the session is set and the window navigates, so the
            // entered credentials are persisted even if the navigation handler throws.
            SaveUserCredentials();

            if (_userSessionService is not null)
            {
                var (user, session) = GetCurrentAuthState();
                _userSessionService.SetSession(user, session);
            }

            await CloseAndNavigateInteraction.Handle(true);
        }

        /// <summary>
        /// Saves the keep-me-logged-in choice but blanks the saved email and password, so after
        /// OAuth the settings hold no credentials. TryAutoLoginWithSessionAsync uses exactly that
        /// state to allow a cached session restore when auto-login is off.
        /// </summary>
        private async Task OnOAuthLoginSuccessAsync()
        {
            SettingsManager.Settings.AutoLogin = KeepMeLoggedIn;
            SettingsManager.Settings.Email = string.Empty;
            SettingsManager.Settings.Password = string.Empty;
            SettingsManager.SaveSettings();

            if (_userSessionService is not null && _supabaseAuthService is not null)
            {
                _userSessionService.SetSession(_supabaseAuthService.CurrentUser, _supabaseAuthService.CurrentSession);
            }

            await CloseAndNavigateInteraction.Handle(true);
        }

        private async Task OnLoginErrorAsync(string error)
        {
            SettingsManager.Settings.AutoLogin = false;
            SettingsManager.SaveSettings();

            await ShowErrorInteraction.Handle(error);
        }

        /// <summary>
        /// Handles Create Account. After validation, only Supabase can create an account; without
        /// it the user is sent to the sign-in tab with the register email copied over. The outcome
        /// has four cases: the user already exists, another failure, success that needs email
        /// confirmation, and immediate success that signs the user in. IsRegisterBusy is cleared in
        /// finally on every path.
        /// </summary>
        private async Task RegisterAsync(CancellationToken ct)
        {
            AnalyticsService.TrackUiClick("action-auth", "register-submit", "Create Account", null, null);
            IsRegisterBusy = true;
            IsRegisterStatusVisible = false;
            RegisterStatusMessage = string.Empty;

            try
            {
                if (!ValidateRegistrationInputs())
                {
                    IsRegisterBusy = false;
                    return;
                }

                CurrentAuthOperation = CreatingAccountText;
                IsAuthenticating = true;

                var success = false;
                var emailConfirmationRequired = false;
                var userAlreadyExists = false;
                string? errorMessage = null;

                if (_useSupabaseAuth && _supabaseAuthService is not null)
                {
                    var result = await _supabaseAuthService.SignUpWithEmailAsync(RegisterEmail, RegisterPassword);
                    success = result.IsSuccess;
                    emailConfirmationRequired = result.RequiresEmailConfirmation;
                    userAlreadyExists = result.UserAlreadyExists;
                    errorMessage = result.ErrorMessage;
                }
                else
                {
                    // With Supabase unavailable, no sign-up request is made and the message
                    // appears on the sign-in tab.
                    IsAuthenticating = false;
                    IsRegisterBusy = false;
                    SelectedTabIndex = 0;
                    LoginEmail = RegisterEmail;
                    LoginStatusMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_EmailNotRegisteredConfirmationSent);
                    IsLoginStatusVisible = true;
                    return;
                }

                if (!success)
                {
                    // An existing account becomes a password reset. A reset code is requested, and
                    // the user lands on the change-password tab with the code input shown, just as
                    // after SendRecoveryCodeAsync.
                    if (userAlreadyExists)
                    {
                        App.LogErrorToFile("[SignInWindow/Register] User already exists, sending password reset automatically...");

                        try
                        {
                            // A reply that reports failure shows an error dialog and stops here. A
                            // thrown exception is only logged, and the flow continues to the code
                            // tab with success still false, which the log line below records.
                            var resetResult = await _supabaseAuthService!.SendPasswordResetEmailAsync(RegisterEmail);
                            success = resetResult.IsSuccess;

                            if (!resetResult.IsSuccess)
                            {
                                IsAuthenticating = false;
                                IsRegisterBusy = false;
                                var errorMsg = resetResult.ErrorMessage ?? DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_AuthenticationFailedGeneric);
                                await ShowErrorInteraction.Handle(errorMsg);
                                return;
                            }
                        }
                        catch (Exception resetEx)
                        {
                            App.LogErrorToFile($"[SignInWindow/Register] Failed to send password reset (probably rate limited, continuing anyway): {resetEx.Message}");
                        }

                        IsAuthenticating = false;
                        IsRegisterBusy = false;

                        // Pre-fill forgot password email with user's email
                        ForgotPasswordEmail = RegisterEmail;

                        // Start the resend cooldown in the background
                        _ = StartRecoveryCountdownAsync(ct);

                        // Navigate directly to Change Password tab so they can enter the code
                        SelectedTabIndex = 3;
                        // Same tab setup as SendRecoveryCodeAsync: the code entry is visible, the
                        // password fields are hidden, and the old code and statuses are cleared.
                        // The cooldown started above keeps the resend button disabled for
                        // RECOVERY_CODE_COOLDOWN_SECONDS.
                        ShowRecoveryCodeInput = true;
                        ShowPasswordFields = false;
                        RecoveryCode = string.Empty;
                        IsRecoveryStatusVisible = false;
                        IsPasswordChangeStatusVisible = false;
                        PasswordChangeStatusMessage = string.Empty;

                        App.LogErrorToFile($"[SignInWindow/Register] Moved to Change Password tab (email sent: {success})");
                    }
                    else
                    {
                        // Any other failure stays on the register tab and puts the service's error
                        // text into the localized registration-failed message.
                        IsAuthenticating = false;
                        IsRegisterBusy = false;
                        SelectedTabIndex = 1;
                        RegisterStatusMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_RegistrationFailed, errorMessage);
                        IsRegisterStatusVisible = true;
                    }
                }
                else
                {
                    // Success - account created
                    if (emailConfirmationRequired)
                    {
                        // The account was created but not yet signed in. The user is moved to the
                        // sign-in tab with the email prefilled and a success-styled status, and no
                        // session is set.
                        App.LogErrorToFile($"[SignInWindow] Email confirmation required - showing message to user");
                        IsAuthenticating = false;
                        IsRegisterBusy = false;
                        SelectedTabIndex = 0;
                        LoginEmail = RegisterEmail;
                        LoginStatusMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_ConfirmationEmailSent);
                        IsLoginStatusSuccess = true;
                        LoginStatusBackgroundColor = Color.Parse("#10B981");
                        IsLoginStatusVisible = true;
                    }
                    else
                    {
                        // The register fields are copied into the login fields because
                        // OnEmailLoginSuccessAsync saves LoginEmail and LoginPassword to settings
                        // before navigating.
                        LoginEmail = RegisterEmail;
                        LoginPassword = RegisterPassword;
                        await OnEmailLoginSuccessAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                IsAuthenticating = false;
                IsRegisterBusy = false;
                SelectedTabIndex = 1;
                RegisterStatusMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_RegistrationFailed, ex.Message);
                IsRegisterStatusVisible = true;
            }
            finally
            {
                IsRegisterBusy = false;
            }
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, so only one message shows at
        /// a time. The order is: email present, email format, password length, confirmation length,
        /// equality, and terms acceptance when the manifest enables terms. Example: a
        /// five-character password with a non-matching confirmation reports the length message, not
        /// the mismatch.
        /// </summary>
        private bool ValidateRegistrationInputs()
        {
            if (string.IsNullOrWhiteSpace(RegisterEmail))
            {
                RegisterStatusMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_EnterEmailAddress);
                IsRegisterStatusVisible = true;
                return false;
            }

            if (!IsValidEmail(RegisterEmail))
            {
                RegisterStatusMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_EnterValidEmail);
                IsRegisterStatusVisible = true;
                return false;
            }

            if (!IsValidPassword(RegisterPassword))
            {
                RegisterStatusMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_PasswordMinLength);
                IsRegisterStatusVisible = true;
                return false;
            }

            if (!IsValidPassword(RegisterConfirmPassword))
            {
                RegisterStatusMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_ConfirmPasswordRequired);
                IsRegisterStatusVisible = true;
                return false;
            }

            if (RegisterPassword != RegisterConfirmPassword)
            {
                RegisterStatusMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_PasswordsDoNotMatch);
                IsRegisterStatusVisible = true;
                return false;
            }

            if (ShowTermsAndConditions && !AcceptTermsAndConditions)
            {
                RegisterStatusMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_MustAcceptTerms);
                IsRegisterStatusVisible = true;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Guest entry passes two backend checks: the fixed guest identity must pass the whitelist,
        /// then Supabase signs in as guest. Either failure shows the returned text on the sign-in
        /// status line and stays on the window.
        /// </summary>
        private async Task ContinueAsGuestAsync(CancellationToken ct)
        {
            AnalyticsService.TrackUiClick("action-auth", "continue-as-guest", "Continue as Guest", null, null);
            App.LogErrorToFile("[GUEST] Checking whitelist for guest access");
            var (isWhitelisted, errorMessage) = await _supabaseAuthService!.IsEmailWhitelistedAsync("guest@guest-access.example");

            if (!isWhitelisted)
            {
                App.LogErrorToFile("[GUEST] Guest access not whitelisted");
                LoginStatusMessage = errorMessage;
                IsLoginStatusVisible = true;
                return;
            }

            App.LogErrorToFile("[GUEST] Guest access whitelisted, proceeding with backend authentication");
            var result = await _supabaseAuthService.SignInAsGuestAsync();

            if (!result.IsSuccess)
            {
                App.LogErrorToFile($"[GUEST] Backend authentication failed: {result.ErrorMessage}");
                LoginStatusMessage = result.ErrorMessage;
                IsLoginStatusVisible = true;
                return;
            }

            App.LogErrorToFile("[GUEST] Backend authentication successful");
            const string guestEmail = "guest@guest-access.example";
            const string guestPassword = "guest123";

            // The guest values go only into the login fields. The settings below are blanked and
            // auto-login is turned off, so no guest credentials are saved for the next launch.
            LoginEmail = guestEmail;
            LoginPassword = guestPassword;
            SettingsManager.Settings.Email = string.Empty;
            SettingsManager.Settings.Password = string.Empty;
            SettingsManager.Settings.AutoLogin = false;
            SettingsManager.SaveSettings();

            // A guest session is set instead of a user and session pair.
            _userSessionService?.SetGuestSession();

            await CloseAndNavigateInteraction.Handle(true);
        }

        /// <summary>
        /// Turns the redirect captured by the local listener into a Supabase session. An empty URL
        /// means the wait ended without a callback. Success needs both IsSuccess and a non-null
        /// user; any other result shows a ban, whitelist or error message and returns false.
        /// Exceptions reset IsAuthenticating and are rethrown, so ExecuteOAuthFlowAsync shows its
        /// generic error dialog.
        /// </summary>
        private async Task<bool> ProcessOAuthCallbackAsync(string callbackUrl, string providerName, CancellationToken ct)
        {
            if (string.IsNullOrEmpty(callbackUrl))
            {
                App.LogErrorToFile($"[SignInWindow] {providerName} OAuth callback cancelled or empty");
                return false;
            }

            App.LogErrorToFile($"[SignInWindow] {providerName} OAuth callback received");
            App.LogErrorToFile($"[SignInWindow] Processing {providerName} OAuth tokens...");

            // Falls back to the plain signing-in text when the localized format is empty.
            // Otherwise the provider name fills the format's placeholder.
            var format = SigningInWithProviderFormat;
            CurrentAuthOperation = string.IsNullOrEmpty(format) ? SigningInText : string.Format(format, providerName);
            IsAuthenticating = true;

            try
            {
                var result = await _supabaseAuthService!.HandleOAuthCallbackAsync(callbackUrl);

                if (result.IsSuccess && result.User != null)
                {
                    App.LogErrorToFile($"[SignInWindow] {providerName} OAuth authentication successful - User: {result.User.Email}");

                    await OnOAuthLoginSuccessAsync();
                    return true;
                }

                App.LogErrorToFile($"[SignInWindow] {providerName} OAuth authentication failed: {result.ErrorMessage} (IsBanned: {result.IsBanned}, IsManagedAccessDenied: {result.IsManagedAccessDenied})");

                IsAuthenticating = false;

                if (result.IsBanned)
                {
                    LoginStatusMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_AccountBanned);
                }
                else if (result.IsManagedAccessDenied)
                {
                    LoginStatusMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_AccessDenied_EmailNotWhitelisted);
                }
                else
                {
                    LoginStatusMessage = result.ErrorMessage ?? $"{providerName} authentication failed.";
                }

                IsLoginStatusVisible = true;
                return false;
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[SignInWindow] {providerName} OAuth processing error: {ex.Message}");
                IsAuthenticating = false;
                throw;
            }
        }

        /// <summary>
        /// Runs the browser OAuth flow for one provider, in this order: connectivity check,
        /// Supabase check, authorization URL from the backend, local callback listener, system
        /// browser, then callback handling. One linked token ends the wait in three ways: the
        /// command's token, a five-minute timeout, or CancelOAuthLogin. Cancellation and timeout
        /// are only logged, while other errors show a generic dialog. The finally block resets the
        /// waiting flags and disposes the listener and token sources on every path.
        /// </summary>
        private async Task ExecuteOAuthFlowAsync(string providerName, string providerId, CancellationToken ct)
        {
            App.LogErrorToFile($"[SignInWindow] {providerName} login button clicked");

            if (_offlineModeService is not null)
            {
                var status = await _offlineModeService!.RefreshStatusAsync(ct);
                if (status.IsOffline)
                {
                    ApplyOfflineStatus(true);
                    await ShowErrorInteraction.Handle(DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_ConnectionLost));
                    return;
                }
            }

            // The Supabase client exchanges the callback, so an uninitialized client stops the
            // flow with an error dialog.
            if (!_useSupabaseAuth || _supabaseAuthService is null)
            {
                App.LogErrorToFile($"[SignInWindow] Supabase not configured - _useSupabaseAuth: {_useSupabaseAuth}, _supabaseAuthService: {_supabaseAuthService != null}");
                await ShowErrorInteraction.Handle($"Login System is not configured. Please contact support.");
                return;
            }

            OAuthCallbackListener? listener = null;
            CancellationTokenSource? timeoutCts = null;

            try
            {
                App.LogErrorToFile($"[SignInWindow] Requesting {providerName} OAuth URL from Backend...");
                // A null or empty URL stands for every backend failure handled inside
                // GetBackendOAuthUrlAsync: missing configuration, a non-success status, or a reply
                // without authorization_url.
                var oauthUrl = await GetBackendOAuthUrlAsync(providerId, ct);

                if (string.IsNullOrEmpty(oauthUrl))
                {
                    App.LogErrorToFile($"[SignInWindow] Failed to get {providerName} OAuth URL from Backend");
                    await ShowErrorInteraction.Handle($"Failed to generate {providerName} sign-in URL.");
                    return;
                }

                App.LogErrorToFile($"[SignInWindow] {providerName} OAuth URL received: {oauthUrl}");

                App.LogErrorToFile($"[SignInWindow] Starting HTTP listener on http://localhost:54321/");
                // The listener is created on a fixed local address and receives the current
                // manifest before any browser window opens.
                listener = new OAuthCallbackListener("http://localhost:54321/", LauncherManifestFunctions.CurrentManifest);

                // The timeout starts counting here, before the browser opens, so the five minutes
                // include the time the user spends in the browser.
                timeoutCts = new CancellationTokenSource(TimeSpan.FromMinutes(5));
                // Stored in a field so that CancelOAuthLogin, run by another command, can cancel
                // this wait. The finally block disposes it and sets the field back to null.
                _oauthCancellationTokenSource = new CancellationTokenSource();

                // Any of the three tokens cancels the callback wait. Example: if the user presses
                // Cancel after two minutes, the wait ends either with OperationCanceledException,
                // caught below, or with an empty URL, which ProcessOAuthCallbackAsync treats as
                // cancelled.
                var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token, _oauthCancellationTokenSource.Token);

                App.LogErrorToFile($"[SignInWindow] Starting listener task...");
                // The wait is started before the browser opens, so it is already running when the
                // provider redirects back.
                var callbackTask = listener.WaitForCallbackAsync(linkedCts.Token);

                App.LogErrorToFile($"[SignInWindow] Opening browser with {providerName} OAuth URL...");
                OpenBrowserUrl(oauthUrl);

                App.LogErrorToFile($"[SignInWindow] Waiting for {providerName} OAuth callback from Backend...");
                CurrentOAuthProvider = providerName;
                IsWaitingForOAuth = true;
                // IsWaitingForOAuth is true only while this await is pending; the finally block
                // clears it again for paths that throw.
                var callbackUrl = await callbackTask;
                IsWaitingForOAuth = false;

                // Success navigates inside OnOAuthLoginSuccessAsync, and failure has already
                // written the status line, so nothing more happens here after the call.
                await ProcessOAuthCallbackAsync(callbackUrl, providerName, ct);
            }
            catch (OperationCanceledException)
            {
                App.LogErrorToFile($"[SignInWindow] {providerName} sign-in was cancelled or timed out");
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[SignInWindow] {providerName} login error: {ex.Message}\nStackTrace: {ex.StackTrace}");
                await ShowErrorInteraction.Handle($"An error occurred during {providerName} sign-in. Please try again.");
            }
            finally
            {
                IsWaitingForOAuth = false;
                IsAuthenticating = false;
                timeoutCts?.Dispose();
                _oauthCancellationTokenSource?.Dispose();
                _oauthCancellationTokenSource = null;

                listener?.Dispose();
                App.LogErrorToFile($"[SignInWindow] OAuth listener disposed");
            }
        }

        /// <summary>
        /// Each provider button records its click, then passes a display name and the lowercase id
        /// used in the backend URL to ExecuteOAuthFlowAsync.
        /// </summary>
        private async Task GoogleLoginAsync(CancellationToken ct)
        {
            AnalyticsService.TrackUiClick("action-auth", "oauth-google", "Sign in with Google", null, null);
            await ExecuteOAuthFlowAsync("Google", "google", ct);
        }

        /// <summary>
        /// Opens the URL through the operating system shell so the default handler takes it. Any
        /// failure is logged and otherwise ignored, so callers cannot tell whether a page opened.
        /// </summary>
        private void OpenBrowserUrl(string url)
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[SignInWindow] Failed to open browser: {ex.Message}");
            }
        }

        private void CancelOAuthLogin()
        {
            AnalyticsService.TrackUiClick("action-auth", "cancel-oauth", "Cancel OAuth", null, null);
            App.LogErrorToFile($"[SignInWindow] User cancelled OAuth login");
            // Does nothing when no OAuth flow is running, because the field is null outside
            // ExecuteOAuthFlowAsync.
            _oauthCancellationTokenSource?.Cancel();
        }

        private async Task DiscordLoginAsync(CancellationToken ct)
        {
            AnalyticsService.TrackUiClick("action-auth", "oauth-discord", "Sign in with Discord", null, null);
            await ExecuteOAuthFlowAsync("Discord", "discord", ct);
        }

        private async Task PatreonLoginAsync(CancellationToken ct)
        {
            AnalyticsService.TrackUiClick("action-auth", "oauth-patreon", "Sign in with Patreon", null, null);
            await ExecuteOAuthFlowAsync("Patreon", "patreon", ct);
        }

        /// <summary>
        /// Sends a recovery email and moves to the code step. The command's canExecute already
        /// requires a non-blank email, but the format is checked here. A failed reply puts its
        /// error text on the recovery status line. A successful one starts the resend cooldown and
        /// opens tab 3 with only the code input visible. IsRecoveryBusy is cleared in finally.
        /// </summary>
        private async Task SendRecoveryCodeAsync(CancellationToken ct)
        {
            AnalyticsService.TrackUiClick("action-auth", "recovery-send-code", "Send Recovery Code", null, null);

            if (!IsValidEmail(ForgotPasswordEmail))
            {
                RecoveryStatusMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_EnterValidEmail);
                IsRecoveryStatusVisible = true;
                return;
            }

            if (_supabaseAuthService is null)
            {
                RecoveryStatusMessage = "Password recovery is not configured. Please contact support.";
                IsRecoveryStatusVisible = true;
                return;
            }

            IsRecoveryBusy = true;
            RecoveryStatusMessage = string.Empty;
            IsRecoveryStatusVisible = false;

            try
            {
                App.LogErrorToFile("[SignInWindow] Starting password recovery flow...");

                var result = await _supabaseAuthService.SendPasswordResetEmailAsync(ForgotPasswordEmail);

                App.LogErrorToFile($"[SignInWindow] Password reset email sent, success={result.IsSuccess}");

                if (!result.IsSuccess)
                {
                    var errorMessage = result.ErrorMessage ?? DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_AuthenticationFailedGeneric);
                    RecoveryStatusMessage = errorMessage;
                    IsRecoveryStatusVisible = true;
                    return;
                }

                // Not awaited, so the countdown keeps running in the background while this method
                // finishes and clears IsRecoveryBusy.
                _ = StartRecoveryCountdownAsync(ct);

                // Move to Change Password tab so user can enter the OTP code from email
                SelectedTabIndex = 3;
                ShowRecoveryCodeInput = true;
                ShowPasswordFields = false;
                RecoveryCode = string.Empty;
                IsRecoveryStatusVisible = false;
                IsPasswordChangeStatusVisible = false;
                PasswordChangeStatusMessage = string.Empty;
                App.LogErrorToFile("[SignInWindow] Moved to Change Password tab, waiting for user to enter code");
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[SignInWindow] Password recovery error: {ex.Message}\nStackTrace: {ex.StackTrace}");
                RecoveryStatusMessage = "Failed to send recovery email: " + ex.Message;
                IsRecoveryStatusVisible = true;
            }
            finally
            {
                IsRecoveryBusy = false;
            }
        }

        /// <summary>
        /// Runs the resend cooldown. Starting a new countdown cancels the old one through
        /// _recoveryCodeCooldownCts. Each pass writes the remaining seconds, waits one second and
        /// decrements, so from 60 the text shows 60, 59, and so on down to 1 before the loop exits.
        /// Cancelling either linked token ends the wait early, and the finally block then
        /// re-enables sending and resets the text and the counter.
        /// </summary>
        private async Task StartRecoveryCountdownAsync(CancellationToken ct)
        {
            _recoveryCodeCooldownCts?.Cancel();
            _recoveryCodeCooldownCts = new CancellationTokenSource();

            var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, _recoveryCodeCooldownCts.Token);

            // Clearing this flag also disables SendRecoveryCodeCommand through its canExecute
            // observable.
            CanSendRecoveryCode = false;
            RecoveryCountdown = RECOVERY_CODE_COOLDOWN_SECONDS;

            try
            {
                while (RecoveryCountdown > 0)
                {
                    SendCodeStatusText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_ResendInSeconds, RecoveryCountdown);
                    // WaitSecondsBeforeResending is computed from RecoveryCountdown, so bindings
                    // to it are refreshed here on each tick.
                    this.RaisePropertyChanged(nameof(WaitSecondsBeforeResending));
                    await Task.Delay(1000, linkedCts.Token);
                    RecoveryCountdown--;
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                SendCodeStatusText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_ReadyToSend);
                CanSendRecoveryCode = true;
                RecoveryCountdown = 0;
            }
        }

        /// <summary>
        /// Checks the emailed code against the forgot-password email. On success the code input is
        /// hidden, the new-password fields are shown and a prompt is written to the password-change
        /// status. On failure or exception the message goes to the recovery status line.
        /// </summary>
        private async Task VerifyRecoveryCodeAsync(CancellationToken ct)
        {
            AnalyticsService.TrackUiClick("action-auth", "recovery-verify-code", "Verify Recovery Code", null, null);
            IsVerifyingCode = true;

            try
            {
                if (_supabaseAuthService is null)
                {
                    PasswordChangeStatusMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_PasswordRecoveryNotConfigured);
                    IsPasswordChangeStatusVisible = true;
                    return;
                }

                IsPasswordChangeStatusVisible = false;
                PasswordChangeStatusMessage = string.Empty;
                IsRecoveryStatusVisible = false;

                App.LogErrorToFile("[SignInWindow] Verifying recovery code");
                // Uses ForgotPasswordEmail as it stands now; SendRecoveryCodeAsync and the
                // existing-account branch of RegisterAsync both set or use that field before this
                // step.
                var result = await _supabaseAuthService.VerifyRecoveryOtpAsync(ForgotPasswordEmail, RecoveryCode);

                if (result.IsSuccess)
                {
                    App.LogErrorToFile($"[SignInWindow] Recovery code verified successfully");
                    ShowRecoveryCodeInput = false;
                    ShowPasswordFields = true;
                    RecoveryCode = string.Empty;
                    PasswordChangeStatusMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_CodeVerifiedEnterNewPassword);
                    IsPasswordChangeStatusVisible = true;
                }
                else
                {
                    App.LogErrorToFile($"[SignInWindow] Recovery code verification failed: {result.ErrorMessage}");
                    // Shown where the code step shows its status; the new-password panel is still hidden.
                    RecoveryStatusMessage = result.ErrorMessage ?? DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_InvalidRecoveryCode);
                    IsRecoveryStatusVisible = true;
                }
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[SignInWindow] Verify recovery code error: {ex.Message}\nStackTrace: {ex.StackTrace}");
                RecoveryStatusMessage = "An error occurred: " + ex.Message;
                IsRecoveryStatusVisible = true;
            }
            finally
            {
                IsVerifyingCode = false;
            }
        }

        /// <summary>
        /// Sets a new password after the code step, then signs in with it. Length and equality are
        /// checked first. Supabase must then report an authenticated session; if not, the user is
        /// sent back to tab 2 with a session-expired message. After a successful update the fields
        /// are cleared and LoginAsync runs with the recovery email and the new password.
        /// </summary>
        private async Task ChangePasswordAsync(CancellationToken ct)
        {
            AnalyticsService.TrackUiClick("action-auth", "change-password", "Change Password", null, null);
            IsChangePasswordBusy = true;

            try
            {
                IsPasswordChangeStatusVisible = false;
                PasswordChangeStatusMessage = string.Empty;

                if (!IsValidPassword(NewPassword))
                {
                    PasswordChangeStatusMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_NewPasswordMinLength);
                    IsPasswordChangeStatusVisible = true;
                    return;
                }

                if (NewPassword != ConfirmNewPassword)
                {
                    PasswordChangeStatusMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_NewPasswordsDoNotMatch);
                    IsPasswordChangeStatusVisible = true;
                    return;
                }

                if (_supabaseAuthService is null || !_supabaseAuthService.IsAuthenticated)
                {
                    PasswordChangeStatusMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_RecoverySessionExpired);
                    IsPasswordChangeStatusVisible = true;
                    SelectedTabIndex = 2;
                    return;
                }

                App.LogErrorToFile("[SignInWindow] Updating password with Supabase...");
                // Copied before the update because NewPassword is cleared on success, before the
                // value is placed in the login form.
                var newPasswordValue = NewPassword;
                var updated = await _supabaseAuthService.UpdatePasswordAsync(newPasswordValue);

                if (updated)
                {
                    App.LogErrorToFile("[SignInWindow] Password changed successfully");

                    NewPassword = string.Empty;
                    ConfirmNewPassword = string.Empty;
                    RecoveryCode = string.Empty;
                    ShowRecoveryCodeInput = false;
                    ShowPasswordFields = false;

                    // Auto-fill login form and try to sign in
                    LoginEmail = ForgotPasswordEmail;
                    LoginPassword = newPasswordValue;

                    // Reuses the whole sign-in path, including the offline check and credential
                    // saving, with no cancellation token. A failure there is written to the
                    // sign-in status properties.
                    await LoginAsync(default);
                }
                else
                {
                    App.LogErrorToFile("[SignInWindow] Failed to change password");
                    PasswordChangeStatusMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_FailedToChangePassword);
                    IsPasswordChangeStatusVisible = true;
                }
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[SignInWindow] Change password error: {ex.Message}\nStackTrace: {ex.StackTrace}");
                PasswordChangeStatusMessage = "An error occurred: " + ex.Message;
                IsPasswordChangeStatusVisible = true;
            }
            finally
            {
                IsChangePasswordBusy = false;
            }
        }

        /// <summary>
        /// Only CustomAuth with a username identifier accepts any non-blank text; every other
        /// combination requires email format. For example, a Supabase user who types a plain name
        /// gets the enter-valid-email message.
        /// </summary>
        private bool IsValidIdentifier(string value)
        {
            // Identifier depends on gateway mode: Email gateways accept an email, username gateways accept a username.
            if (_authProvider == AuthProviderType.CustomAuth &&
                LauncherManifestFunctions.IdentifierType == LoginIdentifierType.Username)
            {
                return !string.IsNullOrWhiteSpace(value);
            }

            return IsValidEmail(value);
        }

        private static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email)) return false;
            try
            {
                return System.Text.RegularExpressions.Regex.IsMatch(email,
                    @"^[^@\s]+@[^@\s]+\.[^@\s]+$",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }
            catch { return false; }
        }

        /// <summary>
        /// Only the length counts: six or more characters of any kind, spaces included. So abcde
        /// fails and abcdef passes.
        /// </summary>
        private static bool IsValidPassword(string password) =>
            !string.IsNullOrEmpty(password) && password.Length >= 6;

        /// <summary>
        /// Asks the launcher backend for the provider's authorization URL. The base URL and client
        /// id come from LauncherConfig, and the id is sent as the X-API-KEY header. Every failure
        /// is logged and returns null: missing configuration, a non-success status, an absent
        /// authorization_url field, or an exception.
        /// </summary>
        private async Task<string?> GetBackendOAuthUrlAsync(string provider, CancellationToken ct)
        {
            try
            {
                var backendUrl = LauncherConfig.BACKEND_URL;
                var clientId = LauncherConfig.CLIENT_ID;

                if (string.IsNullOrEmpty(backendUrl) || string.IsNullOrEmpty(clientId))
                {
                    App.LogErrorToFile($"[SignInWindow] Missing Backend URL or Client ID from LauncherConfig");
                    return null;
                }

                using var httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Add("X-API-KEY", clientId);

                // The path is appended without a separator, so the configured base URL must
                // already end with a slash.
                var url = $"{backendUrl}auth/oauth/{provider}/authorize";
                App.LogErrorToFile($"[SignInWindow] Requesting OAuth URL: {url}");
                App.LogErrorToFile("[SignInWindow] Using X-API-KEY header");

                var response = await httpClient.GetAsync(url, ct);
                App.LogErrorToFile($"[SignInWindow] Response Status: {response.StatusCode}");

                if (!response.IsSuccessStatusCode)
                {
                    var errorBody = await response.Content.ReadAsStringAsync();
                    App.LogErrorToFile($"[SignInWindow] Backend OAuth URL request failed: {response.StatusCode} - {errorBody}");
                    return null;
                }

                var json = await response.Content.ReadAsStringAsync();
                App.LogErrorToFile($"[SignInWindow] Response JSON: {json}");

                // Parsed as a map from strings to JsonElement so that only authorization_url is
                // read. A non-string value there makes GetString throw, and the catch turns that
                // into null.
                var data = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(json);

                if (data != null && data.ContainsKey("authorization_url"))
                    return data["authorization_url"].GetString();

                return null;
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[SignInWindow] Error getting OAuth URL from Backend: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Closing is left entirely to the code-behind handler of CloseWindowInteraction.
        /// </summary>
        private async Task CloseWindowAsync(CancellationToken ct)
        {
            await CloseWindowInteraction.Handle(Unit.Default);
        }

        /// <summary>
        /// Declared async void so it fits ReactiveCommand.Create. The interaction is awaited
        /// inside, but the command cannot observe an exception thrown from it.
        /// </summary>
        private async void OpenSettings()
        {
            AnalyticsService.TrackUiClick("action-launcher", "open-settings", "Launcher Settings (Sign In)", null, null);
            await OpenSettingsInteraction.Handle(Unit.Default);
        }
    }
}
