/*
 * Wraps one Alert as a row in the alert dropdown, exposing its message, upper-cased type label,
 * icon, brush, optional local date and expand/collapse state. The constructor fixes the icon,
 * brush, date text and whether an expand button is offered. After that, ToggleExpand is the only
 * thing that changes state; it flips IsExpanded and updates the three display properties that
 * depend on it. Clicking the row raises OpenUrlInteraction only when the alert is interactable and
 * has a non-empty URL. Whoever registers a handler on it supplies the bool result; the dropdown's
 * parent view model forwards it.
 */
using Avalonia.Input;
using Avalonia.Media;
using ReactiveUI;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using GameLauncher.Models.News;

namespace GameLauncher.ViewModels.News
{
    /// <summary>
    /// View model for individual alert items in the News Alert dropdown
    /// </summary>
    public class NavBarAlertItemViewModel : ReactiveObject
    {
        private readonly Alert _alert;
        private bool _isExpanded;
        private bool _showExpandButton;
        /// <summary>
        /// The constructor never sets this, so it holds the enum's default until ToggleExpand first
        /// runs.
        /// </summary>
        private TextWrapping _messageTextWrapping;

        // Bound properties
        public bool IsExpanded
        {
            get => _isExpanded;
            set => this.RaiseAndSetIfChanged(ref _isExpanded, value);
        }

        public string ExpandIcon
        {
            get => _expandIcon;
            set => this.RaiseAndSetIfChanged(ref _expandIcon, value);
        }

        public bool ShowExpandButton
        {
            get => _showExpandButton;
            set => this.RaiseAndSetIfChanged(ref _showExpandButton, value);
        }

        public TextWrapping MessageTextWrapping
        {
            get => _messageTextWrapping;
            set => this.RaiseAndSetIfChanged(ref _messageTextWrapping, value);
        }

        /// <summary>
        /// These starting values match what ToggleExpand sets when IsExpanded returns to false.
        /// </summary>
        private string _expandIcon = "fa-chevron-down";
        private TextTrimming _messageTextTrimming = TextTrimming.WordEllipsis;

        public TextTrimming MessageTextTrimming
        {
            get => _messageTextTrimming;
            set => this.RaiseAndSetIfChanged(ref _messageTextTrimming, value);
        }

        public string Message => _alert.Message;
        /// <summary>
        /// Uses the enum member name upper-cased, so AlertType.CRITICAL yields "CRITICAL".
        /// </summary>
        public string AlertTypeName => _alert.AlertType.ToString().ToUpperInvariant();
        /// <summary>
        /// Needs both the model flag and a non-empty URL, so a flagged alert without a URL stays
        /// unclickable.
        /// </summary>
        public bool IsInteractable => _alert.IsInteractable && !string.IsNullOrEmpty(_alert.InteractionURL);
        public string InteractionURL => _alert.InteractionURL;

        // Computed properties
        public string AlertIcon { get; }
        public ISolidColorBrush AlertTypeColor { get; }
        public string FormattedDate { get; }
        public bool ShowDate { get; }

        /// <summary>
        /// A new Cursor is built on every read.
        /// </summary>
        public Cursor CursorType => IsInteractable ? new Cursor(StandardCursorType.Hand) : new Cursor(StandardCursorType.Arrow);

        // Commands
        public ReactiveCommand<Unit, Unit> ToggleExpandCommand { get; }
        public ReactiveCommand<Unit, Unit> ItemClickedCommand { get; }

        // Interaction for opening URLs
        public Interaction<string, bool> OpenUrlInteraction { get; } = new();

        public NavBarAlertItemViewModel(Alert alert)
        {
            _alert = alert;

            // Show expand button if message is longer than 80 chars
            ShowExpandButton = !string.IsNullOrEmpty(alert.Message) && alert.Message.Length > 80;

            // Compute date display
            ShowDate = alert.ShowDate && alert.Date.HasValue;
            // The date is converted to local time before formatting as abbreviated month,
            // two-digit day and four-digit year. The month name follows the current culture.
            FormattedDate = ShowDate && alert.Date.HasValue
                ? alert.Date.Value.ToLocalTime().ToString("MMM dd, yyyy")
                : string.Empty;

            // Determine icon and color based on alert type
            switch (alert.AlertType)
            {
                case AlertType.CRITICAL:
                    AlertIcon = "fa-triangle-exclamation";
                    AlertTypeColor = new SolidColorBrush(Color.Parse("#EF4444"));
                    break;
                case AlertType.ALERT:
                    AlertIcon = "fa-circle-exclamation";
                    AlertTypeColor = new SolidColorBrush(Color.Parse("#F59E0B"));
                    break;
                case AlertType.ANNOUNCEMENT:
                // Any type other than CRITICAL or ALERT, including ANNOUNCEMENT, gets the
                // announcement look.
                default:
                    AlertIcon = "fa-bullhorn";
                    AlertTypeColor = new SolidColorBrush(Color.Parse("#00A8FF"));
                    break;
            }

            ToggleExpandCommand = ReactiveCommand.Create(ToggleExpand);
            // CreateFromTask keeps the command executing until the awaited URL handler finishes.
            ItemClickedCommand = ReactiveCommand.CreateFromTask(HandleItemClickedAsync);
        }

        private void ToggleExpand()
        {
            IsExpanded = !IsExpanded;
            // Icon, wrapping and trimming are recomputed from the new IsExpanded so all three stay
            // in step.
            ExpandIcon = IsExpanded ? "fa-chevron-up" : "fa-chevron-down";
            MessageTextWrapping = IsExpanded ? TextWrapping.Wrap : TextWrapping.NoWrap;
            MessageTextTrimming = IsExpanded ? TextTrimming.None : TextTrimming.WordEllipsis;
        }

        private async Task HandleItemClickedAsync()
        {
            // Unclickable rows finish without raising the interaction. For clickable rows,
            // ReactiveUI's Handle throws if no handler is registered, and the command reports that
            // through its ThrownExceptions.
            if (IsInteractable && !string.IsNullOrEmpty(InteractionURL))
            {
                // Trigger interaction
                await OpenUrlInteraction.Handle(InteractionURL);
            }
        }
    }
}
