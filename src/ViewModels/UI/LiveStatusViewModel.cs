/*
 * Turns appearance settings and live status snapshots into the text, color, tooltip and placement
 * flags that a status label binds to. ApplySettings resets the cached state and the tooltip, and
 * ApplySnapshot stores the latest feed result; both then run Refresh. Refresh chooses between the
 * off, static-text and feed modes, then calls UpdatePlacement to decide where the label appears.
 * ApplyLayout recomputes only the placement, based on whether the environment selector is visible
 * and whether the play button is compact. The last non-empty feed text and color are cached so
 * that a failed snapshot can show them again.
 */
using System;
using System.Globalization;
using Avalonia.Media;
using GameLauncher.Localization;
using GameLauncher.Services.LiveStatus;
using ReactiveUI;

namespace GameLauncher.ViewModels.UI
{
    public class LiveStatusViewModel : ReactiveObject
    {
        /// <summary>
        /// Placeholder in the online and offline format templates, replaced by the snapshot value
        /// using a case-insensitive match.
        /// </summary>
        private const string ValueToken = "{value}";

        private API.Models.AppModel.AppAppearanceSettings _settings;
        private LiveStatusSnapshot _snapshot;
        private bool _environmentSelectorVisible = true;
        /// <summary>
        /// Holds the last non-empty feed display and its brush for the "lastvalue" error behavior.
        /// ApplySettings clears both, so a value produced under older settings never reappears.
        /// </summary>
        private string _lastGoodText;
        private IBrush _lastGoodForeground;

        public string Text
        {
            get => _text;
            set => this.RaiseAndSetIfChanged(ref _text, value);
        }

        public IBrush Foreground
        {
            get => _foreground;
            set => this.RaiseAndSetIfChanged(ref _foreground, value);
        }

        public string Tooltip
        {
            get => _tooltip;
            set => this.RaiseAndSetIfChanged(ref _tooltip, value);
        }

        /// <summary>
        /// When this is false, UpdatePlacement clears all three placement flags, which hides the
        /// label wherever it would sit.
        /// </summary>
        public bool HasContent
        {
            get => _hasContent;
            set => this.RaiseAndSetIfChanged(ref _hasContent, value);
        }

        public bool ShowInEnvironmentRow
        {
            get => _showInEnvironmentRow;
            set => this.RaiseAndSetIfChanged(ref _showInEnvironmentRow, value);
        }

        public bool ShowAbovePlayButton
        {
            get => _showAbovePlayButton;
            set => this.RaiseAndSetIfChanged(ref _showAbovePlayButton, value);
        }

        public bool ShowInsidePlayButton
        {
            get => _showInsidePlayButton;
            set => this.RaiseAndSetIfChanged(ref _showInsidePlayButton, value);
        }

        private bool _compactPlayButton;

        private string _text = "";

        private IBrush _foreground = Brushes.White;

        private string _tooltip = "";

        private bool _hasContent;

        private bool _showInEnvironmentRow;

        private bool _showAbovePlayButton;

        private bool _showInsidePlayButton;

        public void ApplySettings(API.Models.AppModel.AppAppearanceSettings settings)
        {
            _settings = settings;
            // Clearing the snapshot means feed mode shows nothing until ApplySnapshot delivers a
            // fresh result under the new settings.
            _lastGoodText = null;
            _lastGoodForeground = null;
            _snapshot = null;
            Tooltip = ResolveTooltip(settings);
            Refresh();
        }

        public void ApplySnapshot(LiveStatusSnapshot snapshot)
        {
            _snapshot = snapshot;
            Refresh();
        }

        public void ApplyLayout(bool environmentSelectorVisible, bool compactPlayButton)
        {
            _environmentSelectorVisible = environmentSelectorVisible;
            _compactPlayButton = compactPlayButton;
            // A layout change cannot alter the text or color, so only placement is recomputed.
            UpdatePlacement();
        }

        private void Refresh()
        {
            var settings = _settings;
            // Null settings behave like "Off", and mode names ignore case. Any mode other than Off
            // or Static falls through to the feed path. Foreground is left unchanged here, so it
            // keeps its last color.
            if (settings == null || string.Equals(settings.LiveStatusMode, "Off", StringComparison.OrdinalIgnoreCase))
            {
                Text = "";
                HasContent = false;
                UpdatePlacement();
                return;
            }

            if (string.Equals(settings.LiveStatusMode, "Static", StringComparison.OrdinalIgnoreCase))
            {
                var staticText = settings.LiveStatusStaticText?.Trim() ?? "";
                Text = staticText;
                Foreground = ParseBrush(settings.LiveStatusStaticColor, Brushes.White);
                // Static text that is only whitespace trims to empty, which hides the label.
                HasContent = staticText.Length > 0;
                UpdatePlacement();
                return;
            }

            ApplyFeed(settings);
            UpdatePlacement();
        }

        private void ApplyFeed(API.Models.AppModel.AppAppearanceSettings settings)
        {
            var snapshot = _snapshot;
            if (snapshot == null)
            {
                Text = "";
                HasContent = false;
                return;
            }

            if (snapshot.Failed)
            {
                ApplyFailure(settings);
                return;
            }

            // A snapshot whose online state is unknown (null) is treated as online and gets the
            // online format and the green fallback color.
            var online = snapshot.IsOnline ?? true;
            var display = FormatValue(
                online ? settings.LiveStatusOnlineFormat : settings.LiveStatusOfflineFormat,
                snapshot,
                online);
            var color = ParseBrush(
                online ? settings.LiveStatusOnlineColor : settings.LiveStatusOfflineColor,
                online ? Brushes.LimeGreen : Brushes.IndianRed);

            Text = display;
            Foreground = color;
            HasContent = display.Length > 0;
            // Only a non-empty display updates the cache, so an empty result keeps the earlier
            // good value available for "lastvalue".
            if (HasContent)
            {
                _lastGoodText = display;
                _lastGoodForeground = color;
            }
        }

