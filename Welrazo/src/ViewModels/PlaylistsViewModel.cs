/*
 * Backs the playlists tab with a collection of row view models built from the database. Each row
 * keeps a reference back to this class so its context actions reuse these commands. Commands
 * navigate from the parent's current page to the metronome, playlist editor and export pages. They
 * also delete playlists together with their metronomes and audio files, and start cloud upload and
 * download through a lazily resolved backup service. Imported playlists are mapped into models,
 * given positions in file order, inserted and then shown by reloading the list. The constructor
 * leaves the list empty until RefreshPlaylists runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Welrazo.ApplicationPages;
using Welrazo.ApplicationPages.Metronomes;
using Welrazo.ApplicationPages.Playlists;
using Welrazo.Enums;
using Welrazo.Helpers;
using Welrazo.Licensing;
using Welrazo.Models;
using Welrazo.Strings;
using Welrazo.ViewModels.PlaylistEditor;
using Welrazo.WelrazoCloud;
using FormsHelper.Mvvm;
using Shared.PlatformComponents.GenericTasksLauncher.Interfaces;
using Xamarin.Forms;

namespace Welrazo.ViewModels
{
    /// <summary>
    /// The playlists tab: lists the stored playlists and opens, creates, edits, deletes, shares and
    /// exports them.
    /// </summary>
    public class PlaylistsViewModel : ViewModelBase
    {
        #region Fields

        private readonly IDetailsPartNavigator _parent;
        private readonly ILicenseManager _licenseManager;
        private readonly IToastDisplayer _toastDisplayer;
        /// <summary>
        /// The backup service is resolved only on first use by the caption, the login methods or a
        /// cloud command, not at construction.
        /// </summary>
        private readonly Lazy<IWelrazoCloudBackupService> _welrazoCloudBackupService;

        private ObservableCollection<PlaylistsListItemViewModel> _playlists;

        #endregion

        #region Properties

        public string ApplicationToolbarTitle => AppResources.Playlists;

        public ObservableCollection<PlaylistsListItemViewModel> Playlists
        {
            get => _playlists;
            private set
            {
                _playlists = value;
                OnPropertyChanged(nameof(Playlists));
                // HasRecords depends on the collection, so replacing it must also raise
                // HasRecords' change.
                OnPropertyChanged(nameof(HasRecords));
            }
        }

        public bool HasRecords => _playlists != null && _playlists.Any();

        public ICommand PlaylistTappedCommand { get; }
        public ICommand CreatePlaylistTappedCommand { get; }
        public ICommand EditPlaylistCommand { get; }
        public ICommand DeletePlaylistCommand { get; }
        public ICommand ShareMetronomesCommand { get; }
        public ICommand ExportMetronomesCommand { get; }
        public ICommand CloudUploadDataCommand { get; }
        public ICommand CloudDownloadDataCommand { get; }

        /// <summary>
        /// Reading the caption creates the backup service; TryConnectToCloud raises this property's
        /// change after each connection attempt.
        /// </summary>
        public string CloudLoggedUserCaption => _welrazoCloudBackupService.Value.WelrazoCloudLoggedUserEmail;

        /// <summary>
        /// Read again on every use, so navigation always starts from whichever page the parent
        /// reports as current at that moment.
        /// </summary>
        private INavigation Navigation => _parent.CurrentPage.Navigation;

        #endregion

        #region Constructor

        public PlaylistsViewModel(IDetailsPartNavigator parent)
        {
            _parent = parent;
            _licenseManager = DependencyResolver.LocalGetLicenseManager();
            _toastDisplayer = DependencyResolver.GetToastDisplayer();
            _welrazoCloudBackupService = new Lazy<IWelrazoCloudBackupService>(DependencyResolver.LocalGetWelrazoCloudBackupService);
            _playlists = new ObservableCollection<PlaylistsListItemViewModel>();

            PlaylistTappedCommand = new DelegateCommand(OpenPlaylist);
            CreatePlaylistTappedCommand = new DelegateCommand(CreatePlaylist);
            EditPlaylistCommand = new DelegateCommand(EditPlaylist);
            DeletePlaylistCommand = new DelegateCommand(DeletePlaylist);
            ShareMetronomesCommand = new DelegateCommand(o => OpenExportPage(o, ExportPlaylistMode.Share));
            ExportMetronomesCommand = new DelegateCommand(o => OpenExportPage(o, ExportPlaylistMode.FileExport));
            CloudUploadDataCommand = new DelegateCommand(CloudUploadData);
            CloudDownloadDataCommand = new DelegateCommand(CloudDownloadData);
        }

        #endregion

        #region Public methods

        public void RefreshPlaylists()
        {
            // Each row gets this instance as its parent, which is how its command properties
            // forward to the commands here.
            Playlists = new ObservableCollection<PlaylistsListItemViewModel>(
                StaticValues.Database.SelectPlaylists().Select(p => new PlaylistsListItemViewModel(p, this)));
        }

        /// <summary>
        /// Stores an imported playlist file as a new playlist with all its metronomes.
        /// </summary>
        public void AddImportedPlaylist(ExportPlaylistModel exportedPlaylist)
        {
            // The loop below adds to playlist.Metronomes, so the mapping has to leave that list
            // non-null.
            var playlist = Mapper.FlatMap<ExportPlaylistModel, PlaylistModel>(exportedPlaylist);

            var position = 0;
            foreach (var exportedMetronome in exportedPlaylist.Metronomes)
            {
                var metronome = CreateMetronomeModel(exportedMetronome);
                // Positions follow file order from 0, so three metronomes get 0, 1 and 2,
                // replacing whatever the mapping set.
                metronome.PositionOnPlaylist = position++;
                playlist.Metronomes.Add(metronome);
            }

            // The count comes from the metronomes actually added, 3 in the example above, not from
            // any count in the file.
            playlist.TrackCount = playlist.Metronomes.Count;
            StaticValues.Database.InsertPlaylistWithMetronomes(playlist);
            RefreshPlaylists();
        }

        public void DisplayWelrazoCloudUserLogin()
        {
            _toastDisplayer.ShowToast(AppResources.Welcome + ", " + _welrazoCloudBackupService.Value.WelrazoCloudLoggedUserEmail + ".");
        }

        public async Task<bool> TryConnectToCloud()
        {
            // The change is raised whether or not the connection succeeded, because the attempt
            // may have changed the logged-in user.
            bool isConnected = await _welrazoCloudBackupService.Value.TryConnectToCloudInDialogAsync(RecentWelrazoCloudLogInOrigin.Playlists);
            OnPropertyChanged(nameof(CloudLoggedUserCaption));
            return isConnected;
        }

        /// <summary>
        /// Builds a metronome with its sequences and markers from an exported one. Sequence
        /// positions follow the file order.
        /// </summary>
        public static MetronomeModel CreateMetronomeModel(ExportMetronomeModel exportedMetronome)
        {
            var metronome = Mapper.FlatMap<ExportMetronomeModel, MetronomeModel>(exportedMetronome);

            var position = 0;
            foreach (var exportedSequence in exportedMetronome.MetronomeSequences)
            {
                var sequence = Mapper.FlatMap<ExportMetronomeSequenceModel, MetronomeSequenceModel>(exportedSequence);
                // Sequences are numbered in the same way: 0, 1, 2 in file order.
                sequence.SequencePosition = position++;
                metronome.MetronomeSequences.Add(sequence);
            }

            // A missing marker list is treated as empty; sequences get no such guard, so
            // MetronomeSequences must be non-null in the export.
            foreach (var exportedMarker in exportedMetronome.MetronomeMarkers ?? new List<ExportMetronomeMarkerModel>())
            {
                metronome.MetronomeMarkers.Add(Mapper.FlatMap<ExportMetronomeMarkerModel, MetronomeMarkerModel>(exportedMarker));
            }

            return metronome;
        }

        #endregion

        #region Commands handling

        /// <summary>
        /// Opens the playlist on the metronome page, starting from its first metronome.
        /// </summary>
        private async void OpenPlaylist(object parameter)
        {
            // Taps whose parameter is not a playlist row are ignored.
            if (!(parameter is PlaylistsListItemViewModel item))
            {
                return;
            }

            // The playlist is re-read by id rather than taken from the row; if it no longer
            // exists, nothing opens.
            var playlist = StaticValues.Database.SelectPlaylist(item.Playlist.Id);
            if (playlist == null)
            {
                return;
            }

            // Loads the metronomes into the playlist object, which the first-metronome lookup
            // below and the metronome page rely on.
            StaticValues.Database.SelectPlaylistMetronomes(playlist);

            var vm = ViewModelFactory.GetViewModel<MetronomePageViewModel>();
            // Playback is stopped and the practice-mode beat modifier is cleared before another
            // playlist is assigned.
            vm.StopMetronomeIfWorking();
            vm.SelectedPlaylist = playlist;
            vm.PracticeModeBeatModifier = null;

            // For an empty playlist the page opens without a new current metronome being set.
            var firstMetronome = playlist.Metronomes?.FirstOrDefault();
            if (firstMetronome != null)
            {
                vm.SetCurrentMetronome(firstMetronome);
            }

            await NavigationHelper.NavigateOnce(Navigation, new ComplexMetronomePage(vm));
        }

        private async void CreatePlaylist(object parameter)
        {
            // Passes null where EditPlaylist passes the existing playlist.
            await NavigationHelper.NavigateOnce(Navigation, new PlaylistEditorPage(new PlaylistEditorViewModel(null)));
        }

        private async void EditPlaylist(object parameter)
        {
            if (parameter is PlaylistsListItemViewModel item)
            {
                await NavigationHelper.NavigateOnce(Navigation, new PlaylistEditorPage(new PlaylistEditorViewModel(item.Playlist)));
            }
        }

        /// <summary>
        /// Removes the playlist after confirmation, together with its metronomes and their audio
        /// files.
        /// </summary>
        private async void DeletePlaylist(object parameter)
        {
            // The confirmation is shown only for a real row, and answering no leaves everything
            // untouched.
            if (!(parameter is PlaylistsListItemViewModel item)
                || !await DialogHelpers.ShowYesNoMessageDialog(AppResources.AreYouSure, AppResources.AreYouSureDeletePlaylist))
            {
                return;
            }

            var playlist = item.Playlist;
            // Metronomes are loaded first so each one can be removed: its audio file, if any, is
            // deleted before its database row, one at a time, and the playlist goes last.
            StaticValues.Database.SelectPlaylistMetronomes(playlist);

            foreach (var metronome in playlist.Metronomes)
            {
                if (metronome.HasAudioTrack())
                {
                    await DependencyResolver.GetLocalFileManager().DeleteFileAsync(metronome.AudioTrackFullPath);
                }

                StaticValues.Database.DeleteMetronome(metronome);
            }

            StaticValues.Database.DeletePlaylist(playlist);
            // The list is reloaded so the deleted playlist disappears.
            RefreshPlaylists();
        }

        private async void CloudUploadData(object parameter)
        {
            // The current page's navigation is handed to the service for the upload flow.
            await _welrazoCloudBackupService.Value.UploadPlaylistsDataAsync(Navigation);
        }

        /// <summary>
        /// The list is refreshed on the main thread once the backup has replaced the local
        /// playlists.
        /// </summary>
        private async void CloudDownloadData(object parameter)
        {
            // The completion callback is marshalled to the main thread because RefreshPlaylists
            // replaces the bound collection.
            await _welrazoCloudBackupService.Value.DownloadPlaylistsDataAsync(Navigation,
                () => Device.BeginInvokeOnMainThread(RefreshPlaylists));
        }

        private async void OpenExportPage(object parameter, ExportPlaylistMode mode)
        {
            if (parameter is PlaylistsListItemViewModel item)
            {
                var playlist = item.Playlist;
                // The metronomes are loaded before the export view model receives the playlist.
                StaticValues.Database.SelectPlaylistMetronomes(playlist);

                var viewModel = new ExportPlaylistViewModel(_licenseManager, playlist, mode);
                await NavigationHelper.NavigateOnce(Navigation, new ExportPlaylistPage(viewModel));
            }
        }

        #endregion
    }
}
