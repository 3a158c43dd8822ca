/*
 * Backs the diagnostics window. On construction and on request it runs a fixed series of checks
 * one after another: general connectivity, DNS, the backend health endpoint, two HEAD-probed
 * hosts, the TLS certificate, clock drift and a firewall block rule. Each check publishes a result
 * text and a pass flag as bindable properties. RunConnectionDiagnosticsAsync resets every result,
 * runs each check in its own try so a failure only marks that check, and in its finally folds the
 * eight flags into AllDiagnosticsOk and HasDiagnosticErrors. Failures show a friendly sentence
 * from GetFriendlyErrorMessage, while the raw exception text is kept in private fields that
 * BuildDiagnosticsText adds to the clipboard report.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Reactive;
using System.Reactive.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using GameLauncher.Localization;
using GameLauncher.Models.Patcher;
using GameLauncher.Services.Analytics;
using GameLauncher.Services.Firewall;
using GameLauncher.Services.Platform;
using ReactiveUI;
using Microsoft.Extensions.DependencyInjection;

namespace GameLauncher.ViewModels.Windows
{
    using App = global::GameLauncher.App;
    /// <summary>
    /// Every property raises change notifications through RaiseAndSetIfChanged, so bindings update
    /// as each check finishes rather than only when the whole run ends.
    /// </summary>
    public class DiagnosticsWindowViewModel : ReactiveObject
    {
        // Backing fields for existing properties
        private int _diagnosticsRunCount;
        /// <summary>
        /// Pass flags for the eight checks; each is forced to false at the start of a run and all
        /// of them are ANDed together in the run's finally block.
        /// </summary>
        private bool _diagInternetSuccess;
        private bool _diagApiHealthSuccess;
        private bool _diagDnsSuccess;
        private bool _diagCdnSuccess;
        private bool _diagnosticsCopied;
        private bool _diagFirewallSuccess;
        private bool _diagClockSuccess;
        private bool _diagSystemMirrorSuccess;
        private bool _diagSslSuccess;

        // Raw (unmodified) error strings for clipboard export
        private string _rawInternetError = string.Empty;
        /// <summary>
        /// Each raw-message field is cleared at the start of a run and set only in a failing path,
        /// so a Raw Error line appears in the report only for a check that threw or found every
        /// connectivity endpoint unreachable.
        /// </summary>
        private string _rawDnsError = string.Empty;
        private string _rawApiHealthError = string.Empty;
        private string _rawCdnError = string.Empty;
        private string _rawSystemMirrorError = string.Empty;
        private string _rawSslError = string.Empty;
        private string _rawClockError = string.Empty;
        private string _rawFirewallError = string.Empty;

        /// <summary>
        /// Starts at zero and is incremented once per run, so the constructor's automatic run is
        /// attempt 1. Values above 1 switch the status text to the attempt-numbered format, and the
        /// number also heads the copied report.
        /// </summary>
        public int DiagnosticsRunCount
        {
            get => _diagnosticsRunCount;
            set => this.RaiseAndSetIfChanged(ref _diagnosticsRunCount, value);
        }

        /// <summary>
        /// Starts on the running status because the constructor launches a run immediately.
        /// </summary>
        private string _diagnosticsStatusText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_RunningStatus);
        public string DiagnosticsStatusText { get => _diagnosticsStatusText; set => this.RaiseAndSetIfChanged(ref _diagnosticsStatusText, value); }

        private bool _isDiagnosticsRunning;
        public bool IsDiagnosticsRunning { get => _isDiagnosticsRunning; set => this.RaiseAndSetIfChanged(ref _isDiagnosticsRunning, value); }

        private bool _diagnosticsCompleted;
        public bool DiagnosticsCompleted { get => _diagnosticsCompleted; set => this.RaiseAndSetIfChanged(ref _diagnosticsCompleted, value); }

        private bool _allDiagnosticsOk;
        public bool AllDiagnosticsOk { get => _allDiagnosticsOk; set => this.RaiseAndSetIfChanged(ref _allDiagnosticsOk, value); }

        private bool _hasDiagnosticErrors;
        public bool HasDiagnosticErrors { get => _hasDiagnosticErrors; set => this.RaiseAndSetIfChanged(ref _hasDiagnosticErrors, value); }

        private string _windowTitleText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_WindowTitle);
        public string WindowTitleText { get => _windowTitleText; set => this.RaiseAndSetIfChanged(ref _windowTitleText, value); }

        private string _closeButtonText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_Close);
        public string CloseButtonText { get => _closeButtonText; set => this.RaiseAndSetIfChanged(ref _closeButtonText, value); }

        private string _diagnosticsTitleText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_Title);
        public string DiagnosticsTitleText { get => _diagnosticsTitleText; set => this.RaiseAndSetIfChanged(ref _diagnosticsTitleText, value); }

        private string _runningDescriptionText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_RunningDescription);
        public string RunningDescriptionText { get => _runningDescriptionText; set => this.RaiseAndSetIfChanged(ref _runningDescriptionText, value); }

        private string _allChecksPassedText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_AllChecksPassed);
        public string AllChecksPassedText { get => _allChecksPassedText; set => this.RaiseAndSetIfChanged(ref _allChecksPassedText, value); }

        private string _allChecksPassedDescriptionText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_AllChecksPassedDescription);
        public string AllChecksPassedDescriptionText { get => _allChecksPassedDescriptionText; set => this.RaiseAndSetIfChanged(ref _allChecksPassedDescriptionText, value); }

        private string _stillExperiencingIssuesText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_StillExperiencingIssues);
        public string StillExperiencingIssuesText { get => _stillExperiencingIssuesText; set => this.RaiseAndSetIfChanged(ref _stillExperiencingIssuesText, value); }

        private string _vPNStepText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_VPNStep);
        public string VPNStepText { get => _vPNStepText; set => this.RaiseAndSetIfChanged(ref _vPNStepText, value); }

        private string _vPNRegionNoteText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_VPNRegionNote);
        public string VPNRegionNoteText { get => _vPNRegionNoteText; set => this.RaiseAndSetIfChanged(ref _vPNRegionNoteText, value); }

        private string _fixFirewallRulesText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_FixFirewallRules);
        public string FixFirewallRulesText { get => _fixFirewallRulesText; set => this.RaiseAndSetIfChanged(ref _fixFirewallRulesText, value); }

        private string _diagnosticsHeaderText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_Header);
        public string DiagnosticsHeaderText { get => _diagnosticsHeaderText; set => this.RaiseAndSetIfChanged(ref _diagnosticsHeaderText, value); }

        private string _copyText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_Copy);
        public string CopyText { get => _copyText; set => this.RaiseAndSetIfChanged(ref _copyText, value); }

        private string _copiedText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_Copied);
        public string CopiedText { get => _copiedText; set => this.RaiseAndSetIfChanged(ref _copiedText, value); }

        private string _connectionErrorTitle = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Home_ConnectionErrorTitle);
        public string ConnectionErrorTitle { get => _connectionErrorTitle; set => this.RaiseAndSetIfChanged(ref _connectionErrorTitle, value); }

        private string _connectionErrorMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Home_ConnectionErrorMessage);
        public string ConnectionErrorMessage { get => _connectionErrorMessage; set => this.RaiseAndSetIfChanged(ref _connectionErrorMessage, value); }

        private string _connectionErrorStep1 = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Home_ConnectionErrorStep1);
        public string ConnectionErrorStep1 { get => _connectionErrorStep1; set => this.RaiseAndSetIfChanged(ref _connectionErrorStep1, value); }

        private string _connectionErrorStep3 = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Home_ConnectionErrorStep3);
        public string ConnectionErrorStep3 { get => _connectionErrorStep3; set => this.RaiseAndSetIfChanged(ref _connectionErrorStep3, value); }

        private string _connectionErrorStep4 = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Home_ConnectionErrorStep4);
        public string ConnectionErrorStep4 { get => _connectionErrorStep4; set => this.RaiseAndSetIfChanged(ref _connectionErrorStep4, value); }

        private string _connectionErrorStep5 = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Home_ConnectionErrorStep5);
        public string ConnectionErrorStep5 { get => _connectionErrorStep5; set => this.RaiseAndSetIfChanged(ref _connectionErrorStep5, value); }

        private string _retryButtonText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Home_ConnectionErrorRetryButton);
        public string RetryButtonText { get => _retryButtonText; set => this.RaiseAndSetIfChanged(ref _retryButtonText, value); }

        /// <summary>
        /// Each check has a result string and a pass flag. The result starts empty, becomes
        /// "Checking..." at run start and ends as an OK, Failed, Skipped, WARNING, EXPIRED or
        /// BLOCKED line.
        /// </summary>
        private string _diagInternetResult = string.Empty;
        public string DiagInternetResult { get => _diagInternetResult; set => this.RaiseAndSetIfChanged(ref _diagInternetResult, value); }
        public bool DiagInternetSuccess { get => _diagInternetSuccess; set => this.RaiseAndSetIfChanged(ref _diagInternetSuccess, value); }

        private string _diagApiHealthResult = string.Empty;
        public string DiagApiHealthResult { get => _diagApiHealthResult; set => this.RaiseAndSetIfChanged(ref _diagApiHealthResult, value); }
        public bool DiagApiHealthSuccess { get => _diagApiHealthSuccess; set => this.RaiseAndSetIfChanged(ref _diagApiHealthSuccess, value); }

        private string _diagDnsResult = string.Empty;
        public string DiagDnsResult { get => _diagDnsResult; set => this.RaiseAndSetIfChanged(ref _diagDnsResult, value); }
        public bool DiagDnsSuccess { get => _diagDnsSuccess; set => this.RaiseAndSetIfChanged(ref _diagDnsSuccess, value); }

        private string _diagCdnResult = string.Empty;
        public string DiagCdnResult { get => _diagCdnResult; set => this.RaiseAndSetIfChanged(ref _diagCdnResult, value); }
        public bool DiagCdnSuccess { get => _diagCdnSuccess; set => this.RaiseAndSetIfChanged(ref _diagCdnSuccess, value); }

        private string _diagSystemMirrorResult = string.Empty;
        public string DiagSystemMirrorResult { get => _diagSystemMirrorResult; set => this.RaiseAndSetIfChanged(ref _diagSystemMirrorResult, value); }
        public bool DiagSystemMirrorSuccess { get => _diagSystemMirrorSuccess; set => this.RaiseAndSetIfChanged(ref _diagSystemMirrorSuccess, value); }

        private string _diagSslResult = string.Empty;
        public string DiagSslResult { get => _diagSslResult; set => this.RaiseAndSetIfChanged(ref _diagSslResult, value); }
        public bool DiagSslSuccess { get => _diagSslSuccess; set => this.RaiseAndSetIfChanged(ref _diagSslSuccess, value); }

        private string _diagClockResult = string.Empty;
        public string DiagClockResult { get => _diagClockResult; set => this.RaiseAndSetIfChanged(ref _diagClockResult, value); }
        public bool DiagClockSuccess { get => _diagClockSuccess; set => this.RaiseAndSetIfChanged(ref _diagClockSuccess, value); }

        private string _diagFirewallResult = string.Empty;
        public string DiagFirewallResult { get => _diagFirewallResult; set => this.RaiseAndSetIfChanged(ref _diagFirewallResult, value); }
        public bool DiagFirewallSuccess { get => _diagFirewallSuccess; set => this.RaiseAndSetIfChanged(ref _diagFirewallSuccess, value); }

        private string _copyButtonDisplayText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_Copy);
        /// <summary>
        /// The setter also swaps the copy button's label, so the copy command only needs to toggle
        /// this flag. RefreshLocalization recomputes the label separately because it changes the
        /// texts without touching the flag.
        /// </summary>
        public bool DiagnosticsCopied
        {
            get => _diagnosticsCopied;
            set
            {
                this.RaiseAndSetIfChanged(ref _diagnosticsCopied, value);
                CopyButtonDisplayText = value ? CopiedText : CopyText;
            }
        }

        public string CopyButtonDisplayText
        {
            get => _copyButtonDisplayText;
            set => this.RaiseAndSetIfChanged(ref _copyButtonDisplayText, value);
        }

        /// <summary>
        /// Filled from configuration at the start of each run, before any check, and appended as
        /// the last block of the copied report.
        /// </summary>
        private string _diagEnvironmentInfo = string.Empty;
        public string DiagEnvironmentInfo
        {
            get => _diagEnvironmentInfo;
            set => this.RaiseAndSetIfChanged(ref _diagEnvironmentInfo, value);
        }

        public ReactiveCommand<Unit, Unit> FixFirewallCommand { get; }
        public ReactiveCommand<Unit, Unit> CopyDiagnosticsCommand { get; }
        public ReactiveCommand<Unit, Unit> CloseCommand { get; }
        public ReactiveCommand<Unit, Unit> RetryCommand { get; }

        /// <summary>
        /// Handle awaits whatever handler the view registers for this interaction; the view model
        /// only supplies the report text and never touches the clipboard itself.
        /// </summary>
        public Interaction<string, Unit> CopyToClipboardInteraction { get; } = new Interaction<string, Unit>();

        public DiagnosticsWindowViewModel()
        {
            // The body is empty, so any effect of closing comes from whatever subscribes to this
            // command.
            CloseCommand = ReactiveCommand.Create(() => { }, outputScheduler: RxApp.MainThreadScheduler);

            RetryCommand = ReactiveCommand.Create(() =>
            {
                AnalyticsService.TrackUiClick("action-launcher", "retry-diagnostics", "Retry Diagnostics");
                // RunConnectionDiagnosticsAsync is async void, so this command completes as soon
                // as the run reaches its first await. The run carries on and reports only through
                // properties.
                RunConnectionDiagnosticsAsync();
            }, outputScheduler: RxApp.MainThreadScheduler);

            FixFirewallCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                AnalyticsService.TrackUiClick("action-launcher", "fix-firewall", "Fix Firewall");
                // The repair is awaited before the rerun, so the new run's firewall check sees the
                // changed rules. An exception from the repair skips the rerun and surfaces through
                // the command.
                await FirewallService.FixBlockRuleAsync();
                RunConnectionDiagnosticsAsync();
            }, outputScheduler: RxApp.MainThreadScheduler);

            CopyDiagnosticsCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                AnalyticsService.TrackUiClick("action-launcher", "copy-diagnostics", "Copy Diagnostics");

                string diagnosticsContent = BuildDiagnosticsText();

                await CopyToClipboardInteraction.Handle(diagnosticsContent);
                // The flag is set only after the handler completes, held for 3000 ms, then reset,
                // so the button shows the copied label for about three seconds. The command cannot
                // execute again while its task is still running, so repeated clicks in that window
                // do not stack.
                DiagnosticsCopied = true;
                await Task.Delay(3000);
                DiagnosticsCopied = false;
            }, outputScheduler: RxApp.MainThreadScheduler);

            // Always run diagnostics automatically when window opens.
            RunConnectionDiagnosticsAsync();
        }

        /// <summary>
        /// Matches substrings of the inner exception's message when there is one, otherwise the
        /// exception's own message, and the first matching rule wins. Unmatched messages are
        /// returned unchanged, and host only fills the wording, falling back to a generic phrase
        /// when empty. Example: an exception wrapping "No such host is known" with host "a.example"
        /// returns the DNS sentence naming a.example.
        /// </summary>
        private static string GetFriendlyErrorMessage(Exception ex, string host = "")
        {
            string message = ex.InnerException?.Message ?? ex.Message;

            if (message.Contains("No such host is known", StringComparison.OrdinalIgnoreCase))
                return $"No internet connection — DNS cannot resolve {(string.IsNullOrEmpty(host) ? "the host" : host)}. Check that your Wi-Fi or Ethernet is enabled.";
            if (message.Contains("A socket operation was attempted to an unreachable network", StringComparison.OrdinalIgnoreCase) ||
                message.Contains("Network is unreachable", StringComparison.OrdinalIgnoreCase))
                return "No internet connection — Network is unreachable. Check that your Wi-Fi or Ethernet is connected.";
            // This rule sees the full refusal wording first, so the shorter "actively refused"
            // rule below only catches other messages that contain that phrase.
            if (message.Contains("No connection could be made because the target machine actively refused it", StringComparison.OrdinalIgnoreCase) ||
                message.Contains("Connection refused", StringComparison.OrdinalIgnoreCase))
                return $"Connection refused — The server at {(string.IsNullOrEmpty(host) ? "the target" : host)} is not accepting connections.";
            if (message.Contains("The remote name could not be resolved", StringComparison.OrdinalIgnoreCase))
                return $"DNS resolution failed — Cannot find server {(string.IsNullOrEmpty(host) ? "" : host)}. Check your internet connection.";
            if (message.Contains("actively refused", StringComparison.OrdinalIgnoreCase))
                return $"Connection refused by {(string.IsNullOrEmpty(host) ? "the server" : host)}. The service may be down.";
            // The type test is on the outer exception, so a TaskCanceledException maps to the
            // timeout sentence even when its message does not say "timed out".
            if (message.Contains("timed out", StringComparison.OrdinalIgnoreCase) || ex is TaskCanceledException)
                return "Request timed out — The server took too long to respond. Check your internet connection or try again.";
            // Any message mentioning SSL or TLS, in any letter case, lands here, but only if none
            // of the rules above matched.
            if (message.Contains("SSL", StringComparison.OrdinalIgnoreCase) || message.Contains("TLS", StringComparison.OrdinalIgnoreCase))
                return $"SSL/TLS error — Secure connection failed to {(string.IsNullOrEmpty(host) ? "the server" : host)}. Your system clock or certificates may be incorrect.";

            return message;
        }

        /// <summary>
        /// Callers can neither await this method nor see its exceptions, so the whole body sits in
        /// a try whose catch logs to file and whose finally always ends the running state. Checks
        /// run strictly in sequence. If every request runs to its timeout, the HTTP-based steps
        /// alone add up to about 70 seconds (4 × 5 s plus 5 × 10 s).
        /// </summary>
        public async void RunConnectionDiagnosticsAsync()
        {
            try
            {
                DiagnosticsRunCount++;
                // Example: the constructor's run shows the plain running text, and pressing Retry
                // makes the count 2 and formats the attempt text with 2.
                DiagnosticsStatusText = DiagnosticsRunCount > 1
                    ? string.Format(DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_RunningStatusAttempt), DiagnosticsRunCount)
                    : DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_RunningStatus);
                IsDiagnosticsRunning = true;
                DiagnosticsCompleted = false;
                AllDiagnosticsOk = false;
                HasDiagnosticErrors = false;

                // Every result is reset before any network work, so stale results from a previous
                // run never mix with new ones. A check that is never reached keeps "Checking..."
                // and a false flag, which keeps AllDiagnosticsOk false.
                DiagInternetResult = "Checking...";
                DiagApiHealthResult = "Checking...";
                DiagDnsResult = "Checking...";
                DiagCdnResult = "Checking...";
                DiagSystemMirrorResult = "Checking...";
                DiagSslResult = "Checking...";
                DiagClockResult = "Checking...";
                DiagFirewallResult = "Checking...";
                DiagInternetSuccess = false;
                DiagApiHealthSuccess = false;
                DiagDnsSuccess = false;
                DiagCdnSuccess = false;
                DiagSystemMirrorSuccess = false;
                DiagSslSuccess = false;
                DiagClockSuccess = false;
                DiagFirewallSuccess = false;

                _rawInternetError = string.Empty;
                _rawDnsError = string.Empty;
                _rawApiHealthError = string.Empty;
                _rawCdnError = string.Empty;
                _rawSystemMirrorError = string.Empty;
                _rawSslError = string.Empty;
                _rawClockError = string.Empty;
                _rawFirewallError = string.Empty;

                // Missing configuration values are shown as placeholders so the environment line
                // is always complete; these strings feed only the display and the copied report.
                string backendUrl = LauncherConfig.BACKEND_URL ?? "(not set)";
                string cdnUrl = LauncherConfig.LAUNCHERS_HOST_URL ?? "(not set)";
                string sentryEnv = LauncherSettings.Get("SentryEnvironment") ?? "(not set)";
                string buildId = LauncherSettings.Get("LauncherBuildId") ?? "0";
                long launcherId = LauncherConfig.LAUNCHER_ID;

                DiagEnvironmentInfo = $"Environment: {sentryEnv} | Build: {buildId} | Launcher ID: {launcherId}\nBackend: {backendUrl}\nCDN: {cdnUrl}";

                // Shared by the health, CDN, mirror and clock requests, and its 10-second Timeout
                // also sizes the SSL check's cancellation. It is disposed when the outer try block
                // ends, after the last check.
                using var httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

                // Test 1: Internet connectivity
                try
                {
                    // When ConnectivityCheckUrls is non-empty, each ';'-separated entry becomes a
                    // target labelled with its own host. ToArray parses them all up front, so an
                    // entry that is not an absolute URI, including an empty one from a trailing
                    // ';', throws and the catch below fails the whole check without trying any
                    // endpoint.
                    var swOverall = System.Diagnostics.Stopwatch.StartNew();
                    bool internetOk = false;
                    string internetDetail = string.Empty;
                    // Only the most recent endpoint failure is kept, so the raw report shows why
                    // the final attempt failed; swOverall is reported only when every endpoint
                    // fails.
                    string lastError = string.Empty;

                    // Use multiple independent endpoints — no single point of failure
                    // ConnectivityCheckUrls (';'-separated) in the sidecar replaces the public hosts.
                    var connectivityTargets = LauncherSettings.Get("ConnectivityCheckUrls") is { Length: > 0 } checkUrls
                        ? checkUrls.Split(';').Select(u => (u, new Uri(u).Host)).ToArray() : new[]
                    {
                        ("http://www.msftconnecttest.com/connecttest.txt", "Microsoft"),
                        ("http://captive.apple.com", "Apple"),
                        ("https://www.baidu.com", "Baidu"),
                        ("https://google.com/", "Google"),
                    };

                    // Each endpoint gets at most 5 seconds, so with the four built-in targets an
                    // offline machine can wait about 20 seconds here.
                    using var connectivityClient = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
                    foreach (var (url, label) in connectivityTargets)
                    {
                        try
                        {
                            var swCheck = System.Diagnostics.Stopwatch.StartNew();
                            var response = await connectivityClient.GetAsync(url);
                            swCheck.Stop();
                            // Any HTTP response counts as connectivity whatever its status code,
                            // and the first one stops the loop; only an exception moves on to the
                            // next target. Example: the first target throws and the second answers
                            // 200 after 85 ms, giving "OK (200) via <label> — 85ms".
                            internetOk = true;
                            internetDetail = $"OK ({(int)response.StatusCode}) via {label} — {swCheck.ElapsedMilliseconds}ms";
                            break;
                        }
                        catch (Exception endpointEx)
                        {
                            lastError = endpointEx.InnerException?.Message ?? endpointEx.Message;
                        }
                    }
                    swOverall.Stop();

                    if (internetOk)
                    {
                        DiagInternetSuccess = true;
                        DiagInternetResult = internetDetail;
                    }
                    else
                    {
                        DiagInternetSuccess = false;
                        _rawInternetError = lastError;
                        DiagInternetResult = $"Failed — All connectivity endpoints unreachable — {swOverall.ElapsedMilliseconds}ms. Check your internet connection.";
                    }
                }
                catch (Exception ex)
                {
                    DiagInternetSuccess = false;
                    _rawInternetError = ex.InnerException?.Message ?? ex.Message;
                    // Reached only when building the target list throws, since each request's
                    // exceptions are caught inside the loop.
                    DiagInternetResult = "Failed — " + GetFriendlyErrorMessage(ex);
                }
                // Test DNS resolution
                try
                {
                    // The built-in host is used unless BACKEND_URL is set and parses as a URI; a
                    // parse failure is swallowed and keeps the default. The same fallback is
                    // repeated in each catch below so the error message names the host that was
                    // tried.
                    string host = "api.service-backend.example";
                    if (!string.IsNullOrWhiteSpace(LauncherConfig.BACKEND_URL))
                    {
                        try { host = new Uri(LauncherConfig.BACKEND_URL).Host; } catch { }
                    }

                    var sw = System.Diagnostics.Stopwatch.StartNew();
                    var addresses = await Dns.GetHostAddressesAsync(host);
                    sw.Stop();

                    // An empty address list fails the check without an exception, so the raw error
                    // stays empty in that case.
                    DiagDnsSuccess = addresses.Length > 0;
                    _rawDnsError = string.Empty;
                    DiagDnsResult = DiagDnsSuccess
                        ? $"OK — {host} → {string.Join(", ", System.Linq.Enumerable.Select(addresses, a => a.ToString()))} — {sw.ElapsedMilliseconds}ms"
                        : "Failed — No addresses found for " + host;
                }
                catch (Exception ex)
                {
                    DiagDnsSuccess = false;
                    string host = "api.service-backend.example";
                    if (!string.IsNullOrWhiteSpace(LauncherConfig.BACKEND_URL))
                    {
                        try { host = new Uri(LauncherConfig.BACKEND_URL).Host; } catch { }
                    }
                    _rawDnsError = ex.InnerException?.Message ?? ex.Message;
                    // The friendly text gets the host, while the raw field keeps the unmodified
                    // message for the copied report.
                    DiagDnsResult = "Failed — " + GetFriendlyErrorMessage(ex, host);
                }

                // Test 2: API health
                try
                {
                    string healthUrl = string.IsNullOrWhiteSpace(LauncherConfig.BACKEND_URL)
                        ? "https://api.service-backend.example/api/health"
                        : $"{LauncherConfig.BACKEND_URL.TrimEnd('/')}/health";

                    var sw = System.Diagnostics.Stopwatch.StartNew();
                    var apiResponse = await httpClient.GetAsync(healthUrl);
                    // Reading the body happens before the stopwatch stops, so the reported time
                    // includes downloading it.
                    string body = await apiResponse.Content.ReadAsStringAsync();
                    sw.Stop();

                    // Only a 2xx status counts as healthy, and the response body is appended
                    // verbatim to the result whether the check passes or fails.
                    DiagApiHealthSuccess = apiResponse.IsSuccessStatusCode;
                    DiagApiHealthResult = DiagApiHealthSuccess
                        ? $"OK ({(int)apiResponse.StatusCode}) — {sw.ElapsedMilliseconds}ms — {body}"
                        : $"Failed — Status {(int)apiResponse.StatusCode} ({apiResponse.StatusCode}) — {sw.ElapsedMilliseconds}ms — {body}";
                }
                catch (Exception ex)
                {
                    DiagApiHealthSuccess = false;
                    string host = "api.service-backend.example";
                    if (!string.IsNullOrWhiteSpace(LauncherConfig.BACKEND_URL))
                    {
                        try { host = new Uri(LauncherConfig.BACKEND_URL).Host; } catch { }
                    }
                    _rawApiHealthError = ex.InnerException?.Message ?? ex.Message;
                    DiagApiHealthResult = "Failed — " + GetFriendlyErrorMessage(ex, host);
                }

                // Test 3: CDN reachability
                try
                {
                    string cdnConnUrl = LauncherConfig.LAUNCHERS_HOST_URL;
                    if (!string.IsNullOrWhiteSpace(cdnConnUrl))
                    {
                        var sw = System.Diagnostics.Stopwatch.StartNew();
                        var cdnRequest = new HttpRequestMessage(HttpMethod.Head, cdnConnUrl);
                        var cdnResponse = await httpClient.SendAsync(cdnRequest);
                        sw.Stop();

                        // Any status below 500 counts as reachable, so 403 or 404 still pass and
                        // only server errors fail the check.
                        DiagCdnSuccess = (int)cdnResponse.StatusCode < 500;
                        DiagCdnResult = DiagCdnSuccess
                            ? $"OK ({(int)cdnResponse.StatusCode}) — {sw.ElapsedMilliseconds}ms — {cdnConnUrl}"
                            : $"Failed — Status {(int)cdnResponse.StatusCode} ({cdnResponse.StatusCode}) — {sw.ElapsedMilliseconds}ms — {cdnConnUrl}";
                    }
                    else
                    {
                        // An unset CDN URL fails the check and so keeps AllDiagnosticsOk false,
                        // unlike the mirror check below, where an unset URL passes; no raw error
                        // is recorded.
                        DiagCdnSuccess = false;
                        DiagCdnResult = "Skipped — LaunchersHostUrl not configured";
                    }
                }
                catch (Exception ex)
                {
                    DiagCdnSuccess = false;
                    // Defaults to empty, which makes GetFriendlyErrorMessage use its generic
                    // wording when the URL is unset or unparsable.
                    string cdnHost = "";
                    if (!string.IsNullOrWhiteSpace(LauncherConfig.LAUNCHERS_HOST_URL))
                    {
                        try { cdnHost = new Uri(LauncherConfig.LAUNCHERS_HOST_URL).Host; } catch { }
                    }
                    DiagCdnResult = "Failed — " + GetFriendlyErrorMessage(ex, cdnHost);
                    _rawCdnError = ex.InnerException?.Message ?? ex.Message;
                }

                // Test 4: System Mirror reachability
                try
                {
                    string systemMirrorConnUrl = LauncherConfig.SYSTEM_MIRROR_HOST_URL;
                    if (!string.IsNullOrWhiteSpace(systemMirrorConnUrl))
                    {
                        var sw = System.Diagnostics.Stopwatch.StartNew();
                        var systemMirrorRequest = new HttpRequestMessage(HttpMethod.Head, systemMirrorConnUrl);
                        var systemMirrorResponse = await httpClient.SendAsync(systemMirrorRequest);
                        sw.Stop();

                        // Same HEAD probe and same below-500 rule as the CDN check.
                        DiagSystemMirrorSuccess = (int)systemMirrorResponse.StatusCode < 500;
                        DiagSystemMirrorResult = DiagSystemMirrorSuccess
                            ? $"OK ({(int)systemMirrorResponse.StatusCode}) — {sw.ElapsedMilliseconds}ms — {systemMirrorConnUrl}"
                            : $"Failed — Status {(int)systemMirrorResponse.StatusCode} ({systemMirrorResponse.StatusCode}) — {sw.ElapsedMilliseconds}ms — {systemMirrorConnUrl}";
                    }
                    else
                    {
                        // Unlike the CDN check, an unset mirror URL counts as passing.
                        DiagSystemMirrorSuccess = true;
                        DiagSystemMirrorResult = "Skipped — not configured";
                    }
                }
                catch (Exception ex)
                {
                    DiagSystemMirrorSuccess = false;
                    string systemMirrorHost = "";
                    if (!string.IsNullOrWhiteSpace(LauncherConfig.SYSTEM_MIRROR_HOST_URL))
                    {
                        try { systemMirrorHost = new Uri(LauncherConfig.SYSTEM_MIRROR_HOST_URL).Host; } catch { }
                    }
                    DiagSystemMirrorResult = "Failed — " + GetFriendlyErrorMessage(ex, systemMirrorHost);
                    _rawSystemMirrorError = ex.InnerException?.Message ?? ex.Message;
                }

                // Test 5: SSL certificate check
                try
                {
                    string sslHost = "api.service-backend.example";
                    int sslPort = 443;
                    if (!string.IsNullOrWhiteSpace(LauncherConfig.BACKEND_URL))
                    {
                        try
                        {
                            var uri = new Uri(LauncherConfig.BACKEND_URL);
                            sslHost = uri.Host;
                            // Uri.Port supplies the scheme's default when the URL gives none, so
                            // https yields 443 and http yields 80; a parse failure keeps 443 and
                            // the built-in host.
                            sslPort = uri.Port;
                        }
                        catch { }
                    }

                    // Skip SSL check for localhost
                    if (sslHost == "localhost" || sslHost == "127.0.0.1")
                    {
                        DiagSslSuccess = true;
                        DiagSslResult = "Skipped — localhost (" + sslHost + ")";
                    }
                    else
                    {
                        using var sslClient = new TcpClient();
                        // One token bounds the TCP connect and the TLS handshake together by the
                        // HttpClient's 10 seconds in total, not 10 seconds per step.
                        using var sslCts = new CancellationTokenSource(httpClient.Timeout);
                        var sw = System.Diagnostics.Stopwatch.StartNew();
                        await sslClient.ConnectAsync(sslHost, sslPort, sslCts.Token);
                        // The validation callback returns true for every certificate, so the
                        // handshake completes and the certificate can be read even when validation
                        // would fail. This check therefore reports only the expiry date and
                        // issuer.
                        using var sslStream = new SslStream(sslClient.GetStream(), false, (_, _, _, _) => true);
                        await sslStream.AuthenticateAsClientAsync(new SslClientAuthenticationOptions { TargetHost = sslHost }, sslCts.Token);
                        sw.Stop();

                        var cert = sslStream.RemoteCertificate;
                        if (cert != null)
                        {
                            var cert2 = new X509Certificate2(cert);
                            var notAfter = cert2.NotAfter;
                            var issuer = cert2.Issuer;
                            // TimeSpan.Days truncates toward zero, so 30.7 days left gives 30 and
                            // passes. Less than one whole day on either side of NotAfter gives 0,
                            // which fails and is shown as EXPIRED, 0 days ago.
                            var daysUntilExpiry = (notAfter - DateTime.UtcNow).Days;

                            DiagSslSuccess = daysUntilExpiry > 0;
                            DiagSslResult = DiagSslSuccess
                                ? $"OK — {sslHost} — Expires: {notAfter:yyyy-MM-dd} ({daysUntilExpiry} days) — Issuer: {issuer} — {sw.ElapsedMilliseconds}ms"
                                : $"EXPIRED — {sslHost} — Expired: {notAfter:yyyy-MM-dd} ({Math.Abs(daysUntilExpiry)} days ago) — Issuer: {issuer}";
                        }
                        else
                        {
                            DiagSslSuccess = false;
                            DiagSslResult = "Failed — No certificate received from " + sslHost;
                        }
                    }
                }
                catch (Exception ex)
                {
                    DiagSslSuccess = false;
                    string sslErrHost = "api.service-backend.example";
                    if (!string.IsNullOrWhiteSpace(LauncherConfig.BACKEND_URL))
                    {
                        try { sslErrHost = new Uri(LauncherConfig.BACKEND_URL).Host; } catch { }
                    }
                    DiagSslResult = "Failed — " + GetFriendlyErrorMessage(ex, sslErrHost);
                    _rawSslError = ex.InnerException?.Message ?? ex.Message;
                }

                // Test 6: System clock drift check
                try
                {
                    string ntpHealthUrl = string.IsNullOrWhiteSpace(LauncherConfig.BACKEND_URL)
                        ? "https://api.service-backend.example/api/health"
                        : $"{LauncherConfig.BACKEND_URL.TrimEnd('/')}/health";

                    // A separate request to the same health URL as the API check. Only its Date
                    // response header is used, so the status code does not affect this check.
                    var ntpResponse = await httpClient.GetAsync(ntpHealthUrl);
                    var serverDate = ntpResponse.Headers.Date;

                    if (serverDate != null)
                    {
                        var serverTime = serverDate.Value.UtcDateTime;
                        var localTime = DateTime.UtcNow;
                        // The absolute difference means a fast clock and a slow clock are treated
                        // alike. Example: a local time of 12:00:00 and a server time of 11:57:30
                        // give 150.0 s, which is not under 120, so the result is WARNING and the
                        // flag fails.
                        var drift = Math.Abs((localTime - serverTime).TotalSeconds);

                        DiagClockSuccess = drift < 120; // < 2 minutes
                        DiagClockResult = DiagClockSuccess
                            ? $"OK — Drift: {drift:F1}s — Local: {localTime:HH:mm:ss} UTC — Server: {serverTime:HH:mm:ss} UTC"
                            : $"WARNING — Drift: {drift:F1}s — Local: {localTime:HH:mm:ss} UTC — Server: {serverTime:HH:mm:ss} UTC — Clock may cause SSL/auth failures";
                    }
                    else
                    {
                        // With no Date header there is nothing to compare against, so the check
                        // passes and shows only the local time.
                        DiagClockSuccess = true;
                        DiagClockResult = $"OK — No server Date header — Local: {DateTime.UtcNow:yyyy-MM-dd HH:mm:ss} UTC";
                    }
                }
                catch (Exception ex)
                {
                    DiagClockSuccess = false;
                    string clockHost = "api.service-backend.example";
                    if (!string.IsNullOrWhiteSpace(LauncherConfig.BACKEND_URL))
                    {
                        try { clockHost = new Uri(LauncherConfig.BACKEND_URL).Host; } catch { }
                    }
                    // Unlike the other failure texts, this one also appends the local UTC time, so
                    // the report shows the clock reading even when the server could not be
                    // reached.
                    DiagClockResult = $"Failed — {GetFriendlyErrorMessage(ex, clockHost)} — Local: {DateTime.UtcNow:yyyy-MM-dd HH:mm:ss} UTC";
                    _rawClockError = ex.InnerException?.Message ?? ex.Message;
                }

                // Test 7: Windows Firewall block rules
                try
                {
                    // Packaged installs and non-Windows systems skip the check and count as
                    // passing; only the Windows branch queries FirewallService.
                    if (PackagedAppInfo.IsPackaged)
                    {
                        DiagFirewallSuccess = true;
                        DiagFirewallResult = "Skipped — Store package";
                    }
                    else if (OperatingSystem.IsWindows())
                    {
                        bool hasBlockRule = await FirewallService.HasBlockRuleAsync();
                        // A detected outbound block rule fails the check; FixFirewallCommand is
                        // the path that calls the repair and then reruns the checks.
                        DiagFirewallSuccess = !hasBlockRule;
                        if (!hasBlockRule)
                        {
                            DiagFirewallResult = "OK — No block rules detected";
                        }
                        else
                        {
                            DiagFirewallResult = "BLOCKED — Outbound block rule detected for this application";
                        }
                    }
                    else
                    {
                        DiagFirewallSuccess = true;
                        DiagFirewallResult = "Skipped — Not Windows";
                    }
                }
                catch (Exception ex)
                {
                    DiagFirewallSuccess = false;
                    // No host is passed, so any wording that names a host falls back to its
                    // generic phrase.
                    DiagFirewallResult = "Failed — " + GetFriendlyErrorMessage(ex);
                    _rawFirewallError = ex.InnerException?.Message ?? ex.Message;
                }
            }
            catch (Exception ex)
            {
                // Reached only by exceptions thrown outside the per-check try blocks. Only the
                // outer message is logged and no result text changes, so checks that were never
                // reached keep "Checking...".
                App.LogErrorToFile($"DiagnosticsWindowViewModel.RunConnectionDiagnosticsAsync(): Error - {ex.Message}");
            }
            finally
            {
                IsDiagnosticsRunning = false;
                // Set in finally, so the window leaves its running state even when a run aborts
                // part way.
                DiagnosticsCompleted = true;
                // Aggregate: all defined diagnostics must pass
                AllDiagnosticsOk =
                    DiagInternetSuccess &&
                    DiagDnsSuccess &&
                    DiagApiHealthSuccess &&
                    DiagCdnSuccess &&
                    DiagSystemMirrorSuccess &&
                    DiagSslSuccess &&
                    DiagClockSuccess &&
                    DiagFirewallSuccess;
                // Always the inverse of the aggregate, so the view can bind to either; each
                // skipped check counts by the flag its branch set.
                HasDiagnosticErrors = !AllDiagnosticsOk;
            }
        }

        /// <summary>
        /// Builds the plain-text report in the order the checks run, each result line followed by
        /// its Raw Error line when one was recorded, then a blank line and the environment info. It
        /// reads the current properties, so copying during a run exports partial results with
        /// "Checking..." lines.
        /// </summary>
        private string BuildDiagnosticsText()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine($"=== Game Launcher Diagnostics (Attempt {DiagnosticsRunCount}) ===");
            sb.AppendLine($"Internet: {DiagInternetResult}");
            if (!string.IsNullOrEmpty(_rawInternetError)) sb.AppendLine($"  Raw Error: {_rawInternetError}");
            sb.AppendLine($"DNS Resolution: {DiagDnsResult}");
            if (!string.IsNullOrEmpty(_rawDnsError)) sb.AppendLine($"  Raw Error: {_rawDnsError}");
            sb.AppendLine($"API Health: {DiagApiHealthResult}");
            if (!string.IsNullOrEmpty(_rawApiHealthError)) sb.AppendLine($"  Raw Error: {_rawApiHealthError}");
            sb.AppendLine($"CDN Reachability: {DiagCdnResult}");
            if (!string.IsNullOrEmpty(_rawCdnError)) sb.AppendLine($"  Raw Error: {_rawCdnError}");
            sb.AppendLine($"System Mirror (BunnyCDN): {DiagSystemMirrorResult}");
            if (!string.IsNullOrEmpty(_rawSystemMirrorError)) sb.AppendLine($"  Raw Error: {_rawSystemMirrorError}");
            sb.AppendLine($"SSL Certificate: {DiagSslResult}");
            if (!string.IsNullOrEmpty(_rawSslError)) sb.AppendLine($"  Raw Error: {_rawSslError}");
            sb.AppendLine($"System Clock: {DiagClockResult}");
            if (!string.IsNullOrEmpty(_rawClockError)) sb.AppendLine($"  Raw Error: {_rawClockError}");
            sb.AppendLine($"Windows Firewall: {DiagFirewallResult}");
            if (!string.IsNullOrEmpty(_rawFirewallError)) sb.AppendLine($"  Raw Error: {_rawFirewallError}");
            sb.AppendLine();
            sb.AppendLine(DiagEnvironmentInfo);
            return sb.ToString();
        }

        /// <summary>
        /// Reloads every localized label from DesktopLocalization. Result texts are left alone
        /// because the run builds them in fixed English.
        /// </summary>
        public void RefreshLocalization()
        {
            WindowTitleText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_WindowTitle);
            CloseButtonText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_Close);
            DiagnosticsTitleText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_Title);
            RunningDescriptionText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_RunningDescription);
            AllChecksPassedText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_AllChecksPassed);
            AllChecksPassedDescriptionText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_AllChecksPassedDescription);
            StillExperiencingIssuesText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_StillExperiencingIssues);
            VPNStepText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_VPNStep);
            VPNRegionNoteText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_VPNRegionNote);
            FixFirewallRulesText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_FixFirewallRules);
            DiagnosticsHeaderText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_Header);
            CopyText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_Copy);
            CopiedText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_Copied);
            // Recomputed here because CopyText and CopiedText changed without the
            // DiagnosticsCopied setter running.
            CopyButtonDisplayText = DiagnosticsCopied ? CopiedText : CopyText;

            // While a run is in progress this repeats the run's own attempt-numbered formatting in
            // the new language.
            if (IsDiagnosticsRunning)
            {
                DiagnosticsStatusText = DiagnosticsRunCount > 1
                    ? string.Format(DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_RunningStatusAttempt), DiagnosticsRunCount)
                    : DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_RunningStatus);
            }
            else
            {
                // When idle, the status is set to the plain running text without the attempt
                // number, even after several runs.
                DiagnosticsStatusText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Diagnostics_RunningStatus);
            }

            // The connection-error texts come from the Home localization IDs rather than the
            // Diagnostics ones and are refreshed here together with the rest.
            ConnectionErrorTitle = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Home_ConnectionErrorTitle);
            ConnectionErrorMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Home_ConnectionErrorMessage);
            ConnectionErrorStep1 = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Home_ConnectionErrorStep1);
            ConnectionErrorStep3 = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Home_ConnectionErrorStep3);
            ConnectionErrorStep4 = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Home_ConnectionErrorStep4);
            ConnectionErrorStep5 = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Home_ConnectionErrorStep5);
            RetryButtonText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Home_ConnectionErrorRetryButton);
        }
    }
}
