/*
 * Loads the stored playlists into row view models, keeps at most one row selected, and completes
 * the inherited dialog result task source. OK completes it with the selected row's playlist id,
 * and cancel completes it with default(int), which is 0. Creating a playlist asks for a name in a
 * text input dialog and inserts an empty playlist under it. It then reloads the rows and selects
 * the new one. The constructor leaves the list empty, so RefreshPlaylists must run before any rows
 * appear.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Welrazo.AnimatedDialogs.StateManager;
using Welrazo.Helpers;
using Welrazo.Models;
using Welrazo.Strings;
using FormsHelper.Mvvm;

namespace Welrazo.ViewModels
{
    /// <summary>
    /// Lets the user pick one playlist, or create one, in the playlist selector dialog. The dialog
    /// result is the picked playlist's id, or 0 when cancelled.
    /// </summary>
    public class PlaylistSelectorDialogViewModel : AnimatedDialogResultViewModel<int>
    {
        #region Fields

        private string _dialogTitle;
        private string _dialogDescription;
        private ObservableCollection<PlaylistSelectorDialogPlaylistViewModel> _playlists;

        #endregion

        #region Properties

        public string DialogTitle
        {
            get => _dialogTitle;
            set
            {
                _dialogTitle = value;
                OnPropertyChanged(nameof(DialogTitle));
            }
        }

        public string DialogDescription
        {
            get => _dialogDescription;
            set
            {
                _dialogDescription = value;
                OnPropertyChanged(nameof(DialogDescription));
            }
        }

        public ObservableCollection<PlaylistSelectorDialogPlaylistViewModel> Playlists
        {
            get => _playlists;
            private set
            {
                _playlists = value;
                OnPropertyChanged(nameof(Playlists));
                // HasRecords is derived from the collection, so replacing Playlists must announce
                // it too; items added to the existing collection would not update it.
                OnPropertyChanged(nameof(HasRecords));
            }
        }

        public bool HasRecords => _playlists != null && _playlists.Any();

        public ICommand PlaylistTappedCommand { get; }
        public ICommand CreatePlaylistCommand { get; }
        public ICommand CancelTappedCommand { get; }
        public ICommand OkTappedCommand { get; }

        #endregion

        #region Constructor

        public PlaylistSelectorDialogViewModel()
        {
            // Starting with an empty collection keeps HasRecords false and lets the select and OK
            // handlers iterate before RefreshPlaylists has run.
            _playlists = new ObservableCollection<PlaylistSelectorDialogPlaylistViewModel>();

            PlaylistTappedCommand = new DelegateCommand(SelectPlaylist);
            CreatePlaylistCommand = new DelegateCommand(CreatePlaylist);
            CancelTappedCommand = new DelegateCommand(o => SetCanceledResult());
            OkTappedCommand = new DelegateCommand(ConfirmSelection);
        }

        #endregion

        #region Methods

        public void RefreshPlaylists()
        {
            // A new collection with fresh rows is built on each call, so any previous selection is
            // lost.
            Playlists = new ObservableCollection<PlaylistSelectorDialogPlaylistViewModel>(
                StaticValues.Database.SelectPlaylists().Select(p => new PlaylistSelectorDialogPlaylistViewModel(p)));
        }

        public void SetCanceledResult()
        {
            // TrySetResult does not throw when the result was already set, for example by OK. When
            // no task source is set, nothing happens.
            DialogResultTaskCompletionSource?.TrySetResult(default(int));
        }

        private void SelectPlaylist(object parameter)
        {
            foreach (var playlist in Playlists)
            {
                // Rows are compared by reference, so the tapped row is selected and every other
                // row is deselected; a null or unknown parameter clears all selections.
                playlist.IsSelected = playlist == parameter;
            }
        }

        /// <summary>
        /// OK without a selected playlist does nothing; the dialog stays open.
        /// </summary>
        private void ConfirmSelection(object obj)
        {
            var selected = Playlists.FirstOrDefault(p => p.IsSelected);
            if (selected != null)
            {
                // The dialog result is the playlist's id, not the row itself.
                DialogResultTaskCompletionSource?.TrySetResult(selected.Playlist.Id);
            }
        }

        /// <summary>
        /// Asks for a name and stores an empty playlist under it, which is then selected.
        /// </summary>
        private async void CreatePlaylist(object obj)
        {
            var nameDialog = DependencyResolver.GetTextInputDialog();
            nameDialog.Title = AppResources.LabelPlaylistName;
            nameDialog.Content = AppResources.PlaceholderPlaylistName;
            nameDialog.HasOkCancel = true;

            // A cancelled dialog or a blank or whitespace-only name ends here without writing to
            // the database.
            if (!await nameDialog.ShowAsync() || string.IsNullOrWhiteSpace(nameDialog.TextEntered))
            {
                return;
            }

            // The playlist is stored with an empty metronome list, so it starts with no
            // metronomes.
            var playlist = new PlaylistModel { Name = nameDialog.TextEntered, Metronomes = new List<MetronomeModel>() };
            StaticValues.Database.InsertPlaylistWithMetronomes(playlist);

            RefreshPlaylists();
            // The refreshed rows are searched by the id read after the insert; if no row matches,
            // null reaches SelectPlaylist and every row ends up deselected.
            SelectPlaylist(Playlists.FirstOrDefault(p => p.Playlist.Id == playlist.Id));
        }

        #endregion
    }
}
