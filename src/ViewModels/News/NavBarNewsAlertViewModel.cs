/*
 * Drives the alert indicator and dropdown. SetAlerts turns a list of Alert models into item view
 * models, keeping only active ones ordered by DisplayOrder, and picks a summary icon and brush
 * from the most severe type present. Each item's OpenUrlInteraction is chained to this object's
 * own, so a view registers one handler here to serve every item. ClearAlerts empties the items,
 * drops HasAlerts and closes the dropdown. SetAlerts falls back to it for null, empty or
 * all-inactive input. AlertItems is swapped for a new collection on every call rather than
 * mutated.
 */
using Avalonia.Input;
using Avalonia.Media;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using GameLauncher.Models.News;

namespace GameLauncher.ViewModels.News
{
    /// <summary>
    /// View model for the NavBar's news alert dropdown
    /// </summary>
    public class NavBarNewsAlertViewModel : ReactiveObject
    {
        private bool _hasAlerts;
        private bool _isDropdownOpen;

        public bool HasAlerts
        {
            get => _hasAlerts;
            set => this.RaiseAndSetIfChanged(ref _hasAlerts, value);
        }

        public bool IsDropdownOpen
        {
            get => _isDropdownOpen;
            set => this.RaiseAndSetIfChanged(ref _isDropdownOpen, value);
        }

        public string MostCriticalIcon
        {
            get => _mostCriticalIcon;
            set => this.RaiseAndSetIfChanged(ref _mostCriticalIcon, value);
        }

        public ISolidColorBrush MostCriticalColor
        {
            get => _mostCriticalColor;
            set => this.RaiseAndSetIfChanged(ref _mostCriticalColor, value);
        }

        public ObservableCollection<NavBarAlertItemViewModel> AlertItems
        {
            get => _alertItems;
            set => this.RaiseAndSetIfChanged(ref _alertItems, value);
        }

        private string _mostCriticalIcon = "fa-bell";
        private ISolidColorBrush _mostCriticalColor = new SolidColorBrush(Colors.White);
        /// <summary>
        /// SetAlerts and ClearAlerts replace this collection wholesale, so views depend on the
        /// AlertItems property-change notification rather than on collection-change events.
        /// </summary>
        private ObservableCollection<NavBarAlertItemViewModel> _alertItems = new();

        public ReactiveCommand<Unit, Unit> ToggleDropdownCommand { get; }

        // Interaction for opening URLs
        public Interaction<string, bool> OpenUrlInteraction { get; } = new();

        public NavBarNewsAlertViewModel()
        {
            ToggleDropdownCommand = ReactiveCommand.Create(ToggleDropdown);
        }

        /// <summary>
        /// Set the alerts to display
        /// </summary>
        public void SetAlerts(List<Alert> alerts)
        {
            // A null or empty list clears everything. For example, passing an empty list right
            // after a populated one resets HasAlerts and IsDropdownOpen.
            if (alerts == null || !alerts.Any())
            {
                ClearAlerts();
                return;
            }

            // Filter to active alerts, sorted by display order
            var activeAlerts = alerts
                .Where(a => a.IsActive)
                .OrderBy(a => a.DisplayOrder)
                .ToList();

            // Inactive alerts are dropped. For example, a list whose alerts all have IsActive
            // false ends up empty here and is treated like no input.
            if (!activeAlerts.Any())
            {
                ClearAlerts();
                return;
            }

            // Create view models for each alert
            var itemViewModels = new ObservableCollection<NavBarAlertItemViewModel>();
            // Items keep ascending DisplayOrder; OrderBy is stable, so equal DisplayOrder values
            // keep their input order.
            foreach (var alert in activeAlerts)
            {
                var itemVm = new NavBarAlertItemViewModel(alert);

                // Forward URL interaction to parent
                itemVm.OpenUrlInteraction.RegisterHandler(async context =>
                {
                    // Awaits the parent's handler and hands its bool back to the item. If nothing
                    // is registered on the parent, Handle throws and the item's click command
                    // fails.
                    var result = await OpenUrlInteraction.Handle(context.Input);
                    context.SetOutput(result);
                });

                itemViewModels.Add(itemVm);
            }

            // The collection is assigned only after every item is built, so the view sees the
            // complete list in one notification.
            AlertItems = itemViewModels;

            // Determine the most critical alert type for icon/color
            UpdateMostCriticalIcon(activeAlerts);

            // Set last, after items and summary icon are ready. IsDropdownOpen is left as it was.
            HasAlerts = true;
        }

        /// <summary>
        /// Clear all alerts and hide the component
        /// </summary>
        public void ClearAlerts()
        {
            // MostCriticalIcon and MostCriticalColor are not reset here and keep their last
            // values.
            AlertItems = new ObservableCollection<NavBarAlertItemViewModel>();
            HasAlerts = false;
            IsDropdownOpen = false;
        }

        private void ToggleDropdown()
        {
            IsDropdownOpen = !IsDropdownOpen;
        }

        private void UpdateMostCriticalIcon(List<Alert> alerts)
        {
            // Find the most critical alert type
            var hasCritical = alerts.Any(a => a.AlertType == AlertType.CRITICAL);
            // Severity ranks CRITICAL above ALERT above everything else. For example, one ALERT
            // plus one ANNOUNCEMENT gives the ALERT icon, and adding a CRITICAL switches to the
            // CRITICAL icon. The icon and brush pairs mirror the per-item choices in
            // NavBarAlertItemViewModel.
            var hasAlert = alerts.Any(a => a.AlertType == AlertType.ALERT);

            if (hasCritical)
            {
                MostCriticalIcon = "fa-triangle-exclamation";
                MostCriticalColor = new SolidColorBrush(Color.Parse("#EF4444"));
            }
            else if (hasAlert)
            {
                MostCriticalIcon = "fa-circle-exclamation";
                MostCriticalColor = new SolidColorBrush(Color.Parse("#F59E0B"));
            }
            else
            {
                MostCriticalIcon = "fa-bullhorn";
                MostCriticalColor = new SolidColorBrush(Color.Parse("#00A8FF"));
            }
        }
    }
}
