/*
 * A base for screens where the user picks one game from a list, built on ViewModelBase. It holds
 * the selected id, a loading flag, the game list and a search text, and exposes select, refresh
 * and clear-selection commands whose default handlers only set or clear SelectedGameId. A
 * throttled watch on SearchText calls OnSearchTextChanged, which subclasses override to filter
 * Games.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Linq.Expressions;
using ReactiveUI;

namespace GameLauncher.ViewModels.Base
{
    public abstract class AppSelectionViewModelBase : ViewModelBase
    {
        private string? _selectedGameId;
        public string? SelectedGameId
        {
            get => _selectedGameId;
            set => this.RaiseAndSetIfChanged(ref _selectedGameId, value);
        }

        private bool _isLoadingGames;
        public bool IsLoadingGames
        {
            get => _isLoadingGames;
            set => this.RaiseAndSetIfChanged(ref _isLoadingGames, value);
        }

        /// <summary>
        /// Holds untyped items. The setter is public, so a view bound to the old instance will not
        /// follow a replacement; ClearGames empties whatever instance is current.
        /// </summary>
        public ObservableCollection<object> Games { get; set; } = new ObservableCollection<object>();

        private string? _searchText;
        public string? SearchText
        {
            get => _searchText;
            set => this.RaiseAndSetIfChanged(ref _searchText, value);
        }

        public ReactiveCommand<string, Unit> SelectGameCommand { get; protected set; } = null!;
        public ReactiveCommand<Unit, Unit> RefreshGamesCommand { get; protected set; } = null!;
        public ReactiveCommand<Unit, Unit> ClearSelectionCommand { get; protected set; } = null!;

        protected AppSelectionViewModelBase()
        {
            // The base helpers register each command with Disposables as it is created;
            // SelectGameCommand receives the game id as its parameter.
            SelectGameCommand = CreateAsyncCommand<string>(OnSelectGameAsync!);
            RefreshGamesCommand = CreateAsyncCommand(OnRefreshGamesAsync!);
            ClearSelectionCommand = CreateCommand(OnClearSelection);

            // Runs last so the filter subscription is added after the commands.
            SetupSearchFilter();
        }

        protected virtual void SetupSubscriptions(CompositeDisposable disposables)
        {
        }

        /// <summary>
        /// Called from the constructor, so the subscription goes into the constructor-time
        /// Disposables set. WhenAnyValue also emits the current value at once, so
        /// OnSearchTextChanged runs about 300 ms after construction even if nobody types.
        /// </summary>
        private void SetupSearchFilter()
        {
            // Throttle waits for 300 ms without a change before firing, so typing "abc" quickly
            // causes one filter pass instead of three. The callback is moved back onto the UI
            // thread.
            this.WhenAnyValue(x => x.SearchText)
                .Throttle(TimeSpan.FromMilliseconds(300))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => OnSearchTextChanged())
                .DisposeWith(Disposables);
        }

        /// <summary>
        /// The default only records the id; an override must call base or set SelectedGameId
        /// itself, or the selection is lost.
        /// </summary>
        protected virtual async Task OnSelectGameAsync(string? gameId)
        {
            SelectedGameId = gameId;
            await Task.CompletedTask;
        }

        protected virtual async Task OnRefreshGamesAsync()
        {
            await Task.CompletedTask;
        }

        protected virtual void OnClearSelection()
        {
            SelectedGameId = null;
        }

        protected virtual void OnSearchTextChanged()
        {
        }

        /// <summary>
        /// Empties the current collection in place, so bound views see the change through
        /// collection notifications.
        /// </summary>
        protected void ClearGames()
        {
            Games.Clear();
        }
    }

}