        private void ApplyFailure(API.Models.AppModel.AppAppearanceSettings settings)
        {
            // A missing behavior defaults to hiding the label. The value is trimmed and
            // lowercased, so " LastValue " matches "lastvalue", and any unrecognized value also
            // hides.
            var behavior = (settings.LiveStatusErrorBehavior ?? "Hide")
                .Trim()
                .ToLowerInvariant();

            switch (behavior)
            {
                case "text":
                    {
                        var fallback = settings.LiveStatusErrorText?.Trim() ?? "";
                        Text = fallback;
                        Foreground = ParseBrush(settings.LiveStatusOfflineColor, Brushes.IndianRed);
                        HasContent = fallback.Length > 0;
                        break;
                    }

                case "lastvalue":
                    Text = _lastGoodText ?? "";
                    // If nothing has been cached, the current foreground is kept rather than being
                    // reset.
                    Foreground = _lastGoodForeground ?? Foreground;
                    HasContent = !string.IsNullOrEmpty(_lastGoodText);
                    break;

                default:
                    Text = "";
                    HasContent = false;
                    break;
            }
        }

        /// <summary>
        /// A numeric Value takes precedence over Text and is formatted with group separators in the
        /// current culture, so template "{value} players" with Value 1500 gives "1,500 players" in
        /// en-US. An empty template returns the raw value, or the localized online/offline word
        /// when there is none. A template without the token is returned as fixed text. A template
        /// with the token but an empty raw value yields the localized word instead of a half-filled
        /// template.
        /// </summary>
        private static string FormatValue(string template, LiveStatusSnapshot snapshot, bool isOnline)
        {
            var raw = snapshot.Value.HasValue
                ? snapshot.Value.Value.ToString("N0", CultureInfo.CurrentCulture)
                : snapshot.Text?.Trim() ?? "";

            if (string.IsNullOrWhiteSpace(template))
                return raw.Length > 0 ? raw : DesktopLocalization.Get(isOnline ? DesktopLocalizationID.Desktop_Common_Online : DesktopLocalizationID.Desktop_Common_Offline);

            if (!template.Contains(ValueToken, StringComparison.OrdinalIgnoreCase))
                return template.Trim();

            if (raw.Length == 0)
                return DesktopLocalization.Get(isOnline ? DesktopLocalizationID.Desktop_Common_Online : DesktopLocalizationID.Desktop_Common_Offline);

            return template.Replace(ValueToken, raw, StringComparison.OrdinalIgnoreCase).Trim();
        }

        private static string ResolveTooltip(API.Models.AppModel.AppAppearanceSettings settings)
        {
            var custom = settings?.LiveStatusTooltip?.Trim();
            if (!string.IsNullOrEmpty(custom))
                return custom;

            // Used when the custom tooltip is absent, empty, or only whitespace.
            return DesktopTooltips.Instance.ServerStatus;
        }

        private void UpdatePlacement()
        {
            if (!HasContent)
            {
                ShowInEnvironmentRow = false;
                ShowAbovePlayButton = false;
                ShowInsidePlayButton = false;
                return;
            }

            var requested = (_settings?.LiveStatusPlacement ?? "Auto")
                .Trim();
            // The environment row is available only when the selector is shown and the play button
            // is not compact.
            var useEnvironmentRow = _environmentSelectorVisible && !_compactPlayButton;

            // "EnvironmentRow" falls back to AbovePlayButton when the row is unavailable. "Auto"
            // and any unrecognized value resolve the same way as "EnvironmentRow".
            // "InsidePlayButton" is honored whatever the layout.
            var placement = requested.ToLowerInvariant() switch
            {
                "environmentrow"
                    => useEnvironmentRow ? Placement.EnvironmentRow : Placement.AbovePlayButton,
                "aboveplaybutton"
                    => Placement.AbovePlayButton,
                "insideplaybutton"
                    => Placement.InsidePlayButton,
                _ => useEnvironmentRow ? Placement.EnvironmentRow : Placement.AbovePlayButton,
            };

            // Exactly one of the three flags ends up true whenever there is content.
            ShowInEnvironmentRow = placement == Placement.EnvironmentRow;
            ShowAbovePlayButton = placement == Placement.AbovePlayButton;
            ShowInsidePlayButton = placement == Placement.InsidePlayButton;
        }

        /// <summary>
        /// Null or blank input, and any string that Color.Parse rejects by throwing, both return
        /// the supplied fallback instead of raising an error.
        /// </summary>
        private static IBrush ParseBrush(string hex, IBrush fallback)
        {
            if (string.IsNullOrWhiteSpace(hex))
                return fallback;

            try
            {
                var color = Color.Parse(hex.Trim());
                return new SolidColorBrush(color);
            }
            catch
            {
                return fallback;
            }
        }

        /// <summary>
        /// Internal result of the placement decision, which UpdatePlacement maps onto the three
        /// public boolean flags.
        /// </summary>
        private enum Placement
        {
            EnvironmentRow,

            AbovePlayButton,

            InsidePlayButton,
        }
    }
}
